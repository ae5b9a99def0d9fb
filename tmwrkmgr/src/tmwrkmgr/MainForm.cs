/*
 * Command-line entry for the workspace manager. It accepts a CREATE or COPY verb and one path. It
 * then builds a hidden form that wraps the verb in an Action of a Tool named RepositoryTool, puts
 * the path in a parameter table, and schedules an ActionProcess on an empty TinyWorkspace. The
 * hidden form's message loop runs only while the process's progress window is open. The system
 * logbook started in the constructor is disposed when Main finishes.
 */
using System;
using System.Windows.Forms;
using DataToolBox;
using LogManager;
using System.Collections;
using System.Reflection;
using Parameters;

namespace tmwrkmgr
{
    public class MainForm : Form
    {
        Tool my_tool;
        DataToolBox.Action act;
        ActionProcess ExecutionContext;
        Hashtable @params;
        TinyWorkspace local_wrk;
        public bool operation_cancelled;

        /// <summary>
        /// tmwrkmgr CREATE folder : creates a new workspace in an existing folder
        /// tmwrkmgr COPY file.xws : copies a workspace into the repository
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Verbs are compared after ToUpper, so "copy" or "Copy" also work. Any argument count
            // other than two prints the usage and returns before the logbook is started.
            if (args.Length != 2 || (args[0].ToUpper() != "CREATE" && args[0].ToUpper() != "COPY"))
            {
                Console.WriteLine("usage: tmwrkmgr CREATE <folder> | COPY <workspace file>");
                return;
            }
            Application.EnableVisualStyles();
            MainForm d = new MainForm(args[0].ToUpper(), args[1]);
            if (!d.operation_cancelled)
                Application.Run(d);
            // Reached both after Application.Run returns and when the action was cancelled, so the
            // logbook is disposed on either path.
            WorkspaceDef.SystemLogbook.Dispose();
        }

        public MainForm(string action, string path)
        {
            InitializeComponent();
            WorkspaceDef.StartSystemLogbook();

            my_tool = new Tool("RepositoryTool", Assembly.GetExecutingAssembly());
            act = new DataToolBox.Action(my_tool);
            act.Name = action;
            act.Description = (action == "COPY") ? "Copy the workspace to the repository" : "Create a new workspace";

            BaseParameter p = new BaseParameter();
            p.Value = path;
            @params = new Hashtable();
            // The key must match what RepositoryTool.InitializeAction reads: "workspace_file" for
            // COPY and "dest_folder" for CREATE.
            @params[(action == "COPY") ? "workspace_file" : "dest_folder"] = p;

            local_wrk = new TinyWorkspace();
            ExecutionContext = new ActionProcess(act, local_wrk, false);
            ExecutionContext.Parameters = @params;
            ActionProcess.ScheduleProcess(ExecutionContext);

            // the progress window shows only when the action runs
            operation_cancelled = !ExecutionContext.myForm.Visible;
            if (operation_cancelled)
                ExecutionContext.myForm.Close();
            else
                ExecutionContext.myForm.FormClosed += new FormClosedEventHandler(ProgressClosedHandler);
        }

        /// <summary>
        /// Closing the progress window closes this hidden form, which ends Application.Run in Main.
        /// </summary>
        private void ProgressClosedHandler(object sender, FormClosedEventArgs e)
        {
            this.Close();
        }
        private void InitializeComponent()
        {
            // the program's window is the progress window: this one stays out of sight
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(-2000, -2000);
            this.Size = new System.Drawing.Size(1, 1);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
    }
}
