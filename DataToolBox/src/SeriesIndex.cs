/*
 * A Windows Forms panel for browsing, adding and deleting the children of an XML series node, each
 * keyed by an index value. It maps index strings to nodes in a Hashtable and keeps the same
 * strings in an ArrayList sorted by a type-specific comparer, with table_idx marking the current
 * position. The buttons either move table_idx or call the DataManager inside a user operation.
 * They then reset the button states and raise IndexChanged with the old and new values and nodes.
 * Both tables stay empty until RefreshIndexes fills them from the series' children.
 */
using System;
using System.Resources;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;

using RendererInterfaces;
using Parameters;

namespace DataToolBox
{
	public class SeriesIndex : TableLayoutPanel
	{
		private Button         btnNext;
		private Button         btnPrev;
		private Button         btnAdd;
		private Button         btnDel;
		private IParameter     Index;
		private Hashtable      Items;
		private DataManager    dm;
		/// <summary>
		/// Position of the current entry in IndexTable, and 0 when the table is empty.
		/// </summary>
		private int            table_idx = 0;
		private XmlNode        SeriesNode;
		private ArrayList      IndexTable;
		private IComparer      Sorter;
		/// <summary>
		/// False while this class writes Index.Value itself, so indexChanged ignores those writes
		/// and only user edits go on to the IndexValue setter.
		/// </summary>
		private bool           user_event = true;
		/// <summary>
		/// Set once in the constructor from DataManager.IsReadOnly; Add and Delete are only ever
		/// enabled when it is true.
		/// </summary>
		private bool           read_write;
		
		private event IndexChangedEventHandler OnIndexChanged;

		protected void raise_OnIndexChanged(object sender, IndexChangedEventArgs e)
		{
			// Copying the delegate first means a handler removed after the null check cannot cause
			// a null invocation.
			IndexChangedEventHandler handler = OnIndexChanged;
			if(handler!=null)
				handler(sender,e);
		}

		private void btnAdd_Click(object sender, EventArgs e)
		{
			string    val_new, old_val = null;
			XmlNode   item, old_item = null;
		    GeneralManager  m;
		    int       tn;
			
			val_new = Index.Value;
			
			// With an empty table there is no current entry, so the event reports null for the old
			// value and node.
			if(IndexTable.Count>0)
			{
				old_val  = (string)IndexTable[table_idx];
				old_item = (XmlNode)Items[old_val];
			}
			
			m = (GeneralManager)dm.Container;
			m.StartUserOperation("Add a new item at index "+val_new+" in "+dm.GetNodeTypeDescription(SeriesNode));
			item = dm.AddItemInSeries(SeriesNode,val_new);
			m.EndUserOperation();

			Items[val_new] = item;
			IndexTable.Add(val_new);
			// Appending and then sorting keeps the comparer's order; with a numeric comparer,
			// adding "5" to ["3","7"] gives ["3","5","7"] and IndexOf sets table_idx to 1.
			IndexTable.Sort(Sorter);
			
            table_idx = IndexTable.IndexOf(val_new);

			tn = IndexTable.Count;
			// Navigation buttons are only recomputed when at least two entries exist.
			if(tn>1)
			{
				btnNext.Enabled      = table_idx < tn-1;
				btnPrev.Enabled      = table_idx > 0;
			}
			
			btnAdd.Enabled = false;
			btnDel.Enabled = this.read_write;
			
		    raise_OnIndexChanged(this,new IndexChangedEventArgs(old_val,val_new,old_item,item));
		}
		
		private void btnDel_Click(object sender, EventArgs e)
		{
			// old_val keeps the deleted value, while val_del is reused below for the value shown
			// afterwards.
			string             val_del = Index.Value, val, old_val = val_del;
			XmlNode          item_del, item;
            int               tn, j;
            GeneralManager    m;
            
            item_del = (XmlNode)Items[val_del];

            m = (GeneralManager)dm.Container;
			m.StartUserOperation("Delete item at index "+val_del+" in "+dm.GetNodeTypeDescription(SeriesNode));
            dm.RemoveItemFromSeries(SeriesNode,item_del);
			m.EndUserOperation();
			
			Items.Remove(val_del);
			IndexTable.Remove(val_del);
			
			tn = IndexTable.Count;
			if(tn>1)
			{
				j = table_idx;
				// If the deleted entry was the last one, table_idx now equals Count and steps
				// back: deleting the third of three entries leaves Count 2 and table_idx 1.
				// Otherwise the same table_idx now points at the entry that followed the deleted
				// one.
				if(j>=tn) table_idx=j-1;
				
				btnNext.Enabled    = table_idx < tn-1;
				btnPrev.Enabled    = table_idx > 0;
			}
			else
			{
				table_idx          = 0;
				btnNext.Enabled    = false;
				btnPrev.Enabled    = false;
				// Delete stays enabled while one entry remains, because that entry becomes the
				// shown item.
				if(tn==0)
				{
					btnDel.Enabled = false;
				}
			}
			
			if(tn>0)
			{
				val_del = (string)IndexTable[table_idx];
				// Suppressing indexChanged here stops the IndexValue setter from running and
				// raising a second event.
				user_event = false;
				Index.Value = val_del;
				
				raise_OnIndexChanged(this,new IndexChangedEventArgs(old_val,val_del,item_del,(XmlNode)Items[val_del]));
				user_event = true;
			}
			else
			{
				// When the series is now empty, the parameter keeps the deleted value and the
				// event reports null for the new value and node.
				raise_OnIndexChanged(this,new IndexChangedEventArgs(val_del,null,item_del,null));			
			}
		}
		
