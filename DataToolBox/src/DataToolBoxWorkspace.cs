using System;
using System.Collections;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Drawing;
using System.Windows.Forms;

using LogManager;

namespace DataToolBox
{
    public class BaseWorkspaceElement
    {
        #region Protected Objects
        protected bool XmlIsValid   = false;
        protected XmlNode XmlDefinition;

        protected XmlNamespaceManager XmlNamespaces;
        #endregion
        #region Exposed Objects
        // General Information
        public string DefinitionFile;
        public string Location;
        public string Name;
        public string Label;
        public string ContentDescription;
        public string LibraryPath;
        public Image Icon;
        public string IconPath;

        public WorkspaceElementType ElementType;

        public string SourceWorkspacePath;

        #endregion
        #region Private methods

        private XmlDocument ValidateDefinitionFile(string def_file, string namespace_value, string schema_file)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            Exception e = null;
            System.IO.FileNotFoundException SchemaFileNotFoundE = null;
            //CC Загружаем данные из .xml файла definitionfile
            try { xmlDoc.Load(def_file); }
            catch (Exception ex) { e = ex; LogBook.Add(ErrorLevel.Error, "Error occured while loading the XML file "+def_file, null, e.Message); };

            // Building XML Schema
            XmlNamespaces = new XmlNamespaceManager(new NameTable());
            XmlNamespaces.AddNamespace(string.Empty, namespace_value);
            XmlNamespaces.AddNamespace("zenrovex", namespace_value);
            schemaSet = new XmlSchemaSet();
            // First load schema
            ValidationEventHandler eventHandler = new ValidationEventHandler(this.XsdValidationEventHandler);
            try { schemaSet.Add(namespace_value, Application.StartupPath + schema_file); }
            catch (System.IO.FileNotFoundException notFound)
            {
                SchemaFileNotFoundE = notFound;
                LogBook.Add(ErrorLevel.Error, "The following schema (XSD) is missing in the application directory :\n" + SchemaFileNotFoundE.FileName,
                null, "Some elements may not be loaded properly. Be sure the schema files are present in the application folder and ZENROVEX has sufficient privileges to load them.\n" +
                     "If you can't recover them, re-install ZENROVEX this will not change your project data.");
            };
            
            schemaSet.Compile();
            xmlDoc.Schemas = schemaSet;
            XmlIsValid = true;
            //CC Проверка xmlDoc на соответствие xsd файлу
            try { xmlDoc.Validate(eventHandler); }
            catch (InvalidOperationException) { XmlIsValid = false; }
            if (XmlIsValid)
                return xmlDoc;
            else
                return null;
        }

        // This method is called during the parsing of the XML file
        // This is done once when the element is created from an XSI-compatible XML file.
        private void XsdValidationEventHandler(object sender, ValidationEventArgs e)
        {
            XmlIsValid = false;
            switch (e.Severity)
            {
                case XmlSeverityType.Error:
                    LogBook.Add(ErrorLevel.Error, DefinitionFile +" : Not compliant with schema. Error is : " + e.Message);
                    break;
                case XmlSeverityType.Warning:
                    LogBook.Add(ErrorLevel.Warning, DefinitionFile + " : Not compliant with schema. Error is : " + e.Message);
                    break;
                default:
                    break;
            }
        }

        private string AbsoluteToRelativePath(string p)
        {
            if (p != null && p.StartsWith(SourceWorkspacePath))
            {
                // Remove the path of the workspace in order to make it relative.
                return String.Copy(p).Substring(SourceWorkspacePath.Length);
            }
            else
                return p;
        }

        private string RelativeToAbsolutePath(string p)
        {
            // Add a prefix to the path if it's not rooted.
            if (p != null && !Path.IsPathRooted(p))
                return SourceWorkspacePath + p;
            else
                return p;
        }

        #endregion
        #region Public methods, and properties
        public bool IsRepositoryElement
        {
            get
            {
                string repo_path = WorkspaceDef.WorkspaceRepositoryPath;
                return ((Location + DefinitionFile).StartsWith(repo_path));
            }
        }
        public bool IsValid
        {
            get { return XmlIsValid; }
        }

