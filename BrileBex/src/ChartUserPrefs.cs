/*
 * Holds a chart's display preferences. The chart mode, multi-page style and background color live
 * as string values inside parameter input objects, while the layer, point and common-layer
 * preferences and the caption location are plain fields. Both constructors register the same
 * enumeration choices and hook each input's ValueChanged to a relay that raises PreferenceChanged.
 * The serialization constructor restores each saved entry separately and falls back to a default
 * when that entry is absent or of the wrong type, and GetObjectData writes the same keys back.
 * FillPreferencesSlice hands the inputs to a parent Slice, and the typed properties convert
 * between enums or Color and the stored strings.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Runtime.Serialization;
using Parameters;

namespace BrileBex
{
	/// <summary>
	/// Keeps user preferences for a chart, with serialization if needed
	/// </summary>
	[Serializable()]
	class ChartUserPrefs : ISerializable
	{
		/// <summary>
		/// Holds the chart mode as the decimal text of a LayerMode cast to int; the choices
		/// registered in the constructors use "0" to "3".
		/// </summary>
		private EnumInput mode_select = new EnumInput();
		private EnumInput page_select = new EnumInput();
		/// <summary>
		/// Holds the color as text produced by ColorInput.ColorToHTML; bgColor converts in both
		/// directions.
		/// </summary>
		private ColorInput bg_select = new ColorInput();
		/// <summary>
		/// Set by FillPreferencesSlice; the multipage slice created there is kept only by the
		/// parent slice.
		/// </summary>
		private Slice slice_mode, slice_bg;
	
		/// <summary>
		/// Contains individual layer preferences, accessible via the layer name
		/// </summary>
		public Hashtable LayerPrefs;
	
		/// <summary>
		/// Contains preferences common to all layers
		/// </summary>
		public LayerUserPrefs CommonLayerPrefs;

		/// <summary>
		/// Serialized under "PointPrefs"; it is an empty table after the parameterless constructor
		/// or when that entry cannot be read.
		/// </summary>
		public Hashtable PointPrefs;

		/// <summary>
		/// Location of the caption
		/// </summary>
		public PointF captions_loc;

		// Relay parameter changed event
		private void ParamValueChangeHandler(Object sender, ParameterValueChangedEventArgs e) {
			// The delegate is copied to a local first, so removing the last subscriber between the
			// null test and the call cannot leave a null to invoke.
			EventHandler handler = PreferenceChanged;
			if(handler != null)
				handler(this, new EventArgs());
		}
		
		#region Serialization
		/// <summary>
		/// The enumeration choices are registered before the mode and PageMode setters below write
		/// integer text into the inputs.
		/// </summary>
		public ChartUserPrefs(SerializationInfo info, StreamingContext ctx)
		{
			// Sorted in the order in which setting indicators appear in the GUI
		
			mode_select.Description = "Chart mode selection";
			mode_select.AddEnumerateValue(new EnumValue("0", "Standalone"));
			mode_select.AddEnumerateValue(new EnumValue("1", "Stacked"));
			mode_select.AddEnumerateValue(new EnumValue("2", "Merged"));
			mode_select.AddEnumerateValue(new EnumValue("3", "Superimposed"));

			page_select.Description = "Multi-page mode selection";
			page_select.AddEnumerateValue(new EnumValue("0", "Classic"));
			page_select.AddEnumerateValue(new EnumValue("1", "Scrolling pages"));
			page_select.AddEnumerateValue(new EnumValue("2", "Fade away"));
			page_select.AddEnumerateValue(new EnumValue("3", "Scroll And Fade"));
		
			bg_select.Description = "Background color";
			
			// Here the handlers are attached before the saved values are written, whereas the
			// parameterless constructor attaches them after setting its defaults.
			mode_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
			bg_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
			page_select.ValueChanged+= new ParameterValueChangedEventHandler(ParamValueChangeHandler);
			

			try
			{
				// Each entry is read in its own try block, so a stream that lacks "PageMode" still
				// restores Mode, Color and the rest.
				mode = (LayerMode)info.GetValue("Mode", typeof(LayerMode));
			}
			catch (SerializationException) 
			{ // By default, standalone plot
				mode = LayerMode.Standalone;
			} catch (InvalidCastException)
			{ // By default, standalone plot
				mode = LayerMode.Standalone;
			}

			try
			{
				// The color is saved as the HTML-form string, not as a Color.
				bg_select.Value = (string)info.GetValue("Color", typeof(string));
			}
			catch (SerializationException) 
			{ // Default to aquamarine
				bg_select.Value = ColorInput.ColorToHTML(Color.Aquamarine);			
			} catch (InvalidCastException)
			{ // Default to aquamarine
				bg_select.Value = ColorInput.ColorToHTML(Color.Aquamarine);
			}

			try
			{
				PageMode = (MultiPageStyle)info.GetValue("PageMode", typeof(MultiPageStyle));
			}
			catch (SerializationException) 
			{ 
				PageMode = MultiPageStyle.ClassicFolder;
			} catch (InvalidCastException)
			{ 
				PageMode = MultiPageStyle.ClassicFolder;
			}

			try
			{
				// The key "LayersPrefs" must match the one written in GetObjectData, even though
				// the field is named LayerPrefs.
				LayerPrefs = (Hashtable)info.GetValue("LayersPrefs", typeof(Hashtable));
			} 
			catch (SerializationException)
			{ // Default to new, empty hashtable
				LayerPrefs = new Hashtable();
			} catch (InvalidCastException)
			{ // Default to new, empty hashtable
				LayerPrefs = new Hashtable();
			} 

			try
			{
				PointPrefs = (Hashtable)info.GetValue("PointPrefs", typeof(Hashtable));
			}
			catch (SerializationException) 
			{ // Default to new, empty hashtable
				PointPrefs = new Hashtable();
			} catch (InvalidCastException)
			{ // Default to new, empty hashtable
				PointPrefs = new Hashtable();
			}

			try
			{
				CommonLayerPrefs = (LayerUserPrefs)info.GetValue("CommonLayerPrefs", typeof(LayerUserPrefs));
			}
			catch (SerializationException) 
			{ // Default to new prefs
				CommonLayerPrefs = new LayerUserPrefs();
			} catch (InvalidCastException)
			{ // Default to new prefs
				CommonLayerPrefs = new LayerUserPrefs();
			}

			try
			{
				captions_loc = (PointF)info.GetValue("captions_loc", typeof(PointF));
			}
			catch (SerializationException) 
			{ // Default to top left corner
				captions_loc = new PointF(0.0f, 0.0f);
			} catch (InvalidCastException)
			{ // Default to top left corner
				captions_loc = new PointF(0.0f, 0.0f);
			} 
		}

		/// <summary>
		/// Builds fresh defaults: Standalone mode, aquamarine background, classic folder paging,
		/// caption at the origin and empty preference tables.
		/// </summary>
		public ChartUserPrefs()
		{
			// Sorted in the order in which setting indicators appear in the GUI

			mode_select.Description = "Chart mode selection";
			mode_select.AddEnumerateValue(new EnumValue("0", "Standalone"));
			mode_select.AddEnumerateValue(new EnumValue("1", "Stacked"));
			mode_select.AddEnumerateValue(new EnumValue("2", "Merged"));
			mode_select.AddEnumerateValue(new EnumValue("3", "Superimposed"));

			page_select.Description = "Multi-page mode selection";
			page_select.AddEnumerateValue(new EnumValue("0", "Classic"));
			page_select.AddEnumerateValue(new EnumValue("1", "Scrolling pages"));
			page_select.AddEnumerateValue(new EnumValue("2", "Fade away"));
			page_select.AddEnumerateValue(new EnumValue("3", "Scroll And Fade"));

			bg_select.Description = "Background color";

			// Enums are stored as their integer text, for example LayerMode.Standalone becomes
			// ((int)value).ToString().
			mode_select.Value = ((int)LayerMode.Standalone).ToString();
			bg_select.Value = ColorInput.ColorToHTML(Color.Aquamarine);
			page_select.Value = ((int)MultiPageStyle.ClassicFolder).ToString();

			captions_loc = new PointF(0.0f, 0.0f);

			LayerPrefs = new Hashtable();
			PointPrefs = new Hashtable();
			CommonLayerPrefs = new LayerUserPrefs();

			mode_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
			bg_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
			page_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);

		}

		/// <summary>
		/// Writes entries under the keys that the serialization constructor reads, so a key renamed
		/// in one place must be renamed in the other.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext ctx)
		{
			int mode_int;

			LayerMode mode;

			// If the mode text is not an integer, the input is reset to "0" and Standalone is
			// saved, matching the mode getter.
			if(int.TryParse(mode_select.Value, out mode_int))
			{
				mode = (LayerMode)mode_int;
			}
			else
			{
				mode_select.Value = "0";
				mode  = LayerMode.Standalone;
			}

			// mode.GetType() is LayerMode, so the entry is typed as the enum rather than as int.
			info.AddValue("Mode", mode , mode.GetType());

			// This uses int.Parse with no fallback, so non-numeric page text throws
			// FormatException during serialization.
			MultiPageStyle pageMode = (MultiPageStyle)int.Parse(page_select.Value);
			info.AddValue("PageMode", pageMode  , 
				pageMode.GetType());

			info.AddValue("Color", bg_select.Value, typeof(string));
			info.AddValue("LayersPrefs", LayerPrefs, typeof(Hashtable));	
			info.AddValue("PointPrefs", PointPrefs, typeof(Hashtable));	
			info.AddValue("CommonLayerPrefs", CommonLayerPrefs, typeof(LayerUserPrefs));	
			info.AddValue("captions_loc", captions_loc, typeof(PointF));

		}
		#endregion

		/// <summary>
		/// Adds three child slices in this order: mode, multipage, background. Each call creates
		/// new Slice objects and replaces slice_mode and slice_bg.
		/// </summary>
		public void FillPreferencesSlice(Slice parent_slice)
		{
			slice_mode = new Slice("Display mode");
			slice_mode.Item = mode_select;
			parent_slice.AddChild(slice_mode);

			Slice slice_pageMode = new Slice("Multipage mode");
			slice_pageMode.Item = page_select;
			parent_slice.AddChild(slice_pageMode);

			slice_bg = new Slice("Background color");
			slice_bg.Item = bg_select;
			parent_slice.AddChild(slice_bg);
		}

		/// <summary>
		/// Used to notify anyone who may be interested when a preference is changed
		/// </summary>
		public event EventHandler PreferenceChanged;

		#region Read accesors and setters
        /// <summary>
        /// Any integer text is cast without a range check, so "7" yields (LayerMode)7. Text that is
        /// not an integer resets the input to "0" and returns Standalone.
        /// </summary>
        public LayerMode mode
		{
			get 
			{
				int _mode;
				if(int.TryParse(mode_select.Value, out _mode))
				{
					return ((LayerMode)_mode);
				}
				else
				{
					mode_select.Value = "0";
					return LayerMode.Standalone;
				}
			}


			set { 
				mode_select.Value = ((int)value).ToString(); 
			}
		}

		public MultiPageStyle PageMode {
			// Unlike mode, this getter has no fallback, so non-numeric text throws
			// FormatException.
			get { return (MultiPageStyle)int.Parse(page_select.Value); } 
			set { 
				page_select.Value = ((int)value).ToString(); 
			}
		}

		public Color bgColor {
			// Converts the stored HTML-form string back to a Color on every read.
			get { return ColorInput.HTMLToColor(bg_select.Value); }
			set { bg_select.Value = ColorInput.ColorToHTML(value); }
		}
		#endregion
	}
}
