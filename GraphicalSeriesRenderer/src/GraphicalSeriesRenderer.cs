/*
 * Shows each series node of the workspace as a chart panel under a clickable title bar, and keeps
 * those charts in step with workspace events. Init sets up the shared lists, subscribes to the
 * form and workspace events, adds the two snapshot toolbar buttons and draws the starting items.
 * Event handlers run on the raising thread and use Invoke to move to the parent control's UI
 * thread, where charts are created, updated or removed through ChartsCache. Clicking a title makes
 * that series the single selection and enables saving or copying its chart image. Terminate
 * disposes the charts and removes the event subscriptions that Init added.
 */
using System;
using System.Runtime;
using System.Collections;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;

using Parameters;
using RendererInterfaces;
using ToolInterfaces;
using BrileBex;

namespace GraphicalSeriesRenderer
{
	/// <summary>
	/// Raised by RenderChart with the chart it has just added to the parent control.
	/// </summary>
	public delegate void ChartChangedHandler (ChartPanel p);

	public class Renderer : IRenderer
	{

		#region IRenderer Members
        #region events
        public event ChartChangedHandler ChartChanged;
        #endregion

        #region Private Types and Variables

        /// <summary>
        /// Title currently highlighted; SaveToDisk and CopyToClipboard read its Tag, and they can
        /// only run once TitleClicked has set it, because the buttons start disabled.
        /// </summary>
        Label                            selectedLabel = null;
        IRendererContext                 myContext;
        IWorkspaceForm.DisplayEventHandler DisplayHandler;
        IWorkspaceForm.ItemEventHandler    ItemDeletedHandler;
        IWorkspaceForm.ItemEventHandler    ItemCreatedHandler;
        IWorkspace.BaselineEventHandler    BaselineHandler;
        IWorkspace.DatabaseEventHandler    DatabaseHandler;
        /// <summary>
        /// Live list handed out by SelectedItems; TitleClicked clears and refills it, so holders of
        /// the reference see the change.
        /// </summary>
        ArrayList                        Selection;        

        ToolStripButton                 SnapshotToDiskBtn;
        ToolStripButton                 SnapshotToClipboardBtn;

        /// <summary>
        /// Maps a series XmlNode to its ChartHandler; updates and deletes look a chart up here by
        /// node.
        /// </summary>
        Hashtable                         ChartsCache;
        /// <summary>
        /// Preference table shared with the workspace user profile; null when the workspace has no
        /// profiles, and then charts get no preferences.
        /// </summary>
        Hashtable                        ChartsPrefs;

        /// <summary>
        /// Title labels in the order they were rendered; the baseline and save handlers refresh
        /// their icons.
        /// </summary>
        ArrayList                        Titles;        
        #endregion

        /// <summary>
        /// Fired when the user selects something in the tree
        /// </summary>
        private event IWorkspaceForm.SelectionEventHandler OnItemSelected = null;
        

        /// <summary>
        /// Fills up the list view with the values of the new table
        /// </summary>
        /// <param name="e"></param>
        private void RefreshList(IWorkspaceForm.DisplayEventArgs e)
        {
            // Both the control list and Titles are emptied before drawing, so only the newly
            // displayed series remain on screen.
            myContext.ParentControl.Controls.Clear();
            Titles.Clear();
            foreach (XmlNode selectedNode in e.DisplayedItems)
            {
                // Each node is asked of its own model through the data manager, so nodes that
                // belong to different models can be shown together; nodes with no model or of
                // other types are skipped.
                IDataModel m = myContext.ParentForm.DataManager.GetModel(selectedNode);
                if(m != null)
                {
                    if(m.GetNodeType(selectedNode) == DataToolTypes.DTT_Series)
                        RenderChart(selectedNode, myContext.ParentForm.DataManager);
                }
            }
        }

        private void RefreshTitles(ArrayList items)
        {
            foreach(Label l in items)
            {
                ChartHandler h = (ChartHandler)l.Tag;
                // Reads the thumbnail again so each title shows whatever image key the model
                // reports now.
                l.Image = GetThumbnail(h.Series);
            }
        }

