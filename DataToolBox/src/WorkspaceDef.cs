/*
 * Holds a workspace definition: the project, model, tool, renderer, report and type paths plus
 * display settings. It reads them from an .xws XML file, validates that file against
 * WORKSPACES.xsd in the startup folder, and writes changes back. The static WorkspaceDirectory is
 * the base that RelativeToAbsolutePath and AbsoluteToRelativePath work from, and reading a
 * workspace file moves it to that file's folder. ReadTemplateFile and SaveNewWorkspaceFile put it
 * back afterwards. Models, tools and renderers are kept as ElementSelection rules over folders,
 * which GetListOfElements and AddTemplateSelections turn into element objects. Static members also
 * hold the system logbook, the logger and the shared managers.
 */
using System;
using System.Drawing;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;

using ToolInterfaces;
using LogManager;

namespace DataToolBox
{
	/// <summary>
	/// Description of a ZENROVEX Workspace.
	/// </summary>
	public class WorkspaceDef : ICloneable
	{
		/// It is a static element in the workspace
		public static string WorkspaceDirectory;

        /// Project that should be activated when the workspace opens
        public static string WorkingProjectPath;
		
		/// <summary>
		/// Document loaded by a read, or built by SaveNewWorkspaceFile. SaveWorkspaceFile edits it
		/// and writes it to File, so nodes that saving does not touch are kept as they were read.
		/// </summary>
		private XmlDocument FileData;
		private string File;

		private XmlSchemaSet Schemas;
		private XmlNamespaceManager NamespaceManager;
		private ValidationEventHandler myXMLValidationHandler;
		/// <summary>
		/// Cleared by the schema handler on any error or warning and by load failures.
		/// WrkspcIsValid is set true only when this is still true at the end of a read or of
		/// CheckPaths.
		/// </summary>
		private bool XmlIsValid;
		/// <summary>
		/// GetListOfElements returns these arrays when they are not null instead of scanning
		/// folders.
		/// </summary>
		private BaseWorkspaceElement[] ListOfModels;
		private BaseWorkspaceElement[] ListOfTools;
		private BaseWorkspaceElement[] ListOfRenderers;

		/// Set to true iff the workspace contains a valid set of data
		private bool WrkspcIsValid;
		
		// Members below must be stored in the definition file

		/// Path to which all other paths are relative to. Usually this is the workspace definition
		/// file path. This member is not stored and is intentionnaly public.
		public string RootPath;

		/// Path to project area. Project data are stored there and not repository (or blueline repository)
		public string ProjectPath;
		
		/// List of Projects in the workspace
		public ArrayList ProjectsDataPath;
		
		/// List of Models in the workspace
		public ArrayList ModelsPath;
		
		/// List of Tools in the workspace
		public ArrayList ToolsPath;
		
		/// List of Renderers in the workspace
		public ArrayList RenderersPath;
		
		/// List of Reports in the workspace
		public ArrayList ReportsPath;
		
		/// List of Types in the workspace
		public ArrayList TypesPath;
        
        /// Definition identifier
        public string ID;
		
		/// Name of the workspace definition
		public string Name;
		
		/// About text or help for workspace
		public string AboutText;

		/// workspace definition author
		public string Author;

		/// Workspace icon
		public Image Icon;

		/// Workspace help file
        public string HelpFile;
				
		/// An opening splash screen with the image content is displayed when the workspace is loaded ?
		public bool ShowSplashScreen;

		/// Locks the workspace definition means you cannot edit and save it
		public bool Locked;
		
		/// SplashScreen duration
		public int SplashScreenDuration;

		/// Image file of the Splash screen image
        public string SplashScreenBitmap;

		/// Appearance of the background image
		public ImageLayout BgLayout;

		/// Background picture file path
        public string BgImage;

		/// The workspace definition that must be loaded for reference. By default there is none.
        public string BaselineName;
		
		/// <summary>
		/// Workspace folders other than this one that selections draw elements from. They are
		/// filled while reading and by AddTemplateSelections, each path only once, and
		/// UpdateXReferences visits each of them.
		/// </summary>
		public ArrayList ReferencedWorkspaces;
		
		/// System-wide Logbook instance
		public static LogBook SystemLogbook;
		
		/// System-wide Logbook Writer instance
		public static ILogbookWriter SystemLogger;
		
		/// System-wide DataManager instance
		public static IDataManager DataManager;

		/// System-wide Workspace Manager Instance
		public static IWorkspace Workspace;
		
		/// Path to workspace repository as specified in Windows Registry
		public static string WorkspaceRepositoryPath {
			get {
				// The registry is read on every access. A missing key or subkey gives null.
				Microsoft.Win32.RegistryKey mmr_base = Microsoft.Win32.Registry.CurrentUser.OpenSubKey ("Software\\ZENROVEX", true);
				if (mmr_base != null) {
					Microsoft.Win32.RegistryKey mmr_wkspcrepos = mmr_base.OpenSubKey ("WorkspaceRepository", true);
					if (mmr_wkspcrepos != null) {
						// A trailing backslash is added so callers can append names directly, for
						// example C:\Repo becomes C:\Repo\.
						string wsr = (string) mmr_wkspcrepos.GetValue(null);
						if (! wsr.EndsWith("\\"))
							wsr += '\\';
						return wsr;
					}
				}
				return null;
			}
		}

		public string WorkspaceFile {
			get {
				return File;
			}
		}

		public Image WorkspaceIcon {
			get {
				return Icon;
			}
		}
		
		/// <summary>
		/// True after a read or CheckPaths that finishes with valid XML, or after the folder
		/// constructor ends without reading a file.
		/// </summary>
		public bool IsValid {
			get {
				return WrkspcIsValid;
			}
		}
		
		/// Handler for schema validation events.
		private void XsdValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
		{
			// Warnings invalidate the definition just as errors do. Both are logged at their own
			// level.
			XmlIsValid = false;
			switch (e.Severity) {
			case XmlSeverityType.Error :
				LogBook.Add (ErrorLevel.Error, e.Message);
				break;
			case XmlSeverityType.Warning :
				LogBook.Add (ErrorLevel.Warning, e.Message);
				break;
			}
		}
		
		/// <summary>
		/// Turns a MODELS, TOOLS or RENDERERS SELECTION node into an ElementSelection and appends
		/// it to list. A relative WORKSPACEPATH is joined to WorkspaceDirectory and given a
		/// trailing backslash, so ..\Base with C:\W\ becomes C:\W\..\Base\. A missing folder or an
		/// unknown RULE throws, and both readers catch this.
		/// </summary>
		private void BuildElementSelection (XmlNode n, ArrayList list)
		{
			string norm_path;

		    ElementSelection sel = new ElementSelection ();
		    string sub_w_path = n.Attributes["WORKSPACEPATH"].Value;
            if (sub_w_path != null && ! Path.IsPathRooted(sub_w_path))
            {
				norm_path = WorkspaceDirectory + sub_w_path;
            }
            else {
                norm_path = sub_w_path;
            }
		    sel.WorkspacePath = norm_path;
			if (! norm_path.EndsWith("\\"))
				sel.WorkspacePath += '\\';
			
			// PATH stays relative to the workspace path, and the folder is checked as the two
			// joined.
			string s_path = n.Attributes["PATH"].Value;
			sel.Path = s_path;
			string all_path = sel.WorkspacePath + s_path;
			if (! Directory.Exists (all_path))
				throw new Exception ("Your workspace definition file refers to an invalid 'Models' directory : "+ all_path);
			
			string wrule = n.Attributes["RULE"].Value;
			if (wrule == "AddAllThenIgnore") {
				sel.Rule = ElementSelectionRule.AddAllThenIgnore;
				
				// IGNORE or ADD entries are stored as workspace path, path, backslash and file
				// name. This is the same form RepositoryBrowser gives its leaf nodes, so the
				// entries compare equal.
				foreach (XmlNode node in n.ChildNodes)
					if (node.Name == "IGNORE")
						sel.RuleSettings.Add (sel.WorkspacePath+sel.Path+"\\"+node.InnerText);
				
				list.Add (sel);
			}
			else if (wrule == "IgnoreAllThenAdd") {
				sel.Rule = ElementSelectionRule.IgnoreAllThenAdd;

				foreach (XmlNode node in n.ChildNodes)
					if (node.Name == "ADD")
						sel.RuleSettings.Add (sel.WorkspacePath+sel.Path+"\\"+node.InnerText);
				
				list.Add (sel);
			}
            else {
                throw new Exception("Invalid selection rule '" + wrule+ "' found for path "+ sel.Path+
                    ". No elements will be loaded from this location.");
            }
			
			// Only selections outside the current workspace are recorded as references, each
			// folder once.
			if (sel.WorkspacePath != WorkspaceDef.WorkspaceDirectory) {
				if (! ReferencedWorkspaces.Contains (sel.WorkspacePath))
					ReferencedWorkspaces.Add (sel.WorkspacePath);
			}
		}

