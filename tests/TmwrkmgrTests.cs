/*
 * Drives the workspace manager's MainForm in this process on its CREATE and COPY actions, and once
 * as a separate mono process, then checks what it leaves on disk and in the log. Each test gets a
 * fresh copy of the test data under a temporary root, and that root's repo folder is written as
 * the default value of the user's repository registry key. Dispose puts the earlier value back, or
 * removes the key if there was none. While Application.Run holds control, Run answers the
 * program's modal dialogs from a timer on the UI thread, and Messages reads what the logbook
 * captured meanwhile. CloseWindows reaches another process's window through Xlib instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DataToolBox;
using LogManager;
using Microsoft.Win32;
using Parameters;
using PathSelector;
using Xunit;
using static UserActions;

// The workspace manager program (tmwrkmgr) run as its Main joins it: MainForm, RepositoryTool through
// DataToolBox's ActionProcess, the ActionWizard, on a repository registered as the user's.
public class TmwrkmgrTests : IDisposable
{
	/// <summary>
	/// Its default (unnamed) value holds the repository path; the constructor overwrites it, so the
	/// tests change the real per-user registry.
	/// </summary>
	const string RepoKey = @"Software\ZENROVEX\WorkspaceRepository";
	readonly string root = Path.Combine(Path.GetTempPath(), "tmwrkmgr-" + Guid.NewGuid().ToString("N"));
	readonly string repo;
	readonly string savedRepo;
	readonly LogBook log = new LogBook { Levels = 255 };


	public TmwrkmgrTests()
	{
		repo = Path.Combine(root, "repo");
		// Copied so the actions may write into it; the tests expect the copy to hold repo/Cat and
		// source/source.xws.
		Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "testdata", "tmwrkmgr"), root);
		using (RegistryKey k = Registry.CurrentUser.CreateSubKey(RepoKey))
		{
			// GetValue(null) reads the key's default value; null means none was set, which Dispose
			// takes as the sign to delete the key.
			savedRepo = (string)k.GetValue(null);
			k.SetValue(null, repo);
		}
		// Run takes the last entry of this static list as the action under way, so entries left by
		// an earlier test would be mistaken for it.
		ActionProcess.Processes.Clear();
		log.Activate();
	}

	public void Dispose()
	{
		log.Deactivate();
		if (savedRepo == null)
			Registry.CurrentUser.DeleteSubKey(RepoKey, false);
		else
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey(RepoKey))
				k.SetValue(null, savedRepo);
		Directory.Delete(root, true);
	}

	/// <summary>
	/// Copies a folder tree depth first; File.Copy throws on a file already at the destination, so
	/// the target is expected to be fresh.
	/// </summary>
	static void Copy(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string f in Directory.GetFiles(from))
			File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
		foreach (string d in Directory.GetDirectories(from))
			Copy(d, Path.Combine(to, Path.GetFileName(d)));
	}


	static void Click(Form f, string text) => All(f).OfType<Button>().First(b => b.Text == text).PerformClick();

	// The parameter of the wizard's page, as the wizard keeps it in its control's Tag.
	static IParameter Page(Form wizard) => (IParameter)All(wizard).First(c => c.Parent != null && c.Parent.Name == "pnlPage" && c.Tag is IParameter).Tag;

	// Runs the program's start on an action, answering its dialogs from inside their modal loops:
	// the wizard through fill, the category question with the next answer (null cancels), any other
	// message box by closing it; the progress window is closed once the action has ended.
	bool Run(string action, string path, Action<Form> fill, params string[] answers)
	{
		// Each category question takes the next answer in order, and a null answer cancels;
		// Dequeue throws on an empty queue, so the answers must cover every question the action
		// asks.
		var queue = new Queue<string>(answers);
		var sw = Stopwatch.StartNew();
		// A Windows Forms timer ticks on the UI thread, so it still fires while a modal dialog
		// runs its own message loop inside Application.Run.
		var t = new System.Windows.Forms.Timer { Interval = 100 };
		t.Tick += (s, e) =>
		{
			// Stopped while the handler runs so that a tick never starts inside another one; it
			// starts again once the handler has done its work.
			t.Stop();
			// After 60 seconds the handler no longer fills or answers dialogs and only closes what
			// it finds, so a test whose dialogs go astray still ends and fails the assertion
			// below.
			bool late = sw.Elapsed.TotalSeconds > 60;
			// The last visible modal form is taken as the innermost dialog.
			Form m = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible);
			ActionProcess p = ActionProcess.Processes.Cast<ActionProcess>().LastOrDefault();
			if (m is ActionWizard && !late)
			{
				fill(m);
				Click(m, "Finish");
			}
			else if (m is QueryBox && !late)
			{
				string a = queue.Dequeue();
				if (a != null)
					((IParameter)All(m).First(c => c.Tag is IParameter).Tag).Value = a;
				Click(m, a != null ? "OK" : "Cancel");
			}
			else if (m != null)
				m.BeginInvoke((MethodInvoker)m.Close);	// a message box, maybe of the worker thread
			else if (p != null && (p.EndTime > p.StartTime || late) && p.myForm != null && p.myForm.Visible)
				p.myForm.Close();
			t.Start();
		};
		t.Start();
		// The constructor itself may refuse the action and set operation_cancelled; then no
		// message loop is started and no tick can run.
		var program = new tmwrkmgr.MainForm(action, path);
		if (!program.operation_cancelled)
			Application.Run(program);
		t.Dispose();
		Assert.True(sw.Elapsed.TotalSeconds < 60, "the program did not end by itself");
		return program.operation_cancelled;
	}

	List<string> Messages()
	{
		Thread.Sleep(300);	// the logbook captures on its own thread
		var l = new List<string>();
		for (int i = 0; i < log.GetSize(); i++)
			l.Add(log.GetMessage(i).Text);
		return l;
	}

	/// <summary>
	/// Makes paths comparable whatever separators they were written with: "C:\ws\new\" becomes
	/// "C:/ws/new".
	/// </summary>
	static string Norm(string p) => p.Replace('\\', '/').TrimEnd('/');

	[Fact]
	public void CreateWritesTheFoldersAndAWorkspaceThatOpensWithTheChosenValues()
	{
		string dest = Path.Combine(root, "new");
		string project = Path.Combine(root, "R&D's project");	// written as it is named
		string splash = Path.Combine(root, "splash.png"), bg = Path.Combine(root, "bg.png");
		Directory.CreateDirectory(dest);
		Directory.CreateDirectory(project);
		string tpl = Path.Combine(repo, "Cat", "Template");
		Directory.CreateDirectory(Path.Combine(tpl, "Types"));
		Directory.CreateDirectory(Path.Combine(tpl, "Bitmaps"));
		using (var b = new Bitmap(8, 8)) { b.Save(splash); b.Save(bg); b.Save(Path.Combine(tpl, "Bitmaps", "logo.png")); }

		bool cancelled = Run("CREATE", dest, w =>
		{
			// The first page groups the identity fields in the order ID, name, author, as the
			// assertions on w2 read them back.
			IParameter[] id = ((GroupOfFields)Page(w)).Parameters;
			id[0].Value = "BENCH";
			id[1].Value = "Bench";
			id[2].Value = "Tester";
			Click(w, "Next >");
			IParameter[] deco = ((GroupOfFields)Page(w)).Parameters;
			deco[0].Value = splash;
			// Durations and layout are given as text; "3" is read back below as
			// ImageLayout.Stretch, the member with that value.
			deco[1].Value = "5";
			deco[2].Value = bg;
			deco[3].Value = "3";
			Click(w, "Next >");
			Page(w).Value = project;
			Click(w, "Next >");
			// check the repository's template as a user's click does
			var browser = (RepositoryBrowser)Page(w).GetType().GetField("browser", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Page(w));
			TreeView tree = All(w).OfType<TreeView>().Single();
			TreeNode template = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Template");
			template.Checked = true;
			// The browser's AfterCheck handler is called directly, with ByMouse as the action, as
			// a user's click would raise it.
			typeof(RepositoryBrowser).GetMethod("treeElements_AfterCheck", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(browser, new object[] { tree, new TreeViewEventArgs(template, TreeViewAction.ByMouse) });
		});

		Assert.False(cancelled);
		Assert.Contains("Your workspace is ready !", Messages());
		foreach (string f in new[] { "Types", "Bitmaps", "Tools", "Models", "Renderers" })
			Assert.True(Directory.Exists(Path.Combine(dest, f)), f);
		var w2 = new WorkspaceDef(dest);
		Assert.True(w2.IsValid);
		Assert.Equal(new[] { "BENCH", "Bench", "Tester" }, new[] { w2.ID, w2.Name, w2.Author });
		Assert.Equal(Norm(splash), Norm(w2.SplashScreenBitmap));
		Assert.Equal(5, w2.SplashScreenDuration);
		Assert.Equal(Norm(bg), Norm(w2.BgImage));
		Assert.Equal(ImageLayout.Stretch, w2.BgLayout);
		Assert.Equal(Norm(project), Norm(w2.ProjectPath));
		// Checking the template yields one selection that ignores everything and then adds the
		// template's model, Stock.xml.
		ElementSelection sel = w2.ModelsPath.Cast<ElementSelection>().Single(s => s.Rule == ElementSelectionRule.IgnoreAllThenAdd);
		Assert.Equal(Norm(Path.Combine(repo, "Cat", "Template")), Norm(sel.WorkspacePath));
		Assert.Equal("Stock.xml", Path.GetFileName(Norm((string)sel.RuleSettings.Cast<string>().Single())));
		// and the new workspace loads the template's model it names
		var gm = new GeneralManager(new ActionsWorkspace(), WorkspaceDef.SystemLogbook);
		gm.LoadDataModels(w2);
		Assert.Contains("Stock", gm.DataManagers.Cast<DataManager>().Select(m => m.Name));
		// the template's types, and the cross reference between the two
		Assert.Contains(Norm(Path.Combine(tpl, "Types")), w2.TypesPath.Cast<string>().Select(Norm));
		var doc = new XmlDocument();
		doc.Load(Path.Combine(tpl, "template.xws"));
		// Creating also writes the new workspace's path back into the template's own definition
		// file.
		Assert.Equal(Norm(dest), Norm(doc.DocumentElement["REFERENCEDBY"]["WORKSPACEPATH"].InnerText));
	}

	[Fact]
	public void CreateRefusesAMissingDestinationAndEnds()
	{
		string dest = Path.Combine(root, "missing");
		// With the destination missing, MainForm is expected to cancel before any wizard opens, so
		// fill may be null.
		Assert.True(Run("CREATE", dest, null));
		Assert.Contains("The destination folder " + dest + " doesn't exist !", Messages());
		Assert.False(Directory.Exists(dest));
	}

	[Fact]
	public void CopyPutsTheWorkspaceInTheCategoryWithItsElementsAndCrossReferences()
	{
		string source = Path.Combine(root, "source");
		// One answer suffices: the category folder Cat inside the repository. The copy is named
		// after the workspace, Source.
		Assert.False(Run("COPY", Path.Combine(source, "source.xws"), null, Path.Combine(repo, "Cat")));

		string copy = Path.Combine(repo, "Cat", "Source");
		Assert.Contains("Your template has been added in your repository !", Messages());
		Assert.True(File.Exists(Path.Combine(copy, "Models", "Orders.xml")));
		Assert.True(File.Exists(Path.Combine(copy, "Bitmaps", "logo.png")));
		var doc = new XmlDocument();
		doc.Load(Path.Combine(copy, "workspace.xws"));
		Assert.Equal(Norm(source), Norm(doc.DocumentElement["REFERENCEDBY"]["WORKSPACEPATH"].InnerText));
		// The icon stays a path relative to the copy, with a backslash, as it is written in the
		// file.
		Assert.Equal(@"Bitmaps\logo.png", doc.DocumentElement["ICON"].InnerText);
		var w = new WorkspaceDef(copy);
		Assert.Equal("Source", w.Name);
		Assert.Equal(16, w.Icon.Width);
		Assert.Equal("Orders", w.GetListOfElements(WorkspaceElementType.Database).Single().Name);
	}

	[Fact]
	public void CopyRefusesAFolderOutsideTheRepositoryAndTheRepositoryItself()
	{
		string outside = Path.Combine(root, "outside");
		Directory.CreateDirectory(outside);
		// A folder outside the repository and the repository root itself are each refused with a
		// message and asked for again; the final null cancels, hence two messages and a true
		// result.
		Assert.True(Run("COPY", Path.Combine(root, "source", "source.xws"), null, outside, repo, null));
		Assert.Equal(2, Messages().Count(m => m == "You must select a folder inside your repository."));
		Assert.False(Directory.Exists(Path.Combine(outside, "Source")));
		Assert.False(Directory.Exists(Path.Combine(repo, "Source")));
	}

	[Fact]
	public void CopyRefusesAnInvalidWorkspaceFile()
	{
		string bad = Path.Combine(root, "bad.xws");
		// A root element with no closing bracket, so the definition can't be parsed as XML.
		File.WriteAllText(bad, "<WORKSPACE");
		Assert.True(Run("COPY", bad, null));
		Assert.Contains("The workspace definition file " + bad + " is not valid !", Messages());
	}

	/// <summary>
	/// Xlib entry points, used to find and close another process's window from the test.
	/// </summary>
	[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string d);
	[DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr d);
	[DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr d, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int n);
	[DllImport("libX11.so.6")] static extern int XFetchName(IntPtr d, IntPtr w, out IntPtr name);
	[DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr d, string name, bool onlyIfExists);
	[DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr d, IntPtr w, bool propagate, IntPtr mask, ref XClientMessageEvent e);
	[DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr d);
	/// <summary>
	/// The fields follow Xlib's client message event, and the struct is given the fixed size of the
	/// event union that XSendEvent copies from.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 192)]
	struct XClientMessageEvent { public int type; public IntPtr serial; public int send_event; public IntPtr display; public IntPtr window; public IntPtr message_type; public int format; public IntPtr l0, l1, l2, l3, l4; }

	// Closes the top-level windows of that title as a window manager's close button does.
	static bool CloseWindows(string title)
	{
		bool found = false;
		// A null name opens the display named by the DISPLAY environment variable.
		IntPtr d = XOpenDisplay(null);
		// Only the root window's direct children are searched, that is, the top-level windows.
		XQueryTree(d, XDefaultRootWindow(d), out IntPtr r, out IntPtr p, out IntPtr children, out int n);
		for (int i = 0; i < n; i++)
		{
			// children points to an array of n window IDs, each IntPtr.Size bytes wide.
			IntPtr w = Marshal.ReadIntPtr(children, i * IntPtr.Size);
			if (XFetchName(d, w, out IntPtr name) != 0 && Marshal.PtrToStringAnsi(name) == title)
			{
				// A WM_DELETE_WINDOW message sent through WM_PROTOCOLS, in 32-bit format, is the
				// close request a window manager sends; the window's client decides whether to
				// close.
				var e = new XClientMessageEvent { type = 33, window = w, message_type = XInternAtom(d, "WM_PROTOCOLS", false), format = 32, l0 = XInternAtom(d, "WM_DELETE_WINDOW", false) };
				// found reports only the send to the last matching window.
				found = XSendEvent(d, w, false, IntPtr.Zero, ref e) != 0;
			}
		}
		XCloseDisplay(d);
		return found;
	}

	[Fact]
	public void TheProgramEndsByItselfAfterARefusal()
	{
		// Runs the built program as its own process on a destination that doesn't exist, so it
		// should refuse the action.
		var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tmwrkmgr.exe") + "\" CREATE \"" + Path.Combine(root, "missing") + "\"")
		{ UseShellExecute = false };
		// MONO_IOMAP=all has Mono map Windows-style paths, with backslashes or differing case,
		// onto the file system.
		psi.EnvironmentVariables["MONO_IOMAP"] = "all";
		using (Process program = Process.Start(psi))
		{
			// its error box bears the tool's name; closing it is all the user does
			var sw = Stopwatch.StartNew();
			// Polls every 200 ms, for up to 30 seconds, until a window of that title has been sent
			// the close request.
			while (!CloseWindows("RepositoryTool") && sw.Elapsed.TotalSeconds < 30)
				Thread.Sleep(200);
			bool ended = program.WaitForExit(30000);
			if (!ended)
				program.Kill();
			Assert.True(ended);
			// An exit code of zero shows that the program ended by itself after the refusal and
			// was not killed.
			Assert.Equal(0, program.ExitCode);
		}
	}
}