		private void btnNext_Click(object sender, EventArgs e)
		{
			string   old_val, val;
			
			old_val = Index.Value;
			// Next is only enabled while table_idx < Count-1, so the pre-increment stays in range.
			val = (string)IndexTable[++table_idx];
			
			user_event = false;
			Index.Value = val;
			
			btnPrev.Enabled   = true;
			btnNext.Enabled   = table_idx < IndexTable.Count-1;

            raise_OnIndexChanged(this,
                                 new IndexChangedEventArgs(old_val,val,
		                                                   (XmlNode)Items[old_val],
		                                                   (XmlNode)Items[val]));
		    user_event = true;
		}
		
		private void btnPrev_Click(object sender, EventArgs e)
		{
			string   old_val, val;
			
			old_val = Index.Value;
			val = (string)IndexTable[--table_idx];
			
			user_event = false;
			Index.Value = val;
			
			btnPrev.Enabled   = table_idx > 0;
			btnNext.Enabled   = true;
            raise_OnIndexChanged(this,
                                 new IndexChangedEventArgs(old_val,val,
		                                                   (XmlNode)Items[old_val],
		                                                   (XmlNode)Items[val]));
		    user_event = true;
		}
		
		/// <summary>
		/// Handler for the parameter's ValueChanged event; it passes user edits to the IndexValue
		/// setter, which updates the buttons and raises IndexChanged.
		/// </summary>
		private void indexChanged(object sender, ParameterValueChangedEventArgs e)
		{
			if(user_event)
		    {
		        IndexValue = e.NewValue;
		    }
		}

		public SeriesIndex(DataManager mdl, XmlNode Series)
		{
			bool success = false;
			// If any step throws, the finally block disposes the half-built panel, and the
			// exception still propagates.
			try
			{
				ResourceManager rm = new ResourceManager("DataToolBox.Icons",
                                                          Assembly.GetExecutingAssembly());
								
				this.user_event   = true;
				
				ToolTip tp = new ToolTip();
				tp.SetToolTip(btnAdd = new Button(),"Add a new item with this index");
				btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
				btnAdd.Image = (Image)rm.GetObject("create");

				tp.SetToolTip(btnDel = new Button(),"Delete the item at this index");
				btnDel.Click += new System.EventHandler(this.btnDel_Click);
				btnDel.Image = (Image)rm.GetObject("delete");

				tp.SetToolTip(btnNext = new Button(),"Move to the next item");
				btnNext.Click += new System.EventHandler(this.btnNext_Click);
				btnNext.Image = (Image)rm.GetObject("next");

				tp.SetToolTip(btnPrev = new Button(),"Move to the previous item");
				btnPrev.Click += new System.EventHandler(this.btnPrev_Click);
				btnPrev.Image = (Image)rm.GetObject("previous");

				mdl.GetModelNode(Series);
				XmlNode ind = mdl.GetIndexDef(Series);
				Index = ParametersManager.BuildParameter(ind);
				Index.ValueChanged += new ParameterValueChangedEventHandler(this.indexChanged);
				// This comparer is used for every sort of IndexTable, so the order of entries
				// follows the index parameter's type.
				Sorter = ParametersManager.GetSorter(Index.TypeName);

				dm = mdl;
				SeriesNode = Series;

				// Two 32-pixel rows: the label and the index editor sit in the wide first column,
				// Add and Delete in the top row, and Previous and Next in the bottom row.
				this.RowCount          = 2;
				this.ColumnCount       = 3;
				RowStyles.Add(new RowStyle(SizeType.Absolute,32F));
				RowStyles.Add(new RowStyle(SizeType.Absolute,32F));
				ColumnStyles.Add(new ColumnStyle(SizeType.Percent,80F));
				ColumnStyles.Add(new ColumnStyle(SizeType.Percent,10F));
				ColumnStyles.Add(new ColumnStyle(SizeType.Percent,10F));

				Control ctl = Index.FormControl;
				Label lb = new Label();
				lb.AutoSize = false;
				lb.Dock = DockStyle.Fill;
				lb.Text = "Type an index value to find an item or create a new one :";
				Controls.Add(lb, 0, 0);
				Controls.Add(ctl, 0, 1);
				Controls.Add(btnAdd, 1, 0);
				Controls.Add(btnDel, 2, 0);
				Controls.Add(btnPrev, 1,1);
				Controls.Add(btnNext, 2, 1);
			
				ctl.Dock=DockStyle.Fill;
				btnAdd.Dock = DockStyle.Fill;
				btnDel.Dock = DockStyle.Fill;
				btnNext.Dock = DockStyle.Fill;
				btnPrev.Dock = DockStyle.Fill;
				this.AutoSize = false;
				this.Height = 2*32;
				
				this.read_write   = !mdl.IsReadOnly(Series);
				btnAdd.Enabled    = this.read_write;
				btnDel.Enabled    = this.read_write;

				// Both tables start empty, and RefreshIndexes fills them.
				this.Items        = new Hashtable();
				this.IndexTable   = new ArrayList();
				success = true;
			}
			finally
			{ if(!success) Dispose(true); }
		}
		
