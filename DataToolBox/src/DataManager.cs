/*
 * Holds one data model, an XML document of definitions, together with the data sources bound to
 * it, and carries out the changes made to their data documents: creating, editing, linking,
 * copying, moving, importing and deleting nodes, and building series. A data node is matched to
 * its definition by element name through GetModelNode and GetModelByName. A data node is matched
 * to its DataSource either by its owner document or by the source part of an ID of the form
 * "number,sourceID". The constructor loads the model and its icons, and FinalizeModel must run
 * afterwards to resolve INHERITS, give queries their IDs, build link icons and read trigger
 * settings. Methods that change data check that the source is writable, run BEF/AFT triggers,
 * raise the static events and set DataChanged.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;

namespace DataToolBox
{
    /// <summary>
    /// The events declared below are static, so a handler attached once receives notifications from
    /// every DataManager instance, not just one model.
    /// </summary>
    public class DataManager : BaseWorkspaceElement, ToolInterfaces.IDataModel
    {
        /// <summary>
        /// Maps a data XmlDocument (DataSource.Data) to its DataSource. GetSource tries this first,
        /// because any node of a bound document can be resolved through its OwnerDocument.
        /// </summary>
        private Hashtable DatabasesCache;
        /// <summary>
        /// Maps DataSource.ID to its DataSource. It is the fallback in GetSource for nodes whose
        /// owner document is not cached, and BindToDatabase uses it to refuse a second source with
        /// the same ID.
        /// </summary>
        private Hashtable DatabasesCacheByID;
        /// <summary>
        /// The first three entries are TreeDepth, UseMultiView and UseSliceTree, and trigger
        /// parameters follow them. UpdateConfigSet depends on this layout when it truncates the
        /// array to three entries.
        /// </summary>
        private Parameters.IParameter[] ConfigSet;
        /// <summary>
        /// Maps a trigger NAME to its enable/disable BooleanInput. InitTriggerConfig fills it and
        /// CanRunTrigger reads it.
        /// </summary>
        private Hashtable TriggersConfig;
        /// <summary>
        /// Values "0", "1" and "2", read by CanOpenItem. Like the two fields below, it stays null
        /// until InitConfigSet runs.
        /// </summary>
        private Parameters.EnumInput TreeDepth;
        /// <summary>
        /// MultiViewActivated and ClassicTreeView treat a null parameter as "not configured" and
        /// fall back to their defaults.
        /// </summary>
        private Parameters.BooleanInput UseMultiView;
        private Parameters.BooleanInput UseSliceTree;

        /// <summary>
        /// Shared by every instance and used for all XPath queries on model documents.
        /// </summary>
        public static XmlNamespaceManager NamespaceManager;
        /// <summary>
        /// Grows by one entry per successful BindToDatabase, in binding order.
        /// </summary>
        public DataSource[] Databases;
        public Color MyColor;
        /// <summary>
        /// Both lists use the same keys: a definition's NODENAME (plus "_OPEN" for folders),
        /// "__link_" keys for links, the fixed "__folder__" and "__query__", and item IDs for
        /// per-item images.
        /// </summary>
        public ImageList SmallIcons;
        public ImageList BigIcons;
        /// <summary>
        /// The owner document of XmlDefinition. Every definition lookup and inheritance merge works
        /// on this document.
        /// </summary>
        public XmlDocument Model;
        /// <summary>
        /// Several methods cast this to GeneralManager, so they need a container of that type.
        /// </summary>
        public ToolInterfaces.IDataManager Container;
        public ArrayList Buttons;

        /// <summary>
        /// The signatures of the static events below. The two query delegates return a value that
        /// callers use instead of simply being notified.
        /// </summary>
        public delegate void CreationEventHandler(XmlNode NewItem);
        public delegate void DeletionEventHandler(XmlNode OldItem, XmlNode RootItem);
        public delegate void EditEventHandler(XmlNode ItemBef, XmlNode ItemAft);
        public delegate Hashtable GetColorsEventHandler(XmlNode Item);
        public delegate string GetImageEventHandler(XmlNode Item);
        public delegate void InitEventHandler(DataManager dm, DataManagerEventArgs e);

        public static event InitEventHandler OnInit;
        public static event CreationEventHandler OnItemAdded;
        public static event EditEventHandler OnItemEdit;
        public static event DeletionEventHandler OnItemDeleted;
        /// <summary>
        /// Its result is appended to an item's image key in GetItemImageKey, and a null result
        /// leaves the key unchanged.
        /// </summary>
        public static event GetImageEventHandler QueryImageKeySuffix;
        public static event GetColorsEventHandler QueryAttributesColor;

        /// <summary>
        /// Runs once, before the first use of the class, so NamespaceManager is ready before any
        /// instance queries a model.
        /// </summary>
        static DataManager()
        {
            NamespaceManager = new XmlNamespaceManager(new NameTable());
            // XPath 1.0 in .NET does not apply a default namespace to unprefixed names, so the
            // queries in this class use the "zenrovex" prefix, which is bound below to the same
            // URI.
            NamespaceManager.AddNamespace(string.Empty, "http://www.workspace-schemas.example/models");
            NamespaceManager.AddNamespace("zenrovex", "http://www.workspace-schemas.example/models");
        }

        /// <summary>
        /// XmlIsValid, XmlDefinition and Name come from the base class. When the definition is
        /// invalid, Model stays null and no icons are created, and the failure is only reported
        /// through OnInit.
        /// </summary>
        public DataManager(string wrk_path, string ModelPath)
            : base(wrk_path, WorkspaceElementType.Database, ModelPath)
        {
            Databases = new DataSource[0];
            DatabasesCache = new Hashtable();
            DatabasesCacheByID = new Hashtable();
            TriggersConfig = new Hashtable();
            if (XmlIsValid)
            {
                Model = XmlDefinition.OwnerDocument;
                // Seven characters is the length of "#RRGGBB". For example, "#FF8000" is parsed,
                // while a missing or shorter value gives Color.Transparent.
                if (XmlDefinition.Attributes["COLOR"] != null && XmlDefinition.Attributes["COLOR"].Value.Length >= 7)	// #RRGGBB
                {
                    MyColor = Parameters.ColorInput.HTMLToColor(XmlDefinition.Attributes["COLOR"].Value);
                }
                else
                {
                    MyColor = Color.Transparent;
                }
                // Icons are built before OnInit is raised, so handlers already see a complete
                // SmallIcons and BigIcons.
                InitImages();
                // OnInit is raised on both paths, with an Information type here and an Error type
                // below, so subscribers tell load results apart by the event type.
                RaiseOnInit(this, new DataManagerEventArgs(DataManagerEventTypes.Information, "Model " + Name + " is valid and loaded"));
            }
            else
            {
                RaiseOnInit(this, new DataManagerEventArgs(DataManagerEventTypes.Error, "Model " + ModelPath + " is not valid"));
            }
        }

        /// <summary>
        /// Builds an empty manager with no Model. IsEmpty then returns true, and the caches are
        /// ready for BindToDatabase.
        /// </summary>
        public DataManager()
        {
            Databases = new DataSource[0];
            DatabasesCache = new Hashtable();
            DatabasesCacheByID = new Hashtable();
            TriggersConfig = new Hashtable();
            ElementType = WorkspaceElementType.Database;
        }

        /// <summary>
        /// Each Raise helper copies the event to a local before testing and calling it, so a
        /// handler removed between the test and the call cannot turn the call into a null
        /// invocation.
        /// </summary>
        protected static void RaiseOnInit(DataManager manager, DataManagerEventArgs args)
        {
            InitEventHandler handler = OnInit;
            if (handler != null)
            {
                handler(manager, args);
            }
        }

        protected static void RaiseOnItemAdded(XmlNode item)
        {
            CreationEventHandler handler = OnItemAdded;
            if (handler != null)
            {
                handler(item);
            }
        }

        protected static void RaiseOnItemEdit(XmlNode itemBefore, XmlNode itemAfter)
        {
            EditEventHandler handler = OnItemEdit;
            if (handler != null)
            {
                handler(itemBefore, itemAfter);
            }
        }

        protected static void RaiseOnItemDeleted(XmlNode oldItem, XmlNode rootItem)
        {
            DeletionEventHandler handler = OnItemDeleted;
            if (handler != null)
            {
                handler(oldItem, rootItem);
            }
        }

        /// <summary>
        /// Returns null when nobody subscribes. With several subscribers, a multicast delegate
        /// returns only the value of the last handler called.
        /// </summary>
        protected static string RaiseQueryImageKeySuffix(XmlNode item)
        {
            GetImageEventHandler handler = QueryImageKeySuffix;
            if (handler != null)
            {
                return handler(item);
            }
            return null;
        }

        protected static Hashtable RaiseQueryAttributesColor(XmlNode item)
        {
            GetColorsEventHandler handler = QueryAttributesColor;
            if (handler != null)
            {
                return handler(item);
            }
            return null;
        }

        /// <summary>
        /// These virtual accessors expose the model's name, colour and icon lists through the
        /// IDataModel contract.
        /// </summary>
        public virtual string ModelName
        {
            get { return Name; }
        }

        public virtual Color ModelColor
        {
            get { return MyColor; }
        }

        public virtual ImageList Icons
        {
            get { return SmallIcons; }
        }

        public virtual ImageList LargeIcons
        {
            get { return BigIcons; }
        }

        /// <summary>
        /// True only after InitConfigSet has created UseMultiView and its value is exactly "YES".
        /// </summary>
        public bool MultiViewActivated
        {
            get
            {
                if (UseMultiView != null)
                {
                    return UseMultiView.Value == "YES";
                }
                return false;
            }
        }

        /// <summary>
        /// The inverse of the SLICETREE setting: the classic tree is used unless SLICETREE is
        /// "YES", and also when the setting was never created.
        /// </summary>
        public bool ClassicTreeView
        {
            get
            {
                if (UseSliceTree != null)
                {
                    return UseSliceTree.Value != "YES";
                }
                return true;
            }
        }

        /// <summary>
        /// Searches the whole model, not only the top level. A model that defines only folders,
        /// queries or links, or a manager with no Model, counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (Model != null && Model.DocumentElement != null)
                {
                    if (Model.DocumentElement.SelectSingleNode("//zenrovex:ITEM", NamespaceManager) != null)
                    {
                        return false;
                    }
                    if (Model.DocumentElement.SelectSingleNode("//zenrovex:SERIES", NamespaceManager) != null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Adds to Item the attribute that an ATTRIBUTE definition describes. A "GRP" definition
        /// adds no attribute of its own; it recurses into its nested ATTRIBUTE children, so group
        /// members end up as flat attributes on the item. For example, a group with members IP and
        /// MASK gives the item IP and MASK attributes.
        /// </summary>
        private void AddAttribute(XmlNode Item, XmlNode AttrDef)
        {
            XmlDocument document = Item.OwnerDocument;
            string attrName = DataSource.GetAttrValue(AttrDef, "NAME");
            // A definition without NAME is skipped completely, and that includes a group and all
            // its members.
            if (attrName == null)
            {
                return;
            }
            if (DataSource.GetAttrValue(AttrDef, "TYPE") == "GRP")
            {
                if (AttrDef.HasChildNodes)
                {
                    foreach (XmlNode child in AttrDef.ChildNodes)
                    {
                        if (child.Name == "ATTRIBUTE")
                        {
                            AddAttribute(Item, child);
                        }
                    }
                }
                return;
            }
            // An existing attribute is left untouched, so running this again on an item keeps the
            // values already entered and only adds attributes that are missing.
            if (Item.Attributes[attrName] == null)
            {
                XmlAttribute attribute = document.CreateAttribute(attrName);
                Item.Attributes.Append(attribute);
                // With no DEFAULT_VALUE the new attribute is left with an empty value.
                string defaultValue = DataSource.GetAttrValue(AttrDef, "DEFAULT_VALUE");
                if (defaultValue != null)
                {
                    attribute.Value = defaultValue;
                }
            }
        }

        /// <summary>
        /// Walks the model tree recursively and registers one icon per definition in both lists.
        /// The key is NODENAME, or NAME when NODENAME is missing. An ICON path, resolved against
        /// the workspace, is loaded when the file exists; otherwise ITEM, FOLDER and SERIES get an
        /// embedded default image. Other element kinds with no loadable ICON get no entry.
        /// </summary>
        private void LoadImage(XmlNode Node)
        {
            ResourceManager resources = new ResourceManager("DataToolBox.Icons", Assembly.GetExecutingAssembly());
            // XmlNode.Attributes is null for non-element nodes such as the document itself or
            // text. Those are not registered, but their children are still walked below.
            if (Node.Attributes != null)
            {
                string iconPath = DataSource.GetAttrValue(Node, "ICON");
                string key = DataSource.GetAttrValue(Node, "NODENAME");
                if (key == null)
                {
                    key = DataSource.GetAttrValue(Node, "NAME");
                }
                bool iconLoaded = false;
                if (iconPath != null)
                {
                    iconPath = WorkspaceDef.RelativeToAbsolutePath(iconPath);
                    if (iconPath != null && File.Exists(iconPath))
                    {
                        // The same Image is added to both lists, and each ImageList renders it at
                        // its own ImageSize, 16 or 40 pixels.
                        Image image = Image.FromFile(iconPath.Replace('\\', Path.DirectorySeparatorChar));
                        SmallIcons.Images.Add(key, image);
                        BigIcons.Images.Add(key, image);
                        iconLoaded = true;
                    }
                }
                if (!iconLoaded)
                {
                    if (Node.Name == "ITEM")
                    {
                        SmallIcons.Images.Add(key, (Image)resources.GetObject("item"));
                        BigIcons.Images.Add(key, (Image)resources.GetObject("item"));
                    }
                    else if (Node.Name == "FOLDER")
                    {
                        SmallIcons.Images.Add(key, (Image)resources.GetObject("folder"));
                        BigIcons.Images.Add(key, (Image)resources.GetObject("folder"));
                    }
                    else if (Node.Name == "SERIES")
                    {
                        SmallIcons.Images.Add(key, (Image)resources.GetObject("series"));
                        BigIcons.Images.Add(key, (Image)resources.GetObject("series"));
                    }
                }
                // Folders also need an "open" state image under NODENAME + "_OPEN". It falls back
                // to the closed-folder resource when ICON_OPEN is absent or the file is missing.
                if (Node.Name == "FOLDER")
                {
                    string openIconPath = DataSource.GetAttrValue(Node, "ICON_OPEN");
                    bool openIconLoaded = false;
                    if (openIconPath != null)
                    {
                        openIconPath = WorkspaceDef.RelativeToAbsolutePath(openIconPath);
                        if (openIconPath != null && File.Exists(openIconPath))
                        {
                            SmallIcons.Images.Add(key + "_OPEN", Image.FromFile(openIconPath.Replace('\\', Path.DirectorySeparatorChar)));
                            BigIcons.Images.Add(key + "_OPEN", Image.FromFile(openIconPath.Replace('\\', Path.DirectorySeparatorChar)));
                            openIconLoaded = true;
                        }
                    }
                    if (!openIconLoaded)
                    {
                        SmallIcons.Images.Add(key + "_OPEN", (Image)resources.GetObject("folder"));
                        BigIcons.Images.Add(key + "_OPEN", (Image)resources.GetObject("folder"));
                    }
                }
            }
            // The recursion reaches definitions at any depth, since ITEM, FOLDER and SERIES
            // definitions can be nested inside each other.
            if (Node.HasChildNodes)
            {
                foreach (XmlNode child in Node.ChildNodes)
                {
                    LoadImage(child);
                }
            }
        }

        /// <summary>
        /// Gives Item a new ID of the form "n,sourceID", where n is one more than the value the
        /// source's GetLastID returns. That n is then written back to the source's root LASTID
        /// attribute. For example, 41 and source ID "W1/Net" give ID "41+1" = "42,W1/Net" and
        /// LASTID "42". Nothing happens for a read-only or unknown source.
        /// </summary>
        private void SetID(XmlNode Item)
        {
            DataSource source = GetSource(Item);
            if (source != null && !source.ReadOnly)
            {
                uint newId = source.GetLastID() + 1u;
                // SetItemAttributeValue only updates attributes that already exist, so the ID
                // attribute has to be created first.
                if (Item.Attributes["ID"] == null)
                {
                    XmlAttribute idAttribute = Item.OwnerDocument.CreateAttribute("ID");
                    Item.Attributes.Append(idAttribute);
                }
                SetItemAttributeValue(Item, "ID", newId.ToString() + "," + source.ID);
                source.Data.DocumentElement.Attributes["LASTID"].Value = newId.ToString();
            }
        }

        /// <summary>
        /// The BEFDEL trigger runs once, for the node the user deletes; the descendants removed
        /// with it do not run their own BEFDEL.
        /// </summary>
        public void DeleteItem(XmlNode Node)
        {
            RunTriggers(Node, "BEFDEL", null);
            DeleteItem(Node, null);
        }

        /// <summary>
        /// Deletes depth-first, removing children before their parent. OnItemDeleted is raised for
        /// every removed node, and its RootItem argument is the node the deletion started from. A
        /// read-only or unknown source leaves the tree unchanged.
        /// </summary>
        private void DeleteItem(XmlNode Node, XmlNode RootNode)
        {
            DataSource source = GetSource(Node);
            if (source != null && !source.ReadOnly)
            {
                if (RootNode == null)
                {
                    RootNode = Node;
                }
                if (Node.HasChildNodes)
                {
                    XmlNode child = Node.FirstChild;
                    while (child != null)
                    {
                        // The next sibling is read before the recursive call, because removing a
                        // child detaches it and its NextSibling would then be null, which would
                        // end the loop early.
                        XmlNode next = child.NextSibling;
                        DeleteItem(child, RootNode);
                        child = next;
                    }
                }
                RaiseOnItemDeleted(Node, RootNode);
                Node.ParentNode.RemoveChild(Node);
                source.DataChanged = true;
            }
        }

        /// <summary>
        /// Depth-first search, in document order, for the first descendant of Template whose NAME
        /// equals attrName. It looks through all descendants, not only ATTRIBUTE children, so a
        /// nested definition with that NAME can also match. A null Template gives null.
        /// </summary>
        private XmlNode FindAttributeDef(XmlNode Template, string attrName)
        {
            if (Template != null)
            {
                foreach (XmlNode child in Template.ChildNodes)
                {
                    if (DataSource.GetAttrValue(child, "NAME") == attrName)
                    {
                        return child;
                    }
                    if (child.HasChildNodes)
                    {
                        XmlNode found = FindAttributeDef(child, attrName);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Merges the definition imported into src. Element children are matched by kind: ITEM,
        /// FOLDER, LINK and SERIES by NODENAME, and QUERY, ATTRIBUTE, ACTION and TRIGGER by NAME. A
        /// match is merged recursively; an unmatched child is copied in; any other element kind
        /// never matches and is always copied. Attributes are copied only where src lacks them, so
        /// src's own values take precedence.
        /// </summary>
        private void MergeNodeWith(XmlNode src, XmlNode imported)
        {
            // The insertion point is taken before the loop. Each new copy goes right before src's
            // original first child, so imported children keep their relative order and all come
            // before src's own children.
            XmlNode firstChild = src.FirstChild;
            foreach (XmlNode importedChild in imported.ChildNodes)
            {
                if (importedChild.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                // The copy is made through ImportNode because imported may belong to another
                // document, and XmlDocument does not accept nodes owned by a different document.
                XmlNode importedCopy = Model.ImportNode(importedChild, true);
                string nodeName = DataSource.GetAttrValue(importedChild, "NODENAME");
                string name = DataSource.GetAttrValue(importedChild, "NAME");
                // A child with neither NODENAME nor NAME cannot be matched and is not copied.
                if (string.IsNullOrEmpty(nodeName) && string.IsNullOrEmpty(name))
                {
                    continue;
                }
                XmlNode existing = null;
                switch (importedChild.Name)
                {
                    case "ITEM":
                    case "FOLDER":
                    case "LINK":
                    case "SERIES":
                        existing = src.SelectSingleNode("zenrovex:" + importedChild.Name + "[@NODENAME='" + nodeName + "']", NamespaceManager);
                        break;
                    case "QUERY":
                    case "ATTRIBUTE":
                    case "ACTION":
                    case "TRIGGER":
                        existing = src.SelectSingleNode("zenrovex:" + importedChild.Name + "[@NAME='" + name + "']", NamespaceManager);
                        break;
                }
                if (existing != null)
                {
                    MergeNodeWith(existing, importedChild);
                }
                else if (src.HasChildNodes)
                {
                    src.InsertBefore(importedCopy, firstChild);
                }
                else
                {
                    src.AppendChild(importedCopy);
                }
            }
            foreach (XmlAttribute attribute in imported.Attributes)
            {
                if (src.Attributes[attribute.Name] == null)
                {
                    // The attribute is imported into Model before it is appended, for the same
                    // ownership reason as the child copies above.
                    src.Attributes.Append((XmlAttribute)Model.ImportNode(attribute, false));
                }
            }
        }

        /// <summary>
        /// For each LINK definition, takes the target model's icon for the linked NODENAME, or the
        /// "item" resource when there is none. It clones that image, draws the shortcut overlay in
        /// the lower-left corner and registers it under "__link_" + NODENAME + target.Name.
        /// GetImageKey builds the key from DATAMODEL instead of target.Name, so the two match when
        /// these are equal.
        /// </summary>
        private void BuildLinkIcons()
        {
            ResourceManager resources = new ResourceManager("DataToolBox.Icons", Assembly.GetExecutingAssembly());
            Image shortcut = (Image)resources.GetObject("shortcut");
            foreach (XmlNode link in Model.DocumentElement.SelectNodes("//zenrovex:LINK", NamespaceManager))
            {
                // A LINK whose DATAMODEL resolves to no model is skipped and gets no link icon.
                DataManager target = (DataManager)((GeneralManager)Container).GetModel(DataSource.GetAttrValue(link, "DATAMODEL"));
                if (target != null)
                {
                    string nodeName = DataSource.GetAttrValue(link, "NODENAME");

                    Image largeSource = target.LargeIcons.Images[nodeName];
                    if (largeSource == null)
                    {
                        largeSource = (Image)resources.GetObject("item");
                    }
                    // The target's image is cloned so the overlay is drawn on a copy, and the
                    // other model's own icon is not modified.
                    Image largeImage = (Image)largeSource.Clone();
                    Graphics largeGraphics = Graphics.FromImage(largeImage);
                    // The y coordinate places the overlay against the bottom edge. For example, a
                    // 16-pixel-high overlay on a 40-pixel image is drawn at y = 40 - 16 = 24.
                    largeGraphics.DrawImage(shortcut, new Point(0, largeImage.Height - shortcut.Height));
                    BigIcons.Images.Add("__link_" + nodeName + target.Name, largeImage);

                    Image smallSource = target.Icons.Images[nodeName];
                    if (smallSource == null)
                    {
                        smallSource = (Image)resources.GetObject("item");
                    }
                    Image smallImage = (Image)smallSource.Clone();
                    Graphics smallGraphics = Graphics.FromImage(smallImage);
                    smallGraphics.DrawImage(shortcut, new Point(0, smallImage.Height - shortcut.Height));
                    SmallIcons.Images.Add("__link_" + nodeName + target.Name, smallImage);
                }
            }
        }

        /// <summary>
        /// Gives every QUERY definition the ID "__query__," + WorkspaceID + "/" + Name.
        /// GetModelNode and GetNodeType test for the "__query__" prefix to treat such nodes as
        /// queries. The comma and slash layout lets GetSourceByID and GetItemManagerName split the
        /// ID like an item ID.
        /// </summary>
        private void SetupQueriesID()
        {
            foreach (XmlNode query in Model.DocumentElement.SelectNodes("//zenrovex:QUERY", NamespaceManager))
            {
                XmlAttribute idAttribute = Model.CreateAttribute("ID");
                // XmlAttributeCollection.Append replaces an attribute with the same name, so
                // running this again overwrites any earlier ID.
                query.Attributes.Append(idAttribute);
                idAttribute.Value = "__query__," + WorkspaceDef.Workspace.WorkspaceID + "/" + Name;
            }
        }

        /// <summary>
        /// Builds fresh parameters with their default values, then appends the current trigger
        /// parameters after the three fixed ones. Hashtable gives no guaranteed order, so the order
        /// of the trigger parameters is not fixed.
        /// </summary>
        private void InitConfigSet()
        {
            TreeDepth = new Parameters.EnumInput();
            TreeDepth.Name = "MAXTREEDEPTH";
            TreeDepth.Description = "Maximum depth for tree view";
            // These levels are applied in CanOpenItem. At "0" a series with children cannot be
            // expanded. At "1" childless leaves are closed unless they are folders, queries or
            // items whose definition has child definitions. At "2" every element can be opened.
            TreeDepth.AddEnumerateValue(new Parameters.EnumValue("0", "All elements with sub-elements except series"));
            TreeDepth.AddEnumerateValue(new Parameters.EnumValue("1", "All elements with sub-elements"));
            TreeDepth.AddEnumerateValue(new Parameters.EnumValue("2", "All elements"));
            TreeDepth.Value = "0";

            UseMultiView = new Parameters.BooleanInput();
            UseMultiView.Name = "MULTIVIEW";
            UseMultiView.Description = "Use multiview explorer";
            UseMultiView.Value = "NO";
            UseMultiView.Display = Parameters.BooleanDisplayTypes.Checkbox;

            UseSliceTree = new Parameters.BooleanInput();
            UseSliceTree.Name = "SLICETREE";
            UseSliceTree.Description = "Use slice tree in explorer";
            UseSliceTree.Value = "NO";
            UseSliceTree.Display = Parameters.BooleanDisplayTypes.Checkbox;

            Parameters.IParameter[] parameters = new Parameters.IParameter[] { TreeDepth, UseMultiView, UseSliceTree };
            if (TriggersConfig.Count > 0)
            {
                int baseCount = parameters.Length;
                Array.Resize(ref parameters, TriggersConfig.Count + baseCount);
                TriggersConfig.Values.CopyTo(parameters, baseCount);
            }
            ConfigSet = parameters;
        }

        /// <summary>
        /// Creates one BooleanInput per distinct trigger NAME found anywhere in the model, with a
        /// description built from EVENT, DESC and the NAME of the element that owns the trigger. A
        /// trigger whose EVENT is unknown, or a DROP without DATAMODEL, or a TIMER without
        /// TIMERPERIOD, is invalid and removes any entry of the same name. A later valid trigger
        /// with a known name keeps the existing parameter but rewrites its Description.
        /// </summary>
        private void InitTriggerConfig()
        {
            foreach (XmlNode trigger in Model.DocumentElement.SelectNodes("//zenrovex:TRIGGER", NamespaceManager))
            {
                bool isNew = true;
                string triggerName = DataSource.GetAttrValue(trigger, "NAME");
                // The owner is the definition that contains the TRIGGER element, and its NAME
                // appears in the description text.
                XmlNode owner = trigger.ParentNode;
                Parameters.BooleanInput parameter = (Parameters.BooleanInput)TriggersConfig[triggerName];
                if (parameter != null)
                {
                    isNew = false;
                }
                else
                {
                    parameter = new Parameters.BooleanInput();
                    parameter.Name = triggerName;
                    parameter.Display = Parameters.BooleanDisplayTypes.Checkbox;
                }
                string eventName = DataSource.GetAttrValue(trigger, "EVENT");
                string description = DataSource.GetAttrValue(trigger, "DESC");
                string ownerName = DataSource.GetAttrValue(owner, "NAME");
                bool valid = true;
                switch (eventName)
                {
                    case "SELECT":
                        parameter.Description = "When user selects item " + ownerName + ", " + description;
                        break;
                    case "ACTIVATE":
                        parameter.Description = "When user activates item " + ownerName + ", " + description;
                        break;
                    case "DROP":
                        {
                            string dataModel = DataSource.GetAttrValue(trigger, "DATAMODEL");
                            if (!string.IsNullOrEmpty(dataModel))
                            {
                                // The DROP description names the dropped definition from the other
                                // model, so that model must already be reachable through the
                                // container.
                                DataManager dropManager = (DataManager)((GeneralManager)Container).GetModel(dataModel);
                                string dropNodeName = DataSource.GetAttrValue(trigger, "NODENAME");
                                XmlNode dropDef = dropManager.GetModelByName(dropNodeName);
                                parameter.Description = "When user drops " + dropDef.Attributes["NAME"].Value + " of " + dropManager.Label + " on " + ownerName + ", " + description;
                            }
                            else
                            {
                                valid = false;
                            }
                            break;
                        }
                    case "TIMER":
                        if (trigger.Attributes["TIMERPERIOD"] != null)
                        {
                            // uint.Parse throws on text that is not a non-negative integer within
                            // the range of uint. For example, "1000" gives "Every 1000
                            // millisecond(s), ...".
                            uint period = uint.Parse(trigger.Attributes["TIMERPERIOD"].Value);
                            parameter.Description = "Every " + period + " millisecond(s), " + description + " on " + ownerName;
                        }
                        else
                        {
                            valid = false;
                        }
                        break;
                    case "BEFCREATE":
                        parameter.Description = "Before creating new " + ownerName + ", " + description;
                        break;
                    case "BEFEDIT":
                        parameter.Description = "Before editing " + ownerName + ", " + description;
                        break;
                    case "BEFLINK":
                        parameter.Description = "Before creating new link to " + ownerName + ", " + description;
                        break;
                    case "BEFDEL":
                        parameter.Description = "Before deleting " + ownerName + ", " + description;
                        break;
                    case "AFTCREATE":
                        parameter.Description = "After creating " + ownerName + ", " + description;
                        break;
                    case "AFTLINK":
                        parameter.Description = "After creating link to " + ownerName + ", " + description;
                        break;
                    case "AFTEDIT":
                        parameter.Description = "After editing " + ownerName + ", " + description;
                        break;
                    default:
                        valid = false;
                        break;
                }
                // Only a new name is stored. Otherwise the existing parameter object, already in
                // the table, has been updated in place above.
                if (valid && isNew)
                {
                    TriggersConfig[triggerName] = parameter;
                }
                else if (!valid && TriggersConfig.ContainsKey(triggerName))
                {
                    TriggersConfig.Remove(triggerName);
                }
            }
        }

        /// <summary>
        /// Cuts ConfigSet back to its three fixed parameters and appends the current trigger
        /// parameters. The fixed parameter objects are kept, so their values survive, while
        /// triggers added or removed since InitConfigSet are reflected.
        /// </summary>
        private void UpdateConfigSet()
        {
            Array.Resize(ref ConfigSet, 3);
            if (TriggersConfig.Count > 0)
            {
                Array.Resize(ref ConfigSet, TriggersConfig.Count + 3);
                TriggersConfig.Values.CopyTo(ConfigSet, 3);
            }
        }

        /// <summary>
        /// Resolves the INHERITS children of one definition. Each one names a parent definition
        /// through DATAMODEL and NODENAME. The parent's own inheritances are resolved first, and
        /// then the parent is merged into node. Inheriting an ancestor, a different element kind,
        /// or forming a cycle is logged and returns false. The stack holds the keys of the
        /// definitions currently being resolved, and trash collects parents marked OVERRIDE="yes",
        /// compared case-insensitively, for removal later.
        /// </summary>
        private bool ProcessNodeInheritances(ArrayList stack, XmlNode node, ArrayList trash)
        {
            string loopDescription = null;
            XmlNodeList inheritances = node.SelectNodes("zenrovex:INHERITS", NamespaceManager);
            // The key "NODENAME@Name" identifies this definition in the stack used for cycle
            // detection.
            string nodeKey = DataSource.GetAttrValue(node, "NODENAME") + "@" + Name;
            bool result = true;
            foreach (XmlNode inherits in inheritances)
            {
                ToolInterfaces.IDataModel model = Container.GetModel(DataSource.GetAttrValue(inherits, "DATAMODEL"));
                if (model != null)
                {
                    XmlNode parentDef = model.GetModelByName(DataSource.GetAttrValue(inherits, "NODENAME"));
                    if (parentDef != null)
                    {
                        // A definition nested inside its parent would merge the parent's whole
                        // content, itself included, into itself. That case is rejected.
                        for (XmlNode ancestor = node.ParentNode; ancestor != null; ancestor = ancestor.ParentNode)
                        {
                            if (ancestor == parentDef)
                            {
                                WorkspaceDef.SystemLogger.WriteError("Incorrect inheritance configuration : A child element definition can't inherit the definition of its parent.", null, "Example : ITEM B which is a child of ITEM A can't inherit ITEM A.");
                                if (inherits.ParentNode == node)
                                {
                                    node.RemoveChild(inherits);
                                }
                                return false;
                            }
                        }
                        // The key being already on the stack means the chain has returned to this
                        // definition. For example, if A inherits B and B inherits A, the stack is
                        // [A@m, B@m] when A is reached again, and the reported chain is "B@m->A@m"
                        // followed by "A@m->B@m".
                        if (stack.Contains(nodeKey))
                        {
                            string target = nodeKey;
                            for (int index = stack.Count - 1; index >= 0; index--)
                            {
                                loopDescription = loopDescription + "\r\n" + (string)stack[index] + "->" + target;
                                target = (string)stack[index];
                            }
                            WorkspaceDef.SystemLogger.WriteError("Incorrect inheritance configuration : loop found in recursive analysis", null, "Stack is :" + loopDescription);
                            return false;
                        }
                        if (parentDef.Name != node.Name)
                        {
                            WorkspaceDef.SystemLogger.WriteError("Incorrect inheritance configuration : A definition can't inherit a definition with a different type of element.", null, "Example : ITEM can't inherit a FOLDER. It must inherit an ITEM.");
                            if (inherits.ParentNode == node)
                            {
                                node.RemoveChild(inherits);
                            }
                            return false;
                        }
                        stack.Add(nodeKey);
                        // The parent is resolved before the merge, so in a chain C inherits B
                        // inherits A, B already holds A's content when it is merged into C.
                        if (ProcessNodeInheritances(stack, parentDef, trash))
                        {
                            MergeNodeWith(node, parentDef);
                            if (inherits.Attributes["OVERRIDE"] != null)
                            {
                                string overrideValue = inherits.Attributes["OVERRIDE"].Value;
                                overrideValue = overrideValue.ToLower();
                                // Overridden parents are only queued here. Removing them now would
                                // break other definitions that still inherit them in the same
                                // pass.
                                if (overrideValue == "yes" && !trash.Contains(parentDef))
                                {
                                    trash.Add(parentDef);
                                }
                            }
                        }
                        else
                        {
                            result = false;
                        }
                        stack.Remove(nodeKey);
                    }
                }
                // Every INHERITS that is processed is removed, even when its model or parent could
                // not be found. This is what lets the loop in ProcessModelInheritances end.
                node.RemoveChild(inherits);
            }
            return result;
        }

        /// <summary>
        /// Repeatedly picks the first element that still has an INHERITS child and resolves it,
        /// until no INHERITS remains. Each call removes at least one INHERITS from the element it
        /// is given. Parents marked for override are deleted only after all merges are done.
        /// </summary>
        private void ProcessModelInheritances()
        {
            ArrayList stack = new ArrayList();
            ArrayList trash = new ArrayList();
            XmlNode node = Model.DocumentElement.SelectSingleNode("//zenrovex:INHERITS/parent::*", NamespaceManager);
            while (node != null)
            {
                ProcessNodeInheritances(stack, node, trash);
                node = Model.DocumentElement.SelectSingleNode("//zenrovex:INHERITS/parent::*", NamespaceManager);
            }
            foreach (XmlNode overridden in trash)
            {
                overridden.ParentNode.RemoveChild(overridden);
            }
        }

        /// <summary>
        /// Adds the attributes described by Template's direct ATTRIBUTE children, then makes sure
        /// ID and TYPE exist, possibly empty. Existing values are not changed.
        /// </summary>
        protected void SetupAttributes(XmlNode Item, XmlNode Template)
        {
            XmlDocument document = Item.OwnerDocument;
            foreach (XmlNode child in Template.ChildNodes)
            {
                if (child.Name == "ATTRIBUTE")
                {
                    AddAttribute(Item, child);
                }
            }
            if (Item.Attributes["ID"] == null)
            {
                XmlAttribute idAttribute = document.CreateAttribute("ID");
                Item.Attributes.Append(idAttribute);
            }
            if (Item.Attributes["TYPE"] == null)
            {
                XmlAttribute typeAttribute = document.CreateAttribute("TYPE");
                Item.Attributes.Append(typeAttribute);
            }
        }

        /// <summary>
        /// Creates the FOLDER definitions of Template under Item, and their sub-folders
        /// recursively. When CreateFolder returns null, for example because a folder with the same
        /// name already exists, that branch's sub-folders are not visited.
        /// </summary>
        protected void SetupFolders(XmlNode Item, XmlNode Template)
        {
            foreach (XmlNode child in Template.ChildNodes)
            {
                if (child.Name == "FOLDER")
                {
                    XmlNode folder = CreateFolder(Item, child);
                    if (folder != null)
                    {
                        SetupFolders(folder, child);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a 16x16 and a 40x40 list, both 32-bit. LoadImage walks the whole Model before
        /// the fixed "__folder__" and "__query__" entries are added.
        /// </summary>
        protected void InitImages()
        {
            ResourceManager resources = new ResourceManager("DataToolBox.Icons", Assembly.GetExecutingAssembly());
            Image folderImage = (Image)resources.GetObject("project_folder");
            Image queryImage = (Image)resources.GetObject("query");
            SmallIcons = new ImageList();
            SmallIcons.ImageSize = new Size(16, 16);
            SmallIcons.ColorDepth = ColorDepth.Depth32Bit;
            BigIcons = new ImageList();
            BigIcons.ImageSize = new Size(40, 40);
            BigIcons.ColorDepth = ColorDepth.Depth32Bit;
            LoadImage(Model);
            SmallIcons.Images.Add("__folder__", folderImage);
            BigIcons.Images.Add("__folder__", folderImage);
            SmallIcons.Images.Add("__query__", queryImage);
            BigIcons.Images.Add("__query__", queryImage);
        }

        /// <summary>
        /// Returns the INDEX definition of a series, whose NAME gives the index attribute and whose
        /// TYPE chooses the sorter in GetAllItemsOrdered.
        /// </summary>
        public virtual XmlNode GetIndexDef(XmlNode Series)
        {
            XmlNode modelNode = GetModelNode(Series);
            if (modelNode != null)
            {
                return modelNode.SelectSingleNode("zenrovex:INDEX", NamespaceManager);
            }
            return null;
        }

        public virtual XmlNodeList GetSeriesAttributes(XmlNode Series)
        {
            XmlNode modelNode = GetModelNode(Series);
            if (modelNode != null)
            {
                return modelNode.SelectNodes("zenrovex:ATTRIBUTE", NamespaceManager);
            }
            return null;
        }

        /// <summary>
        /// Finds the definition for a data node. The root of a bound document maps to the model
        /// root. A FOLDER takes the definition of its parent, recursing through nested folders up
        /// to the owning node. A node whose ID starts with "__query__" is its own definition.
        /// Anything else is looked up by element name. A null node or a node with no known source
        /// gives null.
        /// </summary>
        public virtual XmlNode GetModelNode(XmlNode Node)
        {
            if (Node == null)
            {
                return null;
            }
            DataSource source = GetSource(Node);
            if (Model != null && source != null)
            {
                XmlNode modelNode;
                if (Node != source.Data.DocumentElement)
                {
                    if (Node.Name == "FOLDER")
                    {
                        modelNode = GetModelNode(Node.ParentNode);
                    }
                    else
                    {
                        XmlAttribute idAttribute = Node.Attributes["ID"];
                        if (idAttribute != null && idAttribute.Value.StartsWith("__query__"))
                        {
                            modelNode = Node;
                        }
                        else
                        {
                            modelNode = GetModelByName(Node.Name);
                        }
                    }
                }
                else
                {
                    modelNode = Model.DocumentElement;
                }
                return modelNode;
            }
            return null;
        }

        /// <summary>
        /// A name starting with "L2", as AddLink names link elements, maps to the LINK definition
        /// whose NODENAME is the rest of the name. Any other name is searched among ITEM, FOLDER
        /// and SERIES NODENAMEs, and also among SERIES definitions whose NODENAME is the name minus
        /// its last character. That is how a container "PORTS" made by AddSeries finds SERIES
        /// "PORT". The first match in document order is returned.
        /// </summary>
        public virtual XmlNode GetModelByName(string name)
        {
            if (Model == null)
            {
                return null;
            }
            string query;
            if (name.Length > 2 && name.Substring(0, 2) == "L2")
            {
                query = "//zenrovex:LINK[@NODENAME='" + name.Substring(2) + "']";
            }
            else
            {
                query = "//zenrovex:ITEM[@NODENAME='" + name + "']";
                query = query + "|//zenrovex:FOLDER[@NODENAME='" + name + "']";
                query = query + "|//zenrovex:SERIES[@NODENAME='" + name + "']";
                query = query + "|//zenrovex:SERIES[@NODENAME='" + name.Substring(0, name.Length - 1) + "']";
            }
            return Model.DocumentElement.SelectSingleNode(query, NamespaceManager);
        }

        /// <summary>
        /// Decides whether a tree node can be expanded. A node with children can always be opened,
        /// except a series when TreeDepth is "0". A childless node can be opened at depth "2", or
        /// when it is a folder or query, or when it is an item whose definition contains FOLDER,
        /// ITEM or LINK definitions. Non-element nodes cannot be opened.
        /// </summary>
        public virtual bool CanOpenItem(XmlNode itm)
        {
            if (itm.NodeType == XmlNodeType.Element)
            {
                Parameters.DataToolTypes nodeType = GetNodeType(itm);
                if (itm.HasChildNodes)
                {
                    if (TreeDepth.Value == "0" && nodeType == Parameters.DataToolTypes.DTT_Series)
                    {
                        return false;
                    }
                    return true;
                }
                if (TreeDepth.Value == "2")
                {
                    return true;
                }
                if (nodeType == Parameters.DataToolTypes.DTT_Folder || nodeType == Parameters.DataToolTypes.DTT_Query)
                {
                    return true;
                }
                if (nodeType == Parameters.DataToolTypes.DTT_Item)
                {
                    XmlNode modelNode = GetModelNode(itm);
                    if (modelNode != null)
                    {
                        foreach (XmlNode child in modelNode.ChildNodes)
                        {
                            if (child.Name == "FOLDER" || child.Name == "ITEM" || child.Name == "LINK")
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A node with no known source is treated as read-only, so editing is refused rather than
        /// attempted.
        /// </summary>
        public virtual bool IsReadOnly(XmlNode Item)
        {
            DataSource source = GetSource(Item);
            if (source != null)
            {
                return source.ReadOnly;
            }
            return true;
        }

        /// <summary>
        /// A TARGETNODE attribute marks a link, and a "__query__" ID marks a query. Otherwise the
        /// kind comes from the definition: ITEM gives an item, and SERIES gives a series item when
        /// the parent is named element + "S", or the series container otherwise. For example, PORT
        /// under PORTS is a series item, while PORTS resolves to SERIES "PORT" and is the series.
        /// Anything else, including a node without a definition, is a folder.
        /// </summary>
        public virtual Parameters.DataToolTypes GetNodeType(XmlNode Node)
        {
            Parameters.DataToolTypes nodeType;
            if (Node.Attributes["TARGETNODE"] != null)
            {
                nodeType = Parameters.DataToolTypes.DTT_Link;
            }
            else
            {
                XmlAttribute idAttribute = Node.Attributes["ID"];
                if (idAttribute != null && idAttribute.Value.StartsWith("__query__"))
                {
                    nodeType = Parameters.DataToolTypes.DTT_Query;
                }
                else
                {
                    nodeType = Parameters.DataToolTypes.DTT_Folder;
                    XmlNode modelNode = GetModelNode(Node);
                    if (modelNode != null)
                    {
                        if (modelNode.Name == "ITEM")
                        {
                            nodeType = Parameters.DataToolTypes.DTT_Item;
                        }
                        else if (modelNode.Name == "SERIES")
                        {
                            XmlNode parent = Node.ParentNode;
                            if (parent != null && parent.Name == Node.Name + "S")
                            {
                                nodeType = Parameters.DataToolTypes.DTT_SeriesItem;
                            }
                            else
                            {
                                nodeType = Parameters.DataToolTypes.DTT_Series;
                            }
                        }
                    }
                }
            }
            return nodeType;
        }

        /// <summary>
        /// Maps the TYPE code of an attribute or index definition to a DataToolTypes value. A
        /// missing or unrecognised code gives External.
        /// </summary>
        public virtual Parameters.DataToolTypes GetAttributeType(XmlNode AttrOrIndexDef)
        {
            Parameters.DataToolTypes attributeType = Parameters.DataToolTypes.External;
            XmlAttribute typeAttribute = AttrOrIndexDef.Attributes["TYPE"];
            if (typeAttribute != null)
            {
                switch (typeAttribute.Value)
                {
                    case "STR":
                        attributeType = Parameters.DataToolTypes.CMN_String;
                        break;
                    case "TXT":
                        attributeType = Parameters.DataToolTypes.CMN_Text;
                        break;
                    case "NUM":
                        attributeType = Parameters.DataToolTypes.CMN_Numeric;
                        break;
                    case "DATETIME":
                        attributeType = Parameters.DataToolTypes.CMN_DateTime;
                        break;
                    case "BOOL":
                        attributeType = Parameters.DataToolTypes.CMN_Boolean;
                        break;
                    case "FILE":
                        attributeType = Parameters.DataToolTypes.CMN_File;
                        break;
                    case "DIR":
                        attributeType = Parameters.DataToolTypes.CMN_Directory;
                        break;
                    case "COLOR":
                        attributeType = Parameters.DataToolTypes.CMN_Color;
                        break;
                    case "IPADDR":
                        attributeType = Parameters.DataToolTypes.CMN_IPAddress;
                        break;
                    case "REG":
                        attributeType = Parameters.DataToolTypes.CMN_Register;
                        break;
                    case "BMP":
                        attributeType = Parameters.DataToolTypes.CMN_Bitmap;
                        break;
                    case "ENUM":
                        attributeType = Parameters.DataToolTypes.CMN_Enumerate;
                        break;
                    case "GRP":
                        attributeType = Parameters.DataToolTypes.CMN_Group;
                        break;
                }
            }
            return attributeType;
        }

        public virtual string GetNodeTypeDescription(XmlNode Node)
        {
            string description;
            XmlNode modelNode = GetModelNode(Node);
            switch (GetNodeType(Node))
            {
                case Parameters.DataToolTypes.DTT_Item:
                    description = DataSource.GetAttrValue(modelNode, "NAME");
                    break;
                case Parameters.DataToolTypes.DTT_Folder:
                    if (modelNode != null)
                    {
                        description = "Folder of " + DataSource.GetAttrValue(modelNode, "NAME");
                    }
                    else
                    {
                        description = "User-defined folder";
                    }
                    break;
                // For a link element the definition is the LINK found through the "L2" prefix,
                // which holds the target's NODENAME and DATAMODEL.
                case Parameters.DataToolTypes.DTT_Link:
                    description = string.Format("Link to {0} of {1}", DataSource.GetAttrValue(modelNode, "NODENAME"), DataSource.GetAttrValue(modelNode, "DATAMODEL"));
                    break;
                case Parameters.DataToolTypes.DTT_Query:
                    description = DataSource.GetAttrValue(modelNode, "NAME");
                    // A query without NAME is described by its XPATH expression instead.
                    if (description == null)
                    {
                        description = "Dynamic query " + DataSource.GetAttrValue(modelNode, "XPATH");
                    }
                    else
                    {
                        description = description + " (Dynamic query)";
                    }
                    break;
                case Parameters.DataToolTypes.DTT_Series:
                    description = "Series of " + DataSource.GetAttrValue(modelNode, "NAME");
                    break;
                case Parameters.DataToolTypes.DTT_SeriesItem:
                    description = "Item in a series of " + DataSource.GetAttrValue(modelNode, "NAME");
                    break;
                default:
                    if (Node.Name == "FOLDER")
                    {
                        description = "User defined folder";
                    }
                    else
                    {
                        description = "?";
                    }
                    break;
            }
            return description;
        }

        /// <summary>
        /// Builds text like Type "value" (ID), where value is the node's first attribute in
        /// document order.
        /// </summary>
        public virtual string GetNodeDescription(XmlNode Node)
        {
            string typeDescription = GetNodeTypeDescription(Node);
            string id = Node.Attributes["ID"].Value;
            if (typeDescription != null)
            {
                return string.Format("{0} \"{1}\" ({2})", typeDescription, Node.Attributes[0].Value, id);
            }
            return id;
        }

        /// <summary>
        /// Each call parses a new one-element document, so a caller can change the returned
        /// definition without affecting other callers.
        /// </summary>
        private static XmlNode CreateDefaultNameAttributeDef()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<ATTRIBUTE NAME='NAME' TYPE='STR' DEFAULT_VALUE='' DESC='Name'/>");
            return document.DocumentElement;
        }

        /// <summary>
        /// Folders carry only a NAME. A plain FOLDER, and a NAME request on a folder definition
        /// that declares no NAME attribute, both get a synthetic string definition for it.
        /// </summary>
        public virtual XmlNode GetAttributeDef(string NodeName, string attrName)
        {
            if (NodeName == "FOLDER")
            {
                return CreateDefaultNameAttributeDef();
            }
            XmlNode template = GetModelByName(NodeName);
            XmlNode attributeDef = FindAttributeDef(template, attrName);
            if (attributeDef == null && template != null && attrName == "NAME" && template.Name == "FOLDER")
            {
                return CreateDefaultNameAttributeDef();
            }
            return attributeDef;
        }

        /// <summary>
        /// Same rules as the overload above, but the definition is found from a data node through
        /// GetModelNode.
        /// </summary>
        public virtual XmlNode GetAttributeDef(XmlNode Node, string attrName)
        {
            if (Node.Name == "FOLDER")
            {
                return CreateDefaultNameAttributeDef();
            }
            XmlNode template = GetModelNode(Node);
            XmlNode attributeDef = FindAttributeDef(template, attrName);
            if (attributeDef == null && template != null && attrName == "NAME" && template.Name == "FOLDER")
            {
                return CreateDefaultNameAttributeDef();
            }
            return attributeDef;
        }

        public virtual string GetItemImageKey(XmlNode Item)
        {
            string key = null;
            Image image = null;
            if (Item.Name == "FOLDER")
            {
                key = "__folder__";
            }
            else
            {
                XmlNode modelNode = GetModelNode(Item);
                if (modelNode != null)
                {
                    key = GetImageKey(modelNode);
                }
            }
            if (key != null)
            {
                if (key.StartsWith("@"))
                {
                    string id = Item.Attributes["ID"].Value;
                    if (BigIcons.Images.ContainsKey(id))
                    {
                        image = BigIcons.Images[id];
                    }
                    string imagePath = DataSource.GetAttrValue(Item, key.Substring(1));
                    // Image.Tag holds the path the cached image came from, so a changed path
                    // removes it from both lists and disposes it before the new file is loaded.
                    if (image != null && (string)image.Tag != imagePath)
                    {
                        BigIcons.Images.RemoveByKey(id);
                        SmallIcons.Images.RemoveByKey(id);
                        image.Dispose();
                        image = null;
                    }
                    // When the path is missing or the file does not exist, no image is stored, but
                    // the ID is still returned as the key.
                    if (image == null && imagePath != null && File.Exists(imagePath))
                    {
                        image = Image.FromFile(imagePath.Replace('\\', Path.DirectorySeparatorChar));
                        image.Tag = imagePath;
                        BigIcons.Images.Add(id, image);
                        SmallIcons.Images.Add(id, image);
                    }
                    key = id;
                }
                else
                {
                    string suffix = RaiseQueryImageKeySuffix(Item);
                    if (suffix != null)
                    {
                        key = key + suffix;
                    }
                }
            }
            return key;
        }

        /// <summary>
        /// Returns null when QueryAttributesColor has no subscriber.
        /// </summary>
        public virtual Hashtable GetAttributesColor(XmlNode Item)
        {
            return RaiseQueryAttributesColor(Item);
        }

        /// <summary>
        /// Brings an existing writable item up to date with its current definition. It adds missing
        /// attributes and default folders and keeps existing values and nodes.
        /// </summary>
        public virtual void SyncItemWithModel(XmlNode Item)
        {
            if (Item != null)
            {
                DataSource source = GetSource(Item);
                if (source != null && !source.ReadOnly)
                {
                    XmlNode modelNode = GetModelNode(Item);
                    if (modelNode != null)
                    {
                        SetupAttributes(Item, modelNode);
                        SetupFolders(Item, modelNode);
                    }
                }
            }
        }

        /// <summary>
        /// Series items have IDs of the form "index@seriesID", and this returns the part before the
        /// first '@'. For example, "3@12,S" gives "3". An ID with no '@', or with '@' first, gives
        /// null.
        /// </summary>
        public virtual string GetItemIndex(XmlNode ItemInSeries)
        {
            if (ItemInSeries == null)
            {
                return null;
            }
            string id = DataSource.GetAttrValue(ItemInSeries, "ID");
            int separator = id.IndexOf('@');
            if (separator > 0)
            {
                return id.Substring(0, separator);
            }
            return null;
        }

        /// <summary>
        /// Registers a data source with this model. A source whose ID is already bound is refused
        /// with an error and is not added to any cache. A writable source gets the model's
        /// top-level FOLDER definitions created at its root, where CreateFolder skips names that
        /// already exist.
        /// </summary>
        public void BindToDatabase(DataSource DB)
        {
            if (DB == null)
            {
                return;
            }
            if (DatabasesCacheByID.ContainsKey(DB.ID))
            {
                DataSource loaded = (DataSource)DatabasesCacheByID[DB.ID];
                string details = "This problem may be due to the following :\r\n- You try to load exactly the same data source twice";
                details = details + "\r\n- Your data sources have been generated by an old version of the ZENROVEX and have same IDs. In this case, edit the XML of one of your sources and change the value of the attribute ID of the root element";
                WorkspaceDef.SystemLogger.ShowError("A data source with ID '" + DB.ID + "' has already been loaded with file " + loaded.FileName + ".\r\nThe Data file " + DB.FileName + " is not loaded.", null, details);
            }
            else
            {
                if (DB.Data.DocumentElement == null)
                {
                    // The replacement document is made before caching, so DatabasesCache is keyed
                    // by the document the source holds from then on.
                    DB.Data = new XmlDocument();
                }
                DatabasesCache.Add(DB.Data, DB);
                DatabasesCacheByID.Add(DB.ID, DB);
                // The array grows by one each time, so Databases keeps the binding order.
                int count = Databases.Length;
                if (count == 0)
                {
                    Databases = new DataSource[] { DB };
                }
                else
                {
                    Array.Resize(ref Databases, count + 1);
                    Databases[Databases.Length - 1] = DB;
                }
                if (!DB.ReadOnly)
                {
                    foreach (XmlNode child in Model.DocumentElement.ChildNodes)
                    {
                        if (child.Name == "FOLDER")
                        {
                            CreateFolder(DB.Data.DocumentElement, child);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges another manager's model into this one. That model's definitions fill in what this
        /// one lacks, and this model's attribute values win on conflict.
        /// </summary>
        public void MergeWith(DataManager dm)
        {
            MergeNodeWith(Model.DocumentElement, dm.Model.DocumentElement);
            RaiseOnInit(this, new DataManagerEventArgs(DataManagerEventTypes.Warning, "Model " + dm.Model.BaseURI + " has been merged with model " + Model.BaseURI));
        }

        /// <summary>
        /// The order matters. Inheritance is resolved first, so definitions inherited as QUERY,
        /// LINK or TRIGGER elements then get query IDs, link icons and trigger parameters. Link
        /// icons read other models' icon lists, which those models build in their constructors.
        /// </summary>
        public void FinalizeModel()
        {
            ProcessModelInheritances();
            SetupQueriesID();
            BuildLinkIcons();
            InitTriggerConfig();
        }

        /// <summary>
        /// Works out what dropping Item under TargetParent would do. It gives None for a null item,
        /// an unknown or read-only target, or a drop onto the item itself or one of its
        /// descendants. Otherwise the first non-folder ancestor's definition decides: a matching
        /// DROP trigger gives All; a matching LINK gives Link, or Move when Item carries
        /// __LINKID__, or Copy when a child already has that ID; a matching ITEM or FOLDER of this
        /// same model gives Move, or Copy when a child already has the item's ID.
        /// </summary>
        public DragDropEffects CanDropItem(XmlNode TargetParent, XmlNode Item)
        {
            DragDropEffects effect = DragDropEffects.None;
            if (Item == null)
            {
                return DragDropEffects.None;
            }
            DataSource source = GetSource(TargetParent);
            if (source == null || source.ReadOnly)
            {
                return DragDropEffects.None;
            }
            XmlNode owner = TargetParent;
            // Folders have no definition of their own, so the rules come from the first ancestor
            // that is not a folder.
            while (owner != null && owner.Name == "FOLDER")
            {
                owner = owner.ParentNode;
            }
            if (owner == null)
            {
                return DragDropEffects.None;
            }
            XmlNode ownerModel = GetModelNode(owner);
            // The manager name is read from the "/name" part of the item's ID, and an item without
            // one is assumed to belong to this model.
            string managerName = GetItemManagerName(Item);
            if (managerName == null)
            {
                managerName = Name;
            }
            // Comparing IDs up the ancestor chain stops a node from being dropped into its own
            // subtree. The document node has null Attributes and is skipped.
            for (XmlNode ancestor = TargetParent; ancestor != null; ancestor = ancestor.ParentNode)
            {
                if (ancestor.Attributes != null && Item.Attributes["ID"].Value == ancestor.Attributes["ID"].Value)
                {
                    return DragDropEffects.None;
                }
            }
            if (ownerModel != null)
            {
                foreach (XmlNode definition in ownerModel.ChildNodes)
                {
                    if (definition.Name == "TRIGGER")
                    {
                        string eventName = DataSource.GetAttrValue(definition, "EVENT");
                        string triggerNodeName = DataSource.GetAttrValue(definition, "NODENAME");
                        string triggerDataModel = DataSource.GetAttrValue(definition, "DATAMODEL");
                        if (eventName == "DROP" && Item.Name == triggerNodeName && managerName == triggerDataModel)
                        {
                            effect = DragDropEffects.All;
                        }
                    }
                    else if (definition.Name == "LINK")
                    {
                        string linkNodeName = DataSource.GetAttrValue(definition, "NODENAME");
                        string linkDataModel = DataSource.GetAttrValue(definition, "DATAMODEL");
                        if (linkNodeName != null && linkDataModel != null && linkDataModel == managerName && linkNodeName == Item.Name)
                        {
                            effect = DragDropEffects.Link;
                            if (Item.Attributes["__LINKID__"] != null)
                            {
                                effect = DragDropEffects.Move;
                                foreach (XmlNode sibling in TargetParent.ChildNodes)
                                {
                                    if (Item.Attributes["__LINKID__"].Value == sibling.Attributes["ID"].Value)
                                    {
                                        effect = DragDropEffects.Copy;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (definition.Name == "ITEM" || definition.Name == "FOLDER")
                    {
                        if (managerName == Name)
                        {
                            string itemNodeName = DataSource.GetAttrValue(definition, "NODENAME");
                            if (itemNodeName != null && itemNodeName == Item.Name)
                            {
                                effect = DragDropEffects.Move;
                                foreach (XmlNode sibling in TargetParent.ChildNodes)
                                {
                                    if (Item.Attributes["ID"].Value == sibling.Attributes["ID"].Value)
                                    {
                                        effect = DragDropEffects.Copy;
                                        break;
                                    }
                                }
                                // An ITEM or FOLDER match ends the search. After a trigger or LINK
                                // match the loop goes on, and a later matching definition can
                                // overwrite the result.
                                break;
                            }
                        }
                    }
                }
            }
            return effect;
        }

        /// <summary>
        /// Creates a detached element named after the template's NODENAME in DB's document, with
        /// the template's attributes. Its ID is the placeholder "0," + Name, which SetID in AddItem
        /// replaces with a real one.
        /// </summary>
        public XmlNode InitItem(XmlNode Template, DataSource DB)
        {
            XmlNode item = null;
            if (DB != null && !DB.ReadOnly)
            {
                if (Template != null)
                {
                    string nodeName = Template.Attributes["NODENAME"].Value;
                    if (!string.IsNullOrEmpty(nodeName))
                    {
                        item = DB.Data.CreateElement(nodeName);
                        SetupAttributes(item, Template);
                        SetItemAttributeValue(item, "ID", "0," + Name);
                    }
                }
                return item;
            }
            return null;
        }

        /// <summary>
        /// The order of steps is: run BEFCREATE, append (to the root when Parent is null), mark the
        /// source changed, then, only when the item has a definition, assign the real ID, raise
        /// OnItemAdded, create default folders and run AFTCREATE. The source is taken from the
        /// item's own document, so the item must have been created in a bound document.
        /// </summary>
        public void AddItem(XmlNode Parent, XmlNode Item)
        {
            if (Item != null)
            {
                DataSource source = GetSource(Item);
                if (source != null && !source.ReadOnly)
                {
                    RunTriggers(Item, "BEFCREATE", null);
                    if (Parent == null)
                    {
                        source.Data.DocumentElement.AppendChild(Item);
                    }
                    else
                    {
                        Parent.AppendChild(Item);
                    }
                    source.DataChanged = true;
                    XmlNode modelNode = GetModelNode(Item);
                    if (modelNode != null)
                    {
                        SetID(Item);
                        RaiseOnItemAdded(Item);
                        SetupFolders(Item, modelNode);
                        RunTriggers(Item, "AFTCREATE", null);
                    }
                }
            }
        }

        /// <summary>
        /// The attribute is imported into the item's source document first, because it may belong
        /// to another document.
        /// </summary>
        public void AppendAttribute(XmlNode Item, XmlAttribute attr)
        {
            attr = (XmlAttribute)GetSource(Item).Data.ImportNode(attr, false);
            Item.Attributes.Append(attr);
        }

        /// <summary>
        /// Does not change the tree itself. It runs BEFEDIT on the old node, hands both versions to
        /// OnItemEdit subscribers, marks the source changed and runs AFTEDIT on the new node.
        /// </summary>
        public void EditItem(XmlNode NewNode, XmlNode Item)
        {
            DataSource source = GetSource(Item);
            if (source != null && !source.ReadOnly)
            {
                RunTriggers(Item, "BEFEDIT", null);
                RaiseOnItemEdit(Item, NewNode);
                source.DataChanged = true;
                RunTriggers(NewNode, "AFTEDIT", null);
            }
        }

        /// <summary>
        /// Creates a link element named "L2" + the target's element name in Parent's source
        /// document. It is given a new ID, a TARGETNODE holding the target's ID and the NAME "Link
        /// to " + the target's NAME, for example "Link to Alpha". It is appended to Parent, or to
        /// the root when Parent is null. BEFLINK and AFTLINK run for the target item, not for the
        /// link.
        /// </summary>
        public XmlNode AddLink(XmlNode Parent, XmlNode Item)
        {
            DataSource source = GetSource(Parent);
            if (source != null && !source.ReadOnly)
            {
                RunTriggers(Item, "BEFLINK", null);
                XmlDocument document = source.Data;
                XmlNode link = document.CreateNode(XmlNodeType.Element, "L2" + Item.Name, null);
                if (link != null)
                {
                    SetID(link);
                    XmlAttribute targetAttribute = document.CreateAttribute("TARGETNODE");
                    link.Attributes.Append(targetAttribute);
                    targetAttribute.Value = Item.Attributes["ID"].Value;
                    XmlAttribute nameAttribute = document.CreateAttribute("NAME");
                    link.Attributes.Append(nameAttribute);
                    nameAttribute.Value = "Link to " + DataSource.GetAttrValue(Item, "NAME");
                    if (Parent == null)
                    {
                        source.Data.DocumentElement.AppendChild(link);
                    }
                    else
                    {
                        Parent.AppendChild(link);
                    }
                    if (document == source.Data)
                    {
                        RaiseOnItemAdded(link);
                        source.DataChanged = true;
                    }
                    RunTriggers(Item, "AFTLINK", null);
                }
                return link;
            }
            return null;
        }

        /// <summary>
        /// XmlNode.Clone makes a deep copy. Only the top copy gets a new ID, and the cloned
        /// descendants keep the IDs they had.
        /// </summary>
        public XmlNode CopyItem(XmlNode Parent, XmlNode Item)
        {
            DataSource source = GetSource(Parent);
            if (source != null && !source.ReadOnly)
            {
                XmlNode copy = Item.Clone();
                if (copy != null)
                {
                    SetID(copy);
                    if (Parent == null)
                    {
                        source.Data.DocumentElement.AppendChild(copy);
                    }
                    else
                    {
                        Parent.AppendChild(copy);
                    }
                    RaiseOnItemAdded(copy);
                    source.DataChanged = true;
                }
                return copy;
            }
            return null;
        }

        /// <summary>
        /// A move is reported as a deletion, with the node as its own root, followed by an
        /// addition, so listeners rebuild their view of the node.
        /// </summary>
        public XmlNode MoveItem(XmlNode Parent, XmlNode Item)
        {
            DataSource source = GetSource(Item);
            if (source != null && !source.ReadOnly)
            {
                XmlNode moved = Item.ParentNode.RemoveChild(Item);
                RaiseOnItemDeleted(moved, moved);
                moved = Parent.AppendChild(moved);
                RaiseOnItemAdded(moved);
                source.DataChanged = true;
                return moved;
            }
            return null;
        }

        /// <summary>
        /// Copies a node tree from another document into Parent's source. A node carrying
        /// __LINKID__ is resolved to an existing node with its ID. When none exists, it is imported
        /// into its own manager at a place FindANest chooses. A link to it is then created here.
        /// Other nodes are imported and given a new ID, or a series index ID, and their children
        /// are imported recursively.
        /// </summary>
        public XmlNode ImportItem(XmlNode Parent, XmlNode Item)
        {
            XmlNode imported = null;
            DataSource source = GetSource(Parent);
            if (source != null && !source.ReadOnly)
            {
                if (Item.Attributes["__LINKID__"] != null)
                {
                    // The marker is removed from the caller's node itself, so the same node passed
                    // in again is imported as a plain node.
                    Item.Attributes.Remove(Item.Attributes["__LINKID__"]);
                    GeneralManager manager = (GeneralManager)Container;
                    XmlNode target = manager.GetNodeById(Item.Attributes["ID"].Value);
                    if (target == null)
                    {
                        DataManager itemManager = manager.GetItemSource(Item);
                        if (itemManager != null)
                        {
                            XmlNode nest = itemManager.FindANest(Item);
                            target = itemManager.ImportItem(nest, Item);
                        }
                        else
                        {
                            LogManager.LogBook.Add(LogManager.ErrorLevel.Error, "Couldn't import item");
                        }
                    }
                    if (target != null)
                    {
                        imported = AddLink(Parent, target);
                    }
                }
                else
                {
                    // A shallow ImportNode copies an element with its attributes but without
                    // children; the children are imported one by one below.
                    imported = source.Data.ImportNode(Item, false);
                }
                if (imported != null)
                {
                    // an item in a series is known by its index in the new series, as AddItemInSeries names it
                    if (Parent != null && Parent.Name == imported.Name + "S" && GetNodeType(Parent) == Parameters.DataToolTypes.DTT_Series)
                    {
                        // the index is the item's INDEX attribute (an item from a file has no ID)
                        if (imported.Attributes["ID"] == null)
                            imported.Attributes.Append(source.Data.CreateAttribute("ID"));
                        // For example, with INDEX NAME "IDX", Item IDX="5" and series ID "12,S",
                        // the imported item gets ID "5@12,S".
                        SetItemAttributeValue(imported, "ID", DataSource.GetAttrValue(Item, DataSource.GetAttrValue(GetIndexDef(Parent), "NAME")) + "@" + Parent.Attributes["ID"].Value);
                    }
                    else
                        SetID(imported);
                    if (Parent == null)
                    {
                        source.Data.DocumentElement.AppendChild(imported);
                    }
                    else
                    {
                        Parent.AppendChild(imported);
                    }
                    RaiseOnItemAdded(imported);
                    source.DataChanged = true;
                    if (Item.HasChildNodes)
                    {
                        foreach (XmlNode child in Item.ChildNodes)
                        {
                            // a comment or text among the children has no attributes: it is copied as it is
                            if (child is XmlElement)
                                ImportItem(imported, child);
                            else
                                imported.AppendChild(source.Data.ImportNode(child, true));
                        }
                    }
                }
                return imported;
            }
            return null;
        }

        /// <summary>
        /// Creates a folder, either from a FOLDER definition or as a generic "FOLDER" named "New
        /// folder", under Parent or under the document root. It returns null when the source is
        /// read-only or unknown, when there is no NODENAME, or when a folder of that element and
        /// NAME already exists.
        /// </summary>
        public XmlNode CreateFolder(XmlNode Parent, XmlNode FolderDef)
        {
            XmlNode folder = null;
            DataSource source = GetSource(Parent);
            if (source != null && !source.ReadOnly)
            {
                XmlDocument document;
                if (Parent != null)
                {
                    document = Parent.OwnerDocument;
                }
                else
                {
                    document = source.Data;
                }
                string nodeName;
                string folderName;
                if (FolderDef == null)
                {
                    nodeName = "FOLDER";
                    folderName = "New folder";
                }
                else
                {
                    nodeName = DataSource.GetAttrValue(FolderDef, "NODENAME");
                    folderName = DataSource.GetAttrValue(FolderDef, "NAME");
                }
                if (!string.IsNullOrEmpty(nodeName))
                {
                    // The descendant axis searches the whole subtree, not only direct children, so
                    // a folder with the same name anywhere below also stops the creation.
                    string query = "descendant::" + nodeName + "[@NAME='" + folderName + "']";
                    XmlNodeList existing;
                    if (Parent != null)
                    {
                        existing = Parent.SelectNodes(query);
                    }
                    else
                    {
                        existing = document.DocumentElement.SelectNodes(query);
                    }
                    if (existing.Count == 0)
                    {
                        folder = document.CreateNode(XmlNodeType.Element, nodeName, null);
                        XmlAttribute nameAttribute = document.CreateAttribute("NAME");
                        if (folderName != null)
                        {
                            nameAttribute.Value = folderName;
                        }
                        folder.Attributes.Append(nameAttribute);
                        SetID(folder);
                        if (Parent == null)
                        {
                            document.DocumentElement.AppendChild(folder);
                        }
                        else
                        {
                            Parent.AppendChild(folder);
                        }
                        RaiseOnItemAdded(folder);
                        if (document == source.Data)
                        {
                            source.DataChanged = true;
                        }
                    }
                }
                return folder;
            }
            return null;
        }

        public XmlNode FindANest(XmlNode Parent, XmlNode Item)
        {
            // Copy from CanDropItem means an item with the same ID, or link ID, already sits
            // directly under this node, so this node is returned as the place for the item.
            if (CanDropItem(Parent, Item) == DragDropEffects.Copy)
            {
                return Parent;
            }
            // Enumerating an XmlNode visits its child nodes, so the search is a depth-first,
            // pre-order walk that returns the first match.
            foreach (XmlNode child in Parent)
            {
                XmlNode nest = FindANest(child, Item);
                if (nest != null)
                {
                    return nest;
                }
            }
            return null;
        }

        /// <summary>
        /// Starts the search at the root of the item's own source, and gives null when the item's
        /// source is unknown.
        /// </summary>
        public XmlNode FindANest(XmlNode Item)
        {
            DataSource source = GetSource(Item);
            if (source == null)
            {
                return null;
            }
            return FindANest(source.Data.DocumentElement, Item);
        }

        /// <summary>
        /// Lists the children to show for a node. For a query node they are the results of its
        /// XPATH over the whole source document; for any other node they are its own child nodes.
        /// The QUERY definitions under the node's definition are appended at the end as extra
        /// children. Returns null when the node's source is unknown.
        /// </summary>
        public ArrayList GetChildNodes(XmlNode Item)
        {
            ArrayList children = null;
            XmlNodeList nodes = null;
            XmlNodeList queries = null;
            DataSource source = GetSource(Item);
            if (source == null)
            {
                return children;
            }
            XmlNode modelNode = GetModelNode(Item);
            if (modelNode != null)
            {
                if (modelNode.Name == "QUERY")
                {
                    nodes = source.Data.SelectNodes(modelNode.Attributes["XPATH"].Value, NamespaceManager);
                }
                queries = modelNode.SelectNodes("zenrovex:QUERY", NamespaceManager);
            }
            if (nodes == null)
            {
                nodes = Item.ChildNodes;
                if (nodes == null)
                {
                    return children;
                }
            }
            children = new ArrayList();
            foreach (XmlNode node in nodes)
            {
                children.Add(node);
            }
            if (queries != null && queries.Count > 0)
            {
                foreach (XmlNode query in queries)
                {
                    children.Add(query);
                }
            }
            return children;
        }

        /// <summary>
        /// Maps a definition to an icon key that follows the scheme LoadImage, InitImages and
        /// BuildLinkIcons use when registering images. An ICON starting with "@" is returned as it
        /// is, for GetItemImageKey to resolve per item.
        /// </summary>
        public string GetImageKey(XmlNode Template)
        {
            string key = null;
            if (Template != null)
            {
                if (Template.Name == "QUERY")
                {
                    key = "__query__";
                }
                else if (Template.Name == "ITEM" || Template.Name == "FOLDER")
                {
                    string icon = DataSource.GetAttrValue(Template, "ICON");
                    if (icon != null && icon.StartsWith("@"))
                    {
                        key = icon;
                    }
                    else
                    {
                        key = DataSource.GetAttrValue(Template, "NODENAME");
                    }
                }
                else if (Template.Name == "SERIES")
                {
                    key = DataSource.GetAttrValue(Template, "NODENAME");
                }
                else if (Template.Name == "LINK")
                {
                    key = "__link_" + DataSource.GetAttrValue(Template, "NODENAME") + DataSource.GetAttrValue(Template, "DATAMODEL");
                }
            }
            return key;
        }

        /// <summary>
        /// Only updates an attribute that already exists; a missing one is silently left absent,
        /// which is why callers create ID before setting it.
        /// </summary>
        public void SetItemAttributeValue(XmlNode Item, string AttrName, string Value)
        {
            if (Item.Attributes != null)
            {
                XmlAttribute attribute = Item.Attributes[AttrName];
                if (attribute != null)
                {
                    attribute.Value = Value;
                }
            }
        }

        /// <summary>
        /// With no Item, returns every trigger in the model for the event. With an Item, returns
        /// only the TRIGGER children of its definition. Returns null when the item has no
        /// definition.
        /// </summary>
        public ArrayList GetTriggersList(XmlNode Item, string EventFilter)
        {
            XmlNodeList triggers = null;
            ArrayList result = null;
            if (Item == null)
            {
                triggers = Model.DocumentElement.SelectNodes("//zenrovex:TRIGGER[@EVENT='" + EventFilter + "']", NamespaceManager);
            }
            else
            {
                XmlNode modelNode = GetModelNode(Item);
                if (modelNode != null)
                {
                    triggers = modelNode.SelectNodes("zenrovex:TRIGGER[@EVENT='" + EventFilter + "']", NamespaceManager);
                }
            }
            if (triggers != null)
            {
                result = new ArrayList();
                foreach (XmlNode trigger in triggers)
                {
                    result.Add(trigger);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null unless the item's definition has a MULTIVIEW child.
        /// </summary>
        public MultiviewDef GetMultiviewDefinition(XmlNode Item)
        {
            XmlNode modelNode = GetModelNode(Item);
            if (modelNode != null)
            {
                XmlNode multiview = modelNode.SelectSingleNode("zenrovex:MULTIVIEW", NamespaceManager);
                if (multiview != null)
                {
                    return new MultiviewDef((GeneralManager)Container, multiview);
                }
            }
            return null;
        }

        /// <summary>
        /// A trigger runs only when a parameter exists for its name, has a defined value, and that
        /// value is "YES".
        /// </summary>
        public bool CanRunTrigger(string trigger_name)
        {
            Parameters.BooleanInput parameter = (Parameters.BooleanInput)TriggersConfig[trigger_name];
            return parameter != null && !parameter.IsUndefined && parameter.Value == "YES";
        }

        public Baseline GetBaseline(XmlNode Item)
        {
            DataSource source = GetSource(Item);
            if (source != null)
            {
                return source.Baseline;
            }
            return null;
        }

        /// <summary>
        /// Looks up by owner document first, then by the source part of the node's ID. This second
        /// step resolves nodes from documents that are not bound, such as the IDs of imported
        /// nodes.
        /// </summary>
        public DataSource GetSource(XmlNode Item)
        {
            DataSource source = (DataSource)DatabasesCache[Item.OwnerDocument];
            if (source == null && Item.Attributes["ID"] != null)
            {
                source = GetSourceByID(Item.Attributes["ID"].Value);
            }
            return source;
        }

        /// <summary>
        /// The ID must contain exactly one comma. For example, "42,W1/Net" looks up source
        /// "W1/Net", while an ID with no comma or with more than one gives null.
        /// </summary>
        public DataSource GetSourceByID(string NodeID)
        {
            string[] parts = NodeID.Split(new char[] { ',' });
            if (parts.Length == 2)
            {
                return (DataSource)DatabasesCacheByID[parts[1]];
            }
            return null;
        }

        // set while a trigger-run action commits its changes: they start no trigger again
        [ThreadStatic]
        internal static bool CommittingTrigger;

        /// <summary>
        /// Returns null without running anything while CommittingTrigger is set. Otherwise the
        /// first trigger for the event whose parameter is enabled runs its ACTION with a packet
        /// holding Item, and its result is returned. Any further enabled triggers for the same
        /// event do not run.
        /// </summary>
        public ActionProcess RunTriggers(XmlNode Item, string TriggerName, Hashtable Parameters)
        {
            if (CommittingTrigger)
            {
                return null;
            }
            ArrayList items = new ArrayList();
            items.Add(Item);
            GeneralManager manager = (GeneralManager)Container;
            ToolInterfaces.DataPacket packet = new ToolInterfaces.DataPacket(manager, items);
            ArrayList triggers = GetTriggersList(Item, TriggerName);
            if (triggers != null)
            {
                foreach (XmlNode trigger in triggers)
                {
                    if (CanRunTrigger(DataSource.GetAttrValue(trigger, "NAME")))
                    {
                        return manager.PerformTrigger(DataSource.GetAttrValue(trigger, "ACTION"), Parameters, packet, false);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The user profile keyed by this model's Name holds saved values. When it exists, they are
        /// restored into the current set. When it does not, defaults are built and saved into a new
        /// profile, so the next call restores them.
        /// </summary>
        public Parameters.IParameter[] GetConfigSet(ToolInterfaces.IWorkspace wrk)
        {
            Hashtable profile = (Hashtable)wrk.UserProfileForTools[Name];
            if (profile != null)
            {
                if (ConfigSet == null)
                {
                    InitConfigSet();
                }
                UpdateConfigSet();
                Parameters.ParametersManager.RestoreParameterValue(ConfigSet, profile);
            }
            else
            {
                InitConfigSet();
                UpdateConfigSet();
                profile = new Hashtable();
                Parameters.ParametersManager.BackupParameterValue(ConfigSet, profile);
                wrk.UserProfileForTools[Name] = profile;
            }
            return ConfigSet;
        }

        /// <summary>
        /// Creates a series container named NODENAME + "S", for example "PORTS" for "PORT". This
        /// suffix is what GetModelByName and GetNodeType rely on. It gets NAME "New Series" and a
        /// new ID, and is appended under Parent, which must belong to a known, writable source.
        /// </summary>
        public XmlNode AddSeries(XmlNode Parent, XmlNode Template)
        {
            XmlNode series = null;
            DataSource source = GetSource(Parent);
            if (source != null && !source.ReadOnly)
            {
                string nodeName = DataSource.GetAttrValue(Template, "NODENAME");
                if (!string.IsNullOrEmpty(nodeName))
                {
                    nodeName = nodeName + "S";
                    series = Parent.OwnerDocument.CreateElement(nodeName);
                    XmlAttribute nameAttribute = Parent.OwnerDocument.CreateAttribute("NAME");
                    nameAttribute.Value = "New Series";
                    AppendAttribute(series, nameAttribute);
                    SetID(series);
                    Parent.AppendChild(series);
                    RaiseOnItemAdded(series);
                    source.DataChanged = true;
                }
                return series;
            }
            return null;
        }

        /// <summary>
        /// Creates an item named by the series definition's NODENAME, with its defined attributes.
        /// The attribute named by the INDEX definition's NAME is set to IndexValue, and the ID is
        /// IndexValue + "@" + the series ID, for example "3" and "12,S" give "3@12,S". SetID is not
        /// used, so LASTID does not change, and an existing item with the same index is not checked
        /// for.
        /// </summary>
        public XmlNode AddItemInSeries(XmlNode Series, string IndexValue)
        {
            XmlNode item = null;
            XmlNode indexDef = null;
            DataSource source = GetSource(Series);
            if (source != null && !source.ReadOnly)
            {
                if (Series != null)
                {
                    XmlNode modelNode = GetModelNode(Series);
                    string nodeName = DataSource.GetAttrValue(modelNode, "NODENAME");
                    item = Series.OwnerDocument.CreateElement(nodeName);
                    foreach (XmlNode child in modelNode.ChildNodes)
                    {
                        if (child.Name == "ATTRIBUTE")
                        {
                            AddAttribute(item, child);
                        }
                        else if (child.Name == "INDEX")
                        {
                            indexDef = child;
                        }
                    }
                    XmlAttribute indexAttribute = Series.OwnerDocument.CreateAttribute(DataSource.GetAttrValue(indexDef, "NAME"));
                    indexAttribute.Value = IndexValue;
                    item.Attributes.Append(indexAttribute);
                    string id = IndexValue + "@" + DataSource.GetAttrValue(Series, "ID");
                    XmlAttribute idAttribute = Series.OwnerDocument.CreateAttribute("ID");
                    idAttribute.Value = id;
                    item.Attributes.Append(idAttribute);
                    Series.AppendChild(item);
                    RaiseOnItemAdded(item);
                    source.DataChanged = true;
                }
                return item;
            }
            return null;
        }

        public XmlNode GetItemInSeries(XmlNode Series, string IndexValue)
        {
            string id = IndexValue + "@" + DataSource.GetAttrValue(Series, "ID");
            // An XPath starting with "//" searches the whole document, not only the series, and
            // returns the first element with that ID.
            return Series.SelectSingleNode("//*[@ID='" + id + "']");
        }

        public void RemoveItemFromSeriesByIndex(XmlNode Series, string IndexValue)
        {
            DataSource source = GetSource(Series);
            if (source != null && !source.ReadOnly)
            {
                XmlNode item = GetItemInSeries(Series, IndexValue);
                if (item != null)
                {
                    Series.RemoveChild(item);
                    // Removing an item is reported as an edit of the series, with the series as
                    // both before and after, rather than through OnItemDeleted.
                    RaiseOnItemEdit(Series, Series);
                    source.DataChanged = true;
                }
            }
        }

        public void RemoveItemFromSeries(XmlNode Series, XmlNode Item)
        {
            DataSource source = GetSource(Series);
            if (source != null && !source.ReadOnly && Item != null)
            {
                Series.RemoveChild(Item);
                // Same notification as RemoveItemFromSeriesByIndex: listeners see the series as
                // edited.
                RaiseOnItemEdit(Series, Series);
                source.DataChanged = true;
            }
        }

        /// <summary>
        /// Reads the index of every child from its ID and skips children without one. It sorts the
        /// indexes with the sorter chosen by the INDEX definition's TYPE, then fetches each item by
        /// index. Two children with the same index make the first of them appear twice.
        /// </summary>
        public ArrayList GetAllItemsOrdered(XmlNode Series)
        {
            ArrayList items = new ArrayList();
            ArrayList indexes = new ArrayList();
            if (Series != null)
            {
                foreach (XmlNode child in Series.ChildNodes)
                {
                    string index = GetItemIndex(child);
                    if (index == null)
                    {
                        continue;
                    }
                    indexes.Add(index);
                }
                string indexType = GetIndexDef(Series).Attributes["TYPE"].Value;
                indexes.Sort(Parameters.ParametersManager.GetSorter(indexType));
                foreach (string index in indexes)
                {
                    items.Add(GetItemInSeries(Series, index));
                }
            }
            return items;
        }

        /// <summary>
        /// Reads the model name from an ID of the form "n,workspace/model". For example,
        /// "42,W1/Net" gives "Net". It needs exactly one comma and one slash after it, otherwise it
        /// returns null.
        /// </summary>
        public static string GetItemManagerName(string ItemID)
        {
            string managerName = null;
            if (!string.IsNullOrEmpty(ItemID))
            {
                string[] parts = ItemID.Split(new char[] { ',' });
                if (parts.Length == 2)
                {
                    string[] sourceParts = parts[1].Split(new char[] { '/' });
                    if (sourceParts.Length == 2)
                    {
                        managerName = sourceParts[1];
                    }
                }
            }
            return managerName;
        }

        public static string GetItemManagerName(XmlNode Item)
        {
            string managerName = null;
            if (Item != null)
            {
                managerName = GetItemManagerName(DataSource.GetAttrValue(Item, "ID"));
            }
            return managerName;
        }

        /// <summary>
        /// Builds a path from the first attribute of each element up to the root, separated by
        /// backslashes, with the top element prefixed by two backslashes. For example, "Root"
        /// containing "A" gives \\Root\A. A node with no attributes contributes "?".
        /// </summary>
        public static string GetFullPath(XmlNode Item)
        {
            string name;
            if (Item != null && Item.Attributes != null && Item.Attributes.Count > 0)
            {
                name = Item.Attributes[0].Value;
            }
            else
            {
                name = "?";
            }
            if (Item != null && Item.ParentNode != null && Item.ParentNode.NodeType == XmlNodeType.Element)
            {
                return GetFullPath(Item.ParentNode) + "\\" + name;
            }
            return "\\\\" + name;
        }
    }
}
