/*
 * Tests for the Parameters library. Each test builds parameters from ATTRIBUTE XML definitions
 * through ParametersManager, then checks their values, WinForms controls, round-trips through
 * items, clones and HTML output. It also checks the filters, sorters and plotting services the
 * manager returns for each type name. The constructor sets FileInput.WorkspaceDirectory and the
 * invariant culture, and Dispose puts the saved culture back, so date and number strings in the
 * assertions read the same on any machine. Def turns an XML string into its root element, and Show
 * puts a parameter's label and control on a shown form.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Parameters;
using Xunit;

public class ParametersTests : IDisposable
{
	/// <summary>
	/// Captured when the instance is created, before the constructor switches to the invariant
	/// culture. Dispose restores it, also after the tests that switch to de-DE.
	/// </summary>
	readonly CultureInfo culture = CultureInfo.CurrentCulture;

	public ParametersTests()
	{
		// The program points FileInput at the workspace before it builds any parameter.
		FileInput.WorkspaceDirectory = "/tmp/ws\\";
		// Dates and numbers below are written as the invariant culture shows them.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
	}

	public void Dispose() => CultureInfo.CurrentCulture = culture;

	/// <summary>
	/// Each call loads a new XmlDocument, so nodes from two calls belong to different documents.
	/// </summary>
	static XmlNode Def(string xml)
	{
		var doc = new XmlDocument();
		doc.LoadXml(xml);
		return doc.DocumentElement;
	}

	// Shows the parameter as the item editor does: its label and its control in a form.
	static void Show(IParameter p)
	{
		using (var form = new Form())
		{
			// The parameter gets a ToolTip before BuildLabel is called.
			p.Tip = new ToolTip();
			Control label = p.BuildLabel("Arial", FontStyle.Bold, 8);
			label.Dock = DockStyle.Top;
			form.Controls.Add(label);
			Control ctrl = p.FormControl;
			ctrl.Dock = DockStyle.Top;
			form.Controls.Add(ctrl);
			// Visible on a control is true only once it and its form are shown, so the form is
			// shown and its pending messages are processed before the assertion.
			form.Show();
			Application.DoEvents();
			Assert.True(ctrl.Visible);
			form.Close();
		}
	}

	// As the item editor does: build the parameter from its definition, read the item's value,
	// show label and control, then save the value on an item.
	[Theory]
	[InlineData("STR", "", "abc", "xyz", typeof(TextBox))]
	[InlineData("TXT", "lines=3", "abc", "x\r\ny", typeof(TextBox))]
	[InlineData("NUM", "showas=slider,mini=0,maxi=100", "10", "42", typeof(TableLayoutPanel))]
	[InlineData("NUM", "showas=hexadecimal", "0x1F", "0xFF", typeof(TableLayoutPanel))]
	[InlineData("NUM", "showas=button,mini=-5,maxi=5,step=0.5", "1", "2.5", typeof(TableLayoutPanel))]
	[InlineData("NUM", "showas=gauge,gaugetype=gradientlinear,mini=0,maxi=10,colors=#00FF00|#FF0|#FF0000", "3", "7", typeof(TableLayoutPanel))]
	[InlineData("DATETIME", "", "03/04/2020 05:06:07", "12/31/2021 23:59:00", typeof(DateTimePicker))]
	[InlineData("BOOL", "", "YES", "NO", typeof(CheckBox))]
	[InlineData("BOOL", "showas=greenswitch", "NO", "YES", typeof(PictureBox))]
	[InlineData("FILE", "filters=Text|*.txt", "/tmp/ws\\a\\b.txt", "c.txt", typeof(TableLayoutPanel))]
	[InlineData("DIR", "", "/tmp/ws\\a\\b", "c", typeof(TableLayoutPanel))]
	[InlineData("COLOR", "", "#FF8000", "#404040", typeof(Label))]
	[InlineData("IPADDR", "", "10.0.0.1", "192.168.1.254", typeof(TableLayoutPanel))]
	[InlineData("BMP", "", "/tmp/ws\\a.png", "b.png", typeof(TableLayoutPanel))]
	[InlineData("ENUM", "", "b", "c", typeof(TableLayoutPanel))]
	[InlineData("ENUM", "multiselect=yes,showas=checkbox", "a,c", "b,c", typeof(TableLayoutPanel))]
	[InlineData("ENUM", "showas=button", "a", "c", typeof(TableLayoutPanel))]
	[InlineData("UNKNOWN", "", "abc", "xyz", typeof(TextBox))]
	public void EachTypeShowsItsControlAndSavesItsValueOnAnItem(string type, string options, string deflt, string stored, Type control)
	{
		// The ENUM children are appended for every row, so types other than ENUM receive them as
		// well. ENUM takes a, b and c from them, with b labelled Bee.
		IParameter p = ParametersManager.BuildParameter(Def(
			$"<ATTRIBUTE NAME='P' TYPE='{type}' OPTIONS='{options}' DEFAULT_VALUE='{deflt}' DESC='A parameter'>"
			+ "<ENUM VALUE='a'/><ENUM VALUE='b' LABEL='Bee'/><ENUM VALUE='c'/></ATTRIBUTE>"));
		// Before any item is read, Value is the DEFAULT_VALUE text as written, e.g. "0x1F" for the
		// hexadecimal row.
		Assert.Equal(deflt, p.Value);

		XmlNode item = Def("<ITEM/>");
		// The attribute is created through the item's own document, because System.Xml only
		// appends nodes that the same document owns.
		item.Attributes.Append(item.OwnerDocument.CreateAttribute("P")).Value = stored;
		p.RestoreValueFromItem(item);
		// Composite inputs such as NUM, FILE, DIR, IPADDR, BMP and ENUM give a TableLayoutPanel,
		// and the simple ones give their single control. The UNKNOWN type gets a TextBox, like
		// STR.
		Assert.IsType(control, p.FormControl);
		Show(p);
		// After the control has been built and shown, the value is still the item's value and not
		// the default.
		Assert.NotEqual(deflt, p.Value);

		XmlNode saved = Def("<ITEM/>");
		p.SaveValueInItem(saved);
		// Saving writes back exactly the text that was read, e.g. "x\r\ny" with lines=3, "0xFF" in
		// hexadecimal, and "c.txt" without the workspace prefix.
		Assert.Equal(stored, saved.Attributes["P"].Value);
	}

	[Fact]
	public void TextFieldReportsTheUsersEditAndWritesItInHtml()
	{
		IParameter p = ParametersManager.BuildParameter(Def("<ATTRIBUTE NAME='P' TYPE='STR' DESC='p'/>"));
		// HasChanged is false at creation and stays false when code sets Value, even to null. Only
		// the edit made through the TextBox turns it true.
		Assert.False(p.HasChanged);
		p.Value = null;
		Assert.False(p.HasChanged);
		((TextBox)p.FormControl).Text = "O'Hara & Sons";
		Assert.True(p.HasChanged);
		// Inside the single-quoted VALUE, the apostrophe becomes &#39; and the ampersand becomes
		// &amp;.
		Assert.Equal("<INPUT TYPE='TEXT' NAME='P' VALUE='O&#39;Hara &amp; Sons'>", p.BuildHTMLString());
	}

	[Fact]
	public void ColorIsReadFromTheTextInAnyCase()
	{
		IParameter p = ParametersManager.BuildParameter(Def("<ATTRIBUTE NAME='P' TYPE='COLOR' DEFAULT_VALUE='#ff8000' DESC='p'/>"));
		// The lower-case default "#ff8000" is read as "#FF8000", and the three-digit "#FFF" from
		// the item expands to "#FFFFFF".
		Assert.Equal("#FF8000", p.Value);
		p.RestoreValueFromItem(Def("<ITEM P='#FFF'/>"));
		Assert.Equal("#FFFFFF", p.Value);
	}

	[Fact]
	public void EnumShownAsCheckboxesTakesValuesAddedInCode()
	{
		// Built in code without a definition. With two values added, the checkbox layout holds two
		// controls.
		var e = new EnumInput { MultiSelection = true, ControlType = EnumControlTypes.CheckBoxes };
		e.AddEnumerateValue(new EnumValue("a", "A"));
		e.AddEnumerateValue(new EnumValue("b", "B"));
		e.Value = "b";
		Assert.Equal("b", e.Value);
		Assert.Equal(2, e.FormControl.Controls.Count);
		// a definition without options keeps the layout
		e.XmlDefinition = Def("<ATTRIBUTE NAME='E' TYPE='ENUM' DEFAULT_VALUE='c'><ENUM VALUE='a'/><ENUM VALUE='b'/><ENUM VALUE='c'/></ATTRIBUTE>");
		// The definition has no OPTIONS, yet the multi-selection checkbox layout stays and is
		// rebuilt from its three ENUM children, so there are now three controls.
		Assert.Equal(3, e.FormControl.Controls.Count);
		e.ControlType = EnumControlTypes.ListBox;
		e.AddEnumerateValue(new EnumValue("d", "D"));
		// With multi-selection, the selected values are written and read as one comma-separated
		// string in value order.
		e.Value = "c,d";
		Assert.Equal("c,d", e.Value);
	}

	[Fact]
	public void GroupShowsItsFieldsAndSavesThemOnAnItem()
	{
		// The group's DEFAULT_VALUE gives A and B by position and overrides B's own default of 5.
		// C has no default, so as a BOOL it reads "NO", giving "d,4,NO".
		string xml = "<ATTRIBUTE NAME='G' TYPE='GRP' OPTIONS='expandable=yes' DEFAULT_VALUE='d,4' DESC='Group'>"
			+ "<ATTRIBUTE NAME='A' TYPE='STR' DESC='a'/><ATTRIBUTE NAME='B' TYPE='NUM' DEFAULT_VALUE='5' DESC='b'/>"
			+ "<ATTRIBUTE NAME='C' TYPE='BOOL' DESC='c'/></ATTRIBUTE>";
		var g = (GroupOfFields)ParametersManager.BuildParameter(Def(xml));
		Assert.Equal(3, g.Parameters.Length);
		Show(g);
		Assert.Equal("d,4,NO", g.Value);

		g.Value = "x,7,YES";
		XmlNode item = Def("<ITEM/>");
		// Each child is written as its own attribute on the item (B="7"), not as one group
		// attribute. h reads them back the same way below.
		g.SaveValueInItem(item);
		Assert.Equal("7", item.Attributes["B"].Value);

		IParameter h = ParametersManager.BuildParameter(Def(xml));
		h.RestoreValueFromItem(item);
		Assert.Equal("x,7,YES", h.Value);
		// DisplayOnly on the group reaches its children and disables their controls.
		h.DisplayOnly = true;	// as the item editor shows a read-only item
		Assert.False(((GroupOfFields)h).Parameters[0].FormControl.Enabled);
	}

	// As the action wizard keeps the parameters it ran with: their clones.
	[Fact]
	public void ClonesKeepTheSettingsAndValuesOfTheirParameters()
	{
		// length=5 comes from the options, and NumberOfLines is set in code after the build. The
		// clone keeps both, as MaxLength 5 and Multiline.
		var s = (BaseParameter)ParametersManager.BuildParameter(Def("<ATTRIBUTE NAME='S' TYPE='STR' OPTIONS='length=5' DESC='s'/>"));
		s.NumberOfLines = 3;
		var field = (TextBox)((IParameter)s.Clone()).FormControl;
		Assert.Equal(5, field.MaxLength);
		Assert.True(field.Multiline);

		var b = (BitmapInput)ParametersManager.BuildParameter(Def("<ATTRIBUTE NAME='B' TYPE='BMP' OPTIONS='readonly=yes' DESC='b'/>"));
		// ForOutput makes the private dlg field a SaveFileDialog. The field is not public, so the
		// test reads it by reflection, on the clone for BMP and for FILE alike. readonly=yes shows
		// on the clone as DisplayOnly.
		b.ForOutput = true;
		var bc = (BitmapInput)b.Clone();
		Assert.True(bc.DisplayOnly);
		Assert.IsType<SaveFileDialog>(typeof(BitmapInput).GetField("dlg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bc));
		var f = (FileInput)ParametersManager.BuildParameter(Def("<ATTRIBUTE NAME='F' TYPE='FILE' DESC='f'/>"));
		f.ForOutput = true;
		Assert.IsType<SaveFileDialog>(typeof(FileInput).GetField("dlg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f.Clone()));

		var g = (GroupOfFields)ParametersManager.BuildParameter(Def("<ATTRIBUTE NAME='G' TYPE='GRP' DESC='g'>"
			+ "<ATTRIBUTE NAME='A' TYPE='STR' DESC='a'/><ATTRIBUTE NAME='C' TYPE='BOOL' DESC='c'/></ATTRIBUTE>"));
		g.Value = "x,YES";
		// The clone carries the group's values. After cloning, the original group's panel still
		// holds its first child's control.
		Assert.Equal("x,YES", ((IParameter)g.Clone()).Value);
		Assert.True(g.FormControl.Contains(g.Parameters[0].FormControl));
	}

	[Theory]
	[InlineData("STR", "x")]
	[InlineData("NUM", "1")]
	[InlineData("DATETIME", "01/02/2020 00:00:00")]
	[InlineData("BOOL", "NO")]
	[InlineData("FILE", "a.txt")]
	[InlineData("DIR", "a")]
	[InlineData("COLOR", "#000000")]
	[InlineData("IPADDR", "1.2.3.4")]
	[InlineData("BMP", "a.png")]
	[InlineData("ENUM", "a")]
	public void MandatoryEmptyFieldIsUndefinedUntilFilled(string type, string value)
	{
		// The single ENUM child gives the ENUM row a value ("a") to take. The other types also
		// receive it.
		IParameter p = ParametersManager.BuildParameter(Def(
			$"<ATTRIBUTE NAME='P' TYPE='{type}' OPTIONS='mandatory=yes' DESC='p'><ENUM VALUE='a'/></ATTRIBUTE>"));
		Assert.True(p.IsMandatory);
		// A mandatory field with no default is undefined, and so is its clone.
		Assert.True(p.IsUndefined);
		Assert.True(((IParameter)((ICloneable)p).Clone()).IsUndefined);
		// Filled as the item editor fills it: from the item's value.
		p.RestoreValueFromItem(Def($"<ITEM P='{value}'/>"));
		Assert.False(p.IsUndefined);
	}

	[Fact]
	public void IpAddressEditedByTheUserIsDefined()
	{
		IParameter p = ParametersManager.BuildParameter(Def("<ATTRIBUTE NAME='P' TYPE='IPADDR' OPTIONS='mandatory=yes' DESC='p'/>"));
		NumericUpDown first = null;
		// The first NumericUpDown found is the first of the address's four boxes.
		foreach (Control c in p.FormControl.Controls)
			if (first == null && c is NumericUpDown) first = (NumericUpDown)c;
		first.Value = 10;
		Assert.Equal("10.0.0.0", p.Value);
		Assert.False(p.IsUndefined);
	}

	// The up-down box, the slider and one wheel notch over the rotary button, as the user moves them.
	[Theory]
	[InlineData("mini=0,maxi=10", "2", "3")]
	[InlineData("showas=slider,mini=0,maxi=10", "2", "3")]
	[InlineData("showas=button,mini=0,maxi=1,step=0.25", "0.5", "0.75")]
	public void NumericInputMovedByTheUserReportsItsChange(string options, string deflt, string moved)
	{
		IParameter p = ParametersManager.BuildParameter(Def($"<ATTRIBUTE NAME='P' TYPE='NUM' OPTIONS='{options}' DEFAULT_VALUE='{deflt}' DESC='p'/>"));
		string seen = null;
		// ValueChanged carries both the previous and the new value, e.g. "2>3".
		p.ValueChanged += (s, e) => seen = e.PreviousValue + ">" + e.NewValue;
		foreach (Control c in p.FormControl.Controls)
			if (c is NumericUpDown) ((NumericUpDown)c).Value = 3;
			else if (c is TrackBar) ((TrackBar)c).Value = 3;
			else if (c is PictureBox) typeof(Control).GetMethod("OnMouseWheel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(c, new object[] { new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120) });
		Assert.Equal(deflt + ">" + moved, seen);
		Assert.Equal(moved, p.Value);
		// set by the program, not moved by the user
		seen = null;
		// "0.25" lies inside the range of every row. Set from code, it changes the value without
		// raising ValueChanged.
		p.Value = "0.25";
		Assert.Null(seen);
		Assert.Equal("0.25", p.Value);
	}

	[Fact]
	public void CircularGaugeDrawsItsRedZone()
	{
		// the options are written with a decimal point, whatever the machine's culture
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		IParameter p = ParametersManager.BuildParameter(Def(
			"<ATTRIBUTE NAME='P' TYPE='NUM' OPTIONS='showas=gauge,gaugetype=circular,mini=0,maxi=10,redzone=5.0' DEFAULT_VALUE='1' DESC='p'/>"));
		Bitmap bg = null;
		foreach (Control c in p.FormControl.Controls)
			if (c is PictureBox) bg = (Bitmap)c.BackgroundImage;
		// Two fixed pixels of the gauge's background image, read as its zones are painted.
		Assert.Equal(Color.Green.ToArgb(), bg.GetPixel(5, 23).ToArgb());
		Assert.Equal(Color.Red.ToArgb(), bg.GetPixel(41, 23).ToArgb());
	}

	[Fact]
	public void NumericInputWithoutLimitsIsClonedAsAPlainField()
	{
		var p = (IParameter)ParametersManager.BuildParameter(Def("<ATTRIBUTE NAME='P' TYPE='NUM' DEFAULT_VALUE='5' DESC='p'/>")).Clone();
		// Without mini and maxi, the clone's NUM control holds a plain TextBox rather than the
		// up-down box used by the "mini=0,maxi=10" row above.
		Assert.IsType<TextBox>(p.FormControl.Controls[0]);
	}

	[Fact]
	public void DateEditedByTheUserIsDefinedAndShownInHtml()
	{
		IParameter p = ParametersManager.BuildParameter(Def("<ATTRIBUTE NAME='P' TYPE='DATETIME' OPTIONS='mandatory=yes' DESC='p'/>"));
		// The DATETIME field is mandatory and has no default, so its clone is undefined.
		Assert.True(((IParameter)p.Clone()).IsUndefined);
		((DateTimePicker)p.FormControl).Value = new DateTime(2020, 1, 2);
		Assert.False(p.IsUndefined);
		// The date is written in the invariant format, month first: 2 January is "01/02/2020".
		Assert.Equal("<INPUT TYPE='TEXT' NAME='P' VALUE='01/02/2020 00:00:00'>", p.BuildHTMLString());
	}

	[Fact]
	public void BooleanPictureShowsAndReportsItsState()
	{
		var b = new BooleanInput();
		// Built in code without a definition, the boolean is undefined, and so is its clone.
		Assert.True(((IParameter)b.Clone()).IsUndefined);
		b.Display = BooleanDisplayTypes.Led;
		var pic = (PictureBox)b.FormControl;
		Image off = pic.Image;
		b.Value = "YES"; b.Value = "NO";
		// Going to YES and back to NO gives back the very same Image instance, so the picture for
		// each state is reused rather than redrawn.
		Assert.Same(off, pic.Image);
		string last = null;
		b.ValueChanged += (s, e) => last = e.PreviousValue + ">" + e.NewValue;
		// a click on the picture, as the user makes it
		typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(pic, new object[] { EventArgs.Empty });
		Assert.Equal("NO>YES", last);
	}

	[Fact]
	public void GroupWithAMandatoryEmptyFieldIsUndefined()
	{
		IParameter g = ParametersManager.BuildParameter(Def("<ATTRIBUTE NAME='G' TYPE='GRP' DESC='g'>"
			+ "<ATTRIBUTE NAME='A' TYPE='STR' DESC='a'/><ATTRIBUTE NAME='B' TYPE='STR' OPTIONS='mandatory=yes' DESC='b'/></ATTRIBUTE>"));
		// The group counts as mandatory because one of its children is. It stays undefined while B
		// is empty.
		Assert.True(g.IsMandatory);
		Assert.True(g.IsUndefined);
		// ",b" leaves A empty and fills B, which is enough because A is not mandatory.
		g.Value = ",b";
		Assert.False(g.IsUndefined);
	}

	[Fact]
	public void BaseFilterMatchesByItsMode()
	{
		IFilter f = ParametersManager.GetFilter("STR");
		var args = (BaseFilterArgs)f.Args;
		// A new filter is inactive and matches anything, including null.
		Assert.False(f.IsActive);
		Assert.True(f.IsMatch(null));

		args.Mode = BaseFilterMode.Empty;
		Assert.True(f.IsMatch(""));
		Assert.False(f.IsMatch("x"));
		args.Mode = BaseFilterMode.NotEmpty;
		Assert.False(f.IsMatch(null));
		Assert.True(f.IsMatch("x"));

		args.Mode = BaseFilterMode.MatchString;
		args.Condition = "txt";
		// MatchString matches a substring and ignores case by default: "txt" is found in
		// "Report.TXT".
		Assert.True(f.IsMatch("Report.TXT"));
		args.MatchCase = true;
		Assert.False(f.IsMatch("Report.TXT"));
		// With UseRegExp, the Condition is a regular expression, and MatchCase still applies, so
		// "report" fails "^R.*t$".
		args.UseRegExp = true;
		args.Condition = "^R.*t$";
		Assert.True(f.IsMatch("Report"));
		Assert.False(f.IsMatch("report"));
	}

	[Fact]
	public void BooleanFilterMatchesByItsMode()
	{
		IFilter f = ParametersManager.GetFilter("BOOL");
		var args = (BooleanFilterArgs)f.Args;
		// While not Activated, the boolean filter matches any value.
		Assert.True(f.IsMatch("NO"));
		args.Activated = true;
		Assert.True(f.IsMatch("YES"));
		Assert.False(f.IsMatch("NO"));
		args.Condition = false;
		Assert.True(f.IsMatch("NO"));
		// null matches neither YES nor NO.
		Assert.False(f.IsMatch(null));
	}

	[Fact]
	public void DateFilterMatchesByItsMode()
	{
		IFilter f = ParametersManager.GetFilter("DATETIME");
		var args = (DateFilterArgs)f.Args;
		string today = DateTime.Today.AddHours(1).ToString();
		string lastYear = DateTime.Today.AddYears(-1).ToString();
		// In the starting mode, a text that is no date still matches.
		Assert.True(f.IsMatch("not a date"));

		args.Mode = DateFilterMode.Today;
		// The match uses one hour past midnight today, so Today covers the whole day and not only
		// its first instant.
		Assert.True(f.IsMatch(today));
		Assert.False(f.IsMatch(lastYear));
		args.Mode = DateFilterMode.LastYear;
		Assert.True(f.IsMatch(lastYear));
		args.Mode = DateFilterMode.ThisMonth;
		Assert.False(f.IsMatch(lastYear));
		args.Mode = DateFilterMode.NextMonth;
		Assert.False(f.IsMatch(DateTime.Today.AddMonths(1).AddYears(1).ToString()));
		args.Mode = DateFilterMode.LastMonth;
		Assert.False(f.IsMatch(DateTime.Today.AddMonths(-1).AddYears(-1).ToString()));
		// weeks start on Sunday, at midnight
		DateTime week = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
		args.Mode = DateFilterMode.ThisWeek;
		Assert.True(f.IsMatch(week.ToString()));
		Assert.True(f.IsMatch(week.AddDays(7).AddMinutes(-1).ToString()));
		args.Mode = DateFilterMode.NextWeek;
		Assert.True(f.IsMatch(week.AddDays(7).ToString()));
		args.Mode = DateFilterMode.LastWeek;
		Assert.True(f.IsMatch(week.AddDays(-7).ToString()));
		Assert.False(f.IsMatch(week.ToString()));
		args.Mode = DateFilterMode.LastDays;
		// With NbLastDays 2, a time one day ago matches and a time three days ago does not.
		args.NbLastDays = 2;
		Assert.True(f.IsMatch(DateTime.Now.AddDays(-1).ToString()));
		Assert.False(f.IsMatch(DateTime.Now.AddDays(-3).ToString()));

		args.Mode = DateFilterMode.InRange;
		args.RangeStart = new DateTime(2020, 1, 1);
		args.RangeEnd = new DateTime(2020, 12, 31);
		// InRange excludes its bounds unless WithBounds is set, and Inverted turns each result
		// around.
		Assert.False(f.IsMatch(args.RangeStart.ToString()));
		args.WithBounds = true;
		Assert.True(f.IsMatch(args.RangeStart.ToString()));
		args.Inverted = true;
		Assert.False(f.IsMatch(args.RangeStart.ToString()));
		Assert.True(f.IsMatch(lastYear));
	}

	[Fact]
	public void EnumFilterMatchesByItsMode()
	{
		var f = (EnumFilter)ParametersManager.GetFilter("ENUM");
		var args = (EnumFilterArgs)f.Args;
		args.Mode = EnumFilterMode.Inclusive;
		// With no values listed, Inclusive matches nothing. Once values are listed, it matches
		// only the checked ones.
		Assert.False(f.IsMatch("a"));
		args.Values.Add(new EnumValue("a", "A") { Checked = true });
		args.Values.Add(new EnumValue("b", "B"));
		Assert.True(f.IsMatch("a"));
		Assert.False(f.IsMatch("b"));
		args.Mode = EnumFilterMode.Exclusive;
		// Exclusive matches the unchecked values. null matches in neither mode.
		Assert.False(f.IsMatch("a"));
		Assert.True(f.IsMatch("b"));
		Assert.False(f.IsMatch(null));
	}

	[Fact]
	public void NumericFilterMatchesByItsMode()
	{
		var f = (NumericFilter)ParametersManager.GetFilter("NUM");
		f.SetRange(1, 3);
		// In the starting mode, the filter matches anything, even "x".
		Assert.True(f.IsMatch("x"));
		var args = (NumericFilterArgs)f.Args;
		args.Mode = NumericFilterMode.Inclusive;
		Assert.True(f.IsMatch("2.5"));
		// Inclusive over 1 to 3 excludes the bound 3 until WithBounds is set, and a text that is
		// no number fails.
		Assert.False(f.IsMatch("3"));
		Assert.False(f.IsMatch("x"));
		f.WithBounds = true;
		Assert.True(f.IsMatch("3"));
		// The Exclusive flag turns the result around: 3 is now out and 3.5 is in.
		f.Exclusive = true;
		Assert.False(f.IsMatch("3"));
		Assert.True(f.IsMatch("3.5"));
		args.Mode = NumericFilterMode.GreaterThan;
		// With WithBounds and Exclusive still set from above, GreaterThan matches 1 but not 0.9.
		Assert.True(f.IsMatch("1"));
		Assert.False(f.IsMatch("0.9"));
		args.Mode = NumericFilterMode.LessThan;
		Assert.True(f.IsMatch("0.9"));
	}

	// Opens the filter's form as a dialog and presses its Filter button: the form shows the
	// filter's settings, so pressing it keeps them.
	static DialogResult PressFilter(IFilter f)
	{
		var form = (Form)f.Form;
		// A Windows Forms timer ticks on the message loop that ShowDialog runs. It stops itself on
		// its first tick, so AcceptButton is pressed exactly once, and ShowDialog returns the
		// result that button sets.
		var timer = new Timer { Interval = 200 };
		timer.Tick += (s, e) => { timer.Stop(); form.AcceptButton.PerformClick(); };
		timer.Start();
		DialogResult r = form.ShowDialog();
		timer.Dispose();
		return r;
	}

	// Gives a filter whose form was already built the settings saved earlier: the form shown next.
	static Form Restore(IFilter f, object args)
	{
		// Reading Form first builds the form, so the Args set afterwards must reach a form that
		// already exists.
		Assert.NotNull(f.Form);
		f.Args = args;
		return (Form)f.Form;
	}

	[Fact]
	public void FilterFormsOpenOnTheirSettings()
	{
		IFilter s = ParametersManager.GetFilter("FILE");
		var sa = new BaseFilterArgs();
		sa.Mode = BaseFilterMode.MatchString; sa.Condition = "abc"; sa.MatchCase = true;
		// Each filter form opens on the settings it was given. After Filter is pressed, the same
		// args object still holds them, so the form writes them back unchanged.
		Assert.Equal("abc", Restore(s, sa).Controls["fldCondition"].Text);
		Assert.Equal(DialogResult.OK, PressFilter(s));
		Assert.Equal(BaseFilterMode.MatchString, sa.Mode);
		Assert.Equal("abc", sa.Condition);
		Assert.True(sa.MatchCase);

		IFilter b = ParametersManager.GetFilter("BOOL");
		var ba = new BooleanFilterArgs();
		ba.Activated = true; ba.Condition = false;
		Assert.True(((RadioButton)Restore(b, ba).Controls["chkFalse"]).Checked);
		Assert.Equal(DialogResult.OK, PressFilter(b));
		Assert.True(ba.Activated);
		Assert.False(ba.Condition);

		IFilter d = ParametersManager.GetFilter("DATETIME");
		var da = new DateFilterArgs();
		da.Mode = DateFilterMode.LastDays; da.NbLastDays = 5; da.Inverted = true;
		Assert.True(((RadioButton)Restore(d, da).Controls["chkLastDays"]).Checked);
		Assert.Equal(DialogResult.OK, PressFilter(d));
		Assert.Equal(DateFilterMode.LastDays, da.Mode);
		Assert.Equal(5, da.NbLastDays);
		Assert.True(da.Inverted);

		var e = (EnumFilter)ParametersManager.GetFilter("ENUM");
		var ea = new EnumFilterArgs();
		ea.Mode = EnumFilterMode.Exclusive;
		Assert.True(((RadioButton)Restore(e, ea).Controls["chkExclusive"]).Checked);
		// The values and their checked states are given to the filter after the form exists.
		// Pressing Filter writes them into ea.Values.
		e.Values = new ArrayList { new EnumValue("a", "A"), new EnumValue("b", "B") { Checked = true } };
		Assert.Equal(DialogResult.OK, PressFilter(e));
		Assert.Equal(EnumFilterMode.Exclusive, ea.Mode);
		Assert.False(((EnumValue)ea.Values[0]).Checked);
		Assert.True(((EnumValue)ea.Values[1]).Checked);

		// in a culture that writes decimals with a comma
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		IFilter n = ParametersManager.GetFilter("NUM");
		var na = new NumericFilterArgs { RangeStart = 2.5m, RangeEnd = 10, Mode = NumericFilterMode.Exclusive };
		Assert.True(((RadioButton)Restore(n, na).Controls["chkExclusive"]).Checked);
		Assert.Equal(DialogResult.OK, PressFilter(n));
		Assert.Equal(NumericFilterMode.Exclusive, na.Mode);
		Assert.Equal(2.5m, na.RangeStart);
		Assert.Equal(10m, na.RangeEnd);
	}

	[Fact]
	public void SortersOrderValuesByType()
	{
		var nums = new ArrayList { "10", "9", "1.5", "-2" };
		nums.Sort(ParametersManager.GetSorter("NUM"));
		// The NUM sorter compares numbers, not text: "10" comes after "9" and "-2" comes first.
		Assert.Equal(new[] { "-2", "1.5", "9", "10" }, nums.ToArray());

		var d1 = new DateTime(2020, 5, 1).ToString();
		var d2 = new DateTime(2019, 12, 31).ToString();
		var dates = new ArrayList { d1, d2 };
		dates.Sort(ParametersManager.GetSorter("DATETIME"));
		// Dates are compared as dates. As invariant text, "12/31/2019" would sort after
		// "05/01/2020", yet d2 comes first.
		Assert.Equal(new[] { d2, d1 }, dates.ToArray());

		var strs = new ArrayList { "b", "a" };
		strs.Sort(ParametersManager.GetSorter("STR"));
		Assert.Equal(new[] { "a", "b" }, strs.ToArray());
		// COLOR has no sorter, so GetSorter returns null.
		Assert.Null(ParametersManager.GetSorter("COLOR"));
	}

	[Fact]
	public void PlottingServicesSpaceValuesByType()
	{
		IPlottingServices num = ParametersManager.GetPlottingServices(Def("<ATTRIBUTE NAME='N' TYPE='NUM'/>"));
		// "NUM" and "num" return the same instance, so the type name is matched regardless of case
		// and the service is shared.
		Assert.Same(num, ParametersManager.GetPlottingServices(Def("<ATTRIBUTE NAME='N' TYPE='num'/>")));
		Assert.Equal("0", num.GetZero());
		Assert.Equal(3f, num.GetDistance("1", "4"));
		// The next value is the start plus the distance: 1 + 2.5 gives "3.5".
		Assert.Equal("3.5", num.GetNextValue("1", 2.5f, 1));

		IPlottingServices date = ParametersManager.GetPlottingServices(Def("<ATTRIBUTE NAME='D' TYPE='DATETIME'/>"));
		string d = new DateTime(2020, 1, 1).ToString();
		float day = TimeSpan.TicksPerDay;
		// The distance between dates is in ticks, so one day is TicksPerDay.
		Assert.Equal(day, date.GetDistance(d, new DateTime(2020, 1, 2).ToString()));
		// Under the format argument 2, the result is written day first: 2 January 2020 is
		// "02/01/2020".
		Assert.Equal("02/01/2020", date.GetNextValue(d, day, 2));
		// an axis marker five days on: the float falls short of the day by milliseconds
		Assert.Equal("06/01/2020", date.GetNextValue(d, 5 * day, 2));

		IPlottingServices en = ParametersManager.GetPlottingServices(Def(
			"<ATTRIBUTE NAME='E' TYPE='ENUM'><ENUM VALUE='a'/><ENUM VALUE='b'/><ENUM VALUE='c'/></ATTRIBUTE>"));
		// ENUM positions follow definition order. Zero is the first value, a to c is 2, and
		// stepping 1 past the last value gives null.
		Assert.Equal("a", en.GetZero());
		Assert.Equal(2f, en.GetDistance("a", "c"));
		Assert.Equal("c", en.GetNextValue("b", 1));
		Assert.Null(en.GetNextValue("c", 1));

		// STR has no plotting services, so the result is null.
		Assert.Null(ParametersManager.GetPlottingServices(Def("<ATTRIBUTE NAME='S' TYPE='STR'/>")));
	}
}
