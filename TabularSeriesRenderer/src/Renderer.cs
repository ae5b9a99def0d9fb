using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using RendererInterfaces;
using ToolInterfaces;
using Parameters;
using System.Drawing;


namespace TabularSeriesRenderer
{
    // Class that renders a workspace item on the workspace form
	public class Renderer : IRenderer
	{
		// a Listview to display the table
		private ListView list;
		// the label that titles a table
		private Label selectedLabel;

		private IRendererContext myContext;
	
		// event handlers requested for the workspace form (in appliction section)
		IWorkspaceForm.DisplayEventHandler DisplayHandler;
		IWorkspaceForm.ItemEventHandler ItemDeletedHandler;
		IWorkspaceForm.ItemEventHandler ItemCreatedHandler;
		IWorkspace.BaselineEventHandler BaselineHandler;
		IWorkspace.DatabaseEventHandler DatabaseHandler;

		// current selection made by the user
		private ArrayList Selection;

		ToolStripButton CollapseBtn, ExpandBtn;
		int nbCollapsed;

		Hashtable TablesCache;
		ArrayList Titles;
    
		// Selection event for application
		private event IWorkspaceForm.SelectionEventHandler OnItemSelected;

		// Redraw the table in the container
		private void RefreshList(XmlNode parent, ArrayList items)
		{
			// first clear the current window from any visuel
			myContext.ParentControl.Controls.Clear();
			Titles.Clear();
			
			// refresh first the items to display
			if (items != null)
			foreach (XmlNode Node in items)
			{
				IDataModel dm = myContext.ParentForm.DataManager.GetModel( Node );
				if (dm != null)
				{
					if ( dm.GetNodeType(Node) == DataToolTypes.DTT_Series)
					{
						RenderTable( Node, dm );
					}
				}
			}
			if (parent != null)
			{
				IDataModel dm = myContext.ParentForm.DataManager.GetModel( parent );
				if (dm != null)
				{
					if ( dm.GetNodeType(parent) == DataToolTypes.DTT_Series)
					{
						RenderTable( parent, dm );
						((TableHandler)(TablesCache[parent])).Table.Dock = DockStyle.Fill;
					}
				}
			}
		}

		private void RefreshTitles(XmlNode dummy, ArrayList items)
		{			
			foreach (Label l in items)
			{	
				TableHandler hdl = (TableHandler)(l.Tag);
				l.Image = GetThumbnail(hdl.Series);
			}
		}

		private Image GetThumbnail( XmlNode Series )
		{
			IDataModel model = myContext.ParentForm.Model;
			if ( model != null )
			{
				string key = model.GetItemImageKey(Series);
				if (key != null)
					return model.LargeIcons.Images[key];
			}
			return null;
		}

		private void FillTable(TableHandler hdl)
		{
			ListView list = hdl.Table;
			// fill the ListView with the content
			int nbcol = 0;
			ListViewItem li;
			XmlNode Node;
			ColumnHeader ch;

			IDataModel model = hdl.Model;
			nbcol = 0;
			ArrayList Lgn = myContext.ParentForm.DataManager.GetAllItemsOrdered( hdl.Series );

			if (hdl.horiz)
			{	// keep the first column, the attributes' names
				while (list.Columns.Count > 1)
					list.Columns.RemoveAt(1);
			}
			else
				list.Items.Clear();
			
			foreach (XmlNode n in Lgn)
			{
				string index;
				
				index = model.GetItemIndex(n);
				if (index == null)
					continue;
				if (hdl.horiz)
				{	ch = list.Columns.Add(index);
					ch.Tag = n;
					ch.TextAlign = HorizontalAlignment.Center;
					hdl.Indexes[n] = ch;
					nbcol ++;
					foreach (ListViewItem la in list.Items)
					{	Node = (XmlNode)(la.Tag);
						if (nbcol == 1) // create the first cell of the line
						{	la.SubItems.Clear();
							la.Text = Node.Attributes["DESC"].Value;
						}
						XmlAttribute attr = n.Attributes[Node.Attributes["NAME"].Value];
						if (attr != null)
							la.SubItems.Add(attr.Value);
						else
							la.SubItems.Add("");
					}
					ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize );
				}
				else
				{	 
					li = list.Items.Add(index);
					li.Tag = n;
					hdl.Indexes[n] = li;
					nbcol = 0;
					li.SubItems.Clear();
					foreach (ColumnHeader col in list.Columns)
					{
						XmlNode attrDef = (XmlNode)(col.Tag);
						nbcol ++;
						if (nbcol ==1)
						{
							li.Text = model.GetItemIndex(n);
						}
						else
						{
							XmlAttribute attr = n.Attributes[attrDef.Attributes["NAME"].Value];
							if (attr != null)
								li.SubItems.Add(attr.Value);
							else
								li.SubItems.Add("");
						}
					}
				}
			}
			if (hdl.horiz)	// sized again together: a column sized while it is the last one fills the list
				list.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
		}

