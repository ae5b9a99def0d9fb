using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using LogManager;
using ToolInterfaces;

namespace DataToolBox
{
	/// <summary>
	/// General container for projects, models and workspace definition.
	/// </summary>
	public class GeneralManager : IDataManager, IBaselineManager
    {
		public delegate void OperationEventHandler(GeneralManager sender, UserOperation NextUndo, UserOperation NextRedo);
        public delegate void SourceChangedEventHandler(GeneralManager source, DataSource data);
        #region private fields
        private AppDomain AppDom;
		private string myProjectPath;
		private DataManager.InitEventHandler DBInitEventHandler;
		private XmlSchemaSet Schemas;
		private ValidationEventHandler myXMLValidationHandler;
		private bool XmlIsValid;
		private Baseline InitialBaseline;
		private Baseline CurrentBaseline;
		private Stack UndoStack;
		private Stack RedoStack;
		private UserOperation CurrentOperation;
		private Hashtable DataManagerCache;
		private Hashtable DatabasesCache;
		private Hashtable DatabasesCacheByTitle;
		private ArrayList PeriodicTriggers;
		private System.Threading.Timer PeriodicTriggersProc;

        private OperationEventHandler OperationRecordedHandlers;
        private OperationEventHandler OperationUndoneHandlers;
        private OperationEventHandler OperationRedoneHandlers;
        private SourceChangedEventHandler SourceChangedHandlers;
        #endregion

        #region public fields
        /// <summary>The list of projects.</summary>
		public ArrayList DataManagers;
		/// <summary>The list of tools.</summary>
		public ArrayList Tools;
		/// <summary>The list of renderers.</summary>
		public Hashtable Renderers;
		/// <summary>List of reports.</summary>
		public ArrayList Reports;
		public IWorkspace Container;
        #endregion
        #region public property
        public virtual string ProjectPath
        {
            get
            {
                return myProjectPath;
            }
            set
            {
                myProjectPath = value;
            }
        }

        /// <summary>List of projects loaded in the workspace.</summary>
        public ArrayList myProjects;
        public virtual ArrayList Projects
        {
            get
            { 
                return myProjects; 
            }
        }

		/// <summary>
		/// Provides the current baseline of the workspace.
		/// </summary>
		/// <value>The current baseline.</value>
		/// <returns>The current baseline</returns>
		/// <remarks>If there is not baseline loaded, then it will return the value <code>null</code></remarks>
		public virtual IBaseline Baseline
		{
			get
			{
				return WorkspaceDef.Workspace.Baseline;
			}
		}

		/// <summary>
		/// Provides the list of data models in the workspace.
		/// </summary>
		/// <value>The models.</value>
		/// <returns>List of <code>IDataModel</code></returns>
		/// <remarks>Data models represent the different types of materials that you will find in the project data.</remarks>
		/// <seealso cref="IDataModel">IDataModel</seealso>
		public virtual IDataModel[] Models
		{
			get
			{
				int k = 0;
				IDataModel[] result = new IDataModel[this.DataManagers.Count];
				foreach (IDataModel dm in this.DataManagers)
				{
					result[k] = dm;
					k++;
				}
				return result;
			}
		}
        public LogBook SystemLogBook;

		/// <summary>
		/// Provides the list of loaded databases.
		/// </summary>
		/// <value>The databases.</value>
		/// <returns>List of <code>IDatabase</code></returns>
		public virtual IDatabase[] Databases
		{
			get
			{
				int k = 0;
				IDatabase[] result = new IDatabase[this.DatabasesCache.Values.Count];
				foreach (IDatabase db in DatabasesCache.Values)
				{
					result[k] = db;
					k++;
				}
				return result;
			}
		}

		public event OperationEventHandler OperationRecorded
		{
			add { OnOperationRecorded += value; }
			remove { OnOperationRecorded -= value; }
		}

