using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using LogManager;
using Parameters;

namespace ToolInterfaces
{
    /// <summary>
    /// Summary description for IWorkspaceForm.
    /// </summary>
    public interface IWorkspaceForm
    {
        event ItemEventHandler ItemAdded;
        event ItemEventHandler ItemChanged;
        event ItemEventHandler ItemDeleted;
        event ItemEventHandler ItemUnDeleted;
        event DisplayEventHandler RootItemChanged;
        event EventHandler Refresh;
        event SelectionEventHandler SelectionChanged;
        event SelectionEventHandler ClipboardChanged;
        event SelectionEventHandler SelectionPaste;

        /// <summary>
        /// The Db manager managing the root database item.
        /// </summary>
        IDataManager DataManager { get; }

        /// <summary>
        /// The Database on which workspace works.
        /// </summary>
        IDatabase	Database{ get; }

        /// <summary>
        /// The data model on which workspace works.
        /// </summary>
        IDataModel Model { get; }

        /// <summary>
        /// The workspace on which workspace form is based.
        /// </summary>
        IWorkspace	Workspace { get; }

        /// <summary>
        /// The context menu of the renderer.
        /// </summary>
        ContextMenuStrip RendererContextMenu { get; }

        /// <summary>
        /// True if tree is used for navigation.
        /// </summary>
        bool		TreeVisible {get; set;}

        /// <summary>
        /// Tru if a tool bar is displayed.
        /// </summary>
        bool		ToolBarVisible {get; set;}

        /// <summary>
        /// True if renderers are visible when renderer is select.
        /// </summary>
        bool		RenderersVisible {get; set;}

        /// <summary>
        /// The current Tip.
        /// </summary>
        ToolTip    Tip {get;}

        /// <summary>
        /// The toolbar items that can be associated to 
        /// </summary>
        ToolBarItemCollection ToolBarItems {get;}

        /// <summary>
        /// Affect a tool bar to the workspace form.
        /// </summary>
        ToolStrip ToolBars {set;}

        /// <summary>
        /// The root item displayed in the form.
        /// </summary>
        XmlNode	RootItem { get;}

        #region Event arguments and handler
        public class ItemEventArgs
        {
            public XmlNode   NewItem;
            public XmlNode   OldItem;
            public XmlNode   ParentItem;

            public ItemEventArgs(XmlNode itm)
            {
                this.NewItem=itm;
            }

            public ItemEventArgs()
            {
                this.NewItem=null;
                this.OldItem=null;
                this.ParentItem=null;
            }	
        }

        public class DisplayEventArgs : IDisposable
        {
            public XmlNode		ParentItem;
            public ArrayList	DisplayedItems;
            public bool			ReadOnly;

            public DisplayEventArgs(XmlNode itm)
            {
                ParentItem=itm;
                DisplayedItems=null;
            }

            public DisplayEventArgs()
            {
                ParentItem=null;
                DisplayedItems=null;
            }

            #region IDisposable Membres

