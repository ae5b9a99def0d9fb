using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DataToolBox;
using LogManager;
using Parameters;
using ToolInterfaces;
using Xunit;
using static UserActions;

namespace ActionsTestTool
{
	// The tool of the test workspace's Tools\Bench.xtl: the .xtl names the test assembly as its
	// library, whose class named Tool DataToolBox creates.
	public class Tool : ITool
	{
		/// <summary>
		/// Static because DataToolBox, not the test, creates the tool; the test constructor resets
		/// both, and Interlocked keeps counts from worker threads exact.
		/// </summary>
		public static int Ticks, Weighs;

		public IProcessContext RunAfter { get { return null; } }
		public string[] Init(IWorkspace wrk, ILogbookWriter log) { return new[] { "Lab" }; }
		public void BuildDataPacket(DataPacket pkt, DataObject o) { }
		public void FillDataObject(DataObject obj, DataPacket Item) { }
		public IParameter[] GetConfigSet() { return null; }

		// A test asks for another answer through the process parameters.
		public InitResult InitializeAction(IProcessContext Context)
		{
			// A test puts an InitResult under "init": Abort makes the process Failed and Stop
			// makes it Cancelled, and the item's weight is left as it was.
			if (Context.Parameters != null && Context.Parameters["init"] != null)
				return (InitResult)Context.Parameters["init"];
			return InitResult.Continue;
		}

		public ExecutionResult PerformAction(IProcessContext Context)
		{
			// Any value under "throw" makes the action fail while it works.
			if (Context.Parameters != null && Context.Parameters["throw"] != null)
				throw new InvalidOperationException("The scale is broken");
			// TICK only counts, for the Clock timer trigger.
			if (Context.ActionToPerform == "TICK")
			{
				Interlocked.Increment(ref Ticks);
				return ExecutionResult.Successfull;
			}
			// WEIGH: two steps, and the weight of the items it was given
			Interlocked.Increment(ref Weighs);
			// The process shows these two steps and then one of its own for committing data
			// transactions.
			Context.AddSteps(new[] { "Weigh", "Label" });
			Context.StartStep(1);
			// The pause keeps each run going long enough for tests to see it Running or Waiting
			// and to cancel it.
			Thread.Sleep(300);
			// These are the packet's items; the test shows the live item changes once the process
			// commits.
			foreach (XmlNode n in Context.DataContext.Items)
				n.Attributes["WEIGHT"].Value = "999";
			Context.CompleteStep(1, 2);
			Context.CompleteStep(2);
			return ExecutionResult.Successfull;
		}
	}
}

// DataToolBox's actions and processes, triggers, baselines, reports and item editors,
// on a copy of the test workspace opened as a workspace window would open it.
public class DataToolBoxActionsTests : IDisposable
{
	/// <summary>
	/// IDs of nodes in the copied LabDB.XML, named after the items the tests find there.
	/// </summary>
	const string Samples = "1,LAB/Lab", Granite = "3,LAB/Lab", Chalk = "4,LAB/Lab", Measures = "5,LAB/Lab";
	/// <summary>
	/// The folder of the test assembly, written into Bench.xtl as the tool's library folder.
	/// </summary>
	static readonly string Bin = Path.GetDirectoryName(typeof(DataToolBoxActionsTests).Assembly.Location);
	/// <summary>
	/// A new folder for each test instance, deleted by Dispose.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "dtbactions-" + Guid.NewGuid().ToString("N"));
	readonly string project;
	/// <summary>
	/// One workspace per test instance, kept so tests can reach its baseline.
	/// </summary>
	readonly ActionsWorkspace wrk = new ActionsWorkspace();
	GeneralManager gm;


