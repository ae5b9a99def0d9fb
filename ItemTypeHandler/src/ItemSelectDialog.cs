/*
 * Shows the workspace XML data as a tree and returns the elements the user picked: the one
 * selected or, with MultiSelect, every checked one. Each time the form becomes visible, FillTree
 * rebuilds the tree from DefaultDatabase alone or else from every database, refills the recent
 * list and opens the node whose full path equals DefaultPath. OkClick keeps only picks whose
 * element name equals CurrentFilter (any name when it is empty), stores them in Items, moves them
 * to the front of the recent list and closes with OK. The recent list belongs to the instance, so
 * it carries over between showings.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

using DataToolBox;
using ToolInterfaces;

namespace ItemTypeHandler
{
    /// <summary>
    /// The dialog of an ITEM attribute: the data of the workspace (or of DefaultDatabase only) as a
    /// tree, opened at DefaultPath (a path as DataManager.GetFullPath gives it), where the user picks
    /// one item, or checks several with MultiSelect. Filters is a list of node names separated by ';'
    /// and CurrentFilter, when set, the one whose items may be picked. The items picked lately are
    /// offered in a list of their own (RecentSelections).
    /// </summary>
    public class ItemSelectDialog : Form
    {
        private TreeView tree;
        private ComboBox cmbFilter;
        private ListBox lstRecent;
        private Label lblFilter;
        private Label lblRecent;
        private Button btnOk;
        private Button btnCancel;

        /// <summary>
        /// When set, defDB replaces the workspace-wide set of databases in FillTree.
        /// </summary>
        private DatabaseHandler defDB;
        private string defPath;
        private bool multiselect;
        /// <summary>
        /// items is replaced by a new list on each Ok and is left alone by Cancel, so after a
        /// cancel Items still holds the previous Ok's picks.
        /// </summary>
        private ArrayList items;
        /// <summary>
        /// recent holds at most MaxRecentSelections nodes, latest first. lstRecent lists them in
        /// the same order, so an index in one is an index in the other.
        /// </summary>
        private ArrayList recent;

        private const int MaxRecentSelections = 10;

        public ItemSelectDialog()
        {
            InitializeComponent();
            items = new ArrayList();
            recent = new ArrayList();
        }

        private void InitializeComponent()
        {
            this.tree = new System.Windows.Forms.TreeView();
            this.cmbFilter = new System.Windows.Forms.ComboBox();
            this.lstRecent = new System.Windows.Forms.ListBox();
            this.lblFilter = new System.Windows.Forms.Label();
            this.lblRecent = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tree
            // 
            this.tree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tree.HideSelection = false;
            this.tree.Location = new System.Drawing.Point(8, 8);
            this.tree.Name = "tree";
            this.tree.Size = new System.Drawing.Size(300, 300);
            this.tree.TabIndex = 0;
            // 
            // lblFilter
            // 
            this.lblFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFilter.AutoSize = true;
            this.lblFilter.Location = new System.Drawing.Point(316, 8);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Text = "Items of type :";
            // 
            // cmbFilter
            // 
            this.cmbFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFilter.Location = new System.Drawing.Point(316, 26);
            this.cmbFilter.Name = "cmbFilter";
            this.cmbFilter.Size = new System.Drawing.Size(200, 21);
            this.cmbFilter.TabIndex = 1;
            // 
            // lblRecent
            // 
            this.lblRecent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblRecent.AutoSize = true;
            this.lblRecent.Location = new System.Drawing.Point(316, 56);
            this.lblRecent.Name = "lblRecent";
            this.lblRecent.Text = "Recent selections :";
            // 
            // lstRecent
            // 
            this.lstRecent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lstRecent.Location = new System.Drawing.Point(316, 74);
            this.lstRecent.Name = "lstRecent";
            this.lstRecent.Size = new System.Drawing.Size(200, 234);
            this.lstRecent.TabIndex = 2;
            this.lstRecent.SelectedIndexChanged += new System.EventHandler(this.RecentSelected);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(324, 316);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(92, 32);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "Ok";
            this.btnOk.Click += new System.EventHandler(this.OkClick);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(424, 316);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(92, 32);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            // 
            // ItemSelectDialog
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(524, 356);
            this.Controls.Add(this.tree);
            this.Controls.Add(this.lblFilter);
            this.Controls.Add(this.cmbFilter);
            this.Controls.Add(this.lblRecent);
            this.Controls.Add(this.lstRecent);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Name = "ItemSelectDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select items";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Properties
        /// <summary>
        /// The database whose data is shown, or null for all the databases of the workspace.
        /// </summary>
        public DatabaseHandler DefaultDatabase
        {
            get { return defDB; }
            set { defDB = value; }
        }

        /// <summary>
        /// The full path of the node the tree is opened at.
        /// </summary>
        public string DefaultPath
        {
            get { return defPath; }
            set { defPath = value; }
        }

        public bool MultiSelect
        {
            get { return multiselect; }
            set { multiselect = value; }
        }

        public string Filters
        {
            set
            {
                // The empty first entry stands for no filter. Example: "A;B" gives the entries "",
                // "A" and "B"; empty pieces, as in "A;;B", are kept as further empty entries.
                cmbFilter.Items.Clear();
                cmbFilter.Items.Add("");
                if (!string.IsNullOrEmpty(value))
                {
                    cmbFilter.Items.AddRange(value.Split(';'));
                }
            }
        }

        public string CurrentFilter
        {
            // Null when nothing is selected; OkClick treats null like the empty entry.
            get { return (string)cmbFilter.SelectedItem; }
            set
            {
                // A value not among the Filters entries is appended so that it can be selected.
                if (!string.IsNullOrEmpty(value) && !cmbFilter.Items.Contains(value))
                {
                    cmbFilter.Items.Add(value);
                }
                cmbFilter.SelectedItem = value;
            }
        }

        /// <summary>
        /// The items picked lately, the latest first.
        /// </summary>
        public XmlNode[] RecentSelections
        {
            get { return (XmlNode[])recent.ToArray(typeof(XmlNode)); }
            set
            {
                recent.Clear();
                // Null entries are skipped, so every stored node can be turned into a full path in
                // FillTree.
                foreach (XmlNode n in value)
                {
                    if (n != null)
                    {
                        recent.Add(n);
                    }
                }
            }
        }

        /// <summary>
        /// The items picked when the dialog was closed with Ok.
        /// </summary>
        public ArrayList Items
        {
            get { return items; }
        }
        #endregion

        #region Tree
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                FillTree();
            }
        }

        private void FillTree()
        {
            tree.BeginUpdate();
            tree.Nodes.Clear();
            // Set before nodes are added, so nodes get check boxes only in MultiSelect mode.
            tree.CheckBoxes = multiselect;
            if (defDB != null)
            {
                AddNode(tree.Nodes, defDB.SourceHandler.Data.DocumentElement);
            }
            else if (WorkspaceDef.DataManager != null)
            {
                foreach (IDatabase db in WorkspaceDef.DataManager.Databases)
                {
                    AddNode(tree.Nodes, ((DataSource)db.Source).Data.DocumentElement);
                }
            }
            tree.EndUpdate();

            // Rebuilt in the order of recent, which RecentSelected relies on to map a list index
            // back to a node.
            lstRecent.Items.Clear();
            foreach (XmlNode n in recent)
            {
                lstRecent.Items.Add(DataManager.GetFullPath(n));
            }

            if (!string.IsNullOrEmpty(defPath))
            {
                TreeNode t = FindNode(tree.Nodes, defPath);
                if (t != null)
                {
                    tree.SelectedNode = t;
                    t.Expand();
                }
            }
        }

        private void AddNode(TreeNodeCollection parent, XmlNode n)
        {
            // Unlike the folder dialog, every element is added whatever its type.
            string name = (n.Attributes != null && n.Attributes.Count > 0) ? n.Attributes[0].Value : n.Name;
            TreeNode t = parent.Add(name);
            t.Tag = n;
            foreach (XmlNode child in n.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    AddNode(t.Nodes, child);
                }
            }
        }

        /// <summary>
        /// Walks down by full path: a node whose path equals the target is returned, and a node
        /// whose path plus a backslash prefixes the target is expanded and only its children are
        /// searched. Example: for target A\B, a top node with path A matches the prefix A\ and the
        /// search descends there, while a sibling AB does not match; the first prefix match ends
        /// the search at that level.
        /// </summary>
        private TreeNode FindNode(TreeNodeCollection nodes, string path)
        {
            foreach (TreeNode t in nodes)
            {
                string p = DataManager.GetFullPath((XmlNode)t.Tag);
                if (p == path)
                {
                    return t;
                }
                if (path.StartsWith(p + "\\"))
                {
                    t.Expand();
                    return FindNode(t.Nodes, path);
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search by reference equality of the Tag.
        /// </summary>
        private TreeNode FindNode(TreeNodeCollection nodes, XmlNode n)
        {
            foreach (TreeNode t in nodes)
            {
                if (t.Tag == n)
                {
                    return t;
                }
                TreeNode found = FindNode(t.Nodes, n);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Pre-order walk: a checked node is added before its descendants, and checked descendants
        /// of unchecked nodes are collected too.
        /// </summary>
        private void CollectChecked(TreeNodeCollection nodes, ArrayList picked)
        {
            foreach (TreeNode t in nodes)
            {
                if (t.Checked)
                {
                    picked.Add(t.Tag);
                }
                CollectChecked(t.Nodes, picked);
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// A recent selection is shown (and checked with MultiSelect) in the tree.
        /// </summary>
        private void RecentSelected(object sender, EventArgs e)
        {
            int i = lstRecent.SelectedIndex;
            // Guards against -1 when the list selection is cleared and against an index past the
            // recent nodes.
            if (i < 0 || i >= recent.Count)
            {
                return;
            }
            TreeNode t = FindNode(tree.Nodes, (XmlNode)recent[i]);
            if (t != null)
            {
                tree.SelectedNode = t;
                if (multiselect)
                {
                    t.Checked = true;
                }
            }
        }

        /// <summary>
        /// Keeps the items picked that the current filter accepts, and puts them first in the
        /// recent selections.
        /// </summary>
        private void OkClick(object sender, EventArgs e)
        {
            ArrayList picked = new ArrayList();
            if (multiselect)
            {
                CollectChecked(tree.Nodes, picked);
            }
            else if (tree.SelectedNode != null)
            {
                picked.Add(tree.SelectedNode.Tag);
            }

            string filter = CurrentFilter;
            items = new ArrayList();
            foreach (XmlNode n in picked)
            {
                // Exact, case-sensitive comparison with the element name. Picks that fail are
                // dropped without notice, and Ok still closes, even with an empty Items.
                if (string.IsNullOrEmpty(filter) || n.Name == filter)
                {
                    items.Add(n);
                }
            }

            // Walking backwards and inserting each at index 0 leaves the picks at the front in
            // their own order; removing first avoids duplicates. Example: recent [X, Y, Z] and
            // items [Z, W]: W gives [W, X, Y, Z], then Z is removed and reinserted, giving [Z, W,
            // X, Y].
            for (int i = items.Count - 1; i >= 0; i--)
            {
                recent.Remove(items[i]);
                recent.Insert(0, items[i]);
            }
            // Everything past the tenth entry is dropped.
            if (recent.Count > MaxRecentSelections)
            {
                recent.RemoveRange(MaxRecentSelections, recent.Count - MaxRecentSelections);
            }

            // btnOk has no DialogResult of its own, so the dialog closes only here, after Items
            // and the recent list are updated.
            DialogResult = DialogResult.OK;
        }
        #endregion
    }
}