            protected virtual void Dispose(bool disposing)
            {
                if (disposing == true)
                {
                    if (this.DisplayedItems != null)
                    {
                        if (this.DisplayedItems is IDisposable) ((IDisposable)this.DisplayedItems).Dispose();
                    }
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        #endregion
    
        public class SelectionEventArgs
        {
            public ArrayList	Selection;

            public SelectionEventArgs(ArrayList l)
            {
                Selection=l;
            }

            public SelectionEventArgs()
            {
                Selection=null;
            }
        }

        public class DragDropEventArgs
        {
            public DragEventArgs    DragArgs;
            public DataPacket       Data;
            public XmlNode          TargetNode;
        }

        public class ToolBarItemCollection
        {
            Hashtable   Items;

            public void Add(object Owner,ToolStripItem[] Items)
            {
                this.Items.Add(Owner, Items);
            }

            public ToolStripItem[] Get(object Owner)
            {
                if (this.Items[Owner]!=null)
                    return (ToolStripItem[]) this.Items[Owner];
                else
                    return null;
            }

            public ToolBarItemCollection()
            {
                Items=new Hashtable();
            }
        }

        public delegate void EventHandler(object Form);
        public delegate void ItemEventHandler(object Form, ItemEventArgs e);
        public delegate void DisplayEventHandler(object Form, DisplayEventArgs e);
        public delegate void SelectionEventHandler(object Form, SelectionEventArgs e);
        public delegate void DragDropEventHandler(object Form, DragDropEventArgs e);

        #endregion
    }

    public interface IWorkspace
    {
        event BaselineEventHandler      BaselineChanged;
        event BaselineEventHandler      BaselineReferenceChanged;
        event AccessRightsEventHandler  AccessRightsChanged;
        event DatabaseEventHandler      DatabaseSaved;
        event ProjectReloadedEventHandler ProjectReloaded;
        bool				IsInCommandLineMode { get;}
        bool                IsLocked { get;}
        IBaseline		Baseline{ get;}
        string              WorkspaceID { get;}
        Image               WorkspaceIcon { get;}
        IDataManager		DatabaseManager{ get;}
        Hashtable           UserProfileForTools { get; }
        Hashtable           UserProfileForRenderers { get; }
        Hashtable           UserProfileForAttributes { get; }

        void				SetActionsState(XmlNode n);
        void				AppendActions(System.Windows.Forms.ToolStripItemCollection MenuItems,EventHandler Hdl);
        DialogResult		RunActionWizard(string Title,ArrayList Parameters);
        void				InitializeToolStrip(System.Windows.Forms.ToolStrip ts);
        void				SaveFormLayout(string id,Form frm,object userDefinedPrefs);
        void				SaveFormLayout(string id,Form frm);
        object				RestoreFormLayout(string id,Form frm);
        void				ShowItem(XmlNode Item);
        DataPacket          PerformSearch(XmlNode root, string XQuery);
        string				GetItemSource(XmlNode Item);
        string              GetItemTypeDescription(XmlNode Item);
        void				SetFormTitle();
        void				SetFormTitle(string Info);
        void                RefreshAll();
        bool				IsAccessGranted(string Action);
        bool				IsAccessGranted(string Action, string ItemName);
        string              AbsoluteToRelativePath(string p);
        string              RelativeToAbsolutePath(string p);
        void                RunWorkspace(string WorkspacePath);
        
        #region Event Handlers
        public delegate void            BaselineEventHandler(object Baseline, BaselineEventArgs e);
        public delegate void            AccessRightsEventHandler();
        public delegate void            DatabaseEventHandler(object Workspace);
        public delegate void            ProjectReloadedEventHandler(IDataManager Man,IDataSource Source);
        #endregion
    }

    public interface IDataModel
    {
        string	    ModelName{ get;}
        Color       ModelColor{ get;}
        ImageList       Icons{ get;}
        ImageList       LargeIcons{ get;}

        DataToolTypes   GetNodeType(XmlNode Node);
        DataToolTypes   GetAttributeType(XmlNode AttrOrIndexDef);
        XmlNode GetIndexDef(XmlNode Series);
        XmlNodeList GetSeriesAttributes(XmlNode Series);
        string GetItemIndex(XmlNode ItemInSeries);
        string  GetNodeTypeDescription(XmlNode Node);
        XmlNode GetModelNode(XmlNode Node);
        bool    CanOpenItem(XmlNode Item);
        bool    IsReadOnly(XmlNode Item);
        XmlNode GetModelByName(string name);
        string GetNodeDescription(XmlNode Node);
        XmlNode GetAttributeDef(string NodeName, string attrName);
        XmlNode GetAttributeDef(XmlNode Node, string attrName);
        string GetItemImageKey(XmlNode Item);
        Hashtable GetAttributesColor(XmlNode Item);
        void SyncItemWithModel(XmlNode Item);
    }

    public interface IDataSource
    {
        string Identifier{ get;}
        string Name{ get;}
        string FileName{ get;}
        bool IsReadOnly { get;}
    }
 
    public interface IDatabase
    {
        IDataModel      Manager{get;}
        IDataSource     Source{get;}
    }

    public interface IDataManager
    {
        string  ProjectPath { get;}
        IBaseline		Baseline{ get;}
        ArrayList       Projects{ get;}
        IDataModel[]    Models{ get;}
        IDatabase[]     Databases { get;}
        XmlNode ResolveDataLink(XmlNode Link);
        IDatabase   GetDatabase(XmlNode Item);
        IDatabase   GetDatabaseByTitle(string Title);
        XmlNode GetNodeById(string NodeID);
        ArrayList PerformSearch(XmlNode root, string XQuery);
        IDataModel GetModel(string modelname);
        IDataModel GetModel(XmlNode itm);
        XmlNode CreateLink(XmlNode Parent,XmlNode Target);
        XmlNode CreateItem(XmlNode Parent,string NodeName);
        XmlNode CreateSeries(XmlNode Parent, string NodeName);
        XmlNode AddItemInSeries(XmlNode Series, string IndexValue);
        XmlNode GetItemInSeries(XmlNode Series, string IndexValue);
        void RemoveItemFromSeriesByIndex(XmlNode Series, string IndexValue);
        void RemoveItemFromSeries(XmlNode Series, XmlNode Item);
        ArrayList GetAllItemsOrdered(XmlNode Series);
        void EditItem(XmlNode NewItem, XmlNode OldItem);
    }

    /// <summary>
    /// An interface to manage a parametrized baseline.
    /// </summary>
    /// <remarks>A baseline allows to manage a tree of elements representing
    /// a specific baseline. Using the <see cref="IDataManager.Baseline"/> and <see cref="IBaselineManager.SwitchToBaseline"/> allows
    /// to access to a specific baseline. The IDataManager has allways the current baseline.</remarks>
    /// <seealso cref="IDataManager"/>
    public interface IBaseline
    {
        string          Name{get;}
        string          Description{get;}
        Image           Icon{get;}
        IBaseline       ParentBaseline{get;}

        IBaseline GetBaseline(IDataManager Source, string BLName);
    }

    public interface IBaselineManager
    {
        IBaseline GetBaseline(XmlNode Item);
        bool SwitchToBaseline(IBaseline NewBaseline);
        bool SwitchToCurrentBaseline();
    }

    public enum ExecutionResult
    {
        Failed=2,
        Cancelled=1,
        Successfull=0
    }

    public enum BaselineState
    {
        Closed=1,
        Open=0
    }

    public enum BaselineEventType
    {
        ChangeReference=7,
        Save=5,
        Open=4,
        UndeleteChild=3,
        DeleteChild=2,
        Edit=1,
        AddChild=0,
        Close=6
    }

    public enum InitResult
    {
        Schedule = 3,
        Abort = 2,
        Stop = 1,
        Continue = 0,
    }

    /// <summary>
    /// An object implementing this interface can be used
    /// as an action in VVLab. Actions permit to perform specific 
    /// operations on the current data using the current
    /// workspace.
    /// </summary>
    public interface ITool
    {
        IProcessContext RunAfter { get;}
        string[] Init(IWorkspace wrk,ILogbookWriter log);

        void BuildDataPacket(DataPacket pkt,DataObject o);
        void FillDataObject(DataObject obj, DataPacket Item);
        InitResult InitializeAction(IProcessContext Context);
        ExecutionResult PerformAction(IProcessContext Context);
        IParameter[] GetConfigSet();
    }

    /// <summary>
    /// This interface is used when interacting with process on hypersim
    /// finds a context of its execution !
    /// </summary>
    public interface IProcessContext
    {
        delegate void EventHandler();

        string              ActionToPerform{ get; set; }
        string              ProcessTitle{ get; set; }
        Hashtable           Parameters { get; set; }
        DataPacket          DataContext { get; set; }
        ILogbookWriter      Log { get; set; }

        IWorkspace  App { get;}

        EventHandler BeforeCancel { get; set; }
        EventHandler OnSuspend { get; set; }
        EventHandler OnResume { get; set; }

        /// <summary>
        /// Run the parameters wizard if any and return 
        /// if the user wants to continue or abort the process.
        /// </summary>
        /// <returns></returns>
        DialogResult RunWizard(string Title, IParameter[] Parameters);

        /// <summary>
        /// Adds steps to the context so the process
        /// may be followed from the outside.
        /// </summary>
        /// <param name="StepNames"></param>
        void AddSteps(string[] StepNames);

        /// <summary>
        /// Adds a step to the process.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="TotalTicks"></param>
        void AddStep(string Name, int TotalTicks);

        /// <summary>
        /// Starts a step i.e. the step becomes the current one.
        /// </summary>
        /// <param name="StepNumber"></param>
        void StartStep(int StepNumber);

        /// <summary>
        /// Sets the progress level of the given step.
        /// </summary>
        /// <param name="StepNumber"></param>
        /// <param name="Ticks"></param>
        void SetStepProgress(int StepNumber, int Ticks);

        /// <summary>
        /// Advance the current step by 1 tick.
        /// </summary>
        /// <remarks>Never go over the TotalTicks value of a step. 
        /// This may be easily done using the SetStepProgress
        /// method. All steps are setup with the TotalTicks value
        /// set to 100.</remarks>
        void HeartBeat();

        /// <summary>
        /// Complete a step i.e. the step is considered as finished successfuly.
        /// </summary>
        /// <param name="StepNumber"></param>
        void CompleteStep(int StepNumber);
        void CompleteStep(int StepNumber, int NextStep);
        void CancelStep(int StepNumber);
        void CancelStep(int StepNumber, int NextStep);
        void ActivateTransactions(DataPacket dp);
        void CommitTransactions();
        string GetTemporaryPath();
        void GetUserConfig(IParameter[] Parameters);
        void SetUserConfig(IParameter[] Parameters);
    }
}
