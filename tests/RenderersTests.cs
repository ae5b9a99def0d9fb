using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Xml;
using BrileBex;
using Parameters;
using RendererHost;
using RendererInterfaces;
using Xunit;
using static UserActions;

// The renderer plug-ins through the example that hosts them (examples/RendererHost).
public class RenderersTests : IDisposable
{
	const string Readings = "1,WEATHEREX/WEATHER";
	const string Months = "2,WEATHEREX/WEATHER";
	static readonly string Bin = Path.GetDirectoryName(typeof(RenderersTests).Assembly.Location);
	static readonly string Example = Path.GetFullPath(Path.Combine(Bin, "..", "examples", "RendererHost", "workspace"));
	readonly string dir = Path.Combine(Path.GetTempPath(), "renderers-" + Guid.NewGuid().ToString("N"));
	readonly System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
	HostForm host;

	// the example's dates are written as LANG=C formats them
	public RenderersTests()
	{
		System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
	}

	public void Dispose()
	{
		if (host != null)
			host.Dispose();
		Directory.Delete(dir, true);
		System.Threading.Thread.CurrentThread.CurrentCulture = culture;
	}

	// The example's workspace, copied so the tests may change it; its renderers are the built ones.
	HostForm Open(string id, string action = null)
	{
		foreach (string f in Directory.GetFiles(Example, "*", SearchOption.AllDirectories))
		{
			string to = Path.Combine(dir, f.Substring(Example.Length + 1));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		foreach (string xrd in Directory.GetFiles(Path.Combine(dir, "Renderers")))
			File.WriteAllText(xrd, File.ReadAllText(xrd).Replace(@"..\..\..\bin\", Bin + "/"));
		host = new HostForm(dir, id, action);
		host.Show();
		Application.DoEvents();
		return host;
	}


	static void Raise(Control c, string method, EventArgs e) =>
		typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });

	static void Raise(ListView c, ColumnClickEventArgs e) =>
		typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });

	IRenderer Renderer(string ns) => host.Renderers.Cast<IRenderer>().Single(r => r.GetType().Namespace == ns);
	ChartPanel Chart => All(host).OfType<ChartPanel>().Single();
	Label ChartTitle => All(Chart.Parent).OfType<Label>().Single(l => l.Parent == Chart.Parent);
	ListView Table => All(host).OfType<ListView>().Single();
	Label TableTitle => All(Table.Parent).OfType<Label>().Single(l => l.Parent == Table.Parent);
	ToolStripButton Btn(string text) => host.Tools.Items.OfType<ToolStripButton>().Single(b => b.Text == text);

	static byte[] Png(Image i)
	{
		using (var m = new MemoryStream())
		{
			i.Save(m, ImageFormat.Png);
			return m.ToArray();
		}
	}

	static bool Differ(Color a, Color b) => Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B) > 24;

	// The runs of pixels, from..to, where on holds: (first, last)
	static List<(int first, int last)> Runs(Func<int, bool> on, int from, int to)
	{
		var runs = new List<(int first, int last)>();
		for (int i = from; i < to; i++)
			if (on(i))
			{
				if (runs.Count > 0 && runs[runs.Count - 1].last == i - 1)
					runs[runs.Count - 1] = (runs[runs.Count - 1].first, i);
				else
					runs.Add((i, i));
			}
		return runs;
	}

	// Where lines cross a run of pixels: pixels standing out from both the pixels two before and two after them.
	static List<int> Lines(Func<int, Color> px, int from, int to) =>
		Runs(i => Differ(px(i), px(i - 2)) && Differ(px(i), px(i + 2)), from + 2, to - 2).Select(r => r.first).ToList();

	// The chart's plotting area: its grid lines by day (along its top row) and by mm (top first, down a column
	// beyond the last reading, to the day axis).
	static (List<int> days, List<int> mm, int right, int bottom) Area(Bitmap b)
	{
		var days = Lines(x => b.GetPixel(x, 4), 40, b.Width);
		int right = (days[days.Count - 2] + days[days.Count - 1]) / 2;
		int bottom = Enumerable.Range(0, b.Height).First(y => b.GetPixel(right, y).GetBrightness() < 0.2);
		return (days, Lines(y => b.GetPixel(right, y), 0, bottom), right, bottom);
	}

	// Sets the rain (or another attribute) of each reading (by its rank), as the editor would.
	void Rain(Func<int, string> mm, string attribute = "RAIN")
	{
		var items = host.Item.ChildNodes.Cast<XmlNode>().ToList();
		for (int i = 0; i < items.Count; i++)
		{
			XmlNode old = items[i].CloneNode(false);
			items[i].Attributes[attribute].Value = mm(i);
			host.Manager.EditItem(items[i], old);
		}
	}


	[Fact]
	public void Graphical_DrawsTheSeriesAsAChartWithItsTitle()
	{
		Open(Readings);
		Assert.Same(host.Item, Chart.Series);
		Assert.Equal("Station Nord", ChartTitle.Text.Trim());
		using (var b = (Bitmap)Chart.Image)
		{
			var colours = new HashSet<int>();
			for (int x = 0; x < b.Width; x += 3)
				for (int y = 0; y < b.Height; y += 3)
					colours.Add(b.GetPixel(x, y).ToArgb());
			Assert.True(colours.Count > 3);
			// the day axis has a marker a day, the rain axis one a millimetre (1 to 7 mm), each with its grid line
			var area = Area(b);
			Assert.InRange(area.days.Count, 14, 17);
			Assert.Equal(7, area.mm.Count);
		}
		// its preferences are kept in the workspace profile, by series
		object prefs = ((Hashtable)host.UserProfileForRenderers["__graphic_series__"])[Readings];
		Assert.NotNull(prefs);
		// saved without the layers' transparency (as an older version did), they draw the chart as before
		byte[] before = Png(Chart.Image);
		var selector = new SurrogateSelector();
		selector.AddSurrogate(typeof(ChartPanel).Assembly.GetType("BrileBex.LayerUserPrefs"), new StreamingContext(StreamingContextStates.All), new Without("transparency"));
		var saved = new MemoryStream();
		new BinaryFormatter { SurrogateSelector = selector }.Serialize(saved, prefs);
		saved.Position = 0;
		Chart.UserProfile = new Hashtable { [Readings] = new BinaryFormatter().Deserialize(saved) };
		Assert.Equal(before, Png(Chart.Image));

		// a panel not given its series yet lays out, paints (nothing) and takes the mouse
		using (var p = new ChartPanel(host.Manager) { Size = new Size(100, 80) })
		using (var b = new Bitmap(100, 80))
		{
			p.DrawToBitmap(b, new Rectangle(0, 0, 100, 80));
			Raise(p, "OnMouseEnter", EventArgs.Empty);
		}
	}

	// Serializes an ISerializable without one of its values.
	class Without : ISerializationSurrogate
	{
		readonly string name;
		public Without(string name) { this.name = name; }
		public void GetObjectData(object o, SerializationInfo info, StreamingContext context)
		{
			var all = new SerializationInfo(o.GetType(), new FormatterConverter());
			((ISerializable)o).GetObjectData(all, context);
			foreach (SerializationEntry e in all)
				if (e.Name != name)
					info.AddValue(e.Name, e.Value, e.ObjectType);
		}
		public object SetObjectData(object o, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) => throw new NotSupportedException();
	}

	[Fact]
	public void Graphical_DrawsTheSeriesItIsGivenAtInit()
	{
		Open(Readings);
		int charts = -1;
		// the renderers subscribe in Init, after this: it sees what Init alone drew
		host.RootItemChanged += (f, e) => charts = All(host).OfType<ChartPanel>().Count();
		host.ShowItem(host.Item);
		Assert.Equal(1, charts);
	}

	[Fact]
	public void Graphical_AddingChangingDeletingAnItemRedraws()
	{
		Open(Readings);
		byte[] before = Png(Chart.Image);
		XmlNode item = host.Manager.AddItemInSeries(host.Item, "01/20/2024 00:00:00");
		XmlNode old = item.CloneNode(false);
		item.Attributes["TEMP"].Value = "25";
		item.Attributes["RAIN"].Value = "25";
		host.Manager.EditItem(item, old);
		byte[] changed = Png(Chart.Image);
		Assert.NotEqual(before, changed);

		// as SeriesEditor's delete button does
		host.Manager.RemoveItemFromSeries(host.Item, item);
		Assert.Equal(before, Png(Chart.Image));
	}

	[Theory]
	[InlineData("4")]
	[InlineData("-4")]
	public void Graphical_AFlatSeriesLiesOnItsGridLine(string mm)
	{
		Open(Readings);
		Rain(i => mm);
		using (var b = (Bitmap)Chart.Image)
		{
			var area = Area(b);
			int inside = (area.days[2] + area.days[3]) / 2;
			int top = Enumerable.Range(0, area.bottom).First(y => Differ(b.GetPixel(inside, y), b.GetPixel(area.right, y)));
			// the top grid line is 4 mm's (or 0 mm's, from which the series is filled down to -4)
			Assert.InRange(top - area.mm[0], -2, 2);
		}
	}

	[Theory]
	[InlineData("Merged", 0)]
	[InlineData("Stacked", 2)]
	public void Graphical_MergedAndStackedChartsHoldAllTheirSeries(string mode, int line)
	{
		Open(Readings);
		// rain at -2 mm and temperatures at 4 from the ninth day: merged, the temperatures lie on 4, stacked on the rain, on 2
		Rain(i => "-2");
		Rain(i => i < 8 ? "" : "4", "TEMP");
		using (var f = new Form())
		{
			Control menu = Chart.PreferencesMenu;
			menu.Dock = DockStyle.Fill;
			f.Controls.Add(menu);
			f.Show();
			ComboBox modes = All(menu).OfType<ComboBox>().Single(c => c.Items.Contains("Stacked"));
			modes.SelectedIndex = modes.Items.IndexOf(mode);
		}
		using (var b = (Bitmap)Chart.Image)
		{
			var area = Area(b);
			// one grid line a unit from 4 down to -1, -2 being the day axis
			Assert.Equal(6, area.mm.Count);
			int inside = (area.days[8] + area.days[9]) / 2;
			int top = Enumerable.Range(0, area.bottom).First(y => Differ(b.GetPixel(inside, y), b.GetPixel(area.right, y)));
			Assert.Equal(area.mm[line], area.mm.OrderBy(y => Math.Abs(y - top)).First());
			// over their own days only, not from the first
			int before = (area.days[3] + area.days[4]) / 2;
			Assert.NotEqual(area.mm[line], area.mm.OrderBy(y => Math.Abs(y - Enumerable.Range(0, area.bottom).First(z => Differ(b.GetPixel(before, z), b.GetPixel(area.right, z))))).First());
		}
	}

	[Fact]
	public void Graphical_BarsChosenInThePreferencesMenuDrawOnePerReading()
	{
		Open(Readings);
		// 4 mm every other day from the second, 2 mm the others; on the last day two more readings, 8 hours apart
		Rain(i => i % 2 == 1 ? "4" : "2");
		foreach (string hour in new[] { "08", "16" })
		{
			XmlNode item = host.Manager.AddItemInSeries(host.Item, "01/14/2024 " + hour + ":00:00");
			XmlNode old = item.CloneNode(false);
			item.Attributes["RAIN"].Value = hour == "08" ? "2" : "4";
			host.Manager.EditItem(item, old);
		}
		using (var f = new Form())
		{
			Control menu = Chart.PreferencesMenu;
			menu.Dock = DockStyle.Fill;
			f.Controls.Add(menu);
			f.Show();
			var tree = All(menu).OfType<TreeView>().Single();
			tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Series Rain (mm)");
			ComboBox tracer = All(menu).OfType<ComboBox>().Single(c => c.Items.Contains("Bars"));
			tracer.SelectedIndex = tracer.Items.IndexOf("Bars");
		}
		using (var b = (Bitmap)Chart.Image)
		{
			var area = Area(b);
			// across 3.5 mm, past the grid lines: the bars of 4 mm, each on its day's line (days[0] is the second day's),
			// and the last day's 16:00 one beside its own, none hiding another
			int y35 = (area.mm[0] + area.mm[1]) / 2;
			var bars = Runs(x => Differ(b.GetPixel(x, y35), b.GetPixel(area.right, y35)), 0, area.right).Where(r => r.last - r.first > 3).ToList();
			Assert.Equal(8, bars.Count);
			for (int k = 0; k < 7; k++)
				Assert.InRange(area.days[2 * k], bars[k].first, bars[k].last);
			Assert.InRange(area.days[12] + (area.days[13] - area.days[12]) * 2 / 3, bars[7].first, bars[7].last);
		}
		// -2 mm instead of 2: a bar down from 0 each, across -1.5 mm (past the grid line of -1, the lowest but the axis)
		Rain(i => i % 2 == 1 ? "4" : "-2");
		using (var b = (Bitmap)Chart.Image)
		{
			var area = Area(b);
			int y15 = (area.mm[area.mm.Count - 1] + area.bottom) / 2;
			Assert.Equal(8, Runs(x => Differ(b.GetPixel(x, y15), b.GetPixel(area.right, y15)), 0, area.right).Count(r => r.last - r.first > 3));
		}
		// the menu of a chart shorter than its settings' part opens too
		Chart.Height = 50;
		Chart.PreferencesMenu.Dispose();
	}

	[Fact]
	public void Graphical_SaveToDiskWritesTheImageInTheFormatOfItsExtension()
	{
		Open(Readings);
		Assert.False(Btn("Save to disk").Enabled);
		Raise(ChartTitle, "OnClick", EventArgs.Empty);
		string file = Path.Combine(dir, "chart.jpg");
		using (Answer(f =>
		{
			((IParameter)All(f).First(c => c.Tag is BitmapInput).Tag).Value = file;
			All(f).OfType<Button>().Single(b => b.Text == "Finish").PerformClick();
		}))
			Btn("Save to disk").PerformClick();
		using (Image saved = Image.FromFile(file))
		{
			Assert.Equal(ImageFormat.Jpeg.Guid, saved.RawFormat.Guid);
			Assert.Equal(Chart.Size, saved.Size);
		}
	}

	[Fact]
	public void Graphical_CopyPutsTheChartOnTheClipboard()
	{
		Open(Readings);
		Raise(ChartTitle, "OnClick", EventArgs.Empty);
		Clipboard.SetText("no image");
		Btn("Copy To Clipboard").PerformClick();
		// Mono's X11 clipboard takes the image but gives none back (GetImage is null), so only its presence is checked
		Assert.True(Clipboard.ContainsImage());
	}

	[Fact]
	public void Graphical_ClickingATitleSelectsItsSeries()
	{
		Open(Readings);
		ArrayList selected = null;
		host.SelectionChanged += (f, e) => selected = e.Selection;
		Raise(ChartTitle, "OnClick", EventArgs.Empty);
		Assert.Equal(new object[] { host.Item }, selected.Cast<object>());
		Assert.Same(selected, Renderer("GraphicalSeriesRenderer").SelectedItems);
		Assert.Equal(Color.Aquamarine, ChartTitle.BackColor);
	}

	// The chart's pages (a series each, in BrileBex's MultiPageControl) and their tabs
	[Fact]
	public void Graphical_PagesKeepInStepWithTheirTabsAndADragStopsAtTheFirst()
	{
		const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		object Call(object o, string name, params object[] a) => o.GetType().GetMethods(all).First(m => m.Name == name && m.GetParameters().Length == a.Length).Invoke(o, a);
		object Field(object o, string name) => o.GetType().GetField(name, all).GetValue(o);
		Assembly bex = typeof(ChartPanel).Assembly;
		Directory.CreateDirectory(dir);	// as Open does: Dispose removes it
		object pages = Activator.CreateInstance(bex.GetType("BrileBex.MultiPageControl"), true);
		using ((IDisposable)pages)
		using (var b = new Bitmap(300, 200))
		using (Graphics g = Graphics.FromImage(b))
		{
			Call(pages, "set_Size", new SizeF(300, 200));
			foreach (string t in new[] { "a", "b" })
				Call(pages, "AppendPage", t, Activator.CreateInstance(bex.GetType("BrileBex.BaseControl"), true));
			// dragged rightwards on the first page, as a tick of its mover then steps, it stays where it is
			Call(pages, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 150, 190, 0));
			pages.GetType().GetField("vector", all).SetValue(pages, new PointF(1, 0));
			Call(pages, "MovingProcScrollNFade", (object)null);
			Assert.Equal(0f, Field(pages, "current_page_pos"));

			// classic tabs: a click on the last one (the leftmost) makes its page the active one, and its tab the lit one;
			// then that page is removed
			Call(pages, "set_Style", Enum.ToObject(bex.GetType("BrileBex.MultiPageStyle"), 0));
			Call(pages, "Refresh", g);
			Call(pages, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 50, 190, 0));
			Assert.Equal(1, Call(pages, "get_ActivePageIndex"));
			Call(pages, "Refresh", g);
			Assert.True(b.GetPixel(50, 192).GetBrightness() > b.GetPixel(150, 192).GetBrightness());
			Call(pages, "RemovePage", 1);
			Call(pages, "Refresh", g);
			Assert.Equal(0, Call(pages, "get_ActivePageIndex"));

			// a page inserted first gets one tab, the first; a foreach goes over every page, each time
			Call(pages, "InsertPage", 0, "c", Activator.CreateInstance(bex.GetType("BrileBex.BaseControl"), true));
			Assert.Equal(new[] { "c", "a" }, ((ArrayList)Field(Field(pages, "tabs"), "Names")).Cast<string>());
			for (int i = 0; i < 2; i++)
				Assert.Equal(new[] { "c", "a" }, ((IEnumerable)pages).Cast<object>().Select(h => (string)Field(h, "Title")));
		}
	}

	[Fact]
	public void Tabular_ShowsTheSeriesAttributesByIndexValues()
	{
		Open(Readings);
		Assert.Equal("Station Nord", TableTitle.Text.Trim());
		Assert.Equal(15, Table.Columns.Count);
		Assert.Equal("Attributes / Indexes", Table.Columns[0].Text);
		Assert.Equal("01/03/2024 00:00:00", Table.Columns[3].Text);
		Assert.Equal(new[] { "Temperature (C)", "Rain (mm)" }, Table.Items.Cast<ListViewItem>().Select(i => i.Text));
		Assert.Equal("2.0", Table.Items[0].SubItems[3].Text);
		Assert.Equal("4.5", Table.Items[1].SubItems[3].Text);
	}

	[Fact]
	public void Tabular_VerticalShowsItemsByAttributesAndARowSelectsItsItem()
	{
		Open(Months);
		Assert.Equal("TabularSeriesRenderer", ((IRenderer)host.Renderers.Cast<object>().Single()).GetType().Namespace);
		Assert.Equal(new[] { "Indexes / Attributes", "Rain (mm)", "Sunshine (h)" }, Table.Columns.Cast<ColumnHeader>().Select(c => c.Text));
		Assert.Equal(new[] { "2", "40.1", "82" }, Table.Items[1].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));

		Table.Items[1].Selected = true;
		Application.DoEvents();
		Assert.Equal("2@2,WEATHEREX/WEATHER", ((XmlNode)host.Selection.Cast<object>().Single()).Attributes["ID"].Value);
		Table.Items[1].Selected = false;
		Application.DoEvents();
		Assert.Empty(host.Selection);
	}

	[Fact]
	public void Tabular_ClickingAColumnSelectsItsItem()
	{
		Open(Readings);
		Raise(Table, new ColumnClickEventArgs(3));
		XmlNode item = (XmlNode)Renderer("TabularSeriesRenderer").SelectedItems.Cast<object>().Single();
		Assert.Equal("01/03/2024 00:00:00@1,WEATHEREX/WEATHER", item.Attributes["ID"].Value);
		Assert.Equal(SystemColors.Highlight, Table.Items[0].SubItems[3].BackColor);
		Assert.Contains(item.Attributes["ID"].Value, host.Status.Text);
	}

	[Fact]
	public void Tabular_CollapsesAndExpands()
	{
		Open(Readings);
		Raise(TableTitle, "OnDoubleClick", EventArgs.Empty);
		Assert.False(Table.Visible);
		Assert.True(Btn("Expand all").Enabled);
		Btn("Expand all").PerformClick();
		Assert.True(Table.Visible);
		Btn("Collapse all").PerformClick();
		Assert.False(Table.Visible);
		Assert.False(Btn("Collapse all").Enabled);
	}

	[Fact]
	public void Tabular_ItemChangesUpdateTheTable()
	{
		Open(Readings);
		XmlNode item = host.Manager.GetItemInSeries(host.Item, "01/03/2024 00:00:00");
		XmlNode old = item.CloneNode(false);
		item.Attributes["TEMP"].Value = "12.5";
		host.Manager.EditItem(item, old);
		Assert.Equal("12.5", Table.Items[0].SubItems[3].Text);

		host.Manager.AddItemInSeries(host.Item, "01/20/2024 00:00:00");
		Assert.Equal("01/20/2024 00:00:00", Table.Columns[15].Text);
		Assert.Equal(Table.Columns[2].Width, Table.Columns[1].Width);

		host.Manager.RemoveItemFromSeries(host.Item, item);
		Assert.Equal("01/04/2024 00:00:00", Table.Columns[3].Text);
		Assert.Equal("-0.5", Table.Items[0].SubItems[3].Text);
	}

	[Fact]
	public void Tabular_ADeletedItemTakesItsCellsWithItsColumn()
	{
		Open(Readings);
		Raise(Table, new ColumnClickEventArgs(14));
		// as the workspace tree deletes: the event comes before the node leaves its series
		((DataToolBox.DataManager)host.Model).DeleteItem(host.Manager.GetItemInSeries(host.Item, "01/03/2024 00:00:00"));
		Assert.Equal("01/04/2024 00:00:00", Table.Columns[3].Text);
		Assert.Equal("-0.5", Table.Items[0].SubItems[3].Text);
		// the last column, selected before, is gone: a click selects another
		Raise(Table, new ColumnClickEventArgs(3));
		Assert.Equal("01/04/2024 00:00:00@1,WEATHEREX/WEATHER", ((XmlNode)host.Selection.Cast<object>().Single()).Attributes["ID"].Value);
	}

	[Fact]
	public void Example_WhatTheEditorSavesReachesTheRenderersAndTheDisk()
	{
		Open(Readings);
		bool saved = false;
		host.DatabaseSaved += w => saved = true;
		var temp = All(host).Select(c => c.Tag).OfType<IParameter>().Single(p => p.Name == "TEMP");
		temp.Value = "12.5";
		Btn("Save").PerformClick();
		Assert.Equal("12.5", Table.Items[0].SubItems[1].Text);
		Assert.True(saved);
		Assert.Contains("TEMP=\"12.5\"", File.ReadAllText(Path.Combine(dir, "Project", "WEATHERDB.xml")));
	}

	[Fact]
	public void Example_RunsTheActionNamedOnItsCommandLineOnTheItem()
	{
		string file = Path.Combine(dir, "export.xml");
		using (Answer(f =>
		{
			((IParameter)All(f).First(c => c.Tag is FileInput).Tag).Value = file;
			All(f).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
		}))
			Open(Readings, "EXPORT");
		// the export may end after the window shows
		XmlDocument export = null;
		var sw = Stopwatch.StartNew();
		while (export == null && sw.ElapsedMilliseconds < 5000)
		{
			Application.DoEvents();
			try
			{
				export = new XmlDocument();
				export.Load(file);
			}
			catch (Exception)
			{
				export = null;
			}
		}
		Assert.Equal("Station Nord", export.DocumentElement.Attributes["NAME"].Value);
	}

	[Fact]
	public void Example_StartsFromTheReadmeCommandAndShowsBothRenderers()
	{
		string readme = File.ReadAllText(Path.Combine(Bin, "..", "README.md"));
		Assert.Contains("mono bin/RendererHost.exe examples/RendererHost/workspace \"" + Readings + "\"", readme);
		var start = new ProcessStartInfo("mono", "bin/RendererHost.exe examples/RendererHost/workspace \"" + Readings + "\"")
		{
			WorkingDirectory = Path.Combine(Bin, ".."),
			UseShellExecute = false,
			RedirectStandardError = true,
		};
		start.EnvironmentVariables["LANG"] = "C";
		using (Process p = Process.Start(start))
		{
			bool ended = p.WaitForExit(8000);
			if (!ended)
				p.Kill();
			Assert.False(ended, p.StandardError.ReadToEnd());
		}

		Open(Readings);
		Assert.Equal(new[] { "GraphicalSeriesRenderer", "TabularSeriesRenderer" }, host.Renderers.Cast<object>().Select(r => r.GetType().Namespace));
		Assert.True(Chart.Visible && Table.Visible);
	}
}