		/// <summary>
		/// If list already has a selection for the same folder (workspace path plus path), that
		/// object takes over sel's rule and settings and stays in the list. Otherwise sel itself is
		/// appended. Either way, the method returns the elements the resulting selection lists for
		/// type t.
		/// </summary>
		private BaseWorkspaceElement[] AddElementSelection (WorkspaceElementType t, ArrayList list, ElementSelection sel)
		{
			foreach (ElementSelection mms in list)
				if (mms.WorkspacePath+mms.Path == sel.WorkspacePath+sel.Path) {
					mms.Rule = sel.Rule;
					mms.RuleSettings.Clear ();
					mms.RuleSettings.AddRange (sel.RuleSettings);
					return mms.GetListOfElements (t);
				}
			list.Add (sel);
			return sel.GetListOfElements (t);
		}

		/// Sets up the system-wide logbook and its writer, if not done yet
		public static void StartSystemLogbook ()
		{
            // Only the first call creates the logbook and the writer, so every constructor can
            // call this freely.
            if (SystemLogbook == null)
            {
                SystemLogbook = new LogBook();
				SystemLogbook.Name = "System Logbook";
				SystemLogbook.Logger = "ZENROVEX";
				SystemLogbook.Levels = 255;
                // The log is written to system.log beside the executable.
                SystemLogbook.AttachToFile(Application.StartupPath + "\\system.log");
				SystemLogbook.Activate();
            }
			
			if (SystemLogger == null) {
				LogbookWriter writer = new LogbookWriter ();
				writer.Author = "ZENROVEX";
				SystemLogger = writer;
			}
		}

		/// <summary>
		/// A null InitDir gives an empty definition that is already valid and waits for
		/// ReadWorkspaceFile. An existing folder gets default subfolder paths, then reads its .xws
		/// file when there is exactly one. A missing folder is reported and the definition stays
		/// invalid.
		/// </summary>
		public WorkspaceDef (string InitDir)
		{
			StartSystemLogbook ();

			ReferencedWorkspaces = new ArrayList ();
			FileData = new XmlDocument ();
			ProjectsDataPath = new ArrayList ();
			ToolsPath = new ArrayList ();
			RenderersPath = new ArrayList ();
			ReportsPath = new ArrayList ();
			TypesPath = new ArrayList ();
            ModelsPath = new ArrayList();
			WrkspcIsValid = false;
			Locked = false;

			myXMLValidationHandler = new ValidationEventHandler(XsdValidationEventHandler);
			NamespaceManager = new XmlNamespaceManager(new NameTable());
			NamespaceManager.AddNamespace(string.Empty, "http://www.workspace-schemas.example/workspaces");
			NamespaceManager.AddNamespace ("zenrovex", "http://www.workspace-schemas.example/workspaces");
			Schemas = new XmlSchemaSet ();
			// Compile in the finally block runs even when the schema file is missing, before the
			// catch returns. That early return leaves WrkspcIsValid false and the path lists
			// empty.
			try {
				Schemas.Add ("http://www.workspace-schemas.example/workspaces", @Application.StartupPath+"\\WORKSPACES.xsd");
			}
			catch (FileNotFoundException fnf) {
				SystemLogger.ShowError ("The following schema (XSD) is missing : "+ fnf.FileName);
				return;
			}
			finally {
				Schemas.Compile ();
			}
			
			if (InitDir == null) {
				WrkspcIsValid = true;
			}
            else if (Directory.Exists(InitDir))
            {
                DirectoryInfo di = new DirectoryInfo(InitDir);
                Name = string.Copy(di.Name);

                // defaults
                AboutText = "No description";
                HelpFile = null;
                ID = null;
                Icon = null;
                Author = null;
                ShowSplashScreen = false;
				SplashScreenBitmap = null;
				SplashScreenDuration = 0;
				
				BgLayout = ImageLayout.Tile;
				BgImage = null;
				
				// Setting the shared static here makes every instance resolve relative paths
				// against this folder from now on.
				WorkspaceDirectory = string.Copy (InitDir);
                if (! WorkspaceDirectory.EndsWith("\\"))
                    WorkspaceDirectory += '\\';
                
				RootPath = WorkspaceDirectory;
				
				string p;
				// Default folders are fixed names under the workspace folder, for example C:\W\
				// gives C:\W\Project, C:\W\Models, C:\W\Tools and so on.
				p = "Project";
				if (p != null && ! Path.IsPathRooted(p))
				{
					ProjectPath = WorkspaceDirectory + p;
                }
                else
                {
                    ProjectPath = p;
                }
				// The default project has no baseline.
				ProjectsDataPath.Add (new ProjectHandler (ProjectPath, null));
				
				p = "Models";
				if (p != null && ! Path.IsPathRooted(p))
				{
					ModelsPath.Add (new ElementSelection(WorkspaceDirectory + p));
                }
                else
                {
                    ModelsPath.Add(new ElementSelection(p));
                }
				
				p = "Tools";
				if (p != null && ! Path.IsPathRooted(p))
                {
					ToolsPath.Add (new ElementSelection(WorkspaceDirectory + p));
                }
                else
                {
                    ToolsPath.Add(new ElementSelection(p));
                }

				p = "Renderers";
				if (p != null && ! Path.IsPathRooted(p))
				{
					RenderersPath.Add(new ElementSelection(WorkspaceDirectory + p));
                }
                else
                {
                    RenderersPath.Add(new ElementSelection(p));
                }

				p = "Reports";
				if (p != null && ! Path.IsPathRooted(p))
				{
					ReportsPath.Add(WorkspaceDirectory + p);
                }
                else
                {
                    ReportsPath.Add(p);
                }
				
				p = "Types";
				if (p != null && ! Path.IsPathRooted(p))
				{
					TypesPath.Add (WorkspaceDirectory + p);
                }
                else
                {
                    TypesPath.Add(p);
                }
				
                // With zero or several .xws files the defaults stand and the workspace counts as
                // valid. With exactly one, ReadWorkspaceFile replaces the defaults and decides
                // validity.
                string[] s_file = Directory.GetFiles(InitDir, "*.xws");
                if (s_file.Length == 1)
                {
					ReadWorkspaceFile(s_file[0]);
				}
				else
					WrkspcIsValid = true;
			}
			else {
				SystemLogger.ShowError ("Workspace '"+InitDir+"' not found.");
			}
		}
		
