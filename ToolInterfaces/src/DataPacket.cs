/*
 * Holds a set of XML items, copied into a private document, and acts as an IDataManager and
 * IBaselineManager for them. Most lookups and edits pass straight to the manager the packet was
 * built from. ID lookup, search, link creation and item creation are limited to the held items.
 * Init records the manager's baseline and the original item list. SwitchToBaseline reloads
 * matching items by ID from another baseline's folder, and SwitchToCurrentBaseline puts the
 * original list back. Only myProjectPath and StrItems are serialized, so after a ToByte/ToObject
 * round trip the items, the manager and the baselines are null.
 */
using Microsoft.VisualC;
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;
using System.Xml;

namespace ToolInterfaces
{
	/// <summary>
	/// Binary serialization keeps only myProjectPath and StrItems. Every other field is marked
	/// NonSerialized and is null after ToObject.
	/// </summary>
	[Serializable]
	public class DataPacket : ICloneable, IDataManager, IBaselineManager
	{
		/// <summary>
		/// The manager's baseline when the packet was built. SwitchToBaseline compares names
		/// against it to decide whether to restore the original items instead of loading from disk.
		/// </summary>
		[NonSerialized] private IBaseline	initBaseline;
		[NonSerialized] private IBaseline	myCurrentBaseline;
		/// <summary>
		/// The item list as Init built it. SwitchToCurrentBaseline restores it after
		/// SwitchToBaseline has replaced Items with another list.
		/// </summary>
		[NonSerialized] private ArrayList	initItems;
		[NonSerialized] private IDataManager	myManager;
		/// <summary>
		/// Owner document for the imported copies of items, so the held nodes are separate from the
		/// manager's own document.
		/// </summary>
		[NonSerialized] private XmlDocument	myDoc;
		/// <summary>
		/// The folder of the first item's database file. SwitchToBaseline finds baseline folders
		/// next to it.
		/// </summary>
		private string	myProjectPath;

		[NonSerialized] public ArrayList Items;
		/// <summary>
		/// A string list that is carried through serialization and deep-copied by Clone.
		/// </summary>
		public ArrayList StrItems;

