/*
 * Draws a rounded, gradient-filled box with a border and a soft drop shadow onto a DimmableControl
 * it owns, and lets that control carry its bitmap, graphics, child controls, mouse events and
 * refresh. Appearance setters edit the shared RectangleUserPrefs and set must_be_prepared.
 * PrepareBitmap then rebuilds the outline path, the brushes and the picture. Invalidation raised
 * by the dimmable control is passed on as this rectangle's own.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Security;
using System.Resources;
using System.Runtime.ExceptionServices;
using Parameters;
namespace BrileBex
{
    //
    // A SmartRectangle implements a rounded rectangle 
    // which contains a background graphic, borders and
    // an overlay collection of controls.  As needed,
    // the association between these three layers can
    // be changes - for example, the position of the overlay,
    // etc.  In essence, it acts as a layout.
    //
    internal class SmartRectangle:MoveableControl
    {
        private RectangleUserPrefs prefs;
        private PathGradientBrush shadow_brush;
        private Blend blend;
        private GraphicsPath frame;
        private Brush frame_bg;
        DimmableControl dim;

        //
        // The smart rectangle sits on top of a dimmable control.  We
        // pass on the invalidation to the target.
        //
        private void InvalidationHandler(object o, InvalidateEventArgs e)
        {
            raise_invalidated(this, e);
        }

        /// <summary>
        /// Starts at 100×100 with a dimmable control of the same size. If any step throws, the
        /// finally clause disposes the base part.
        /// </summary>
        public SmartRectangle()
        {
            bool done = false;
            try
            {
                prefs = new RectangleUserPrefs();
                bounds.Width = 100;
                bounds.Height = 100;
                dim = new DimmableControl();
                dim.Size = bounds.Size;
                dim.Invalidated += new InvalidateEventHandler(InvalidationHandler);
                done = true;
            }
            finally { if (!done) base.Dispose(true); }
        }
        private void ReleaseResources()
        {
            if (dim != null) dim.Dispose();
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
        /// The value read comes from the dimmable control, not from prefs. prefs only mirrors what
        /// was last set.
        /// </summary>
        public float Transparency
        {
            get { return dim.MaxTransparency; }
            set
            {
                dim.MaxTransparency = value;
                if (prefs != null) prefs.transparency = value;
            }
        }
        public RectangleUserPrefs Preferences
        {
            get
            {
                return prefs;
            }
            // Replaces the whole preferences object, so later property setters change the new
            // object, not the old one.
            set
            {
                prefs = value;
                must_be_prepared = true;
            }
        }

		public Color BorderColor
		{
			get{return prefs.frame_border.Color;}
			set{
				// A new pen is built with the current frame_width, so changing the colour keeps
				// the border thickness.
				prefs.frame_border = new Pen(value, prefs.frame_width);
				must_be_prepared = true;
			}
		}

        public Color BackColor
		{
			get{return prefs.backcolor;}
			set{
				prefs.backcolor = value;
				must_be_prepared = true;
			}
		}

		public Color TextColor
		{
			get{return prefs.txt_brush.Color;}
			set{
				prefs.txt_brush = new SolidBrush(value);
				must_be_prepared = true;
			}
		}
		public Rectangle Margins
		{
			get{return prefs.margins;}
			set{prefs.margins = value;
				must_be_prepared = true;
			}
		}
		public int BorderWidth
		{
			get{return prefs.frame_width;}
			// The pen is rebuilt with the old colour so the new width takes effect.
			set{
				prefs.frame_width = value;
				Color c = prefs.frame_border.Color;
				prefs.frame_border = new Pen(c, prefs.frame_width);
				must_be_prepared = true;
			}
		}
        public override Bitmap Bitmap
        {
            get { return dim.Bitmap; }
        }
        public override Graphics Graphics
        {
            get { return dim.Graphics; }
        }
        public override System.Collections.Generic.List<IControl> Controls
        {
            get { return dim.Controls; }
        }
        public override PointF Location
        {
            get
            {
	            return new PointF(bounds.X, bounds.Y);}
            set{
                bounds.Location = value;
                // Guarded so a Location set before dim exists changes only bounds.
                if (dim != null) dim.Location = value;
            }
        }
        public override SizeF Size
        {
            get{return bounds.Size;}
            set{
				// The dimmable control is resized too, so the bitmap drawn in PrepareBitmap
				// matches the new bounds.
				bounds.Size = value;
				dim.Size = value;
				must_be_prepared = true;
            }
        }

		public int CornerRadius
		{
			get{return prefs.radius;}
			set{prefs.radius = value;
				must_be_prepared = true;
			}
		}

		public int ShadowSize
		{
			get{return prefs.shadow;}
			set{prefs.shadow = value;
				must_be_prepared = true;}
		}
        public override void ClearControls()
        {
            dim.ClearControls();
        }
        public override void AddControl(IControl c)
        {
            dim.AddControl(c);
        }
        /// <summary>
        /// Clears the dimmable control to transparent, so everything outside the rounded path stays
        /// see-through, then paints the shadow, the fill and the border in that order.
        /// </summary>
        public override void PrepareBitmap()
        {
            RectangleF work_bounds = bounds;
            dim.PrepareBitmap();
            dim.Graphics.Clear(Color.Transparent);
            RectangleUserPrefs p = prefs;
            float rounded = p.radius;
            // The outline is pulled in by frame width plus shadow size so the offset shadow still
            // fits. With the defaults, 2 + 3 = 5.
            float shadow = p.frame_width + p.shadow;
            double twice_rounded = (double) rounded*2;
            // r1 is inset horizontally by the radius and r2 vertically. With the defaults on
            // 100×100, r1 = (10, 0, 75, 95) and r2 = (0, 10, 95, 75), and their edges give the
            // straight sides.
            RectangleF r1 = new RectangleF(
                rounded, 0,
                (float) (work_bounds.Width - twice_rounded - shadow),
                (float) (work_bounds.Height - shadow));
            RectangleF r2 = new RectangleF(
                0,
                rounded,
                (float) (work_bounds.Width - shadow),
                (float)(work_bounds.Height - twice_rounded - shadow));
            frame = new GraphicsPath();
            PointF upper_right = new PointF(
                r1.Right, 
                r1.Top);
            PointF upper_left = new PointF(
                r1.Left, 
                r1.Top);
            frame.AddLine(upper_left, upper_right);
            // Each corner arc fits a box that is rounded units on a side, starting at 270°, 0°,
            // 90° and 180° for the four corners, and is skipped when the radius is 0.
            if (rounded > 0)
                frame.AddArc(r1.Right, 
                    r1.Top, rounded, rounded,270,90);
            PointF lower_right = new PointF(
                r2.Right, r2.Bottom);
            PointF lower_left = new PointF(
                r2.Right, r2.Top);
            frame.AddLine(lower_left,lower_right);
            if (rounded > 0)
                frame.AddArc(r1.Right, 
                    r2.Bottom, 
                    rounded, rounded, 0, 90);
            PointF lower_right_2 = new PointF(
                r1.Right, r1.Bottom);
            PointF lower_left_2 = new PointF(
                r1.Left, r1.Bottom);
            frame.AddLine(lower_left_2, lower_right_2);
            if (rounded > 0)
                frame.AddArc(
                    r2.Left, r2.Bottom, rounded, rounded, 90, 90);
           
            PointF lower_left_3 = new PointF(
                r2.Left, r2.Bottom);
            PointF upper_left_3 = new PointF(
                r2.Left, r2.Top);
            frame.AddLine(upper_left_3, lower_left_3);
            if (rounded > 0)
                frame.AddArc(r2.Left, r1.Top,
                    rounded, rounded, 180, 90);
            PointF p1 = new PointF(
                0.0F, work_bounds.Height);
            PointF p2 = new PointF(0, 0);
            // Vertical gradient from the background colour at the top to white at the bottom edge
            // of the bounds.
            frame_bg = new LinearGradientBrush(p2, p1, prefs.backcolor,Color.White);
            //
            // make a shadow
            if (shadow > 0)
            {
                // The shadow fades from black in the middle to transparent at the path edge. A
                // focus scale of 0.8 keeps most of the inside dark.
                shadow_brush = new PathGradientBrush(frame);
                shadow_brush.CenterColor = Color.Black;
                Color[] s_array = new Color[1];
                s_array[0] = Color.Transparent;
                shadow_brush.SurroundColors = s_array;
                shadow_brush.FocusScales = new PointF(0.8F, 0.8F);
                // The shadow is painted offset down and right, then the transform is undone so the
                // fill and border below land at the original place and the shadow shows along two
                // edges.
                dim.Graphics.TranslateTransform(shadow, shadow);
                dim.Graphics.FillPath(shadow_brush, frame);
                //
                // reset the transform back ..
                dim.Graphics.TranslateTransform(-shadow, -shadow);
            }
            dim.Graphics.FillPath(frame_bg, frame);
            dim.Graphics.DrawPath(prefs.frame_border, frame);
            must_be_prepared = false;
        }
        /// <summary>
        /// Painting and mouse entry and exit are all forwarded to the dimmable control.
        /// </summary>
        public override void Refresh(Graphics g)
        {
            dim.Refresh(g);
        }
        public override void OnMouseEnter(MouseEventArgs e)
        {
            dim.OnMouseEnter(e);
        }
        public override void OnMouseLeave(MouseEventArgs e)
        {
            dim.OnMouseLeave(e);
        }
        /// <summary>
        /// The finally clause makes sure the base class is disposed even if releasing the dimmable
        /// control or the bitmaps throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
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
