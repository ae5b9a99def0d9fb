/*
 * Exercises a data workspace from end to end. Each test copies the workspace from the test output
 * into a fresh temp folder, then changes files there if needed. It opens the folder with the same
 * load sequence, then creates, edits, searches, copies, undoes or saves data. It checks the
 * outcome in memory, in the written files, or by opening the folder again. A file a test alters
 * must be changed before Open, since loading reads the folder as it stands at that moment. Dispose
 * removes the copy.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DataToolBox;
using LogManager;
using Parameters;
using Xunit;

// DataToolBox: a workspace folder opened and loaded through GeneralManager, as a program does.
public class DataToolBoxTests : IDisposable
{
	/// <summary>
	/// Node IDs of items in the copied test data, looked up with GetNodeById; each test that uses
	/// them expects these nodes to exist after Open.
	/// </summary>
	const string Granite = "3,LAB/Lab", Chalk = "4,LAB/Lab", BatchA = "6,LAB/Lab";
	/// <summary>
	/// Folder of the test assembly; the workspace copy is taken from its testdata/workspace
	/// subfolder, and ProjectPathSelector.dll is copied from it.
	/// </summary>
	static readonly string Bin = Path.GetDirectoryName(typeof(DataToolBoxTests).Assembly.Location);
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own GUID-named folder and
	/// never sees another test's saved changes.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "dtb-" + Guid.NewGuid().ToString("N"));


	// The test workspace (tests/data/workspace), copied so that the tests may change it.
	public DataToolBoxTests()
	{
		CopyWorkspace(dir);
		// The system logger is set to quiet mode before any Open, so messages written while
		// loading are logged without showing a dialog that would stop the test.
		LogbookWriter quiet = new LogbookWriter();
		quiet.SetQuietMode(true);
		WorkspaceDef.SystemLogger = quiet;
	}

	public void Dispose()
	{
		// Recursive delete removes the copied workspace together with every file the test saved
		// into it.
		Directory.Delete(dir, true);
	}

	internal static void CopyWorkspace(string dir)
	{
		string from = Path.Combine(Bin, "testdata", "workspace");
		// Every file in every subfolder is copied, so the models, the .xws definition and the
		// project data all reach the copy.
		foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
		{
			// The Substring drops the source folder and its separator, keeping the relative path;
			// for example from + "\Models\Lab.xml" becomes dir + "\Models\Lab.xml".
			string to = Path.Combine(dir, f.Substring(from.Length + 1));
			// File.Copy does not create missing folders, so each target folder is made first;
			// CreateDirectory does nothing for a folder that already exists.
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
	}

	// Opens the workspace folder as a program does.
	GeneralManager Open()
	{
		WorkspaceDef def = new WorkspaceDef(dir);
		def.CheckPaths();
		// The host and the manager refer to each other, and host.Manager is set before any Load
		// call runs.
		ActionsWorkspace host = new ActionsWorkspace();
		GeneralManager gm = new GeneralManager(host, WorkspaceDef.SystemLogbook);
		host.Manager = gm;
		gm.LoadDataModels(def);
		gm.LoadTools(def);
		gm.LoadRenderers(def);
		gm.LoadReports(def);
		gm.LoadProjects(def);
		return gm;
	}

	/// <summary>
	/// Searches from the document root (null context) and returns the first hit. It throws when
	/// nothing matches, and also on a bad query, since PerformSearch then returns null; use it only
	/// for paths that must match.
	/// </summary>
	static XmlNode Node(GeneralManager gm, string xpath) => (XmlNode)gm.PerformSearch(null, xpath)[0];

	[Fact]
	public void OpensWorkspaceAndLeavesOutAnInvalidDefinition()
	{
		// The DLL is placed in Types so that the PROJECTPATHSELECTOR attribute type builds that
		// DLL's Parameter class. The model holding a bare ITEM is the invalid definition the test
		// expects to be left out.
		File.Copy(Path.Combine(Bin, "ProjectPathSelector.dll"), Path.Combine(dir, "Types", "ProjectPathSelector.dll"));
		File.WriteAllText(Path.Combine(dir, "Models", "Broken.xml"),
			"<DATAMODEL xmlns='http://www.workspace-schemas.example/models'><ITEM/></DATAMODEL>");
		// The logbook is made before Open and limited to errors; the last assertion looks among
		// its messages for one naming Broken.xml.
		LogBook log = new LogBook();
		log.Levels = (int)ErrorLevel.Error;

		GeneralManager gm = Open();

		Assert.Equal(new[] { "Lab" }, gm.Models.Select(m => m.ModelName));
		Assert.Equal("Granite", gm.GetNodeById(Granite).Attributes["NAME"].Value);
		// Opening also registers the manager as WorkspaceDef.DataManager.
		Assert.Same(gm, WorkspaceDef.DataManager);
		XmlDocument attr = new XmlDocument();
		attr.LoadXml("<ATTRIBUTE NAME='P' TYPE='PROJECTPATHSELECTOR'/>");
		Assert.Equal("ProjectPathSelector.Parameter", ParametersManager.BuildParameter(attr.DocumentElement).GetType().FullName);
		log.GetAllMessages(0);
		Assert.Contains(Enumerable.Range(0, log.GetSize()).Select(log.GetMessage), m => m.Text.Contains("Broken.xml"));
	}

	[Fact]
	public void CreatesEditsAndDeletesDataThatSaveAllWritesAndReloadReads()
	{
		// With the data file deleted, Open creates fresh Lab data, so after the save //SAMPLE
		// finds only what this test adds.
		File.Delete(Path.Combine(dir, "Project", "LabDB.XML"));
		// the new data file takes the model's label as its title
		string model = Path.Combine(dir, "Models", "Lab.xml");
		// The ampersand is escaped in the model's XML, so the label as read is "Rock & soil's
		// lab", which the last assertion expects as the data file's name.
		File.WriteAllText(model, File.ReadAllText(model).Replace("LABEL=\"Laboratory\"", "LABEL=\"Rock &amp; soil's lab\""));
		GeneralManager gm = Open();
		DataManager lab = gm.GetDataManagerByName("Lab");
		XmlNode samples = Node(gm, "/LabDB/SAMPLES");

		XmlNode basalt = gm.CreateItem(samples, "SAMPLE");
		XmlNode chalk = gm.CreateItem(samples, "SAMPLE");
		// EditItem takes the node after the change and a copy of it before, so the clone is made
		// before NAME is altered.
		XmlNode old = basalt.Clone();
		basalt.Attributes["NAME"].Value = "Basalt";
		gm.EditItem(basalt, old);
		// With null, the folder gets the default name "New folder", which the reload checks.
		lab.CreateFolder(basalt, null);
		XmlNode series = gm.CreateSeries(basalt, "MEASURE");
		// The items are added out of order, 5 then 1; after the reload, GetAllItemsOrdered returns
		// them by T as 1, 5.
		gm.AddItemInSeries(series, "5");
		gm.AddItemInSeries(series, "1");
		XmlNode batch = gm.CreateItem(Node(gm, "/LabDB/BATCHES"), "BATCH");
		// The link is an L2SAMPLE node under the batch, which ResolveDataLink maps back to the
		// basalt node after the reload.
		gm.CreateLink(batch, basalt);
		// Deleting the second sample leaves one SAMPLE, which is why the reload finds basalt
		// alone.
		lab.DeleteItem(chalk);
		gm.SaveAll();

		Assert.True(File.Exists(Path.Combine(dir, "Project", "LabDB.XML")));
		// A fresh Open reads only what SaveAll wrote, so every later check tests the saved file,
		// not the objects in memory.
		gm = Open();
		basalt = Node(gm, "//SAMPLE");
		Assert.Equal("0", basalt.Attributes["WEIGHT"].Value);
		Assert.Equal("New folder", basalt["FOLDER"].Attributes["NAME"].Value);
		Assert.Equal(new[] { "1", "5" }, gm.GetAllItemsOrdered(Node(gm, "//MEASURES")).Cast<XmlNode>().Select(m => m.Attributes["T"].Value));
		Assert.Same(basalt, gm.ResolveDataLink(Node(gm, "//BATCH/L2SAMPLE")));
		Assert.Equal(1, gm.PerformSearch(null, "//SAMPLE").Count);
		Assert.Equal("Rock & soil's lab", gm.GetDataManagerByName("Lab").Databases[0].Name);
	}

	[Fact]
	public void UndoesAndRedoesAUserOperation()
	{
		GeneralManager gm = Open();
		XmlNode granite = gm.GetNodeById(Granite);

		// Everything between StartUserOperation and EndUserOperation forms one undo step: two
		// renames and a create, all reverted by a single Undo.
		gm.StartUserOperation("Rename and add");
		granite.Attributes["NAME"].Value = "Basalt";
		granite.Attributes["NAME"].Value = "Gneiss";
		XmlNode added = gm.CreateItem(granite.ParentNode, "SAMPLE");
		gm.EndUserOperation();
		gm.SaveAll();
		gm.Undo();

		Assert.Equal("Granite", granite.Attributes["NAME"].Value);
		Assert.Null(added.ParentNode);
		// what is undone or redone is saved
		string data = Path.Combine(dir, "Project", "LabDB.XML");
		gm.SaveAll();
		Assert.DoesNotContain("Gneiss", File.ReadAllText(data));
		gm.Redo();
		Assert.Equal("Gneiss", granite.Attributes["NAME"].Value);
		Assert.Same(granite.ParentNode, added.ParentNode);
		gm.SaveAll();
		Assert.Contains("Gneiss", File.ReadAllText(data));
		// a deleted item comes back in its place
		gm.StartUserOperation("Delete");
		gm.GetDataManagerByName("Lab").DeleteItem(granite);
		gm.EndUserOperation();
		gm.Undo();
		// Undo puts back the same node object, not a copy, as the first child of its parent.
		Assert.Same(granite, granite.ParentNode.FirstChild);
	}

	[Fact]
	public void SearchesResolvesLinksAndFindsItemsById()
	{
		GeneralManager gm = Open();
		DataManager lab = gm.GetDataManagerByName("Lab");
		// The query's XPath comes from the Lab model's zenrovex:QUERY element, resolved with the
		// DataManager namespace manager.
		string heavy = lab.Model.DocumentElement.SelectSingleNode("zenrovex:QUERY", DataManager.NamespaceManager).Attributes["XPATH"].Value;

		ArrayList found = gm.PerformSearch(null, heavy);
		// A relative search from the batch node finds its L2SAMPLE link node.
		XmlNode link = (XmlNode)gm.PerformSearch(gm.GetNodeById(BatchA), "L2SAMPLE")[0];

		Assert.Equal(new[] { "Granite" }, found.Cast<XmlNode>().Select(n => n.Attributes["NAME"].Value));
		Assert.Same(found[0], gm.ResolveDataLink(link));
		Assert.Same(found[0], gm.GetNodeById(Granite));
		// GetModel of a data node returns the DataManager whose data holds that node.
		Assert.Same(lab, gm.GetModel(link));
		// the model's query, a node of the data, lists what it finds
		XmlNode query = lab.GetChildNodes(Node(gm, "/LabDB")).Cast<XmlNode>().Single(n => n.Name == "QUERY");
		Assert.Equal(new[] { "Granite" }, lab.GetChildNodes(query).Cast<XmlNode>().Select(n => n.Attributes["NAME"].Value));
		// a query with a mistake finds nothing
		Assert.Null(gm.PerformSearch(null, "//SAMPLE["));
		Assert.Null(gm.PerformSearch(link, "L2SAMPLE["));
		// a node the model does not know has no attribute definition
		Assert.Null(lab.GetAttributeDef(link.OwnerDocument.CreateElement("ROCK"), "NAME"));
		// a source whose file is not written yet finds nothing
		DataSource none = new DataSource(Path.Combine(dir, "Project"), "NoneDB.XML", false);
		Assert.Null(none.GetNodeById(Granite));
		Assert.Null(none.GetNodeByName("SAMPLE"));
	}

	[Fact]
	public void CopiesItemsOutAndPastesThemElsewhere()
	{
		GeneralManager gm = Open();
		DataManager lab = gm.GetDataManagerByName("Lab");
		XmlNode granite = gm.GetNodeById(Granite), batch = gm.GetNodeById(BatchA);
		XmlDocument clipboard = new XmlDocument();
		// A comment node is added to Chalk so the test can check that export and import carry
		// non-element children: the pasted copy's last child must be this comment.
		gm.GetNodeById(Chalk).AppendChild(granite.OwnerDocument.CreateComment("soft"));
		gm.ExportItem(clipboard, null, gm.GetNodeById(Chalk));

		// Dropping an exported item on the samples' parent gives a copy, a sample on a batch gives
		// a link, and a sample on the batches' parent gives nothing.
		Assert.Equal(DragDropEffects.Copy, lab.CanDropItem(granite.ParentNode, clipboard.DocumentElement));
		Assert.Equal(DragDropEffects.Link, lab.CanDropItem(batch, granite));
		Assert.Equal(DragDropEffects.None, lab.CanDropItem(batch.ParentNode, granite));
		// Importing into the sample list copies the item with a new ID; importing into a batch
		// makes a link whose TARGETNODE holds the source's ID.
		XmlNode copy = gm.ImportItem(granite.ParentNode, clipboard.DocumentElement, false);
		XmlNode link = gm.ImportItem(batch, gm.GetNodeById(Chalk), false);

		Assert.Equal("Chalk", copy.Attributes["NAME"].Value);
		Assert.NotEqual(Chalk, copy.Attributes["ID"].Value);
		Assert.Same(granite.ParentNode, copy.ParentNode);
		Assert.Equal("soft", copy.LastChild.Value);
		Assert.Equal(Chalk, link.Attributes["TARGETNODE"].Value);

		// a sample moved into a folder is saved there
		XmlNode folder = lab.CreateFolder(granite.ParentNode, null);
		// The data is saved with the new folder before the move and again after it; a fresh Open
		// must then find Granite under a FOLDER.
		gm.SaveAll();
		lab.MoveItem(folder, granite);
		gm.SaveAll();
		Assert.Equal("FOLDER", Open().GetNodeById(Granite).ParentNode.Name);
	}

	[Fact]
	public void WorksInTheProjectTheDefinitionNames()
	{
		string xws = Path.Combine(dir, "Laboratory.xws");
		// PROJECTPATH in the .xws file names the project folder; pointing it at Trials must make
		// SaveAll write LabDB.XML there.
		File.WriteAllText(xws, File.ReadAllText(xws).Replace("<PROJECTPATH>Project<", "<PROJECTPATH>Trials<"));
		Directory.CreateDirectory(Path.Combine(dir, "Trials"));

		GeneralManager gm = Open();
		gm.CreateItem(Node(gm, "/LabDB/SAMPLES"), "SAMPLE");
		gm.SaveAll();

		Assert.EndsWith("Trials", gm.ProjectPath);
		Assert.True(File.Exists(Path.Combine(dir, "Trials", "LabDB.XML")));
	}

	[Fact]
	public void LeavesOutAModelWithoutItems()
	{
		// The model's only child is a FOLDER, so it defines no item. Open is expected to drop it:
		// it is absent from Models, and GetModel returns null.
		File.WriteAllText(Path.Combine(dir, "Models", "Empty.xml"),
			"<DATAMODEL NAME='Empty' COLOR='#F00' xmlns='http://www.workspace-schemas.example/models'><FOLDER NODENAME='NOTHING'/></DATAMODEL>");

		GeneralManager gm = Open();

		Assert.Equal(new[] { "Lab" }, gm.Models.Select(m => m.ModelName));
		Assert.Null(gm.GetModel("Empty"));
	}

	[Fact]
	public void PastesASampleWithItsSeries()
	{
		GeneralManager gm = Open();
		XmlNode granite = gm.GetNodeById(Granite);
		XmlDocument clipboard = new XmlDocument();
		gm.ExportItem(clipboard, null, granite);

		XmlNode copy = gm.ImportItem(granite.ParentNode, clipboard.DocumentElement, false);

		// a pasted sample is a new item: it gets the next ID of its data
		Assert.Equal("8,LAB/Lab", copy.Attributes["ID"].Value);
		XmlNode series = copy["MEASURES"];
		// The series inside the copy gets its own ID, and each item of a series has an ID of the
		// form T@seriesID, such as 10@ followed by the new series ID.
		Assert.NotEqual(granite["MEASURES"].Attributes["ID"].Value, series.Attributes["ID"].Value);
		Assert.Equal(new[] { "0", "10" }, gm.GetAllItemsOrdered(series).Cast<XmlNode>().Select(m => m.Attributes["T"].Value));
		Assert.Equal("10@" + series.Attributes["ID"].Value, gm.GetItemInSeries(series, "10").Attributes["ID"].Value);
	}
}