        /// <summary>
        /// This constructor covers all automatic loading of elements from XML files
        /// </summary>
        /// <param name="src_path">Workspace folder for relative path mapping</param>
        /// <param name="t">read-only type</param>
        /// <param name="def_file">Complete path of the definition file</param>
        public BaseWorkspaceElement(string src_path, WorkspaceElementType t, string def_file)
        {
            string SchemaFile = null;
            string NameSpaceURL = null;
            FileInfo f = new FileInfo(def_file);
            SourceWorkspacePath = src_path;
            switch (t)
            {
                case WorkspaceElementType.Database:
                    //CC Разбираемая структура данных
                    NameSpaceURL = "http://www.workspace-schemas.example/models";
                    SchemaFile = "\\MODELS.xsd"; 
                    break;
                case WorkspaceElementType.Renderer:
                    //CC Подключаемые модули визуализации
                    NameSpaceURL = "http://www.workspace-schemas.example/renderers";
                    SchemaFile = "\\RENDERERS.xsd"; 
                    break;
                case WorkspaceElementType.Tool:
                    //CC Плагины
                    NameSpaceURL = "http://www.workspace-schemas.example/tools";
                    SchemaFile = "\\TOOLS.xsd";
                    break;
                default:
                    break;
            }

            ElementType = t;
            DefinitionFile = f.Name;
            Location = f.Directory.FullName + "\\";
            XmlIsValid = false;
            XmlDocument def = ValidateDefinitionFile(def_file, NameSpaceURL, SchemaFile);
            //CC Валидация файла данных
            if (def != null)
                LoadDefinition(def.DocumentElement);                        
        }

        /// <summary>
        /// This constructor is used to build elements in memory that are not tool or renderer items.
        /// </summary>
        public BaseWorkspaceElement()
        {
            XmlIsValid = false;//CC По умолчанию, если не задан класс - тогда файл не валидный
        }

        public void LoadDefinition(XmlNode def)
        {
            string IconFileName = null;
            string iconFile;
            XmlDefinition = def;
            switch (ElementType)
            {
                case WorkspaceElementType.Database:
                    IconFileName = "database";
                    break;
                case WorkspaceElementType.Renderer:
                    IconFileName = "renderer";
                    break;
                case WorkspaceElementType.Tool:
                    IconFileName = "tool";
                    break;
            }

            Name = DataSource.GetAttrValue(def, "NAME");
            string label = DataSource.GetAttrValue(def, "LABEL");
            Label = label;
            if (String.IsNullOrEmpty(label))
                Label = Name; // default value

            // Loads the default description from XML
            XmlNode desc = def.SelectSingleNode("zenrovex:DESC", XmlNamespaces);
            if (desc != null)
                ContentDescription = desc.InnerText;

            // 1. LOAD DLL PATH
            string pth;
            pth = DataSource.GetAttrValue(def, "PATH");
            LibraryPath = pth;
            if (pth != null)
            {
                if (!Path.IsPathRooted(pth))
                    pth = SourceWorkspacePath + pth;
                LibraryPath = pth;
            }

            // 2. LOAD DEFAULT IMAGE RESOURCE
            var resources = new System.Resources.ResourceManager("DataToolBox.Icons", System.Reflection.Assembly.GetExecutingAssembly());
            string pth2 = DataSource.GetAttrValue(def, "ICON"); // Note: this returns null if attribute "ICON" does not exist.
            IconPath = pth2;
            if (pth2 != null)
            {
                if (!Path.IsPathRooted(pth2))
                    pth2 = SourceWorkspacePath + pth2;
                IconPath = pth2;
            }

            // 3. Load instance icon if not null
            iconFile = IconPath;
            if (iconFile != null && File.Exists(iconFile))
                Icon = Image.FromFile(IconPath.Replace('\\', Path.DirectorySeparatorChar));
            else
                Icon = (Image)resources.GetObject(IconFileName);
        }

