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
				XmlAttribute attribute4 = bl.CreateAttribute("NAME");
				attribute4.Value = AttrName;
				base.Attributes.Append(attribute4);
				XmlAttribute attribute2 = bl.CreateAttribute("BEFORE");
				attribute2.Value = Bef;
				base.Attributes.Append(attribute2);
				XmlAttribute attribute3 = bl.CreateAttribute("AFTER");
				attribute3.Value = Aft;
				base.Attributes.Append(attribute3);
			}
		}
	}

	[DefaultMember("Item")] public class EvolutionPacket : XmlElement
	{
		// Methods
		public EvolutionPacket(string Name, XmlDocument bl) : base(null, Name, null, bl)
		{
			XmlAttribute attribute = bl.CreateAttribute("DATE");
			DateTime time = DateTime.Now;
			
			attribute.Value = time.ToString();
			base.Attributes.Append(attribute);
		}
	}

	[DefaultMember("Item")] public class NodeCreation : EvolutionPacket
	{
		// Methods
		public NodeCreation(XmlDocument bl, XmlNode NewNode) : base("CREATION", bl)
		{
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
				XmlAttribute attribute2 = bl.CreateAttribute("MODEL");
				attribute2.Value = OldNode.Name;
				base.Attributes.Append(attribute2);
				XmlAttribute attribute3 = bl.CreateAttribute("LINKTO");
				attribute3.Value = RootNode.Attributes["ID"].Value;
				base.Attributes.Append(attribute3);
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
						AttrChange change2 = new AttrChange(bl, attribute.Name, "", attribute.Value);
						this.AppendChild(change2);
					}
				}
				foreach (XmlAttribute attribute3 in OldNode.Attributes)
				{
					if (NewNode.Attributes[attribute3.Name] == null)
					{
						AttrChange change3 = new AttrChange(bl, attribute3.Name, attribute3.Value, "");
						this.AppendChild(change3);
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
		private ArrayList NotSavedItems;
		public string ParentBaselineName;

		// Methods
		public EvolutionsManager(string bl_name, string project_path)
		{
			this.FilePath = project_path;
			this.BaselineName = bl_name;
			this.NotSavedItems = new ArrayList();
		}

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
			return !this.NotSavedItems.Contains(itm);
		}
		
		public XmlNode AddNewItem(XmlNode Item)
		{
			XmlNode newChild = this.Source.Data.CreateElement("CREATION");
			XmlNode parentNode = Item.ParentNode;
			XmlNode owner = null;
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
				this.Root.AppendChild(newChild);
			}
			else
			{
				owner.AppendChild(newChild);
			}
			XmlAttribute node = this.Source.Data.CreateAttribute("ID");
			node.Value = Item.Attributes["ID"].Value;
			newChild.Attributes.Append(node);
			node = this.Source.Data.CreateAttribute("MODEL");
			node.Value = Item.Name;
			newChild.Attributes.Append(node);
			return newChild;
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
			this.Source.Data.LoadXml("<BASELINE NAME='' STATE='OPEN' PARENT=''>\n</BASELINE>");
			this.Source.Data.DocumentElement.Attributes["NAME"].Value = this.BaselineName;
			XmlElement newChild = this.Source.Data.CreateElement("DESCRIPTION");
			newChild.InnerText = this.Description;
			this.Source.Data.DocumentElement.AppendChild(newChild);
			XmlElement element2 = this.Source.Data.CreateElement("EVOLUTIONS");
			this.Root = element2;
			this.Source.Data.DocumentElement.AppendChild(element2);
			if (!string.IsNullOrEmpty(this.ParentBaselineName))
			{
				this.Source.Data.DocumentElement.Attributes["PARENT"].Value = this.ParentBaselineName;
			}
		}
		
		private void DetectIfRenamed()
		{
			XmlDocument document = new XmlDocument();
			foreach (string fileName in Directory.GetFiles(this.FilePath, "*." + "xbl"))
			{
				document.Load(fileName);
				string attrValue = DataSource.GetAttrValue(document.DocumentElement, "AKA");
				string oldValue = DataSource.GetAttrValue(document.DocumentElement, "NAME");
				if (!string.IsNullOrEmpty(attrValue))
				{
					foreach (string text4 in attrValue.Split(new char[] { ',' }))
					{
						if (text4 == this.BaselineName)
						{
							throw new BaselineRenamedException(this.BaselineName, oldValue);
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
				this.Source.Dispose();
			}
			DataSource source2 = new DataSource(this.FilePath, bsname, detectExternalChanges);
			this.Source = source2;
			if (this.Source.Data.DocumentElement == null)
			{
				this.DetectIfRenamed();
				this.Create();
				this.Save();
			}
			else
			{
				this.Source.Data.DocumentElement.Attributes["NAME"].Value = this.BaselineName;
				XmlNode nodeByName = this.Source.GetNodeByName("DESCRIPTION");
				if (nodeByName != null)
				{
					this.Description = nodeByName.InnerText;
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
			XmlNode parent = Item.ParentNode;
			XmlNode nodeById = this.Source.GetNodeById(parent.Attributes["ID"].Value);
			if (nodeById == null)
			{
				nodeById = this.AddNewItem(Item.ParentNode);
			}
			this.NotSavedItems.Add(nodeById.AppendChild(new NodeCreation(this.Source.Data, Item)));
			this.NotSavedItems.Add(nodeById);
		}
		
		public void RecordDeletion(XmlNode Item, XmlNode RootItem)
		{
			XmlNode documentElement;
			if (Item.ParentNode != null)
			{
				XmlNode parentNode = Item.ParentNode;
				documentElement = this.Source.GetNodeById(parentNode.Attributes["ID"].Value);
				if (documentElement == null)
				{
					documentElement = this.AddNewItem(Item.ParentNode);
				}
			}
			else
			{
				documentElement = this.Source.Data.DocumentElement;
			}
			this.NotSavedItems.Add(documentElement.AppendChild(new NodeDeletion(this.Source.Data, Item, RootItem)));
			this.NotSavedItems.Add(documentElement);
		}
		
		public void RecordEdition(XmlNode OldItem, XmlNode NewItem)
		{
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
				XmlNode nodeByName = this.Source.GetNodeByName("DESCRIPTION");
				if (nodeByName != null)
				{
					nodeByName.InnerText = this.Description;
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
				XmlAttribute node = this.Source.Data.CreateAttribute("CLOSED_ON");
				DateTime time = DateTime.Now;
				node.Value = time.ToString();
				this.Source.Data.DocumentElement.Attributes.Append(node);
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
			XmlNode newChild = this.Source.Data.SelectSingleNode("//BASELINE/REFERENCES");
			
			if (newChild != null)
			{
				newChild.RemoveAll();
			}
			else
			{
				newChild = this.Source.Data.CreateElement("REFERENCES");
				this.Source.Data.DocumentElement.AppendChild(newChild);
			}
			foreach (ToolInterfaces.ProjectHandler handler in WorkspaceDef.DataManager.Projects)
			{
				if (handler.Path != WorkspaceDef.DataManager.ProjectPath)
				{
					XmlNode node = this.Source.Data.CreateElement("PROJECT");
					XmlAttribute attribute = this.Source.Data.CreateAttribute("PATH");
					XmlAttribute attribute2 = this.Source.Data.CreateAttribute("BASELINE");
					attribute.Value = handler.Path;
					attribute2.Value = handler.BaselineName;
					node.Attributes.Append(attribute);
					node.Attributes.Append(attribute2);
					newChild.AppendChild(node);
				}
			}
		}

		public bool Rename(string NewName)
		{
			string text = this.FilePath + @"\" + this.BaselineName;
			string text2 = (this.FilePath + @"\") + NewName;
			string str3 = text + "." + "xbl";
			string path = text2 + "." + "xbl";
			if (text != text2)
			{
				try
				{
					Directory.Move(text, text2);
					File.Move(str3, path);
				}
				catch (IOException exception)
				{
					MessageBox.Show("An error occured (" + exception.Message + "). Baseline can't be renamed. Maybe the new name is already in use.", "Baseline Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return false;
				}
				this.Source.Data.DocumentElement.Attributes["NAME"].Value = NewName;
				XmlAttribute node = this.Source.Data.DocumentElement.Attributes["AKA"];
				if (node == null)
				{
					node = this.Source.Data.CreateAttribute("AKA");
					this.Source.Data.DocumentElement.Attributes.Append(node);
				}
				if (string.IsNullOrEmpty(node.Value))
				{
					node.Value = this.BaselineName;
				}
				else
				{
					node.Value = node.Value + "," + this.BaselineName;
				}
				string str4 = node.Value;
				XmlDocument document = new XmlDocument();
				document.Load(path);
				if (document.DocumentElement != null)
				{
					document.DocumentElement.Attributes["NAME"].Value = NewName;
					node = document.DocumentElement.Attributes["AKA"];
					if (node == null)
					{
						node = document.CreateAttribute("AKA");
						document.DocumentElement.Attributes.Append(node);
					}
					node.Value = str4;
					document.DocumentElement.Attributes["NAME"].Value = NewName;
					document.Save(path);
				}
				this.BaselineName = NewName;
				// the source reads and writes the moved file, keeping the evolutions in memory
				DataSource moved = new DataSource(this.FilePath, NewName + "." + "xbl", false);
				moved.Data = this.Source.Data;
				this.Source.Dispose();
				this.Source = moved;
				this.FileName = NewName + "." + "xbl";
			}
			return true;
		}
	}
}