		/// <summary>
		/// Uses the current static WorkspaceDirectory instead of a folder argument, and ignores a
		/// missing schema. WrkspcIsValid stays false until a read or CheckPaths succeeds.
		/// </summary>
		public WorkspaceDef ()
		{
			FileData = new XmlDocument ();
			ReferencedWorkspaces = new ArrayList ();
			ProjectsDataPath = new ArrayList ();
			ToolsPath = new ArrayList ();
			RenderersPath = new ArrayList ();
			ReportsPath = new ArrayList ();
			TypesPath = new ArrayList ();
            ModelsPath = new ArrayList();
			WrkspcIsValid = false;
			Locked = false;
			
			myXMLValidationHandler = new ValidationEventHandler(XsdValidationEventHandler);
			NamespaceManager = new XmlNamespaceManager(new NameTable());
			NamespaceManager.AddNamespace(string.Empty, "http://www.workspace-schemas.example/workspaces");
			NamespaceManager.AddNamespace ("zenrovex", "http://www.workspace-schemas.example/workspaces");
			Schemas = new XmlSchemaSet ();
			try {
				Schemas.Add ("http://www.workspace-schemas.example/workspaces", @Application.StartupPath+"\\WORKSPACES.xsd");
			}
			catch (FileNotFoundException) {
			}
			finally {
				Schemas.Compile ();
			}

			// When WorkspaceDirectory is unset or missing, every path list stays empty.
			if (Directory.Exists(WorkspaceDirectory))
			{
                // defaults
                AboutText = "No description";
                HelpFile = null;
                ID = null;
                Icon = null;
                Author = null;
				ShowSplashScreen = false;
				SplashScreenBitmap = null;
				SplashScreenDuration = 0;
				
				BgLayout = ImageLayout.Tile;
				BgImage = null;
				
				RootPath = WorkspaceDirectory;
				
				string p;
				p = "Project";
				if (p != null && ! Path.IsPathRooted(p))
				{
					ProjectsDataPath.Add (new ProjectHandler (WorkspaceDirectory + p, null));
                }
                else
                {
                    ProjectsDataPath.Add(new ProjectHandler(p, null));
                }
				
				p = "Models";
				if (p != null && ! Path.IsPathRooted(p))
				{
					ModelsPath.Add (new ElementSelection(WorkspaceDirectory + p));
                }
                else
                {
                    ModelsPath.Add(new ElementSelection(p));
                }
				
				p = "Tools";
				if (p != null && ! Path.IsPathRooted(p))
                {
					ToolsPath.Add (new ElementSelection(WorkspaceDirectory + p));
                }
                else
                {
                    ToolsPath.Add(new ElementSelection(p));
                }

				p = "Renderers";
				if (p != null && ! Path.IsPathRooted(p))
				{
					RenderersPath.Add(new ElementSelection(WorkspaceDirectory + p));
                }
                else
                {
                    RenderersPath.Add(new ElementSelection(p));
                }

				p = "Reports";
				if (p != null && ! Path.IsPathRooted(p))
				{
					ReportsPath.Add (WorkspaceDirectory + p);
                }
                else
                {
                    ReportsPath.Add(p);
                }
				
				p = "Types";
				if (p != null && ! Path.IsPathRooted(p))
				{
					TypesPath.Add (WorkspaceDirectory + p);
                }
                else
                {
                    TypesPath.Add(p);
                }
			}
		}

		/// <summary>
		/// The copy is rebuilt by reading File again, so edits not yet saved are not copied. The
		/// read also resets the static WorkspaceDirectory to File's folder.
		/// </summary>
		public virtual object Clone ()
		{
			WorkspaceDef copy = new WorkspaceDef ();
			copy.ReadWorkspaceFile (File, true);
			return copy;
		}

