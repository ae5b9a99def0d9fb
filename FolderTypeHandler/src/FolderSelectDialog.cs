/*
 * Lets the user pick a folder node from the XML data of every database the workspace DataManager
 * holds, and optionally create a new folder beneath it. Each time the form becomes visible,
 * FillTree rebuilds the tree through AddFolders and reselects the node held in selection if it is
 * still there. Picking a tree node sets selection only when IsFolder accepts it, and Selection
 * hands that field back after the dialog closes, so a greyed node yields null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using DataToolBox;
using Parameters;
using ToolInterfaces;

namespace FolderTypeHandler
{
    /// <summary>
    /// The dialog of a FOLDER attribute: the folders of the workspace's data as a tree (an item
    /// that holds folders shows greyed on their way), where the user picks one, or with CanCreate
    /// makes a new folder under the one picked.
    /// </summary>
    public class FolderSelectDialog : Form
    {
        private TreeView tree;
        private Button btnNew;
        private Button btnOk;
        private Button btnCancel;

        /// <summary>
        /// the folder picked, kept for when the closed dialog's tree has no handle any more (Mono)
        /// </summary>
        private XmlNode selection;

        public FolderSelectDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.tree = new System.Windows.Forms.TreeView();
            this.btnNew = new System.Windows.Forms.Button();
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
            this.tree.Size = new System.Drawing.Size(400, 300);
            this.tree.TabIndex = 0;
            this.tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeAfterSelect);
            // 
            // btnNew
            // 
            this.btnNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnNew.Location = new System.Drawing.Point(8, 316);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(92, 32);
            this.btnNew.TabIndex = 1;
            this.btnNew.Text = "New folder";
            this.btnNew.Click += new System.EventHandler(this.NewClick);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(216, 316);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(92, 32);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "Ok";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(316, 316);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(92, 32);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            // 
            // FolderSelectDialog
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(416, 356);
            this.Controls.Add(this.tree);
            this.Controls.Add(this.btnNew);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Name = "FolderSelectDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select a folder";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The folder picked; set, the one the tree opens at.
        /// </summary>
        public XmlNode Selection
        {
            get { return selection; }
            set { selection = value; }
        }

        /// <summary>
        /// Whether the user may make a new folder.
        /// </summary>
        public bool CanCreate
        {
            get { return btnNew.Visible; }
            set { btnNew.Visible = value; }
        }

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
            // The wanted node is saved and selection cleared first, so a node missing from the
            // rebuilt tree leaves Selection null. Setting SelectedNode fires TreeAfterSelect, and
            // the field is then set to the saved node directly.
            XmlNode current = selection;
            tree.BeginUpdate();
            tree.Nodes.Clear();
            if (WorkspaceDef.DataManager != null)
            {
                foreach (IDatabase db in WorkspaceDef.DataManager.Databases)
                {
                    AddFolders(tree.Nodes, ((DataSource)db.Source).Data.DocumentElement, db.Manager);
                }
            }
            tree.EndUpdate();
            selection = null;
            if (current != null)
            {
                TreeNode t = FindNode(tree.Nodes, current);
                if (t != null)
                {
                    tree.SelectedNode = t;
                    selection = current;
                }
            }
        }

        /// <summary>
        /// Adds the node if it is a folder or holds folders, with the folders under it.
        /// </summary>
        private TreeNode AddFolders(TreeNodeCollection parent, XmlNode n, IDataModel model)
        {
            // The label is the value of the element's first attribute, or the element name when it
            // has none. Each recursive call adds its own node to the collection passed in, so the
            // returned nodes are not needed here.
            TreeNode t = new TreeNode(n.Attributes.Count > 0 ? n.Attributes[0].Value : n.Name);
            t.Tag = n;
            foreach (XmlNode child in n.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    AddFolders(t.Nodes, child, model);
                }
            }
            bool is_folder = (model.GetNodeType(n) == DataToolTypes.DTT_Folder);
            // A non-folder element stays only if some folder was added under it: a database root
            // holding one folder shows greyed with that folder below, while a non-folder leaf
            // returns null and is left out.
            if (!is_folder)
            {
                if (t.Nodes.Count == 0)
                {
                    return null;
                }
                t.ForeColor = SystemColors.GrayText;
            }
            parent.Add(t);
            return t;
        }

        /// <summary>
        /// Depth-first search by reference equality of the XmlNode kept in each Tag; returns the
        /// first match or null.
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

        private bool IsFolder(XmlNode n)
        {
            // A node without a model counts as not a folder.
            IDataModel model = WorkspaceDef.DataManager.GetModel(n);
            return (model != null) && (model.GetNodeType(n) == DataToolTypes.DTT_Folder);
        }

        private void TreeAfterSelect(object sender, TreeViewEventArgs e)
        {
            XmlNode n = (XmlNode)e.Node.Tag;
            // Greyed nodes clear the selection and disable New folder, so Ok on them gives a null
            // Selection.
            selection = IsFolder(n) ? n : null;
            btnNew.Enabled = (selection != null);
        }

        /// <summary>
        /// Makes a new folder under the folder picked and picks it.
        /// </summary>
        private void NewClick(object sender, EventArgs e)
        {
            if (selection == null)
            {
                return;
            }
            // The model owning the picked folder is cast to DataManager to reach CreateFolder; a
            // null result leaves the tree unchanged.
            DataManager dm = (DataManager)WorkspaceDef.DataManager.GetModel(selection);
            XmlNode folder = dm.CreateFolder(selection, null);
            if (folder != null)
            {
                TreeNode parent = FindNode(tree.Nodes, selection);
                // The new node is labelled from the folder's NAME attribute. Selecting it fires
                // TreeAfterSelect before selection is set to the new folder directly.
                TreeNode t = parent.Nodes.Add(folder.Attributes["NAME"].Value);
                t.Tag = folder;
                tree.SelectedNode = t;
                selection = folder;
            }
        }
    }
}
