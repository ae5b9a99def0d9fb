using System;

namespace ItemTypePrefsHandler
{
    /// <summary>
    /// The user's preferences of an ITEM attribute, kept by the workspace with the other
    /// attributes' settings (UserProfileForAttributes): the IDs of the items most recently
    /// selected, separated by ';'.
    /// </summary>
    [Serializable]
    public class ParameterUserPrefs
    {
        public string myRecentList;

        public ParameterUserPrefs(string RecentList)
        {
            myRecentList = RecentList;
        }
    }
}