        /// <summary>
        /// not_quiet only decides whether problems are shown or logged. The resulting state is the
        /// same either way.
        /// </summary>
        public void ReadWorkspaceFile(string WrkSpcFile, bool not_quiet)
        {
            // Any step below that fails leaves WrkspcIsValid false, because it is only set at the
            // very end.
            XmlIsValid = true;
            WrkspcIsValid = false;
            Locked = false;
            
            if (! System.IO.File.Exists (WrkSpcFile))
            {
				if (not_quiet)
					SystemLogger.ShowError ("Workspace definition file not found : " + WrkSpcFile);
            }
            else
			{
				// A relative file name is resolved against the startup folder, not the current
				// directory.
				if (! Path.IsPathRooted(WrkSpcFile))
					File = Application.StartupPath + "\\" + WrkSpcFile;
				else
					File = WrkSpcFile;
				
				FileInfo fi = new FileInfo (File);
				FileData.PreserveWhitespace = false;
				try
				{
                    FileData.Load (File);
				}
				catch (XmlException dommage) {
					if (not_quiet)
						SystemLogger.ShowError ("Invalid Workspace Definition. Not a valid XML document :\n"+dommage.Message);
					XmlIsValid = false;
				}
				if (XmlIsValid) 
				{
					// Validate reports through the handler, which clears XmlIsValid. An
					// InvalidOperationException from Validate is treated like a parse failure.
					FileData.Schemas = Schemas;
                    try
                    {
                        FileData.Validate (myXMLValidationHandler);
                    }
                    catch (InvalidOperationException e)
                    {
                        if (not_quiet)
                            SystemLogger.ShowError ("Invalid Workspace Definition. Not a valid XML document :\n"+e.Message);
                        XmlIsValid = false;
                    }
				}
				if (XmlIsValid) 
				{
                    char[] wc = new char[] {' ', '\t', '\n', '\r'};
                    if (FileData.DocumentElement != null)
                    {
                        // The root must be WORKSPACE with a NAME attribute. Otherwise nothing
                        // below is read and the workspace stays invalid.
                        if (FileData.DocumentElement.Name != "WORKSPACE")
                        {
                            if (not_quiet)
                                SystemLogger.ShowError ("Invalid Workspace Definition. No WORKSPACE element.");
                        }
                        else if (FileData.DocumentElement.Attributes["NAME"] != null)
                        {
                            Name = FileData.DocumentElement.Attributes["NAME"].Value;
                            // LOCK locks the definition whatever its value, and SaveWorkspaceFile
                            // then writes nothing.
                            if (FileData.DocumentElement.Attributes["LOCK"] != null)
                            {
                                this.Locked = true;
                                if (not_quiet)
                                    SystemLogger.WriteWarning ("Workspace " + Name + " is locked by its definition");
                            }
                            // RootPath and the static WorkspaceDirectory become the file's folder
                            // with a trailing backslash, so every relative entry below resolves
                            // against it.
                            string dir = string.Copy(fi.DirectoryName)+'\\';
                            RootPath = dir;
                            WorkspaceDirectory = dir;
                            
                            // The lists are cleared so the constructor's defaults give way to what
                            // the file declares. CheckPaths can add defaults back to lists that
                            // end up empty.
                            ProjectsDataPath.Clear();
                            ProjectPath = null;
                            ModelsPath.Clear();
                            ToolsPath.Clear();
                            RenderersPath.Clear();
                            ReportsPath.Clear();
                            TypesPath.Clear();
                            ReferencedWorkspaces.Clear();

                            foreach (XmlNode node in FileData.DocumentElement.ChildNodes)
                            {
                                // Each child's text, trimmed of spaces, tabs and line breaks, is
                                // taken as a path or value. Elements with other names are ignored.
                                string p = node.InnerText.Trim(wc);
                                switch (node.Name)
                                {
                                case "MODELSPATH":
                                    {
									// A path entry is kept only when its folder exists. A missing
									// folder is warned about and skipped, and the workspace does
									// not become invalid.
									string m = RelativeToAbsolutePath(p);
									if (Directory.Exists (m))
                                    	ModelsPath.Add (new ElementSelection (m));
									else {
										if (not_quiet)
											SystemLogger.ShowWarning ("Your workspace refers to an invalid 'Models' directory : "+m);
 									}
                                    break;
                                    }
								case "MODELSSELECTION":
									{
									try {
										// A selection failure is only a warning. Nothing is
										// appended when BuildElementSelection throws before
										// list.Add, as it does for a missing folder or an unknown
										// rule.
										BuildElementSelection (node, ModelsPath);
									}
									catch (Exception e) { 
										if (not_quiet)
											SystemLogger.ShowWarning (e.Message);
									}
								    break;
									}
                                case "PROJECTPATH":
                                    {
									string m = RelativeToAbsolutePath(p);
									if (Directory.Exists (m))
									{
										string b = null;
										if (node.Attributes["BASELINE"] != null)
											b = node.Attributes["BASELINE"].Value;
                                    	ProjectsDataPath.Add (new ProjectHandler (m, b));
										// ProjectPath becomes the first existing project without a
										// baseline. For entries A (BASELINE=x), B and C, B becomes
										// the active project.
										if (String.IsNullOrEmpty (ProjectPath) && String.IsNullOrEmpty (b))		// as a default, keep the first non baselined project opened
											ProjectPath = m;
									}
									else
									{
										if (not_quiet)
											SystemLogger.ShowWarning ("Your workspace refers to an invalid 'Project' directory : "+m);
 									}
                                    break;
                                    }
                                case "REPORTSPATH":
                                    {
									string m = RelativeToAbsolutePath(p);
									if (Directory.Exists (m))
                                    	ReportsPath.Add (m);
									else {
										if (not_quiet)
											SystemLogger.ShowWarning ("Your workspace refers to an invalid 'Reports' directory : "+m);
 									}
                                    break;
                                    }
								case "RENDERERSPATH":
									{
									string m = RelativeToAbsolutePath(p);
									if (Directory.Exists (m))
                                    	RenderersPath.Add (new ElementSelection (m));
									else {
										if (not_quiet)
											SystemLogger.ShowWarning ("Your workspace refers to an invalid 'Renderers' directory : "+m);
 									}
 								    break;
									}
								case "RENDERERSSELECTION":
									{
									try {
										BuildElementSelection (node, RenderersPath);
									}
									catch (Exception e) { 
										if (not_quiet)
											SystemLogger.ShowWarning (e.Message);
									}
								    break;
									}
                                case "TOOLSPATH":
                                    {
									string m = RelativeToAbsolutePath(p);
									if (Directory.Exists (m))
                                    	ToolsPath.Add (new ElementSelection (m));
									else {
										if (not_quiet)
											SystemLogger.ShowWarning ("Your workspace refers to an invalid 'Tools' directory : "+m);
									}
                                    break;
                                    }
								case "TOOLSSELECTION":
									{
									try {
										BuildElementSelection (node, ToolsPath);
									}
									catch (Exception e) { 
										if (not_quiet)
											SystemLogger.ShowWarning (e.Message);
									}
								    break;
									}
                                case "TYPESPATH":
                                    {
									string m = RelativeToAbsolutePath(p);
									if (Directory.Exists (m))
										TypesPath.Add (m);
									else {
										if (not_quiet)
											SystemLogger.ShowWarning ("Your workspace refers to an invalid 'Types' directory : "+m);
 									}
								    break;
                                    }
								// BASELINE, DESCRIPTION, AUTHOR and IDENTIFIER are stored as the
								// trimmed text, which is empty for an empty element.
								case "BASELINE" :
                                    BaselineName = p;
								    break;
                                case "DESCRIPTION":
                                    AboutText = p;
								    break;
								case "AUTHOR":
									Author = p;
									break;
								case "IDENTIFIER" :
                                    ID = p;
									break;
								case "HELPFILE":
                                    // HELPFILE, SPLASHSCREEN and BACKGROUNDIMAGE paths are made
                                    // absolute here but not checked for existence, except the
                                    // splash image below.
                                    HelpFile = RelativeToAbsolutePath(p);
									break;
								case "ICON":
                                    try
                                    {
										// Backslashes become the platform separator before
										// loading. The text as written is kept in Tag so saving
										// can write it back.
										Icon = Image.FromFile (RelativeToAbsolutePath(p).Replace('\\', Path.DirectorySeparatorChar));
										Icon.Tag = p;
									}
									catch (FileNotFoundException) {
										if (not_quiet)
											SystemLogger.WriteError ("Workspace Icon file not found :" + p);
									}
									break;
								case "SPLASHSCREEN":
                                    SplashScreenBitmap = RelativeToAbsolutePath(p);
                                    // A missing DURATION means 10. The splash is shown only when
                                    // the duration is positive and the image file exists.
                                    if (node.Attributes["DURATION"] != null)
                                        SplashScreenDuration = int.Parse (node.Attributes["DURATION"].Value);
									else
										SplashScreenDuration = 10;
									ShowSplashScreen = (SplashScreenDuration > 0 && System.IO.File.Exists (SplashScreenBitmap));
									break;
								case "BACKGROUNDIMAGE":
                                    BgImage = RelativeToAbsolutePath(p);
                                    if (node.Attributes["LAYOUT"] != null)
                                    {
                                        // LAYOUT is compared in lower case with five names, and
                                        // any other value leaves BgLayout unchanged.
                                        string s_layout = node.Attributes["LAYOUT"].Value.ToLower();
                                        if (s_layout == "tile")
                                            BgLayout = ImageLayout.Tile;
                                        if (s_layout == "zoom")
                                            BgLayout = ImageLayout.Zoom;
                                        if (s_layout == "stretch")
                                            BgLayout = ImageLayout.Stretch;
                                        if (s_layout == "center")
                                            BgLayout = ImageLayout.Center;
                                        if (s_layout == "none")
                                            BgLayout = ImageLayout.None;
                                    }
									break;
								}
							}
                            if (XmlIsValid)
								WrkspcIsValid = true;
						}
                        else {
                            if (not_quiet)
                                SystemLogger.ShowError ("Invalid Workspace Definition. NAME is undefined");
						}
					}
				}
			}
		}

        public void ReadWorkspaceFile(string WrkSpcFile)
        {
			ReadWorkspaceFile (WrkSpcFile, true);
		}