        private void RefreshOne(IWorkspaceForm.DisplayEventArgs e)
        {
            myContext.ParentControl.Controls.Clear();
            Titles.Clear();
            // Unlike RefreshList, uses the form's current model and draws only the event's parent
            // item.
            IDataModel m = myContext.ParentForm.Model;
            if (m != null)
            {
                if (m.GetNodeType(e.ParentItem) == DataToolTypes.DTT_Series)
                    RenderChart(e.ParentItem, myContext.ParentForm.DataManager);
            }
        }

        /// <summary>
        /// Returns the large icon for the series' image key, or null when there is no current model
        /// or no key.
        /// </summary>
        private Image GetThumbnail(XmlNode Series)
        {
            IDataModel m = myContext.ParentForm.Model;
            if (m != null)
            {
                string key = m.GetItemImageKey(Series);
                if (key != null)
                    return m.LargeIcons.Images[key];
                else
                    return null;
            }
            else
                return null;
        }

        private void RenderChart(XmlNode Series, IDataManager dm)
        {
            Label title = new Label();
            // The label is passed in so the handler can hold its title, which DeleteElement later
            // removes through c.Title.
            ChartHandler c = new ChartHandler(Series, dm, title);
            
            if(ChartsPrefs != null)
                c.SetUserPreferences(ChartsPrefs);

            myContext.ParentControl.Controls.Add(c.Chart);
            // The Tag carries the handler so a click, a save or a copy can get back to its series
            // and chart.
            title.Tag = c;
            title.Dock = DockStyle.Top;
            title.AutoSize = false;

            title.Image = GetThumbnail(Series);
            title.ImageAlign = ContentAlignment.MiddleLeft;

            // The leading spaces keep the text clear of the icon that is aligned to the left.
            title.Text = "        " + Series.Attributes["NAME"].Value;
            title.BackColor = Color.DarkCyan;
            title.Font = new Font("Arial", 14, FontStyle.Bold);
            title.ForeColor = Color.Black;

            myContext.ParentControl.Controls.Add(title);
            title.Click += new EventHandler(TitleClicked);

            // Indexer assignment replaces any earlier handler for the same node instead of
            // throwing on a duplicate key.
            ChartsCache[Series] = c;
            Titles.Add(title);

            // Copying the event to a local keeps the null check and the call on the same delegate
            // even if a subscriber is removed in between.
            ChartChangedHandler del = ChartChanged;
            if (del != null)
                del(c.Chart);
        }

        private void DisplayEventHandler(object sender, IWorkspaceForm.DisplayEventArgs e)
        {
            // Invoke blocks the raising thread until RefreshOne has finished on the thread that
            // owns the parent control.
            myContext.ParentControl.Invoke(new RefreshHandler(RefreshOne), new object[] { e });
        }

        private void ItemDeletedEventHandler(object sender, IWorkspaceForm.ItemEventArgs e)
        {
            myContext.ParentControl.Invoke(new DeleteHandler(DeleteElement), new object[] { e.OldItem });
        }
        private void BaselineEventHandler(object sender, BaselineEventArgs e)
        {
            // Baseline changes only refresh the title icons; the charts are not redrawn.
            myContext.ParentControl.Invoke(new RefreshTitlesHandler(RefreshTitles), new object[] { Titles });
        }

        private void SaveEventHandler(object sender)
        {
            myContext.ParentControl.Invoke(new RefreshTitlesHandler(RefreshTitles), new object[] { Titles });
        }

