/*
 * Tracks one baseline of a project's XML data: a named stage whose change history lives in an
 * EvolutionsManager and which can sit on a parent baseline. While activated, it subscribes to the
 * static DataManager item events, records each creation, edit and deletion in that history, and
 * reports it through BaselineChanged. Display code asks it for an image-key suffix and a
 * per-attribute color table. For both, the ancestors are asked first when the reference lies
 * further back than the parent. Cancelling a recorded evolution edits the live data through the
 * GeneralManager while the baseline is deactivated, then reactivates it. Closing freezes the
 * baseline and returns a new child built from a copy of its files.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Xml;
using System.ComponentModel;
using static DataToolBox.WorkspaceDef;
using ToolInterfaces;

namespace DataToolBox
{
	public class Baseline : IBaseline
	{
		string BLName;
		string myDescription;

		string blFile;
		/// <summary>
		/// Parent baseline, null for a root; Load rebuilds the whole ancestor chain from the parent
		/// names recorded in each history.
		/// </summary>
		Baseline Parent;
		/// <summary>
		/// Change history of this baseline. It stays null until Load gets a project path or the
		/// baseline inherits from a parent, and recording, saving and color queries all check for
		/// that.
		/// </summary>
		EvolutionsManager Evolutions;
		XmlNode Root;
		/// <summary>
		/// True between Activate and Deactivate. The record handlers ignore item events while it is
		/// false, so the cancel methods can change data without recording those changes.
		/// </summary>
		bool IsActivated;
		/// <summary>
		/// Name of the baseline that status and colors are measured against. It starts as the text
		/// "The Big Bang" for a root and as the parent's name for a child.
		/// </summary>
		string ComparedTo;

		GeneralManager MyManager;

		/// <summary>
		/// Delegate instances kept so Deactivate removes exactly the ones Activate added to the
		/// static DataManager events.
		/// </summary>
		DataManager.CreationEventHandler OnCreation;
		DataManager.EditEventHandler OnEdit;
		DataManager.DeletionEventHandler OnDelete;
		DataManager.GetImageEventHandler OnImageQuery;
		DataManager.GetColorsEventHandler OnColorQuery;

		/// <summary>
		/// Open on construction; Load copies it from the history and Close sets it to Closed.
		/// </summary>
		public BaselineState State;

		/// <summary>
		/// Name of the baseline
		/// </summary>
		public virtual string Name
		{
			get
			{
				return BLName;
			}
			set
			{
				// While active, the history must accept the rename first. A refused rename keeps
				// the old name and skips the data-source update.
				if (BLName != value)
				{
					if(IsActivated)
					    if (Evolutions != null)
						    if (!Evolutions.Rename(value))
							    return;
				    BLName = value;              
					// the data files of the live baseline moved with its folder
					if(IsActivated && MyManager != null)
						foreach(IDatabase db in MyManager.Databases)
							if(((DataSource)db.Source).Baseline == this)
								((DataSource)db.Source).FollowBaseline();
				}
			}
		}

        public string FileName
        {
            get 
            {
                return blFile;
            }
        }
		/// <summary>
		/// An optional description of the baseline
		/// </summary>
		public virtual string Description
		{
			get
			{
				return myDescription;
			}
			set
			{
				myDescription = value;
				if(Evolutions != null)
					Evolutions.Description = value;
			}
		}

		public string Reference
		{
			get 
			{ 
				return ComparedTo; 
			}
			set 
			{
				// Only this setter raises ChangeReference; the ancestor lookups below assign the
				// field directly and raise nothing.
				ComparedTo = value;
				if(BaselineChanged != null)
					BaselineChanged(this, new BaselineEventArgs(BaselineEventType.ChangeReference, null));
			}
		}
		Image myIcon;
		/// <summary>
		/// The baseline's icon
		/// </summary>
		public virtual Image Icon
		{
			get
			{
				return myIcon;
			}
			set
			{
				myIcon = value;
			}
		}

		public virtual IBaseline ParentBaseline
		{
			get
			{
				return Parent;
			}
		}

        public GeneralManager Manager
        {
            get 
            {
                return MyManager;
            }
            set
            {
                MyManager = value;
            }
        }

		#region BaselineChanged
		public delegate void BaselineEventHandler(Baseline BL, BaselineEventArgs e);

		public event BaselineEventHandler BaselineChanged;

		/// <summary>
		/// Name and description are set before InheritFromBaseline because it names the new history
		/// and folder after BLName and copies the description. The parent must already have a
		/// history.
		/// </summary>
		public Baseline(string Name, Baseline Parent)
		{
			BLName = Name;
			myDescription = "";
			State = BaselineState.Open;
			this.Parent = Parent;
			ComparedTo = "The Big Bang";
			Evolutions = null;
			if(Parent != null)
			{
				InheritFromBaseline(Parent);
				ComparedTo = Parent.Name;
			}
			MyManager = null;
			IsActivated = false;
		}

		/// <summary>
		/// Builds a bare baseline with no history; Load or InheritFromBaseline must follow before
		/// it can record anything.
		/// </summary>
		public Baseline(string Name)
		{
			BLName = Name;
			myDescription = "";
			State = BaselineState.Open;
			Parent = null;
			Evolutions = null;
			IsActivated = false;
			MyManager = null;
			ComparedTo = "The Big Bang";
		}

		/// <summary>
		/// Ignores this instance's state. It returns a fresh baseline loaded, with its ancestors,
		/// from the source's project path, with external-change detection on.
		/// </summary>
		public virtual IBaseline GetBaseline(IDataManager Source, string BaselineName)
		{
			Baseline ToolReturn = new Baseline(BaselineName);
			ToolReturn.Load(Source.ProjectPath, true);
			return ToolReturn;
		}

        /// <summary>
        /// Undoes a DELETION record, but only when a data manager is known for the item's ID. It
        /// rebuilds the element named by MODEL under the live node whose ID is on the record's
        /// parent, gives it each recorded attribute's BEFORE value, then removes the record. With
        /// RestoreChildren it also finds a CREATION record with the same ID anywhere in the history
        /// document (the path starts with //) and restores each DELETION inside it recursively.
        /// </summary>
        private void RestoreItem(XmlNode Deletion, bool RestoreChildren)
        {
            if (MyManager.GetDataManagerByName(DataManager.GetItemManagerName(Deletion.Attributes["ID"].Value)) != null)
            {
                // While deactivated, the record handlers ignore any item events this restore
                // causes.
                Deactivate();
                XmlNode IDNode = MyManager.GetNodeById(Deletion.ParentNode.Attributes["ID"].Value);
                if (IDNode != null)
                {
                    XmlNode Creation = IDNode.OwnerDocument.CreateElement(Deletion.Attributes["MODEL"].Value);
                    foreach (XmlNode Attribute in Deletion.ChildNodes)
                    {
                        XmlAttribute Added = Creation.OwnerDocument.CreateAttribute(Attribute.Attributes["NAME"].Value);
                        Added.Value = Attribute.Attributes["BEFORE"].Value;
                        Creation.Attributes.Append(Added);
                    }
                    IDNode.AppendChild(Creation);
                    // The ID attribute is attached after the node itself, so the restored item
                    // keeps its original ID.
                    XmlAttribute ID = Creation.OwnerDocument.CreateAttribute("ID");
                    ID.Value = Deletion.Attributes["ID"].Value;
                    Creation.Attributes.Append(ID);
                    if (RestoreChildren)
                    {
                        XmlNode Created = Deletion.ParentNode.SelectSingleNode("//CREATION[@ID='" + Deletion.Attributes["ID"].Value + "']");
                        if (Created != null)
                        {
                            XmlNode ChildNode = Created.FirstChild;
                            XmlNode next;
                            if (ChildNode != null)
                                do
                                {
                                    // The next sibling is taken before recursing because the
                                    // recursive call removes the DELETION node it handles.
                                    next = ChildNode.NextSibling;
                                    if (ChildNode.Name == "DELETION")
                                    {
                                        RestoreItem(ChildNode, true);
                                    }
                                    ChildNode = next;
                                }
                                while (next != null);
                        }
                    }

                }
                // The record is removed even when the owning live node was not found; the event
                // then carries null.
                Deletion.ParentNode.RemoveChild(Deletion);

                if (BaselineChanged != null)
                    BaselineChanged(this, new BaselineEventArgs(BaselineEventType.UndeleteChild, IDNode));
                // Activate(null) re-subscribes the item events and keeps the current manager.
                Activate(null);
            }
        }

		/// <summary>
		/// Undoes a CREATION record by asking the item's data manager to delete the live node and
		/// dropping the record. If no live node has that ID, nothing changes.
		/// </summary>
		private void DeleteItem(XmlNode Creation)
		{
			XmlNode DataNode = MyManager.GetNodeById(Creation.Attributes["ID"].Value);
			if(DataNode != null)
			{
				// Parent captured before the deletion so the DeleteChild event can name the
				// container the item left.
				XmlNode ParentNode = DataNode.ParentNode;
				Deactivate();
				DataManager source = MyManager.GetItemSource(DataNode);
				if(source != null)
					source.DeleteItem(DataNode);
				Creation.ParentNode.RemoveChild(Creation);
				if(BaselineChanged != null)
					BaselineChanged(this, new BaselineEventArgs(BaselineEventType.DeleteChild, ParentNode));
				Activate(null);
			}

		}

		/// <summary>
		/// Undoes one attribute edit by putting the BEFORE value back on the live node. It also
		/// deletes every later record of the same attribute, since those changes were made on top
		/// of the restored value. Example: attribute X edited A to B, then B to C; cancelling the
		/// first edit sets X back to A and also removes the B to C record.
		/// </summary>
		private void RestoreAttributeValue(XmlNode Edit, XmlNode attr)
		{
			Deactivate();
			XmlNode IDNode = MyManager.GetNodeById(Edit.ParentNode.Attributes["ID"].Value);
			if(IDNode != null)
			{
				IDNode.Attributes[attr.Attributes["NAME"].Value].Value = attr.Attributes["BEFORE"].Value;
			}
			XmlNode node = Edit.NextSibling;
			if(node != null)
				do
				{
					if(node.Name == "EDIT")
					{
						XmlNodeList Nodes = node.SelectNodes("ATTRIBUTE[@NAME='"+attr.Attributes["NAME"].Value+"']");
						if(Nodes.Count > 0)
							for(int i = 0; i < Nodes.Count; i++)
							{
								XmlNode todelete = Nodes[i];
								node.RemoveChild(todelete);
							}
					}
					node = node.NextSibling;
				}while(node != null);
			Edit.RemoveChild(attr);
			// An EDIT record with no attributes left is removed entirely.
			if(!Edit.HasChildNodes)
				Edit.ParentNode.RemoveChild(Edit);
			if(BaselineChanged != null)
				BaselineChanged(this, new BaselineEventArgs(BaselineEventType.Edit, IDNode));
			Activate(null);
		}

		
		/// <summary>
		/// Does nothing when already active, so handlers are never subscribed twice. A non-null
		/// manager is stored and wired to the history document's change events, which needs a
		/// loaded history. With null, the previous manager is kept.
		/// </summary>
		public void Activate(GeneralManager gm)
		{
			if(!IsActivated)
			{
				IsActivated = true;
				if(gm != null)
				{
					MyManager = gm;
					XmlDocument doc = Evolutions.Source.Data;
					doc.NodeChanged += new XmlNodeChangedEventHandler(gm.XmlNodeEventHandler);
					doc.NodeInserted += new XmlNodeChangedEventHandler(gm.XmlNodeEventHandler);
					doc.NodeRemoving += new XmlNodeChangedEventHandler(gm.XmlNodeEventHandler);
				}
				OnColorQuery = new DataManager.GetColorsEventHandler(GetAttributesColor );
				OnCreation = new DataManager.CreationEventHandler(CreationHandler);
				OnDelete = new DataManager.DeletionEventHandler(DeletionHandler);
				OnEdit = new DataManager.EditEventHandler(EditHandler);
				OnImageQuery = new DataManager.GetImageEventHandler(GetImageKeySuffix);
				// The DataManager events are static, so an active baseline hears item changes from
				// every data manager.
				DataManager.OnItemAdded += OnCreation;
				DataManager.OnItemEdit += OnEdit;
				DataManager.OnItemDeleted += OnDelete;
				DataManager.QueryImageKeySuffix += OnImageQuery;
				DataManager.QueryAttributesColor += OnColorQuery;
				if(BaselineChanged != null)
					BaselineChanged(this, new BaselineEventArgs(BaselineEventType.Open, null));
			}
		}

		/// <summary>
		/// Removes only the item events; the manager and the history document hooks stay in place.
		/// </summary>
		public void Deactivate()
		{
			if(IsActivated)
			{
				DataManager.OnItemAdded -= OnCreation;
				DataManager.OnItemEdit -= OnEdit;
				DataManager.OnItemDeleted -= OnDelete;
				DataManager.QueryImageKeySuffix -= OnImageQuery;
				DataManager.QueryAttributesColor -= OnColorQuery;
				IsActivated = false;
			}
		}

		/// <summary>
		/// Records the new item in the history, then signals the item's container. Nothing happens
		/// when inactive or without history.
		/// </summary>
		public void CreationHandler(XmlNode Item)
		{
			if(IsActivated)
			{
				if(Evolutions != null)
				{
					Evolutions.RecordCreation(Item);
					if(BaselineChanged != null)
						BaselineChanged(this, new BaselineEventArgs(BaselineEventType.AddChild, Item.ParentNode));
				}
			}
		}
		
		public void EditHandler(XmlNode OldItem, XmlNode NewItem)
		{
			if(IsActivated)
			{
				if(Evolutions != null)
				{
					Evolutions.RecordEdition(OldItem, NewItem);
					if(BaselineChanged != null)
						BaselineChanged(this, new BaselineEventArgs(BaselineEventType.Edit, OldItem));
				}
			}
		}


		/// <summary>
		/// RootItem is passed to the history along with the item; the event names the item's
		/// current parent.
		/// </summary>
		public void DeletionHandler(XmlNode Item, XmlNode RootItem)
		{
			if(IsActivated)
			{
				if(Evolutions != null)
				{
					Evolutions.RecordDeletion(Item, RootItem);
					if(BaselineChanged != null)
						BaselineChanged(this, new BaselineEventArgs(BaselineEventType.DeleteChild, Item.ParentNode));
				}
			}
		}
		
		/// <summary>
		/// Adds the status variants of every icon to both image lists of the data manager.
		/// </summary>
		public void InitImageLists(DataManager dm)
		{
			InitializeImageList(dm.SmallIcons);
			InitializeImageList(dm.BigIcons);
		}

		/// <summary>
		/// Returns the icon suffix for an item: &lt;NEW&gt; when this baseline has unsaved changes
		/// for it, &lt;CURRENT&gt; when its record here is fully saved. Otherwise it returns
		/// &lt;CURRENT&gt; if an ancestor reported that, else &lt;BL&gt;, and null for a null item.
		/// An ancestor's &lt;NEW&gt; becomes &lt;BL&gt; here.
		/// </summary>
		public string GetImageKeySuffix(XmlNode Item)
		{
            string ToReturn = null;
            if (Item != null)
            {
                // ancestors search
                string newkey = Item.Name;
                // Ancestors are asked only when the reference lies beyond the parent. The parent
                // gets the same reference, so the walk stops at the baseline whose parent is the
                // reference, or at the root. Example: child C referenced to grandparent G asks
                // parent P; P stops because its own parent is G.
                if (ComparedTo != null && Parent != null && ComparedTo != Parent.Name)
                {
                    Parent.ComparedTo = ComparedTo;
                    newkey = Parent.GetImageKeySuffix(Item);
                }
       
                string toret = "<BL>";
                if (Item.Attributes["ID"] != null)
                {
                    if (Evolutions != null && Evolutions.GetItem(Item) != null)
                    {
                        if (Evolutions.AreAllChangesSaved(Item))
                            toret = "<CURRENT>";
                        else
                            toret = "<NEW>";
                    }
                }
                if (toret == "<NEW>" || toret == "<CURRENT>")
                    ToReturn = toret;
                else
                {
                    if (newkey.Contains("<CURRENT>"))
                        ToReturn = "<CURRENT>";
                    else
                        ToReturn = "<BL>";

                }
            }
            return ToReturn;
		}

        /// <summary>
        /// Builds a table from attribute name to color: green as the starting color, yellow for
        /// saved changes in this baseline, pink for unsaved ones. The ancestors' table is the
        /// starting point when they were asked and returned one; otherwise every attribute starts
        /// green. Returns null for a null item.
        /// </summary>
        public System.Collections.Hashtable GetAttributesColor(XmlNode itm)
        {

            System.Collections.Hashtable ToReturn;

            ToReturn = null;
            if (itm != null)
            {
                if (ComparedTo != null && Parent != null && ComparedTo != Parent.Name)
                {
                    Parent.ComparedTo = ComparedTo;
                    ToReturn = Parent.GetAttributesColor(itm);
                }
                // if parent has a record, use it.
                if (ToReturn == null)
                {
                    ToReturn = new System.Collections.Hashtable();

                    // init with created color
                    foreach (XmlAttribute attr in itm.Attributes)
                    {
                        ToReturn[attr.Name] = Color.LightGreen;
                    }


                }
                XmlNode EvolNode = null;
                if (Evolutions != null)
                    EvolNode = Evolutions.GetItem(itm);
                if (EvolNode != null)
                {
                    // A fully saved record first paints every attribute yellow, replacing any
                    // ancestor color, and the edits then refine it. An unsaved record paints all
                    // of them pink.
                    if (Evolutions.AreChangesSaved(EvolNode))
                    {
                        foreach (XmlAttribute attr in itm.Attributes)
                        {
                            ToReturn[attr.Name] = Color.LightYellow;
                        }

                        foreach (XmlNode change in EvolNode.ChildNodes)
                        {
                            bool modified = Evolutions.AreChangesSaved(change);

                            if (change.Name == "EDIT")
                            {

                                // look for what has been changed
                                foreach (XmlNode attr in change.ChildNodes)
                                {
                                    string key = attr.Attributes["NAME"].Value;
                                    // Pink sticks within this loop: once an unsaved edit marks an
                                    // attribute, a later saved edit of it does not turn it yellow.
                                    // Example: X edited unsaved, then saved, ends pink. Edited
                                    // names missing from the item still get an entry.
                                    if (ToReturn[key] != null)
                                    {
                                        if (ToReturn[key].Equals(Color.LightPink))
                                        {
                                            ToReturn[key] = Color.LightPink;
                                            continue;
                                        }
                                    }
                                    if (modified)
                                        ToReturn[key] = Color.LightYellow;
                                    else
                                        ToReturn[key] = Color.LightPink;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (XmlAttribute attr in itm.Attributes)
                        {
                            ToReturn[attr.Name] = Color.LightPink;
                        }
                    }
                }
            }
            return ToReturn;
		}

		/// <summary>
		/// Creates this baseline's history next to the parent's, records the parent's name and
		/// description, and loads it. It then copies each file found directly in the parent's
		/// folder into this baseline's folder. File.Copy does not overwrite, so a same-named file
		/// already there raises an exception.
		/// </summary>
		public void InheritFromBaseline(Baseline Parent)
		{
			this.Parent = Parent;
			Evolutions = new EvolutionsManager(BLName, Parent.Evolutions.FilePath);
			Evolutions.ParentBaselineName = Parent.Name;
			Evolutions.Description = myDescription;
			Evolutions.Load();
			string[] Files = Directory.GetFiles(Parent.Evolutions.FilePath + "\\" + Parent.Name);
			for(int i = 0; i < Files.Length; i++)
			{
				string file = Files[i];
				FileInfo fileInfo = new FileInfo(file);
				File.Copy(file, Evolutions.FilePath + "\\" + BLName + "\\" + fileInfo.Name);
			}
		}

		/// <summary>
		/// Asks for the child's properties through BaselineProp. On OK it closes this history,
		/// marks the baseline Closed, raises Close, deactivates, and returns an inactive child. The
		/// child inherits this baseline's files and the BaselineChanged handlers present at that
		/// moment. On cancel it returns null and changes nothing.
		/// </summary>
		public Baseline Close()
		{
			Baseline ToReturn = new Baseline("");
			BaselineProp dialog = new BaselineProp(ToReturn);
			if(dialog.ShowDialog() == DialogResult.OK)
			{
				Evolutions.Close();
				State = BaselineState.Closed;
				if(BaselineChanged != null)
					BaselineChanged(this, new BaselineEventArgs(BaselineEventType.Close, null));
				Deactivate();
				// Runs after the dialog, so the new history and folder take whatever name the
				// child has by then.
				ToReturn.InheritFromBaseline(this);
				// whoever follows the live baseline follows its child from now on
				ToReturn.BaselineChanged += BaselineChanged;
			}
			else
			{
				IDisposable disposable = ToReturn as IDisposable;
				if(disposable != null)
					disposable.Dispose();
				ToReturn = null;
			}
			if( dialog != null )
				dialog.Dispose();
			return ToReturn;
		}

		/// <summary>
		/// Loads the history named after this baseline from ProjectPath, copies its state and
		/// description, and loads the parent chain recursively. An empty or null path leaves the
		/// baseline without history and keeps its state and description.
		/// </summary>
		public void Load(string ProjectPath, bool detectExternalChanges)
		{
			EvolutionsManager EVMGR = null;
			if( !String.IsNullOrEmpty(ProjectPath) )
			{
				EVMGR = new EvolutionsManager(BLName, ProjectPath);
				EVMGR.Load(detectExternalChanges);
			}
			if(EVMGR != null)
			{
				State = EVMGR.State;
				myDescription = EVMGR.Description;

				if(!String.IsNullOrEmpty(EVMGR.ParentBaselineName))
				{
					Parent = new Baseline(EVMGR.ParentBaselineName);
					try
					{
						Parent.Load(ProjectPath, detectExternalChanges);
					}
					catch(BaselineRenamedException ex)
					{
						// A renamed parent surfaces as BaselineRenamedException from the parent's
						// load. On confirmation the new name is loaded as parent; otherwise the
						// error is logged and the parent object under the old name stays, without
						// history.
						if(SystemLogger.Confirm(String.Format("The baseline {0} is a child of baseline {1} which has been renamed into {2}. Do you want to update the reference ?", BLName, ex.OldName, ex.NewName)) == DialogResult.OK)
						{
							Baseline RenamedParent = new Baseline(ex.NewName);
							this.Parent = RenamedParent;
							RenamedParent.Load( ProjectPath, detectExternalChanges );
						}
						else
						{
							SystemLogger.WriteError(String.Format("Parent baseline {0} not found.", ex.OldName));
						}
						
					}
				}
			}
			// Assigned last, so an exception earlier in Load leaves the previous history in place.
			Evolutions = EVMGR;
		}

		/// <summary>
		/// The Save event is raised even when there is no history to save.
		/// </summary>
		public void Save()
		{
			if(Evolutions != null)
				Evolutions.Save();
			if(BaselineChanged != null)
				BaselineChanged(this, new BaselineEventArgs(BaselineEventType.Save, null));

		}

		public bool HasParent()
		{
			return Parent != null;
		}

		/// <summary>
		/// Returns the child records of the item's history entry, or null when there is no history
		/// or no entry.
		/// </summary>
		public XmlNodeList GetItemEvolutions(XmlNode Item)
		{
			if(Evolutions != null)
			{
				XmlNode ItemEvolution = Evolutions.GetItem(Item);
				if(ItemEvolution != null)
					return ItemEvolution.ChildNodes;
			}
			return null;
		}

		public string GetItemCreationDate(XmlNode Item)
		{
			if(Evolutions != null)
			{
				XmlNode ItemEvolution = Evolutions.GetItem(Item);
				if(ItemEvolution != null && ItemEvolution.Attributes["DATE"] != null)
					return ItemEvolution.Attributes["DATE"].Value;
			}
			return null;
		}

		/// <summary>
		/// For each image already in the list, adds three copies with a triangle filled in the
		/// lower-right corner. They are keyed by the original key plus &lt;BL&gt; (green),
		/// &lt;CURRENT&gt; (yellow) and &lt;NEW&gt; (red), matching GetImageKeySuffix. Example for
		/// 16 by 16 images: SmallSize is 8, so the triangle is (8,16), (16,8), (16,16).
		/// </summary>
		public static void InitializeImageList(ImageList list)
		{
			if(list != null)
			{
				Point[] Points = new Point[3];
				int SmallSize = Math.Max(list.ImageSize.Height, list.ImageSize.Width) / 2;
				Points[0] = new Point(SmallSize,list.ImageSize.Height);
				Points[1] = new Point(list.ImageSize.Width, SmallSize);
				Points[2] = new Point(list.ImageSize.Width, list.ImageSize.Height);

				// Count is fixed before the loop, so added copies are not decorated again. Keys[i]
				// still names an original image because additions go to the end.
				int Count = list.Images.Count;
				for(int i = 0; i < Count; i++)
				{
					Image Source = list.Images[i];
					
					Image GreenIcon = (Image)Source.Clone();
					Graphics.FromImage(GreenIcon).FillPolygon(Brushes.Green, Points);
					list.Images.Add(list.Images.Keys[i]+"<BL>", GreenIcon);
					
					Image BlueIcon = (Image)Source.Clone();
					Graphics.FromImage(BlueIcon).FillPolygon(Brushes.Yellow, Points);
					list.Images.Add(list.Images.Keys[i]+"<CURRENT>", BlueIcon);
					
					Image RedIcon = (Image)Source.Clone();
					Graphics.FromImage(RedIcon).FillPolygon(Brushes.Red, Points);
					list.Images.Add(list.Images.Keys[i]+"<NEW>", RedIcon);
				}
			}
		}

        /// <summary>
        /// With no history, every change counts as saved.
        /// </summary>
        public bool AreAllChangesSaved(XmlNode itm)
        {
            if(Evolutions != null )
                return Evolutions.AreAllChangesSaved(itm);
            return true;

        }

        /// <summary>
        /// Undoes one history record after asking the user, choosing by element name: ATTRIBUTE,
        /// CREATION or DELETION. Returns false, with nothing changed, when the user declines or the
        /// cancel is refused. Otherwise the record is also cancelled in the history and true is
        /// returned, whatever its name.
        /// </summary>
        public bool CancelEvolution(XmlNode evol)
        {

            if (evol.Name == "ATTRIBUTE")
            {
                XmlNode node;
                bool alreadyexist = false;
                // For an attribute inside a CREATION record, the scan starts at its next sibling;
                // for one inside an EDIT, it starts at the record after that EDIT. Only EDIT
                // records are checked for the same attribute name.
                if(evol.ParentNode.Name == "CREATION")
                    node = evol.NextSibling;
                else
                    node = evol.ParentNode.NextSibling;
                while (node != null)
                {
                    if (node.Name == "EDIT")
                        foreach (XmlNode attr in node.ChildNodes)
                        {
                            if (attr.Attributes["NAME"].Value == evol.Attributes["NAME"].Value)
                            {
                                alreadyexist = true;
                                break;
                            }

                        }
                    node = node.NextSibling;
                }
                if (alreadyexist && MessageBox.Show("The same attribute has changed at least once after that evolution. These changes must be removed too. Continue ?", "Cancel an edition", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                    return false;

                RestoreAttributeValue(evol.ParentNode, evol);
            }
            if (evol.Name == "CREATION")
            {
                // Cancelling a creation is refused when a later record already deletes the same
                // ID.
                XmlNode node = evol.NextSibling;
                if(node != null )
                    do
                    {
                        if (node.Name == "DELETION" && node.Attributes["ID"].Value == evol.Attributes["ID"].Value)
                        {
                            MessageBox.Show("This item has already been deleted. It is useless to cancel this creation.", "Cancel a creation", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                            return false;
                        }
                        node = node.NextSibling;
                    } while (node != null);
                if (MessageBox.Show("All the evolutions that depend on this creation will be removed too. Continue ?", "Cancel a creation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    DeleteItem(evol);
                }
                else
                    return false;
            }
            if (evol.Name == "DELETION")
            {
                bool restorechildren = false;
                // The // path searches the whole history document for deletions linked to this
                // item through LINKTO. Only when some exist is the user asked about restoring
                // children.
                if (evol.SelectNodes("//DELETION[@LINKTO='" + evol.Attributes["ID"].Value + "']").Count > 0)
                    restorechildren = (MessageBox.Show("Children have been deleted with this operation. Do you want to restore them too ?", "Cancel a deletion", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes );
                RestoreItem(evol, restorechildren);
            }
            Evolutions.CancelEvolution(evol);
            return true;
        }

		/// <summary>
		/// Loads one baseline per .xbl file found directly in InitDir, with its ancestors and
		/// without external-change detection, and lets the user pick one. Each is named by its file
		/// name without the extension: Release2.xbl gives Release2. Returns null when no such file
		/// exists or the dialog is not confirmed.
		/// </summary>
		public static Baseline SelectBaselineFile(string InitDir)
		{
			Baseline[] Baselines = null;

			string[] files = Directory.GetFiles(InitDir, "*.xbl");
			for(int i = 0; i < files.Length; i++)
			{
				string file = files[i];
				if(Baselines == null)
					Baselines = new Baseline[1];
				else
					Array.Resize(ref Baselines, Baselines.Length + 1);
				FileInfo info = new FileInfo(file);
				Baseline bl = new Baseline(info.Name.Substring(0, info.Name.Length - ".xbl".Length));
				bl.Load(InitDir, false);
				Baselines[Baselines.Length - 1] = bl;
			}
			Baseline toret = null;
			if(Baselines != null)
			{
				BaselineFileOpenDialog bld = new BaselineFileOpenDialog(Baselines);
				if(bld.ShowDialog() == DialogResult.OK)
				{
					toret = bld.SelectedBaseline;
				}
			}
			return toret;


		}
		#endregion
	}
}
