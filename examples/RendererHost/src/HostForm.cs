/*
 * Opens a workspace folder through DataToolBox's GeneralManager and shows one item of it, found by
 * ID, in a single window. The item's editor sits in the left half of a split, and the renderers
 * its model names sit as views in the right half, above a process queue and a status bar. The
 * constructor hooks DataManager's static item events to handlers that raise them again as this
 * window's events, then RunWorkspace loads the workspace and calls ShowItem. ShowItem always
 * starts from CloseItem, so the previous editor, views and renderer tools go first. Each renderer
 * is given a View as its context, and its selections come back to RendererSelection, which shows
 * them and passes them on; Save goes through the editor and GeneralManager, then raises
 * DatabaseSaved.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using DataToolBox;
using LogManager;
using Parameters;
using PathSelector;
using RendererInterfaces;
using ToolInterfaces;

namespace RendererHost
{
	/// <summary>
	/// One window showing one item of a workspace: DataToolBox's editor for the item beside
	/// the renderers its model names. It does the workspace window's part for the renderer
	/// plug-ins: it is their IWorkspaceForm and IWorkspace, and each of its views is an
	/// IRendererContext.
	/// </summary>
	public class HostForm : Form, IWorkspaceForm, IWorkspace
	{
		/// <summary>
		/// Set by RunWorkspace once the workspace definition is valid and null until then;
		/// RunAction, SaveClicked and the interface members that return it depend on it.
		/// </summary>
		public GeneralManager Manager;
		/// <summary>
		/// The item on show, or null; ShowItem sets it, CloseItem clears it, and RootItem,
		/// ItemPacket and RunAction read it.
		/// </summary>
		public XmlNode Item;
		/// <summary>
		/// The IRenderer of each view, in the order AddView created them; CloseItem terminates each
		/// one before emptying the list.
		/// </summary>
		public ArrayList Renderers = new ArrayList();
		/// <summary>
		/// The selection last reported by a renderer, reset to null by CloseItem.
		/// </summary>
		public ArrayList Selection;
		/// <summary>
		/// Its item 0 is the Save button made in the constructor; CloseItem removes every item
		/// after it, which is how the renderer tools added by AddView go away.
		/// </summary>
		public ToolStrip Tools;
		public ToolStripStatusLabel Status;

		/// <summary>
		/// The ID given on the command line; RunWorkspace looks it up and ShowItem names it when
		/// the item is missing.
		/// </summary>
		string ItemID;
		/// <summary>
		/// Null when no action was given, and then OnShown runs none.
		/// </summary>
		string ActionName;
		/// <summary>
		/// Read by the title and by IsLocked, WorkspaceID and WorkspaceIcon, so those need
		/// RunWorkspace to have built it.
		/// </summary>
		WorkspaceDef Definition;
		/// <summary>
		/// Either a SeriesEditor or an ItemEditor, told apart by SaveClicked through its type.
		/// </summary>
		Control Editor;
		IDataModel ItemModel;
		/// <summary>
		/// A shallow copy (CloneNode(false): attributes without children) of the item, taken when
		/// an ItemEditor is shown and after each save that changed something; SaveClicked hands it
		/// to EditItem as the item's state before the edit.
		/// </summary>
		XmlNode OldItem;
		/// <summary>
		/// Null when the definition names no baseline.
		/// </summary>
		Baseline CurrentBaseline;
		SplitContainer Split;
		/// <summary>
		/// Holds the renderers' toolbar items; AddView asks it for the items of each new renderer,
		/// and ToolBarItems exposes it to them.
		/// </summary>
		IWorkspaceForm.ToolBarItemCollection RendererTools = new IWorkspaceForm.ToolBarItemCollection();
		ToolTip Tips = new ToolTip();
		ContextMenuStrip RendererMenu = new ContextMenuStrip();
		/// <summary>
		/// Empty tables handed to plug-ins as user profiles; the attribute one also becomes the
		/// ItemEditor's UserSettings.
		/// </summary>
		Hashtable ProfileForTools = new Hashtable();
		Hashtable ProfileForRenderers = new Hashtable();
		Hashtable ProfileForAttributes = new Hashtable();

		/// <summary>
		/// The delegates are kept so Dispose removes the same instances from DataManager's static
		/// events, which would otherwise go on calling into this window after it is gone.
		/// </summary>
		DataManager.CreationEventHandler AddedHandler;
		DataManager.EditEventHandler EditHandler;
		DataManager.DeletionEventHandler DeletedHandler;

		/// <summary>
		/// Builds the layout, subscribes to the item events and loads the workspace; by the end the
		/// item is shown, or the status bar says why not.
		/// </summary>
		public HostForm(string WorkspacePath, string ItemID, string ActionName)
		{
			Text = "Renderer host";
			Size = new Size(1200, 800);

			Tools = new ToolStrip();
			ToolStripButton save = new ToolStripButton("Save");
			save.Click += new EventHandler(SaveClicked);
			Tools.Items.Add(save);
			StatusStrip bar = new StatusStrip();
			Status = new ToolStripStatusLabel();
			bar.Items.Add(Status);
			Split = new SplitContainer();
			Split.Dock = DockStyle.Fill;
			// Docking lays controls out from the last added back to the first, so the status bar,
			// toolbar and queue, added after the split, take their edges and the filling split
			// gets the space left.
			Controls.Add(Split);
			// the queue of the actions run on the item, a row each
			ProcessQueue queue = new ProcessQueue();
			queue.Dock = DockStyle.Bottom;
			queue.Height = 60;
			Controls.Add(queue);
			Controls.Add(Tools);
			Controls.Add(bar);
			// The width in pixels of the editor half.
			Split.SplitterDistance = 420;
			// the renderers Invoke on their panels from the item events, which may come before the window shows
			CreateHandle();

			// the workspace window's item events come from DataManager's own
			AddedHandler = new DataManager.CreationEventHandler(ItemAddedHandler);
			EditHandler = new DataManager.EditEventHandler(ItemEditHandler);
			DeletedHandler = new DataManager.DeletionEventHandler(ItemDeletedHandler);
			DataManager.OnItemAdded += AddedHandler;
			DataManager.OnItemEdit += EditHandler;
			DataManager.OnItemDeleted += DeletedHandler;

			// ItemID has to be stored before RunWorkspace, which looks it up.
			this.ItemID = ItemID;
			this.ActionName = ActionName;
			RunWorkspace(WorkspacePath);
		}

		// the action named on the command line runs once the window shows
		protected override void OnShown(EventArgs e)
		{
			// Item is null when the workspace or the item could not be found, and then the action
			// is skipped.
			base.OnShown(e);
			if (ActionName != null && Item != null)
				RunAction(ActionName);
		}

		/// <summary>
		/// Runs a tool's action on the item shown.
		/// </summary>
		public ActionProcess RunAction(string ActionName)
		{
			// Looks the action up by name among the loaded tools; a name no tool has is reported
			// in the system log and gives null.
			DataToolBox.Action act = Manager.GetToolAction(ActionName);
			if (act == null)
			{
				WorkspaceDef.SystemLogger.ShowError("No tool of the workspace has the action " + ActionName);
				return null;
			}
			// The action runs with no parameters on a packet of the shown item alone, and the
			// returned process lets a caller follow it.
			return Manager.PerformAction(act, new Hashtable(), new DataPacket(Manager, new ArrayList(new XmlNode[] { Item })));
		}

		DataPacket ItemPacket()
		{
			// The packet is made with no list and its Items list is filled afterwards, unlike
			// RunAction, which passes the item through the constructor.
			DataPacket dp = new DataPacket(Manager, (ArrayList)null);
			dp.Items = new ArrayList();
			dp.Items.Add(Item);
			return dp;
		}

		// Shows a renderer in a view of its own: a title above the renderer's scrollable panel
		void AddView(RendererHandler Handler, string Mode, string Options, string Title, DockStyle Position, int Width, int Height)
		{
			// A handler that gives no instance leaves no view.
			IRenderer r = Handler.CreateInstance();
			if (r == null)
				return;
			Panel box = new Panel();
			box.Dock = Position;
			// A width or height of zero or less keeps the panel's own size; ShowItem passes -1 for
			// the filling view.
			if (Width > 0)
				box.Width = Width;
			if (Height > 0)
				box.Height = Height;
			Panel area = new Panel();
			area.Dock = DockStyle.Fill;
			Label title = new Label();
			title.Text = Title;
			title.Dock = DockStyle.Top;
			title.Height = 20;
			title.BackColor = SystemColors.ActiveCaption;
			title.ForeColor = SystemColors.ActiveCaptionText;
			box.Controls.Add(area);
			// The title is added after the area so that, laid out first, it takes the top edge and
			// the area fills the rest of the box.
			box.Controls.Add(title);
			Split.Panel2.Controls.Add(box);
			// A filling view is brought to the front so it is laid out after the edge-docked views
			// of Panel2 and takes the space they leave.
			if (Position == DockStyle.Fill)
				box.BringToFront();

			// The renderer is initialised only once its panel is in Panel2, and a mode is applied
			// only when the model names one.
			r.Init(new View(this, area, ItemPacket()));
			if (Mode != null)
				r.SetMode(Mode, Options);
			r.ItemSelectionChanged += new IWorkspaceForm.SelectionEventHandler(RendererSelection);
			// A renderer's tools follow a separator after the items already there; CloseItem
			// removes them with every item after Save.
			ToolStripItem[] items = RendererTools.Get(r);
			if (items != null)
			{
				Tools.Items.Add(new ToolStripSeparator());
				Tools.Items.AddRange(items);
			}
			// Only renderers that were created join the list, so CloseItem terminates each view's
			// renderer once.
			Renderers.Add(r);
		}

		/// <summary>
		/// Ends the current item: renderers are terminated before their panels are cleared, the
		/// toolbar goes back to the Save button, and the item, model, editor and selection become
		/// null, while OldItem, the manager and the baseline stay.
		/// </summary>
		void CloseItem()
		{
			foreach (IRenderer r in Renderers)
				r.Terminate();
			Renderers.Clear();
			Split.Panel1.Controls.Clear();
			Split.Panel2.Controls.Clear();
			while (Tools.Items.Count > 1)
				Tools.Items.RemoveAt(1);
			Item = null;
			ItemModel = null;
			Editor = null;
			Selection = null;
		}

		void SaveClicked(object sender, EventArgs e)
		{
			// what the editor saves goes through GeneralManager, which raises the item events
			SeriesEditor se = Editor as SeriesEditor;
			ItemEditor ie = Editor as ItemEditor;
			// A SeriesEditor saves by itself; an ItemEditor's save is wrapped in a user operation
			// named after the item.
			if (se != null)
				se.SaveChanges();
			else if (ie != null)
			{
				Manager.StartUserOperation("Edit " + ItemModel.GetNodeDescription(Item));
				// SaveChanges gives 0 when nothing changed, and the operation is then cancelled so
				// no edit is recorded.
				if (ie.SaveChanges() > 0)
				{
					Manager.EditItem(Item, OldItem);
					Manager.EndUserOperation();
					// The snapshot is taken again so the next save has what was just saved as its
					// before state.
					OldItem = Item.CloneNode(false);
				}
				else
					Manager.CancelUserOperation();
			}
			// SaveAll runs whichever editor is shown, or with none, before DatabaseSaved is
			// raised.
			Manager.SaveAll();
			// The handler is copied into a local before the null check, as for each event this
			// class raises, so a handler removed in between is not called through null.
			IWorkspace.DatabaseEventHandler saved = OnDatabaseSaved;
			if (saved != null)
				saved(this);
		}

		void RendererSelection(object Form, IWorkspaceForm.SelectionEventArgs e)
		{
			// The status text lists each selected node by name and ID attribute: samples 3,LAB/Lab
			// and 4,LAB/Lab read "Selected: SAMPLE 3,LAB/Lab SAMPLE 4,LAB/Lab", and an empty
			// selection reads "Selected:".
			Selection = e.Selection;
			string text = "";
			foreach (XmlNode n in e.Selection)
				text += " " + n.Name + " " + n.Attributes["ID"].Value;
			Status.Text = "Selected:" + text;
			// The window, not the renderer, is the sender of SelectionChanged.
			IWorkspaceForm.SelectionEventHandler h = OnSelectionChanged;
			if (h != null)
				h(this, e);
		}

		void ItemAddedHandler(XmlNode NewItem)
		{
			// DataManager's events come for any item of any data manager, not only the one shown,
			// and each is raised again with the node's current parent as ParentItem.
			IWorkspaceForm.ItemEventArgs e = new IWorkspaceForm.ItemEventArgs(NewItem);
			e.ParentItem = NewItem.ParentNode;
			IWorkspaceForm.ItemEventHandler h = OnItemAdded;
			if (h != null)
				h(this, e);
		}

		void ItemEditHandler(XmlNode ItemBef, XmlNode ItemAft)
		{
			// OldItem holds the state before the edit and the event's item the state after.
			IWorkspaceForm.ItemEventArgs e = new IWorkspaceForm.ItemEventArgs(ItemAft);
			e.OldItem = ItemBef;
			e.ParentItem = ItemAft.ParentNode;
			IWorkspaceForm.ItemEventHandler h = OnItemChanged;
			if (h != null)
				h(this, e);
		}

		void ItemDeletedHandler(XmlNode OldItem, XmlNode RootItem)
		{
			// A deletion event carries no item, only the deleted node as OldItem.
			IWorkspaceForm.ItemEventArgs e = new IWorkspaceForm.ItemEventArgs();
			e.OldItem = OldItem;
			e.ParentItem = OldItem.ParentNode;
			IWorkspaceForm.ItemEventHandler h = OnItemDeleted;
			if (h != null)
				h(this, e);
		}

		void BaselineHandler(Baseline BL, BaselineEventArgs e)
		{
			// ChangeReference events go to BaselineReferenceChanged, every other type to
			// BaselineChanged.
			IWorkspace.BaselineEventHandler h = (e.Type == BaselineEventType.ChangeReference) ? OnBaselineReferenceChanged : OnBaselineChanged;
			if (h != null)
				h(BL, e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// CloseItem terminates the renderers while their panels still exist, before
				// base.Dispose disposes the controls.
				CloseItem();
				DataManager.OnItemAdded -= AddedHandler;
				DataManager.OnItemEdit -= EditHandler;
				DataManager.OnItemDeleted -= DeletedHandler;
			}
			base.Dispose(disposing);
		}

		#region IWorkspaceForm
		/// <summary>
		/// Private backing events; the public events below forward handlers to them, and the
		/// handlers above and ShowItem raise them.
		/// </summary>
		event IWorkspaceForm.ItemEventHandler OnItemAdded, OnItemChanged, OnItemDeleted;
		event IWorkspaceForm.DisplayEventHandler OnRootItemChanged;
		event IWorkspaceForm.SelectionEventHandler OnSelectionChanged;

		public event IWorkspaceForm.ItemEventHandler ItemAdded { add { OnItemAdded += value; } remove { OnItemAdded -= value; } }
		public event IWorkspaceForm.ItemEventHandler ItemChanged { add { OnItemChanged += value; } remove { OnItemChanged -= value; } }
		public event IWorkspaceForm.ItemEventHandler ItemDeleted { add { OnItemDeleted += value; } remove { OnItemDeleted -= value; } }
		/// <summary>
		/// ItemUnDeleted, Refresh, ClipboardChanged and SelectionPaste accept handlers and drop
		/// them, and this window never raises them.
		/// </summary>
		event IWorkspaceForm.ItemEventHandler IWorkspaceForm.ItemUnDeleted { add { } remove { } }
		public event IWorkspaceForm.DisplayEventHandler RootItemChanged { add { OnRootItemChanged += value; } remove { OnRootItemChanged -= value; } }
		public event IWorkspaceForm.SelectionEventHandler SelectionChanged { add { OnSelectionChanged += value; } remove { OnSelectionChanged -= value; } }
		event IWorkspaceForm.EventHandler IWorkspaceForm.Refresh { add { } remove { } }
		event IWorkspaceForm.SelectionEventHandler IWorkspaceForm.ClipboardChanged { add { } remove { } }
		event IWorkspaceForm.SelectionEventHandler IWorkspaceForm.SelectionPaste { add { } remove { } }

		IDataManager IWorkspaceForm.DataManager { get { return Manager; } }
		/// <summary>
		/// The database is looked up from the item on show each time it is asked for.
		/// </summary>
		IDatabase IWorkspaceForm.Database { get { return Manager.GetDatabase(Item); } }
		public IDataModel Model { get { return ItemModel; } }
		public IWorkspace Workspace { get { return this; } }
		ContextMenuStrip IWorkspaceForm.RendererContextMenu { get { return RendererMenu; } }
		/// <summary>
		/// The window has no tree and its renderers are always visible; setting either does
		/// nothing.
		/// </summary>
		bool IWorkspaceForm.TreeVisible { get { return false; } set { } }
		bool IWorkspaceForm.ToolBarVisible { get { return Tools.Visible; } set { Tools.Visible = value; } }
		bool IWorkspaceForm.RenderersVisible { get { return true; } set { } }
		ToolTip IWorkspaceForm.Tip { get { return Tips; } }
		public IWorkspaceForm.ToolBarItemCollection ToolBarItems { get { return RendererTools; } }
		/// <summary>
		/// Toolbars handed in are ignored.
		/// </summary>
		ToolStrip IWorkspaceForm.ToolBars { set { } }
		public XmlNode RootItem { get { return Item; } }
		#endregion

		#region IWorkspace
		event IWorkspace.BaselineEventHandler OnBaselineChanged, OnBaselineReferenceChanged;
		event IWorkspace.DatabaseEventHandler OnDatabaseSaved;

		public event IWorkspace.BaselineEventHandler BaselineChanged { add { OnBaselineChanged += value; } remove { OnBaselineChanged -= value; } }
		public event IWorkspace.BaselineEventHandler BaselineReferenceChanged { add { OnBaselineReferenceChanged += value; } remove { OnBaselineReferenceChanged -= value; } }
		public event IWorkspace.DatabaseEventHandler DatabaseSaved { add { OnDatabaseSaved += value; } remove { OnDatabaseSaved -= value; } }
		/// <summary>
		/// AccessRightsChanged and ProjectReloaded drop their handlers too.
		/// </summary>
		event IWorkspace.AccessRightsEventHandler IWorkspace.AccessRightsChanged { add { } remove { } }
		event IWorkspace.ProjectReloadedEventHandler IWorkspace.ProjectReloaded { add { } remove { } }

		bool IWorkspace.IsInCommandLineMode { get { return false; } }
		/// <summary>
		/// Lock state, ID and icon come straight from the definition.
		/// </summary>
		bool IWorkspace.IsLocked { get { return Definition.Locked; } }
		IBaseline IWorkspace.Baseline { get { return CurrentBaseline; } }
		string IWorkspace.WorkspaceID { get { return Definition.ID; } }
		Image IWorkspace.WorkspaceIcon { get { return Definition.Icon; } }
		IDataManager IWorkspace.DatabaseManager { get { return Manager; } }
		public Hashtable UserProfileForTools { get { return ProfileForTools; } }
		public Hashtable UserProfileForRenderers { get { return ProfileForRenderers; } }
		public Hashtable UserProfileForAttributes { get { return ProfileForAttributes; } }

		/// <summary>
		/// Layout, menu, search, title and description requests have nothing to act on in this
		/// window: they do nothing or give null.
		/// </summary>
		void IWorkspace.SetActionsState(XmlNode n) { }
		void IWorkspace.AppendActions(ToolStripItemCollection MenuItems, EventHandler Hdl) { }
		void IWorkspace.InitializeToolStrip(ToolStrip ts) { }
		void IWorkspace.SaveFormLayout(string id, Form frm, object userDefinedPrefs) { }
		void IWorkspace.SaveFormLayout(string id, Form frm) { }
		object IWorkspace.RestoreFormLayout(string id, Form frm) { return null; }
		DataPacket IWorkspace.PerformSearch(XmlNode root, string XQuery) { return null; }
		string IWorkspace.GetItemSource(XmlNode Item) { return null; }
		string IWorkspace.GetItemTypeDescription(XmlNode Item) { return null; }
		void IWorkspace.SetFormTitle() { }
		void IWorkspace.SetFormTitle(string Info) { }
		/// <summary>
		/// Invoke runs the refresh on the window's thread whatever thread asks; the field Item is
		/// read as the argument before ShowItem's CloseItem clears it, so the same item comes back
		/// with a fresh editor and fresh views.
		/// </summary>
		void IWorkspace.RefreshAll() { Invoke(new MethodInvoker(delegate { ShowItem(Item); })); }
		/// <summary>
		/// Every action is allowed.
		/// </summary>
		bool IWorkspace.IsAccessGranted(string Action) { return true; }
		bool IWorkspace.IsAccessGranted(string Action, string ItemName) { return true; }

		/// <summary>
		/// The wizard tmwrkmgr runs for an action's parameters.
		/// </summary>
		public DialogResult RunActionWizard(string Title, ArrayList Parameters)
		{
			return new ActionWizard(Title, Parameters).ShowDialog();
		}

		public string AbsoluteToRelativePath(string p)
		{
			// Both conversions use WorkspaceDef's static helpers.
			return WorkspaceDef.AbsoluteToRelativePath(p);
		}

		public string RelativeToAbsolutePath(string p)
		{
			return WorkspaceDef.RelativeToAbsolutePath(p);
		}

		/// <summary>
		/// Shows an item in the window: DataToolBox's editor for it (SeriesEditor for a series,
		/// ItemEditor otherwise) and the renderers its model names (its MULTIVIEW views, or its
		/// RENDERER with RENDERMODE and RENDEROPTIONS).
		/// </summary>
		public void ShowItem(XmlNode Item)
		{
			// Starting from CloseItem means the old editor and views are gone even when the new
			// item is not found.
			CloseItem();
			// An item with no model counts as not found too, and the message names the window's
			// ItemID whatever node was passed.
			if (Item == null || Manager.GetModel(Item) == null)
			{
				Status.Text = "Item " + ItemID + " not found in the workspace";
				return;
			}
			this.Item = Item;
			ItemModel = Manager.GetModel(Item);
			Text = Definition.Name + " - " + ItemModel.GetNodeDescription(Item);
			Status.Text = ItemModel.GetNodeTypeDescription(Item);

			// A series gets a SeriesEditor and no OldItem snapshot, since it saves itself; any
			// other item gets an ItemEditor.
			if (ItemModel.GetNodeType(Item) == DataToolTypes.DTT_Series)
			{
				SeriesEditor se = new SeriesEditor(Manager);
				se.Series = Item;
				Editor = se;
			}
			else
			{
				ItemEditor ie = new ItemEditor(Manager);
				ie.UserSettings = ProfileForAttributes;
				ie.Item = Item;
				OldItem = Item.CloneNode(false);
				Editor = ie;
			}
			Editor.Dock = DockStyle.Fill;
			Split.Panel1.Controls.Add(Editor);

			// The model has to be a DataManager here, or the cast throws.
			MultiviewDef views = ((DataManager)ItemModel).GetMultiviewDefinition(Item);
			// A multiview gives one view per ViewDef, each with its own place and size; otherwise
			// the single renderer, if any, fills the area under its own label, and an item with
			// neither gets no view.
			if (views != null && views.Views != null)
			{
				foreach (ViewDef v in views.Views)
					AddView(v.renderer, v.mode, v.options, v.title, v.position, v.width, v.height);
			}
			else
			{
				RenderSettings rs = Manager.GetRenderSettings(Item);
				if (rs.Renderer != null)
					AddView(rs.Renderer, rs.Mode, rs.Options, rs.Renderer.Label, DockStyle.Fill, -1, -1);
			}
			// RootItemChanged is raised only after the editor and views exist.
			IWorkspaceForm.DisplayEventHandler root = OnRootItemChanged;
			if (root != null)
				root(this, new IWorkspaceForm.DisplayEventArgs(Item));
		}

		/// <summary>
		/// Opens a workspace folder through DataToolBox and shows the item of the window's ID in it.
		/// </summary>
		public void RunWorkspace(string WorkspacePath)
		{
			// The current item is closed even when the new workspace fails to open; the status bar
			// then says so and Manager is left as it was.
			CloseItem();
			Definition = new WorkspaceDef(WorkspacePath);
			if (!Definition.IsValid)
			{
				Status.Text = "Workspace " + WorkspacePath + " could not be opened";
				return;
			}
			// the folders its definition leaves out are the default ones (Models, Tools, Renderers, Types, Reports, Project)
			Definition.CheckPaths();
			// FileInput is pointed at the directory WorkspaceDef holds after the new definition
			// has been built.
			FileInput.WorkspaceDirectory = WorkspaceDef.WorkspaceDirectory;
			CurrentBaseline = null;
			if (!String.IsNullOrEmpty(Definition.BaselineName))
			{
				CurrentBaseline = new Baseline(Definition.BaselineName);
				// Baseline events reach the window's listeners through BaselineHandler.
				CurrentBaseline.BaselineChanged += new Baseline.BaselineEventHandler(BaselineHandler);
			}

			// The manager gets this window as its workspace; the loads follow the order of the
			// tests' Open, with renderers after projects.
			Manager = new GeneralManager(this, WorkspaceDef.SystemLogbook);
			Manager.LoadDataModels(Definition);
			Manager.LoadProjects(Definition);
			Manager.LoadRenderers(Definition);
			Manager.LoadTools(Definition);
			Manager.LoadReports(Definition);
			Text = Definition.Name;

			// An ID not in the workspace gives null here, which ShowItem reports in the status
			// bar.
			ShowItem(Manager.GetNodeById(ItemID));
		}
		#endregion
	}

	/// <summary>
	/// What a view of the window gives its renderer.
	/// </summary>
	class View : IRendererContext
	{
		/// <summary>
		/// The window, the renderer's scrollable area, and the packet of the item made for this
		/// view.
		/// </summary>
		HostForm Form;
		ScrollableControl Area;
		DataPacket Data;

		public View(HostForm Form, ScrollableControl Area, DataPacket Data)
		{
			this.Form = Form;
			this.Area = Area;
			this.Data = Data;
		}

		public ScrollableControl ParentControl { get { return Area; } }
		public IWorkspaceForm ParentForm { get { return Form; } }
		/// <summary>
		/// Every view gives the same static system logger.
		/// </summary>
		public ILogbookWriter Log { get { return WorkspaceDef.SystemLogger; } }
		/// <summary>
		/// The packet is the one AddView made; a later ShowItem builds new views with new packets
		/// rather than changing this one.
		/// </summary>
		public DataPacket DataContext { get { return Data; } }
	}
}