		/// <summary>
		/// Searches Parent's descendants depth-first for Item, comparing by reference. Parent
		/// itself is never compared, so callers test it before calling.
		/// </summary>
		private bool IsInThisPacket(XmlNode Parent, XmlNode Item)
		{
			foreach (XmlNode Child in Parent.ChildNodes) 
			{
				if (Child == Item) 
				{
					return true;
				} 
				else if (Child.HasChildNodes && IsInThisPacket(Child, Item))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sets up the manager, the baselines, the project path and the imported items. Both
		/// constructors share this path, except the empty one used by Clone.
		/// </summary>
		private void Init(IDataManager Source, ArrayList Nodes)
		{
			myDoc = new XmlDocument();
			myManager	= Source;
			initBaseline = myManager.Baseline;
			myCurrentBaseline = initBaseline;
			if (Nodes != null && Nodes.Count > 0) 
			{
				// The project path comes from the first node's database file only. For example, a
				// file at C:\W\Project\TASKS.xml gives C:\W\Project.
				myProjectPath = Directory.GetParent(GetDatabase((XmlNode)Nodes[0]).Source.FileName).FullName;
				Items = new ArrayList();
				foreach (XmlNode Node in Nodes) 
				{
					// ImportNode with deep=true copies each node and its subtree into myDoc, so
					// changes to Items do not reach the source document.
					Items.Add(myDoc.ImportNode(Node, true));
				}
			}
			else
			{
				// With no nodes, Items and initItems stay null, so SwitchToCurrentBaseline returns
				// false.
				Items = null;
			}
			// This shares the same list object. Items added by CreateItem therefore also show up
			// in initItems until a baseline switch replaces Items.
			initItems = Items;
		}

		public virtual string ProjectPath
		{
			get
			{
				return myProjectPath;
			}
		}

		public virtual ArrayList Projects
		{
			get
			{
				return null;
			}

		}

		public virtual IBaseline Baseline
		{
			get
			{
				// This changes only through SwitchToBaseline. SwitchToCurrentBaseline restores
				// Items but does not assign this field.
				return myCurrentBaseline;
			}

		}

		public virtual IDataModel[] Models
		{
			get
			{
				return this.myManager.Models;
			}

		}

		public virtual IDatabase[] Databases
		{
			get
			{
				return this.myManager.Databases;
			}

		}

		public IDataManager Manager 
		{
			get
			{
				return myManager;
			}
		}

		public DataPacket(IDataManager Source, ArrayList Nodes)
		{
			Init(Source, Nodes);
		}
		public DataPacket()
		{
		}

		public virtual XmlNode ResolveDataLink(XmlNode Link)
		{
			return this.myManager.ResolveDataLink(Link);
		}

		/// <summary>
		/// Returns the first held item whose own ID matches NodeID, or else the first element
		/// matched by the XPath search from that item, trying items in list order. Returns null
		/// when Items is null or empty.
		/// </summary>
		public virtual XmlNode GetNodeById(string NodeID)
		{
			XmlNode RetNode= null;
			if(Items!=null && Items.Count>0 && RetNode == null)
			{
				foreach (XmlNode Node in Items)
				{
					if (Node.Attributes["ID"].Value == NodeID)
					{
						RetNode = Node;
					}
					else
					{
						// Looks for any element whose ID attribute equals NodeID. The ID text is
						// placed between single quotes inside the expression.
						RetNode = Node.SelectSingleNode("//*[@ID='" + NodeID + "']");
					}
					if (RetNode != null)
					{
						break;
					}
				}
				return RetNode;
			}
			return null;
		}

		public virtual IBaseline GetBaseline(XmlNode Item)
		{
			return ((IBaselineManager)this.myManager).GetBaseline(Item);
		}

		public virtual IDatabase GetDatabase(XmlNode Item)
		{
			return this.myManager.GetDatabase(Item);
		}

		public virtual IDatabase GetDatabaseByTitle(string Title)
		{
			return this.myManager.GetDatabaseByTitle(Title);
		}

		/// <summary>
		/// Runs XQuery against each held item in turn and joins the matches in item order. For
		/// example, ".//MODEL" collects MODEL descendants of every item. Returns null, not an empty
		/// list, when nothing matches.
		/// </summary>
		public virtual ArrayList PerformSearch(XmlNode root, string XQuery)
		{
			ArrayList RetNodes=null;
			foreach (XmlNode Node in Items)
			{
				foreach (XmlNode n in Node.SelectNodes(XQuery))
				{
					if (RetNodes == null)
					{
						RetNodes = new ArrayList();
					}
					RetNodes.Add(n);
				}
			}
			return RetNodes;
		}

		public virtual IDataModel GetModel(string modelname)
		{
			return this.myManager.GetModel(modelname);
		}

		public virtual IDataModel GetModel(XmlNode itm)
		{
			return this.myManager.GetModel(itm);
		}

		/// <summary>
		/// Forwards to the manager only when Parent is a held item or lies inside one. Otherwise it
		/// returns null without calling the manager.
		/// </summary>
		public virtual XmlNode CreateLink(XmlNode Parent, XmlNode Target)
		{
			bool Accepted = false;
			foreach (XmlNode Descendant in Items)
			{
				if (Descendant == Parent)
				{
					Accepted = true;
					break;
				}
				else if (IsInThisPacket(Descendant, Parent))
				{
					Accepted = true;
					break;
				}
			}
			if (Accepted)
			{
				return (this.myManager.CreateLink(Parent, Target));
			}
			return null;
		}

		/// <summary>
		/// With a Parent, the new element is created in Parent's document and attached to it, but
		/// only if Parent is a held item or lies inside one. With a null Parent, the model comes
		/// from the first of Models whose GetModelByName(NodeName) is not null. The element is then
		/// created as the root of a new document and becomes a new held item. Returns null if no
		/// model is found.
		/// </summary>
		public virtual XmlNode CreateItem(XmlNode Parent, string NodeName)
		{
			XmlNode Ret = null;
			XmlDocument Doc;
			IDataModel PrevModel = null;
			bool Accepted = false;
			if (Parent != null)
			{
				if (Items == null || Items.Count <= 0)
				{
					return null;
				}
				foreach (XmlNode Node in Items)
				{
					if (Node == Parent)
					{
						Accepted = true;
						break;
					}
					else if (IsInThisPacket(Node, Parent))
					{
						Accepted = true;
						break;
					}
				}
				if (!Accepted)
				{
					return null;
				}
				Doc = Parent.OwnerDocument;
			}
			else
			{
				Doc = new XmlDocument();
			}
			Ret = Doc.CreateElement(NodeName);
			if (Parent != null)
			{
				PrevModel = this.myManager.GetModel(Parent);
			}
			else
			{
				IDataModel[] Models = this.Models;
				for (int i = 0; i < Models.Length; i++)
				{
					IDataModel Model = Models[i];
					if (Model.GetModelByName(NodeName) != null)
					{
						PrevModel = Model;
						break;
					}
				}
			}
			if (PrevModel != null)
			{
				PrevModel.SyncItemWithModel(Ret);
				// The new item's ID is "0," followed by the model name. For example, a model named
				// M gives "0,M".
				Ret.Attributes["ID"].Value = "0," + PrevModel.ModelName;
				if (Parent != null)
				{
					Parent.AppendChild(Ret);
				}
				else
				{
					// The element becomes the new document's root. Adding it to Items also creates
					// Items if it was null.
					Doc.AppendChild(Ret);
					if (Items == null)
					{
						Items = new ArrayList();
					}
					Items.Add(Ret);
				}
				return Ret;
			}
			return null;
		}

		public virtual XmlNode CreateSeries(XmlNode Parent, string NodeName)
		{
			return(this.myManager.CreateSeries(Parent, NodeName));
		}

		public virtual XmlNode AddItemInSeries(XmlNode Series, string IndexValue)
		{
			return(this.myManager.AddItemInSeries(Series, IndexValue));
		}

		public virtual XmlNode GetItemInSeries(XmlNode Series, string IndexValue)
		{
			return(this.myManager.GetItemInSeries(Series, IndexValue));
		}

		public virtual void RemoveItemFromSeriesByIndex(XmlNode Series, string IndexValue)
		{
			this.myManager.RemoveItemFromSeriesByIndex(Series, IndexValue);
		}

		public virtual void RemoveItemFromSeries(XmlNode Series, XmlNode Item)
		{
			this.myManager.RemoveItemFromSeries(Series, Item);
		}

		public virtual ArrayList GetAllItemsOrdered(XmlNode Series)
		{
			return(this.myManager.GetAllItemsOrdered(Series));
		}

		public virtual void EditItem(XmlNode NewItem, XmlNode OldItem)
		{
		}

		/// <summary>
		/// Returns true at once if NewBaseline is already current. If NewBaseline is the initial
		/// baseline, it restores the original items. Otherwise it loads from the sibling folder
		/// named after the baseline. For example, project path C:\W\Project and baseline B1 give
		/// C:\W\B1. Returns false if that folder is missing or there were no initial items.
		/// </summary>
		public virtual bool SwitchToBaseline(IBaseline NewBaseline)
		{
			if (NewBaseline.Name == this.Baseline.Name)
			{
				return true;
			}
			if (NewBaseline.Name == this.initBaseline.Name)
			{
				return SwitchToCurrentBaseline();
			}
			string WalkPath = Directory.GetParent(this.myProjectPath).FullName + "\\" + NewBaseline.Name;
			if (Directory.Exists(WalkPath) && this.initItems != null)
			{
				// The new current baseline is obtained from the initial baseline, not from the one
				// currently active.
				myCurrentBaseline = this.initBaseline.GetBaseline(this.myManager, NewBaseline.Name);
				Items = new ArrayList();
				foreach (XmlNode Item in this.initItems)
				{
					if (Item.Attributes != null && Item.Attributes["ID"] != null)
					{
						try
						{
							XmlDocument TempDoc = new XmlDocument();
							IDataModel Model = this.myManager.GetModel(Item);
							// Reads the model's database file from the baseline folder. For
							// example, model TASKS reads C:\W\B1\TASKSDB.XML. If the file cannot
							// be read, the IOException is caught and that item is left out of the
							// new list.
							TempDoc.Load(WalkPath + @"\" + Model.ModelName + "DB.XML");
							XmlNode RetNode = TempDoc.DocumentElement.SelectSingleNode("//*[@ID='" + Item.Attributes["ID"].Value + "']");
							if (RetNode != null)
							{
								// Only items whose ID is found in that baseline are kept, so the
								// new list can be shorter than the original one.
								Items.Add(myDoc.ImportNode(RetNode, true));
							}
						}
						catch (System.IO.IOException)
						{
						}
					}
				}
				return true;
			}
			return false;
		}

		public virtual bool SwitchToCurrentBaseline()
		{
			if (this.initItems != null)
			{
				// Reassigns the original list object, including any items CreateItem added to it.
				Items = this.initItems;
				return true;
			}
			return false;
		}


		/// <summary>
		/// The manager, the baselines, initItems and myDoc are shared by reference. Each node in
		/// Items is deep-cloned, so edits to the clone's items do not change this packet's items.
		/// </summary>
		public virtual object Clone()
		{
			DataPacket NewPck = new DataPacket();
			NewPck.initItems = this.initItems;
			NewPck.myManager = this.myManager;
			NewPck.initBaseline = this.initBaseline;
			NewPck.myCurrentBaseline = this.myCurrentBaseline;
			NewPck.myProjectPath = this.myProjectPath;
			NewPck.myDoc = this.myDoc;
			if (Items != null) 
			{
				NewPck.Items = new ArrayList();
				foreach (XmlNode Item in Items) 
				{
					NewPck.Items.Add(Item.CloneNode(true));
				}
			}
			if (StrItems != null) 
			{
				NewPck.StrItems = new ArrayList();
				foreach (string Item in StrItems) 
				{
					// string.Copy makes a separate string instance for each entry.
					NewPck.StrItems.Add(string.Copy(Item));
				}
			}
			return NewPck;
		}

		/// <summary>
		/// Serializes through BinaryFormatter, so only fields without NonSerialized are written.
		/// </summary>
		public static Byte[] ToByte(Object obj) 
		{
			BinaryFormatter binForm = new BinaryFormatter();
			MemoryStream mStrObj = new MemoryStream();
			binForm.Serialize(mStrObj,obj);
			return mStrObj.ToArray();
		}

		public static Object ToObject(Byte[] stream) 
		{
			MemoryStream mstrmStream = new MemoryStream();
			BinaryFormatter bfrmrData = new BinaryFormatter();
			
			// The stream position must be rewound to 0 after writing. Otherwise Deserialize would
			// start reading at the end of the data.
			mstrmStream.Write(stream,0,stream.Length);
			mstrmStream.Seek(0,SeekOrigin.Begin);
			return bfrmrData.Deserialize(mstrmStream);
		}
	}
}
