/*
 * Holds the display preferences of one layer: visibility of the layer, grid and both axes,
 * transparency, horizontal and vertical zoom, grid color, and two nested axis preference objects.
 * Each value lives as a string inside an input parameter object, and the typed properties convert
 * to and from that string. The same objects therefore serve both code access and the editor tree
 * built by FillPreferencesSlice. Both constructors set up the inputs, assign the values, and only
 * then subscribe to change events; every input change or axis preference change is raised again as
 * PreferenceChanged. GetObjectData writes the values under fixed keys that the serialization
 * constructor reads back, with a default for each missing key.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using Parameters;

namespace BrileBex
{
    /// <summary>
    /// Implements ISerializable, so the formatter calls GetObjectData when saving and the
    /// (SerializationInfo, StreamingContext) constructor when loading; the key names in the two
    /// methods must match.
    /// </summary>
    [Serializable]
    class LayerUserPrefs: ISerializable
    {
        /// <summary>
        /// Transparency bounds are fractions. The constructors multiply them by 100, so the slider
        /// range is 1 to 100, transparency is held as a percentage, and the default of 100 is the
        /// upper bound.
        /// </summary>
        private const float min_layer_transparency = 0.01F;
        private const float max_layer_transparency = 1.00F;
        /// <summary>
        /// Zoom bounds are used unscaled as the slider range for both axes, 1 to 10; the default
        /// zoom of 1 is the lower bound.
        /// </summary>
        private const float min_zoom = 1.00F;
        private const float max_zoom = 10.00F;

        /// <summary>
        /// The four visibility inputs hold the strings "YES" or "NO". The boolean properties read
        /// true only for the exact string "YES", so any other text reads as false.
        /// </summary>
        private BooleanInput grid_visible_select = new BooleanInput();
        private BooleanInput layer_visible_select = new BooleanInput();
        private BooleanInput axish_visible_select = new BooleanInput();
        private BooleanInput axisv_visible_select = new BooleanInput();
        /// <summary>
        /// Numeric inputs hold their values as text written with NumericInput.FormatInfo, and the
        /// float properties parse that text back with the same format info.
        /// </summary>
        private NumericInput transparency_select = new NumericInput();
        private NumericInput zoomh_select = new NumericInput();
        private NumericInput zoomv_select = new NumericInput();
        /// <summary>
        /// Holds the grid color as an HTML color string, converted by ColorInput.
        /// </summary>
        private ColorInput grid_select = new ColorInput();

        /// <summary>
        /// Repeats the input setup of the parameterless constructor, then reads each key in its own
        /// try block. A stream missing any key still loads, and that value takes the same default
        /// the parameterless constructor uses.
        /// </summary>
        public LayerUserPrefs(SerializationInfo info, StreamingContext ctx)
        {
            grid_visible_select.Description = "Grid is visible";
            transparency_select.Description = "Layer transparency";
            layer_visible_select.Description = "Layer is visible";
            zoomh_select.Description = "Horizontal zoom";
            zoomv_select.Description = "Vertical zoom";
            axish_visible_select.Description = "Horizontal axis is visible";
            axisv_visible_select.Description = "Vertical axis is visible";
            grid_select.Description = "Grid color selection";

            // Initialize numeric inputs
            transparency_select.MinValue = (decimal)min_layer_transparency * 100;
            transparency_select.MaxValue = (decimal)max_layer_transparency * 100;
            transparency_select.Display = NumericDisplay.Slider;

            zoomh_select.MinValue = (decimal)min_zoom;
            zoomh_select.MaxValue = (decimal)max_zoom;
            zoomh_select.Display = NumericDisplay.Slider;

            zoomv_select.MinValue = (decimal)min_zoom;
            zoomv_select.MaxValue = (decimal)max_zoom;
            zoomv_select.Display = NumericDisplay.Slider;

            // Stands for true in the visibility inputs. The fallbacks below write it straight into
            // the inputs instead of going through the boolean properties, with the same result.
            string visible = "YES";

            try
            {
                // The stored value is read as a decimal and narrowed to float. GetObjectData
                // writes a float under this key, so the SerializationInfo converter turns it into
                // a decimal. A missing key throws SerializationException, and the value falls back
                // to 100 percent.
                transparency = (float)info.GetDecimal("transparency");
            }
            catch (SerializationException)
            {
                transparency = 100F;
            }

            try
            {
                zoom_h = (float)info.GetDecimal("zoom_h");
            }
            catch (SerializationException)
            {
                zoom_h = 1F;
            }

            try
            {
                zoom_v = (float)info.GetDecimal("zoom_v");
            }
            catch (SerializationException)
            {
                zoom_v = 1F;
            }

            try
            {
                // An absent grid color falls back to light gray. A value stored as something other
                // than a string fails the cast and takes the same fallback.
                grid_select.Value = (string)info.GetValue("GridColor", typeof(string));
            }
            catch (SerializationException)
            {
                grid_select.Value = ColorInput.ColorToHTML(Color.LightGray);
            }
            catch (InvalidCastException)
            {
                grid_select.Value = ColorInput.ColorToHTML(Color.LightGray);
            }

            try
            {
                grid_is_visible = info.GetBoolean("grid_is_visible");
            }
            catch (SerializationException)
            {
                grid_visible_select.Value = visible;
            }

            try
            {
                layer_is_visible = info.GetBoolean("layer_is_visible");
            }
            catch (SerializationException)
            {
                layer_visible_select.Value = visible;
            }

            try
            {
                h_axis_visible = info.GetBoolean("h_axis_visible");
            }
            catch (SerializationException)
            {
                axish_visible_select.Value = visible;
            }

            try
            {
                v_axis_visible = info.GetBoolean("v_axis_visible");
            }
            catch (SerializationException)
            {
                axisv_visible_select.Value = visible;
            }

            // Get the h_axis_prefs
            try
            {
                // Missing axis preferences are replaced by fresh objects, aligned to the bottom
                // for the horizontal axis and to the left for the vertical axis, matching the
                // parameterless constructor.
                h_axis_prefs = (AxisUserPrefs)info.GetValue("h_axis_prefs", typeof(AxisUserPrefs));
            }
            catch (SerializationException)
            {
                AxisUserPrefs h = new AxisUserPrefs();
                h_axis_prefs = h;
                h.align = AxisAlignment.Bottom;
            }

            // Get the v_axis_prefs
            try
            {
                v_axis_prefs = (AxisUserPrefs)info.GetValue("v_axis_prefs", typeof(AxisUserPrefs));
            }
            catch (SerializationException)
            {
                AxisUserPrefs v = new AxisUserPrefs();
                v_axis_prefs = v;
                v.align = AxisAlignment.Left;
            }

            // Handlers are attached only after every value above is set, so none of those
            // assignments reaches ParamValueChangeHandler.
            transparency_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            grid_visible_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            zoomh_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            grid_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            zoomv_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            layer_visible_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            axish_visible_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            axisv_visible_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            // Both axis objects must be assigned by this point; the read branch or the fallback
            // branch above assigns each one.
            h_axis_prefs.PreferenceChanged += new EventHandler(PreferenceChangeHandler);
            v_axis_prefs.PreferenceChanged += new EventHandler(PreferenceChangeHandler);
        }

        /// <summary>
        /// Builds preferences with defaults: transparency 100, zoom 1 on both axes, a light gray
        /// grid, everything visible, the horizontal axis at the bottom and the vertical axis at the
        /// left.
        /// </summary>
        public LayerUserPrefs()
        {
            grid_visible_select.Description = "Grid is visible";
            transparency_select.Description = "Layer transparency";
            layer_visible_select.Description = "Layer is visible";
            zoomh_select.Description = "Horizontal zoom";
            zoomv_select.Description = "Vertical zoom";
            axish_visible_select.Description = "Horizontal axis is visible";
            axisv_visible_select.Description = "Vertical axis is visible";
            grid_select.Description = "Grid color selection";

            // Initialize numeric inputs
            transparency_select.MinValue = (decimal)min_layer_transparency * 100;
            transparency_select.MaxValue = (decimal)max_layer_transparency * 100;
            transparency_select.Display = NumericDisplay.Slider;

            zoomh_select.MinValue = (decimal)min_zoom;
            zoomh_select.MaxValue = (decimal)max_zoom;
            zoomh_select.Display = NumericDisplay.Slider;

            zoomv_select.MinValue = (decimal)min_zoom;
            zoomv_select.MaxValue = (decimal)max_zoom;
            zoomv_select.Display = NumericDisplay.Slider;

            // Initialize parameters

            transparency = 100;
            zoom_h = 1;
            zoom_v = 1;
            GridColor = Color.LightGray;
            grid_is_visible = true;
            layer_is_visible = true;
            h_axis_visible = true;
            v_axis_visible = true;
            // The axis preference objects are created before the subscriptions at the end, which
            // dereference them.
            h_axis_prefs = new AxisUserPrefs();
            h_axis_prefs.align = AxisAlignment.Bottom;
            v_axis_prefs = new AxisUserPrefs();
            v_axis_prefs.align = AxisAlignment.Left;

            transparency_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            grid_visible_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            zoomh_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            grid_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            zoomv_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            layer_visible_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            axish_visible_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            axisv_visible_select.ValueChanged += new ParameterValueChangedEventHandler(ParamValueChangeHandler);
            // Only the instances assigned in the constructors are subscribed. An AxisUserPrefs
            // placed in the public fields later does not forward its changes through
            // PreferenceChanged.
            h_axis_prefs.PreferenceChanged += new EventHandler(PreferenceChangeHandler);
            v_axis_prefs.PreferenceChanged += new EventHandler(PreferenceChangeHandler);
        }

        /// <summary>
        /// Writes every value under the key the serialization constructor reads. Numbers are
        /// written as floats parsed from the input text, visibility as booleans from the "YES"
        /// test, grid color as its HTML string, and the two axis preference objects as nested
        /// objects.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctx)
        {
            // For example, a transparency input holding the text for 50 is written as the float 50
            // under "transparency".
            float trans = float.Parse(transparency_select.Value, NumericInput.FormatInfo);
            info.AddValue("transparency", trans, trans.GetType());
            float hh = float.Parse(zoomh_select.Value, NumericInput.FormatInfo);
            info.AddValue("zoom_h", hh, hh.GetType());
            float vh = float.Parse(zoomv_select.Value, NumericInput.FormatInfo);
            info.AddValue("zoom_v", vh, vh.GetType());
            info.AddValue("GridColor", grid_select.Value, typeof(string));
            bool grid = (grid_visible_select.Value == "YES");
            info.AddValue("grid_is_visible", grid, grid.GetType());
            bool layer = (layer_visible_select.Value == "YES");
            info.AddValue("layer_is_visible", layer, layer.GetType());
            bool h_axis = (axish_visible_select.Value == "YES");
            info.AddValue("h_axis_visible", h_axis, h_axis.GetType());
            bool v_axis = (axisv_visible_select.Value == "YES");
            info.AddValue("v_axis_visible", v_axis, v_axis.GetType());
            info.AddValue("h_axis_prefs", h_axis_prefs, h_axis_prefs.GetType());
            info.AddValue("v_axis_prefs", v_axis_prefs, v_axis_prefs.GetType());
        }

        /// <summary>
        /// Forwards a change from either axis preference object with the original sender and
        /// arguments, so listeners see the AxisUserPrefs as the sender rather than this object.
        /// </summary>
        private void PreferenceChangeHandler(Object sender,
              System.EventArgs e)
        {
            // The delegate is copied to a local before the null check, so a handler removed
            // between the check and the call cannot cause a null invocation.
            EventHandler handler = this.PreferenceChanged;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Turns any input change into a PreferenceChanged event raised with this object as sender
        /// and empty EventArgs. The parameter details are dropped, so listeners cannot tell which
        /// input changed.
        /// </summary>
        private void ParamValueChangeHandler(Object sender, ParameterValueChangedEventArgs e)
        {
            EventArgs arg = new EventArgs();
            EventHandler handler = this.PreferenceChanged;
            if (handler != null)
                handler(this, arg);
        }

        /// <summary>
        /// Raised for changes to any of the eight inputs and for changes forwarded from either axis
        /// preference object.
        /// </summary>
        public event EventHandler PreferenceChanged;

        public PointInSeries orig;
        public AxisUserPrefs h_axis_prefs;
        public AxisUserPrefs v_axis_prefs;

        /// <summary>
        /// Transparency as a percentage within the slider bounds 1 to 100. The getter parses the
        /// input text on every read, so it throws if that text is not a number under
        /// NumericInput.FormatInfo.
        /// </summary>
        public float transparency
        {
            get { return float.Parse(transparency_select.Value, NumericInput.FormatInfo); }
            set
            {
                transparency_select.Value = value.ToString(NumericInput.FormatInfo);
            }
        }
        
        /// <summary>
        /// Maps true to "YES" and false to "NO" in the input. The layer and both axis visibility
        /// properties below use the same mapping.
        /// </summary>
        public bool grid_is_visible
        {
            get
            {
                return grid_visible_select.Value == "YES";
            }
            set
            {
                string grid_stat;
                if (value)
                {
                    grid_stat = "YES";
                }
                else
                {
                    grid_stat = "NO";
                }
                grid_visible_select.Value = grid_stat;
            }
        }

        public bool layer_is_visible
        {
            get
            {
                return layer_visible_select.Value == "YES";
            }
            set
            {
                string layer_stat;
                if (value)
                {
                    layer_stat = "YES";
                }
                else
                {
                    layer_stat = "NO";
                }
                layer_visible_select.Value = layer_stat;
            }
        }

        /// <summary>
        /// Horizontal zoom factor, 1 to 10 on the slider. For example, setting 2.5 stores its text
        /// formatted with FormatInfo, and the getter parses it back to 2.5.
        /// </summary>
        public float zoom_h
        {
            get { return float.Parse(zoomh_select.Value, NumericInput.FormatInfo); }
            set
            {
                zoomh_select.Value = value.ToString(NumericInput.FormatInfo);
            }
        }

        public float zoom_v
        {
            get { return float.Parse(zoomv_select.Value, NumericInput.FormatInfo); }
            set
            {
                zoomv_select.Value = value.ToString(NumericInput.FormatInfo);
            }
        }

        public bool h_axis_visible
        {
            get
            {
                return axish_visible_select.Value == "YES";
            }
            set
            {
                string haxis_stat;
                if (value)
                {
                    haxis_stat = "YES";
                }
                else
                {
                    haxis_stat = "NO";
                }
                axish_visible_select.Value = haxis_stat;
            }
        }

        public bool v_axis_visible
        {
            get
            {
                return axisv_visible_select.Value == "YES";
            }
            set
            {
                string vaxis_stat;
                if (value)
                {
                    vaxis_stat = "YES";
                }
                else
                {
                    vaxis_stat = "NO";
                }
                axisv_visible_select.Value = vaxis_stat;
            }
        }

        /// <summary>
        /// Converts through ColorInput's HTML form, so the grid color is kept as a string both here
        /// and in serialization.
        /// </summary>
        public Color GridColor
        {
            get { return ColorInput.HTMLToColor(grid_select.Value); }
            set
            {
                grid_select.Value = ColorInput.ColorToHTML(value);
            }
        }

        /// <summary>
        /// Adds one child slice to parent_slice for each editable value, with the input object
        /// itself as the slice's Item, so the slice works on the same input the properties read.
        /// The editor order is grid and layer visibility, then transparency, then for each axis its
        /// visibility, an expandable settings slice and its zoom.
        /// </summary>
        public void FillPreferencesSlice(Slice parent_slice)
        {
            Slice n;
            Slice grd = new Slice("Grid is visible");
            grd.Item = grid_visible_select;
            parent_slice.AddChild(grd);

            Slice lyr = new Slice("Layer is visible");
            lyr.Item = layer_visible_select;
            parent_slice.AddChild(lyr);

            Slice trans = new Slice("Transparency");
            trans.Item = transparency_select;
            parent_slice.AddChild(trans);

            Slice haxis = new Slice("Horizontal axis visibility");
            haxis.Item = axish_visible_select;
            parent_slice.AddChild(haxis);

            // An expandable slice with no Item of its own groups the horizontal axis settings;
            // h_axis_prefs fills it with its own children once it is attached to the parent.
            Slice hsettings = new Slice("Horizontal Axis settings");
            hsettings.Item = null;
            hsettings.CanBeExpanded = true;
            parent_slice.AddChild(hsettings);
            h_axis_prefs.FillPreferencesSlice(hsettings);

            Slice hz = new Slice("Horizontal Zoom");
            hz.Item = zoomh_select;
            parent_slice.AddChild(hz);

            Slice vaxis = new Slice("Vertical axis visibility");
            vaxis.Item = axisv_visible_select;
            parent_slice.AddChild(vaxis);

            Slice vsettings = new Slice("Vertical Axis settings");
            vsettings.Item = null;
            vsettings.CanBeExpanded = true;
            parent_slice.AddChild(vsettings);
            v_axis_prefs.FillPreferencesSlice(vsettings);

            n = new Slice("Vertical Zoom");
            n.Item = zoomv_select;
            parent_slice.AddChild(n);
            return;
        }
    }
}
