/*
 * The preferences menu: a tree of Slices, each a titled section (CanBeExpanded) or a setting whose
 * Item is the Parameters input that edits it. SlicesControl shows the tree from ParentSlice and
 * raises SliceClicked with the slice the user picks.
 */
using System.Collections;
using System.Windows.Forms;

namespace BrileBex
{
	public class Slice
	{
		private string text;
		private object item;
		private bool can_be_expanded;
		private ArrayList children = new ArrayList();

		public Slice(string t)
		{
			text = t;
		}

		public string Text { get { return text; } }

		/// <summary>
		/// What the slice stands for (a Parameters input for a setting), or null
		/// </summary>
		public object Item {
			get { return item; }
			set { item = value; }
		}

		public bool CanBeExpanded {
			get { return can_be_expanded; }
			set { can_be_expanded = value; }
		}

		public Slice[] ChildSlices {
			get { return (Slice[])children.ToArray(typeof(Slice)); }
		}

		public void AddChild(Slice s)
		{
			children.Add(s);
		}
	}

	internal class SlicesControl : TreeView
	{
		private bool show_only_expandable;
		private Hashtable slices = new Hashtable();
		private Slice parent_slice;

		public event SliceClickedEventHandler SliceClicked;

		/// <summary>
		/// Show the sections only, not the settings they hold
		/// </summary>
		public bool ShowOnlyExpandable {
			get { return show_only_expandable; }
			set {
				show_only_expandable = value;
				FillTree();
			}
		}

		/// <summary>
		/// The slices kept for each data node
		/// </summary>
		public Hashtable Slices { get { return slices; } }

		/// <summary>
		/// The root of the tree shown
		/// </summary>
		public Slice ParentSlice {
			get { return parent_slice; }
			set {
				parent_slice = value;
				FillTree();
			}
		}

		private TreeNode BuildNode(Slice s)
		{
			TreeNode n = new TreeNode(s.Text);
			n.Tag = s;
			foreach (Slice child in s.ChildSlices) {
				if (!show_only_expandable || child.CanBeExpanded)
					n.Nodes.Add(BuildNode(child));
			}
			return n;
		}

		private void FillTree()
		{
			Nodes.Clear();
			if (parent_slice != null) {
				Nodes.Add(BuildNode(parent_slice));
				ExpandAll();
			}
		}

		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			base.OnAfterSelect(e);
			SliceClickedEventHandler tmp = SliceClicked;
			if (tmp != null && e.Node != null)
				tmp(this, (Slice)e.Node.Tag);
		}
	}
}