        public void CopyToRepository(string category, LogManager.ILogbookWriter log)
        {
            string RepositoryFolder = null;
            XmlDocument doc = new XmlDocument();
            doc.Load(Location + DefinitionFile);
            switch (ElementType)
            {
                case WorkspaceElementType.Database:
                    RepositoryFolder = category + "Models"; break;
                case WorkspaceElementType.Renderer:
                    RepositoryFolder = category + "Renderers"; break;
                case WorkspaceElementType.Tool:
                    RepositoryFolder = category + "Tools"; break;
            }
            RepositoryFolder = RepositoryFolder + "\\";
            if (XmlIsValid)
            {
                // Manage Icon Copy
                if (IconPath != null)
                {
                    if (File.Exists(IconPath))
                    {
                        FileInfo fc = new FileInfo(IconPath);
                        string ToFile = category + "Bitmaps\\" + fc.Name;
                        File.Copy(IconPath, ToFile, true);
                        log.WriteInfo("Copying Icon file " + IconPath);
                        //if it is a local entry, convert to relative path
                        doc.DocumentElement.Attributes["ICON"].Value = AbsoluteToRelativePath(ToFile); // use original path
                    }
                    else
                        log.WriteWarning("Can't copy Icon file " + IconPath + ". File not found.");
                }
                // Manage Library copy
                if (LibraryPath != null)
                {
                    if (File.Exists(LibraryPath))
                    {
                        FileInfo f = new FileInfo(LibraryPath);
                        string ToFile = RepositoryFolder + f.Name;
                        File.Copy(LibraryPath, ToFile, true);
                        log.WriteInfo("Copying DLL file " + LibraryPath);
                        //if it is a local entry, convert to relative path
                        doc.DocumentElement.Attributes["PATH"].Value = AbsoluteToRelativePath(ToFile); // use original path
                    }
                    else
                        log.WriteWarning("Can't copy DLL file " + LibraryPath + ". File not found.");
                }
                // Manage Schema copy
                log.WriteInfo("Saving new definition file to " + RepositoryFolder);
                doc.Save(RepositoryFolder + DefinitionFile);
            }
        }
        #endregion
    }

    /// <summary>
    /// This objects contains all the rules to select 
    /// elements from a Workspace folder.
    /// </summary>
    /// <remarks>
    /// All paths are stored as relative paths from the current 
    /// execution folder of ZENROVEX.
    /// </remarks>
    public class ElementSelection
    {
        public string WorkspacePath;
        public string Path;
        public ElementSelectionRule Rule;
        public ArrayList RuleSettings; // All references to files to be added, or ignored : must be XRDs or XTLs or XMLs

        /// <summary>
        /// This constructor builds a representation of a models, renderers, or tools folder.
        /// </summary>
        /// <param name="p">The path of the folder relative to the workspace root folder.</param>
        public ElementSelection(string p)
        {
            DirectoryInfo d = new DirectoryInfo(p);
            RuleSettings = new ArrayList();
            WorkspacePath = d.Parent.FullName + "\\";
            Rule = ElementSelectionRule.AddAllThenIgnore;
            Path = d.Name;            
        }
        /// <summary>
        /// This constructor is used for all tool, renderer, and model library default settings.
        /// </summary>
        public ElementSelection()
        {
            RuleSettings = new ArrayList();
            WorkspacePath = WorkspaceDef.WorkspaceDirectory;
            Rule = ElementSelectionRule.IgnoreAll;
        }

        /// <summary>
        /// Saves the current object as a child node of the given parent node
        /// </summary>
        /// <param name="node_name">Name of the node to create</param>
        /// <param name="ParentNode">Node that receives the new node</param>
        public void SaveToXML(string node_name, XmlNode ParentNode)
        {
            XmlNode element;
            // 1/ Options
            string option = null;
            // 2/ Selections
            // 3/ Save options and selections to new file
            XmlDocument doc = ParentNode.OwnerDocument;

            if (Rule != ElementSelectionRule.IgnoreAll)
            {
                element = doc.CreateElement(node_name, "http://www.workspace-schemas.example/workspaces");
                XmlAttribute path = doc.CreateAttribute("PATH"); path.Value = Path; element.Attributes.Append(path);
                XmlAttribute wrk_path = doc.CreateAttribute("WORKSPACEPATH"); wrk_path.Value = WorkspaceDef.AbsoluteToRelativePath(WorkspacePath);
                element.Attributes.Append(wrk_path);

                // Save all selection options
                XmlAttribute option_attr = doc.CreateAttribute("RULE");
                switch (Rule)
                {
                    case ElementSelectionRule.AddAllThenIgnore:
                        option_attr.Value = "AddAllThenIgnore";
                        option = "IGNORE";
                        break;
                    case ElementSelectionRule.IgnoreAllThenAdd:
                        option_attr.Value = "IgnoreAllThenAdd";
                        option = "ADD";
                        break;
                }
                element.Attributes.Append(option_attr);

                foreach (string rf in RuleSettings)
                {
                    XmlNode element_2 = doc.CreateElement(option, "http://www.workspace-schemas.example/workspaces");
                    FileInfo f = new FileInfo(rf);
                    element_2.InnerText = f.Name;
                    element.AppendChild(element_2);
                }
                ParentNode.AppendChild(element);
            }
        }

        /// <summary>
        /// This function is responsible for retrieving the files in the 
        /// element directory according to the rules of the object.
        /// </summary>
        public BaseWorkspaceElement[] GetListOfElements(WorkspaceElementType t)
        {
            BaseWorkspaceElement[] allElements = null;
            // 1/ Get all elements for a specific type (use the tool directory path because it's always the most correct
            // directory.
            string extension = null;
            switch (t)
            {
                case WorkspaceElementType.Database:
                    extension = "xml"; break;
                case WorkspaceElementType.Renderer:
                    extension = "xrd"; break;
                case WorkspaceElementType.Tool:
                    extension = "xtl"; break;
            }

            if (Rule == ElementSelectionRule.IgnoreAll)
                return null;


            if (!Directory.Exists(WorkspacePath+Path))
                return null;

            string[] uncheck_files = Directory.GetFiles(WorkspacePath+Path, "*." + extension);
            if (uncheck_files != null)
                for (int j = 0; j < uncheck_files.Length; j++)
                {

                    int g;
                    // Built with the separator the rule lists are written with, whatever the system's own.
                    string cur_file = WorkspacePath + Path + "\\" + new FileInfo(uncheck_files[j]).Name;
                    if ((Rule == ElementSelectionRule.AddAllThenIgnore && !RuleSettings.Contains(cur_file)) || // if list of files NOT to consider, and file is not in this list,                    
                        (Rule == ElementSelectionRule.IgnoreAllThenAdd && RuleSettings.Contains(cur_file)))  // if list of files TO consider, and file is in this list
                    {
                        BaseWorkspaceElement em = new BaseWorkspaceElement(WorkspacePath, t, cur_file);
                        if (em != null && em.IsValid)
                        {
                            if (allElements != null)
                            {
                                g = allElements.Length;
                                Array.Resize(ref allElements, g + 1);
                            }
                            else
                            {
                                g = 0;
                                allElements = new BaseWorkspaceElement[1];
                            }
                            allElements[g] = em;
                        }
                    }
                }
            return allElements;
        }
     
    }

    /// <summary>
    /// This class is a temporary structure
    /// of the whole settings that decides which 
    /// tools, renderers, and models may be loaded
    /// from the current workspace directory.
    /// </summary>
    class TemplateSelection
    {
        public ElementSelection Models;
        public ElementSelection Renderers;
        public ElementSelection Tools;
        public string WorkspaceDefinitionFile;

        public TemplateSelection(WorkspaceDef w)
        {
            Models = new ElementSelection("Models") { Rule = ElementSelectionRule.IgnoreAll, WorkspacePath = w.RootPath };
            Renderers = new ElementSelection("Renderers") { Rule = ElementSelectionRule.IgnoreAll, WorkspacePath = w.RootPath };
            Tools = new ElementSelection("Tools") { Rule = ElementSelectionRule.IgnoreAll, WorkspacePath = w.RootPath };
            WorkspaceDefinitionFile = w.WorkspaceFile;
        }
    }
}