        /// <summary>
        /// Reads a repository template with the same parsing as ReadWorkspaceFile, but silently. It
        /// skips project, type, report, baseline, splash and background entries apart from
        /// REPORTSPATH, and it does not clear ReferencedWorkspaces. The static WorkspaceDirectory
        /// is put back at the end, so browsing templates does not move the current workspace's
        /// base.
        /// </summary>
        public void ReadTemplateFile(string WrkSpcFile)
        {
            char[] wc = new char[] {' ', '\t', '\n', '\r'};
            XmlIsValid = true;
            WrkspcIsValid = false;
            Locked = false;
            
            // Saved here so it can be restored at the end. Relative paths inside the template
            // resolve against the template's own folder meanwhile.
            string current_dir = WorkspaceDirectory;
            if (System.IO.File.Exists (WrkSpcFile))
			{
				if (! Path.IsPathRooted(WrkSpcFile))
					File = Application.StartupPath + "\\" + WrkSpcFile;
				else
					File = WrkSpcFile;
								
				FileInfo fi = new FileInfo (File);
				FileData.PreserveWhitespace = false;
                try
                {
                    FileData.Load (File);
                }
                catch (XmlException)
                {
                    XmlIsValid = false;
                }
				if (XmlIsValid) 
				{
					FileData.Schemas = Schemas;
                    try
                    {
                        FileData.Validate (myXMLValidationHandler);
                    }
                    catch (InvalidOperationException)
                    {
                        XmlIsValid = false;
                    }
				}
				if (XmlIsValid) 
				{
                    if (FileData.DocumentElement != null)
                    {
                        // A root that is not WORKSPACE with NAME returns at once. The default
                        // folders below are then skipped and the template stays invalid, and
                        // WorkspaceDirectory has not yet changed.
                        if (FileData.DocumentElement.Name == "WORKSPACE" &&
                            FileData.DocumentElement.Attributes["NAME"] != null)
                        {
                            Name = FileData.DocumentElement.Attributes["NAME"].Value;
                            if (FileData.DocumentElement.Attributes["LOCK"] != null)
                                this.Locked = true;
                            string dir = string.Copy(fi.DirectoryName)+'\\';
                            RootPath = dir;
                            WorkspaceDirectory = dir;

                            ProjectsDataPath.Clear();
                            ModelsPath.Clear();
                            ToolsPath.Clear();
                            RenderersPath.Clear();
                            ReportsPath.Clear();
                            TypesPath.Clear();

                            foreach (XmlNode node in FileData.DocumentElement.ChildNodes)
                            {
                                string p = node.InnerText.Trim(wc);
                                switch (node.Name)
                                {
                                case "MODELSPATH":
                                    {
									string m = RelativeToAbsolutePath(p);
									if (Directory.Exists (m))
                                    	ModelsPath.Add (new ElementSelection (m));
                                    break;
                                    }
                                case "MODELSSELECTION":
                                    {
									// This check joins the attributes exactly as written. Only
									// selections whose folder exists at that literal path are
									// built, and the others are skipped without error.
									p = node.Attributes["PATH"].Value;
									if (Directory.Exists (node.Attributes["WORKSPACEPATH"].Value+p))
										BuildElementSelection (node, ModelsPath);
                                    break;
                                    }
                                case "REPORTSPATH":
                                    {
									string m = RelativeToAbsolutePath(p);
									if (Directory.Exists (m))
                                    	ReportsPath.Add (m);
                                    break;
                                    }
								case "RENDERERSPATH":
									{
									string m = RelativeToAbsolutePath(p);
									if (Directory.Exists (m))
                                    	RenderersPath.Add (new ElementSelection (m));
 								    break;
									}
								case "RENDERERSSELECTION":
									{
									p = node.Attributes["PATH"].Value;
									if (Directory.Exists (node.Attributes["WORKSPACEPATH"].Value+p))
										BuildElementSelection (node, RenderersPath);
								    break;
									}
                                case "TOOLSPATH":
                                    {
									string m = RelativeToAbsolutePath(p);
									if (Directory.Exists (m))
                                    	ToolsPath.Add (new ElementSelection (m));
                                    break;
                                    }
								case "TOOLSSELECTION":
									{
									p = node.Attributes["PATH"].Value;
									if (Directory.Exists (node.Attributes["WORKSPACEPATH"].Value+p))
										BuildElementSelection (node, ToolsPath);
								    break;
									}
                                case "DESCRIPTION":
                                    AboutText = p;
								    break;
								case "AUTHOR":
									Author = p;
									break;
								case "IDENTIFIER" :
                                    ID = p;
									break;
								case "HELPFILE":
                                    HelpFile = RelativeToAbsolutePath(p);
									break;
								case "ICON":
                                    try
                                    {
										Icon = Image.FromFile (RelativeToAbsolutePath(p).Replace('\\', Path.DirectorySeparatorChar));
										Icon.Tag = p;
									}
									catch (FileNotFoundException) {
									}
									break;
                                }
							}
						}
						else
							return;
					}
				}
				// Lists left empty fall back to the Models, Tools or Renderers folder under
				// WorkspaceDirectory when that folder exists.
				if (ModelsPath.Count == 0) {
					string p = "Models";
					if (p != null && ! Path.IsPathRooted(p))
						p = WorkspaceDirectory + p;
					if (Directory.Exists (p))
						ModelsPath.Add (new ElementSelection(p));
				}
				if (ToolsPath.Count == 0) {
					string p = "Tools";
					if (p != null && ! Path.IsPathRooted(p))
						p = WorkspaceDirectory + p;
					if (Directory.Exists (p))
						ToolsPath.Add (new ElementSelection(p));
				}
				if (RenderersPath.Count == 0) {
					string p = "Renderers";
					if (p != null && ! Path.IsPathRooted(p))
						p = WorkspaceDirectory + p;
					if (Directory.Exists (p))
						RenderersPath.Add (new ElementSelection(p));
				}
				WorkspaceDirectory = current_dir;
				if (XmlIsValid) 
					WrkspcIsValid = true;
			}
		}

		/// <summary>
		/// Fills each empty path list with its default folder under WorkspaceDirectory and logs a
		/// warning for it. A missing default Models or Project folder makes the workspace invalid.
		/// Missing Tools, Renderers, Types or Reports folders only leave those lists empty. A
		/// missing or absent repository setting locks the definition against saving.
		/// </summary>
		public void CheckPaths ()
		{
			WrkspcIsValid = false;

			if (String.IsNullOrEmpty(WorkspaceRepositoryPath)) {
				SystemLogger.WriteWarning ("Registry key 'HKCU\\"+"Software\\ZENROVEX"+"\\"+"WorkspaceRepository"+"' not found. Workspace definition will be locked");
				this.Locked = true;
			}		
			else if (! Directory.Exists (WorkspaceRepositoryPath)) {
				SystemLogger.WriteWarning ("Path defined in the registry key 'HKCU\\"+"Software\\ZENROVEX"+"\\"+"WorkspaceRepository"+"' not found. Workspace definition will be locked");
				this.Locked = true;
			}

			// Each default is used only when nothing was declared for that kind, so declared paths
			// are never mixed with defaults.
			if (ModelsPath.Count == 0) {
				SystemLogger.WriteWarning (this.File+" : No path for models defined in workspace definition file. Using default models path.");
				string p = "Models";
				if (p != null && ! Path.IsPathRooted(p))
					p = WorkspaceDirectory + p;
				if (! Directory.Exists (p)) {
					SystemLogger.WriteWarning ("Invalid workspace "+this.File+" : Default models path doesn't exist : "+p);
					this.XmlIsValid = false;
				}
				else
					ModelsPath.Add (new ElementSelection (p));
			}				

			if (ToolsPath.Count == 0) {
				SystemLogger.WriteWarning (this.File+" : No path for tools defined in workspace definition file. Using default tools path.");
				string p = "Tools";
				if (p != null && ! Path.IsPathRooted(p))
					p = WorkspaceDirectory + p;
				if (Directory.Exists (p))
					ToolsPath.Add (new ElementSelection (p));
			}				

			if (RenderersPath.Count == 0) {
				SystemLogger.WriteWarning (this.File+" : No path for renderers defined in workspace definition file. Using default renderers path.");
				string p = "Renderers";
				if (p != null && ! Path.IsPathRooted(p))
					p = WorkspaceDirectory + p;
				if (Directory.Exists (p))
					RenderersPath.Add (new ElementSelection (p));
			}				

			if (TypesPath.Count == 0) {
				SystemLogger.WriteWarning (this.File+" : No path for types defined in workspace definition file. Using default types path.");
				string p = "Types";
				if (p != null && ! Path.IsPathRooted(p))
					p = WorkspaceDirectory + p;
				if (Directory.Exists (p))
					TypesPath.Add (p);
			}				

			if (ReportsPath.Count == 0) {
				SystemLogger.WriteWarning (this.File+" : No path for reports defined in workspace definition file. Using default reports path.");
				string p = "Reports";
				if (p != null && ! Path.IsPathRooted(p))
					p = WorkspaceDirectory + p;
				if (Directory.Exists (p))
					ReportsPath.Add (p);
			}				

			// When the default project is added, it also becomes ProjectPath unless one is already
			// set.
			if (ProjectsDataPath.Count == 0) {
				SystemLogger.WriteWarning (this.File+" : No path for project data defined in workspace definition file. Using default project path.");
				string p = "Project";
				if (p != null && ! Path.IsPathRooted(p))
					p = WorkspaceDirectory + p;
				if (! Directory.Exists (p)) {
					SystemLogger.ShowError ("Invalid workspace "+this.File+" : Default project data path doesn't exist : "+p);
					this.XmlIsValid = false;
				}
				else {
					if (String.IsNullOrEmpty (ProjectPath))
						ProjectPath = p;
					ProjectsDataPath.Add (new ProjectHandler (p, null));
				}
			}				

			// A file whose projects all carry baselines leaves ProjectPath empty, so the default
			// Project folder is required in that case too.
			if (String.IsNullOrEmpty (ProjectPath)) {
				string p = "Project";
				if (p != null && ! Path.IsPathRooted(p))
					p = WorkspaceDirectory + p;
				if (! Directory.Exists (p)) {
					SystemLogger.ShowError ("Invalid workspace "+this.File+" : Default project data path doesn't exist : "+p);
					this.XmlIsValid = false;
				}
				else {
					ProjectPath = p;
				}
			}				

			// XmlIsValid carries over from the last read, so a failed read keeps CheckPaths from
			// making the workspace valid.
			if (XmlIsValid) 
				WrkspcIsValid = true;
		}
		