		private event OperationEventHandler OnOperationRecorded
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { OperationRecordedHandlers = (OperationEventHandler)Delegate.Combine(OperationRecordedHandlers, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { OperationRecordedHandlers = (OperationEventHandler)Delegate.Remove(OperationRecordedHandlers, value); }
		}

		protected void raise_OnOperationRecorded(GeneralManager sender, UserOperation NextUndo, UserOperation NextRedo)
		{
			OperationEventHandler ev = OperationRecordedHandlers;
			if (ev != null)
				ev(sender, NextUndo, NextRedo);
		}

		public event OperationEventHandler OperationUndone
		{
			add { OnOperationUndone += value; }
			remove { OnOperationUndone -= value; }
		}

		private event OperationEventHandler OnOperationUndone
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { OperationUndoneHandlers = (OperationEventHandler)Delegate.Combine(OperationUndoneHandlers, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { OperationUndoneHandlers = (OperationEventHandler)Delegate.Remove(OperationUndoneHandlers, value); }
		}

		protected void raise_OnOperationUndone(GeneralManager sender, UserOperation NextUndo, UserOperation NextRedo)
		{
			OperationEventHandler ev = OperationUndoneHandlers;
			if (ev != null)
				ev(sender, NextUndo, NextRedo);
		}

		public event OperationEventHandler OperationRedone
		{
			add { OnOperationRedone += value; }
			remove { OnOperationRedone -= value; }
		}

		private event OperationEventHandler OnOperationRedone
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { OperationRedoneHandlers = (OperationEventHandler)Delegate.Combine(OperationRedoneHandlers, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { OperationRedoneHandlers = (OperationEventHandler)Delegate.Remove(OperationRedoneHandlers, value); }
		}

		protected void raise_OnOperationRedone(GeneralManager sender, UserOperation NextUndo, UserOperation NextRedo)
		{
			OperationEventHandler ev = OperationRedoneHandlers;
			if (ev != null)
				ev(sender, NextUndo, NextRedo);
		}

		public event SourceChangedEventHandler SourceChanged
		{
			add { OnSourceChanged += value; }
			remove { OnSourceChanged -= value; }
		}

		private event SourceChangedEventHandler OnSourceChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { SourceChangedHandlers = (SourceChangedEventHandler)Delegate.Combine(SourceChangedHandlers, value); }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { SourceChangedHandlers = (SourceChangedEventHandler)Delegate.Remove(SourceChangedHandlers, value); }
		}

		protected void raise_OnSourceChanged(GeneralManager source, DataSource data)
		{
			SourceChangedEventHandler ev = SourceChangedHandlers;
			if (ev != null)
				ev(source, data);
		}
        #endregion

		public GeneralManager(IWorkspace wrk, LogBook lgb)
		{
			DataManagers = new ArrayList();
			DataManagerCache = new Hashtable();
			DatabasesCache = new Hashtable();
			DatabasesCacheByTitle = new Hashtable();
			Tools = new ArrayList();
			Renderers = new Hashtable();
			Reports = new ArrayList();
			Container = wrk;
			WorkspaceDef.Workspace = wrk;
			WorkspaceDef.DataManager = this;
			SystemLogBook = lgb;
			UndoStack = new Stack();
			RedoStack = new Stack();
			myXMLValidationHandler = XsdValidationEventHandler;
			Schemas = new XmlSchemaSet();
			try
			{
				Schemas.Add("http://www.workspace-schemas.example/tools", Application.StartupPath + "\\TOOLS.xsd");
				Schemas.Add("http://www.workspace-schemas.example/reports", Application.StartupPath + "\\REPORTS.xsd");
				Schemas.Add("http://www.workspace-schemas.example/renderers", Application.StartupPath + "\\RENDERERS.xsd");
			}
			catch (FileNotFoundException e)
			{
				LogBook.Add(ErrorLevel.Error, "The following schema (XSD) is missing in the application directory :\n"
													 + e.FileName,
													 null,
													 "Some elements may not be loaded properly. Be sure the schema files are present in the application folder and ZENROVEX has sufficient privileges to load them.\nIf you can't recover them, re-install ZENROVEX this will not change your project data.");
			}
            Schemas.Compile();

			DataManager.InitEventHandler ev = new DataManager.InitEventHandler(this.DataManager_InitEvent);
			DBInitEventHandler = ev;
			DataManager.OnInit += ev;
		}

		private void DataManager_InitEvent(DataManager dm, DataManagerEventArgs e)
		{
			// Tracking of initialization step, try to retrieve the logbook to add entries.
			if (SystemLogBook != null)
				switch (e.Type)
				{
					case DataManagerEventTypes.Error:
						LogBook.Add(ErrorLevel.Error, e.Message);
						break;
					case DataManagerEventTypes.Warning:
						LogBook.Add(ErrorLevel.Warning, e.Message);
						break;
					default:
						LogBook.Add(ErrorLevel.Info, e.Message);
						break;
				}
		}

		private bool CheckToolCompatibility(Tool t)
		{
			if (t != null)
			{
				ITool request = t.CreateInstance();
				if (request == null)
					return false;

				LogbookWriter lbw;
				lbw = new LogbookWriter();
				lbw.ActionName = "INIT TOOL";
				lbw.Author = t.Name;
				string[] retn = request.Init(this.Container, lbw);
				
				if (lbw is IDisposable)
					((IDisposable)lbw).Dispose();
				
				if (retn != null)
				{
					for (int ind = 0; ind < retn.Length; ind++)
						if (DataManagerCache[retn[ind]] == null)
							return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reads a tool definition from a file and insert it in the list of tools.
		/// </summary>
		/// <param name="ToolDefFile">The name of tool definition file.</param>
		/// <remarks>
		/// This procedure tests first the validity of the tool definition. If it's valid, then
		/// it checks the compatibility of the tool: the data model necessary to run the tool must
		/// be loaded.
		/// </remarks>
		private void LoadOneTool(string ToolDefFile)
		{
			Tool t = new Tool(WorkspaceDef.WorkspaceDirectory, ToolDefFile);
			if (t.IsValid && CheckToolCompatibility(t))
				Tools.Add(t);
		}

		private void LoadOneRenderer(string DefFile)
		{
			RendererHandler rnd = new RendererHandler(WorkspaceDef.WorkspaceDirectory, DefFile);
			if (rnd.IsValid && (!Renderers.ContainsKey(rnd.Name)))
				Renderers.Add(rnd.Name, rnd);
		}

		private void LoadOneReport(string ReportDefFile)
		{
			XmlDocument d = new XmlDocument();
			this.XmlIsValid = true;
			try
			{
				d.Load(ReportDefFile);
				d.Schemas = this.Schemas;
				d.Validate(this.myXMLValidationHandler);
			}
			catch (XmlException e)
			{
				LogBook.Add(ErrorLevel.Error, "Error occured while loading the XML file " + ReportDefFile, null, e.Message);
				this.XmlIsValid = false;
			}
			catch (InvalidOperationException)
			{
				this.XmlIsValid = false;
			}
			if ((this.XmlIsValid) && (d.DocumentElement != null))
			{
				Report r = new Report(d.DocumentElement);
				if (r.Name != null)// make sure the Init procedure didn't failed
					this.Reports.Add(r);
			}
			if (d is IDisposable) ((IDisposable)d).Dispose();
		}

		private void XsdValidationEventHandler(object sender, ValidationEventArgs e)
		{
			this.XmlIsValid = false;
			switch (e.Severity)
			{
				case XmlSeverityType.Error:
					LogBook.Add(ErrorLevel.Error, e.Message);
					break;
				case XmlSeverityType.Warning:
					LogBook.Add(ErrorLevel.Warning, e.Message);
					break;
			}
		}

		private void SourceChangedWatcher(object source, SourceChangedExternalEventArgs e)
		{
            DataSource data = (DataSource)source;
            SourceChangedEventHandler ev = SourceChangedHandlers;
            if (ev != null)
                ev(this, data);
		}

		/// <summary>
		/// Invokes periodic trigger when needed.
		/// </summary>
		/// <param name="data">Not used.</param>
		/// <remarks>The use of a timer makes possible to have a multi-threaded system (the GUI thread
		/// and triggers threads).</remarks>
		private void InvokePeriodicTriggers(object data)
		{
			foreach (PeriodicTriggerProp pt in PeriodicTriggers)
			{
				if (pt.Owner.CanRunTrigger(pt.TriggerName))
				{
					if (DateTime.Now.Subtract(pt.LastRun) > pt.Period)
					{
						pt.LastRun = DateTime.Now;
						DataPacket di = new DataPacket(this, pt.ContextRoot);
						PerformTrigger(pt.Action, null, di, true);
						
					}
				}
			}
		}

		/// <summary>
		/// Reads the definition of periodic triggers and load them.
		/// </summary>
		/// <remarks>
		/// Periodic triggers are defined in model files.
		/// </remarks>
		/// <seealso cref="ActionTriggers">ActionTriggers</seealso>
		private void PreparePeriodicTriggers()
		{
			PeriodicTriggers = new ArrayList();
			PeriodicTriggerProp pt;
			foreach (DataManager dm in DataManagers)
			{
				ArrayList alist = dm.GetTriggersList(null, "TIMER");
				if (alist != null)
					foreach (XmlNode n in alist)
					{
						pt = new PeriodicTriggerProp();
						pt.TriggerName = DataSource.GetAttrValue(n, "NAME");
						string strval = DataSource.GetAttrValue(n, "ACTION");
						pt.Action = strval;
						Action act = GetToolAction(strval);
						if (act != null)
						{
							if (act.IsReentrant)
							{
								LogBook.Add(ErrorLevel.Error,
									  "Periodic Trigger " + pt.TriggerName +
									  " runs a reentrant action : " + pt.Action + ". It is forbidden.");
							}
							else if (!act.CanRunBackground)
							{
								LogBook.Add(ErrorLevel.Error,
									  "Periodic Trigger " + pt.TriggerName +
									  " refers to an action which can't be run in background : " + pt.Action +
									  ". It is forbidden.");
							}
							else
							{
								pt.Owner = dm;
								// convert value from millisecs to ticks.
								strval = DataSource.GetAttrValue(n, "TIMERPERIOD");
								double dval;
								try 
								{ 
									dval = double.Parse(strval); 
								}
								catch (Exception)
								{
									LogBook.Add(ErrorLevel.Error,
										  "Trigger " + pt.TriggerName + " has an incorrect period value : " + strval);
									if (pt is IDisposable) ((IDisposable)pt).Dispose();
									continue;
								}

								if ((((int)dval) % 10) != 0)
								{
									LogBook.Add(ErrorLevel.Error,
										  string.Format("The period {0}ms of the trigger {1} is not a multiple of {2}ms",
										  strval, pt.TriggerName, 10)
										  );
									if (pt is IDisposable) ((IDisposable)pt).Dispose();
									continue;
								}

								pt.Period = TimeSpan.FromMilliseconds(dval);
								pt.ContextRoot = new ArrayList();
								DataSource[] sourceList = dm.Databases;
								for (int ind = 0; ind < sourceList.Length; ind++)
								{
									DataSource ds = sourceList[ind];
									pt.ContextRoot.Add(ds.Data.DocumentElement);
								}
								PeriodicTriggers.Add(pt);
							}
						}
						else
						{
							LogBook.Add(ErrorLevel.Error,
								  "Periodic Trigger " + pt.TriggerName + " refers to an unavailable action : " + pt.Action);
						}
					}
			}
		}

		/// <summary>
		/// Provides the database which holds the item.
		/// </summary>
		/// <param name="Item">The node which holds the item.</param>
		/// <returns>Null if no database could be found else the database object</returns>
		public virtual IDatabase GetDatabase(XmlNode Item)
		{
			DatabaseHandler retn = null;
			if (Item != null)
			{
				DataManager dm = GetItemSource(Item);
				if (dm != null)
					retn = new DatabaseHandler(dm, dm.GetSource(Item));
			}
			return retn;
		}

		/// <summary>
		/// Tries to find a database by the title of the project.
		/// </summary>
		/// <param name="Title">The title of data base.</param>
		/// <returns>Null if no database could be found else the database object</returns>
		/// <remarks>Databases are identified with a title (containing spaces). In some cases, we can't read a database without knowing
		/// the title of the data source file  (typically saved search results).</remarks>
		public virtual IDatabase GetDatabaseByTitle(string Title)
		{
			IDatabase retn = null;
			if (!String.IsNullOrEmpty(Title))
			{
				retn = (IDatabase)this.DatabasesCacheByTitle[Title];
			}
			return retn;
		}

		/// <summary>
		/// Provides the item linked by specified Link item.
		/// </summary>
		/// <returns>The target of the link</returns>
		/// <param name="Link">The node from which we want to resolve links</param>
		public virtual XmlNode ResolveDataLink(XmlNode Link)
		{
			XmlNode retn = null;
			string strdest = DataSource.GetAttrValue(Link, "TARGETNODE");
			if (strdest != null)
			{
				retn = GetNodeById(strdest);
			}
			return retn;
		}

		/// <summary>
		/// Retrieves the item corresponding to the specified id.
		/// </summary>
		/// <param name="NodeID"></param>
		/// <returns></returns>
		public virtual XmlNode GetNodeById(string NodeID)
		{
			XmlNode result = null;
			DataManager dm = GetItemSource(NodeID);
			if (dm != null)
			{
				DataSource db = dm.GetSourceByID(NodeID);
				if (db != null)
				{
					result = db.GetNodeById(NodeID);
				}
			}
			return result;
		}

		/// <summary>
		/// Performs a search request on one or all databases (but not on Baselines) depending if the databound is defined in root.
		/// </summary>
		/// <returns>An ArrayList of XmlNodes or null if an exception occured (invalid query).</returns>
		/// <param name="root">The databound where the search will be done.</param>
		/// <param name="XQuery">XPath Expression to perform the search.</param>
		/// <remarks>If the root is defined, the search operation is limited inside the root subtree. Else all
		/// databases are searched. The search process always use the current baseline.</remarks>
		public virtual ArrayList PerformSearch(XmlNode root, string XQuery)
		{
			ArrayList retn = null;
			XmlNodeList nl;
			XmlNamespaceManager nsmgr;
			try
			{
				if (root != null)
				{
					nsmgr = new XmlNamespaceManager(root.OwnerDocument.NameTable);
					nsmgr.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
					nsmgr.AddNamespace("fn", "http://www.w3.org/2005/xpath-functions");
					nl = root.SelectNodes(XQuery,
										nsmgr);
					if (nl != null)
					{
						retn = new ArrayList();
						foreach (XmlNode node in nl)
						{
							retn.Add(node);
						}
					}
				}
				else
				{
					foreach (DataManager dm in DataManagers)
					{
						DataSource[] dsl = dm.Databases;
						for (int id = 0; id < dsl.Length; id++)
						{
							DataSource ds = dsl[id];
							nsmgr = new XmlNamespaceManager(ds.Data.NameTable);
							nsmgr.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
							nsmgr.AddNamespace("fn", "http://www.w3.org/2005/xpath-functions");
							nl = ds.Data.DocumentElement.SelectNodes(XQuery,
											nsmgr);
							if (nl != null)
							{
								if (retn == null)
									retn = new ArrayList();
								foreach (XmlNode node in nl)
								{
									retn.Add(node);
								}
							}
						}
					}
				}
			}
			catch (System.Xml.XPath.XPathException e)
			{
				LogBook.Add(ErrorLevel.Error, "Invalid search query " + XQuery + " : " + e.Message);
				return null;
			}
			return retn;
		}
        #region interface implementation
        public virtual IDataModel GetModel(string SourceName)
		{
			return (DataManager)DataManagerCache[SourceName];
		}

		public virtual IDataModel GetModel(XmlNode Item)
		{
			return GetItemSource(Item);
		}

		public virtual IBaseline GetBaseline(XmlNode Item)
		{
			DataManager d = GetItemSource(Item);
			if (d != null)
				return d.GetBaseline(Item);
			return null;
		}

		public virtual XmlNode CreateLink(XmlNode Parent, XmlNode Target)
		{
			DataManager dm = GetItemSource(Parent);
			return dm.AddLink(Parent, Target);
		}

		/// <summary>
		/// Creates a new XML element.
		/// </summary>
		/// <param name="Parent">The element to which append the new item.</param>
		/// <param name="NodeName">The name of the data model of the item.</param>
		/// <returns>The node created or null if failure</returns>
		/// <remarks>The new element is not appended into the parent node. To perform the operation, call the
		/// <code>XmlNode.AppendChild</code> method.</remarks>
		/// <seealso cref="DataManager.GetModelByName">DataManager.GetModelByName</seealso>
		public virtual XmlNode CreateItem(XmlNode Parent, string NodeName)
		{
			DataManager dm = GetItemSource(Parent);
			XmlDocument doc = Parent.OwnerDocument;
			XmlNode item = doc.CreateElement(NodeName);
			if (item != null)
			{
				dm.SyncItemWithModel(item);
				dm.AddItem(Parent, item);
				return item;
			}
			return null;
		}

		/// <summary>
		/// Modifies the attibutes and content (copy and delete) of an item.
		/// </summary>
		/// <param name="NewItem"></param>
		/// <param name="OldItem"></param>
		/// <remarks>All modifications made in the NewItem are synchronized with the target and all transactions are permanently saved to Disk.</remarks>
		/// <seealso cref="SyncItemWithModel">DataManager.SyncItemWithModel</seealso>
		public virtual void EditItem(XmlNode NewItem, XmlNode OldItem)
		{
			DataManager dm = GetItemSource(OldItem);
			if (dm != null)
			{
				dm.SyncItemWithModel(OldItem);
				dm.EditItem(NewItem, OldItem);
			}
		}

		/// <summary>
		/// Switches from a baseline to an other one.
		/// </summary>
		/// <returns>Boolean false if the NewBaseline is the same as the current one.</returns>
		/// <param name="NewBaseline"></param>
		/// <remarks>Database switch to this new baseline. Datasource of this database which have the current
		/// baseline become unloaded.
		/// If the new baseline is null, all data comes from the project database only.
		/// </remarks>
		public virtual bool SwitchToBaseline(IBaseline NewBaseline)
		{
			Baseline bl = (Baseline)NewBaseline;
			Baseline oldbl = CurrentBaseline;
			if (bl == oldbl) return false;
			if (oldbl != null)
			{
				LogManager.LogBook.Add(LogManager.ErrorLevel.Info, "Saving data of baseline " + oldbl.Name);
				CurrentBaseline.Deactivate();
				CurrentBaseline.Save();
			}
			if (bl != null)
			{
				LogManager.LogBook.Add(LogManager.ErrorLevel.Info, "Load and start baseline " + bl.Name);
				bl.Load(ProjectPath, true);
				bl.Activate(this);
			}
			LogBook.Add(ErrorLevel.Info, "Loading project data");
			foreach (DatabaseHandler dbh in DatabasesCache.Values)
			{
				DataSource ds = dbh.SourceHandler;
				if (ds.Baseline == CurrentBaseline)
				{
					ds.SwitchToBaseline(bl);
					ds.ReadOnly = (bl != null) && (bl.State == BaselineState.Closed);
				}
			}
			CurrentBaseline = bl;
			LogBook.Add(ErrorLevel.Info, "Done");
			return true;
		}

		/// <summary>
		/// Comes back to the baseline which was active when the workspace was loaded.
		/// </summary>
		/// <returns>Boolean false if the initial baseline is same as the current one</returns>
		/// <remarks>If the initial baseline is null, all data comes from the project database only. All datasources related to the current baseline
		/// are set to a unloaded state. If the current baseline is null, no operation is performed except the baseline is the initial one (i.e. null too)
		/// in that case it returns the boolean value false.</remarks>
		public virtual bool SwitchToCurrentBaseline()
		{
			return SwitchToBaseline(InitialBaseline);
		}

		/// <summary>
		/// Create a series node.
		/// </summary>
		/// <param name="Parent"></param>
		/// <param name="NodeName"></param>
		/// <returns></returns>
		/// <remarks>The new element is not appended into the parent node. To perform the operation, call the
		/// <code>AppendChild</code> method.</remarks>
		public virtual XmlNode CreateSeries(XmlNode Parent, string NodeName)
		{
			DataManager dm = GetItemSource(Parent);
			XmlNode Item = dm.GetModelByName(NodeName);
			if (Item != null)
			{
				return dm.AddSeries(Parent, Item);
			}
			return null;
		}

		/// <summary>
		/// Add a new Item to the series.
		/// </summary>
		/// <param name="Series"></param>
		/// <param name="IndexValue"></param>
		public virtual XmlNode AddItemInSeries(XmlNode Series, string IndexValue)
		{
			DataManager dm = GetItemSource(Series);
			return dm.AddItemInSeries(Series, IndexValue);
		}

		/// <summary>
		/// Search an item in a series.
		/// </summary>
		/// <param name="Series">the series to look for in.</param>
		/// <param name="IndexValue">the index of the item.</param>
		/// <returns>Returns the item if found or null</returns>
		public virtual XmlNode GetItemInSeries(XmlNode Series, string IndexValue)
		{
			DataManager dm = GetItemSource(Series);
			return dm.GetItemInSeries(Series, IndexValue);
		}

		/// <summary>
		/// Search an item from its index value then removes the item from the list of items.
		/// </summary>
		/// <param name="Series"></param>
		/// <param name="IndexValue"></param>
		public virtual void RemoveItemFromSeriesByIndex(XmlNode Series, string IndexValue)
		{
			DataManager dm = GetItemSource(Series);
			dm.RemoveItemFromSeriesByIndex(Series, IndexValue);
		}

		public virtual void RemoveItemFromSeries(XmlNode Series, XmlNode Item)
		{
			DataManager dm = GetItemSource(Series);
			dm.RemoveItemFromSeries(Series, Item);
		}

		/// <summary>
		/// Provides the list of items in a series (ordered by their index).
		/// </summary>
		/// <param name="Series"></param>
		/// <returns></returns>
		public virtual ArrayList GetAllItemsOrdered(XmlNode Series)
		{
			DataManager dm = GetItemSource(Series);
			return dm.GetAllItemsOrdered(Series);
		}
        #endregion
		/// <summary>
		/// Loads tools from a workspace definition.
		/// </summary>
		/// <param name="wrk"></param>
		/// <remarks>Workspace provides the option in which folders and files the data may be found.</remarks>
		public void LoadTools(WorkspaceDef wrk)
		{
			Tools.Add(ImportExportTool.BuiltInTool());
			if (wrk.ToolsPath.Count == 0)
				return;
            string saveWsPath = WorkspaceDef.WorkspaceDirectory;
            foreach (ElementSelection el in wrk.ToolsPath)
            {
                WorkspaceDef.WorkspaceDirectory = el.WorkspacePath;
                string[] filenames = Directory.GetFiles(WorkspaceDef.WorkspaceDirectory + el.Path, "*.xtl");
				for (int i = 0; i < filenames.Length; i++)
				{
					string fn = filenames[i];
					string listed = WorkspaceDef.WorkspaceDirectory + el.Path + "\\" + Path.GetFileName(fn);	// as the rule lists are written
					if (
						((el.Rule != ElementSelectionRule.AddAllThenIgnore) && el.RuleSettings.Contains(listed))
						|| ((el.Rule == ElementSelectionRule.AddAllThenIgnore) && !el.RuleSettings.Contains(listed))
						)
						LoadOneTool(fn);
				}
            }
            WorkspaceDef.WorkspaceDirectory = saveWsPath;
        }

        /// <summary>
        /// Loads data models from a workspace definition.
        /// </summary>
        /// <param name="wrk"></param>
        /// <remarks>Workspace provides the option in which folders and files the data may be found.</remarks>
        public void LoadDataModels(WorkspaceDef wrk)
        {
            DataManager aModel;
            Parameters.ParametersManager.LoadExternalTypes(wrk.TypesPath);
            string saveWsPath = WorkspaceDef.WorkspaceDirectory;
            foreach (ElementSelection el in wrk.ModelsPath)
            {
                WorkspaceDef.WorkspaceDirectory = el.WorkspacePath;
                string[] filenames = Directory.GetFiles(WorkspaceDef.WorkspaceDirectory + el.Path, "*.xml");
				for (int i = 0; i < filenames.Length; i++)
				{
                    string fn = filenames[i];
                    string listed = WorkspaceDef.WorkspaceDirectory + el.Path + "\\" + Path.GetFileName(fn);	// as the rule lists are written
					if (
						((el.Rule != ElementSelectionRule.AddAllThenIgnore) && el.RuleSettings.Contains(listed))
						|| ((el.Rule == ElementSelectionRule.AddAllThenIgnore) && !el.RuleSettings.Contains(listed))
						)
					{
						aModel = new DataManager(WorkspaceDef.WorkspaceDirectory, fn);
												if (aModel.IsValid)
						{
							bool bloadmodel = true;
							foreach (DataManager dm in DataManagers)
							{
								if (dm.Name == aModel.Name)
								{
									dm.MergeWith(aModel);
									if (aModel is IDisposable) ((IDisposable)aModel).Dispose();
									bloadmodel = false;
								}
							}
							if (bloadmodel)
							{
								DataManagers.Add(aModel);
								DataManagerCache[aModel.Name] = aModel;
								aModel.Container = this;
                                aModel.GetConfigSet(Container);
                            }
						}
					}
                }
            }

            WorkspaceDef.WorkspaceDirectory = saveWsPath;
            foreach (DataManager dm in DataManagers) 
                dm.FinalizeModel();
            // remove all empty models - models which have no associated database
            PurgeEmptyDataModels();
        }

		/// <summary>
		/// Remove all datamanager who can't be used because thei have no databases.
		/// </summary>
        private void PurgeEmptyDataModels()
        {
            for (int i = DataManagers.Count-1; i >= 0; i--)
            {
                DataManager dm = (DataManager)DataManagers[i];
                if (dm.IsEmpty)
                {
                    DataManagers.RemoveAt(i);
                    DataManagerCache.Remove(dm.Name);
                }
            }
        }

		/// <summary>
		/// Loads a project (databases) for one model.
		/// </summary>
		/// <param name="ph">The project handler which give the path of the project and the baseline name (may be null)</param>
		/// <returns>List of Xml data.</returns>
		/// <remarks>The read process is performed by data source objects. All data is cached.
		/// If the databases need to be updated during a writing process, the data source methods will
		/// manage this.
		/// </remarks>
		public ArrayList LoadOneProject(ProjectHandler ph)
		{
			if (ph.Path == null)
				return null;

			Baseline aNewBaseline = null;

			string aPath = null;
			bool isReadOnly = false;
			if (String.IsNullOrEmpty(ph.BaselineName))
			{
				if ((this.CurrentBaseline != null)
					&& (ph.Path == myProjectPath))
				{
					aNewBaseline = CurrentBaseline;
					aPath = ph.Path + "\\" + aNewBaseline.Name;
                    if (aNewBaseline.State == BaselineState.Closed)
                        isReadOnly = true;
				}
                else aPath = ph.Path;
                	LogManager.LogBook.Add(LogManager.ErrorLevel.Info, "Loading data from " + aPath);
			}
			else
			{
				aNewBaseline = new Baseline(ph.BaselineName);
				try
				{
					aNewBaseline.Load(ph.Path, true);
				}
				catch (BaselineRenamedException bre)
				{
					if (WorkspaceDef.SystemLogger.Confirm(bre.Message + "\r\nDo you want to load the baseline " + bre.NewName + "?") == DialogResult.OK)
					{
						ph.BaselineName = bre.NewName;
						aNewBaseline = new Baseline(bre.NewName);
						aNewBaseline.Load(ph.Path, true);
					}
					else
					{
						LogManager.LogBook.Add(LogManager.ErrorLevel.Warning, "Data from " + aPath + " has NOT been loaded. Baseline " + bre.OldName + " not found.");
						return null;
					}
				}
                aNewBaseline.Manager = this;
				isReadOnly = true;
				aPath = ph.Path + "\\" + ph.BaselineName;
                LogManager.LogBook.Add(LogManager.ErrorLevel.Info, "Loading data from " + aPath + " (READONLY)");
			}

			string[] filenames;
			try
			{
				// <Model>DB.XML: the extension in any case, as on Windows
				filenames = Array.FindAll(Directory.GetFiles(aPath), f => f.ToLower().EndsWith(".xml"));
			}
			catch (IOException ioe)
			{
				string msg = String.Format("Project can't be loaded. An error occured ({0}). Check your workspace definition file.",
					ioe.Message);
				WorkspaceDef.SystemLogger.ShowError("Project loading error : " + msg);
				return null;
			}

			ArrayList data=null;
			for (int ind = 0; ind < filenames.Length; ind++)
			{
				string Fn = filenames[ind];
				FileInfo f = new FileInfo(Fn);
				DataSource s = new DataSource(ph.Path, f.Name, aNewBaseline, true);

				s.OwnerProject = ph;
				s.ReadOnly = isReadOnly;
				string modelname = s.ModelName;

				DataManager aModel = (DataManager)DataManagerCache[modelname];

				if (aModel != null)
				{
					aModel.BindToDatabase(s);
					s.SourceChangedExternal += new SourceChangedExternalEventHandler(this.SourceChangedWatcher);
					if (s.ReadOnly)
					{
						aNewBaseline.Icon = aModel.Icon;
					}

					if (data == null)
						data = new ArrayList();
					XmlDocument xmld = s.Data;
					xmld.NodeChanged += new XmlNodeChangedEventHandler(this.XmlNodeEventHandler);
					xmld.NodeInserted += new XmlNodeChangedEventHandler(this.XmlNodeEventHandler);
					xmld.NodeRemoving += new XmlNodeChangedEventHandler(this.XmlNodeEventHandler);
					DatabaseHandler dbh = new DatabaseHandler(aModel, s);
					DatabasesCache[s.Data] = dbh;
					DatabasesCacheByTitle[s.Title] = dbh;
					data.Add(dbh);
				}
				else
				{
				LogBook.Add(ErrorLevel.Error,
										   "Can't load data from " + Fn + ". Model " + s.ModelName + " is missing.");
				if (s is IDisposable) s.Dispose();
				}
			}
			return data;
		}

		/// <summary>
		/// Loads all projects known from Workspace.
		/// </summary>
		/// <param name="wrk"></param>
		/// <remarks>Workspace must have the option to load projects set.</remarks>
		public void LoadProjects(WorkspaceDef wrk)
        {
			if ((wrk.ProjectsDataPath != null) 
				&& (wrk.ProjectsDataPath.Count != 0))
        {
				myProjects = wrk.ProjectsDataPath;
				WorkspaceDef.WorkingProjectPath = wrk.ProjectPath;
				myProjectPath = WorkspaceDef.WorkingProjectPath;
				Baseline bl = (Baseline)WorkspaceDef.Workspace.Baseline;
				InitialBaseline = bl;
				// SwitchToBaseline sets CurrentBaseline
				SwitchToBaseline(bl);

				foreach (ProjectHandler ph in wrk.ProjectsDataPath)
				{
					this.LoadOneProject(ph);
				}
				if (myProjectPath != null)
				{
					foreach (DataManager dm in this.DataManagers)
					{
						if (dm.Databases.Length == 0)
						{
							// Create the project file using the model.
							DataSource d = new DataSource();
							Baseline b = CurrentBaseline;
							if (b != null)
							{
								d.Baseline = b;
								d.InitNewDataSource(myProjectPath + "\\" + CurrentBaseline.Name + "\\" + dm.Name + "DB.XML", dm.Name, dm.Label);
							}
							else
							{
								string modelname = dm.Name;
								d.InitNewDataSource(myProjectPath + "\\" + modelname + "DB.XML", modelname, dm.Label);
							}

							dm.BindToDatabase(d);
							d.SourceChangedExternal += new SourceChangedExternalEventHandler(this.SourceChangedWatcher);
							XmlDocument xmld = d.Data;
							xmld.NodeChanged += new XmlNodeChangedEventHandler(this.XmlNodeEventHandler);
							xmld.NodeInserted += new XmlNodeChangedEventHandler(this.XmlNodeEventHandler);
							xmld.NodeRemoving += new XmlNodeChangedEventHandler(this.XmlNodeEventHandler);
							DatabaseHandler dbh = new DatabaseHandler(dm, d);
							DatabasesCache[d.Data] = dbh;
							DatabasesCacheByTitle[d.Title] = dbh;
						}
						if (CurrentBaseline != null)
							CurrentBaseline.InitImageLists(dm);
					}
				}
                CurrentOperation = null;
                UndoStack.Clear();
                RedoStack.Clear();
                OperationEventHandler ev = OperationRecordedHandlers;
				if (ev != null)
                    ev(this, null, null);
            }
		}

		/// <summary>
		/// Loads the Renderers descriptions.
		/// </summary>
		/// <param name="wrk"></param>
		/// <remarks>Workspace provides the option in which folders and files the data may be found.</remarks>
		public void LoadRenderers(WorkspaceDef wrk)
		{
			if (wrk.RenderersPath.Count == 0) 
				return;
            string saveWsPath = WorkspaceDef.WorkspaceDirectory;
            foreach (ElementSelection el in wrk.RenderersPath)
            {
                WorkspaceDef.WorkspaceDirectory = el.WorkspacePath;
                string[] filenames = Directory.GetFiles(WorkspaceDef.WorkspaceDirectory + el.Path, "*.xrd");

				for (int i = 0; i < filenames.Length; i++)
				{
					string fn = filenames[i];
					string listed = WorkspaceDef.WorkspaceDirectory + el.Path + "\\" + Path.GetFileName(fn);	// as the rule lists are written
					if (
						((el.Rule != ElementSelectionRule.AddAllThenIgnore) && el.RuleSettings.Contains(listed))
						|| ((el.Rule == ElementSelectionRule.AddAllThenIgnore) && !el.RuleSettings.Contains(listed))
						)
					LoadOneRenderer(fn);
				}
            }
            WorkspaceDef.WorkspaceDirectory = saveWsPath;
        }

        /// <summary>
        /// Loads the Reports from specified paths in workspace.
        /// </summary>
        /// <param name="wrk"></param>
        /// <remarks>Workspace provides the option in which folders and files the data may be found.</remarks>
        public void LoadReports(WorkspaceDef wrk)
        {
			if (wrk.ReportsPath.Count == 0) 
				return;
            foreach (string dir in wrk.ReportsPath)
            {
                if (Directory.Exists(dir))
                {
                    string[] filenames = Directory.GetFiles(dir, "*.xpt");
						for (int i = 0; i < filenames.Length; i++)
                    {
							LoadOneReport(filenames[i]);
                    }
                }
            }
        }

		/// <summary>
		/// Deletes the data objects and unreferences the project.
		/// </summary>
		/// <remarks>All change done on models are kept but data is lost (deleted from the memory).</remarks>
		public void UnloadProject()
		{
			foreach (DataManager dm in DataManagers)
			{
				DataSource[] dsl = dm.Databases;
				for (int i = 0; i < dsl.Length; i++)
				{
					DataSource data = dsl[i];
					if (data is IDisposable) data.Dispose();
				}
				Array.Resize(ref dm.Databases, 0);
			}
			myProjects?.Clear();
			myProjects = null;
			myProjectPath = null;
		}

		/// <summary>
		/// Unloads Tools, Models, Projects and Renderer settings.
		/// </summary>
		public void ClearAll()
		{
			this.UnloadProject();
			DataManagers.Clear();
			DataManagerCache.Clear();
			DatabasesCacheByTitle.Clear();
			DatabasesCache.Clear();
			PeriodicTriggers?.Clear();
			Tools.Clear();
			Renderers.Clear();
			Reports.Clear();
		}

		/// <summary>
		/// Saves all data sources loaded in the workspace.
		/// </summary>
		public void SaveAll()
		{
			foreach (DataManager dm in DataManagers)
			{
				DataSource[] dsl = dm.Databases;
				for (int i = 0; i < dsl.Length; i++)
				{
					DataSource data = dsl[i];
					if (data.DataChanged)
						data.WriteDataToDisk();
				}
			}
		}

		/// <summary>
		/// Switches to a new baseline for a project.
		/// </summary>
		/// <param name="ph"></param>
		/// <param name="newBL"></param>
		/// <remarks>Data sources change the baseline. Datasources of the old baseline become unloaded.</remarks>
		public void SetBaseline(ProjectHandler ph, Baseline newBL)
		{
			if (newBL != null)
			{
				LogManager.LogBook.Add(ErrorLevel.Info, "Load baseline " + newBL.Name + " for project " + ph.Path);
				newBL.Load(ph.Path, true);
				ph.BaselineName = newBL.Name;
				LogBook.Add(ErrorLevel.Info, "Load baseline data");
				foreach (DatabaseHandler dbh in DatabasesCache.Values)
				{
					DataSource ds = dbh.SourceHandler;
					if (ds.SourcePath == ph.Path)
						ds.SwitchToBaseline(newBL);
				}
				LogBook.Add(ErrorLevel.Info, "Done");
			}
		}

        #region Proprietes
        /// <summary>
        /// Provides a DataManager from its string id.
        /// </summary>
        /// <returns>DataManager or null</returns>
        /// <param name="Name">The string id of the DataManager.</param>
        public DataManager GetDataManagerByName(string Name)
		{
			return (DataManager)DataManagerCache[Name];
		}

		/// <summary>
		/// Queries tools list to get associated data object in the drag and drop process.
		/// </summary>
		/// <returns>An (WindowsForm) data object</returns>
		/// <param name="Item">The datapacket from which we want to generate a data object.</param>
		public DataObject QueryToolsForDataObject(DataPacket Item)
		{
			DataObject retn = null;
			if (Item.StrItems == null)
				Item.StrItems = new ArrayList();
			else
				Item.StrItems.Clear();
			if (Item.Items != null)
			{
				foreach (XmlNode xn in Item.Items)
				{
					XmlDocument dest = new XmlDocument();
					ExportItem(dest, null, xn);
					if (dest.DocumentElement != null)
						Item.StrItems.Add(dest.DocumentElement.OuterXml);
					if (dest is IDisposable) ((IDisposable)dest).Dispose();
				}
				retn = new DataObject();
				retn.SetData(Item.GetType(), DataPacket.ToByte(Item));
				foreach (Tool t in Tools)
				{
					ITool request = t.CreateInstance();
					request.FillDataObject(retn, Item);
					if (request is IDisposable) ((IDisposable)request).Dispose();
				}
			}
			return retn;
		}

		/// <summary>
		/// Queries tools to recover a datapacket from an object in a drag and drop operation.
		/// </summary>
		/// <returns>A datapacket object</returns>
		/// <param name="o">The data object retrieved from the DragEventArgs.</param>
		public DataPacket QueryToolsForDataPacket(DataObject o)
		{
			DataPacket retn = null;
			Type t = typeof(DataPacket);
			if (o.GetDataPresent(t))
			{
				retn = (DataPacket)DataPacket.ToObject((byte[])o.GetData(t));
				ArrayList ar = retn.Items;
				if (ar != null) ar.Clear();
				else
					retn.Items = new ArrayList();
				ar = retn.StrItems;
				if (ar != null)
				{
					foreach (string xmld in ar)
					{
						XmlDocument doc = new XmlDocument();
						doc.LoadXml(xmld);
						retn.Items.Add(doc.DocumentElement);
					}
				}
				return retn;
			}
			foreach (Tool tool in Tools)
			{
				ITool request = tool.CreateInstance();
				DataPacket tmp = new DataPacket(this, (ArrayList)null);
				request.BuildDataPacket(tmp, o);
				if (tmp.Items != null)
				{
					retn = tmp;
					break;
				}
			}
			return retn;
		}

		/// <summary>Provides the DataManager where a datalink takes its original item.</summary>
		/// <returns>The datamanager projet which contains the original item.</returns>
		/// <param name="Link">The XmlNode which points to original item.</param>
		public DataManager GetDataLinkSource(XmlNode Link)
		{
			DataManager result = null;
			if (Link.Attributes["TARGETNODE"] != null)
			{
				result = GetItemSource(Link.Attributes["TARGETNODE"].Value);
			}
			return result;
		}

		/// <summary>
		/// Provides the DataManager which controls the item.
		/// </summary>
		/// <param name="NodeID">The Unique ID of an item.</param>
		/// <returns>The datamanager project which controls the item.</returns>
		/// <remarks>The Unique ID is normally the concatenation of two string separated by a colon.
		///The id on left is the reference of a data manager (model) and the id on right the reference
		///of the database where the item is stored.</remarks>
		public DataManager GetItemSource(string NodeID)
		{
			if (NodeID == null)
				return null;

			string[] parms = NodeID.Split(new char[] {','});
            if (parms.Length == 2)
            {
                string[] dbmodel = parms[1].Split(new char[] {'/'});
				if (dbmodel.Length == 2)
				{
					return (DataManager)DataManagerCache[dbmodel[1]];
				}
				else
				{
					return (DataManager)(DataManagerCache[parms[1]]);
				}
            }
			return null;
		}

		/// <summary>
		/// Provides the DataManager which controls the item.
		/// </summary>
		/// <param name="Item">The node which holds the item.</param>
		/// <returns>The datamanager project which controls the item.</returns>
		public DataManager GetItemSource(XmlNode Item)
		{
			DataManager result = null;
			if (Item != null)
			{
				DatabaseHandler dbh = (DatabaseHandler)DatabasesCache[Item.OwnerDocument];
				if (dbh != null)
					result = dbh.Model;
				else
				{
					if ((Item.ParentNode == null) && (Item.Attributes["MODEL"] != null))
						result = GetDataManagerByName(Item.Attributes["MODEL"].Value);
					else
					{
						if (Item.Attributes["ID"] != null)
						{
							result = GetItemSource(Item.Attributes["ID"].Value);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Handles the comparison of the searched action with available tools.
		/// </summary>
		/// <param name="actionname">The action we are looking for.</param>
		/// <returns>An Action instance or null.</returns>
		public Action GetToolAction(string actionname)
		{
			foreach (Tool t in Tools)
			{
				foreach (Action a in t.Actions.Values)
				{
					if (a.Name == actionname)
						return a;
				}
			}
			return null;
		}

		#endregion
		#region event handlers
		/// <summary>
		/// Gets the icons for a data source type (model).
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public ImageList GetDataSourceImageList(XmlNode i)
		{
			DataManager model = GetItemSource(i);
			if (model != null)
				return model.BigIcons;
			return null;
		}

		/// <summary>
		/// Search for related links in a database. NOT SUPPORTED !
		/// </summary>
		/// <param name="Item"></param>
		/// <returns></returns>
		public XmlNodeList FindRelatedLinks(XmlNode Item)
		{
			return null;
		}

		/// <summary>
		/// Gets the renderer settings of an item.
		/// </summary>
		/// <param name="Item"></param>
		/// <returns></returns>
		public RenderSettings GetRenderSettings(XmlNode Item)
		{
			RenderSettings retn = new RenderSettings();
			IDataModel model = this.GetModel(Item);
			XmlNode mdNode = null;
			if (model != null)
				mdNode = model.GetModelNode(Item);
			if (mdNode != null)
			{
				if (mdNode.Attributes["RENDERER"] != null)
					retn.Renderer = (RendererHandler)Renderers[mdNode.Attributes["RENDERER"].Value];
				if (mdNode.Attributes["RENDERMODE"] != null)
					retn.Mode = mdNode.Attributes["RENDERMODE"].Value;
				if (mdNode.Attributes["RENDEROPTIONS"] != null)
					retn.Options = mdNode.Attributes["RENDEROPTIONS"].Value;
			}
			return retn;
		}

		/// <summary>
		/// Exports an item to an other XML document.
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="TargetNode"></param>
		/// <param name="SourceItem"></param>
		/// <remarks>If the SourceItem is a link to an other data model, the destination will be a copy of the target.</remarks>
		public void ExportItem(XmlDocument doc, XmlNode TargetNode, XmlNode SourceItem)
		{
			XmlNode newNode;
			XmlNode srcNode;
			XmlNode newChild;
			XmlNode linkTarget = ResolveDataLink(SourceItem);
			if (linkTarget != null)
			{
				newNode = doc.ImportNode(linkTarget, false);
				XmlAttribute linkIdAttr = doc.CreateAttribute("__LINKID__");
				linkIdAttr.Value = SourceItem.Attributes["ID"].Value;
				newNode.Attributes.Append(linkIdAttr);
				srcNode = linkTarget;
			}
			else
			{
				newNode = doc.ImportNode(SourceItem, false);
				srcNode = SourceItem;
			}
			if (TargetNode == null)
				newChild = doc.AppendChild(newNode);
			else
				newChild = TargetNode.AppendChild(newNode);

			if (srcNode.HasChildNodes)
			{
				foreach (XmlNode xn in srcNode.ChildNodes)
				{
					XmlNode tmp = TargetNode;
					while (tmp != null)
					{
						if ((tmp.Attributes != null) && (tmp.Attributes["ID"] != null))
						{
							if (tmp.Attributes["ID"].Value == DataSource.GetAttrValue(xn, "ID"))
							{
								LogBook.Add(ErrorLevel.Error,
												   "Infinite loop detected",
												   xn,
												   "Check the links related to the item " + DataManager.GetFullPath(tmp));
								return;
							}
						}
						tmp = tmp.ParentNode;
					}
					ExportItem(doc, newChild, xn);
				}
			}
		}

		/// <summary>
		/// Copies an item to a data source and append it under the specified target.
		/// </summary>
		/// <remarks>If the source item is a link to other data source, the destination will be a copy of the target.</remarks>
		/// <returns>XmlNode of the item copied</returns>
		/// <param name="TargetNode">The nearest target node (under this node) in which the item will be appended.</param>
		/// <param name="Item">The source node to be exported.</param>
		/// <param name="forceCopyLinkTargets">if set to <c>true</c> all links contained in the copy are substituted by a copy of the target item.</param>
		public XmlNode ImportItem(XmlNode TargetNode, XmlNode Item, bool forceCopyLinkTargets)
		{
			DataManager dm = GetItemSource(TargetNode);
			if (dm == null)
				return null;
			XmlNode retn = null;

			DragDropEffects dde = dm.CanDropItem(TargetNode, Item);

			if (dde > 0)
			{
				if (dde > DragDropEffects.Move) // it means that LINK is set
				{
					if (dde == DragDropEffects.Link)
					{
						DataManager itemdm = GetItemSource(Item);
						if (itemdm != null)
						{
							if (forceCopyLinkTargets)
							{
								XmlNode tgt = itemdm.FindANest(Item);
								tgt = itemdm.ImportItem(tgt, Item);
								retn = dm.AddLink(TargetNode, (ImportItem(tgt, Item, forceCopyLinkTargets)));
							}
							else
								retn = dm.AddLink(TargetNode, Item);
						}
					}
				}
				else
					retn = dm.ImportItem(TargetNode, Item);
			}

			return retn;
		}

		/// <summary>
		/// Runs an action.
		/// </summary>
		/// <param name="Act"></param>
		/// <param name="Parameters"></param>
		/// <param name="DataContext"></param>
		/// <returns></returns>
		public ActionProcess PerformAction(Action Act, Hashtable Parameters, DataPacket DataContext)
		{
			ActionProcess retn = null;
			if (!Act.MultiSelectAllowed && (DataContext.Items.Count > 1))
			{
				foreach (XmlNode node in DataContext.Items)
				{
					ArrayList tmp;
					DataPacket tmpdp = new DataPacket(DataContext.Manager, (ArrayList)null);
					tmpdp.Items = tmp = new ArrayList();
					tmp.Add(node);
					retn = new ActionProcess(Act, Container, false);
					retn.Parameters = Parameters;
					retn.DataContext = tmpdp;
					ActionProcess.ScheduleProcess(retn);
				}
				return retn;
			}
			retn = new ActionProcess(Act, Container, false);
			retn.Parameters = Parameters;
			retn.DataContext = DataContext;
			ActionProcess.ScheduleProcess(retn);
			return retn;
		}

		/// <summary>
		/// Runs a trigger.
		/// </summary>
		/// <returns></returns>
		/// <param name="Trigger"></param>
		/// <param name="Parameters"></param>
		/// <param name="DataContext"></param>
		/// <param name="is_periodic"></param>
		public ActionProcess PerformTrigger(string Trigger, Hashtable Parameters, DataPacket DataContext, bool is_periodic)
		{
			ActionProcess retn = null;
			Action act = GetToolAction(Trigger);
			if (act != null)
			{
				if (!act.MultiSelectAllowed && (DataContext.Items.Count > 1))
				{
					foreach (XmlNode node in DataContext.Items)
					{
						ArrayList tmp;
						DataPacket tmpdp = new DataPacket(DataContext.Manager, (ArrayList)null);
						tmpdp.Items = tmp = new ArrayList();
						tmp.Add(node);
						retn = new ActionProcess(act, Container, is_periodic);
						retn.Parameters = Parameters;
						retn.DataContext = tmpdp;
						if (is_periodic)
						{
							ActionProcess.SchedulePeriodicTrigger(retn);
						}
						else
                            retn.RunByTrigger();
                    }
					return retn;
				}
				retn = new ActionProcess(act, Container, is_periodic);
				retn.Parameters = Parameters;
				retn.DataContext = DataContext;
				if (is_periodic)
					 ActionProcess.SchedulePeriodicTrigger(retn);
						else retn.RunByTrigger();
			}
			else
				LogManager.LogBook.Add(LogManager.ErrorLevel.Warning, "Trigger " + Trigger + " has not been found in the current tools.");
			return retn;
		}

        /// <summary>
        /// Start the periodic triggers invocation.
        /// </summary>
        public void StartPeriodicTriggers()
		{
			if (PeriodicTriggersProc == null)
			{
				PreparePeriodicTriggers();
				if (PeriodicTriggers.Count > 0)
					PeriodicTriggersProc = new System.Threading.Timer(this.InvokePeriodicTriggers, null, 0, 10);
			}
		}

		/// <summary>
		/// Stop the periodic triggers from invoking.
		/// </summary>
		/// <remarks>Periodic triggers which are running continue the run until they finish their job normally.</remarks>
		public void StopPeriodicTriggers()
		{
			if (PeriodicTriggersProc != null)
			{
				PeriodicTriggersProc.Change(-1, -1);
                if (PeriodicTriggersProc is IDisposable) PeriodicTriggersProc.Dispose();
				PeriodicTriggersProc = null;
			}
		}

		/// <summary>
		/// Collect transactions on nodes changed in the project data.
		/// </summary>
		/// <remarks>If a CurrentOperation is recording, the transactions are added to the current operation.</remarks>
		public void XmlNodeEventHandler(object sender, XmlNodeChangedEventArgs e)
		{
			if (CurrentOperation != null)
				CurrentOperation.AddTransaction(e);
		}

		public void StartUserOperation(string Name)
		{
			if (CurrentOperation == null)
				CurrentOperation = new UserOperation(Name);
		}
		/// <summary>
		/// Ends the current user operation and raises OnOperationRecorded event.
		/// </summary>
		/// <remarks>Adds the current operation to the UndoStack.</remarks>
		public void EndUserOperation()
		{
			if (CurrentOperation != null)
			{
				UndoStack.Push(CurrentOperation);
				OperationEventHandler ev = OperationRecordedHandlers;
				if (ev != null)
					ev(this, CurrentOperation, null);
				CurrentOperation = null;
			}
		}
		/// <summary>
		/// Cancels the recording of current user operation.
		/// </summary>
		public void CancelUserOperation()
		{
			if (CurrentOperation != null)
			{
				if (CurrentOperation is IDisposable) ((IDisposable)CurrentOperation).Dispose();
				CurrentOperation = null;
			}
		}
		/// <summary>
		/// Undoes the last operation, pop the result from UndoStack and push it to RedoStack.
		/// </summary>
		public void Undo()
		{
			UserOperation todo;
			UserOperation done = null;
			todo = null;
			if (UndoStack.Count > 0)
				todo = (UserOperation)UndoStack.Pop();
			if (todo != null)
			{
				todo.Undo();
				todo.MarkSourcesChanged(DatabasesCache);
				done = todo;
                RedoStack.Push(todo);
			}
            OperationEventHandler ev;
            if (UndoStack.Count > 0)
			{
				todo = (UserOperation)UndoStack.Peek();
                ev = OperationUndoneHandlers;
                if (ev != null)
                    ev(this, todo, done);
			}
			else
            {
                ev = OperationUndoneHandlers;
                if (ev != null)
                    ev(this, null, done);
            }
        }
		/// <summary>
		/// Re-performs the last operation undone, pop the result from the RedoStack and push it to the UndoStack.
		/// </summary>
		public void Redo()
		{
			UserOperation todo;
			UserOperation done = null;
			todo = null;
			if (RedoStack.Count > 0)
				todo = (UserOperation)RedoStack.Pop();
			if (todo != null)
			{
				todo.Redo();
				todo.MarkSourcesChanged(DatabasesCache);
				done = todo;
				UndoStack.Push(todo);
			}
            OperationEventHandler ev;
            if (RedoStack.Count > 0)
			{
				todo = (UserOperation)RedoStack.Peek();
                ev = OperationRedoneHandlers;
                if (ev != null)
                    ev(this, done, todo);
			}
			else
			{
                ev = OperationRedoneHandlers;
                if (ev != null)
                    ev(this, done, null);
			}
        }
        #endregion


	}

}