		private void RenderTable(XmlNode Series, IDataModel dm)
		{
			ListView list = new ListView();
			Label title = new Label();
			TableHandler hdl = new TableHandler(Series, dm, title, list);
			ColumnHeader ch;

			XmlNode seriesDef = dm.GetModelNode(Series);
			if (seriesDef != null)
			{	// check if renderer options say otherwise - vertical orientation
				if (seriesDef.Attributes["RENDEROPTIONS"] != null &&
					seriesDef.Attributes["RENDEROPTIONS"].Value.ToLower() == "orientation=vertical")
					hdl.horiz = false;
				list.Dock = DockStyle.Top;
				list.View = View.Details;
				list.FullRowSelect = !(hdl.horiz);
				list.GridLines = true;
				list.AllowColumnReorder = false;
				if (hdl.horiz)
					list.ColumnClick += new ColumnClickEventHandler(this.ColumnClicked);
				else
					list.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.ItemClicked);
				list.Tag = hdl;

				// build the first column
				list.Columns.Clear();
				list.Items.Clear();
				
				if (hdl.horiz)
				{	// build column for attributes list
					ch = list.Columns.Add("Attributes / Indexes");
					ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
					// build rows for attributes
					foreach (XmlNode n in seriesDef)
						if ( n.Name == "ATTRIBUTE" )
						{	// Add a new row for that attribute
							string atttitle = n.Attributes["DESC"].Value;
							ListViewItem li;
							
							li = new ListViewItem( atttitle );
							li.Tag = n;
							li.UseItemStyleForSubItems = false;
							list.Items.Add( li );
						}
				}
				else
				{	// build column for indexes list
					ch = list.Columns.Add("Indexes / Attributes");
					ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
					// build a column for each attribute
					foreach (XmlNode n in seriesDef)
						if ( n.Name == "ATTRIBUTE" )
						{
							string atttitle = n.Attributes["DESC"].Value;
						
							// Add a new column for that attribute
							ch = new ColumnHeader();
							ch.Text = atttitle;
							ch.Tag = n;
							ch.TextAlign = HorizontalAlignment.Center;
							ch.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
							list.Columns.Add(ch);
						}
				}
				FillTable(hdl);
				myContext.ParentControl.Controls.Add(list);
				//add a title above the table
				title.Tag = hdl;
				title.Dock = DockStyle.Top;
				title.AutoSize = false;
				title.Image = GetThumbnail(Series);
				title.ImageAlign = ContentAlignment.MiddleLeft;
				title.Text = "        " + Series.Attributes["NAME"].Value;
				title.BackColor = System.Drawing.Color.DarkCyan;
				title.Font = new Font("Arial", 14F, FontStyle.Bold);
				title.ForeColor = System.Drawing.Color.Black;
				myContext.ParentControl.Controls.Add(title);
				title.Click += new EventHandler(this.TitleClicked);
				title.DoubleClick += new EventHandler(this.TitleDblClicked);
				Titles.Add(title);
				TablesCache[Series] = hdl;
			}
		}

		// event handler from parentform (Display new rootitem from workspaceform)
		private void DisplayEventHandler(object sender, IWorkspaceForm.DisplayEventArgs e)
		{
			object[] p = new object[2];
			p[0] = e.ParentItem;
			p[1] = e.DisplayedItems;
			myContext.ParentControl.Invoke( new RefreshHandler(this.RefreshList), p );
		}

		private void ItemDeletedEventHandler(object sender, IWorkspaceForm.ItemEventArgs e)
		{
			object[] p = new object[1];
			p[0] = e.OldItem;
			myContext.ParentControl.Invoke( new DeleteHandler(this.DeleteElement), p );
		}

		private void BaselineEventHandler(object sender, BaselineEventArgs e)
		{
			object[] p = new object[2];
			p[0] = null;
			p[1] = Titles;
			myContext.ParentControl.Invoke( new RefreshHandler(this.RefreshTitles), p );
		}

		private void SaveEventHandler(object sender)
		{
			object[] p = new object[2];
			p[0] = null;
			p[1] = Titles;
			myContext.ParentControl.Invoke( new RefreshHandler(this.RefreshTitles), p );
		}

		private void DeleteElement( XmlNode n )
		{
			IDataModel model = myContext.ParentForm.DataManager.GetModel(n);
			if (model != null)
			{
				DataToolTypes dtype = model.GetNodeType(n);
				if (dtype == DataToolTypes.DTT_Series)
				{
					TableHandler handler = (TableHandler)(TablesCache[n]);
					if (handler != null)
					{
						myContext.ParentControl.Controls.Remove(handler.Table);
						myContext.ParentControl.Controls.Remove(handler.Title);
						TablesCache.Remove(n);
						if (handler is IDisposable)
							((IDisposable)handler).Dispose();
					}
				}
				else if (dtype == DataToolTypes.DTT_SeriesItem )
				{
					// retrieve parent item
					TableHandler handler = (TableHandler) TablesCache[n.ParentNode];
					if (handler != null)
					{
						if (handler.horiz)
						{
							ColumnHeader	ch = (ColumnHeader)(handler.Indexes[n]);
							if (ch != null)
							{	// the rows' cells of that column go with it
								foreach (ListViewItem li in handler.Table.Items)
									li.SubItems.RemoveAt(ch.Index);
								handler.Table.Columns.Remove(ch);
							}
						}
						else
						{
							ListViewItem li = (ListViewItem)( handler.Indexes[n] );
							if (li != null)
								handler.Table.Items.Remove(li);
						}
					}
				}
			}
		}

		// event handler from parentform (Create new item)
		private void ItemCreatedOrModifiedEventHandler(object sender, IWorkspaceForm.ItemEventArgs e)
		{
			object[] p = new object[1];
			p[0] = e.NewItem;
			myContext.ParentControl.Invoke( new RenderHandler(this.RefreshNewItem), p );
		}

		// a new node is defined and must be added in list
		private void RefreshNewItem( XmlNode n )
		{
			IDataModel model = myContext.ParentForm.DataManager.GetModel(n);
			if (model != null)
			{
				DataToolTypes dtype = model.GetNodeType(n);
				if (dtype == DataToolTypes.DTT_Series)
				{
					TableHandler hdl = (TableHandler)(TablesCache[n]);
					if (hdl != null)
					{	// rename the title and refill the table (items removed from the series)
						hdl.Title.Text = n.Attributes["NAME"].Value;
						FillTable( hdl );
					}
					else
					{
						// Create a n table window for this element
						RenderTable( n, model );
					}
				}
				else if (dtype == DataToolTypes.DTT_SeriesItem )
				{
					// retrieve parent item
					XmlNode parent = n.ParentNode;
					if ( parent != null )
					{
						TableHandler hdl = (TableHandler)(TablesCache[parent]);
						if ( hdl != null )
						{	// update the series
							FillTable( hdl );
						}
					}
				}
			}
		}

		// item selected in table
		private void ItemClicked(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			ListView list = (ListView)sender;
			ListViewItem li = e.Item;
			// get the source from the tag memebr of the ListView
			TableHandler handler = (TableHandler)(list.Tag);
			if (!handler.horiz)
			{	// we can only select in vertical view mode
				Selection.Clear();

				if (selectedLabel != null)
				{
					selectedLabel.BackColor = System.Drawing.Color.DarkCyan;
					selectedLabel = null;
				}

				if (e.IsSelected && li.Tag != null)
				{   handler.SelectedIndex = li.Index;
					// send the selection event to the workspace form
					Selection.Add((XmlNode)(li.Tag));
				}
				else
				{
					handler.SelectedIndex = -1;
				}
				IWorkspaceForm.SelectionEventArgs ee = new IWorkspaceForm.SelectionEventArgs(Selection);
				if (OnItemSelected != null)
					OnItemSelected(this, ee);
			}
		}

		private void ColumnClicked(object sender, ColumnClickEventArgs e)
		{
			ListView list = (ListView)sender;
			TableHandler handler = (TableHandler)(list.Tag);
			ColumnHeader ch = list.Columns[e.Column];
			if (handler.horiz)
			{
				Selection.Clear();

				if (selectedLabel != null)
				{
					selectedLabel.BackColor = System.Drawing.Color.DarkCyan;
					selectedLabel = null;
				}

				if (handler.SelectedIndex >= 0 && handler.SelectedIndex < list.Columns.Count)	// gone with a deleted item or a refill
				{
					foreach (ListViewItem li in list.Items)
					{
						li.SubItems[handler.SelectedIndex].BackColor = list.BackColor;
						li.SubItems[handler.SelectedIndex].ForeColor = list.ForeColor;
					}
				}
				if (ch.Tag != null)
				{   handler.SelectedIndex = e.Column;
					foreach (ListViewItem li in list.Items)
					{
						li.SubItems[handler.SelectedIndex].BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Highlight);
						li.SubItems[handler.SelectedIndex].ForeColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.HighlightText);
					}
					// send the selection event to the workspace form
					Selection.Add((XmlNode)(ch.Tag));
				}
				else
				{
					handler.SelectedIndex = -1;
				}
				IWorkspaceForm.SelectionEventArgs ee = new IWorkspaceForm.SelectionEventArgs(Selection);
				if (OnItemSelected != null)
					OnItemSelected(this, ee);
			}
		}

		// a title is selected
		private void TitleClicked(object sender, System.EventArgs e)
		{
			Label l = (Label)sender;
			if (selectedLabel != null)
				selectedLabel.BackColor = System.Drawing.Color.DarkCyan;
			l.BackColor = System.Drawing.Color.Aquamarine;
			selectedLabel = l;

			TableHandler handler = (TableHandler)(l.Tag);

			// send the selection event to the workspace form
			Selection.Clear();
			Selection.Add( handler.Series );

			IWorkspaceForm.SelectionEventArgs ee = new IWorkspaceForm.SelectionEventArgs(Selection);
			if (OnItemSelected != null)
				OnItemSelected(this, ee);
		}

		// a title is double clicked
		private void TitleDblClicked(object sender, System.EventArgs e)
		{
			Label l = (Label)sender;

			TableHandler handler = (TableHandler)(l.Tag);
			handler.Table.Visible = ! handler.Table.Visible;
			nbCollapsed += handler.Table.Visible ? -1 : 1;
			if (nbCollapsed == 0)
			{	CollapseBtn.Enabled = true;
				ExpandBtn.Enabled = false;
			}
			if (nbCollapsed > 0)
			{	CollapseBtn.Enabled = (nbCollapsed < this.TablesCache.Count);
				ExpandBtn.Enabled = true;
			}
		}

		// Collapse or expand all contents
		private void CollapseExpandAll(object sender, EventArgs e)
		{	bool val = (sender == ExpandBtn);
			nbCollapsed = val ? 0 : this.TablesCache.Count;
			foreach (TableHandler handler in this.TablesCache.Values )
				handler.Table.Visible = val;
			this.CollapseBtn.Enabled = val;
			ExpandBtn.Enabled = ! val;
		}

		#region IRenderer implementation
		// properties
		/// <summary>
		/// Get a list of selected items.
		/// </summary>
		public virtual ArrayList SelectedItems
		{	
			get
			{
				return Selection;
			}
		}   
		/// <summary>
		/// Get the base list of items.
		/// </summary>
		public virtual ArrayList Items
		{
			get
			{
				return null;
			}
		}
		/// <summary>
		/// Get parent node of the items being displayed.
		/// </summary>
		public virtual XmlNode ParentItem
		{
			get
			{
				return null;
			}
		}
		/// <summary>
		/// Gets the name of current mode.
		/// </summary>
		public virtual string Mode
		{
			get
			{
				return null;
			}
		}
		// Events sending by client to apply actions
		/// <summary>
		/// triggered when the parent workspace form changes the set of visible items
		/// </summary>
		public virtual event IWorkspaceForm.DisplayEventHandler RootItemChanged
		{ add {} remove {}}
		/// <summary>
		/// Triggered when the user changes the selected items
		/// </summary>
		public virtual event IWorkspaceForm.SelectionEventHandler ItemSelectionChanged
		{ add {OnItemSelected += value;} remove {OnItemSelected -= value;}}
		/// <summary>
		/// Triggered when some item is dropped in the viewer window.
		/// </summary>
		public virtual event IWorkspaceForm.DragDropEventHandler Drop
		{ add {} remove {}}
		/// <summary>
		/// Triggered when some item is dragged over the viewer window.
		/// </summary>
		public virtual event IWorkspaceForm.DragDropEventHandler DragOver
		{ add {} remove {}}
		/// <summary>
		/// Triggered when some item is dragged from the viewer window.
		/// </summary>
		public virtual event IWorkspaceForm.DragDropEventHandler ItemDrag
		{ add {} remove {}}

		// methods

		/// <summary>
		/// Initialize the viewer and display it in the provided renderer context.
		/// </summary>
		/// <param name="Context">The context to use for the renderer.</param>
		public virtual void Init(IRendererContext Context)
		{
			myContext = Context;
			Selection = new ArrayList();

			TablesCache = new Hashtable();
			Titles = new ArrayList();

			// Refresh the tables with the whole workspace at the beginning
			RefreshList ( null, Context.DataContext.Items );

			nbCollapsed = 0;

			CollapseBtn = new ToolStripButton();
			CollapseBtn.Text = "Collapse all";
			CollapseBtn.Click += new EventHandler(this.CollapseExpandAll );
			ExpandBtn = new ToolStripButton();
			ExpandBtn.Text = "Expand all";
			ExpandBtn.Click += new EventHandler(this.CollapseExpandAll );
			ExpandBtn.Enabled = false;
			Context.ParentForm.ToolBarItems.Add( this, new ToolStripItem[]{this.CollapseBtn, ExpandBtn});

			//  request a display fro some events from workspace
			DisplayHandler = new IWorkspaceForm.DisplayEventHandler(DisplayEventHandler);
			Context.ParentForm.RootItemChanged += DisplayHandler;
			ItemCreatedHandler = new IWorkspaceForm.ItemEventHandler(ItemCreatedOrModifiedEventHandler);
			Context.ParentForm.ItemAdded += ItemCreatedHandler;
			Context.ParentForm.ItemChanged += ItemCreatedHandler;
			Context.ParentForm.ItemUnDeleted += ItemCreatedHandler;
			ItemDeletedHandler = new IWorkspaceForm.ItemEventHandler(ItemDeletedEventHandler);
			Context.ParentForm.ItemDeleted += ItemDeletedHandler;
			BaselineHandler = new IWorkspace.BaselineEventHandler(this.BaselineEventHandler);
			Context.ParentForm.Workspace.BaselineReferenceChanged += this.BaselineHandler;
			Context.ParentForm.Workspace.BaselineChanged += this.BaselineHandler;
			DatabaseHandler = new IWorkspace.DatabaseEventHandler(this.SaveEventHandler);
			Context.ParentForm.Workspace.DatabaseSaved += DatabaseHandler;

			// enable scroll bar around container
			Context.ParentControl.AutoScroll = true;
		}

		/// <summary>
		/// Apply user settings to the viewer.
		/// </summary>
		/// <param name="Settings">The user settings.</param>
		public virtual void ApplyUserSettings(object Settings)
		{
		}
		/// <summary>
		/// Retrieve the current user settings.
		/// </summary>
		/// <returns>The current user settings.</returns>
		public virtual object GetUserSettings()
		{
			return null;
		}
		/// <summary>
		/// Show the options dialog box or the extensions dialog box if available.
		/// </summary>
		public virtual void ShowOptionDialog()
		{
		}
		/// <summary>
		/// Switch the viewer to another mode. The mode defines the type of items the viewer render.
		/// </summary>
		/// <param name="Name">Mode name defined by the viewer viewer.</param>
		public virtual void SetMode(string Name)
		{
		}
		/// <summary>
		/// Switch the viewer to another mode. The mode defines the type of items the viewer render.
		/// </summary>
		/// <param name="Name">Mode name defined by the viewer.</param>
		/// <param name="Options">mode options coded in string.</param>
		public virtual void SetMode(string Name, string Options)
		{
		}
		/// <summary>
		/// terminate the current viewer and clean memory by removing all objects.
		/// </summary>
		public virtual void Terminate()
		{
			myContext.ParentForm.RootItemChanged -= this.DisplayHandler;
			myContext.ParentForm.ItemAdded -= this.ItemCreatedHandler;
			myContext.ParentForm.ItemChanged -= this.ItemCreatedHandler;
			myContext.ParentForm.ItemUnDeleted -= this.ItemCreatedHandler;
			myContext.ParentForm.ItemDeleted -= this.ItemDeletedHandler;
			myContext.ParentForm.Workspace.BaselineReferenceChanged -= this.BaselineHandler;
			myContext.ParentForm.Workspace.BaselineChanged -= this.BaselineHandler;
			myContext.ParentForm.Workspace.DatabaseSaved -= this.DatabaseHandler;
		}
        /// <summary>
        /// Build an HTML page for the current selection of items and return it as a string.
        /// </summary>
        /// <returns>The value to the generated HTML flow</returns>
        public virtual string RenderHTML()
        {
            return null;
		}
		#endregion IRenderer implementation
	}

	internal delegate void RefreshHandler( XmlNode n, ArrayList items );
	internal delegate void RenderHandler( XmlNode n );
	internal delegate void DeleteHandler( XmlNode n );
}