	public DataToolBoxActionsTests()
	{
		// Report builds its temporary files in %TEMP%
		Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());
		// Each test works on its own copy of the test workspace.
		DataToolBoxTests.CopyWorkspace(dir);
		string xtl = Path.Combine(dir, "Tools", "Bench.xtl");
		// The relative path in Bench.xtl becomes the test binaries folder, where the tool's
		// assembly is.
		File.WriteAllText(xtl, File.ReadAllText(xtl).Replace(@"..\..\", Bin + "/"));
		project = Path.Combine(dir, "Project");
		// The counters are static, so they are reset for each test.
		ActionsTestTool.Tool.Ticks = ActionsTestTool.Tool.Weighs = 0;
	}

	public void Dispose()
	{
		// Triggers are stopped first so no timer starts an action while the forms close.
		if (gm != null)
			gm.StopPeriodicTriggers();
		// The forms are copied to a list first, since closing a form changes
		// Application.OpenForms.
		foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
			f.Close();
		Application.DoEvents();
		// The process list is static and would otherwise carry one test's processes into the next.
		ActionProcess.Processes.Clear();
		Directory.Delete(dir, true);
	}

	// Opens the workspace copy as a workspace window does, live in the baseline given if any.
	GeneralManager Open(string baseline = null)
	{
		// A baseline name adds a BASELINE element to Laboratory.xws and copies the project's data
		// file into a folder of that name, where that baseline's data is kept.
		if (baseline != null)
		{
			string xws = Path.Combine(dir, "Laboratory.xws");
			File.WriteAllText(xws, File.ReadAllText(xws).Replace("</WORKSPACE>", "<BASELINE>" + baseline + "</BASELINE></WORKSPACE>"));
			Directory.CreateDirectory(Path.Combine(project, baseline));
			File.Copy(Path.Combine(project, "LabDB.XML"), Path.Combine(project, baseline, "LabDB.XML"));
		}
		LogbookWriter quiet = new LogbookWriter();
		quiet.SetQuietMode(true);
		// The system logger is replaced with a quiet one before the definition is loaded.
		WorkspaceDef.SystemLogger = quiet;
		WorkspaceDef def = new WorkspaceDef(dir);
		FileInput.WorkspaceDirectory = WorkspaceDef.WorkspaceDirectory;
		// wrk.BL is a Baseline for the name in the definition, or null when it has none.
		wrk.BL = String.IsNullOrEmpty(def.BaselineName) ? null : new Baseline(def.BaselineName);
		gm = new GeneralManager(wrk, WorkspaceDef.SystemLogbook);
		wrk.Manager = gm;
		gm.LoadDataModels(def);
		gm.LoadProjects(def);
		// No renderers are loaded.
		gm.LoadTools(def);
		gm.LoadReports(def);
		return gm;
	}

	/// <summary>
	/// Node gives the live node; Packet wraps the nodes given, which
	/// DataPacketHoldsCopiesOfItemsSearchesThemAndClones shows become copies.
	/// </summary>
	XmlNode Node(string id) => gm.GetNodeById(id);
	DataPacket Packet(params string[] ids) => new DataPacket(gm, new ArrayList(ids.Select(Node).ToList()));
	/// <summary>
	/// The data manager of the Lab model, used for triggers, deletions and read-only checks.
	/// </summary>
	DataManager Lab => gm.GetDataManagerByName("Lab");




	// A question of the log (QueryBox) answered with a value for its parameter.
	static void Reply(string value) => Answer(f =>
	{
		// The first control tagged with an IParameter is taken as the question's field.
		Control c = All(f).First(x => x.Tag is IParameter);
		((IParameter)c.Tag).Value = value;
		Btn(f, "OK").PerformClick();
	});

	// Processes run on worker threads that Invoke on this one.
	static void WaitFor(Func<bool> cond)
	{
		// Polls every 10 ms for up to 10 s while pumping messages; a condition still false then
		// fails the test, and one more DoEvents runs what the last Invoke posted.
		var sw = Stopwatch.StartNew();
		while (!cond() && sw.ElapsedMilliseconds < 10000)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		Assert.True(cond());
		Application.DoEvents();
	}

	/// <summary>
	/// Any of the three end states counts as done.
	/// </summary>
	static bool Done(ActionProcess p) => p.Status == ExecutionStatus.Completed || p.Status == ExecutionStatus.Failed || p.Status == ExecutionStatus.Cancelled;

	/// <summary>
	/// A trigger is switched on by setting its parameter in the data manager's config set to YES.
	/// </summary>
	static void EnableTrigger(DataManager dm, IWorkspace w, string name) =>
		dm.GetConfigSet(w).First(p => p.Name == name).Value = "YES";

	[Fact]
	public void ToolActionRunsOnSelectedItemsWithItsProgressWindowAndLog()
	{
		Open();
		DataToolBox.Action weigh = gm.GetToolAction("WEIGH");
		ActionProcess p = gm.PerformAction(weigh, new Hashtable(), Packet(Chalk));
		WaitFor(() => Done(p));

		// the tool changed its copy of the item; the transaction reached the data
		Assert.Equal(ExecutionStatus.Completed, p.Status);
		Assert.Equal("999", Node(Chalk).Attributes["WEIGHT"].Value);
		// OriginalDataContext keeps the item as it was before the run, weight 40.
		Assert.Equal("40", p.OriginalDataContext.Items.Cast<XmlNode>().Single().Attributes["WEIGHT"].Value);

		Form detail = p.myForm;
		Assert.True(detail.Visible);
		ListView steps = Ctl<ListView>(detail, "lstSteps");
		// The third step is the commit the process adds after the tool's two.
		WaitFor(() => steps.Items.Count == 3);
		Assert.Equal(new[] { "Weigh", "Label", "Commit data transactions" }, steps.Items.Cast<ListViewItem>().Select(i => i.Text));
		Assert.All(steps.Items.Cast<ListViewItem>(), i => Assert.Equal("Completed", i.SubItems[1].Text));

		Btn(detail, "View log").PerformClick();
		ProcessLog log = Application.OpenForms.OfType<ProcessLog>().Single();
		ListView messages = Ctl<ListView>(log, "lstMessages");
		// The message list is virtual, so its rows are read by index up to VirtualListSize.
		var texts = Enumerable.Range(0, messages.VirtualListSize).Select(i => messages.Items[i].SubItems[1].Text).ToList();
		Assert.Contains("Action is started", texts);
		Assert.Contains("Step Weigh is completed", texts);
		ListView transactions = Ctl<ListView>(log, "lstTransactions");
		ListViewItem t = transactions.Items.Cast<ListViewItem>().Single();
		// Columns 0, 2, 3 and 4 of the transaction row hold its kind, the attribute, the old value
		// and the new one.
		Assert.Equal(new[] { "Edit attribute value", "WEIGHT", "40", "999" }, new[] { 0, 2, 3, 4 }.Select(k => t.SubItems[k].Text));

		// a commit takes an attribute removed from an item and passes over a text changed in it
		var commit = new TransactionManager(gm) { AuthorizedTransactions = TransactionTypes.All };
		// All transaction types are allowed and every access check passes.
		commit.IsAccessGranted += (a, n) => true;
		DataPacket copy = Packet(Granite);
		commit.BindToItems(copy);
		XmlElement granite = (XmlElement)copy.Items[0];
		granite.RemoveAttribute("TYPE");
		granite.AppendChild(granite.OwnerDocument.CreateTextNode("note")).Value = "new note";
		commit.Commit();
		Assert.Null(Node(Granite).Attributes["TYPE"]);
	}

	[Fact]
	public void FailedOrCancelledInitIsReportedAndNothingRuns()
	{
		Open();
		DataToolBox.Action weigh = gm.GetToolAction("WEIGH");
		// Both init answers settle at once: the statuses are checked with no wait.
		ActionProcess failed = gm.PerformAction(weigh, new Hashtable { { "init", InitResult.Abort } }, Packet(Chalk));
		ActionProcess cancelled = gm.PerformAction(weigh, new Hashtable { { "init", InitResult.Stop } }, Packet(Chalk));

		Assert.Equal(ExecutionStatus.Failed, failed.Status);
		Assert.Equal(ExecutionStatus.Cancelled, cancelled.Status);
		// A failed init never shows the progress window.
		Assert.False(failed.myForm.Visible);
		Assert.Equal("40", Node(Chalk).Attributes["WEIGHT"].Value);
		// A LogBook named after the action's log reads back its messages.
		var log = new LogBook { Levels = 255, ActionName = failed.LogWriter.ActionName };
		log.GetAllMessages(0);
		Assert.Contains(Enumerable.Range(0, log.GetSize()), i => log.GetMessage(i).Text == "Action is aborted");

		// a tool that throws while it works: the action fails
		ActionProcess thrown = gm.PerformAction(weigh, new Hashtable { { "throw", true } }, Packet(Chalk));
		WaitFor(() => Done(thrown));
		Assert.Equal(ExecutionStatus.Failed, thrown.Status);

		// Cancel in the progress window of a running action: it ends cancelled
		ActionProcess stopped = gm.PerformAction(weigh, new Hashtable(), Packet(Granite));
		// The tool's pause gives time to click Cancel while the process is Running; the sleep and
		// DoEvents after it let the worker stop.
		WaitFor(() => stopped.Status == ExecutionStatus.Running);
		Ctl<Button>(stopped.myForm, "btnCancel").PerformClick();
		Thread.Sleep(200);
		Application.DoEvents();
		Assert.Equal(ExecutionStatus.Cancelled, stopped.Status);
		log = new LogBook { Levels = 255, ActionName = stopped.LogWriter.ActionName };
		log.GetAllMessages(0);
		Assert.Contains(Enumerable.Range(0, log.GetSize()), i => log.GetMessage(i).Text == "Action execution is terminated. Status is Cancelled.");
	}

	[Fact]
	public void QueueShowsARowPerProcessAndAnIncompatibleOneWaitsItsTurn()
	{
		Open();
		var window = new Form();
		// The queue is shown in a window of its own, as HostForm docks one.
		var queue = new ProcessQueue { Dock = DockStyle.Fill };
		window.Controls.Add(queue);
		window.Show();
		DataToolBox.Action weigh = gm.GetToolAction("WEIGH");

		ActionProcess first = gm.PerformAction(weigh, new Hashtable(), Packet(Chalk));
		ActionProcess second = gm.PerformAction(weigh, new Hashtable(), Packet(Granite));

		// the action is not reentrant: the second one waits for the first
		Assert.Equal(ExecutionStatus.Waiting, second.Status);
		// PreviousProcess links the waiting process to the one it follows.
		Assert.Same(first, second.PreviousProcess);
		Application.DoEvents();
		Label title = All(queue).OfType<Label>().Single(l => l.Text == second.ProcessTitle);
		// The queue is a table: a row's status control is in column 2, and a waiting row offers
		// Remove there.
		Control status = queue.GetControlFromPosition(2, queue.GetRow(title.Parent));
		Assert.Equal("Remove", All(status).OfType<Button>().Single().Text);

		WaitFor(() => Done(first) && Done(second));
		Assert.Equal(ExecutionStatus.Completed, second.Status);
		// The second starts only after the first has ended.
		Assert.True(second.StartTime >= first.EndTime);
		Assert.Equal("999", Node(Granite).Attributes["WEIGHT"].Value);
		// Each finished process leaves a Details... button.
		Assert.Equal(2, All(queue).OfType<Button>().Count(b => b.Text == "Details..."));

		// a waiting process removed from the queue leaves it
		ActionProcess third = gm.PerformAction(weigh, new Hashtable(), Packet(Chalk));
		ActionProcess fourth = gm.PerformAction(weigh, new Hashtable(), Packet(Granite));
		Application.DoEvents();
		// Only the fourth is waiting, so the single Remove button is its own.
		All(queue).OfType<Button>().Single(b => b.Text == "Remove").PerformClick();
		Assert.DoesNotContain(fourth, ActionProcess.Processes.Cast<ActionProcess>());
		// Rows for the first, second and third remain.
		Assert.Equal(3, All(queue).OfType<Label>().Count(l => l.Text.StartsWith("Weigh")));
		WaitFor(() => Done(third));
		Thread.Sleep(100);
		// After the third ends, the removed fourth is still Waiting: nothing starts it.
		Assert.Equal(ExecutionStatus.Waiting, fourth.Status);
		queue.Dispose();
	}

	[Fact]
	public void BuiltInToolImportsAFileUnderAnItemAndExportsItems()
	{
		Open();
		// The built-in tool is found by name and has exactly the actions EXPORT and IMPORT.
		DataToolBox.Tool builtIn = gm.Tools.Cast<DataToolBox.Tool>().Single(t => t.Name == "ImportExportTool");
		Assert.Equal(new[] { "EXPORT", "IMPORT" }, builtIn.Actions.Keys.Cast<string>().OrderBy(k => k));

		string file = Path.Combine(dir, "granite.xml");
		Node(Granite).AppendChild(Node(Granite).OwnerDocument.CreateComment("cored twice"));
		// Reply is set up before the export, whose question asks for the file.
		Reply(file);
		ActionProcess export = gm.PerformAction(gm.GetToolAction("EXPORT"), new Hashtable(), Packet(Granite));
		WaitFor(() => Done(export));
		var doc = new XmlDocument();
		doc.Load(file);
		Assert.Equal("Granite", doc.DocumentElement.GetAttribute("NAME"));
		Assert.Equal(2, doc.SelectNodes("/SAMPLE/MEASURES/MEASURE").Count);
		// Exported items carry no ID attributes.
		Assert.Null(doc.SelectSingleNode("//@ID"));

		// back in under the samples, as a new sample with its measures; what the model lacks is left out
		doc.DocumentElement.SetAttribute("NAME", "Basalt");
		// ROCK is not in the model.
		doc.DocumentElement.AppendChild(doc.CreateElement("ROCK"));
		doc.Save(file);
		Reply(file);
		ActionProcess import = gm.PerformAction(gm.GetToolAction("IMPORT"), new Hashtable(), Packet(Samples));
		WaitFor(() => Done(import));
		Assert.Equal(ExecutionStatus.Completed, import.Status);
		XmlNode basalt = Node(Samples).SelectSingleNode("SAMPLE[@NAME='Basalt']");
		// The imported sample is given an ID.
		Assert.NotNull(basalt.Attributes["ID"]);
		// Its measure at index 10 comes back with its value.
		Assert.Equal("2.75", gm.GetItemInSeries(basalt.SelectSingleNode("MEASURES"), "10").Attributes["VALUE"].Value);
		Assert.Null(basalt.SelectSingleNode("ROCK"));
	}

	[Fact]
	public void ModelTriggerRunsItsActionOnItsEvent()
	{
		// a batch trigger of the same name: one setting runs both
		string model = Path.Combine(dir, "Models", "Lab.xml");
		// The trigger element is put before the model's first LINK.
		File.WriteAllText(model, File.ReadAllText(model).Replace("<LINK ", "<TRIGGER NAME=\"Weigh new samples\" EVENT=\"AFTCREATE\" ACTION=\"WEIGH\"/><LINK "));
		Open();
		// Triggers stay off until enabled.
		EnableTrigger(Lab, wrk, "Weigh new samples");
		XmlNode created = gm.CreateItem(Node(Samples), "SAMPLE");

		// after the creation the trigger's action weighs the new sample
		WaitFor(() => created.Attributes["WEIGHT"].Value == "999");
		// The created sample keeps the model's default name.
		Assert.Equal("New sample", created.Attributes["NAME"].Value);

		// after an edit: what the trigger's action commits starts the trigger no more
		EnableTrigger(Lab, wrk, "Weigh edited samples");
		XmlNode old = created.CloneNode(false);
		created.Attributes["WEIGHT"].Value = "1";
		gm.EditItem(created, old);
		WaitFor(() => created.Attributes["WEIGHT"].Value == "999");
		// Weighs is checked after a further pause so a run started by the edit trigger's own
		// commit would be counted: one run for the creation, one for the edit.
		Thread.Sleep(500);
		Assert.Equal(2, ActionsTestTool.Tool.Weighs);
	}

	[Fact]
	public void TimerTriggerRunsPeriodically()
	{
		Open();
		gm.StartPeriodicTriggers();
		Thread.Sleep(300);
		// With the Clock trigger off, nothing ticks.
		Assert.Equal(0, ActionsTestTool.Tool.Ticks);

		EnableTrigger(Lab, wrk, "Clock");
		// Once on, it runs again and again.
		WaitFor(() => ActionsTestTool.Tool.Ticks >= 3);
		gm.StopPeriodicTriggers();
	}

	[Fact]
	public void LiveBaselineRecordsCreationsEditsAndDeletions()
	{
		Open("V1");
		var events = new List<BaselineEventType>();
		// Every event type of the live baseline is collected.
		wrk.BL.BaselineChanged += (bl, e) => events.Add(e.Type);
		XmlNode chalk = Node(Chalk);
		XmlNode old = chalk.CloneNode(false);
		chalk.Attributes["WEIGHT"].Value = "41";
		gm.EditItem(chalk, old);
		XmlNode created = gm.CreateItem(Node(Samples), "SAMPLE");
		Lab.DeleteItem(Node(Granite));
		// Save writes the records to V1.xbl in the project folder.
		wrk.BL.Save();

		var xbl = new XmlDocument();
		xbl.Load(Path.Combine(project, "V1.xbl"));
		// An edit is recorded under the item's ID with BEFORE and AFTER values.
		XmlNode edit = xbl.SelectSingleNode("//*[@ID='" + Chalk + "']/EDIT/ATTRIBUTE[@NAME='WEIGHT']");
		Assert.Equal(new[] { "40", "41" }, new[] { "BEFORE", "AFTER" }.Select(a => edit.Attributes[a].Value));
		Assert.NotNull(xbl.SelectSingleNode("//CREATION[@ID='" + created.Attributes["ID"].Value + "'][@MODEL='SAMPLE']"));
		// A deletion keeps the deleted item's attributes, here NAME.
		Assert.NotNull(xbl.SelectSingleNode("//DELETION[@ID='" + Granite + "']/ATTRIBUTE[@NAME='NAME'][@BEFORE='Granite']"));
		// Distinct keeps the order of first appearance, which is the order of the calls, then
		// Save.
		Assert.Equal(new[] { BaselineEventType.Edit, BaselineEventType.AddChild, BaselineEventType.DeleteChild, BaselineEventType.Save }, events.Distinct().ToArray());
	}

	[Fact]
	public void ClosedBaselineStartsAChildAndShowsItsOwnDataReadOnly()
	{
		Open("V1");
		Baseline v1 = wrk.BL;
		XmlNode chalk = Node(Chalk);
		XmlNode old = chalk.CloneNode(false);
		chalk.Attributes["WEIGHT"].Value = "41";
		gm.EditItem(chalk, old);
		// The edit is saved before the baseline is closed.
		gm.SaveAll();
		var followed = new List<Baseline>();
		v1.BaselineChanged += (bl, e) => followed.Add(bl);

		// The Close dialog is answered with the child's name and description.
		Answer(f =>
		{
			Ctl<TextBox>(f, "txtName").Text = "V2";
			Ctl<TextBox>(f, "txtDescription").Text = "Chalk weighed again";
			Btn(f, "Ok").PerformClick();
		});
		// Closing V1 gives its child V2.
		Baseline v2 = v1.Close();
		Assert.Equal("V2", v2.Name);
		Assert.Same(v1, v2.ParentBaseline);
		Assert.Equal(BaselineState.Closed, v1.State);
		var xbl = new XmlDocument();
		xbl.Load(Path.Combine(project, "V2.xbl"));
		// V2.xbl names its parent.
		Assert.Equal("V1", xbl.DocumentElement.GetAttribute("PARENT"));
		Assert.Equal("Chalk weighed again", xbl.SelectSingleNode("/BASELINE/DESCRIPTION").InnerText);

		// the child goes on from the parent's data
		gm.SwitchToBaseline(v2);
		chalk = Node(Chalk);
		// V2 starts with V1's saved weight.
		Assert.Equal("41", chalk.Attributes["WEIGHT"].Value);
		old = chalk.CloneNode(false);
		chalk.Attributes["WEIGHT"].Value = "42";
		gm.EditItem(chalk, old);
		gm.SaveAll();
		// who followed the closed baseline follows its child
		Assert.Contains(v2, followed);

		// the older baseline shows its own data, read only
		gm.SwitchToBaseline(new Baseline("V1"));
		Assert.Equal("41", Node(Chalk).Attributes["WEIGHT"].Value);
		Assert.True(Lab.IsReadOnly(Node(Chalk)));
		// In a read-only baseline CreateItem returns an item that no parent holds.
		Assert.Null(gm.CreateItem(Node(Samples), "SAMPLE").ParentNode);
		// an editor that showed the read-only data edits the live items again
		var editor = new ItemEditor(gm);
		// The editor first shows Chalk from read-only V1.
		editor.Item = Node(Chalk);
		gm.SwitchToBaseline(v2);
		Assert.Equal("42", Node(Chalk).Attributes["WEIGHT"].Value);
		Assert.False(Lab.IsReadOnly(Node(Chalk)));
		editor.Items = new ArrayList { Node(Granite), Node(Chalk) };
		// After the switch, the new selection's WEIGHT field can be edited again.
		Assert.False(((IParameter)Field(editor, "WEIGHT").Tag).DisplayOnly);
	}

	[Fact]
	public void RecordedChangeIsCancelled()
	{
		Open("V1");
		XmlNode chalk = Node(Chalk);
		XmlNode old = chalk.CloneNode(false);
		chalk.Attributes["WEIGHT"].Value = "41";
		gm.EditItem(chalk, old);

		// The baseline's records for Chalk include one EDIT.
		XmlNode edit = wrk.BL.GetItemEvolutions(chalk).Cast<XmlNode>().Single(n => n.Name == "EDIT");
		// Cancelling the WEIGHT record puts 40 back and leaves no EDIT.
		Assert.True(wrk.BL.CancelEvolution(edit.SelectSingleNode("ATTRIBUTE[@NAME='WEIGHT']")));
		Assert.Equal("40", chalk.Attributes["WEIGHT"].Value);
		Assert.Null(wrk.BL.GetItemEvolutions(chalk).Cast<XmlNode>().FirstOrDefault(n => n.Name == "EDIT"));

		// a creation the user keeps (No) stays, with its record
		XmlNode created = gm.CreateItem(Node(Samples), "SAMPLE");
		XmlNode creation = wrk.BL.GetItemEvolutions(Node(Samples)).Cast<XmlNode>().Single(n => n.Name == "CREATION");
		// No answers the confirmation, so CancelEvolution gives false.
		Answer(f => Btn(f, "No").PerformClick());
		Assert.False(wrk.BL.CancelEvolution(creation));
		Assert.Same(Node(Samples), created.ParentNode);
	}

	[Fact]
	public void BaselineFileDialogListsTheBaselinesOfAFolder()
	{
		Open("V1");
		// A child of V1 saved as V2 with a description.
		new Baseline("V2", wrk.BL) { Description = "Second run" }.Save();
		string[] shown = null;
		Answer(f =>
		{
			// The dialog shows V1 as the root with V2 under it, and V2 is picked.
			TreeView tree = All(f).OfType<TreeView>().Single();
			TreeNode root = tree.Nodes.Cast<TreeNode>().Single();
			shown = new[] { root.Text, root.Nodes.Cast<TreeNode>().Single().Text };
			tree.SelectedNode = root.Nodes[0];
			Btn(f, "Ok").PerformClick();
		});
		// SelectBaselineFile reads the baselines in the project folder.
		Baseline picked = Baseline.SelectBaselineFile(project);

		Assert.Equal(new[] { "V1", "V2" }, shown);
		Assert.Equal("V2", picked.Name);
		Assert.Equal("V1", picked.ParentBaseline.Name);
		Assert.Equal("Second run", picked.Description);
	}

	[Fact]
	public void RenamedLiveBaselineKeepsRecordingAndSavingInItsNewPlace()
	{
		Open("V1");
		// the name of another baseline is refused: the live one keeps its name and files
		new Baseline("V2", wrk.BL);
		Answer(f =>
		{
			Ctl<TextBox>(f, "txtName").Text = "V2";
			// The nested Answer closes the error that Ok raises for a name already in use.
			Answer(error => error.Close());
			Btn(f, "Ok").PerformClick();
		});
		new BaselineProp(wrk.BL).ShowDialog();
		Assert.Equal("V1", wrk.BL.Name);
		Assert.True(File.Exists(Path.Combine(project, "V1.xbl")));

		Answer(f =>
		{
			Ctl<TextBox>(f, "txtName").Text = "V9";
			Btn(f, "Ok").PerformClick();
		});
		// Renaming to V9 gives V9.xbl and a V9 folder.
		new BaselineProp(wrk.BL).ShowDialog();
		Assert.True(File.Exists(Path.Combine(project, "V9.xbl")));
		Assert.True(Directory.Exists(Path.Combine(project, "V9")));

		XmlNode chalk = Node(Chalk);
		XmlNode old = chalk.CloneNode(false);
		chalk.Attributes["WEIGHT"].Value = "41";
		gm.EditItem(chalk, old);
		wrk.BL.Save();
		gm.SaveAll();
		// After the save V1.xbl is gone, the data is written under V9, and V9.xbl keeps V1 as its
		// AKA along with the new edit.
		Assert.False(File.Exists(Path.Combine(project, "V1.xbl")));
		Assert.Contains("WEIGHT=\"41\"", File.ReadAllText(Path.Combine(project, "V9", "LabDB.XML")));
		var xbl = new XmlDocument();
		xbl.Load(Path.Combine(project, "V9.xbl"));
		Assert.Equal("V1", xbl.DocumentElement.GetAttribute("AKA"));
		Assert.NotNull(xbl.SelectSingleNode("//*[@ID='" + Chalk + "']/EDIT"));
	}

	[Fact]
	public void ReportIsBuiltOverTheDataThroughItsStylesheet()
	{
		// a second data file of the model; a report file that is not XML is left out
		File.WriteAllText(Path.Combine(project, "MoreDB.XML"), "<LabDB TITLE='More' MODEL='Lab' ID='LAB/More' LASTID='2'><SAMPLES NAME='Samples' ID='1,LAB/More'><SAMPLE NAME='Basalt' WEIGHT='300' ID='2,LAB/More'/></SAMPLES></LabDB>");
		// Broken.xpt is not well-formed XML.
		File.WriteAllText(Path.Combine(dir, "Reports", "Broken.xpt"), "<REPORT");
		Open();
		// Only one report loads: the broken one is left out.
		Report report = gm.Reports.Cast<Report>().Single();
		string html = Path.Combine(dir, "heavy.html");
		// Build returns the path it wrote.
		Assert.Equal(html, report.Build(gm, html, false));

		var page = new XmlDocument();
		page.LoadXml(File.ReadAllText(html));
		Assert.Equal("Heavy samples (over 100 g)", page.SelectSingleNode("//h1").InnerText);
		// Basalt comes from MoreDB.XML and Granite from LabDB.XML: the report covers both data
		// files of the model.
		Assert.Equal(new[] { "Basalt", "Granite" }, page.SelectNodes("//li").Cast<XmlNode>().Select(n => n.InnerText).OrderBy(n => n));
	}

	[Fact]
	public void ReportDefinitionIsSavedBackToItsFile()
	{
		Open();
		Report report = gm.Reports.Cast<Report>().Single();
		// A %%MIN%% placeholder in the query becomes a parameter named MIN.
		report.Query = "//SAMPLE[@WEIGHT < %%MIN%%]";
		report.Save();

		// it loads again as the report it is now
		gm.Reports.Clear();
		gm.LoadReports(new WorkspaceDef(dir));
		Report again = gm.Reports.Cast<Report>().Single();
		// The query and style come back as saved.
		Assert.Equal("//SAMPLE[@WEIGHT < %%MIN%%]", again.Query);
		Assert.Equal(report.Style, again.Style);
		Assert.Equal("MIN", again.Parameters.Cast<IParameter>().Single().Name);
	}

	[Fact]
	public void ItemIsExportedAsHtmlThroughItsModelStylesheet()
	{
		// a note of the data file among the item's measures
		string data = Path.Combine(project, "LabDB.XML");
		// A comment node goes before the measure with T="0".
		File.WriteAllText(data, File.ReadAllText(data).Replace("<MEASURE T=\"0\"", "<!-- recalibrated --><MEASURE T=\"0\""));
		Open();
		string dest = Path.Combine(dir, "granite");
		// An item whose model has a stylesheet gives an .html file.
		Assert.Equal(dest + ".html", Report.Build(gm, new ArrayList { Node(Granite) }, dest, false));
		var page = new XmlDocument();
		page.LoadXml(File.ReadAllText(dest + ".html"));
		// The body holds the name and the weight; the comment does not show.
		Assert.Equal(new[] { "Granite", "250 g" }, page.SelectNodes("/html/body/*").Cast<XmlNode>().Select(n => n.InnerText));
		// a batch has no stylesheet: its XML
		Assert.Equal(dest + ".xml", Report.Build(gm, new ArrayList { Node("6,LAB/Lab") }, dest, false));
	}

	/// <summary>
	/// The first control of the editor tagged with the IParameter of the named attribute.
	/// </summary>
	static Control Field(Control editor, string attribute) =>
		All(editor).First(c => c.Tag is IParameter && ((IParameter)c.Tag).Name == attribute);

	[Fact]
	public void ItemEditorEditsAnItemsAttributesAndSavesThem()
	{
		Open();
		var editor = new ItemEditor(gm);
		editor.Item = Node(Chalk);
		// A sample's editor has fields for NAME and WEIGHT only.
		Assert.Equal(new[] { "NAME", "WEIGHT" }, All(editor).Where(c => c.Tag is IParameter).Select(c => ((IParameter)c.Tag).Name).OrderBy(n => n));
		Assert.Equal("40", ((IParameter)Field(editor, "WEIGHT").Tag).Value);
		// each label, as high as its field, has room for its line of text: Mono draws none otherwise
		Assert.All(All(editor).OfType<Label>(), l => Assert.True(l.ClientSize.Height - l.Padding.Vertical >= l.Font.Height, l.Text));

		((IParameter)Field(editor, "WEIGHT").Tag).Value = "45";
		// SaveChanges gives 1 here and writes the new weight to the live item.
		Assert.Equal(1, editor.SaveChanges());
		Assert.Equal("45", Node(Chalk).Attributes["WEIGHT"].Value);
	}

	[Fact]
	public void ItemEditorEditsSeveralItemsAtOnce()
	{
		Open();
		var editor = new ItemEditor(gm);
		editor.Items = new ArrayList { Node(Granite), Node(Chalk) };
		// values they do not share show empty
		Assert.Equal("", ((IParameter)Field(editor, "NAME").Tag).Value);

		((IParameter)Field(editor, "WEIGHT").Tag).Value = "70";
		// One save writes the weight to both items.
		Assert.Equal(1, editor.SaveChanges());
		Assert.Equal(new[] { "70", "70" }, new[] { Granite, Chalk }.Select(id => Node(id).Attributes["WEIGHT"].Value));
		// NAME was left empty and not edited, so each item keeps its own name.
		Assert.Equal(new[] { "Granite", "Chalk" }, new[] { Granite, Chalk }.Select(id => Node(id).Attributes["NAME"].Value));

		// a larger selection without Chalk: Chalk keeps its weight
		XmlNode added = gm.CreateItem(Node(Samples), "SAMPLE"), other = gm.CreateItem(Node(Samples), "SAMPLE");
		// Granite and the two new samples, without Chalk.
		editor.Items = new ArrayList { Node(Granite), added, other };
		((IParameter)Field(editor, "WEIGHT").Tag).Value = "80";
		Assert.Equal(1, editor.SaveChanges());
		// Granite and other get 80, Chalk keeps 70.
		Assert.Equal(new[] { "80", "70", "80" }, new[] { Node(Granite), Node(Chalk), other }.Select(n => n.Attributes["WEIGHT"].Value));
		// after one item alone, a selection that holds the earlier ones shows what they share
		editor.Item = Node(Chalk);
		editor.Items = new ArrayList { Node(Granite), added, other, Node(Chalk) };
		// The names differ, so NAME shows empty.
		Assert.Equal("", ((IParameter)Field(editor, "NAME").Tag).Value);
		// a sample that no source of the workspace holds is read only: added to the selection, it locks the form
		XmlElement elsewhere = new XmlDocument().CreateElement("SAMPLE");
		elsewhere.SetAttribute("ID", "1,ARCHIVE/Lab");
		elsewhere.SetAttribute("WEIGHT", "80");
		Assert.True(Lab.IsReadOnly(elsewhere));
		editor.Items = new ArrayList { Node(Granite), added, other, Node(Chalk), elsewhere };
		Assert.True(((IParameter)Field(editor, "WEIGHT").Tag).DisplayOnly);
		// an item of another model added to the selection takes no sample's values
		editor.Items = new ArrayList { Node(Granite), added, other, Node(Chalk), elsewhere, Node("6,LAB/Lab") };
		((IParameter)Field(editor, "WEIGHT").Tag).Value = "90";
		// The save gives 0 and writes nothing to the batch.
		Assert.Equal(0, editor.SaveChanges());
		Assert.Null(Node("6,LAB/Lab").Attributes["WEIGHT"]);
	}

	[Fact]
	public void SeriesEditorWalksAndEditsASeries()
	{
		Open();
		var window = new Form();
		// The SeriesEditor is shown in a window.
		var editor = new SeriesEditor(gm) { Dock = DockStyle.Fill };
		window.Controls.Add(editor);
		window.Show();
		editor.Series = Node(Measures);
		SeriesIndex index = All(editor).OfType<SeriesIndex>().Single();
		ItemEditor item = All(editor).OfType<ItemEditor>().Single();
		// In the index's table, Add is at column 1 row 0 and Next at column 2 row 1.
		Button add = (Button)index.GetControlFromPosition(1, 0), next = (Button)index.GetControlFromPosition(2, 1);

		// the items come by index order; what is edited is saved when moving on
		Assert.Equal("0", index.IndexValue);
		// The first item's VALUE shows 2.70.
		Assert.Equal("2.70", ((IParameter)Field(item, "VALUE").Tag).Value);
		((IParameter)Field(item, "VALUE").Tag).Value = "2.5";
		next.PerformClick();
		Assert.Equal("10", index.IndexValue);
		Assert.Equal("2.75", ((IParameter)Field(item, "VALUE").Tag).Value);
		// Moving on saved 2.5 at index 0.
		Assert.Equal("2.5", gm.GetItemInSeries(Node(Measures), "0").Attributes["VALUE"].Value);
		// Index 10 is the last, so Next is off.
		Assert.False(next.Enabled);

		// a new index: an item is added there
		index.IndexValue = "20";
		// No item sits at 20, so the editor shows none.
		Assert.Null(item.Item);
		add.PerformClick();
		XmlNode added = gm.GetItemInSeries(Node(Measures), "20");
		Assert.Same(added, item.Item);
		// The series now has three items.
		Assert.Equal(3, gm.GetAllItemsOrdered(Node(Measures)).Count);
	}

	[Fact]
	public void DataPacketHoldsCopiesOfItemsSearchesThemAndClones()
	{
		Open("V1");
		DataPacket packet = Packet(Granite, Chalk);
		Assert.Equal(new[] { "Granite", "Chalk" }, packet.Items.Cast<XmlNode>().Select(n => n.Attributes["NAME"].Value));
		// The packet holds copies, not the live nodes.
		Assert.NotSame(Node(Granite), packet.Items[0]);

		// The search runs over the packet's items.
		Assert.Equal(2, packet.PerformSearch(null, "descendant-or-self::MEASURE").Count);
		// A series item is found by its index, "@" and the series ID.
		Assert.Equal("2.75", packet.GetNodeById("10@" + Measures).Attributes["VALUE"].Value);

		var clone = (DataPacket)packet.Clone();
		((XmlNode)clone.Items[1]).Attributes["WEIGHT"].Value = "1";
		// A clone's items are copies too: the change reaches neither the packet nor the live item.
		Assert.Equal("40", ((XmlNode)packet.Items[1]).Attributes["WEIGHT"].Value);
		Assert.Equal("40", Node(Chalk).Attributes["WEIGHT"].Value);
		// The clone shares the manager.
		Assert.Same(gm, clone.Manager);
		// in the baseline and project of the packet
		Assert.Equal(new object[] { packet.Baseline, packet.ProjectPath }, new object[] { clone.Baseline, clone.ProjectPath });
		// Switching the clone to a new Baseline for V1 gives true.
		Assert.True(clone.SwitchToBaseline(new Baseline("V1")));
	}
}

// What a workspace window gives DataToolBox, no more.
class ActionsWorkspace : IWorkspace
{
	/// <summary>
	/// Set by Open right after the manager is made.
	/// </summary>
	public GeneralManager Manager;
	public Baseline BL;
	/// <summary>
	/// Empty profiles.
	/// </summary>
	readonly Hashtable tools = new Hashtable(), renderers = new Hashtable(), attributes = new Hashtable();