        private void DeleteElement(XmlNode n)
        {
            IDataModel m = myContext.ParentForm.DataManager.GetModel(n);
            if(m != null)
            {
                // Deleting a series removes its chart, its title and its cache entry; deleting one
                // of its items keeps the chart and gives it the parent series again.
                DataToolTypes t = m.GetNodeType(n);
                if(t == DataToolTypes.DTT_Series)
                {
                    ChartHandler c = (ChartHandler)ChartsCache[n];
                    if(c != null)
                    {
                        myContext.ParentControl.Controls.Remove(c.Chart);
                        myContext.ParentControl.Controls.Remove(c.Title);
                        ChartsCache.Remove(n);
                        // Disposed only if the handler itself implements IDisposable.
                        IDisposable d = c as IDisposable;
                        if(d != null)
                            d.Dispose();
                    }
                }
                else if(t == DataToolTypes.DTT_SeriesItem)
                {
                    ChartHandler c = (ChartHandler)ChartsCache[n.ParentNode];
                    if(c != null)
                    {
                        // Assigns the parent node again so the chart is given the series without
                        // the removed item.
                        c.Chart.Series = n.ParentNode;
                    }
                }
            }
        }

        private void ItemCreatedOrModifiedEventHandler(object sender, IWorkspaceForm.ItemEventArgs e)
        {
            myContext.ParentControl.Invoke(new RenderHandler(RefreshNewItem), new object[] { e.NewItem });
        }

        private void RefreshNewItem(XmlNode n)
        {
            IDataModel m = myContext.ParentForm.DataManager.GetModel(n);
            if(m != null)
            {
                DataToolTypes t = m.GetNodeType(n);
                // A known series is updated in place with its new name and node, and an unknown
                // one gets a new chart; ItemAdded, ItemChanged and ItemUnDeleted all arrive here.
                if(t == DataToolTypes.DTT_Series)
                {
                    ChartHandler ch = (ChartHandler)ChartsCache[n];
                    if(ch != null)
                    {
                        ch.Title.Text = n.Attributes["NAME"].Value;
                        ch.Chart.Series = n;
                    }
                    else
                        RenderChart(n, myContext.ParentForm.DataManager);
                }
                else if(t == DataToolTypes.DTT_SeriesItem)
                {
                    // Item events are passed to the owning series' chart; an item with no parent
                    // or no cached chart is ignored.
                    XmlNode series = n.ParentNode;
                    if(series != null)
                    {
                        ChartHandler ch = (ChartHandler)ChartsCache[series];
                        if(ch != null)
                            ch.Chart.Series = series;
                    }
                }
            }
        }

        private void ItemClicked(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            IWorkspaceForm.SelectionEventHandler temp = OnItemSelected;                
            if (temp != null)
                temp(this, new IWorkspaceForm.SelectionEventArgs(Selection));
        }

        private void TitleClicked(object sender, EventArgs e)
        {
            Label title = (Label)sender;
            // Restores the earlier title's colour before highlighting this one, so at most one
            // title is highlighted.
            if(selectedLabel != null)
                selectedLabel.BackColor = Color.DarkCyan;
            title.BackColor = Color.Aquamarine;
            selectedLabel = title;
            SnapshotToDiskBtn.Enabled = true;
            SnapshotToClipboardBtn.Enabled = true;
            ChartHandler ch = (ChartHandler)title.Tag;
            
            // The selection always holds exactly one series after a title click.
            Selection.Clear();
            Selection.Add(ch.Series);

            IWorkspaceForm.SelectionEventHandler temp = OnItemSelected;
            IWorkspaceForm.SelectionEventArgs args = new IWorkspaceForm.SelectionEventArgs(Selection);
            if (temp != null)
                temp(this, args);
        }

