/*
 * Records changes to model nodes as XML elements in a baseline document and manages that
 * document's file. AttrChange holds one attribute's before and after values. The EvolutionPacket
 * subclasses stamp a date and turn nodes into CREATION, DELETION and EDIT packets.
 * EvolutionsManager.Load opens or creates "<name>.xbl" through a DataSource and must run first,
 * because every other member uses Source and Root. The Record methods hang packets under per-item
 * containers and track them in NotSavedItems until Save writes the document to disk. Close and
 * Rename change the document's root attributes and then persist them.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
namespace DataToolBox
{
	[DefaultMember("Item")] public class AttrChange : XmlElement
	{
		// Methods
		public AttrChange(XmlDocument bl, string AttrName, string Bef, string Aft) : base(null, "ATTRIBUTE", null, bl)
		{
			if (bl != null)
			{
				// NAME, BEFORE and AFTER describe one attribute. An empty BEFORE marks an
				// attribute that was added and an empty AFTER marks one that was removed, which is
				// how the packets below use it.
				XmlAttribute nameAttribute = bl.CreateAttribute("NAME");
				nameAttribute.Value = AttrName;
				base.Attributes.Append(nameAttribute);
				XmlAttribute beforeAttribute = bl.CreateAttribute("BEFORE");
				beforeAttribute.Value = Bef;
				base.Attributes.Append(beforeAttribute);
				XmlAttribute afterAttribute = bl.CreateAttribute("AFTER");
				afterAttribute.Value = Aft;
				base.Attributes.Append(afterAttribute);
			}
		}
	}

	[DefaultMember("Item")] public class EvolutionPacket : XmlElement
	{
		// Methods
		public EvolutionPacket(string Name, XmlDocument bl) : base(null, Name, null, bl)
		{
			XmlAttribute attribute = bl.CreateAttribute("DATE");
			// Local time, formatted with the current culture.
			attribute.Value = DateTime.Now.ToString();
			base.Attributes.Append(attribute);
		}
	}

	[DefaultMember("Item")] public class NodeCreation : EvolutionPacket
	{
		// Methods
		public NodeCreation(XmlDocument bl, XmlNode NewNode) : base("CREATION", bl)
		{
			// ID and element name go on the packet itself; every other attribute becomes an
			// AttrChange with an empty BEFORE. For example, <TASK ID="7" TITLE="x"/> gives
			// CREATION ID=7 MODEL=TASK containing one ATTRIBUTE NAME=TITLE BEFORE="" AFTER="x".
			// NewNode must carry an ID attribute.
			if (NewNode != null)
			{
				XmlAttribute attribute = bl.CreateAttribute("ID");
				attribute.Value = NewNode.Attributes["ID"].Value;
				base.Attributes.Append(attribute);
				attribute = bl.CreateAttribute("MODEL");
				attribute.Value = NewNode.Name;
				base.Attributes.Append(attribute);
				foreach (XmlAttribute current in NewNode.Attributes)
				{
					if (current.Name != "ID")
					{
						AttrChange change = new AttrChange(bl, current.Name, "", current.Value);
						this.AppendChild(change);
					}
				}
			}
		}
	}

	[DefaultMember("Item")] public class NodeDeletion : EvolutionPacket
	{
		// Methods
		public NodeDeletion(XmlDocument bl, XmlNode OldNode, XmlNode RootNode) : base("DELETION", bl)
		{
			if (OldNode != null)
			{
				XmlAttribute attribute = bl.CreateAttribute("ID");
				attribute.Value = OldNode.Attributes["ID"].Value;
				base.Attributes.Append(attribute);
				XmlAttribute modelAttribute = bl.CreateAttribute("MODEL");
				modelAttribute.Value = OldNode.Name;
				base.Attributes.Append(modelAttribute);
				XmlAttribute linkAttribute = bl.CreateAttribute("LINKTO");
				// RootNode must be non-null and carry an ID attribute.
				linkAttribute.Value = RootNode.Attributes["ID"].Value;
				base.Attributes.Append(linkAttribute);
				foreach (XmlAttribute current in OldNode.Attributes)
				{
					if (current.Name != "ID")
					{
						AttrChange change = new AttrChange(bl, current.Name, current.Value, "");
						this.AppendChild(change);
					}
				}
			}
		}
	}

	[DefaultMember("Item")] public class NodeEdit : EvolutionPacket
	{
		// Methods
		public NodeEdit(XmlDocument bl, XmlNode OldNode, XmlNode NewNode) : base("EDIT", bl)
		{
			// The first pass records changed and added attributes and the second records removed
			// ones. With old A=1,B=2 and new A=3,C=4, this gives A 1→3, C ""→4 and B 2→"". Equal
			// values produce nothing, so identical nodes yield an empty EDIT.
			if ((NewNode != null) && (OldNode != null))
			{
				foreach (XmlAttribute attribute in NewNode.Attributes)
				{
					if (OldNode.Attributes[attribute.Name] != null)
					{
						if (OldNode.Attributes[attribute.Name].Value != attribute.Value)
						{
							AttrChange change = new AttrChange(bl, attribute.Name, OldNode.Attributes[attribute.Name].Value, attribute.Value);
							this.AppendChild(change);
						}
					}
					else
					{
						AttrChange change = new AttrChange(bl, attribute.Name, "", attribute.Value);
						this.AppendChild(change);
					}
				}
				foreach (XmlAttribute attribute in OldNode.Attributes)
				{
					if (NewNode.Attributes[attribute.Name] == null)
					{
						AttrChange change = new AttrChange(bl, attribute.Name, attribute.Value, "");
						this.AppendChild(change);
					}
				}
			}
		}
	}

	internal class BaselineRenamedException : Exception
	{
		public string NewName;
		public string OldName;

		// Methods
		public BaselineRenamedException(string oldname, string newname) 
            : base("Baseline '" + oldname + "' has been renamed into '" + newname + "'")
		{
			this.OldName = oldname;
			this.NewName = newname;
		}
	}

	internal class EvolutionsManager
	{
		// Fields
		public string BaselineName;
		public string Description;
		public string FileName;
		public string FilePath;
		public XmlNode Root;
		public DataSource Source;
		public ToolInterfaces.BaselineState State;
		/// <summary>
		/// Holds the packets and containers appended since the last Save; Save clears it and
		/// CancelEvolution drops single entries.
		/// </summary>
		private ArrayList NotSavedItems;
		public string ParentBaselineName;

		// Methods
		public EvolutionsManager(string bl_name, string project_path)
		{
			this.FilePath = project_path;
			this.BaselineName = bl_name;
			this.NotSavedItems = new ArrayList();
		}

		/// <summary>
		/// Returns false as soon as an unsaved node's own ID, or else its parent's ID when that
		/// parent is not the document itself, matches itm's ID. itm must have an ID attribute.
		/// </summary>
		public bool AreAllChangesSaved(XmlNode itm)
		{
			string id = null;
			foreach (XmlNode current in this.NotSavedItems)
			{
				if (current.Attributes["ID"] != null)
				{
					id = current.Attributes["ID"].Value;
				}
				else if ((current.ParentNode != null) && (current.ParentNode != this.Source.Data))
				{
					id = current.ParentNode.Attributes["ID"].Value;
				}
				if (itm.Attributes["ID"].Value == id)
				{
					return false;
				}
			}
			return true;
		}
		
		public bool AreChangesSaved(XmlNode itm)
		{
			// ArrayList.Contains uses Equals, which XmlNode does not override, so only the same
			// node instance matches.
			return !this.NotSavedItems.Contains(itm);
		}
		
		public XmlNode AddNewItem(XmlNode Item)
		{
			XmlNode creation = this.Source.Data.CreateElement("CREATION");
			XmlNode parentNode = Item.ParentNode;
			XmlNode owner = null;
			// Walks up from the item's parent to the first ancestor whose ID resolves through
			// Source; the new container goes under that node, or under Root (EVOLUTIONS) when none
			// resolves.
			while ((owner == null) && (parentNode != null))
			{
				if ((parentNode.Attributes != null) && (parentNode.Attributes["ID"] != null))
				{
					owner = this.Source.GetNodeById(parentNode.Attributes["ID"].Value);
				}
				parentNode = parentNode.ParentNode;
			}
			if (owner == null)
			{
				this.Root.AppendChild(creation);
			}
			else
			{
				owner.AppendChild(creation);
			}
			XmlAttribute attribute = this.Source.Data.CreateAttribute("ID");
			attribute.Value = Item.Attributes["ID"].Value;
			creation.Attributes.Append(attribute);
			attribute = this.Source.Data.CreateAttribute("MODEL");
			attribute.Value = Item.Name;
			creation.Attributes.Append(attribute);
			return creation;
		}
		
		public void CancelEvolution(XmlNode evol)
		{
			if (this.NotSavedItems.Contains(evol))
			{
				this.NotSavedItems.Remove(evol);
			}
		}
		
		private void Create()
		{
			string path = this.FilePath + @"\" + this.BaselineName;
			LogManager.LogBook.Add(LogManager.ErrorLevel.Info, "New baseline initialized in " + this.FilePath);
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			// NAME is set through the attribute afterwards rather than spliced into the XML text,
			// so any special characters in the name are escaped.
			this.Source.Data.LoadXml("<BASELINE NAME='' STATE='OPEN' PARENT=''>\n</BASELINE>");
			this.Source.Data.DocumentElement.Attributes["NAME"].Value = this.BaselineName;
			XmlElement description = this.Source.Data.CreateElement("DESCRIPTION");
			description.InnerText = this.Description;
			this.Source.Data.DocumentElement.AppendChild(description);
			XmlElement evolutions = this.Source.Data.CreateElement("EVOLUTIONS");
			// Root must point at EVOLUTIONS before any Record method runs, because AddNewItem
			// appends there.
			this.Root = evolutions;
			this.Source.Data.DocumentElement.AppendChild(evolutions);
			if (!string.IsNullOrEmpty(this.ParentBaselineName))
			{
				this.Source.Data.DocumentElement.Attributes["PARENT"].Value = this.ParentBaselineName;
			}
		}
		
		private void DetectIfRenamed()
		{
			XmlDocument document = new XmlDocument();
			// AKA holds the comma-separated former names written by Rename. If the requested name
			// is a former name of any baseline file in the folder, Load aborts with that file's
			// current name instead of creating an empty baseline under the old name.
			foreach (string fileName in Directory.GetFiles(this.FilePath, "*." + "xbl"))
			{
				document.Load(fileName);
				string formerNames = DataSource.GetAttrValue(document.DocumentElement, "AKA");
				string currentName = DataSource.GetAttrValue(document.DocumentElement, "NAME");
				if (!string.IsNullOrEmpty(formerNames))
				{
					foreach (string formerName in formerNames.Split(new char[] { ',' }))
					{
						if (formerName == this.BaselineName)
						{
							throw new BaselineRenamedException(this.BaselineName, currentName);
						}
					}
				}
			}
		}
		
		public void Load()
		{
			this.Load(false);
		}
		
		public void Load(bool detectExternalChanges)
		{
			string bsname = this.BaselineName + "." + "xbl";
			this.FileName = bsname;
			if (this.Source != null)
			{
				// The previous source is disposed so that reloading does not leave two sources on
				// the same file.
				this.Source.Dispose();
			}
			this.Source = new DataSource(this.FilePath, bsname, detectExternalChanges);
			// A document with no root element is treated as a new baseline: check for a rename,
			// build the skeleton, then write it.
			if (this.Source.Data.DocumentElement == null)
			{
				this.DetectIfRenamed();
				this.Create();
				this.Save();
			}
			else
			{
				// The root element must already have NAME, STATE and PARENT attributes. Any STATE
				// other than "OPEN" counts as Closed.
				this.Source.Data.DocumentElement.Attributes["NAME"].Value = this.BaselineName;
				XmlNode description = this.Source.GetNodeByName("DESCRIPTION");
				if (description != null)
				{
					this.Description = description.InnerText;
				}
				if (this.Source.Data.DocumentElement.Attributes["STATE"].Value == "OPEN")
				{
					this.State = ToolInterfaces.BaselineState.Open;
				}
				else
				{
					this.State = ToolInterfaces.BaselineState.Closed;
				}
				this.Root = this.Source.GetNodeByName("EVOLUTIONS");
				this.ParentBaselineName = this.Source.Data.DocumentElement.Attributes["PARENT"].Value;
			}
		}
		
		public void RecordCreation(XmlNode Item)
		{
			// The packet is filed under the container of the item's parent, which is created on
			// first use. Both the packet and the container are marked unsaved; Item.ParentNode
			// must have an ID.
			XmlNode nodeById = this.Source.GetNodeById(Item.ParentNode.Attributes["ID"].Value);
			if (nodeById == null)
			{
				nodeById = this.AddNewItem(Item.ParentNode);
			}
			this.NotSavedItems.Add(nodeById.AppendChild(new NodeCreation(this.Source.Data, Item)));
			this.NotSavedItems.Add(nodeById);
		}
		
		public void RecordDeletion(XmlNode Item, XmlNode RootItem)
		{
			XmlNode owner;
			if (Item.ParentNode != null)
			{
				owner = this.Source.GetNodeById(Item.ParentNode.Attributes["ID"].Value);
				if (owner == null)
				{
					owner = this.AddNewItem(Item.ParentNode);
				}
			}
			else
			{
				// An item with no parent has its packet placed directly under the document
				// element.
				owner = this.Source.Data.DocumentElement;
			}
			this.NotSavedItems.Add(owner.AppendChild(new NodeDeletion(this.Source.Data, Item, RootItem)));
			this.NotSavedItems.Add(owner);
		}
		
		public void RecordEdition(XmlNode OldItem, XmlNode NewItem)
		{
			// Edits are filed under the item's own container, not its parent's, and only the
			// packet is tracked.
			XmlNode nodeById = this.Source.GetNodeById(OldItem.Attributes["ID"].Value);
			if (nodeById == null)
			{
				nodeById = this.AddNewItem(OldItem);
			}
			this.NotSavedItems.Add(nodeById.AppendChild(new NodeEdit(this.Source.Data, OldItem, NewItem)));
		}
		
		public void Save()
		{
			if (null != this.Source)
			{
				XmlNode description = this.Source.GetNodeByName("DESCRIPTION");
				if (description != null)
				{
					// Writes the in-memory Description back into the document before it goes to
					// disk. The unsaved list is cleared even when there is no Source.
					description.InnerText = this.Description;
				}
				this.Source.WriteDataToDisk();
			}
			this.NotSavedItems.Clear();
		}
		
		public void Close()
		{
			this.State = ToolInterfaces.BaselineState.Closed;
			if (null != this.Source)
			{
				this.Source.Data.DocumentElement.Attributes["STATE"].Value = "CLOSED";
				XmlAttribute closedOn = this.Source.Data.CreateAttribute("CLOSED_ON");
				closedOn.Value = DateTime.Now.ToString();
				this.Source.Data.DocumentElement.Attributes.Append(closedOn);
				// STATE, CLOSED_ON and REFERENCES are set before Save so that they are written out
				// with it.
				this.UpdateReferencedProjects();
			}
			this.Save();
		}
		
		public XmlNode GetItem(XmlNode Item)
		{
			return this.Source.GetNodeById(Item.Attributes["ID"].Value);
		}
		
		private void UpdateReferencedProjects()
		{
			XmlNode references = this.Source.Data.SelectSingleNode("//BASELINE/REFERENCES");
			
			if (references != null)
			{
				// XmlNode.RemoveAll drops the old children and attributes, so the list is rebuilt
				// from scratch on every close.
				references.RemoveAll();
			}
			else
			{
				references = this.Source.Data.CreateElement("REFERENCES");
				this.Source.Data.DocumentElement.AppendChild(references);
			}
			foreach (ToolInterfaces.ProjectHandler handler in WorkspaceDef.DataManager.Projects)
			{
				// Every open project except the current one is listed, with its path and baseline
				// name.
				if (handler.Path != WorkspaceDef.DataManager.ProjectPath)
				{
					XmlNode projectNode = this.Source.Data.CreateElement("PROJECT");
					XmlAttribute pathAttribute = this.Source.Data.CreateAttribute("PATH");
					XmlAttribute baselineAttribute = this.Source.Data.CreateAttribute("BASELINE");
					pathAttribute.Value = handler.Path;
					baselineAttribute.Value = handler.BaselineName;
					projectNode.Attributes.Append(pathAttribute);
					projectNode.Attributes.Append(baselineAttribute);
					references.AppendChild(projectNode);
				}
			}
		}

		public bool Rename(string NewName)
		{
			string oldFolder = this.FilePath + @"\" + this.BaselineName;
			string newFolder = (this.FilePath + @"\") + NewName;
			string oldFile = oldFolder + "." + "xbl";
			string newFile = newFolder + "." + "xbl";
			// Renaming to the same name changes nothing and still returns true.
			if (oldFolder != newFolder)
			{
				try
				{
					Directory.Move(oldFolder, newFolder);
					File.Move(oldFile, newFile);
				}
				catch (IOException exception)
				{
					MessageBox.Show("An error occured (" + exception.Message + "). Baseline can't be renamed. Maybe the new name is already in use.", "Baseline Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return false;
				}
				this.Source.Data.DocumentElement.Attributes["NAME"].Value = NewName;
				XmlAttribute aka = this.Source.Data.DocumentElement.Attributes["AKA"];
				if (aka == null)
				{
					aka = this.Source.Data.CreateAttribute("AKA");
					this.Source.Data.DocumentElement.Attributes.Append(aka);
				}
				if (string.IsNullOrEmpty(aka.Value))
				{
					aka.Value = this.BaselineName;
				}
				else
				{
					// Former names accumulate: renaming A to B and then B to C leaves AKA "A,B",
					// which DetectIfRenamed splits on commas.
					aka.Value = aka.Value + "," + this.BaselineName;
				}
				string formerNames = aka.Value;
				XmlDocument document = new XmlDocument();
				// The moved file on disk is patched with the new NAME and AKA directly, because
				// the in-memory document is not written here.
				document.Load(newFile);
				if (document.DocumentElement != null)
				{
					document.DocumentElement.Attributes["NAME"].Value = NewName;
					aka = document.DocumentElement.Attributes["AKA"];
					if (aka == null)
					{
						aka = document.CreateAttribute("AKA");
						document.DocumentElement.Attributes.Append(aka);
					}
					aka.Value = formerNames;
					document.DocumentElement.Attributes["NAME"].Value = NewName;
					document.Save(newFile);
				}
				this.BaselineName = NewName;
				// the source reads and writes the moved file, keeping the evolutions in memory
				DataSource moved = new DataSource(this.FilePath, NewName + "." + "xbl", false);
				moved.Data = this.Source.Data;
				// The old source is disposed only after its document has been handed over to the
				// new one.
				this.Source.Dispose();
				this.Source = moved;
				this.FileName = NewName + "." + "xbl";
			}
			return true;
		}
	}
}