	public event IWorkspace.BaselineEventHandler BaselineChanged { add { } remove { } }
	public event IWorkspace.BaselineEventHandler BaselineReferenceChanged { add { } remove { } }
	public event IWorkspace.AccessRightsEventHandler AccessRightsChanged { add { } remove { } }
	public event IWorkspace.DatabaseEventHandler DatabaseSaved { add { } remove { } }
	public event IWorkspace.ProjectReloadedEventHandler ProjectReloaded { add { } remove { } }
	public bool IsInCommandLineMode => false;
	public bool IsLocked => false;
	public IBaseline Baseline => BL;
	public string WorkspaceID => "LAB";
	public Image WorkspaceIcon => null;
	public IDataManager DatabaseManager => Manager;
	public Hashtable UserProfileForTools => tools;
	public Hashtable UserProfileForRenderers => renderers;
	public Hashtable UserProfileForAttributes => attributes;
	public void SetActionsState(XmlNode n) { }
	public void AppendActions(ToolStripItemCollection MenuItems, EventHandler Hdl) { }
	/// <summary>
	/// Wizards are answered OK without being shown.
	/// </summary>
	public DialogResult RunActionWizard(string Title, ArrayList Parameters) => DialogResult.OK;
	public void InitializeToolStrip(ToolStrip ts) { }
	public void SaveFormLayout(string id, Form frm, object userDefinedPrefs) { }
	public void SaveFormLayout(string id, Form frm) { }
	public object RestoreFormLayout(string id, Form frm) => null;
	/// <summary>
	/// ShowItem, RunWorkspace and the other window requests do nothing here.
	/// </summary>
	public void ShowItem(XmlNode Item) { }
	public DataPacket PerformSearch(XmlNode root, string XQuery) => null;
	public string GetItemSource(XmlNode Item) => null;
	public string GetItemTypeDescription(XmlNode Item) => null;
	public void SetFormTitle() { }
	public void SetFormTitle(string Info) { }
	public void RefreshAll() { }
	/// <summary>
	/// Every access is granted.
	/// </summary>
	public bool IsAccessGranted(string Action) => true;
	public bool IsAccessGranted(string Action, string ItemName) => true;
	public string AbsoluteToRelativePath(string p) => WorkspaceDef.AbsoluteToRelativePath(p);
	public string RelativeToAbsolutePath(string p) => WorkspaceDef.RelativeToAbsolutePath(p);
	public void RunWorkspace(string WorkspacePath) { }
}