        private void SaveToDisk(object sender, EventArgs e)
        {
            // Depends on selectedLabel set by TitleClicked.
            ChartHandler ch = (ChartHandler)selectedLabel.Tag;

            // The wizard edits this single input; its default value is the series name plus
            // ".png", e.g. "Load.png" for a series named Load.
            BitmapInput BInput = new BitmapInput();
            ArrayList al = new ArrayList();
            BInput.Name = "Bitmap file";
            BInput.Description = "File where the chart shall be saved";
            BInput.IsMandatory = true;
            BInput.ForOutput = true;
            BInput.DefaultExtension = "png";
            BInput.Value = ch.Series.Attributes["NAME"].Value + ".png";
            BInput.Preview = ch.Chart.Image;
            al.Add(BInput);
            if (myContext.ParentForm.Workspace.RunActionWizard("Save to disk", al) == DialogResult.OK)
            {
                try
                {
                    // The format comes from the extension of the chosen path, so changing
                    // "Load.png" to "Load.bmp" changes the saved format; errors from this call or
                    // the save are shown in the log, not thrown.
                    ImageFormat imgFormat = BitmapInput.GetImageFormatWithExtension(BInput.Value);
                    ch.Chart.Image.Save(BInput.Value, imgFormat);
                }
                catch (Exception ex)
                {
                    myContext.Log.ShowError(ex.Message);
                }
            }
        }

        private void CopyToClipboard(object sender, EventArgs e)
        {
            ChartHandler ch = (ChartHandler)selectedLabel.Tag;
            Clipboard.SetImage(ch.Chart.Image);
        }

        #endregion

        #region IRenderer Members
        public ArrayList SelectedItems
        {
            // Returns the internal list itself, not a copy.
            get { return Selection; }
        }
        
        public ArrayList Items
        {
            get { return null; }
        }

        public XmlNode ParentItem
        {
            get { return null; }
        }

        public string Mode
        {
            get { return null; }
        }

        public event IWorkspaceForm.DisplayEventHandler RootItemChanged
        {
            add { }
            remove { }
        }

        public event IWorkspaceForm.SelectionEventHandler ItemSelectionChanged
        {
            // Subscribers are kept in the private event that TitleClicked raises.
            add { OnItemSelected += value; }
            remove { OnItemSelected -= value; }
        }

        public event IWorkspaceForm.DragDropEventHandler Drop
        {
            add { }
            remove { }
        }

        public event IWorkspaceForm.DragDropEventHandler DragOver
        {
            add { }
            remove { }
        }

        public event IWorkspaceForm.DragDropEventHandler ItemDrag
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Set to the latest constructed instance and cleared by Terminate.
        /// </summary>
        public static Renderer ChartManager;
		public Renderer()
		{
			ChartManager = this;
		}

