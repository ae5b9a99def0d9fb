/*
 * The drawable parts a chart is built of. A BaseControl draws itself into its own bitmap (bmp),
 * composes that bitmap and its children into child_bmp, and draws child_bmp onto its parent through
 * ia, so a layer can be made transparent. Mouse calls reach the child under the point.
 * MoveableControl can be dragged, DimmableControl fades while the mouse is over it, and
 * ScrollableControl shows a window of a larger (logical) bitmap that the mouse scrolls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace BrileBex
{
	internal class BaseControl : IControl, IDisposable
	{
		protected RectangleF bounds;	//location in the parent and size
		protected Bitmap bmp;			//what the control draws of itself
		protected Bitmap child_bmp;		//bmp with the children drawn over it, as it goes to the parent
		protected Graphics g;
		protected Graphics child_g;
		protected bool must_be_prepared = true;
		protected List<IControl> controls = new List<IControl>();
		protected ColorMatrix m = new ColorMatrix();
		protected ImageAttributes ia = new ImageAttributes();

		private Graphics own_g;		//g as made for bmp (a subclass may point g elsewhere)
		private IControl captured;	//the child that got the mouse down, until the mouse up
		private IControl hovered;	//the child under the mouse

		public event MouseEventHandler MouseEnter;
		public event MouseEventHandler MouseLeave;
		public event MouseEventHandler MouseClick;
		public event MouseEventHandler MouseMove;
		public event InvalidateEventHandler Invalidated;

		public BaseControl()
		{
			ia.SetColorMatrix(m, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
			// bitmaps exist before any size is set, so a control can be drawn into at once
			MakeBitmap(bounds.Size);
			MakeChildBitmap(bounds.Size);
		}

		protected void raise_invalidated(object sender, InvalidateEventArgs e)
		{
			InvalidateEventHandler tmp = Invalidated;
			if (tmp != null) {
				tmp(sender, e);
			}
		}

		private void ChildInvalidated(object sender, InvalidateEventArgs e)
		{
			Rectangle r = e.InvalidRect;
			r.Offset((int)bounds.X, (int)bounds.Y);
			raise_invalidated(this, new InvalidateEventArgs(r));
		}

		private static Graphics MakeGraphics(Bitmap b)
		{
			Graphics gr = Graphics.FromImage(b);
			gr.SmoothingMode = SmoothingMode.AntiAlias;
			gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			gr.CompositingMode = CompositingMode.SourceOver;
			return gr;
		}

		// No bitmap is less than a pixel wide or high: GDI+ makes none smaller.
		private static Bitmap MakeBitmapOfSize(SizeF sz)
		{
			int w = Math.Max((int)Math.Ceiling(sz.Width), 1);
			int h = Math.Max((int)Math.Ceiling(sz.Height), 1);
			return new Bitmap(w, h, PixelFormat.Format32bppArgb);
		}

		protected void MakeBitmap(SizeF sz)
		{
			if (bmp != null) bmp.Dispose();
			if (own_g != null) own_g.Dispose();
			bmp = MakeBitmapOfSize(sz);
			own_g = MakeGraphics(bmp);
			g = own_g;
		}

		protected void MakeChildBitmap(SizeF sz)
		{
			if (child_bmp != null) child_bmp.Dispose();
			if (child_g != null) child_g.Dispose();
			child_bmp = MakeBitmapOfSize(sz);
			child_g = MakeGraphics(child_bmp);
		}

		public virtual SizeF Size {
			get { return bounds.Size; }
			set {
				// a control is never less than a pixel wide or high, whatever its parent leaves it
				bounds.Width = Math.Max(value.Width, 1);
				bounds.Height = Math.Max(value.Height, 1);
				MakeBitmap(bounds.Size);
				MakeChildBitmap(bounds.Size);
				must_be_prepared = true;
			}
		}

		public virtual PointF Location {
			get { return bounds.Location; }
			set { bounds.Location = value; }
		}

		public virtual Bitmap Bitmap { get { return bmp; } }
		public virtual Graphics Graphics { get { return g; } }
		public virtual List<IControl> Controls { get { return controls; } }

		public virtual void AddControl(IControl c)
		{
			c.Invalidated -= ChildInvalidated;
			c.Invalidated += ChildInvalidated;
			if (!controls.Contains(c)) controls.Add(c);
		}

		public virtual void ClearControls()
		{
			foreach (IControl c in controls) {
				c.Invalidated -= ChildInvalidated;
			}
			controls.Clear();
			captured = null;
			hovered = null;
		}

		/// <summary>
		/// Clears the control's own bitmap and prepares the children
		/// </summary>
		public virtual void PrepareBitmap()
		{
			g.Clear(Color.Transparent);
			foreach (IControl c in controls) {
				c.PrepareBitmap();
			}
			must_be_prepared = false;
		}

		public virtual void Refresh(Graphics parent_g)
		{
			if (must_be_prepared) PrepareBitmap();
			must_be_prepared = false;

			child_g.Clear(Color.Transparent);
			child_g.DrawImage(bmp, 0, 0, bmp.Width, bmp.Height);
			foreach (IControl c in controls) {
				c.Refresh(child_g);
			}
			Rectangle dest = new Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height);
			parent_g.DrawImage(child_bmp, dest, 0, 0, dest.Width, dest.Height, GraphicsUnit.Pixel, ia);
		}

		#region Mouse

		// Mouse coordinates are those of the parent; the children lie in this control's own.
		protected MouseEventArgs ToLocal(MouseEventArgs e)
		{
			return new MouseEventArgs(e.Button, e.Clicks, e.X - (int)bounds.X, e.Y - (int)bounds.Y, e.Delta);
		}

		protected IControl ChildAt(MouseEventArgs local)
		{
			for (int i = controls.Count - 1; i >= 0; i--) {
				IControl c = controls[i];
				RectangleF r = new RectangleF(c.Location, c.Size);
				if (r.Contains(local.X, local.Y)) return c;
			}
			return null;
		}

		public virtual void OnMouseEnter(MouseEventArgs e)
		{
			MouseEventHandler tmp = MouseEnter;
			if (tmp != null) tmp(this, e);
		}

		public virtual void OnMouseLeave(MouseEventArgs e)
		{
			MouseEventHandler tmp = MouseLeave;
			if (tmp != null) tmp(this, e);
			if (hovered != null) {
				hovered.OnMouseLeave(e == null ? null : ToLocal(e));
				hovered = null;
			}
		}

		public virtual void OnMouseClick(MouseEventArgs e)
		{
			MouseEventHandler tmp = MouseClick;
			if (tmp != null) tmp(this, e);
			MouseEventArgs local = ToLocal(e);
			IControl c = ChildAt(local);
			if (c != null) c.OnMouseClick(local);
		}

		public virtual void OnMouseMove(MouseEventArgs e)
		{
			MouseEventHandler tmp = MouseMove;
			if (tmp != null) tmp(this, e);
			MouseEventArgs local = ToLocal(e);
			if (captured != null) {
				captured.OnMouseMove(local);
				return;
			}
			IControl c = ChildAt(local);
			if (c != hovered) {
				if (hovered != null) hovered.OnMouseLeave(local);
				if (c != null) c.OnMouseEnter(local);
				hovered = c;
			}
			if (c != null) c.OnMouseMove(local);
		}

		public virtual void OnMouseDown(MouseEventArgs e)
		{
			MouseEventArgs local = ToLocal(e);
			captured = ChildAt(local);
			if (captured != null) captured.OnMouseDown(local);
		}

		public virtual void OnMouseUp(MouseEventArgs e)
		{
			MouseEventArgs local = ToLocal(e);
			IControl c = captured != null ? captured : ChildAt(local);
			captured = null;
			if (c != null) c.OnMouseUp(local);
		}

		#endregion

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing) {
				if (own_g != null) own_g.Dispose();
				if (bmp != null) bmp.Dispose();
				if (child_g != null) child_g.Dispose();
				if (child_bmp != null) child_bmp.Dispose();
				own_g = null;
				bmp = null;
				child_g = null;
				child_bmp = null;
				ia.Dispose();
			}
		}
	}

	/// <summary>
	/// A control the user drags with the mouse; each step moves it and raises Moved
	/// </summary>
	internal class MoveableControl : BaseControl, IMoveable
	{
		private bool dragging;
		private PointF drag_p;

		public event MouseEventHandler MouseDown;
		public event MouseEventHandler MouseUp;
		public event ControlMovedEventHandler Moved;

		public override void OnMouseDown(MouseEventArgs e)
		{
			dragging = true;
			drag_p = new PointF(e.X, e.Y);
			MouseEventHandler tmp = MouseDown;
			if (tmp != null) tmp(this, e);
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			if (dragging) {
				RectangleF old_bounds = new RectangleF(Location, Size);
				PointF p = Location;
				p.X += e.X - drag_p.X;
				p.Y += e.Y - drag_p.Y;
				drag_p = new PointF(e.X, e.Y);
				Location = p;

				ControlMovedEventHandler tmp = Moved;
				if (tmp != null) tmp(this, new ControlMovedEventArgs(p));

				Rectangle r = Rectangle.Truncate(RectangleF.Union(old_bounds, new RectangleF(p, Size)));
				r.Inflate(1, 1);
				raise_invalidated(this, new InvalidateEventArgs(r));
			} else {
				base.OnMouseMove(e);
			}
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			dragging = false;
			MouseEventHandler tmp = MouseUp;
			if (tmp != null) tmp(this, e);
		}
	}

	/// <summary>
	/// A control drawn onto its parent at Transparency (1: opaque); while the mouse is over it,
	/// it dims down to MaxTransparency
	/// </summary>
	internal class DimmableControl : BaseControl, IDimmable
	{
		private float transparency = 1;
		private float max_transparency = 1;

		public float Transparency {
			get { return transparency; }
			set {
				transparency = value;
				m.Matrix33 = value;
				ia.SetColorMatrix(m, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
			}
		}

		public float MaxTransparency {
			get { return max_transparency; }
			set { max_transparency = value; }
		}

		public void Dim(float t)
		{
			Transparency = t;
			raise_invalidated(this, new InvalidateEventArgs(
				new Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height)));
		}

		public override void OnMouseEnter(MouseEventArgs e)
		{
			Dim(max_transparency);
			base.OnMouseEnter(e);
		}

		public override void OnMouseLeave(MouseEventArgs e)
		{
			Dim(1);
			base.OnMouseLeave(e);
		}
	}

	/// <summary>
	/// A control showing a window (bounds) of a larger logical area (Bounds), which bmp holds
	/// whole; the mouse drags the window along Directions.
	/// </summary>
	internal class ScrollableControl : BaseControl, IScrollable
	{
		protected RectangleF logical_bounds;	//the whole area, drawn in bmp
		protected PointF bmp_location;			//the point of bmp shown at the top left corner
		protected ScrollDirections dir = ScrollDirections.None;
		private float spring_strength;
		private bool dragging;
		private PointF drag_p;

		public event MouseEventHandler MouseDown;
		public event MouseEventHandler MouseUp;
		public event ScrollValueChangedEventHandler ScrollValueChanged;

		public virtual RectangleF Bounds {
			get { return logical_bounds; }
			set {
				logical_bounds = value;
				MakeBitmap(value.Size);
				ScrollValue = bmp_location;
				must_be_prepared = true;
			}
		}

		public override SizeF Size {
			get { return base.Size; }
			set {
				base.Size = value;
				MakeBitmap(logical_bounds.Size);
				ScrollValue = bmp_location;
			}
		}

		/// <summary>
		/// Setting it moves the window (within the logical area) but raises no event
		/// </summary>
		public PointF ScrollValue {
			get { return bmp_location; }
			set {
				if (dir == ScrollDirections.Horizontal || dir == ScrollDirections.Both)
					bmp_location.X = Math.Max(0, Math.Min(value.X, logical_bounds.Width - bounds.Width));
				if (dir == ScrollDirections.Vertical || dir == ScrollDirections.Both)
					bmp_location.Y = Math.Max(0, Math.Min(value.Y, logical_bounds.Height - bounds.Height));
			}
		}

		public float SpringStrength {
			get { return spring_strength; }
			set { spring_strength = value; }
		}

		public ScrollDirections Directions {
			get { return dir; }
			set { dir = value; }
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			dragging = dir != ScrollDirections.None;
			drag_p = new PointF(e.X, e.Y);
			MouseEventHandler tmp = MouseDown;
			if (tmp != null) tmp(this, e);
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			if (dragging) {
				PointF old_value = bmp_location;
				ScrollValue = new PointF(bmp_location.X - (e.X - drag_p.X), bmp_location.Y - (e.Y - drag_p.Y));
				drag_p = new PointF(e.X, e.Y);
				if (bmp_location != old_value) {
					ScrollValueChangedEventHandler tmp = ScrollValueChanged;
					if (tmp != null) tmp(this, new ScrollValueChangedEventArgs(bmp_location));
					raise_invalidated(this, new InvalidateEventArgs(
						new Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height)));
				}
			}
			base.OnMouseMove(e);
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			dragging = false;
			MouseEventHandler tmp = MouseUp;
			if (tmp != null) tmp(this, e);
		}

		public override void Refresh(Graphics parent_g)
		{
			if (must_be_prepared) PrepareBitmap();
			must_be_prepared = false;

			Rectangle dest = new Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height);
			parent_g.DrawImage(bmp, dest, bmp_location.X, bmp_location.Y, dest.Width, dest.Height, GraphicsUnit.Pixel, ia);
		}
	}

	/// <summary>
	/// A line of text, optionally behind a colour swatch (a legend entry)
	/// </summary>
	internal class SeriesLabel : BaseControl
	{
		private string text;
		private Bitmap swatch;
		private Font fnt = new Font("Arial", 10F);
		private Color col = Color.Black;

		public SeriesLabel(string t)
		{
			text = t;
		}

		public SeriesLabel(Bitmap colour, string t)
		{
			swatch = colour;
			text = t;
		}

		public Color Color {
			get { return col; }
			set { col = value; }
		}

		public Font Font {
			get { return fnt; }
			set { fnt = value; }
		}

		public override void PrepareBitmap()
		{
			must_be_prepared = false;
		}

		public override void Refresh(Graphics parent_g)
		{
			float x = bounds.X;
			if (swatch != null) {
				parent_g.DrawImage(swatch, bounds.X, bounds.Y, swatch.Width, swatch.Height);
				x += swatch.Width + 2;
			}
			using (SolidBrush b = new SolidBrush(col)) {
				parent_g.DrawString(text, fnt, b, x, bounds.Y);
			}
		}
	}
}