		/// <summary>
		/// For each referenced workspace folder, adds this RootPath as a WORKSPACEPATH under
		/// REFERENCEDBY in every .xws file there, creating REFERENCEDBY when it is absent. A file
		/// is saved only when its content changes. One XmlDocument is reused, and each Load
		/// replaces its content.
		/// </summary>
		public void UpdateXReferences ()
		{
			XmlDocument data = new XmlDocument ();
			data.Schemas = Schemas;
			
			XmlNode n;
			foreach (string d in ReferencedWorkspaces) {
				string[] files = Directory.GetFiles(d, "*.xws");
				if (files != null) {
					foreach (string p in files) {
						data.Load (p);
						// The prefix is needed because the elements are in the schema namespace.
						// An XPath name without a prefix would only match elements in no
						// namespace.
						n = data.SelectSingleNode ("//zenrovex:WORKSPACE/zenrovex:REFERENCEDBY", NamespaceManager);
						if (n != null) {
							bool known = false;
							foreach (XmlNode wp in n.SelectNodes ("zenrovex:WORKSPACEPATH", NamespaceManager))
								if (wp.InnerText == RootPath)
									known = true;
							if (! known) {
								// The new element is created in the schema namespace, so the
								// prefixed lookup finds it on the next update and the path is not
								// added twice.
								XmlNode newnode = data.CreateElement ("WORKSPACEPATH", "http://www.workspace-schemas.example/workspaces");
								newnode.InnerText = RootPath;
								n.AppendChild (newnode);
								data.Save (p);
							}
						}
						else {
							n = data.CreateElement ("REFERENCEDBY", "http://www.workspace-schemas.example/workspaces");
							data.DocumentElement.AppendChild (n);
							XmlNode newnode = data.CreateElement ("WORKSPACEPATH", "http://www.workspace-schemas.example/workspaces");
							newnode.InnerText = RootPath;
							n.AppendChild (newnode);
							data.Save (p);
						}
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when Locked. Otherwise it writes the in-memory lists into FileData and
		/// saves it to File. PROJECTPATH nodes are matched by relative path: a project still listed
		/// keeps its node and gets its baseline updated, other nodes are removed, and new projects
		/// are appended. Type, path and selection nodes are all regenerated from the lists, while
		/// REPORTSPATH and other nodes are left as read.
		/// </summary>
		public void SaveWorkspaceFile ()
		{
			char[] wc = new char[] {' ', '\t', '\n', '\r'};
            
			if (! Locked) {
			
				if (FileData != null && FileData.DocumentElement != null)
				{
					XmlNode node;
					
					// modifies baseline	
					node = FileData.DocumentElement.SelectSingleNode("zenrovex:BASELINE", NamespaceManager);
					// Only an existing BASELINE node is updated, and none is created when it is
					// absent.
					if (node != null)
						node.InnerText = BaselineName;
					
					// modifies existing projects or add a new one
					XmlNodeList projects = FileData.DocumentElement.SelectNodes("zenrovex:PROJECTPATH", NamespaceManager);
					if (projects != null) {
						foreach (XmlNode o in projects) {
							bool delete_node = true;
							foreach (ProjectHandler proj in ProjectsDataPath) {
                                string p = o.InnerText.Trim(wc);
								// Both sides are made relative before comparing, so C:\W\Proj and
								// Proj match when WorkspaceDirectory is C:\W\.
								p = AbsoluteToRelativePath(p);
								if (AbsoluteToRelativePath(proj.Path) == p) {
									delete_node = false;
									XmlAttribute a = o.Attributes["BASELINE"];
									// An existing BASELINE attribute is overwritten, but none is
									// added to a kept node.
									if (a != null)
										a.Value = proj.BaselineName;
								}
							}
							if (delete_node)
								o.ParentNode.RemoveChild (o);
						}
					}
                
					foreach (ProjectHandler proj in ProjectsDataPath) {
						bool new_path = true;
						if (projects != null) {
							foreach (XmlNode o in projects) {
                                string p = o.InnerText.Trim(wc);
								p = AbsoluteToRelativePath(p);
								if (AbsoluteToRelativePath(proj.Path) == p) {
									new_path = false;
									break;
								}
							}
							if (! new_path)
								continue;
						}
						
						// A new project node stores the relative path, with a BASELINE attribute
						// only when the project has one.
						node = FileData.CreateElement ("PROJECTPATH", "http://www.workspace-schemas.example/workspaces");
						node.InnerText = AbsoluteToRelativePath(proj.Path);
						if (!String.IsNullOrEmpty(proj.BaselineName)) {
							XmlAttribute b = FileData.CreateAttribute ("BASELINE");
							b.Value = proj.BaselineName;
							node.Attributes.Append(b);
						}
						FileData.DocumentElement.AppendChild (node);
					}
					
					
					// delete all path list because we cannot easily compare them
					string[] listp = {"TYPESPATH", "MODELSPATH", "RENDERERSPATH", "TOOLSPATH", "MODELSSELECTION", "RENDERERSSELECTION", "TOOLSSELECTION"};
					// These are direct children of the root, so removing them from DocumentElement
					// works. They are rebuilt from the lists just below.
					foreach (string s in listp) {
						projects = FileData.DocumentElement.SelectNodes("/zenrovex:WORKSPACE/zenrovex:"+s, NamespaceManager);
						if (projects != null) {
							foreach (XmlNode o in projects)
								FileData.DocumentElement.RemoveChild (o);
						}
					}
					
					// Model, tool and renderer selections, then types, are appended at the end of
					// the root element in that order.
					foreach (ElementSelection mms in ModelsPath) 
						mms.SaveToXML ("MODELSSELECTION", FileData.DocumentElement);
					foreach (ElementSelection mms in ToolsPath) 
						mms.SaveToXML ("TOOLSSELECTION", FileData.DocumentElement);
					foreach (ElementSelection mms in RenderersPath) 
						mms.SaveToXML ("RENDERERSSELECTION", FileData.DocumentElement);

					foreach (string tp in TypesPath) {
						node = FileData.CreateElement ("TYPESPATH", "http://www.workspace-schemas.example/workspaces");
						node.InnerText = AbsoluteToRelativePath(tp);
						FileData.DocumentElement.AppendChild (node);
					}
					
					// After saving, the workspaces this one draws elements from are updated to
					// list it as a referrer.
					FileData.Save (File);

					UpdateXReferences ();
				}
			}
		}
		
		/// This method saves the Workspace into the specified directory, which must be absolute.
		public void SaveNewWorkspaceFile (string dest_dir)
		{
			// WorkspaceDirectory temporarily takes RootPath so the paths written are relative to
			// the current root, and the old value is restored at the end.
			string current_dd = WorkspaceDirectory;
			WorkspaceDirectory = RootPath;
			
			// A new document replaces FileData, so nothing from a file read earlier carries over.
			FileData = new XmlDocument (NamespaceManager.NameTable);
			FileData.Schemas.Add (Schemas);
			
			XmlDeclaration decl = FileData.CreateXmlDeclaration("1.0", "UTF-8", "yes");
			FileData.AppendChild(decl);
			
			// The document is built as text, with every value passed through
			// SecurityElement.Escape. That also escapes apostrophes inside the quoted attribute
			// values.
			string txt = string.Format("<WORKSPACE NAME='{0}' xmlns='http://www.workspace-schemas.example/workspaces'><IDENTIFIER>{1}</IDENTIFIER><DESCRIPTION>{2}</DESCRIPTION>",
				System.Security.SecurityElement.Escape(Name), System.Security.SecurityElement.Escape(ID), System.Security.SecurityElement.Escape(AboutText));
			if (Icon != null && Icon.Tag != null)
				txt += string.Format ("<ICON>{0}</ICON>", System.Security.SecurityElement.Escape(AbsoluteToRelativePath((string)Icon.Tag)));
			txt += string.Format ("<AUTHOR>{0}</AUTHOR>", System.Security.SecurityElement.Escape(Author));
            // Optional files are written only when they exist. A path under the root keeps only
            // the part after it, so C:\W\help\a.chm with root C:\W\ is written as help\a.chm.
            if (System.IO.File.Exists(HelpFile))
            {
                string root_dir = HelpFile;
                string help_path;
                if (root_dir != null && root_dir.StartsWith(WorkspaceDirectory))
                    help_path = string.Copy(root_dir).Substring(WorkspaceDirectory.Length);
                else
                    help_path = root_dir;
				 txt += string.Format ("<HELPFILE>{0}</HELPFILE>", System.Security.SecurityElement.Escape(help_path));
            }
            if (System.IO.File.Exists(BgImage))
            {
                string root_dir = BgImage;
                string bckimg_path;
                if (root_dir != null && root_dir.StartsWith(WorkspaceDirectory))
                    bckimg_path = string.Copy(root_dir).Substring(WorkspaceDirectory.Length);
                else
                    bckimg_path = root_dir;
				// BgLayout is written by its enum name, for example Tile, which reading matches in
				// lower case.
				txt += string.Format ("<BACKGROUNDIMAGE LAYOUT='{1}'>{0}</BACKGROUNDIMAGE>", System.Security.SecurityElement.Escape(bckimg_path), this.BgLayout);
            }
            if (System.IO.File.Exists(SplashScreenBitmap))
            {
                string root_dir = SplashScreenBitmap;
                string img_path;
                if (root_dir != null && root_dir.StartsWith(WorkspaceDirectory))
                    img_path = string.Copy(root_dir).Substring(WorkspaceDirectory.Length);
                else
                    img_path = root_dir;
					txt += string.Format ("<SPLASHSCREEN DURATION='{1}'>{0}</SPLASHSCREEN>", System.Security.SecurityElement.Escape(img_path), this.SplashScreenDuration);
            }
			foreach (string path in TypesPath) 
				txt += string.Format ("<TYPESPATH>{0}</TYPESPATH>", System.Security.SecurityElement.Escape(AbsoluteToRelativePath(path)));
			// Every project is written with a BASELINE attribute, which is empty when the project
			// has no baseline.
			foreach (ProjectHandler handler in ProjectsDataPath) 
				txt += string.Format ("<PROJECTPATH BASELINE='{1}'>{0}</PROJECTPATH>", System.Security.SecurityElement.Escape(AbsoluteToRelativePath(handler.Path)), System.Security.SecurityElement.Escape(handler.BaselineName));
			txt += "</WORKSPACE>";
				
			// SaveWorkspaceFile then appends the model, tool and renderer selections and rewrites
			// the types from the lists.
			FileData.LoadXml (txt);
			
			// RootPath becomes the destination before saving, so referenced workspaces record the
			// new location. The file is always named workspace.xws.
			RootPath = dest_dir;
			if (dest_dir.EndsWith ("\\"))
				this.File = dest_dir + "workspace.xws";
			else
				this.File = dest_dir + "\\workspace.xws";
			SaveWorkspaceFile ();
			WorkspaceDirectory = current_dd;
		}

		/// <summary>
		/// Leaves an element out by editing the selection rule of the folder holding it. Under
		/// AddAllThenIgnore, its definition path is added to the ignore list. Under any other rule,
		/// the path is removed from the add list. The element's Location must equal the selection's
		/// folder with a trailing backslash, for example C:\W\Models\. Other element types change
		/// nothing.
		/// </summary>
		public void RemoveElement (BaseWorkspaceElement elmt)
		{
			ArrayList list = null;
			switch (elmt.ElementType) {
			case WorkspaceElementType.Database :
				list = ModelsPath;
				break;
			case WorkspaceElementType.Tool :
				list = ToolsPath;
				break;
			case WorkspaceElementType.Renderer :
				list = RenderersPath;
				break;
			}
			if (list != null) {
				foreach (ElementSelection sel in list) {
					if (elmt.Location == sel.WorkspacePath+sel.Path+"\\") {
						switch (sel.Rule) {
						case ElementSelectionRule.AddAllThenIgnore :
							sel.RuleSettings.Add (elmt.Location+elmt.DefinitionFile);
							break;
						default :
							sel.RuleSettings.Remove (elmt.Location+elmt.DefinitionFile);
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Merges the browser's template selections into this workspace. It returns the elements
		/// they list (models, then renderers, then tools for each template), or null when none are
		/// found. A template that adds elements also adds its Types folder, if present, and its
		/// workspace path, each only once.
		/// </summary>
		public BaseWorkspaceElement[] AddTemplateSelections (Hashtable elmt_selection)
		{
			BaseWorkspaceElement[] ret = null;
			
			foreach (TemplateSelection sel in elmt_selection.Values) {
				bool added = false;
				ElementSelection es;
				BaseWorkspaceElement[] b;
				es = sel.Models;
				// Groups left at IgnoreAll had nothing checked in the browser and are skipped.
				if (es.Rule != ElementSelectionRule.IgnoreAll) {
					b = AddElementSelection (WorkspaceElementType.Database, ModelsPath, es);
					if (b != null) {
						if (ret == null)
							ret = new BaseWorkspaceElement[0];
						int l = ret.Length;
						Array.Resize (ref ret, b.Length + l);
						b.CopyTo (ret, l);
						added = true;
					}
				}
				es = sel.Renderers;
				if (es.Rule != ElementSelectionRule.IgnoreAll) {
					BaseWorkspaceElement[] t;
					t = AddElementSelection (WorkspaceElementType.Renderer, RenderersPath, es);
					if (t != null) {
						if (ret == null)
							ret = new BaseWorkspaceElement[0];
						int l = ret.Length;
						Array.Resize (ref ret, t.Length + l);
						t.CopyTo (ret, l);
						added = true;
					}
				}
				es = sel.Tools;
				if (es.Rule != ElementSelectionRule.IgnoreAll) {
					BaseWorkspaceElement[] t;
					t = AddElementSelection (WorkspaceElementType.Tool, ToolsPath, es);
					if (t != null) {
						if (ret == null)
							ret = new BaseWorkspaceElement[0];
						int l = ret.Length;
						Array.Resize (ref ret, t.Length + l);
						t.CopyTo (ret, l);
						added = true;
					}
				}
				// The Types folder comes from the models selection's workspace path, for example
				// C:\Repo\T\ gives C:\Repo\T\Types.
				string xtyp = sel.Models.WorkspacePath + "Types";
				if (added) {
					if (Directory.Exists (xtyp) && !TypesPath.Contains (xtyp))
						TypesPath.Add (xtyp);
					if (!ReferencedWorkspaces.Contains (sel.Models.WorkspacePath))
						ReferencedWorkspaces.Add (sel.Models.WorkspacePath);
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns a cached list when one is set. Otherwise it scans each selection folder of the
		/// requested type for its extension: xml for models, xtl for tools, xrd for renderers. It
		/// returns the valid elements, or null when none are found or the type is another kind.
		/// </summary>
		public BaseWorkspaceElement[] GetListOfElements(WorkspaceElementType t)
		{
            BaseWorkspaceElement[] ret = null;
			ArrayList list = null;
			string wks_element_extension = null;

			switch (t) {
			case WorkspaceElementType.Database :
				if (ListOfModels != null)
					ret = ListOfModels;
				else {
					list = this.ModelsPath;
					wks_element_extension = "xml";
				}
                break;
            case WorkspaceElementType.Tool :
                if (ListOfTools != null)
                    ret = ListOfTools;
                else
				{
					list = this.ToolsPath;
					wks_element_extension = "xtl";
				}
	            break;
            case WorkspaceElementType.Renderer :
                if (ListOfRenderers != null)
                    ret = ListOfRenderers;
				else {
					list = this.RenderersPath;
					wks_element_extension = "xrd";
				}
                break;
			}
			
			if (list != null) {
				foreach (ElementSelection sel in list) {
					 // Only the top level of each folder is searched.
					 string[] s_file = Directory.GetFiles(sel.WorkspacePath+sel.Path, "*."+wks_element_extension);
					 if (s_file != null) {
						foreach (string f in s_file) {
							BaseWorkspaceElement o = new BaseWorkspaceElement(RootPath, t, f);
							// The array grows by one for each valid element, and invalid
							// definitions are skipped.
							if (o != null && o.IsValid) {
								int i;
								if (ret != null) {
									i = ret.Length;
									Array.Resize (ref ret, i+1);
								}
								else {
									i = 0;
									ret = new BaseWorkspaceElement[1];
								}
								ret[i] = o;
							}
						}
					 }	
				}
			}

			return ret;
		}

		/// <summary>
		/// A plain prefix test: C:\W\Models with WorkspaceDirectory C:\W\ gives Models, and paths
		/// outside it or null come back unchanged.
		/// </summary>
		public static string AbsoluteToRelativePath (string p)
		{
			// il faut que les chemins non absolus des fichiers soient sauvés par rapport
			// ?la racine du workspace, afin qu'il soit déplaçable comme cela.
			if (p != null && p.StartsWith (WorkspaceDirectory)) {
				return string.Copy (p).Substring (WorkspaceDirectory.Length);
			}
			else
				return p;
		}
		
		/// <summary>
		/// Null and rooted paths pass through unchanged. Other paths get WorkspaceDirectory in
		/// front, so Models becomes C:\W\Models.
		/// </summary>
		public static string RelativeToAbsolutePath (string p)
		{
			if (p != null && ! Path.IsPathRooted(p))
				return WorkspaceDirectory + p;
			else
				return p;
		}

		/// <summary>
		/// Returns null when the dialog is cancelled. Otherwise the chosen folder goes through the
		/// folder constructor, which sets WorkspaceDirectory and reports a missing folder.
		/// </summary>
		public static WorkspaceDef SelectWorkspace ()
		{
			FolderBrowserDialog f = new FolderBrowserDialog();
			f.Description = "Please select a folder that contains your workspace. This folder should contain the following items : a 'Model' sub-dir and a 'Project' sub-dir.";
			f.RootFolder = Environment.SpecialFolder.MyComputer;
			f.ShowNewFolderButton = false;
			f.SelectedPath = Application.StartupPath;
			
			if (f.ShowDialog () == DialogResult.OK)
			{
				return new WorkspaceDef (f.SelectedPath);
			}
			else {
				return null;
			}
		}

		/// <summary>
		/// Returns null when the dialog is cancelled. Otherwise it reads the chosen file into an
		/// empty definition, and IsValid tells whether the read succeeded.
		/// </summary>
		public static WorkspaceDef SelectWorkspaceFile (string InitDir)
		{
			OpenFileDialog f = new OpenFileDialog();
			WorkspaceDef wd = null;

			f.CheckFileExists = true;
			f.DefaultExt = "xws";
			f.Filter = "Workspace Definition (*."+"xws"+")|*."+"xws"+"|All files (*.*)|*.*";
			f.FilterIndex = 1;
			f.Title = "Open a Workspace Definition";
			f.Multiselect = false;
			f.FileName = "";

			if (InitDir != null)
				f.InitialDirectory = InitDir;
			else
				f.InitialDirectory = Application.StartupPath;
			
			if (f.ShowDialog () == DialogResult.OK)
			{
				wd = new WorkspaceDef (null);
				wd.ReadWorkspaceFile (f.FileName);
			}
			return wd;
		}

		/// <summary>
		/// Merges the checked templates into w when the dialog is confirmed, and drops the list of
		/// added elements.
		/// </summary>
		public static void AddWorkspaceFromRepository (WorkspaceDef w)
		{
			RepositoryBrowser s = new RepositoryBrowser();
			
			if (s.ShowDialog () == DialogResult.OK)
			{
				w.AddTemplateSelections (s.TemplateSelections);
			}
		}

		/// <summary>
		/// The browser offers only type t. The result is a copy of what AddTemplateSelections
		/// returns, and null when the dialog is cancelled or nothing was added.
		/// </summary>
		public static BaseWorkspaceElement[] AddElementsFromRepository (WorkspaceDef w, WorkspaceElementType t)
		{
			BaseWorkspaceElement[] ret = null;

			RepositoryBrowser s = new RepositoryBrowser(t);
			
			if (s.ShowDialog () == DialogResult.OK)
			{
				BaseWorkspaceElement[] b;
				b = w.AddTemplateSelections (s.TemplateSelections);
				if (b != null) {
					if (ret == null)
						ret = new BaseWorkspaceElement[0];
					int l = ret.Length;
					Array.Resize (ref ret, b.Length + l);
					b.CopyTo (ret, l);
				}
			}
			return ret;
		}
	}
}
