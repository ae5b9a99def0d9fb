/*
 * Lists the valid .xws templates found under the repository folder as a checkable tree of
 * templates, element groups and elements. A template node holds a TemplateSelection, a group node
 * holds the matching ElementSelection, and a leaf holds the full definition file path of an
 * element. A check made by the user spreads to all nodes below it and rebuilds TemplateSelections.
 * That table is keyed by the displayed template name and holds only templates with at least one
 * checked element. DisplayOnly blocks every check, and Panel lets the tree be hosted in another
 * form.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace DataToolBox
{
	/// <summary>
	/// Browses the templates (workspace folders) of the workspace repository and
	/// lets the user pick the models, renderers and tools of each.
	/// </summary>
	public class RepositoryBrowser : Form
	{
		private Panel pnlBrowser;
		private Label label1;
		private TreeView treeElements;
		private Button btnOk;
		private Button btnCancel;
		private Hashtable selections;
		private bool displayOnly;

		public RepositoryBrowser()
		{
			InitializeComponent();
			// The parameterless form offers models, renderers and tools, while the other
			// constructor offers a single element type.
			FillTree(new WorkspaceElementType[] { WorkspaceElementType.Database, WorkspaceElementType.Renderer, WorkspaceElementType.Tool });
		}

		public RepositoryBrowser(WorkspaceElementType t)
		{
			InitializeComponent();
			FillTree(new WorkspaceElementType[] { t });
		}

		/// <summary>
		/// Selected elements: template name as key, TemplateSelection as value.
		/// </summary>
		public Hashtable TemplateSelections
		{
			get { return selections; }
			set { selections = value; }
		}

		public bool DisplayOnly
		{
			get { return displayOnly; }
			set { displayOnly = value; }
		}

		/// <summary>
		/// The control holding the browser, to be shown inline in another form.
		/// </summary>
		public Panel Panel
		{
			get { return pnlBrowser; }
		}

		private void FillTree(WorkspaceElementType[] types)
		{
			selections = new Hashtable();
			string repo = WorkspaceDef.WorkspaceRepositoryPath;
			// When the registry gives no path or the folder is missing, the tree stays empty and
			// TemplateSelections is an empty table.
			if (repo == null || !Directory.Exists(repo))
				return;

			foreach (string file in Directory.GetFiles(repo, "*.xws", SearchOption.AllDirectories))
			{
				WorkspaceDef w = new WorkspaceDef();
				w.ReadTemplateFile(file);
				if (!w.IsValid)
					continue;
				TemplateSelection sel = new TemplateSelection(w);
				string name = w.Name;
				// A template whose name is already shown uses its root folder instead, so a second
				// template named Demo appears under its folder path and gets its own selection
				// key.
				foreach (TreeNode other in treeElements.Nodes)
					if (other.Text == name)
						name = w.RootPath;
				TreeNode template = new TreeNode(name);
				template.Tag = sel;
				foreach (WorkspaceElementType t in types)
				{
					switch (t)
					{
						case WorkspaceElementType.Database:
							AddElementNodes(template, t, sel.Models);
							break;
						case WorkspaceElementType.Renderer:
							AddElementNodes(template, t, sel.Renderers);
							break;
						case WorkspaceElementType.Tool:
							AddElementNodes(template, t, sel.Tools);
							break;
					}
				}
				// Templates that offer none of the requested types are left out of the tree.
				if (template.Nodes.Count > 0)
					treeElements.Nodes.Add(template);
			}
			treeElements.ExpandAll();
		}

		private void AddElementNodes(TreeNode template, WorkspaceElementType t, ElementSelection es)
		{
			// The rule is switched to AddAllThenIgnore only to list the folder's elements. Setting
			// IgnoreAll afterwards leaves nothing selected until the user checks elements.
			es.Rule = ElementSelectionRule.AddAllThenIgnore;
			BaseWorkspaceElement[] elements = es.GetListOfElements(t);
			es.Rule = ElementSelectionRule.IgnoreAll;
			if (elements == null)
				return;
			TreeNode group = template.Nodes.Add(es.Path);
			group.Tag = es;
			foreach (BaseWorkspaceElement el in elements)
			{
				TreeNode n = group.Nodes.Add(el.Label);
				n.Tag = es.WorkspacePath + es.Path + "\\" + el.DefinitionFile;	// as ElementSelection.GetListOfElements matches it
			}
		}

		/// <summary>
		/// Rebuilds the selections from the checked elements of each template.
		/// </summary>
		private void UpdateSelections()
		{
			selections.Clear();
			foreach (TreeNode template in treeElements.Nodes)
			{
				bool used = false;
				foreach (TreeNode group in template.Nodes)
				{
					ElementSelection es = (ElementSelection)group.Tag;
					// Settings are rebuilt from scratch on every check, so unchecking removes a
					// path. A group with checked leaves becomes IgnoreAllThenAdd over exactly
					// those definition paths.
					es.RuleSettings.Clear();
					foreach (TreeNode n in group.Nodes)
						if (n.Checked)
							es.RuleSettings.Add(n.Tag);
					if (es.RuleSettings.Count > 0)
					{
						es.Rule = ElementSelectionRule.IgnoreAllThenAdd;
						used = true;
					}
					else
						es.Rule = ElementSelectionRule.IgnoreAll;
				}
				if (used)
					selections[template.Text] = template.Tag;
			}
		}

		private void treeElements_BeforeCheck(object sender, TreeViewCancelEventArgs e)
		{
			e.Cancel = displayOnly;
		}

		private void treeElements_AfterCheck(object sender, TreeViewEventArgs e)
		{
			// A user check on a template or a group applies to all its elements
			if (e.Action != TreeViewAction.Unknown)
			{
				// Checks set by this loop raise AfterCheck with TreeViewAction.Unknown, which the
				// test above ignores, so the cascade runs once. Two levels reach from a template
				// down to its elements.
				foreach (TreeNode n in e.Node.Nodes)
				{
					n.Checked = e.Node.Checked;
					foreach (TreeNode m in n.Nodes)
						m.Checked = e.Node.Checked;
				}
				UpdateSelections();
			}
		}

		private void InitializeComponent()
		{
			this.pnlBrowser = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.treeElements = new System.Windows.Forms.TreeView();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.pnlBrowser.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlBrowser
			// 
			this.pnlBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlBrowser.Controls.Add(this.treeElements);
			this.pnlBrowser.Controls.Add(this.label1);
			this.pnlBrowser.Location = new System.Drawing.Point(0, 0);
			this.pnlBrowser.Name = "pnlBrowser";
			this.pnlBrowser.Size = new System.Drawing.Size(478, 280);
			this.pnlBrowser.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(478, 24);
			this.label1.TabIndex = 0;
			this.label1.Text = "Check the elements of the repository to use :";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// treeElements
			// 
			this.treeElements.CheckBoxes = true;
			this.treeElements.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeElements.Name = "treeElements";
			this.treeElements.TabIndex = 1;
			this.treeElements.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeElements_BeforeCheck);
			this.treeElements.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeElements_AfterCheck);
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(277, 287);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(92, 32);
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "Ok";
			this.btnOk.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(375, 287);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(94, 32);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// RepositoryBrowser
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(478, 325);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.pnlBrowser);
			this.Name = "RepositoryBrowser";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Elements from the repository";
			this.pnlBrowser.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
