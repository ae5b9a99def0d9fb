/*
 * Edits the value of an item-list parameter, which is a ';'-joined list of item ID attributes,
 * through a panel that holds a list view and Browse, Open and Remove buttons. Browse, Remove and
 * the Value setter each rebuild the list rows, tag each row with its XmlNode, and write the ID
 * string to myVal and myField. Options set the mode (mandatory, read-only, multiselect), the
 * dialog defaults and the look of the box. UserSettings carries the dialog's recent selections as
 * an ID string in both directions.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Windows.Forms;

using DataToolBox;
using Parameters;
using ToolInterfaces;

using ItemTypePrefsHandler;

namespace ItemTypeHandler
{
    public partial class Parameter : BaseParameter
    {
        #region Private instance variables
        /// <summary>
        /// Backing store for XmlData; the list logic in this class does not read it.
        /// </summary>
        private XmlDocument itm;

        private TableLayoutPanel pnl;
        private ListView lst;
        private Button btnBrowse;
        private Button btnOpen;
        private Button btnRemove;
        /// <summary>
        /// Keeps its defaults, filters and recent selections between Browse clicks; BrowseClick
        /// refreshes the defaults before each showing.
        /// </summary>
        private ItemSelectDialog dlg;

        private IParameter[] ConfigSet;
        /// <summary>
        /// BrowseClick writes the recent-selection IDs here, and the UserSettings setter reads them
        /// back into dlg.
        /// </summary>
        private ParameterUserPrefs myUserPrefs;
        #endregion

        private IWorkspace wrkspc = null;
        /// <summary>
        /// The current ';'-separated ID string; IsUndefined is true when it is null or empty.
        /// </summary>
        private string myVal;

        // default database and path
        private IDatabase defDB;
        private string defPath;

        /// <summary>
        /// When false, a browse replaces the rows and Remove clears them all; when true, a browse
        /// appends rows and Remove deletes only the selected ones.
        /// </summary>
        private bool multiselect;
        private StringHandler myhdl;

        #region EventHandler Functions

        /// <summary>
        /// Called when the user clicks the Browse Button
        /// A Dialog is shown that allows the user to select items from the tree
        /// The selected items are added to the list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BrowseClick(object sender, EventArgs e)
        {
            string ids = null;
            DataManager mgr = null;

            // defDB must be a DatabaseHandler or null, or this cast throws.
            dlg.DefaultDatabase = (DatabaseHandler)defDB;
            dlg.DefaultPath = defPath;
            dlg.MultiSelect = multiselect;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // In multiselect mode rows are appended without a duplicate check, so the same
                // item can be listed twice.
                if (!multiselect)
                {
                    lst.Items.Clear();
                }
                foreach (XmlNode i in dlg.Items)
                {
                    // The manager and image lists come from the first item; every later item takes
                    // its image key from that same manager.
                    if (mgr == null)
                    {
                        mgr = (DataManager)DataToolBox.WorkspaceDef.DataManager.GetModel(i);
                        if (mgr != null)
                        {
                            lst.LargeImageList = mgr.LargeIcons;
                            lst.SmallImageList = mgr.Icons;
                        }
                    }

                    ListViewItem ll;
                    if (mgr != null)
                    {
                        ll = lst.Items.Add(DataManager.GetFullPath(i), mgr.GetItemImageKey(i));
                    }
                    else
                    {
                        ll = lst.Items.Add(DataManager.GetFullPath(i));
                    }
                    // The tagged node is what ListToStr and OpenClick read back.
                    ll.Tag = i;
                }
                // Built from every row, not just the new ones: rows with IDs 12 and 40 give
                // "12;40".
                string s = ListToStr();
                myVal = s;
                myField.Text = s;

                if (lst.Items.Count > 0)
                {
                    btnOpen.Enabled = true;
                    btnRemove.Enabled = true;
                }
                else
                {
                    btnOpen.Enabled = false;
                    btnRemove.Enabled = false;
                }

                // save the selection
                ids = null;
                // Joined the same way as ListToStr; when the dialog has no recent selections, null
                // is stored.
                if (dlg.RecentSelections != null)
                {
                    foreach (XmlNode i in dlg.RecentSelections)
                    {
                        if (string.IsNullOrEmpty(ids))
                        {
                            // Appending to a null string yields just the ID, so the first entry
                            // has no leading ';'.
                            ids += i.Attributes["ID"].Value;
                        }
                        else
                        {
                            ids += ";" + i.Attributes["ID"].Value;
                        }
                    }
                }
                myUserPrefs.myRecentList = ids;
            }
        }

        /// <summary>
        /// Called when the user clicks the Open Button
        /// Open a new Window with the current Item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenClick(object sender, EventArgs e)
        {
            // This local hides the itm field.
            ListViewItem itm;
            // Multiselect opens the first selected row; single-select opens the only row, whether
            // or not it is selected.
            if (multiselect)
            {
                if (lst.SelectedItems.Count == 0)
                {
                    return;
                }
                itm = lst.SelectedItems[0];
            }
            else
            {
                if (lst.Items.Count == 0)
                {
                    return;
                }
                itm = lst.Items[0];
            }
            // Needs wrkspc to hold a workspace.
            wrkspc.ShowItem((XmlNode)itm.Tag);
        }

        /// <summary>
        /// Called when the user clicks the Remove Button
        /// The current selection is removed from the Item List
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveClick(object sender, EventArgs e)
        {
            if (multiselect)
            {
                // Walking down from the end keeps unvisited indexes valid after RemoveAt; with
                // rows 1 and 2 of 3 selected, row 2 goes first and then row 1.
                for (int i = lst.Items.Count - 1; i >= 0; i--)
                {
                    if (lst.Items[i].Selected)
                    {
                        lst.Items.RemoveAt(i);
                    }
                }

            }
            else
            {
                // In multiselect mode the buttons are left alone here; SelectionChanged sets them.
                lst.Items.Clear();
                btnOpen.Enabled = false;
                btnRemove.Enabled = false;
            }
            // An emptied list gives null, so the parameter becomes undefined.
            string s = ListToStr();
            myVal = s;
            myField.Text = s;
        }

        private void SelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // With nothing selected, single-select enables Open only if a row exists and always
            // enables Remove, while multiselect disables both. With several rows selected, Open is
            // off and Browse is left unchanged.
            switch (lst.SelectedItems.Count)
            {
                case 0:
                    btnOpen.Enabled = multiselect ? false : lst.Items.Count > 0;
                    btnRemove.Enabled = multiselect ? false : true;
                    btnBrowse.Enabled = true;
                    break;
                case 1:
                    btnOpen.Enabled = true;
                    btnRemove.Enabled = true;
                    btnBrowse.Enabled = true;
                    break;
                default:
                    // more than one item selected
                    btnOpen.Enabled = false;
                    btnRemove.Enabled = true;
                    break;
            }
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Returns null for an empty list; every tagged node must carry an ID attribute, or reading
        /// its Value throws.
        /// </summary>
        private string ListToStr()
        {
            string ret = null;
            foreach (ListViewItem i in lst.Items)
            {
                XmlNode it = (XmlNode)i.Tag;
                if (string.IsNullOrEmpty(ret))
                {
                    ret += it.Attributes["ID"].Value;
                }
                else
                {
                    ret += ";" + it.Attributes["ID"].Value;
                }
            }
            return ret;
        }
        #endregion

        #region Constructor
        public Parameter()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// The comma-joined full paths of the IDs that resolved, built by the Value setter.
        /// </summary>
        string display_str;
        /// <summary>
        /// This function is called in the value assignment as a side-effect of the conversion mechanism.
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private string StringMaker(string v)
        {
            // Setting Value rebuilds display_str, so "12;99" where only 12 resolves returns the
            // single path of item 12.
            Value = v; // force the parameter into existence...
            return display_str;
        }
        
        public override Parameters.DataToolTypes Type
        {
            get { return Parameters.DataToolTypes.DTT_Item; }
        }

        /// <summary>
        /// Uses the userSettings object to store the list of items most recently selected.
        /// </summary>
        public override object UserSettings
        {
             get { return myUserPrefs; }
            set
            {
                // Any object other than a ParameterUserPrefs or null makes this cast throw.
                myUserPrefs = (ParameterUserPrefs)value;
                if (myUserPrefs != null     // Execution Preferences are undefined
                    && !string.IsNullOrEmpty(myUserPrefs.myRecentList))
                {
                    string[] ids = myUserPrefs.myRecentList.Split(';');
                    if (ids != null)
                    {
                        int inx = 0;
                        // Resolved nodes fill the array from the front, so unknown IDs leave null
                        // slots at the end: "5;7;9" with 7 unknown gives node 5, node 9, then
                        // null.
                        XmlNode[] v = new XmlNode[ids.Length];

                        foreach (string i in ids)
                        {
                            XmlNode node = WorkspaceDef.DataManager.GetNodeById(i);

                            if (node != null)
                            {
                                v[inx] = node;
                                inx++;
                            }
                        }
                        // When no ID resolves, the dialog keeps its previous recent list.
                        if (inx > 0)
                        {
                            dlg.RecentSelections = v;
                        }
                    }

                }
            }
        }

        public XmlDocument XmlData
        {
            get { return itm; }
            set { itm = value;}
        }

        /// <summary>
        /// The form control for this parameter
        /// </summary>
        public override Control FormControl
        {
            get { return pnl; }
        }

        public override bool DisplayOnly
        {
            set
            {
                // Open stays visible, so a display-only parameter can still show its item; the
                // getter reads the state back from Browse.
                btnBrowse.Visible = !value;
                btnRemove.Visible = !value;
            }
            get => !btnBrowse.Visible;
        }

        public override ToolTip Tip 
        {
            set
            {
                myTip = value;
                if (value != null)
                {
                    value.SetToolTip(btnBrowse, "Open the selection dialog to browse the database and select items");
                    myTip.SetToolTip(btnOpen, "Show the selected item in a new database explorer window");
                    myTip.SetToolTip(btnRemove, "Remove the selected items from the list");
                }
            }
        }


        /// <summary>
        /// Every call clears the rows and display_str and then resolves each ID through the data
        /// manager. Unknown IDs get no row, but the raw string is still stored, so the getter can
        /// return IDs that the list does not show.
        /// </summary>
        public override string Value            // is ItemList, need to get items before can determine whether any are undefined.
        {
            get { return myVal; }

            set
            {
                DataManager mgr = null;
                lst.Items.Clear();
                display_str = null;
                if (!string.IsNullOrEmpty(value))
                {
                    string[] ids = value.Split(';');
                    if (ids != null)
                    {
                        int inx = ids.Length;
                        if (inx > 0)
                        {
                            inx = 0;

                            foreach (string i in ids)
                            {
                                XmlNode node = WorkspaceDef.DataManager.GetNodeById(i);
                                if (node != null)
                                {
                                    if (mgr == null)
                                    {
                                        // As in BrowseClick, the first resolved node picks the
                                        // manager for every row.
                                        mgr = (DataManager)WorkspaceDef.DataManager.GetModel(node);
                                        if (mgr != null)
                                        {
                                            lst.LargeImageList = mgr.LargeIcons;
                                            lst.SmallImageList = mgr.Icons;
                                        }
                                    }

                                    string name = DataManager.GetFullPath(node);
                                    ListViewItem ll;
                                    if (mgr != null)
                                    {
                                        ll = lst.Items.Add(name, mgr.GetItemImageKey(node));
                                    }
                                    else
                                    {
                                        ll = lst.Items.Add(name);
                                    }
                                    ll.Tag = node;
                                    if (display_str == null)
                                    {
                                        display_str = name;
                                    }
                                    else
                                    {
                                        display_str += "," + name;
                                    }

                                }
                            }
                        }
                    }

                }
                myVal = value;
                myField.Text = value;

                // Button state follows the resolved rows, not the raw string: a value made only of
                // unknown IDs leaves Open and Remove disabled.
                if (lst.Items.Count > 0)
                {
                    btnOpen.Enabled = true;
                    btnRemove.Enabled = true;
                }
                else
                {
                    btnOpen.Enabled = false;
                    btnRemove.Enabled = false;
                }
            }
        }
        public override bool IsUndefined
        {
            get { return string.IsNullOrEmpty(myVal); }
        }

        public override Hashtable Options
        {
            set
            {
                // Each flag is true only for the exact string "yes"; any other value, such as
                // "Yes", sets it false.
                myOptions = value;
                // options can fix the box size if necessary (e.g. to show more than one item at once.
                if (value != null)
                {
                    if (value["mandatory"] != null)
                    {
                        string m = (string)value["mandatory"];
                        if (m == "yes")
                        {
                            Mandatory = true;
                        }
                        else
                        {
                            Mandatory = false;
                        }
                    }

                    if (value["readonly"] != null)
                    {
                        string r = (string)value["readonly"];
                        if (r == "yes")
                        {
                            DisplayOnly = true;
                        }
                        else
                        {
                            DisplayOnly = false;
                        }
                    }

                    if (value["multiselect"] != null)
                    {
                        string r = (string)value["multiselect"];
                        if (r == "yes")
                        {
                            // Changes how later browses and removals behave; rows already in the
                            // list are kept.
                            multiselect = true;
                        }
                        else
                        {
                            multiselect = false;
                        }
                    }

                    if (value["database"] != null)
                    {
                        string r = (string)value["database"];
                        // Reads wrkspc.DatabaseManager, so wrkspc must hold a workspace before
                        // this option is applied.
                        defDB = wrkspc.DatabaseManager.GetDatabaseByTitle(r);
                    }

                    if (value["path"] != null)
                    {
                        string r = (string)value["path"];
                        defPath = r;
                    }

                    if (value["height"] != null)
                    {
                        string bh = (string)value["height"];
                        int h;
                        try
                        {
                            // A height that is not a number falls back to 80.
                            h = Int32.Parse(bh);
                        }
                        catch (Exception)
                        {
                            h = 80;
                        }

                        // Row 3 grows by the excess over 60, so 150 gives 90; 0 turns on autosize,
                        // and values from 1 to 60 or below 0 change nothing.
                        if (h > 60) // defualt box height is set at designtime
                        {
                            pnl.RowStyles[3].Height = (float)(h - 60);
                        }
                        else if (h == 0)
                        {
                            pnl.AutoSize = true; // let the existing height dominate.
                        }

                    }

                    if (value["display"] != null)
                    {
                        string bh = (string)value["display"];
                        // An unknown display name leaves the current view as it is.
                        if (bh == "largeicon")
                        {
                            lst.View = View.LargeIcon;
                        }
                        if (bh == "smallicon")
                        {
                            lst.View = View.SmallIcon;
                        }
                        if (bh == "list")
                        {
                            lst.View = View.List;
                        }
                        if (bh == "details")
                        {
                            lst.View = View.Details;
                        }
                        if (bh == "tile")
                        {
                            lst.View = View.Tile;
                        }
                    }

                    // The filter list and default filter go to the dialog and are used by the next
                    // Browse.
                    if (Options["filters"] != null)
                    {
                        string fs = (string)Options["filters"];
                        dlg.Filters = fs;
                    }

                    if (Options["defaultfilter"] != null)
                    {
                        string fs = (string)Options["defaultfilter"];
                        dlg.CurrentFilter = fs;
                    }

                }
            }
        }

        public override StringHandler TextHandler { get => myhdl; }

        public override object Clone()
        {
            // Assigning Value rebuilds the copy's rows from the IDs. Assigning Options then runs
            // the option handling again, so a "readonly" option can override the DisplayOnly state
            // copied from IsReadOnly.
            Parameter nctl = new Parameter();
            nctl.XmlDefinition = myDef;
            nctl.Undefined = Undefined;
            nctl.DisplayOnly = IsReadOnly;
            nctl.Mandatory = Mandatory;
            nctl.Value = myVal;
            nctl.Options = myOptions;
            nctl.Tip = myTip;

            string name;
            if (myField.Name != null)
            {
                name = (string)myField.Name.Clone();
                nctl.myName = name;
                nctl.myField.Name = name;
            }

            string desc = myDescr;
            if (desc != null)
            {
                nctl.myDescr = (string)desc.Clone();
            }
            string v = myHint;
            if (v != null)
            {
                nctl.myHint = (string)v.Clone();
            }

            // Copy the rest of the references
            nctl.myType = myType;
            // These two are shared with the copy, not duplicated.
            nctl.myMenu = myMenu;

            return nctl;
        }


    }
}
