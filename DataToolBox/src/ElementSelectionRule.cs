namespace DataToolBox
{
	/// <summary>
	/// How the files of a workspace folder are selected: all but the listed ones,
	/// only the listed ones, or none.
	/// </summary>
	public enum ElementSelectionRule
	{
		AddAllThenIgnore,
		IgnoreAllThenAdd,
		IgnoreAll
	}
}
