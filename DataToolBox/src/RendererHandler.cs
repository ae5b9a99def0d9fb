/*
 * Loads renderer plugin assemblies named by workspace XML definitions, describes docked views that
 * use them, and replays edits made to XML documents into the data model. RendererHandler loads the
 * library, looks for a type named "Renderer" and reads its MODE entries. ViewDef and MultiviewDef
 * turn VIEW nodes into view settings. TransactionManager must first be bound to a packet's items
 * with BindToItems so that node events are queued per document. Commit then replays the queued
 * events through Insert, Remove and Change, which check AuthorizedTransactions and the
 * IsAccessGranted event before they update the model.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Collections;
using System.Drawing;
using System.Xml;
using ToolInterfaces;

namespace DataToolBox
{          
	public class RendererHandler:BaseWorkspaceElement
	{	
		/// <summary>
		/// Null until an assembly is loaded, or until SetClass finds a matching type.
		/// </summary>
		private Assembly myDLL;
		/// <summary>
		/// When this is null, CreateInstance returns null.
		/// </summary>
		private Type RendererClass;
		public ArrayList Modes;
		
		/// <summary>
		/// Takes the first type whose simple name is "Renderer", whatever its namespace; if no type
		/// matches, RendererClass stays null. It runs inside the constructor's try, so a type-load
		/// failure here is logged and marks the definition invalid, like a load failure.
		/// </summary>
		private void GetRenderer()
		{
			Type[] TabType;
			int i;
			Type T;
			
			TabType=myDLL.GetTypes();
			
			for(i=0;i<TabType.Length;i++)
			{
				T=TabType[i];
				if(T.Name=="Renderer")
				{
					RendererClass=T;
					break;
				}
			}
		}		
		
		public RendererHandler(string wrk_path,string Def_File):base(wrk_path,WorkspaceElementType.Renderer,Def_File)
		{
			RendererClass=null;
			myDLL=null;
			
			Modes=new ArrayList();
			
			// If the base rejected the definition, nothing is loaded and Modes stays empty.
			if(this.XmlIsValid)
			{
				if(File.Exists(this.LibraryPath))
				{
					try
					{
						myDLL=Assembly.LoadFrom(LibraryPath);
						if(myDLL!=null)
						{
							GetRenderer();
						}
					}
					catch(Exception ex)
					{
						WorkspaceDef.SystemLogger.WriteError("Can't load assembly "+LibraryPath+ ". Renderer "+Name+" is not loaded.",null,ex.Message);
						this.XmlIsValid=false;
						return;
					}
				
					// Modes are read whenever the assembly loaded, even if no Renderer type was
					// found in it.
					if((XmlDefinition.HasChildNodes)&&(myDLL!=null))
					{
						RendererMode M;
						string icon_path;
						
						foreach(XmlNode node in this.XmlDefinition.ChildNodes)
						{
							if(node.Name=="MODE")
							{
								M=new RendererMode();
								M.Name=DataSource.GetAttrValue(node,"NAME");
								M.Description=DataSource.GetAttrValue(node,"DESC");
								// ICON is optional. A relative path is prefixed to
								// SourceWorkspacePath by plain concatenation, with no separator
								// added. Backslashes then become the platform separator. A missing
								// or unreadable image throws out of the constructor, because this
								// code is outside the try.
								icon_path=DataSource.GetAttrValue(node,"ICON");
								if(icon_path!=null)
								{
									if(!Path.IsPathRooted(icon_path))
										icon_path=SourceWorkspacePath+icon_path;
									M.Icon=Image.FromFile(icon_path.Replace('\\',Path.DirectorySeparatorChar));
								}
								Modes.Add(M);
							}
						}
					}
				}
				else
				{
					WorkspaceDef.SystemLogger.WriteError("Assembly "+LibraryPath+" required by the renderer "+Name+" is not found. Renderer not loaded.");
					this.XmlIsValid=false;
				}
			}			
		}	

		/// <summary>
		/// Builds an empty renderer with no XML and no assembly; SetClass can bind it to a type
		/// later.
		/// </summary>
		public RendererHandler()
		{
			RendererClass=null;
			myDLL=null;
			
			Icon=null;
			Modes=new ArrayList();
			
			Name=null;
			ElementType=WorkspaceElementType.Renderer;			
		}
		
		/// <summary>
		/// Instantiates RendererClass through its default constructor, looked up by full name. The
		/// cast throws if the type does not implement IRenderer.
		/// </summary>
		public RendererInterfaces.IRenderer CreateInstance()
		{
			if(RendererClass!=null)
			{
				return (RendererInterfaces.IRenderer)myDLL.CreateInstance(RendererClass.FullName);
			}
			else
			{
				return null;
			}
		}
		
		/// <summary>
		/// Binds to the first type in the given assembly whose simple name equals Name. myDLL and
		/// RendererClass change only on a match, so a miss keeps the previous binding. If the
		/// assembly's types cannot be loaded, each loader error is shown in a message box and
		/// nothing is bound.
		/// </summary>
		public void SetClass(Assembly a,string Name)
		{
			Type[] T_List;
			Type T;
			
			try
			{
				T_List=a.GetTypes();
				
				for(int i=0;i<T_List.Length;i++)
				{
					T=T_List[i];
					if(T.Name==Name)
					{
						myDLL=a;
						RendererClass=T;
						break;
					}
				}
			}
			catch(System.Reflection.ReflectionTypeLoadException e)
			{
				Exception[] ExTab;
				
				ExTab=e.LoaderExceptions;
				
				for(int i=0;i<ExTab.Length;i++)
				{
					MessageBox.Show(ExTab[i].Message);
				}
			}
		}
	}
	
	public class RenderSettings
	{
		public RendererHandler Renderer;
		public string Mode;
		public string Options;
		
		public RenderSettings()
		{
			Renderer=null;
			Mode=null;
			Options=null;
		}
	}
	
	public class ViewDef
	{
		public string title;
		public RendererHandler renderer;
		public string mode;
		public string options;
		public string nodename;
		public DockStyle position;
		public bool autohide;
		public int width;
		public int height;
		
		public ViewDef(XmlNode X,RendererHandler R)
		{
			string pos;
			
			XmlAttribute attr_autohide;
			XmlAttribute attr_height;
			XmlAttribute attr_width;
			
			// POSITION, TITLE and CONTENT are read through the indexer, so a node without one of
			// them throws.
			pos=X.Attributes["POSITION"].Value;
			pos=pos.ToLower();
			
			title=X.Attributes["TITLE"].Value;
			options=DataSource.GetAttrValue(X,"RENDEROPTIONS");
			mode=DataSource.GetAttrValue(X,"RENDERMODE");
			nodename=X.Attributes["CONTENT"].Value;
			
			renderer=R;
			
			// -1 marks a width or height that the XML did not give.
			autohide=false;
			width=-1;
			height=-1;
			
			attr_autohide=X.Attributes["AUTOHIDE"];
			
			if(attr_autohide!=null)
			{
				// Only the exact strings "true" and "1" enable autohide; "True" or "yes" leave it
				// false.
				autohide=(attr_autohide.Value=="true")||(attr_autohide.Value=="1");
			}
			
			attr_width=X.Attributes["WIDTH"];
			
			if(attr_width!=null)
			{
				// Throws FormatException for a non-numeric value.
				width=int.Parse(attr_width.Value);
			}
			
			attr_height=X.Attributes["HEIGHT"];
			
			if(attr_height!=null)
			{
				height=int.Parse(attr_height.Value);
			}			
			
			// pos was lowercased, so "Left" docks left. Any other value, including a missing
			// match, fills the area.
			switch(pos)
			{
				case "top": position=DockStyle.Top;break;
				case "bottom": position=DockStyle.Bottom;break;
				case "left": position=DockStyle.Left;break;
				case "right": position=DockStyle.Right;break;
				default: position=DockStyle.Fill;break;
			}
			
			// An empty title falls back to the renderer label plus the mode: label "Chart" with
			// mode "bars" gives "Chart [bars]".
			if(string.IsNullOrEmpty(title))
			{
				title=R.Label;

				if(!string.IsNullOrEmpty(mode))
				{
					title+=" ["+mode+"]";
				}
			}
		}
		
		/// <summary>
		/// Builds a view without XML: position keeps the enum default DockStyle.None, autohide is
		/// false, and mode and options are null.
		/// </summary>
		public ViewDef(RendererHandler R)
		{
			renderer=R;
			
			width=-1;
			height=-1;
			
			if(R!=null)
			{
				title=R.Label;
			}
		}
	}
	
	/// <summary>
	/// Views stays null when no VIEW child resolves to a renderer; otherwise it keeps the XML
	/// order.
	/// </summary>
	public class MultiviewDef
	{
		public ViewDef[] Views;
		
		public MultiviewDef(GeneralManager gm,XmlNode def)
		{
			ViewDef V;
			RendererHandler RH;
			string Id;
			
			foreach(XmlNode xml_view in def.ChildNodes)
			{
				if(xml_view.Name=="VIEW")
				{
					Id=xml_view.Attributes["RENDERER"].Value;
					
					// A VIEW whose RENDERER id gives no handler is skipped; the RENDERER attribute
					// itself is required.
					RH=(RendererHandler)gm.Renderers[Id];
					
					if(RH!=null)
					{
						V=new ViewDef(xml_view,RH);
						
						ViewDef[] tmp;
						
						tmp=Views;
						
						if(tmp==null)
						{
							Views=new ViewDef[1]{V};
						}
						else
						{
							int index=tmp.Length;

							// Grows the array by one for each accepted view.
							Array.Resize(ref Views,index+1);
							Views[index]=V;
						}
					}
				}
			}
		}
	}
	
	public class TransactionErrorArgs
	{
		public string Text;
		
		public TransactionErrorArgs(string t)
		{
			Text=t;
		}
		
		public TransactionErrorArgs()
		{
		}
	}
	
	public class TransactionInfo
	{
		public string Type;
		public string NodeName;
		public string OldValue;
		public string NewValue;
		public string NodeID;
		public string NodePath;
	}
	
	/// <summary>
	/// Holds one document's raw node events in the order they were raised.
	/// </summary>
	class DocumentTransactions
	{
		public XmlDocument Doc;
		public  XmlNodeChangedEventArgs[] List;
		
		public DocumentTransactions(XmlDocument d)
		{
			Doc=d;
			List=new XmlNodeChangedEventArgs[0];
		}
		
		public void AddTransaction(XmlNodeChangedEventArgs e)
		{
			// Grows by one slot for each event.
			Array.Resize(ref List,List.Length+1);
			List[List.Length-1]=e;
		}
	}
	
	public class TransactionManager
	{
		/// <summary>
		/// Keyed by XmlDocument reference, with a DocumentTransactions as each value.
		/// </summary>
		public Hashtable Documents;
		
		public IDataManager Manager;
	
		/// <summary>
		/// Flag mask checked before each replayed change; with no flags set, every change is
		/// refused and reported through ErrorOccured.
		/// </summary>
		public TransactionTypes AuthorizedTransactions;
		
		public DataPacket OriginalData;
		
		/// <summary>
		/// Gets one entry for each change applied during Commit; nothing here clears it, so it
		/// accumulates across commits.
		/// </summary>
		public ArrayList TransactionsInfoList;
		
		/// <summary>
		/// Counts queued events that are not yet committed; it drops to zero after Commit empties
		/// the lists.
		/// </summary>
		public uint NumberOfTransactions
		{
			get
			{
				uint count=0;
				
				foreach(DocumentTransactions doc_trans in Documents.Values)
				{
					count+=(uint)doc_trans.List.Length;
				}
				
				return count;
			}
		}
		
		public TransactionManager(IDataManager GMan)
		{
			Manager=GMan;
			Documents=new Hashtable();
			TransactionsInfoList=new ArrayList();
		}
		
		/// <summary>
		/// Subscribes once per owning document, so items in the same document share one queue and
		/// calling again adds no second handler.
		/// </summary>
		public void BindToItems(DataPacket packet)
		{
			XmlDocument Doc;
		
			foreach(XmlNode N in packet.Items)
			{
				Doc=N.OwnerDocument;

				if(!Documents.ContainsKey(Doc))
				{
					Documents.Add(Doc,new DocumentTransactions(Doc));

					Doc.NodeChanged+=NodeHandler;
					Doc.NodeInserted+=NodeHandler;
					Doc.NodeRemoved+=NodeHandler;
				}
			}
		}

		/// <summary>
		/// Only records the event; no model change happens until Commit replays it. The document is
		/// always present in Documents, because only bound documents are subscribed.
		/// </summary>
		private void NodeHandler(object sender,XmlNodeChangedEventArgs e)
		{
			XmlDocument Doc=e.Node.OwnerDocument;

			 DocumentTransactions DocData=(DocumentTransactions)Documents[Doc];

			DocData.AddTransaction(e);
		}
		
		/// <summary>
		/// An attribute insert is applied to the model node whose ID matches the owner element; an
		/// element insert is imported under the model node matching its new parent's ID. Nodes
		/// without an ID, or IDs the manager cannot find, are passed over silently.
		/// </summary>
		private void Insert(XmlNodeChangedEventArgs e)
		{
			XmlNode parent;
			XmlNode N;
			XmlAttribute new_attr;
			string id;
			
			if(e.Node.NodeType==XmlNodeType.Attribute)
			{
				new_attr=(XmlAttribute)e.Node;
				
				// OwnerElement is read at commit time, so an attribute removed again before Commit
				// has no owner and is skipped.
				parent=new_attr.OwnerElement;
				
				if((parent!=null)&&(parent.Attributes["ID"]!=null))
				{
					id=parent.Attributes["ID"].Value;
					
					N=Manager.GetNodeById(id);
					
					if(N!=null)
					{
						TransactionInfo Trans;
						
						DataManager dm=(DataManager)Manager.GetModel(N);

						if((AuthorizedTransactions&TransactionTypes.EditModel)==0)
						{
							raise_ErrorOccured(new TransactionErrorArgs("Attempt to add a new attribute ('"+new_attr.Name+"') to the following item :"+DataManager.GetFullPath(N)+"("+id+")"));
						}
						else if(raise_IsAccessGranted("EDITMODEL",dm.Name)==false)
						{
							raise_ErrorOccured(new TransactionErrorArgs("User is not authorized to change the attributes of an item of database "+dm.Name));
						}
						else
						{		

							Trans=new TransactionInfo();
							
							Trans.Type="Add attribute";
							Trans.NodeID=id;
							Trans.NodeName=new_attr.Name;
							Trans.NodePath=DataManager.GetFullPath(N);
							Trans.NewValue=new_attr.Value;
							Trans.OldValue="";

							TransactionsInfoList.Add(Trans);

							dm.AppendAttribute(N,new_attr);
						}
					}
				}
			}
			else if(e.Node.NodeType==XmlNodeType.Element)
			{
				N=e.NewParent;
				
				if((N!=null)&&(N.Attributes["ID"]!=null))
				{
					id=N.Attributes["ID"].Value;

					parent=Manager.GetNodeById(id);

					if(parent!=null)
					{
						TransactionInfo Trans;
						
						DataManager dm=(DataManager)Manager.GetModel(parent);

						if((AuthorizedTransactions&TransactionTypes.AddItem)==0)
						{
							raise_ErrorOccured(new TransactionErrorArgs("Attempt to add a new item ('"+e.Node.Name+"') to the following item :"+DataManager.GetFullPath(parent)+"("+id+")"));
						}
						else if(raise_IsAccessGranted("ADD",e.Node.Name)==false)
						{
							raise_ErrorOccured(new TransactionErrorArgs("User is not authorized to create '"+e.Node.Name+"' items"));
						}
						else
						{
							Trans=new TransactionInfo();
							
							Trans.Type="Add item";
							Trans.NodeID=id;
							Trans.NodeName=e.Node.Name;
							Trans.NodePath=DataManager.GetFullPath(parent);
							Trans.NewValue="";
							Trans.OldValue="";
							
							TransactionsInfoList.Add(Trans);

							dm.ImportItem(parent,e.Node);
						}
					}
				}
			}	
		}
		
		/// <summary>
		/// A removed attribute is already detached, so its element comes from OldParent. A removed
		/// element is matched by its own ID, and that model node is deleted.
		/// </summary>
		private void Remove(XmlNodeChangedEventArgs e)
		{
			XmlNode Node;
			XmlAttribute attr;
			string id;

			if(e.Node.NodeType==XmlNodeType.Attribute)
			{
				attr=(XmlAttribute)e.Node;
				
				XmlNode owner=e.OldParent;
				
				if((owner!=null)&&(owner.Attributes["ID"]!=null))
				{
					id=owner.Attributes["ID"].Value;
					
					Node=Manager.GetNodeById(id);

					if(Node!=null)
					{
						TransactionInfo TI;
						
						DataManager dm=(DataManager)Manager.GetModel(Node);

						if((AuthorizedTransactions&TransactionTypes.EditModel)==0)
						{
							raise_ErrorOccured(new TransactionErrorArgs("Attempt to remove an attribute ('"+attr.Name+"') from the following item :"+DataManager.GetFullPath(Node)+"("+id+")"));
						}
						else if(raise_IsAccessGranted("EDITMODEL",dm.Name)==false)
						{
							raise_ErrorOccured(new TransactionErrorArgs("User is not authorized to change the attributes of an item of database "+dm.Name));
						}
						else
						{
							TI=new TransactionInfo();
							
							TI.Type="Remove attribute";
							TI.NodeID=id;
							TI.NodeName=attr.Name;
							TI.NodePath=DataManager.GetFullPath(Node);
							TI.NewValue="";
							TI.OldValue=attr.Value;

							TransactionsInfoList.Add(TI);

							Node.Attributes.Remove(Node.Attributes[attr.Name]);
						}
					}
				}			
			}
			else if(e.Node.NodeType==XmlNodeType.Element)
			{
				Node=e.Node;
				
				if((Node!=null)&&(Node.Attributes["ID"]!=null))
				{
					id=Node.Attributes["ID"].Value;
					
					TransactionInfo TI;
					
					// This is the model node that carries the removed element's ID, not that
					// element's parent.
					XmlNode parent=Manager.GetNodeById(id);

					if(parent!=null)
					{
						DataManager dm=(DataManager)Manager.GetModel(parent);

						if((AuthorizedTransactions&TransactionTypes.RemoveItem)==0)
						{
							raise_ErrorOccured(new TransactionErrorArgs("Attempt to remove the following item :"+DataManager.GetFullPath(parent)+"("+id+")"));
						}
						else if(raise_IsAccessGranted("DELETE",parent.Name)==false)
						{
							raise_ErrorOccured(new TransactionErrorArgs("User is not authorized to delete '"+parent.Name+"' items"));
						}
						else
						{
							TI=new TransactionInfo();
							
							TI.Type="Delete item";
							TI.NodeID=id;
							TI.NodeName=e.Node.Name;
							TI.NodePath=DataManager.GetFullPath(parent);
							TI.NewValue="";
							TI.OldValue="";
							
							TransactionsInfoList.Add(TI);

							dm.DeleteItem(parent);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Only text changes inside an attribute, that is attribute value edits, are replayed;
		/// other change events are counted but ignored. Unlike Insert and Remove, an unknown ID
		/// raises an error here.
		/// </summary>
		private void Change(XmlNodeChangedEventArgs e)
		{
			XmlNode N;
			XmlAttribute attr;
			
			if((e.Node.NodeType==XmlNodeType.Text)&&(e.NewParent is XmlAttribute))
			{
				attr=(XmlAttribute)e.NewParent;
				
				XmlNode owner=attr.OwnerElement;
				
				if((owner!=null)&&(owner.Attributes["ID"]!=null))
				{
					string id=owner.Attributes["ID"].Value;
					
					N=Manager.GetNodeById(id);

					if(N!=null)
					{					
						TransactionInfo T;
						
						DataManager dm=(DataManager)Manager.GetModel(N);

						if((AuthorizedTransactions&TransactionTypes.EditAttributes)==0)
						{
							raise_ErrorOccured(new TransactionErrorArgs("Attempt to edit attribute ('"+attr.Name+"') of the following item :"+DataManager.GetFullPath(N)+"("+id+")"));
						}
						else if(raise_IsAccessGranted("EDIT",N.Name)==false)
						{
							raise_ErrorOccured(new TransactionErrorArgs("User is not authorized to edit the attributes values of items '"+N.Name+"'"));
						}
						else
						{
							T=new TransactionInfo();
							
							T.Type="Edit attribute value";
							T.NodeID=id;
							T.NodeName=attr.Name;
							T.NodePath=DataManager.GetFullPath(N);
							T.NewValue=e.NewValue;
							T.OldValue=e.OldValue;
							
							TransactionsInfoList.Add(T);

							// The clone keeps the state before the edit, so EditItem receives both
							// the edited node and its previous state.
							XmlNode originalNode=N.Clone();

							N.Attributes[attr.Name].Value=e.NewValue;

							dm.EditItem(N,originalNode);
						}
					}
					else
					{
						raise_ErrorOccured(new TransactionErrorArgs("A transaction has been performed on an item that does not exist in the database."));
					}
				}
			}
		}
		
		public delegate void ErrorHandler(TransactionErrorArgs e);
		
		public event ErrorHandler ErrorOccured;

		protected void raise_ErrorOccured(TransactionErrorArgs e)
		{
			ErrorHandler handler=ErrorOccured;

			if(handler!=null)
			{
				handler(e);
			}
		}

		public delegate bool AccessRightsHandler(string action,string param);

		public event AccessRightsHandler IsAccessGranted;

		/// <summary>
		/// With no subscriber this returns false, so every permission check then denies the change.
		/// </summary>
		protected bool raise_IsAccessGranted(string action,string param)
		{
			AccessRightsHandler handler=IsAccessGranted;

			if(handler!=null)
			{
				return handler(action,param);
			}

			return false;
		}
		
		public delegate void CommitProgressHandler(int nbTransactionDone);

		public event CommitProgressHandler CommitedOneTransaction;

		/// <summary>
		/// The count runs across all documents and starts at 1.
		/// </summary>
		protected void raise_CommitedOneTransaction(int nbTransactionDone)
		{
			CommitProgressHandler handler=CommitedOneTransaction;

			if(handler!=null)
			{
				handler(nbTransactionDone);
			}
		}
		
		/// <summary>
		/// Replays each document's events in recorded order, while the order of documents follows
		/// the Hashtable and is unspecified. Every event is counted, even when it is ignored or
		/// refused. The list is then emptied, so refused changes are dropped rather than retried.
		/// If a replay throws, that document's list is not cleared.
		/// </summary>
		public void Commit()
		{
			DocumentTransactions DocTrans;
			
			int CountTransactions=0;
			
			foreach(object Trans in Documents.Values)
			{
				DocTrans=(DocumentTransactions)Trans;
				
				foreach(XmlNodeChangedEventArgs Ev in DocTrans.List)
				{
					switch(Ev.Action)
					{
						case XmlNodeChangedAction.Insert:Insert(Ev);break;
						case XmlNodeChangedAction.Remove:Remove(Ev);break;
						case XmlNodeChangedAction.Change:Change(Ev);break;
					}
					
					CountTransactions++;
					raise_CommitedOneTransaction(CountTransactions);
				}
				
				Array.Resize(ref DocTrans.List,0);
			}
		}
	}
}
