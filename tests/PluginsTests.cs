/*
 * Tests that open the example HostForm on a temporary copy of the plugin test workspace and, as a
 * user would, drive the workspace editor's generation actions and the editors of ITEM, FOLDER and
 * project-path attributes. The constructor copies the workspace, turning its %EDITOR%, %BIN% and
 * %WS% placeholders into real paths, and copies the built handler DLLs into Types. Dispose closes
 * the host and any open forms, clears ActionProcess.Processes and deletes the whole temporary
 * root. Each dialog's reply is registered with Answer before the click or action that opens it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DataToolBox;
using LogManager;
using Parameters;
using RendererHost;
using ToolInterfaces;
using Xunit;
using static UserActions;

// The workspace editor tool and the ITEM and FOLDER type handlers, plug-ins of
// DataToolBox, in the example host over a copy of tests/data/plugins/workspace.
public class PluginsTests : IDisposable
{
	/// <summary>
	/// Item ids in the copied workspace. They are passed to HostForm and compared with saved
	/// attribute values.
	/// </summary>
	const string Laboratory = "1,EDIT/WORKSPACES", LabModel = "7,EDIT/WORKSPACES";
	const string Boxes = "1,EDIT/Shelf", Red = "2,EDIT/Shelf", Green = "3,EDIT/Shelf", Blue = "4,EDIT/Shelf", Attic = "5,EDIT/Shelf";
	static readonly string Bin = Path.GetDirectoryName(typeof(PluginsTests).Assembly.Location);
	/// <summary>
	/// A new folder for each test instance, so tests never share files. Dispose deletes it with
	/// everything under it.
	/// </summary>
	readonly string root = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
	readonly string ws, gen;
	HostForm host;

	// The workspace names the editor's models and tool where the build puts them; the type handlers
	// are the built ones, named after their types.
	public PluginsTests()
	{
		ws = Path.Combine(root, "editor");
		gen = Path.Combine(root, "generated");
		string from = Path.Combine(Bin, "testdata", "plugins", "workspace");
		foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
		{
			// The +1 skips the separator after the source folder, so the subfolder layout is kept
			// under ws.
			string to = Path.Combine(ws, f.Substring(from.Length + 1));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			// Each replacement ends in "/", so paths written after a placeholder in the workspace
			// files join onto it.
			File.WriteAllText(to, File.ReadAllText(f).Replace("%EDITOR%", Path.Combine(Bin, "WorkspaceEditor") + "/")
				.Replace("%BIN%", Bin + "/").Replace("%WS%", ws + "/"));
		}
		// ITEM and FOLDER handlers are copied under their type names, and the selector keeps its
		// own name. The generation test expects three types to be loaded.
		File.Copy(Path.Combine(Bin, "ItemTypeHandler.dll"), Path.Combine(ws, "Types", "ITEM.dll"));
		File.Copy(Path.Combine(Bin, "FolderTypeHandler.dll"), Path.Combine(ws, "Types", "FOLDER.dll"));
		File.Copy(Path.Combine(Bin, "ProjectPathSelector.dll"), Path.Combine(ws, "Types", "ProjectPathSelector.dll"));
		// gen starts out empty. The error test checks that it stays empty, and one regeneration
		// test deletes it first.
		Directory.CreateDirectory(gen);
		Directory.CreateDirectory(Path.Combine(ws, "Bitmaps"));
		// A 5x7 bitmap. The icon widths asserted later are its 5.
		using (var icon = new System.Drawing.Bitmap(5, 7))
			icon.Save(Path.Combine(ws, "Bitmaps", "icon.png"));
		LogbookWriter quiet = new LogbookWriter();
		quiet.SetQuietMode(true);
		// The workspace's system logger runs in quiet mode for these tests.
		WorkspaceDef.SystemLogger = quiet;
	}

	public void Dispose()
	{
		if (host != null)
			host.Dispose();
		// The list is copied before closing, because closing a form removes it from OpenForms.
		// DoEvents then processes the closes before ActionProcess.Processes, which lives on from
		// test to test, is cleared.
		foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
			f.Close();
		Application.DoEvents();
		ActionProcess.Processes.Clear();
		Directory.Delete(root, true);
	}

	HostForm Open(string id)
	{
		host = new HostForm(ws, id, null);
		host.Show();
		// Lets the shown host process its pending messages before tests look up its editor.
		Application.DoEvents();
		return host;
	}




	// The wizard "Generate workspace": its destination folder, then whether to run the workspace (null: as offered).
	static void Wizard(string dest, string run, List<string> shown = null) => Answer(f =>
	{
		if (shown != null)
			shown.Add(f.Text);
		((IParameter)All(f).First(c => c.Tag is IParameter).Tag).Value = dest;
		Btn(f, "Next >").PerformClick();
		if (run != null)
			((IParameter)All(f).First(c => c.Tag is IParameter).Tag).Value = run;
		Btn(f, "Finish").PerformClick();
	});

	/// <summary>
	/// Single: the host must show exactly one ItemEditor.
	/// </summary>
	Control Editor => All(host).OfType<ItemEditor>().Single();

	void Save() => host.Tools.Items.Cast<ToolStripItem>().First(i => i.Text == "Save").PerformClick();

	/// <summary>
	/// Finds the control whose Tag is the parameter with this Name, and returns that parameter.
	/// </summary>
	static IParameter Field(Control editor, string attribute) =>
		(IParameter)All(editor).First(c => c.Tag is IParameter && ((IParameter)c.Tag).Name == attribute).Tag;

	[Fact]
	public void GenerationWritesAWorkspaceThatOpensWithItsModelsToolsRenderersTypesAndReports()
	{
		// The type count is static across tests, so the check is made relative to the count read
		// before opening.
		int types = ParametersManager.NumberOfExternalTypes;
		Open(Laboratory);
		// the workspace's three types, loaded once
		Assert.Equal(types + 3, ParametersManager.NumberOfExternalTypes);
		GeneralManager editor = host.Manager;
		Wizard(gen, null);
		ActionProcess p = host.RunAction("GENERATION");

		Assert.Equal(ExecutionStatus.Completed, p.Status);
		// its own elements only, not those of the other WORKSPACE item
		Assert.Equal(new[] { "Bitmaps/icon.png", "Laboratory.xws", "Models/Lab.xml", "Renderers/Table.xrd", "Renderers/TabularSeriesRenderer.dll",
			"Reports/Heavy samples.xpt", "Reports/Light samples.xpt", "Tools/Bench.xtl", "Tools/SuiteTests.dll", "Types/ITEM.dll" },
			Directory.GetFiles(gen, "*", SearchOption.AllDirectories).Select(f => f.Substring(gen.Length + 1)).Where(f => !f.StartsWith("Project/")).OrderBy(f => f, StringComparer.Ordinal));
		Assert.Equal(gen, editor.GetNodeById(Laboratory).Attributes["LASTGENERATION"].Value);

		// the host runs the generated workspace, as offered, with its icons
		GeneralManager gm = host.Manager;
		// Once the generated workspace runs, the host holds a new manager, not the editor's.
		Assert.NotSame(editor, gm);
		Assert.Equal(new[] { "Lab" }, gm.Models.Select(m => m.ModelName));
		DataManager lab = gm.GetDataManagerByName("Lab");
		XmlNode sample = lab.GetModelByName("SAMPLE");
		Assert.Equal("Sample", sample.Attributes["NAME"].Value);
		Assert.Equal("mandatory=yes", lab.GetAttributeDef("SAMPLE", "NAME").Attributes["OPTIONS"].Value);
		Assert.Equal(new[] { "rock", "soil" }, lab.GetAttributeDef("SAMPLE", "KIND").ChildNodes.Cast<XmlNode>().Select(e => e.Attributes["VALUE"].Value));
		Assert.Equal("Weights", sample.SelectSingleNode("zenrovex:MULTIVIEW/zenrovex:VIEW", DataManager.NamespaceManager).Attributes["TITLE"].Value);
		Assert.Equal("AFTCREATE", sample.SelectSingleNode("zenrovex:TRIGGER", DataManager.NamespaceManager).Attributes["EVENT"].Value);
		Assert.Equal(new[] { "WEIGH" }, gm.Tools.Cast<DataToolBox.Tool>().Single(t => t.Name == "Bench").Actions.Keys.Cast<string>());
		Assert.True(gm.Renderers.ContainsKey("Table"));
		Assert.Equal(5, ((RendererMode)((RendererHandler)gm.Renderers["Table"]).Modes[0]).Icon.Width);
		DataToolBox.Tool bench = gm.Tools.Cast<DataToolBox.Tool>().Single(t => t.Name == "Bench");
		Assert.Equal(new[] { 5, 5 }, new[] { bench.Icon.Width, ((DataToolBox.Action)bench.Actions["WEIGH"]).Icon.Width });
		Report report = gm.Reports.Cast<Report>().Single(r => r.Name == "Heavy samples");
		Assert.Equal("//SAMPLE[@WEIGHT > %%MIN%%]", report.Query);
		Assert.Equal(5, report.Icon.Width);
		Assert.Equal(new[] { "Heavy samples: MIN", "Light samples: MAX" }, gm.Reports.Cast<Report>()
			.Select(r => r.Name + ": " + string.Join(",", r.Parameters.Cast<IParameter>().Select(a => a.Name))).OrderBy(n => n));
		XmlDocument attr = new XmlDocument();
		attr.LoadXml("<ATTRIBUTE NAME='SEE' TYPE='ITEM'/>");
		// A TYPE of ITEM is now built by the copied handler's own Parameter class.
		Assert.Equal("ItemTypeHandler.Parameter", ParametersManager.BuildParameter(attr.DocumentElement).GetType().FullName);
	}

	[Fact]
	public void RegenerationWritesToTheSameFolderWithoutTheWizardAndRunsTheWorkspace()
	{
		Open(Laboratory);
		var wizards = new List<string>();
		// "NO" keeps the host on the editor, so a second action can run on it.
		Wizard(gen, "NO", wizards);
		Assert.Equal(ExecutionStatus.Completed, host.RunAction("GENERATION").Status);
		// A generated file is removed to show that regeneration writes it again.
		File.Delete(Path.Combine(gen, "Models", "Lab.xml"));

		// the folder is not empty: the user confirms
		Answer(f =>
		{
			wizards.Add(f.Text);
			Btn(f, "OK").PerformClick();
		});
		ActionProcess p = host.RunAction("REGENERATION");

		Assert.Equal(ExecutionStatus.Completed, p.Status);
		// The wizard appears only for the first generation. Regeneration only asks for
		// confirmation of the non-empty folder.
		Assert.Equal(new[] { "Generate workspace", "Confirm statement from WorkspaceEditor" }, wizards);
		Assert.True(File.Exists(Path.Combine(gen, "Models", "Lab.xml")));
		Assert.Equal("Laboratory", host.Text);
		Assert.Equal(new[] { "Lab" }, host.Manager.Models.Select(m => m.ModelName));
	}

	[Fact]
	public void RegenerationOfAWorkspaceNeverGeneratedAsksWhereToGenerate()
	{
		Directory.Delete(gen);	// a folder not made yet
		Open(Laboratory);
		var wizards = new List<string>();
		Wizard(gen, "NO", wizards);
		ActionProcess p = host.RunAction("REGENERATION");

		Assert.Equal(ExecutionStatus.Completed, p.Status);
		// With no earlier generation, regeneration falls back to the wizard and creates the
		// missing folder.
		Assert.Equal(new[] { "Generate workspace" }, wizards);
		Assert.True(File.Exists(Path.Combine(gen, "Laboratory.xws")));
		// the editor shows the item as the action left it, and Undo takes the action back
		Assert.Equal(gen, Field(Editor, "LASTGENERATION").Value);
		host.Manager.Undo();
		// Undo puts LASTGENERATION back to empty.
		Assert.Equal("", host.Manager.GetNodeById(Laboratory).Attributes["LASTGENERATION"].Value);
	}

	[Fact]
	public void ActionOnAnItemThatIsNotAWorkspaceReportsTheError()
	{
		Open(LabModel);
		string shown = null;
		Answer(f =>
		{
			shown = f.Text;
			// The message box is closed, and its title is kept for the assertion below.
			f.Close();
		});
		ActionProcess p = host.RunAction("GENERATION");

		Assert.Equal(ExecutionStatus.Failed, p.Status);
		// Levels 255 and the action's name select every message that action logged.
		var log = new LogBook { Levels = 255, ActionName = p.LogWriter.ActionName };
		log.GetAllMessages(0);
		Assert.Contains(Enumerable.Range(0, log.GetSize()), i => log.GetMessage(i).Text == "Selected item is not a Workspace Item !");
		Assert.Equal("WorkspaceEditor", shown);
		Assert.Empty(Directory.GetFileSystemEntries(gen));
	}

	[Fact]
	public void ItemAttributeShowsThePickedItemsByPathSavesTheirIdsOpensAndRemovesThem()
	{
		Open(Red);
		IParameter see = Field(Editor, "SEE");
		TableLayoutPanel pnl = (TableLayoutPanel)see.FormControl;
		ListView lst = All(pnl).OfType<ListView>().Single();
		// Browse, remove and open sit in column 1, rows 0 to 2, of the attribute's panel.
		Button browse = (Button)pnl.GetControlFromPosition(1, 0), remove = (Button)pnl.GetControlFromPosition(1, 1), open = (Button)pnl.GetControlFromPosition(1, 2);

		// the boxes checked in the dialog are kept, not the folder of boxes (the attribute's filter)
		Answer(f =>
		{
			TreeView tree = All(f).OfType<TreeView>().Single();
			foreach (TreeNode n in Nodes(tree.Nodes).Where(n => new[] { Boxes, Green, Blue }.Contains(((XmlNode)n.Tag).Attributes["ID"].Value)))
				n.Checked = true;
			Btn(f, "Ok").PerformClick();
		});
		browse.PerformClick();

		// The checked Boxes folder is left out. Items are listed by their path.
		Assert.Equal(new[] { @"\\Shelf\Boxes\Green", @"\\Shelf\Boxes\Blue" }, lst.Items.Cast<ListViewItem>().Select(i => i.Text));
		Assert.Equal(Green, lst.Items[0].ImageKey);	// its picture, PIC, is its icon
		Save();
		// The saved value holds the ids joined with ';', in list order.
		Assert.Equal(Green + ";" + Blue, host.Manager.GetNodeById(Red).Attributes["SEE"].Value);

		lst.Items[0].Selected = true;
		remove.PerformClick();
		Assert.Equal(Blue, see.Value);
		lst.Items[0].Selected = true;
		// Opening a listed item makes it the host's current item.
		open.PerformClick();
		Assert.Same(host.Manager.GetNodeById(Blue), host.Item);
	}

	[Fact]
	public void ItemsPickedLatelyAreOfferedAgainInTheNextEditor()
	{
		Open(Red);
		Answer(f =>
		{
			TreeView tree = All(f).OfType<TreeView>().Single();
			Nodes(tree.Nodes).Single(n => ((XmlNode)n.Tag).Attributes["ID"].Value == Green).Checked = true;
			Btn(f, "Ok").PerformClick();
		});
		((Button)((TableLayoutPanel)Field(Editor, "SEE").FormControl).GetControlFromPosition(1, 0)).PerformClick();

		// A new editor, on another item, for the same attribute.
		host.ShowItem(host.Manager.GetNodeById(Blue));
		string[] recent = null;
		Answer(f =>
		{
			recent = All(f).OfType<ListBox>().Single().Items.Cast<string>().ToArray();
			Btn(f, "Cancel").PerformClick();
		});
		((Button)((TableLayoutPanel)Field(Editor, "SEE").FormControl).GetControlFromPosition(1, 0)).PerformClick();

		// The recent list offers the path of the item picked in the earlier editor.
		Assert.Equal(new[] { @"\\Shelf\Boxes\Green" }, recent);
	}

	[Fact]
	public void FolderAttributeShowsThePickedFoldersPathAndSavesItsId()
	{
		Open(Red);
		IParameter place = Field(Editor, "PLACE");
		string[] offered = null;
		Answer(f =>
		{
			TreeView tree = All(f).OfType<TreeView>().Single();
			offered = Nodes(tree.Nodes).Select(n => n.Text).ToArray();
			tree.SelectedNode = Nodes(tree.Nodes).Single(n => ((XmlNode)n.Tag).Attributes["ID"].Value == Attic);
			Btn(f, "Ok").PerformClick();
		});
		Btn(place.FormControl, "...").PerformClick();

		// folders only: no box
		Assert.Contains("Attic", offered);
		// The folder dialog lists folders and leaves boxes out.
		Assert.DoesNotContain("Red", offered);
		// The text box shows the folder's path, while the value saved below is its id.
		Assert.Equal(@"\\Shelf\Boxes\Attic", All(place.FormControl).OfType<TextBox>().Single().Text);
		Save();
		Assert.Equal(Attic, host.Manager.GetNodeById(Red).Attributes["PLACE"].Value);

		// an editor of the saved item shows the folder again, and keeps it
		host.ShowItem(host.Manager.GetNodeById(Red));
		place = Field(Editor, "PLACE");
		Assert.Equal(@"\\Shelf\Boxes\Attic", All(place.FormControl).OfType<TextBox>().Single().Text);
		Assert.Equal(Attic, place.Value);
		// TextHandler turns an id into the path shown.
		Assert.Equal(@"\\Shelf\Boxes\Attic", place.TextHandler(Attic));

		// OK on a node that is no folder (greyed) changes nothing
		Answer(f =>
		{
			TreeView tree = All(f).OfType<TreeView>().Single();
			tree.SelectedNode = Nodes(tree.Nodes).First(n => n.ForeColor == System.Drawing.SystemColors.GrayText);
			Btn(f, "Ok").PerformClick();
		});
		Btn(place.FormControl, "...").PerformClick();
		// OK on a greyed node keeps the earlier value.
		Assert.Equal(Attic, place.Value);
	}

	[Fact]
	public void ProjectPathTypedInTheEditorIsItsValueAndReportsTheChange()
	{
		Open(Laboratory);
		IParameter paths = Field(Editor, "PROJECTPATH");
		var changes = new List<string>();
		paths.ValueChanged += (s, e) => changes.Add(e.NewValue);
		TextBox typed = All(paths.FormControl).OfType<TextBox>().Single();
		typed.Text = "Trials";
		// OnLeave is protected and is called by reflection, as when focus leaves the box. It
		// raises ValueChanged once, with the typed text.
		typeof(Control).GetMethod("OnLeave", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(typed, new object[] { EventArgs.Empty });
		Assert.Equal(new[] { "Trials" }, changes);
		Save();
		Assert.Equal("Trials", host.Manager.GetNodeById(Laboratory).Attributes["PROJECTPATH"].Value);
	}

	/// <summary>
	/// Walks the tree depth-first, yielding each node before its children.
	/// </summary>
	static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
	{
		foreach (TreeNode n in nodes)
		{
			yield return n;
			foreach (TreeNode c in Nodes(n.Nodes))
				yield return c;
		}
	}
}
