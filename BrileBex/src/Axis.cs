/*
 * Holds an axis's display preferences and draws the axis into a bitmap with a title, value labels
 * and faint sub-labels. AxisUserPrefs keeps each setting as a string inside a parameter input and
 * converts it through typed properties. It turns a change in any input into one PreferenceChanged
 * event, serializes its settings by key and hands the same inputs to a Slice tree for editing.
 * Axis owns one AxisUserPrefs and a Font built from it, and picks a marker precision from the span
 * between minimum and maximum. In PrepareBitmap it reads Markers, which also refreshes logical_len
 * and sub_marks before the labels are placed.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using Parameters;

#region Axis Preferences

namespace BrileBex
{
	/// <summary>
	/// Each setting lives only as a string in its input, so the typed properties parse or format on
	/// every access, and the same object serves both editing and serialization.
	/// </summary>
	[Serializable]
	class AxisUserPrefs : System.Runtime.Serialization.ISerializable
	{

		ColorInput color_select;
		EnumInput align_select;
		NumericInput fnt_size_select;
		BaseParameter fnt_select, title_select;

		public Color col {
			set {color_select.Value = ColorInput.ColorToHTML(value);}
			get {return ColorInput.HTMLToColor(color_select.Value);}
		}

		public AxisAlignment align {
			set {align_select.Value = ((int)value).ToString();}
			// The stored string is the enum's integer value, parsed with NumericInput.FormatInfo;
			// an input holding other text makes int.Parse throw.
			get {return (AxisAlignment)(int.Parse(align_select.Value,NumericInput.FormatInfo));}
		}

		public int FontSize {
			set {fnt_size_select.Value = value.ToString();}
			get {return int.Parse(fnt_size_select.Value);}
		}

		public string FontName {
			set {fnt_select.Value = value;}
			get {return fnt_select.Value;}
		}

		public string Title {
			set {title_select.Value = value;}
			get {return title_select.Value;}
		}

		public event EventHandler PreferenceChanged;

		void ParamValueChangeHandler(object sender, ParameterValueChangedEventArgs e)
		{
			EventArgs args = new EventArgs();
			// The handler is copied to a local before the null check so it cannot become null
			// between the check and the call.
			EventHandler ev = PreferenceChanged;
			if (ev != null)
				ev(this,args);
		}	

		/// <summary>
		/// Each key missing from info falls back to its own default, so data lacking some keys
		/// still loads: black, Left, 6, Arial and an empty title.
		/// </summary>
		public AxisUserPrefs(SerializationInfo info, StreamingContext ctx)
		{
			int min_font = 2, max_font = 20;

			color_select = new ColorInput {Description="Axis Color selection"};
			align_select = new EnumInput {Description="Axis position selection"};
			// The codes "0" to "5" are read back by align as (int)AxisAlignment, so they have to
			// match that enum's numbering.
			align_select.AddEnumerateValue(new EnumValue("0","Left"));
			align_select.AddEnumerateValue(new EnumValue("1","Right"));
			align_select.AddEnumerateValue(new EnumValue("2","Top"));
			align_select.AddEnumerateValue(new EnumValue("3","Bottom"));
			align_select.AddEnumerateValue(new EnumValue("4","AlignedToOriginX"));
			align_select.AddEnumerateValue(new EnumValue("5","AlignedToOriginY"));
			fnt_select = new BaseParameter {Description="Font name"};
			title_select = new BaseParameter {Description="Title"};
			// Font size runs from 2 to 20 in steps of 2, because the step reuses min_font, and is
			// shown as a linear slider.
			fnt_size_select = new NumericInput 
			{MinValue=min_font, MaxValue= max_font, StepValue=min_font, 
				Display=NumericDisplay.Slider, 
				GaugeDisplayType=GaugeType.Linear, 
				Description="Font size (pt)"};

			try {
				color_select.Value = (string)info.GetValue("Color",typeof(string));
			}
			catch(System.Runtime.Serialization.SerializationException) {
				color_select.Value = ColorInput.ColorToHTML(Color.Black);
			}
			catch(InvalidCastException) {
				color_select.Value = ColorInput.ColorToHTML(Color.Black);
			}

			try {
				align = (AxisAlignment) info.GetValue("Alignment",typeof(AxisAlignment));
			}
			catch(System.Runtime.Serialization.SerializationException) {
				align = AxisAlignment.Left;
			}

			try {
				FontSize = info.GetInt32("FontSize");
			}
			catch(System.Runtime.Serialization.SerializationException) {
				FontSize = 6;
			}

			try {
				FontName = info.GetString("FontName");
			}
			catch(System.Runtime.Serialization.SerializationException) {
				fnt_select.Value = "Arial";
			}

			try {
				Title = info.GetString("Title");
			}
			catch(System.Runtime.Serialization.SerializationException) {
				title_select.Value = "";
			}

			// Handlers are attached only after every value is set, so loading raises no
			// PreferenceChanged.
			color_select.ValueChanged += ParamValueChangeHandler;
			align_select.ValueChanged += ParamValueChangeHandler;
			fnt_select.ValueChanged += ParamValueChangeHandler;
			title_select.ValueChanged += ParamValueChangeHandler;
			fnt_size_select.ValueChanged += ParamValueChangeHandler;
		}

		/// <summary>
		/// Builds the same inputs as the deserializing constructor but sets the defaults directly;
		/// here the title starts as "-" rather than empty.
		/// </summary>
		public AxisUserPrefs ()
		{
			int min_font = 2, max_font = 20;

			color_select = new ColorInput {Description="Axis Color selection"};
			align_select = new EnumInput {Description="Axis position selection"};
			align_select.AddEnumerateValue(new EnumValue("0","Left"));
			align_select.AddEnumerateValue(new EnumValue("1","Right"));
			align_select.AddEnumerateValue(new EnumValue("2","Top"));
			align_select.AddEnumerateValue(new EnumValue("3","Bottom"));
			align_select.AddEnumerateValue(new EnumValue("4","AlignedToOriginX"));
			align_select.AddEnumerateValue(new EnumValue("5","AlignedToOriginY"));
			fnt_select = new BaseParameter {Description="Font name"};
			title_select = new BaseParameter {Description="Title"};

			fnt_size_select = new NumericInput 
			{MinValue=min_font, MaxValue= max_font, StepValue=min_font, 
				Display=NumericDisplay.Slider, 
				GaugeDisplayType=GaugeType.Linear, 
				Description="Font size (pt)"};

			color_select.Value = ColorInput.ColorToHTML(Color.Black);
			align_select.Value = ((int)AxisAlignment.Left).ToString();
			fnt_size_select.Value = 6.ToString();
			fnt_select.Value = "Arial";
			title_select.Value = "-";

			color_select.ValueChanged += ParamValueChangeHandler;
			align_select.ValueChanged += ParamValueChangeHandler;
			fnt_select.ValueChanged += ParamValueChangeHandler;
			title_select.ValueChanged += ParamValueChangeHandler;
			fnt_size_select.ValueChanged += ParamValueChangeHandler;
		}

		/// <summary>
		/// The keys match those the deserializing constructor reads: alignment is written as the
		/// enum, color as the input's HTML string and font size as an int.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext ctx)
		{
			info.AddValue("FontName",fnt_select.Value,typeof(string));
			var font_size = int.Parse(fnt_size_select.Value);
			info.AddValue("FontSize",font_size,font_size.GetType());
			var al = (AxisAlignment)(int.Parse(align_select.Value,NumericInput.FormatInfo));
			info.AddValue("Alignment",al,al.GetType());
			info.AddValue("Color",color_select.Value,typeof(string));
			info.AddValue("Title",title_select.Value,typeof(string));
		}

		/// <summary>
		/// Each child slice holds the live input object, so edits made in the tree change these
		/// preferences and raise PreferenceChanged.
		/// </summary>
		public void FillPreferencesSlice(Slice parent_slice)
		{
			Slice slice;
			slice = new Slice("Title"){Item=title_select};
			parent_slice.AddChild(slice);
			slice = new Slice("Color"){Item=color_select};
			parent_slice.AddChild(slice);
			slice = new Slice("Font Family") {Item = fnt_select};
			parent_slice.AddChild(slice);
			slice = new Slice("Font Size (pt)") {Item = fnt_size_select};
			parent_slice.AddChild(slice);
			slice = new Slice("Alignment") {Item = align_select};
			parent_slice.AddChild(slice);
		}
	}
}

#endregion

#region Axis UI

namespace BrileBex
{
	/// <summary>
	/// len is the pixel length along the axis and width the depth across it, whichever way the axis
	/// runs; both are refreshed by the Bounds setter.
	/// </summary>
	class Axis : ScrollableControl
	{
		IPlottingServices plot;
		int offset, len, width;

		int precision;
		float factor;
		float logical_len;

		AxisUserPrefs prefs;
		string minimum, maximum;
		string name;
		Font fnt;

		float[] sub_marks;

		public Axis(IPlottingServices p, string min, string max)
		{
			plot = p;
			minimum = min;
			maximum = max;
			// precision: the coarsest of Markers' intervals that the span holds at least twice
			float span = p.GetDistance(min, max);
			// Example: for a numeric span of 5, Interval(0) is 10 and 5 < 20, so precision rises
			// to 1; 5 < 2 is false, so it stays at 1. The loop also stops when the next interval
			// is 0 (past the table) or is not smaller than the current one.
			while (0 < Interval(precision + 1) && Interval(precision + 1) < Interval(precision) && span < 2 * Interval(precision))
				precision++;
			// The initial font comes from the default preferences, Arial at 6 pt.
			prefs = new AxisUserPrefs();
			fnt = new Font(prefs.FontName, prefs.FontSize);
			name = prefs.Title;
		}

		/// <summary>
		/// The setter keeps name and prefs.Title equal.
		/// </summary>
		public string Name {set {name = value;prefs.Title=value;} get {return name;}}

		public Font Font {
			set {
				fnt = value;
				// The size is truncated to whole points when it is stored in prefs.
				prefs.FontSize = (int)value.Size; prefs.FontName = value.Name;
			} 
			get {return fnt;} }

		public AxisAlignment Alignment {
			// prefs.align is set before Bounds because the Bounds setter reads it. The rectangle
			// is width by len for vertical axes and len by width for horizontal ones, so a change
			// of orientation swaps its sides.
			set {
				prefs.align = value;
				switch(prefs.align) {
				case AxisAlignment.Left:
				case AxisAlignment.Right:
				case AxisAlignment.AlignedToOriginX:
					Directions = ScrollDirections.Vertical;
					Bounds = new RectangleF(0,0,width,len);
					break;
				case AxisAlignment.Top:
				case AxisAlignment.Bottom:
				case AxisAlignment.AlignedToOriginY:
					Directions = ScrollDirections.Horizontal;
					Bounds = new RectangleF(0,0,len,width);
					break;
				}
			}
			get {return prefs.align;}
		}

		public Color Color {set{prefs.col = value;} get {return prefs.col;}}

		public int Length {get {return len;}}
		public int Width {get {return width;}}	
		/// <summary>
		/// width and len are read from logical_bounds after base.Bounds runs, not from value, and
		/// they follow whatever alignment is current at that moment.
		/// </summary>
		public override RectangleF Bounds {
			set {
				base.Bounds = value;
				switch(prefs.align) {
				case AxisAlignment.Left:
				case AxisAlignment.Right:
				case AxisAlignment.AlignedToOriginX:
					width = (int)logical_bounds.Width;
					len = (int)logical_bounds.Height;
					break;
				case AxisAlignment.Top:
				case AxisAlignment.Bottom:
				case AxisAlignment.AlignedToOriginY:
					width = (int)logical_bounds.Height;
					len = (int)logical_bounds.Width;
					break;
				}
			}
		}

		public IPlottingServices Plotter {get {return plot;}}
		// the interval between two markers at a precision (0 past the finest)
		float Interval(int precision)
		{
			float interv = default(float);
			if (plot.DataType == DataToolTypes.CMN_Numeric)
			{
				switch(precision)
				{
				case 0: interv = 10;break; 
				case 1: interv = 1; break;
				case 2: interv = 0.1F; break;
				case 3: interv = 0.01F; break;
				}
			}
			else if (plot.DataType == DataToolTypes.CMN_DateTime)
			{
				switch(precision)
				{
				// DateTime intervals are in ticks (10,000,000 per second): 365 days, 30 days, a
				// day, an hour, a minute and a second for precisions 0 to 5.
				case 0: interv = 365*24*3600*10000000F; break; 
				case 1: interv = 30*24*3600*10000000F; break;
				case 2: interv = 24*3600*10000000F; break;
				case 3: interv = 3600*10000000F; break;
				case 4: interv = 60*10000000F; break;
				case 5: interv = 10000000F; break;
				}
			}
			else
				interv = 1;
			return interv;
		}

		/// <summary>
		/// Returns marker offsets from minimum in logical units, or null when none fit. As a side
		/// effect it sets logical_len and, when it returns markers, sub_marks, so read it before
		/// SubMarkers or any use of logical_len.
		/// </summary>
		public float[] Markers {
			get {				
				float interv = Interval(precision);
				int num;

				logical_len = plot.GetDistance(minimum,maximum);

				num = (int)Math.Round(logical_len/interv,MidpointRounding.AwayFromZero);

				if (num > 0)
				{
					// marks is the spacing in pixels per marker; len/num is integer division, so
					// it is truncated.
					float zoom = 1, marks = len/num;				
					// Halves the marker count and doubles the step until the markers are at least
					// 32 pixels apart or the count reaches 0. Example: len 300 and num 20 give 15
					// px, then 10 markers at 30 px, then 5 markers at 60 px with zoom 4.
					if (marks < 32)				
						while (num>0 && (num = num >> 1) > 0 && (zoom *= 2.0F) > 0 && (marks = len/num) < 32);

					if (num > 0)
					{
						float[] markers = new float[num];

						int index = 0;
						float v = 0;

						var step = (double)zoom * interv;
						do {
							markers[index] = v;
							v += (float)step;
						}while(++index < num);

						// Above 160 pixels per marker, tenths are added: num becomes ten times the
						// marker count, and every index that is not a multiple of 10 goes into
						// sub_marks. Example: 3 markers on 600 px (200 px apart) give 30 steps of
						// interv/10, and 27 of them land in sub_marks.
						if (marks > 160) {
							num *= 10;
							sub_marks = new float[num - num/10 + 1];
							index = 0; v = 0;
							interv /= 10;
							int n = 0;
							step = (double)zoom * interv;
							do {
								if (index % 10 != 0) {
									sub_marks[n] = v;
									n++;
								}
								v += (float)step;
							}while(++index < num);
						} else {
							sub_marks = null;
						}
						return markers;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Returns whatever the last Markers call left.
		/// </summary>
		public float[] SubMarkers {
			get {
				return sub_marks;
			}
		}

		public AxisUserPrefs Preferences {
			// A null value is ignored. The old Font is disposed before a new one is built from the
			// incoming prefs; if Font rejects the name or size with ArgumentException, 10 pt Arial
			// is written into those prefs and used instead.
			set {
				if (value != null) {
					prefs = value;

					if (fnt != null)
						fnt.Dispose();
					try {
						fnt = new Font(prefs.FontName,prefs.FontSize);
					}
					catch(ArgumentException) {
						prefs.FontSize = 10;
						prefs.FontName = "Arial";
						fnt = new Font(prefs.FontName,prefs.FontSize);
					}

					// Reassigning Alignment reapplies Directions and Bounds for the new
					// orientation.
					Alignment = value.align;
					name = value.Title;
				}
			} 
			get 
			{
				// The current font is copied back into prefs first, so the returned object
				// reflects any change made through Font.
				prefs.FontSize = (int)fnt.Size; prefs.FontName = fnt.Name;
				return prefs;
			}
		}

		public override void PrepareBitmap()
		{
			// Drawing happens only when both rectangles are non-empty. The graphics state is saved
			// and the transform reset so the rotation used for vertical axes does not build up;
			// the state is restored at the end.
			if (!logical_bounds.IsEmpty && !bounds.IsEmpty)
			{
				float pivot,delta;
				Brush tbr;
				float[] marks;

				var gs = g.Save();
				g.ResetTransform();
				g.Clear(Color.Transparent);
				Pen pn = new Pen(prefs.col,2);
				tbr = new SolidBrush(prefs.col);

				// The sub-label brush keeps the axis color's RGB but forces the alpha to 0x40,
				// about a quarter of full opacity.
				var smtbr = new SolidBrush(Color.FromArgb(prefs.col.ToArgb() & 0x00FFFFFF | 0x40000000));

				var size = g.MeasureString(name,fnt); 
				// Centers the title along the axis: the start sits at half of what is left of len
				// after the text width.
				pivot = (len-size.Width)*0.5F;
				switch(prefs.align)
				{
				case AxisAlignment.Left:
				case AxisAlignment.AlignedToOriginX:
					// Left: the line goes on the right edge. After RotateTransform(-90) a point
					// (x, y) lands at device (y, -x), so x = pivot - len places the title len -
					// pivot pixels from the top, reading bottom to top.
					g.DrawLine(pn,bmp.Width,0,bmp.Width,bmp.Height);
					g.RotateTransform(-90);
					g.DrawString(name,fnt,tbr,pivot-(float)len,2);
					break;
				case AxisAlignment.Right:
					g.DrawLine(pn,0,0,0,bmp.Height);
					g.RotateTransform(-90);
					g.DrawString(name,fnt,tbr,pivot,width-size.Height);
					break;
				case AxisAlignment.Top:
					g.DrawLine(pn,0,bmp.Height,bmp.Width,bmp.Height);
					g.DrawString(name,fnt,tbr,pivot,2);
					break;
				case AxisAlignment.Bottom:
				case AxisAlignment.AlignedToOriginY:
					g.DrawLine(pn,0,0,bmp.Width,0);
					g.DrawString(name,fnt,tbr,pivot,width-size.Height);
					break;
				}

				marks = Markers ?? new float[0];	// null: no marker fits the axis

				switch(prefs.align)
				{
				case AxisAlignment.Left:
				case AxisAlignment.Right:
				case AxisAlignment.AlignedToOriginX:
					for(int j=0;j<marks.Length;j++) {
						var lbl = plot.GetNextValue(minimum,marks[j],precision);
						size = g.MeasureString(lbl,fnt);
						// delta maps the logical offset to pixels as offset times len over
						// logical_len, which Markers has just set; subtracting half the label
						// width centers the label on its mark.
						delta = marks[j] * (float)len / logical_len;
						pivot = (float)(delta - size.Width*0.5);
						// Under the rotation, vertical labels use pivot - len so their offsets
						// count up from the bottom edge. Left puts them at width - size.Height,
						// next to its line on the right; Right puts them at 2, next to its line on
						// the left.
						if (prefs.align == AxisAlignment.Left)
							g.DrawString(lbl,fnt,tbr,pivot-(float)len,width-size.Height);
						else
							g.DrawString(lbl,fnt,tbr,pivot-(float)len,2);
					}
					if (sub_marks != null) {
						foreach(var mark in sub_marks) {
							// Sub-labels ask for one more precision step than the main labels and
							// are drawn with the faint brush.
							var lbl = plot.GetNextValue(minimum,mark,precision+1);
							size = g.MeasureString(lbl,fnt);
							delta = mark * (float)len / logical_len;
							pivot = (float)(delta - size.Width*0.5);
							if (prefs.align == AxisAlignment.Left)
								g.DrawString(lbl,fnt,smtbr,pivot-(float)len,width-size.Height);
							else
								g.DrawString(lbl,fnt,smtbr,pivot-(float)len,2);
						}
					}
					break;
				case AxisAlignment.Top:
				case AxisAlignment.Bottom:
				case AxisAlignment.AlignedToOriginY:
					for(int j=0;j<marks.Length;j++) {
						var lbl = plot.GetNextValue(minimum,marks[j],precision);
						size = g.MeasureString(lbl,fnt);
						delta = marks[j] * (float)len / logical_len;
						pivot = (float)(delta - size.Width*0.5);
						// Top labels sit at the bottom of the strip, next to its line; Bottom and
						// AlignedToOriginY labels sit at the top, next to theirs.
						if (prefs.align == AxisAlignment.Top)
							g.DrawString(lbl,fnt,tbr,pivot,width-size.Height);
						else
							g.DrawString(lbl,fnt,tbr,pivot,2);
					}
					if (sub_marks != null) {
						foreach(var mark in sub_marks) {
							var lbl = plot.GetNextValue(minimum,mark,precision+1);
							size = g.MeasureString(lbl,fnt);
							delta = mark * (float)len / logical_len;
							pivot = (float)(delta - size.Width*0.5);
							if (prefs.align == AxisAlignment.Top)
								g.DrawString(lbl,fnt,smtbr,pivot,width-size.Height);
							else
								g.DrawString(lbl,fnt,smtbr,pivot,2);
						}
					}
					break;
				}
				g.Restore(gs);
			}
		}

		/// <summary>
		/// Disposes the main and child bitmaps with their Graphics objects; each Graphics is
		/// disposed only when its bitmap exists.
		/// </summary>
		void ResetGraphics()
		{
			if (bmp != null) {
				bmp.Dispose();
				if (g != null)g.Dispose();
				bmp=null;
			}
			if (child_bmp != null) {
				child_bmp.Dispose();
				if (child_g != null) child_g.Dispose();
				child_bmp = null;
			}
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing) {

			if (disposing) {
				try {
					ResetGraphics();
				}	
				finally {
					// base.Dispose(true) sits in finally so the base class still releases its
					// resources if freeing the graphics throws.
					base.Dispose (true);
				}
			} else {
				base.Dispose(false);
			}
		}

	}
}
#endregion