		public string IndexValue
		{
			get { return Index.Value; }
			set
			{
				// Add is enabled only for a value that has no item yet, and Delete only for an
				// existing one. table_idx moves only when the value is already in the table, so
				// for a new value the navigation continues from the previous position.
				string    old_val, val;
				int       idx;
	            XmlNode   item;

	            old_val = Index.Value;
                user_event = false;
				Index.Value = value;
				user_event = true;
				item = (XmlNode)Items[value];
				if(item!=null)
				{
					btnAdd.Enabled = false;
					btnDel.Enabled = read_write;
				}
				else
				{
					btnAdd.Enabled = read_write;
					btnDel.Enabled = false;
				}
				idx = IndexTable.IndexOf(value);
				if(idx!=-1)
				{
					table_idx      = idx;
				}
				
				btnNext.Enabled = table_idx < IndexTable.Count-1;
				btnPrev.Enabled = table_idx > 0;
				
				// Index.Value is read back after the assignment, so the event reports the value
				// the parameter actually holds.
				raise_OnIndexChanged(this,
				                     new IndexChangedEventArgs(old_val,Index.Value,
				                                               (XmlNode)Items[old_val],
				                                               item));
			}
		}

		public XmlNode Item
		{
			// Hashtable returns null for a missing key, so this is null whenever the typed value
			// has no item.
			get { return ((XmlNode)Items[Index.Value]); }
		}
		
		public event IndexChangedEventHandler IndexChanged
		{
			add     { OnIndexChanged += value; }
			remove  { OnIndexChanged -= value; }
		}

		public void RefreshIndexes()
		{
			Items.Clear();
			IndexTable.Clear();
		    // Children for which GetItemIndex returns null are skipped. A duplicate index would
		    // appear twice in IndexTable, while Items keeps only the last node.
		    foreach(XmlNode n in SeriesNode.ChildNodes)
		    {
		        string ind = dm.GetItemIndex(n);
		        if(ind!=null)
		        {
		            IndexTable.Add(ind);
		            Items[ind]=n;
		        }
		    }
		    IndexTable.Sort(Sorter);

		    btnPrev.Enabled = false;
		    if(Items.Count>1)
		    {
		        btnNext.Enabled = true;
		        btnAdd.Enabled = false;
		        btnDel.Enabled = read_write;
		    }
		    else
		    {
		        btnNext.Enabled = false;
		        btnAdd.Enabled = false;
		        btnDel.Enabled = read_write && Items.Count>0;
		    }
		    // The previous position is discarded, so the panel always lands on the first sorted
		    // entry and the event reports a null old value and node.
		    table_idx = 0;
		    if(Items.Count>0)
		    {
		        string val = (string)IndexTable[0];
		        user_event = false;
		        Index.Value = val;
		        raise_OnIndexChanged(this,
		                             new IndexChangedEventArgs(null,val,null,
		                             (XmlNode)Items[val]));
		        user_event = true;
		    }
		}
	}
}