		/// <summary>
		/// Called first to e.g. get parent's control or
		/// ask the IRendererContext for access to Logger's method. Should
		/// also be used to initialize variables, settings, etc., 
		/// </summary>
		public void Init(IRendererContext Context)
		{
			// The lists and cache are created before any event is subscribed, so handlers never
			// find them null.
			myContext = Context;
            Selection = new ArrayList();
            
			ChartsCache = new Hashtable();
            Titles = new ArrayList();
            DisplayHandler = new IWorkspaceForm.DisplayEventHandler(this.DisplayEventHandler);
			// The stored delegates are the same instances that Terminate removes from these
			// events.
			Context.ParentForm.RootItemChanged += DisplayHandler;
            ItemCreatedHandler = new IWorkspaceForm.ItemEventHandler(this.ItemCreatedOrModifiedEventHandler);
            Context.ParentForm.ItemAdded += ItemCreatedHandler;
            Context.ParentForm.ItemChanged += ItemCreatedHandler;
            Context.ParentForm.ItemUnDeleted += ItemCreatedHandler;
            ItemDeletedHandler = new IWorkspaceForm.ItemEventHandler(this.ItemDeletedEventHandler);
            Context.ParentForm.ItemDeleted += ItemDeletedHandler;
			BaselineHandler = new IWorkspace.BaselineEventHandler(this.BaselineEventHandler);
            Context.ParentForm.Workspace.BaselineReferenceChanged += BaselineHandler;
            Context.ParentForm.Workspace.BaselineChanged += BaselineHandler;
			DatabaseHandler = new IWorkspace.DatabaseEventHandler(this.SaveEventHandler);
			Context.ParentForm.Workspace.DatabaseSaved += DatabaseHandler;

            ResourceManager rm = new ResourceManager("GraphicalSeriesRenderer.Icons", Assembly.GetExecutingAssembly());

            SnapshotToDiskBtn = new ToolStripButton();
        	SnapshotToDiskBtn.Text = "Save to disk";
        	SnapshotToDiskBtn.Image = ((System.Drawing.Image)(rm.GetObject("save2disk")));        	
        	SnapshotToDiskBtn.Click += new EventHandler(SaveToDisk);
        	SnapshotToDiskBtn.Enabled = false;

            SnapshotToClipboardBtn = new ToolStripButton();
            SnapshotToClipboardBtn.Text = "Copy To Clipboard";
        	SnapshotToClipboardBtn.Image = ((System.Drawing.Image)(rm.GetObject("copy")));        	
        	SnapshotToClipboardBtn.Click += new EventHandler(CopyToClipboard);
        	SnapshotToClipboardBtn.Enabled = false;

			// The buttons start disabled and are enabled on the first title click.
			Context.ParentForm.ToolBarItems.Add(this, new ToolStripItem[] {SnapshotToDiskBtn, SnapshotToClipboardBtn});
            Context.ParentControl.AutoScroll = true;

            Hashtable profiles = Context.ParentForm.Workspace.UserProfileForRenderers;
            if(profiles != null)
            {
                // Looks up the renderer's preference table by a fixed key; when it is missing a
                // new table is stored under that key, so later changes to ChartsPrefs land in the
                // shared profile table.
                Hashtable prefs = (Hashtable)profiles["__graphic_series__"];
                ChartsPrefs = prefs;
                if(prefs == null)
                {
                    prefs = new Hashtable();
                    ChartsPrefs = prefs;
                    profiles["__graphic_series__"] = prefs;
                }
            }

            // Draw the series given at start
            if (Context.DataContext.Items != null)
            {
                // The start items are drawn last, after the preferences are loaded, so the first
                // charts get them too.
                IWorkspaceForm.DisplayEventArgs start = new IWorkspaceForm.DisplayEventArgs();
                start.DisplayedItems = Context.DataContext.Items;
                RefreshList(start);
            }
		}
		
		/// <summary>
		/// Apply user specified settings. 
		/// </summary>
		public void ApplyUserSettings(object Settings)
		{
		}

		/// <summary>
		/// Retrieve the current state of the renderer as an object. Used to
		/// permit it to be saved between sessions.
		/// </summary>
		public object GetUserSettings()
		{
            return null;
		}

		public void ShowOptionDialog()
		{
		}
		
		/// <summary>
		/// May be used to select different modes or views. Optional.
		/// </summary>
		public void SetMode(string Name)
		{
		}

		public void SetMode(string Name, string Options)
		{
		}

		/// <summary>
		/// Perform clean-up before destroing. 
		/// </summary>
		public void Terminate()
		{
			if(ChartsCache != null)
			{
				// Only the chart controls are disposed here; the cache itself is left as it is.
				foreach(ChartHandler ch in ChartsCache.Values)
				{
	                if(ch != null)
	                {
	                    IDisposable ic = ch.Chart;
	                    if (ic != null)
	                        ic.Dispose();
	                }
				}
			}
			// Removes every subscription that Init made, on the same events.
			myContext.ParentForm.RootItemChanged -= DisplayHandler;
            myContext.ParentForm.ItemAdded -= ItemCreatedHandler;
            myContext.ParentForm.ItemChanged -= ItemCreatedHandler;
            myContext.ParentForm.ItemUnDeleted -= ItemCreatedHandler;
            myContext.ParentForm.ItemDeleted -= ItemDeletedHandler;
            myContext.ParentForm.Workspace.BaselineReferenceChanged -= BaselineHandler;
            myContext.ParentForm.Workspace.BaselineChanged -= BaselineHandler;
			myContext.ParentForm.Workspace.DatabaseSaved -= DatabaseHandler;
            ChartManager = null;
		}

		/// <summary>
		/// Provide a representation of selected items in HTML. Return null if unsupported or not
		/// applicable
		/// </summary>
		public string RenderHTML()
		{
			return null;
		}
		#endregion
	}
}
