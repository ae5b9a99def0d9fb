/*
 * Drives the logbook classes through their public calls and their forms. Messages are posted with
 * the static LogBook.Add and captured by active logbooks on a worker thread. So each test waits
 * until the expected count is reached before checking files, fields or the browser. A form that a
 * call shows is answered in advance by passing Answer the action to perform on it; Click and Ctl
 * find the controls. Logbooks are disposed at the end so that their files are closed before they
 * are read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using LogManager;
using Parameters;
using Xunit;
using static UserActions;

public class LogManagerTests
{
	/// <summary>
	/// Each test instance writes its log files into its own GUID-named temp folder.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "logmgr-" + Guid.NewGuid().ToString("N"));

	public LogManagerTests()
	{
		Directory.CreateDirectory(dir);
	}



	/// <summary>
	/// The &amp; is removed before matching because it marks a mnemonic in WinForms captions, so
	/// "&amp;OK" matches "OK"; First throws when no button matches.
	/// </summary>
	static void Click(Form f, string text) => All(f).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();


	// The logbook's worker captures asynchronously and may Invoke on this thread meanwhile.
	static void WaitFor(Func<bool> cond)
	{
		// Polls for up to 5000 ms, pumping Windows messages each round, so that an Invoke from the
		// worker can run on this thread instead of waiting on it.
		var sw = Stopwatch.StartNew();
		while (!cond() && sw.ElapsedMilliseconds < 5000)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		// Fails the test if the condition is still false after the timeout.
		Assert.True(cond());
		// The short sleep and last DoEvents let work the worker queued after the condition turned
		// true finish before the test goes on.
		Thread.Sleep(50);
		Application.DoEvents();
	}

	static LogMessage Msg(ErrorLevel l, string text, string logger, string action)
	{
		return new LogMessage(l, text) { LoggedBy = logger, ActionName = action };
	}

	/// <summary>
	/// A STR parameter built from an ATTRIBUTE element; the query tests use it as the value the
	/// user fills in.
	/// </summary>
	static IParameter Param()
	{
		var doc = new XmlDocument();
		doc.LoadXml("<ATTRIBUTE NAME='Colour' TYPE='STR' OPTIONS='' DEFAULT_VALUE='' DESC='Colour'/>");
		return ParametersManager.BuildParameter(doc.DocumentElement);
	}

	/// <summary>
	/// Reads every message the logbook holds, by index from 0 to GetSize() - 1.
	/// </summary>
	static List<LogMessage> Captured(LogBook lgb) => Enumerable.Range(0, lgb.GetSize()).Select(lgb.GetMessage).ToList();

	[Fact]
	public void LogbookAttachedToFileRecordsMessagesPassingItsFilter()
	{
		// Two logbooks with the same filter, one on a .log text file and one on an .xlg XML file,
		// so both formats receive the same messages.
		var books = new[] { "f.log", "f.xlg" }.Select(f =>
		{
			var lgb = new LogBook { Name = "Filtered", Levels = (int)(ErrorLevel.Error | ErrorLevel.Warning), Logger = "A", ActionName = "Build" };
			lgb.AttachToFile(Path.Combine(dir, f));
			lgb.Activate();
			return lgb;
		}).ToList();

		// Of the five messages, only the first and the last match level, logger and action
		// together, so each logbook should hold 2.
		LogBook.Add(Msg(ErrorLevel.Error, "kept error", "A", "Build"));
		LogBook.Add(Msg(ErrorLevel.Info, "wrong level", "A", "Build"));
		LogBook.Add(Msg(ErrorLevel.Error, "wrong logger", "B", "Build"));
		LogBook.Add(Msg(ErrorLevel.Error, "wrong action", "A", "Run"));
		LogBook.Add(Msg(ErrorLevel.Warning, "kept warning", "A", "Build"));
		foreach (var lgb in books)
		{
			WaitFor(() => lgb.GetSize() == 2);
			// Dispose closes each file, so the files can be read afterwards.
			lgb.Dispose();
		}

		string[] lines = File.ReadAllLines(Path.Combine(dir, "f.log"));
		Assert.Equal(2, lines.Length);
		// The text format writes ERR for an error message.
		Assert.Contains("ERR", lines[0]);
		Assert.Contains("kept error", lines[0]);
		Assert.Contains("kept warning", lines[1]);

		var doc = new XmlDocument();
		doc.Load(Path.Combine(dir, "f.xlg"));
		Assert.Equal("Filtered", doc.DocumentElement.GetAttribute("NAME"));
		// The .xlg root carries the logbook NAME and a DESCRIPTION child besides the messages,
		// hence the filter on DESCRIPTION.
		Assert.Equal(new[] { "kept error", "kept warning" }, doc.DocumentElement.ChildNodes.Cast<XmlNode>()
			.Where(n => n.Name != "DESCRIPTION").Select(n => n["TEXT"].InnerText));
	}

	[Fact]
	public void ReopeningAnXmlLogAppendsAfterItsMessages()
	{
		string file = Path.Combine(dir, "r.xlg");
		foreach (string text in new[] { "first run", "second run" })
		{
			// A saved logbook reopens its file when activated.
			var lgb = new LogBook { Name = "Reopened", Levels = (int)ErrorLevel.Info, Logger = "R", LogFile = file, DirectToDisk = true };
			if (!File.Exists(file))
				lgb.AttachToFile(file);
			lgb.Activate();
			LogBook.Add(Msg(ErrorLevel.Info, text, "R", null));
			WaitFor(() => lgb.GetSize() == 1);
			lgb.Dispose();
		}

		var doc = new XmlDocument();
		doc.Load(file);
		Assert.Equal(2, doc.SelectNodes("/LOGBOOK/MESSAGE").Count);
		// Each message keeps its own line: nothing of the first run was overwritten.
		Assert.Equal(2, File.ReadAllLines(file).Count(l => l.StartsWith("<MESSAGE")));
	}

	[Fact]
	public void DisposeClosesTheFileWhateverTheWorkerIsDoing()
	{
		// Each Dispose runs on a thread of its own, so that one that hangs fails the test.
		Func<Action, bool> ends = a => Task.Run(a).Wait(5000);
		string file = Path.Combine(dir, "d.xlg");

		// after Deactivate, once the worker has stopped
		var stopped = new LogBook { Name = "Stopped", Levels = (int)ErrorLevel.Info, Logger = "D" };
		stopped.AttachToFile(file);
		stopped.Activate();
		stopped.Deactivate();
		((Thread)typeof(LogBook).GetField("process", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(stopped)).Join();
		Assert.True(ends(stopped.Dispose));
		// a saved logbook never activated
		Assert.True(ends(new LogBook { Name = "Stopped", LogFile = file, DirectToDisk = true }.Dispose));
		// on the thread of its list view, right after a message
		var listed = new LogBook { Name = "Listed", Levels = (int)ErrorLevel.Info, Logger = "D" };
		listed.AttachToFile(file);
		listed.Activate();
		LogBook.Add(Msg(ErrorLevel.Info, "first", "D", null));
		WaitFor(() => listed.GetSize() == 1);
		Assert.True(ends(() =>
		{
			var lv = new ListView();
			// Reading Handle creates the window on this task's thread, which then owns the list
			// view; Dispose then runs on that thread right after a message is posted.
			Assert.NotEqual(IntPtr.Zero, lv.Handle);
			listed.AttachToListView(lv);
			LogBook.Add(Msg(ErrorLevel.Info, "listed", "D", null));
			listed.Dispose();
			lv.Dispose();
		}));

		var doc = new XmlDocument();
		doc.Load(file);
		// All three logbooks use d.xlg, yet only the two messages posted end up in it, in posting
		// order.
		Assert.Equal(new[] { "first", "listed" }, doc.SelectNodes("/LOGBOOK/MESSAGE/TEXT").Cast<XmlNode>().Select(n => n.InnerText));
	}

	[Fact]
	public void AnActiveLogbookDoesNotKeepTheProgramAlive()
	{
		var lgb = new LogBook { Name = "Background", Levels = (int)ErrorLevel.Info };
		lgb.Activate();
		var worker = (Thread)typeof(LogBook).GetField("process", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(lgb);
		// A background thread does not keep the process running once the foreground threads end.
		Assert.True(worker.IsBackground);
		lgb.Dispose();
	}

	[Fact]
	public void LogbookWriterWritesAndShowsMessages()
	{
		var lgb = new LogBook { Name = "Writer", Levels = 31, Logger = "W" };
		lgb.Activate();
		var w = new LogbookWriter { Author = "W", ActionName = "Check" };
		var doc = new XmlDocument();
		doc.LoadXml("<ITEM ID='I7'/>");

		w.WriteInfo("written");
		// Given a node, WriteError records that node's ID attribute as ItemID, along with the help
		// text.
		w.WriteError("about item", doc.DocumentElement, "help text");
		// In quiet mode ShowWarning only logs, so no Answer is set up for it, and its message has
		// Displayed false.
		w.SetQuietMode(true);
		w.ShowWarning("quiet");
		w.SetQuietMode(false);
		// Answer is set up before ShowInfo because that call shows a form and waits for OK.
		Answer(f => Click(f, "OK"));
		w.ShowInfo("shown");
		WaitFor(() => lgb.GetSize() == 4);
		lgb.Dispose();

		var m = Captured(lgb);
		Assert.Equal(new[] { "written", "about item", "quiet", "shown" }, m.Select(x => x.Text));
		Assert.All(m, x => Assert.Equal("Check", x.ActionName));
		Assert.Equal("I7", m[1].ItemID);
		Assert.Equal("help text", m[1].Help);
		Assert.False(m[2].Displayed);
		Assert.True(m[3].Displayed);
	}

	[Fact]
	public void QueryAndConfirmReturnTheUsersAnswer()
	{
		// The filter takes question and confirmation levels, so Confirm and Query messages are
		// captured with their answers.
		var lgb = new LogBook { Name = "Queries", Levels = (int)(ErrorLevel.Question | ErrorLevel.Confirmation), Logger = "Q" };
		lgb.Activate();
		var w = new LogbookWriter { Author = "Q" };
		IParameter p = Param();

		Answer(f => Click(f, "OK"));
		Assert.Equal(DialogResult.OK, w.Confirm("Go on?"));
		Answer(f => Click(f, "Cancel"));
		Assert.Equal(DialogResult.Cancel, w.Confirm("Really?", "help"));
		Answer(f => { p.Value = "blue"; Click(f, "OK"); });
		Assert.Equal(DialogResult.OK, w.Query("Which colour?", p));
		WaitFor(() => lgb.GetSize() == 3);
		lgb.Dispose();

		// OK on a confirmation is logged as CONFIRMED, Cancel as CANCELLED, and an answered query
		// records the parameter's value.
		Assert.Equal(new[] { "CONFIRMED", "CANCELLED", "blue" }, Captured(lgb).Select(x => x.Answer));
	}

	[Fact]
	public void AnsweringMachineReplaysASavedReply()
	{
		LogbookWriter.SetAutoReply(new AnsweringMachine());
		var w = new LogbookWriter { Author = "M", ActionName = "Ask" };
		w.StartAutoReply();
		IParameter p = Param();
		// Checking chkSaveReply on the first query's form makes the answering machine save the
		// reply "red".
		Answer(f => { p.Value = "red"; Ctl<CheckBox>(f, "chkSaveReply").Checked = true; Click(f, "OK"); });
		Assert.Equal(DialogResult.OK, w.Query("Favourite colour?", p));

		bool asked = false;
		IParameter again = Param();
		// The identical second query must be answered from the saved reply without any form; if a
		// form did appear, the Cancel action would run and set asked.
		using (Answer(f => { asked = true; Click(f, "Cancel"); }))
			Assert.Equal(DialogResult.OK, w.Query("Favourite colour?", again));
		Assert.False(asked);
		Assert.Equal("red", again.Value);
		w.StopAutoReply();
	}

	[Fact]
	public void BrowserCreatesEditsShowsSavesResetsAndDeletesLogbooks()
	{
		var saved = new LogBook { Name = "Saved", Levels = (int)ErrorLevel.Info, Logger = "S" };
		saved.Activate();
		LogBook.Add(Msg(ErrorLevel.Info, "earlier", "S", null));
		WaitFor(() => saved.GetSize() == 1);
		var list = new ArrayList { saved };
		// The second list supplies the logger choices, so index 0 of cmbLogger gives the new
		// logbook the logger "B".
		var browser = new LogBookBrowser(new ArrayList { "Build" }, new ArrayList { "B" }, list);
		browser.Show();
		Application.DoEvents();
		Assert.True(browser.IsLogbookPresent("Saved"));
		ToolStripItemCollection tools = All(browser).OfType<ToolStrip>().First(t => !(t is StatusStrip)).Items;
		TabControl tabs = All(browser).OfType<TabControl>().First();
		Assert.Equal("earlier", ((ListView)tabs.SelectedTab.Controls[0]).Items[0].SubItems[1].Text);

		string file = Path.Combine(dir, "new.xlg");
		Answer(f =>
		{
			Ctl<TextBox>(f, "txtName").Text = "New";
			Ctl<ComboBox>(f, "cmbLogger").SelectedIndex = 0;
			Ctl<TextBox>(f, "txtFile").Text = file;
			Click(f, "OK");
		});
		// btnNew shows the creation dialog set up by Answer above and opens a tab for the new
		// logbook, leaving that tab selected.
		tools["btnNew"].PerformClick();
		Assert.True(browser.IsLogbookPresent("New"));
		var lgb = (LogBook)tabs.SelectedTab.Tag;
		Assert.Equal("B", lgb.Logger);
		// A logbook shown again brings its tab forward: the buttons act on the one in view.
		browser.DisplayLogbook(saved);
		Assert.Same(saved, tabs.SelectedTab.Tag);
		browser.DisplayLogbook(lgb);

		LogBook.Add(Msg(ErrorLevel.Error, "browsed", "B", "Build"));
		WaitFor(() => lgb.GetSize() == 1);
		Assert.Contains("browsed", File.ReadAllText(file));
		var lv = (ListView)tabs.SelectedTab.Controls[0];
		lv.Items[0].Selected = true;
		// The private double-click handler is invoked by reflection with the list view as sender,
		// and opens a MessageDisplay for the selected message.
		typeof(LogBookBrowser).GetMethod("Message_DblClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.Invoke(browser, new object[] { lv, EventArgs.Empty });
		Form details = Application.OpenForms.OfType<MessageDisplay>().Single();
		Assert.Equal("browsed", Ctl<TextBox>(details, "fldMessage").Text);
		details.Close();

		// Unchecking chkError in the edit dialog clears the Error bit of Levels.
		Answer(f => { Ctl<CheckBox>(f, "chkError").Checked = false; Click(f, "OK"); });
		tools["btnEdit"].PerformClick();
		Assert.Equal(0, lgb.Levels & (int)ErrorLevel.Error);

		string copy = Path.Combine(dir, "copy.log");
		// The save form's combo box shows the logbook's name; typing a path there writes the copy
		// to that file.
		Answer(f => { All(f).OfType<ComboBox>().First(c => c.Text == "New").Text = copy; Click(f, "Save"); });
		tools["btnSave"].PerformClick();
		Assert.Contains("browsed", File.ReadAllText(copy));

		Answer(f => Click(f, "Yes"));
		// Reset is confirmed with Yes and empties the logbook, which still captures messages
		// afterwards.
		tools["btnReset"].PerformClick();
		Assert.Equal(0, lgb.GetSize());
		LogBook.Add(Msg(ErrorLevel.Warning, "after reset", "B", "Build"));
		WaitFor(() => lgb.GetSize() == 1);

		// Deleted after a click in its message list.
		lv.Focus();
		Answer(f => Click(f, "Yes"));
		tools["btnDelete"].PerformClick();
		Assert.False(browser.IsLogbookPresent("New"));
		var doc = new XmlDocument();
		doc.Load(file);
		// The file holds only the message posted after the reset, so the reset also cleared the
		// file.
		Assert.Equal("after reset", doc.SelectSingleNode("/LOGBOOK/MESSAGE/TEXT").InnerText);
		Assert.Single(doc.SelectNodes("/LOGBOOK/MESSAGE").Cast<XmlNode>());
		// then the logbook left shown
		Answer(f => Click(f, "Yes"));
		tools["btnDelete"].PerformClick();
		Assert.False(browser.IsLogbookPresent("Saved"));
		// With no logbook left, the status strip shows the empty text.
		Assert.Equal("No logbook.", All(browser).OfType<StatusStrip>().Single().Items["lblLgbInfo"].Text);

		browser.Close();
		// Closing the browser empties the list it was given.
		Assert.Empty(list);
	}
}
