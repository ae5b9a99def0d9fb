/*
 * Lays out a chart layer and paints it: one plotting area, a horizontal and a vertical axis, an
 * optional grid, and the list of point series. Scale, size, visibility and colour setters store
 * their values in a shared LayerUserPrefs object, resize the child controls, and set
 * must_be_prepared. PrepareBitmap then places the axes and the area, draws grid lines from the
 * axis markers, and hands each series a y-up coordinate system rooted at the horizontal axis line.
 * GetLocation and GetPoint convert between data points and distances through the two axis
 * plotters, measured from the layer origin.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.ExceptionServices;
using System.Security;
using Parameters;
namespace BrileBex
{
    //
    // A Layer holds a logical area containing methods for getting and
    // setting the zoom factors and the origin.  It holds horizontal and
    // vertical axis as well as a grid and the series to draw.
    //
    internal class Layer:BaseControl{
        /// <summary>
        /// Series in the order they were added, which is also the order PrepareBitmap draws them
        /// and the order that decides which bar series get shifted.
        /// </summary>
        private ArrayList series_to_draw;
        /// <summary>
        /// Plotting surface whose Bitmap and Graphics this layer exposes as its own, so series draw
        /// straight into it.
        /// </summary>
        private ScrollableControl area;
        private Axis h_axis;
        private Axis v_axis;
        private PointInSeries my_origin;
        /// <summary>
        /// Data-space rectangle after the 20% widening in the constructor; every grid and bar
        /// computation divides by its Width or Height.
        /// </summary>
        private RectangleF logical_bounds;
        /// <summary>
        /// Both pens are rebuilt together by the Color setter, so they are never null once the
        /// constructor has run.
        /// </summary>
        private Pen grid_pen;
        private Pen sub_grid_pen;
        /// <summary>
        /// Holds zoom, visibility, grid colour and transparency, and owns the axis preference
        /// objects that Preferences passes on to the axes.
        /// </summary>
        private LayerUserPrefs prefs;
        private PointInSeries[] list_of_p;
        /// <summary>
        /// One handler is shared by the area and both axes, so scrolling any one of them pushes the
        /// same new location to the other two. Skipping the sender stops a control from being
        /// written back with its own value.
        /// </summary>
        private void ScrollEventHandler(object o, ScrollValueChangedEventArgs e)
        {
            if (o != h_axis)
                h_axis.ScrollValue = e.NewLocation;
            if (o != v_axis)
                v_axis.ScrollValue = e.NewLocation;
            if (o != area)
                area.ScrollValue = e.NewLocation;
        }

        private void AreaClickHandler(object o, MouseEventArgs e)
        {
            foreach (SeriesOfPoints s in series_to_draw)
            {
            }
        }
        /// <summary>
        /// Builds the prefs, the pens, the area and both axes inside a try block; if any step
        /// throws, the finally clause disposes the base part so a half-built layer does not keep
        /// its resources.
        /// </summary>
        public Layer(
            IPlottingServices h_plot,
            IPlottingServices v_plot,
            PointInSeries origin,
            RectangleF b) 
        {
            // Set only after the last step succeeds, so the finally clause can tell a failed
            // construction from a normal one.
            bool done = false;
            try
            {
                series_to_draw = new ArrayList();
                // A single delegate instance is attached to all three scrollable controls, which
                // keeps them scrolling together.
                ScrollValueChangedEventHandler del = new ScrollValueChangedEventHandler(ScrollEventHandler);
                prefs = new LayerUserPrefs();
                // Must come after prefs is created, because the Color setter writes
                // prefs.GridColor and builds grid_pen and sub_grid_pen.
                Color = prefs.GridColor;
                my_origin = origin;
                area = new ScrollableControl();
                area.MouseClick += new MouseEventHandler(AreaClickHandler);
                // Only Width and Height are widened, not X or Y, so Right and Bottom move out from
                // the original corner. For example, b.X = 2 and Width = 10 gives Right = 2 + 12 =
                // 14.
                logical_bounds = b;
                // This makes a little bit of leeway to avoid points right at the border.  
                logical_bounds.Width *= 1.2F;
                logical_bounds.Height *= 1.2F;
                area.Directions = ScrollDirections.Both;
                area.ScrollValueChanged += del;
                // The axis range runs from the plotter's value at b.X to its value at the widened
                // Right, both measured from the origin index. The vertical axis below does the
                // same with the origin value and b.Y/Bottom.
                h_axis = new Axis(
                    h_plot,
                    h_plot.GetNextValue(origin.Index, b.X),
                    h_plot.GetNextValue(origin.Index, logical_bounds.Right));
                h_axis.Preferences = prefs.h_axis_prefs;
                h_axis.ScrollValueChanged += del;
                v_axis = new Axis(
                    v_plot,
                    v_plot.GetNextValue(origin.Value, b.Y),
                    v_plot.GetNextValue(origin.Value, logical_bounds.Bottom));
                v_axis.Preferences = prefs.v_axis_prefs;
                v_axis.ScrollValueChanged += del;
                done = true;
            }
            finally { if (!done) base.Dispose(true); }        
        }
        public PointInSeries Origin
        {
            get{return my_origin;}
            set{my_origin = value;}
        }
        /// <summary>
        /// Reading returns the stored zoom pair. Setting it stretches the axes and the area's
        /// content bounds to the visible area size times the zoom, without moving anything.
        /// </summary>
        public PointF Scale
        {
            get { 
                return new PointF(
                    prefs.zoom_h, prefs.zoom_v);}
            set {
                prefs.zoom_h = value.X;
                prefs.zoom_v = value.Y;
                // For example, an area size of 300×200 and zoom (2, 1.5) gives horizontal axis
                // bounds 600×32, vertical axis bounds 32×300 and area bounds 600×300.
                SizeF s = area.Size;
                double v = prefs.zoom_h;
                h_axis.Bounds = new RectangleF(0, 0, (float) (s.Width * v), 32);
                s = area.Size;
                v = prefs.zoom_v;
                v_axis.Bounds = new RectangleF(0, 0, 32, (float) (s.Height * v));
                area.Bounds = new RectangleF(0, 0, s.Width * prefs.zoom_h, (float) (s.Height * v));
                must_be_prepared = true;
            }
        }
        /// <summary>
        /// Setting a new size splits the space into the visible area and 32-wide axis strips, then
        /// scales the area and axis content bounds by the current zoom.
        /// </summary>
        public override SizeF Size
        {
            get{
                return bounds.Size;}
            set{
                // An unchanged size skips the whole relayout and does not set must_be_prepared.
                if (value == bounds.Size) return;
                base.Size = value;
                SizeF area_size = new SizeF();
                if (prefs.v_axis_visible)
                {
                    h_axis.Size = new SizeF(bounds.Width - 32, 32);
                    area_size.Width = bounds.Width - 32;
                }
                else
                {
                    h_axis.Size = new SizeF(bounds.Width, 32);
                    area_size.Width = bounds.Width;
                }
                v_axis.Size = new SizeF(32, bounds.Height);
                area_size.Height = bounds.Height;
                // Only a top- or bottom-aligned horizontal axis takes a strip from the area. An
                // origin-aligned axis sits over the plot and leaves the full height. For example,
                // 400×300 with both axes visible and the axis at the bottom gives an area of
                // 368×268.
                if (prefs.h_axis_visible)
                    if (h_axis.Alignment == AxisAlignment.Top)
                        area_size.Height = bounds.Height - 32;
                    else if (h_axis.Alignment == AxisAlignment.Bottom)
                        area_size.Height = bounds.Height - 32;
                area.Size = area_size;
                // The content bounds are the visible size times zoom, so with zoom 2 a 368-wide
                // area holds 736 units of drawing that scroll within it.
                area.Bounds = new RectangleF(0, 0,
                    area_size.Width * prefs.zoom_h,
                    area_size.Height * prefs.zoom_v);
                h_axis.Bounds = new RectangleF(0, 0,
                    area_size.Width * prefs.zoom_h, 32); ;
                v_axis.Bounds = new RectangleF(0, 0, 32,
                    area_size.Height * prefs.zoom_v);
            }
        }
        /// <summary>
        /// Returns the widened rectangle, not the one passed to the constructor.
        /// </summary>
        public RectangleF Bounds
        {
            get { return logical_bounds; }
        }

        public bool ShowGrid
        {
            get { return prefs.grid_is_visible; }
            set { prefs.grid_is_visible = value;
            must_be_prepared = true;
            }
        }

        public bool Visible
        {
            get { return prefs.layer_is_visible; }
            set
            {
                prefs.layer_is_visible = value;
                must_be_prepared = true;
            }
        }

        /// <summary>
        /// The main pen uses the colour as given. The sub-grid pen keeps the RGB part but forces
        /// alpha to 0x40, roughly a quarter opacity, so sub-lines look fainter.
        /// </summary>
        public Color Color
        {
            get
            {
                return prefs.GridColor;
            }
            set
            {
                prefs.GridColor = value;
                grid_pen = new Pen(value);
                sub_grid_pen = new Pen(Color.FromArgb(value.ToArgb() & 0xffffff | 0x40000000));
                must_be_prepared = true;
            }
        }
        public Axis HorizontalAxis { get { return h_axis; } }
        public Axis VerticalAxis { get { return v_axis; } }

        /// <summary>
        /// A null value is ignored. Otherwise prefs is replaced first, so the Transparency and
        /// Color setters write into the new object, and the axes then take their preference objects
        /// from it.
        /// </summary>
        public LayerUserPrefs Preferences
        {
            get { return prefs; }
            set
            {
                if (value != null)
                {
                    prefs = value;
                    Transparency = value.transparency;

                    Color = value.GridColor;

                    h_axis.Preferences = value.h_axis_prefs;
                    v_axis.Preferences = value.v_axis_prefs;
                    must_be_prepared = true;
                }
            }
        }
        /// <summary>
        /// Write-only. The value is divided by 100, so 50 becomes 0.5 in Matrix33 before
        /// SetColorMatrix is applied for bitmaps, and the raw value is also kept in prefs when
        /// prefs exists.
        /// </summary>
        public float Transparency {
            set {
				m.Matrix33 = (float) (value / 100.0);
				ia.SetColorMatrix(m,
					System.Drawing.Imaging.ColorMatrixFlag.Default,
					System.Drawing.Imaging.ColorAdjustType.Bitmap);
                if (prefs != null) prefs.transparency = value;
            }
		}
        /// <summary>
        /// Vertical position of the horizontal axis line within the area's content, set by
        /// PrepareBitmap. It is used both to place an origin-aligned axis and as the y offset of
        /// the series coordinate system.
        /// </summary>
        private int h_axis_location;
        public override Bitmap Bitmap
        {
            get { return area.Bitmap; }
        }
        public override Graphics Graphics
        {
            get { return area.Graphics; }
        }
        /// <summary>
        /// Rebuilds the child layout and repaints the grid and all series. It clears
        /// must_be_prepared only when it runs to the end.
        /// </summary>
        public override void PrepareBitmap()
        {
            // With an empty data rectangle or an empty on-screen size there is nothing to scale
            // against, so it returns and leaves must_be_prepared unchanged.
            if (logical_bounds.IsEmpty ||
                bounds.IsEmpty)
                return;

            ClearControls();
            double logical_height = logical_bounds.Height;
            double logical_y = logical_bounds.Y;
            // This gives H × (Lh + Ly) / Lh. For example, area height 200, logical height 12 and
            // logical Y −6 give 200 × 6 / 12 = 100, so the axis line sits halfway down.
            double h_axis_position = area.Bounds.Height * (logical_height + logical_y);
            h_axis_location = (int) (h_axis_position / logical_bounds.Height);
            // p collects the area's top-left offset: X moves by 32 for a left vertical axis, and Y
            // moves by 32 for a top horizontal axis.
            RectangleF p = new RectangleF();
            p.X = 0;
            p.Y = 0;
            if (prefs.h_axis_visible)
            {
                AddControl(h_axis);
                // A top axis pushes the area down one strip. In each alignment the axis starts 32
                // to the right when a left vertical axis is visible, so the two strips do not
                // overlap in the corner.
                if (h_axis.Alignment == AxisAlignment.Top)
                {
                    p.Y = 32;
                    if (prefs.v_axis_visible)
                    {
                        if (v_axis.Alignment == AxisAlignment.Left)
                            h_axis.Location = new PointF(32, 0);
                        else
                            h_axis.Location = new PointF(0, 0);
                    }
                    else
                        h_axis.Location = new PointF(0, 0);
                }
                else if (h_axis.Alignment == AxisAlignment.Bottom)
                {
                    p.Y = 0;
                    if (prefs.v_axis_visible)
                    {
                        if (v_axis.Alignment == AxisAlignment.Left)
                            h_axis.Location = new PointF(32, bounds.Height - 32);
                        else
                            h_axis.Location = new PointF(0, bounds.Height - 32);
                    }
                    else
                        h_axis.Location = new PointF(0, bounds.Height - 32);
                }
                else if (h_axis.Alignment == AxisAlignment.AlignedToOriginY)
                {
                    // An origin-aligned axis takes no strip, so the area stays at Y = 0 and the
                    // axis is drawn over it at h_axis_location.
                    p.Y = 0;
                    if (prefs.v_axis_visible)
                    {
                        if (v_axis.Alignment == AxisAlignment.Left)
                            h_axis.Location = new PointF(32, h_axis_location);
                        else
                            h_axis.Location = new PointF(0, h_axis_location);
                    }
                    else
                        h_axis.Location = new PointF(0, h_axis_location);
                }
            }
            p.X = 0;
            // A right-aligned vertical axis sits in the last 32 columns of the layer's bounds. A
            // left one shifts the area right by 32.
            if (prefs.v_axis_visible)
            {
                AddControl(v_axis);
                if (v_axis.Alignment == AxisAlignment.Left)
                {
                    p.X = 32;
                    v_axis.Location = new PointF(0, 0);
                }
                else if (v_axis.Alignment == AxisAlignment.Right)
                {
                    p.X = 0;
                    v_axis.Location = new PointF(bounds.Width - 32, 0);
                }
            }
            // The area is added after the axes, and it is moved only after the axis positions have
            // decided p.
            AddControl(area);
            area.Location = p.Location;
            base.PrepareBitmap();
            // The grid and the series draw onto the area's graphics, clipped to its content bounds
            // so nothing lands outside it.
            g = area.Graphics;
            RectangleF target = area.Bounds;
            g.SetClip(target);
            // The horizontal axis markers become vertical lines and the vertical axis markers
            // become horizontal lines. Sub-markers use the faint pen.
            if (prefs.grid_is_visible)
            {
                float[] v_tics = h_axis.Markers;
                float[] v_sub_tics = h_axis.SubMarkers;
                if (v_tics != null)
                {
                    for (int i = 0; i < v_tics.Length; i++)
                    {
                        target = area.Bounds;
                        // Data x maps to area x as width × tic / logical width. For example, width
                        // 400, tic 5 and logical width 20 give x = 100.
                        double scaled_x = (target.Width * v_tics[i]);
                        float x = (float) (scaled_x / logical_bounds.Width);
                        target = area.Bounds;
                        g.DrawLine(grid_pen, x, 0, x, target.Height);
                    }
                }
                if (v_sub_tics != null)
                {
                    for (int i = 0; i < v_sub_tics.Length; i++)
                    {
                        target = area.Bounds;
                        double scaled_x = (target.Width * v_sub_tics[i]);
                        float x = (float) (scaled_x / logical_bounds.Width);
                        target = area.Bounds;
                        g.DrawLine(sub_grid_pen, x, 0, x, target.Height);
                    }
                }
                float[] h_tics = v_axis.Markers;
                float[] h_sub_tics = v_axis.SubMarkers;
                if (h_tics != null)
                {
                    for (int i = 0; i < h_tics.Length; i++)
                    {
                        target = area.Bounds;
                        double scaled_y = (target.Height * h_tics[i]);
                        // The y value is flipped so larger values sit higher. For example, height
                        // 200, tic 3 and logical height 12 give y = 200 − 50 = 150.
                        float y = (float) (target.Height - scaled_y / logical_bounds.Height);
                        target = area.Bounds;
                        g.DrawLine(grid_pen, 0, y, target.Width, y);
                    }
                }
                if (h_sub_tics != null)
                {
                    for (int i = 0; i < h_sub_tics.Length; i++)
                    {
                        target = area.Bounds;
                        double scaled_y = (target.Height * h_sub_tics[i]);
                        float y = (float) (target.Height - scaled_y / logical_bounds.Height);
                        target = area.Bounds;
                        g.DrawLine(sub_grid_pen, 0, y, target.Width, y);
                    }
                }
            }
            // Now iterate through all series
            float bar_width = GetBarWidth();
            // The state is saved because the translate and flip below must not outlive the series
            // loop.
            GraphicsState state = Graphics.Save();
            // The origin moves to the horizontal axis line and y is negated, so series draw upward
            // from the axis in their own units.
            Graphics.TranslateTransform(0, h_axis_location);
            Graphics.ScaleTransform(1, -1);
            bool bars_are_first = true;
            // Bar shifting applies only when there is more than one series. With a single series,
            // its bars stay unshifted.
            if (series_to_draw.Count > 1)
                bars_are_first = true;
            else
                bars_are_first = false;
            // The translation adds up, so the first bar series moves by one bar_width, the second
            // by two, and so on. Once a series with a LowerSeries is reached, no later series is
            // shifted further.
            foreach (SeriesOfPoints s in series_to_draw)
            {
                if (s.LowerSeries != null)
                    bars_are_first = false;
                else
                    if (bars_are_first &&
                       s.Tracer.ID == TracerIdent.Bars)
                        Graphics.TranslateTransform(bar_width, 0);
                s.DrawInto(this);
            }
            // Undoes the translate, the flip and every bar shift in one step.
            Graphics.Restore(state);
            must_be_prepared = false;
        }
        /// <summary>
        /// The new series appears only after the next PrepareBitmap, which the flag requests.
        /// </summary>
        public void AddSeries(SeriesOfPoints s)
        {
            series_to_draw.Add(s);
            must_be_prepared = true;
        }
        /// <summary>
        /// Gives each coordinate as a distance from the layer origin, as computed by that axis's
        /// plotter. GetPoint works the other way, walking the same distances out from the origin.
        /// </summary>
        public PointF GetLocation(PointInSeries p)
        {
            PointF P = new PointF();
            P.X = h_axis.Plotter.GetDistance(my_origin.Index, p.Index);
            P.Y = v_axis.Plotter.GetDistance(my_origin.Value, p.Value);
            return P;
        }
        /// <summary>
        /// Index and value are each the plotter's next value that distance away from the origin's
        /// index and value.
        /// </summary>
        public PointInSeries GetPoint(PointF p)
        {
            PointInSeries P = new PointInSeries();
            P.Index = h_axis.Plotter.GetNextValue(my_origin.Index, p.X);
            P.Value = v_axis.Plotter.GetNextValue(my_origin.Value, p.Y);
            return P;
        }
        //
        // Some plotter, like columns, need some help computing the 
        // size of each column, so we 'look' at it from here.
        //
        public float GetBarWidth()
        {
            // Without graphics there is no clip width to measure against, so the width is 0.
            Graphics g = Graphics;
            if (g == null) return 0;
            // a bar is as wide as the two closest points of the layer stand apart
            float step = logical_bounds.Width;
            // The width is split among all series, but any series with a LowerSeries forces the
            // divisor back to 1, so bars get the full step.
            int series_num = series_to_draw.Count;
            foreach (SeriesOfPoints s in series_to_draw)
            {
                if (s.LowerSeries != null)
                    series_num = 1;
                PointInSeries[] pts = s.Points;
                for (int i = 1; pts != null && i < pts.Length; i++)
                {
                    float d = Math.Abs(GetLocation(pts[i]).X - GetLocation(pts[i - 1]).X);
                    if (d > 0 && d < step) step = d;
                }
            }
            // The smallest positive gap between neighbouring points is scaled from data units to
            // clip width. For example, clip width 600, logical width 12, gap 2 and 3 series give
            // 600 × 2 / (12 × 3) ≈ 33.3.
            return g.ClipBounds.Width * step / (logical_bounds.Width * series_num);
        }

        /// <summary>
        /// Disposes the child controls, then the inherited bitmaps and their graphics. The bitmap
        /// fields are set to null, so a second call skips them.
        /// </summary>
        private void ReleaseResources()
        {
            if (h_axis != null) h_axis.Dispose();
            if (v_axis != null) v_axis.Dispose();
            if (area != null) area.Dispose();
            if (bmp != null)
            {
                bmp.Dispose();
                if (g != null)
                    g.Dispose();
                bmp = null;
            }
            if (child_bmp != null)
            {
                child_bmp.Dispose();
                if (child_g != null)
                    child_g.Dispose();
                child_bmp = null;
            }
        }
        /// <summary>
        /// The finally clause makes sure the base class still releases its part even if disposing
        /// the children throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                try
                {
                    ReleaseResources();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(false);
        }
    }
}
