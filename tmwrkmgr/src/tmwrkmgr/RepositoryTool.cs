/*
 * Carries out the COPY and CREATE actions through the ITool interface in two phases.
 * InitializeAction stores the process context and runs a prepare method: one reads a workspace
 * file, asks for a repository category and builds copy lists, and the other runs a wizard that
 * fills a new WorkspaceDef. Both prepare methods compute the destination folders and register the
 * progress steps. PerformAction then runs CopyWorkspaceToRepository or CreateNewWorkspace. These
 * rely on the fields set during preparation, and their step numbers follow the order of the
 * earlier AddStep calls. Both phases also set the static WorkspaceDef.WorkspaceDirectory.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

using LogManager;

using ToolInterfaces;
using DataToolBox;
using Parameters;
using ProjectPathSelector;

namespace tmwrkmgr
{
	internal class RepositoryTool : ITool
	{
		/// <summary>
		/// For COPY this is the source workspace read from file; for CREATE it is the new workspace
		/// filled from the wizard.
		/// </summary>
		private WorkspaceDef wrk;
        private string newwrk_folder;
		private IProcessContext myContext;

		/// <summary>
		/// Keys "types" and "bitmaps" hold CopyJob lists; "tools", "renderers" and "models" hold
		/// BaseWorkspaceElement lists. CopyWorkspaceToRepository casts each list by these keys.
		/// </summary>
		private Hashtable file_lists;

		private string dest_folder;
		private string tools_folder;
		private string renderers_folder;
		private string models_folder;
		private string types_folder;
		private string bmp_folder;
		private string category;

		/// <summary>
		/// Step numbers follow the order of the AddStep calls in PrepareWorkspaceCopy: 1 folders, 2
		/// definition file, 3 types, 4 bitmaps, 5 tools, 6 renderers, 7 models.
		/// </summary>
		private bool CopyWorkspaceToRepository()
		{
			// The order must stay tools, renderers, models so that the loop below gives them steps
			// 5, 6 and 7, as registered.
			string[]element_list_keys=new string[]{"tools","renderers","models"};

			this.myContext.StartStep(1);

			this.MakeFolder(this.dest_folder);
			this.myContext.SetStepProgress(1,1);
			this.MakeFolder(types_folder);
			this.myContext.SetStepProgress(1,2);
			this.MakeFolder(bmp_folder);
			
			this.myContext.SetStepProgress(1,3);
			this.MakeFolder(tools_folder);
			this.myContext.SetStepProgress(1,4);
			this.MakeFolder(models_folder);
			this.myContext.SetStepProgress(1,5);
			this.MakeFolder(renderers_folder);
			this.myContext.SetStepProgress(1,6);

			this.myContext.CompleteStep(1,2);

			// The static directory is switched to the destination before the clone is saved there.
			WorkspaceDef.WorkspaceDirectory=this.dest_folder;
			// The clone keeps the source's settings but drops its projects and lock. Each element
			// path is replaced by the single matching subfolder of the destination.
			WorkspaceDef new_wrk=(WorkspaceDef)this.wrk.Clone();
			new_wrk.Locked=false;
			new_wrk.RootPath=this.dest_folder;
			new_wrk.ProjectsDataPath.Clear();
			new_wrk.ProjectPath=null;
			new_wrk.ModelsPath.Clear();
			new_wrk.ModelsPath.Add(new ElementSelection(this.models_folder));
			new_wrk.RenderersPath.Clear();
			new_wrk.RenderersPath.Add(new ElementSelection(this.renderers_folder));
			new_wrk.ToolsPath.Clear();
			new_wrk.ToolsPath.Add(new ElementSelection(this.tools_folder));
			new_wrk.TypesPath.Clear();
			new_wrk.TypesPath.Add(this.types_folder);
			new_wrk.SaveNewWorkspaceFile(this.dest_folder);

			// The source workspace records the new template as a referenced workspace, and its
			// cross-references are then updated.
			this.wrk.ReferencedWorkspaces.Add(this.dest_folder);
			this.wrk.UpdateXReferences();

			this.myContext.CompleteStep(2,3);

			ArrayList t=(ArrayList)this.file_lists["types"];
			if (t!=null)
			{
				int k=1;
				foreach(CopyJob c in t)
				{
					// An existing destination file is left untouched and only logged, so the
					// overwrite flag on File.Copy never applies here.
					if (!File.Exists(c.dest))
					{
						File.Copy(c.source,c.dest,true);
					}
					else
					{
						this.myContext.Log.WriteWarning("File "+c.dest+" already exists. Skipped");
					}
					myContext.SetStepProgress(3,k);
					k++;
				}
			}
			this.myContext.CompleteStep(3,4);

			ArrayList l=(ArrayList)this.file_lists["bitmaps"];
			if (l!=null)
			{
				int k=1;
				foreach(CopyJob c in l)
				{
					if (!File.Exists(c.dest))
					{
						File.Copy(c.source,c.dest,true);
					}
					else
					{
						this.myContext.Log.WriteWarning("File "+c.dest+" already exists. Skipped");
					}
					myContext.SetStepProgress(4,k);
					k++;
				}
			}
			this.myContext.CompleteStep(4);

			int step_num=5;
			foreach(string s in element_list_keys)
			{
				this.myContext.StartStep(step_num);
				l=(ArrayList)this.file_lists[s];
				if (l!=null)
				{
					int k=1;
					foreach(BaseWorkspaceElement el in l)
					{
						this.myContext.Log.WriteInfo("Copying element "+el.Name);
						// Each element does its own copying into the destination folder and writes
						// to the same log.
						el.CopyToRepository(this.dest_folder,this.myContext.Log);
						myContext.SetStepProgress(step_num,k);
						k++;
					}
				}
				this.myContext.CompleteStep(step_num);
				step_num++;
			}

            this.myContext.Log.ShowInfo("Your template has been added in your repository !");

			return true;
		}

		/// <summary>
		/// Returns false if the file is invalid or the category query is cancelled;
		/// InitializeAction then aborts. The loop repeats the query until the chosen folder exists
		/// and lies inside the repository.
		/// </summary>
		private bool PrepareWorkspaceCopy(string f)
		{
			FileInfo fi=new FileInfo(f);
			
			// The static directory is set to the file's folder, with a trailing backslash, before
			// the file is read.
			WorkspaceDef.WorkspaceDirectory=fi.DirectoryName+"\\";

			this.wrk=new WorkspaceDef();
			this.wrk.ReadWorkspaceFile(f);
			if (!this.wrk.IsValid)
			{
				return false;
			}

            Parameters.FileInput.WorkspaceDirectory = WorkspaceDef.WorkspaceRepositoryPath;

			DirectoryInput input=new DirectoryInput();
			input.Name = "Category";
			input.IsMandatory=true;
			input.Description="Select the folder of your category";
            input.Value = WorkspaceDef.WorkspaceRepositoryPath;
			
			while (this.myContext.Log.Query("Select the category where your template will be placed :",input)==DialogResult.OK)
			{
				this.category=input.Value;
				// A trailing backslash is added so that the workspace name can be appended
				// directly when forming dest_folder.
				if (!this.category.EndsWith("\\"))
					this.category+="\\";
				if (!Directory.Exists(this.category))
				{
					this.myContext.Log.ShowError("Have you selected an incorrect folder ? Please try again.");
					continue;
				}
				// paths compared with the system's separator, as the folder dialog gives them
				string repo=WorkspaceDef.WorkspaceRepositoryPath.Replace('\\',Path.DirectorySeparatorChar);
				string cat=this.category.Replace('\\',Path.DirectorySeparatorChar);
                // The category must lie strictly below the repository path. With repository "R\"
                // the choice "R\" is rejected and "R\Samples\" is accepted.
                if (cat == repo || !cat.StartsWith(repo))
				{
					this.myContext.Log.ShowError("You must select a folder inside your repository.");
					continue;
				}
                // With category "R\Samples\" and workspace name "W", the template goes to
                // "R\Samples\W\", and its subfolders are built under it.
                this.dest_folder = this.category + this.wrk.Name + "\\";
				this.types_folder=this.dest_folder+"Types"+"\\";
				this.bmp_folder=this.dest_folder+"Bitmaps\\";
				this.tools_folder=this.dest_folder+"Tools"+"\\";
				this.models_folder=this.dest_folder+"Models"+"\\";
				this.renderers_folder=this.dest_folder+"Renderers"+"\\";

				myContext.AddStep("Creating folders in the repository",6);
				this.myContext.AddStep("Generating the workspace definition file for the new template",1);

				this.file_lists=new Hashtable();

				ArrayList type_jobs=new ArrayList();
				this.file_lists["types"]=type_jobs;

				// RootPath is concatenated directly with "Types", so it must end in a separator.
				// Only top-level *.dll files are listed.
				if (Directory.Exists(this.wrk.RootPath+"Types"))
				{
					string[]files=Directory.GetFiles(this.wrk.RootPath+"Types","*.dll");
					for(int i=0;i<files.Length;i++)
					{
						string path=files[i];
						fi=new FileInfo(path);
						type_jobs.Add(new CopyJob(path,this.types_folder+fi.Name));
					}
				}

				// The count plus one means an empty list still registers a step of size 1.
				myContext.AddStep("Copying types to the repository",type_jobs.Count+1);

				
				ArrayList bitmap_jobs=new ArrayList();
				this.file_lists["bitmaps"]=bitmap_jobs;

				if (Directory.Exists(this.wrk.RootPath+"Bitmaps"))
				{
					// Every top-level file in Bitmaps is queued, whatever its extension.
					string[]files=Directory.GetFiles(this.wrk.RootPath+"Bitmaps","*.*");
					for(int i=0;i<files.Length;i++)
					{
						string path=files[i];
						fi=new FileInfo(path);
						bitmap_jobs.Add(new CopyJob(path,this.bmp_folder+fi.Name));
					}
				}

				myContext.AddStep("Copying bitmaps to the repository",bitmap_jobs.Count+1);


				ArrayList tool_elements=new ArrayList();
				this.file_lists["tools"]=tool_elements;

				foreach(ElementSelection sel in this.wrk.ToolsPath)
				{
					BaseWorkspaceElement[]ar=sel.GetListOfElements(WorkspaceElementType.Tool);
					if (ar==null)
						continue;
					foreach(BaseWorkspaceElement el in ar)
					{
						// Elements already in the repository are skipped, so only the workspace's
						// own elements are copied.
						if (!el.IsRepositoryElement)
							tool_elements.Add(el);
					}
				}

				myContext.AddStep("Copying tools to the repository",tool_elements.Count+1);

				ArrayList renderer_elements=new ArrayList();
				this.file_lists["renderers"]=renderer_elements;

				foreach(ElementSelection sel in this.wrk.RenderersPath)
				{
					BaseWorkspaceElement[]ar=sel.GetListOfElements(WorkspaceElementType.Renderer);
					if (ar==null)
						continue;
					foreach(BaseWorkspaceElement el in ar)
					{
						if (!el.IsRepositoryElement)
							renderer_elements.Add(el);
					}
				}

				myContext.AddStep("Copying renderers to the repository",renderer_elements.Count+1);

				ArrayList model_elements=new ArrayList();
				this.file_lists["models"]=model_elements;

				foreach(ElementSelection sel in this.wrk.ModelsPath)
				{
					// Models are listed with the Database element type.
					BaseWorkspaceElement[]ar=sel.GetListOfElements(WorkspaceElementType.Database);
					if (ar==null)
						continue;
					foreach(BaseWorkspaceElement el in ar)
					{
						if (!el.IsRepositoryElement)
							model_elements.Add(el);
					}
				}

				myContext.AddStep("Copying models to the repository",model_elements.Count+1);

				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds the wizard pages: identification, decoration, project paths, element selection
		/// and miscellaneous options. It returns false when the wizard is cancelled. On OK it fills
		/// a new WorkspaceDef for CreateNewWorkspace to save.
		/// </summary>
		private bool PrepareNewWorkspace()
		{
			int min_duration=2;
			int max_duration=20;
			int duration_step=1;

			// Registered as step 1 before the wizard, matching the step numbers used in
			// CreateNewWorkspace.
			this.myContext.AddStep("Creating default folders",5);

            // One option table sets the width and height for all three bitmap inputs.
            Hashtable options = new Hashtable();
            options["width"] = "320";
            options["height"] = "200";

			GroupOfFields group=new GroupOfFields();
			group.Name="Identification";
			group.Description="Enter the following informations to identify the new workspace";

			BaseParameter p_idw=new BaseParameter();
			p_idw.Name="Identifier";
			p_idw.Description="Identifier of the workspace";
			p_idw.IsMandatory=true;

			BaseParameter p_nmw=new BaseParameter();
			p_nmw.Name="Name";
			p_nmw.Description="Name of the workspace";
			p_nmw.IsMandatory=true;
			
			BaseParameter p_auw=new BaseParameter();
			p_auw.Name="Author";
			p_auw.Description="Your name";
			
			BitmapInput p_icw=new BitmapInput();
			p_icw.Name="Icon";
            p_icw.Options = options;
			p_icw.Description="Icon of your workspace";
            p_icw.ShowPreview = false;
			
			BaseParameter p_desw=new BaseParameter();
			p_desw.Name="Description";
			p_desw.Description="Brief description of the workspace";
			p_desw.NumberOfLines=5;
			
			group.Parameters=new IParameter[5]{p_idw,p_nmw,p_auw,p_icw,p_desw};

			GroupOfFields group2=new GroupOfFields();
			group2.Name="Decoration";
			group2.Description="Enter the following informations to decorate your new workspace";
			
			BitmapInput p_sps=new BitmapInput();
			p_sps.Name="Splashscreen";
            p_sps.Options = options;
			p_sps.Description="Bitmap to display when your workspace starts";
            p_sps.ShowPreview=false;

			NumericInput p_spd=new NumericInput();
			p_spd.Name="Duration (s)";
			p_spd.Description="Duration of the splashscreen in seconds";
			p_spd.MinValue=min_duration;
			p_spd.MaxValue=max_duration;
			p_spd.StepValue=duration_step;
			p_spd.ButtonCursor = NumericButtonCursor.Dot;
			p_spd.ButtonDisplayType = NumericButtonType.Normal;
			p_spd.Display = NumericDisplay.Slider;

			BitmapInput p_imgw=new BitmapInput();
			p_imgw.Name="Background Image";
            p_imgw.Options = options;
			p_imgw.Description="Background image of the main window of your workspace";
			p_imgw.ShowPreview=false;

			EnumInput p_layw=new EnumInput();
			p_layw.Name="Background layout";
			p_layw.Description="Background layout";
			p_layw.AddEnumerateValue(new EnumValue("0","none"));
			p_layw.AddEnumerateValue(new EnumValue("1","tile"));
			p_layw.AddEnumerateValue(new EnumValue("2","center"));
			p_layw.AddEnumerateValue(new EnumValue("3","stretch"));
			p_layw.AddEnumerateValue(new EnumValue("4","zoom"));
			// The value is parsed later and cast to ImageLayout, whose members run None=0 to
			// Zoom=4. The default "2" therefore gives ImageLayout.Center.
			p_layw.Value="2";

			group2.Parameters=new IParameter[4]{p_sps,p_spd,p_imgw,p_layw};

			ProjectPathSelector.Parameter p_pp=new ProjectPathSelector.Parameter();
			p_pp.Name="Project paths";
			p_pp.Description="Define the location of your project data and additional external project data";
			p_pp.IsMandatory=true;

			ElementSelector p_es=new ElementSelector();
			p_es.Name="Elements for your workspace";
			p_es.Description="Select the elements you want from the repository";
			p_es.IsMandatory=true;

			GroupOfFields group3=new GroupOfFields();
			group3.Name="Miscellaneous options";
			group3.Description="Additional features";
			
			FileInput p_hlp=new FileInput();
			p_hlp.Name="Help file";
			p_hlp.Description="Help file";
			
			group3.Parameters=new IParameter[1] {p_hlp};

			if (!this.newwrk_folder.EndsWith("\\"))
				this.newwrk_folder+="\\";

			// The static file input directory is set before the wizard runs.
			FileInput.WorkspaceDirectory = this.newwrk_folder;

            this.dest_folder = this.newwrk_folder;
            if (!this.dest_folder.EndsWith("\\"))
                this.dest_folder += "\\";
            this.types_folder = this.dest_folder + "Types" + "\\";
            this.bmp_folder = this.dest_folder + "Bitmaps\\";
            this.tools_folder = this.dest_folder + "Tools" + "\\";
            this.models_folder = this.dest_folder + "Models" + "\\";
            this.renderers_folder = this.dest_folder + "Renderers" + "\\";

            this.myContext.AddStep("Generating the workspace definition file for the new workspace", 1);
            
            IParameter[] param=new IParameter[5]{group,group2,p_pp,p_es,group3};
			if (myContext.RunWizard("Create a new workspace",param)==DialogResult.OK)
			{
				WorkspaceDef.WorkspaceDirectory=this.newwrk_folder;
                this.wrk = new WorkspaceDef();

                wrk.Author = p_auw.Value;
                wrk.ID = p_idw.Value;
                wrk.Name = p_nmw.Value;
                wrk.AboutText = p_desw.Value;
                wrk.HelpFile = p_hlp.Value;
                // The splash screen is shown only when a bitmap was chosen; the duration is stored
                // either way.
                wrk.ShowSplashScreen = !string.IsNullOrEmpty(p_sps.Value);
                wrk.SplashScreenBitmap = p_sps.Value;
                // The decimal is truncated toward zero by the int cast, so "5" gives 5.
                wrk.SplashScreenDuration = (int)decimal.Parse(p_spd.Value, NumericInput.FormatInfo);
                wrk.AddTemplateSelections((Hashtable)p_es.UserSettings);
                    
				if (p_pp.Value!=null && p_pp.Value!="")
				{
					// The first entry is the main project, and the rest are pairs of path and
					// second value. For example, "P|X|a|Y|b" gives main P with extras (X, a) and
					// (Y, b). Paths that do not exist are skipped.
					string[] b=p_pp.Value.Split(new char[]{'|'});
					if (b!=null && b.Length>0)
					{
						if (Directory.Exists(b[0]))
						{	// the main project comes first, as the workspace's project when it opens
							wrk.ProjectPath=b[0];
							wrk.ProjectsDataPath.Insert(0,new ProjectHandler(b[0],null));
						}
						for(int i=1;i<b.Length;i+=2)
						{
							if (Directory.Exists(b[i]))
								wrk.ProjectsDataPath.Add(new ProjectHandler(b[i],b[i+1]));
						}
					}
				}


				// The icon is loaded only if the file exists. Its Tag keeps the source path. The
				// background image path, by contrast, is stored as typed.
				if (File.Exists(p_icw.Value))
				{
					wrk.Icon=System.Drawing.Image.FromFile(p_icw.Value);
					wrk.Icon.Tag=p_icw.Value;
				}
				
				wrk.BgImage=p_imgw.Value;
				wrk.BgLayout=(ImageLayout)(int)decimal.Parse(p_layw.Value,NumericInput.FormatInfo);

				return true;
			}
			return false;
		}

		/// <summary>
		/// Uses the folders and wrk set by PrepareNewWorkspace, and so depends on InitializeAction
		/// having succeeded. It fills steps 1 and 2 registered there.
		/// </summary>
		private bool CreateNewWorkspace()
		{
			WorkspaceDef.WorkspaceDirectory=this.newwrk_folder;

			myContext.StartStep(1);

			this.MakeFolder(types_folder);
			this.myContext.SetStepProgress(1,1);
			this.MakeFolder(this.bmp_folder);
			this.myContext.SetStepProgress(1,2);
			
			this.MakeFolder(tools_folder);
			this.myContext.SetStepProgress(1,3);
			this.MakeFolder(models_folder);
			this.myContext.SetStepProgress(1,4);
			this.MakeFolder(renderers_folder);
			this.myContext.SetStepProgress(1,5);
			// A Project folder is created beside the five element folders.
			this.MakeFolder(this.dest_folder+"Project");
			
			myContext.CompleteStep(1,2);

			// The definition file is written into the chosen folder itself.
			this.wrk.SaveNewWorkspaceFile(this.newwrk_folder);

			myContext.CompleteStep(2);

            this.myContext.Log.ShowInfo("Your workspace is ready !");

			return true;
		}

		/// <summary>
		/// Creates the folder only when it is missing. Any exception from CreateDirectory is
		/// caught, so callers carry on whether or not the folder was made.
		/// </summary>
		private void MakeFolder(string f)
		{
			if (!Directory.Exists(f))
			{
				try
				{
					Directory.CreateDirectory(f);
				}
				catch(Exception)
				{
				}
			}
		}

		#region ITool Members

		/// <summary>
		/// RunAfter, Init, BuildDataPacket, FillDataObject and GetConfigSet return null or do
		/// nothing. The tool's work lies only in InitializeAction and PerformAction.
		/// </summary>
		public virtual IProcessContext RunAfter
		{
			get { return null;}
		}

		public virtual string[] Init(IWorkspace wrk, ILogbookWriter log)
		{
			return null;
		}

		public virtual void BuildDataPacket(DataPacket pkt, DataObject o)
		{
		}

		public virtual void FillDataObject(DataObject obj, DataPacket Item)
		{
		}

		public virtual InitResult InitializeAction(IProcessContext Context)
		{
			// The context is kept for every private method, which reports progress and logging
			// through it.
			this.myContext=Context;

			if (Context.ActionToPerform=="COPY")
			{
				string wrk_file=((BaseParameter)Context.Parameters["workspace_file"]).Value;
				if (this.PrepareWorkspaceCopy(wrk_file))
					return InitResult.Continue;
				Context.Log.ShowError("The workspace definition file "+wrk_file+" is not valid !");
			}
			else if (Context.ActionToPerform=="CREATE")
			{
				string newwrk_folder=((BaseParameter)Context.Parameters["dest_folder"]).Value;
				this.newwrk_folder=newwrk_folder;
				// CREATE requires an existing destination folder; otherwise an error is shown and
				// the action aborts.
				if (Directory.Exists(newwrk_folder))
				{
					if (PrepareNewWorkspace())
						return InitResult.Continue;
				}
				else
					Context.Log.ShowError("The destination folder "+this.newwrk_folder+" doesn't exist !");
			}
	
			// Also reached for any action name other than COPY or CREATE.
			return InitResult.Abort;
		}

		/// <summary>
		/// Both worker methods end with return true, so Failed is returned here only for an action
		/// name other than COPY or CREATE.
		/// </summary>
		public virtual ExecutionResult PerformAction(IProcessContext Context)
		{
			if (Context.ActionToPerform=="COPY")
			{
				
				if (CopyWorkspaceToRepository())
					return ExecutionResult.Successfull;
			}
			else if (Context.ActionToPerform=="CREATE")
			{	
				if (CreateNewWorkspace())
					return ExecutionResult.Successfull;
			}
			return ExecutionResult.Failed;
		}

		public virtual Parameters.IParameter[] GetConfigSet()
		{
			return null;
		}

		#endregion

	}
}
