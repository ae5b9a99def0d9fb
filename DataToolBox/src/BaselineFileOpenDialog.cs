/*
 * Shows the baselines it is given as a tree in a modal form and reports which one the user picked.
 * The constructor builds the controls and then fills the tree, with each baseline hung under its
 * parent's node. Selections are recorded as they happen and read back through SelectedBaseline.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
namespace DataToolBox
{
	public class BaselineFileOpenDialog : Form
	{
		// Fields
		private Container components;
		private Button btnCancel;
		private Button btnOk;
		private Hashtable nodes;
		private Label label1;
		private TreeView lstBaselines;
		// the baseline last selected, kept for when the closed dialog's tree has no handle any more (Mono)
		private Baseline selectedBaseline;

		// Methods
		public BaselineFileOpenDialog(Baseline[] ListOfBaselines)
		{
			// Stays false if InitializeComponent or FillList throws, so the finally block disposes
			// the half-built form before the exception propagates.
			bool initialized = false;
			try
			{
				this.InitializeComponent();
				this.FillList(ListOfBaselines);
				initialized = true;
			}
			finally
			{
				if (!initialized)
				{
					base.Dispose(true);
				}
			}
		}

		private void DisposeComponents()
		{
			Container components = this.components;
			if (components != null)
			{
				components.Dispose();
			}
		}
		
		private void FillList(Baseline[] ListOfBaselines)
		{
			// The icons come from the resources of the assembly that holds DataManager. Any
			// baseline with no icon of its own gets the "__default_bl__" image.
			ResourceManager manager = new ResourceManager("DataToolBox.Icons", Assembly.GetAssembly(typeof(DataManager)));
			this.nodes = new Hashtable();
			this.lstBaselines.ImageList = new ImageList();
			Image image = (Image) manager.GetObject("database");
			this.lstBaselines.ImageList.Images.Add("__default_bl__", image);
			int index = 0;
			if (0 < ListOfBaselines.Length)
			{
				index = 0;
				do
				{
					this.AddTreeNode(ListOfBaselines[index]);
					index++;
				}
				while (index < ListOfBaselines.Length);
			}
			this.lstBaselines.ExpandAll();
		}
		
		/// <summary>
		/// Nodes are cached in the nodes table by name, so a name that is already present returns
		/// its existing node and is never added twice. A missing parent is added first by
		/// recursion: if C's parent is B and B's parent is A, then passing C first still builds A
		/// &gt; B &gt; C.
		/// </summary>
		private TreeNode AddTreeNode(ToolInterfaces.IBaseline bl)
		{
			TreeNode node = (TreeNode) this.nodes[bl.Name];
			if (node == null)
			{
				if (bl.ParentBaseline != null)
				{
					TreeNode parentNode = (TreeNode) this.nodes[bl.ParentBaseline.Name];
					if (parentNode == null)
					{
						parentNode = this.AddTreeNode(bl.ParentBaseline);
					}
					node = parentNode.Nodes.Add(bl.Name);
					node.Tag = bl;
					this.nodes[bl.Name] = node;
				}
				else
				{
					node = this.lstBaselines.Nodes.Add(bl.Name);
					node.Tag = bl;
					this.nodes[bl.Name] = node;
				}
				if (bl.Icon != null)
				{
					this.lstBaselines.ImageList.Images.Add(bl.Icon);
					// The icon just added is the last image, so Count - 1 is its index; with only
					// the default image at 0, the first custom icon gets index 1.
					node.ImageIndex = this.lstBaselines.ImageList.Images.Count - 1;
					return node;
				}
				node.ImageKey = "__default_bl__";
			}
			return node;
		}

		private void InitializeComponent()
		{
			ComponentResourceManager manager = new ComponentResourceManager(typeof(BaselineFileOpenDialog));
			this.Icon = (Icon) manager.GetObject("logo_zenrovex");
            this.lstBaselines = new System.Windows.Forms.TreeView();
            this.label1 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstBaselines
            // 
            this.lstBaselines.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lstBaselines.Location = new System.Drawing.Point(8, 30);
            this.lstBaselines.Name = "lstBaselines";
            this.lstBaselines.Size = new System.Drawing.Size(462, 164);
            this.lstBaselines.TabIndex = 0;
            this.lstBaselines.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.lstBaselines_AfterSelect);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(202, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Please select a baseline in the list below :";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(375, 201);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 32);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(277, 201);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(92, 32);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // BaselineFileOpenDialog
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(478, 239);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lstBaselines);
            this.Name = "BaselineFileOpenDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Open a baseline";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		
		[HandleProcessCorruptedStateExceptions()]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// A return inside try still runs the finally block, so base.Dispose(true) is
					// called even if disposing the container throws.
					this.DisposeComponents();
					return;
				}
				finally
				{
					base.Dispose(true);
				}
			}
			base.Dispose(false);
		}
		
		private void lstBaselines_AfterSelect(object sender, TreeViewEventArgs e)
		{
			this.selectedBaseline = (Baseline) e.Node.Tag;
		}

		// Properties
		public Baseline SelectedBaseline
		{
			get
			{
				// The tree's current selection is preferred; the field set in AfterSelect is the
				// fallback when there is none.
				if (this.lstBaselines.SelectedNode != null)
				{
					return (Baseline) this.lstBaselines.SelectedNode.Tag;
				}
				return this.selectedBaseline;
			}
		}
	}
}
