/*
 * Draws a strip of tabs into a bitmap for the ScrollableControl base and turns clicks on it into
 * tab selections. Names holds the captions. AddTab, InsertTab and the Remove methods change Names,
 * resize the strip with SetBitmapSize and set must_be_prepared. PrepareBitmap draws every tab as
 * in the Bottom layout, after a rotation or mirror on g bends that layout to the chosen side, then
 * draws the current tab again on top. OnMouseClick maps a click back to a tab index in the same
 * order and raises TabClicked.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Windows.Forms;

namespace BrileBex
{
class TabsControl : ScrollableControl
{
	/// <summary>
	/// Builds the outline that every tab shares, in the Bottom layout. It runs down a left edge
	/// with a 5-unit rounded corner and along the outer edge to Width + 5, then slants back to
	/// Width + 16 at y = 0. Each tab is therefore 16 units longer than its slot and overlaps its
	/// neighbour. The path is left open along y = 0, and FillPath closes it.
	/// </summary>
	private void PrepareTabBorder()
	{
		double h = tab_size.Height;
		int i;
		double h2;
		
		if (tab_border != null)
			tab_border.Dispose();
		tab_border = new GraphicsPath();

		h2 = h - 5;

		tab_border.AddLine(new PointF(0,0),new PointF(0,(float)h2));
		tab_border.AddArc(new RectangleF(0,(float)h2,5,5),90,90);

		tab_border.AddLine(new PointF(5,(float)h),
			new Point((int)tab_size.Width+5,(int)h));
		
		i = (int)(h-2);
		tab_border.AddLine(new PointF(tab_size.Width+5,(float)h),
			new Point((int)(tab_size.Width+5+5),i));

		tab_border.AddLine(new Point((int)(tab_size.Width+5+5),i),
			new PointF(tab_size.Width+16,(float)0));
	}

	/// <summary>
	/// The bitmap is two tab heights across, for the tab row plus the page band. Along the strip it
	/// is the length of all tabs, or bounds if that is longer. For example, 3 tabs of 100 in a
	/// 250-wide bottom strip with height 16 give 300 × 32.
	/// </summary>
	private void SetBitmapSize()
	{
		double b;
		double h = tab_size.Height;
		
		b = (double)Names.Count * tab_size.Width;

		switch(tab_pos)
		{
			case ClassicTabsPosition.Left:
			case ClassicTabsPosition.Right:
				if (b < bounds.Height)
					b = bounds.Height;
				Bounds = new RectangleF(0,0,(float)(h*2),(float)b);
				break;
			case ClassicTabsPosition.Top:
			case ClassicTabsPosition.Bottom:
				if (b < bounds.Width)
					b = bounds.Width;
				Bounds = new RectangleF(0,0,(float)b,(float)(h*2));
				break;
		}
		
		bmp_location = new PointF(0,0);
	}

	#region Events

	public event EventHandler<TabEventArgs> TabClicked;
	public event EventHandler<TabEventArgs> TabRemoved;
		
		/// <summary>
		/// The slot comes from the click's offset along the strip, shifted by bmp_location and
		/// divided by the tab length. tab_size.Width is the length along the strip on every side,
		/// because PrepareBitmap rotates the drawing.
		/// </summary>
		public override void OnMouseClick(MouseEventArgs e)
	{
		EventHandler<TabEventArgs> dlgt;
		int idx;
		
		if (bounds.Contains(e.X,e.Y))
		{
			switch (tab_pos)
			{
				case ClassicTabsPosition.Left:
				case ClassicTabsPosition.Right:
					idx = (int)Math.Truncate(
						((bmp_location.Y+e.Y)-logical_bounds.Top)/tab_size.Width);
					break;
				case ClassicTabsPosition.Top:
				case ClassicTabsPosition.Bottom:
					idx = (int)Math.Truncate(
						((bmp_location.X+e.X)-logical_bounds.Left)/tab_size.Width);
					break;
				default:
					idx = 0;
					break;
			}
			
			// Slots count from the start of the strip, but Names is laid out from the far end, so
			// the slot is reversed. With 3 tabs of 100, an offset of 250 gives slot 2, which is
			// tab 0. An offset past the last tab gives a negative index and is ignored, and so is
			// a click on the current tab.
			idx = Names.Count - idx - 1;
			if ((idx != current_page_idx) && (idx >= 0))
			{
				current_page_idx = idx;
				must_be_prepared = true;
				dlgt = TabClicked;
				if (dlgt != null)
					dlgt(this, new TabEventArgs(idx));
			}
		}
	}
	
	#endregion
	#region Properties

	/// <summary>
	/// Left and Right scroll vertically and swap the bitmap's width and height, so the size is
	/// recomputed.
	/// </summary>
	public ClassicTabsPosition Position
	{
		get
		{
			return tab_pos;
		}
		set
		{
			tab_pos = value;
			switch (value)
			{
				case ClassicTabsPosition.Left:
				case ClassicTabsPosition.Right:
					dir = ScrollDirections.Vertical;
					break;
				case ClassicTabsPosition.Top:
				case ClassicTabsPosition.Bottom:
					dir = ScrollDirections.Horizontal;
					break;
			}
			SetBitmapSize();
		}
	}
	
	public override SizeF Size
	{
		get
		{
			return base.Size;
		}
		set
		{
			base.Size = value;
			SetBitmapSize();
		}
	}
	
	/// <summary>
	/// Both the outline and the bitmap size derive from tab_size, so both are rebuilt; setting an
	/// equal value skips the work.
	/// </summary>
	public SizeF TabSize
	{
		get
		{
			return tab_size;
		}
		set
		{
			if (value != tab_size)
			{
				tab_size = value;
				PrepareTabBorder();
				SetBitmapSize();
			}
		}
	}

	/// <summary>
	/// Each colour getter returns the first gradient colour, the one given to the setter. The
	/// gradient spans one tab height towards the fixed second colour.
	/// </summary>
	public Color BackColor
	{
		get
		{
			return ((LinearGradientBrush)bg_brush).LinearColors[0];
		}
		set
		{
			if (bg_brush != null)
				bg_brush.Dispose();
			
			bg_brush = new LinearGradientBrush
				(new PointF(0,-tab_size.Height),new PointF(0,0),
				value,Color.Black);
			must_be_prepared = true;
		}
	}

	public Color TabColor
	{
		get
		{
			return ((LinearGradientBrush)tab_brush).LinearColors[0];
		}
		set
		{
			if (tab_brush != null)
				tab_brush.Dispose();
			
			tab_brush = new LinearGradientBrush
				(new PointF(0,-tab_size.Height),new PointF(0,0),
				value,Color.LightGray);
			must_be_prepared = true;
		}
	}
	
	public Color TabBorderColor
	{
		get
		{
			return tab_border_pen.Color;
		}
		set
		{
			if (tab_border_pen != null)
				tab_border_pen.Dispose();
			
			tab_border_pen = new Pen(value);
			must_be_prepared = true;
		}
	}
	
	public Color ActiveTabColor
	{
		get
		{
			return ((LinearGradientBrush)active_tab_brush).LinearColors[0];
		}
		set
		{
			if (active_tab_brush != null)
				active_tab_brush.Dispose();
			
			active_tab_brush = new LinearGradientBrush
				(new PointF(0,-tab_size.Height),new PointF(0,0),
				value,Color.White);

			// page_brush fades from transparent to the active colour across the page band, so that
			// band leads into the active tab.
			page_brush = new LinearGradientBrush(
				new PointF(0,0), new PointF(0,tab_size.Height), 
				Color.Transparent, value);

			must_be_prepared = true;
		}
	}

	public Color FontColor
	{
		get
		{
			return tab_font_color.Color;
		}
		set
		{
			if (tab_font_color != null)
				tab_font_color.Dispose();
			
			tab_font_color = new SolidBrush(value);
			must_be_prepared = true;
		}
	}

	public Color ActiveFontColor
	{
		get
		{
			return active_tab_font_color.Color;
		}
		set
		{
			if (active_tab_font_color != null)
				active_tab_font_color.Dispose();
			
			active_tab_font_color = new SolidBrush(value);
			must_be_prepared = true;
		}
	}
	
	public Font TabFont
	{
		get
		{
			return tab_font;
		}
		set
		{
			tab_font = value;
			must_be_prepared = true;
		}
	}
	
	#endregion

	#region Construction
	
	public TabsControl() : base()
	{
		// Order matters here. Names must exist and tab_size must be set before SetBitmapSize and
		// PrepareTabBorder read them, and every brush takes its gradient length from
		// tab_size.Height.
		Names = new ArrayList();
		
		tab_size = new SizeF(100,16);
		tab_font = new Font("Arial",7);
		tab_pos = ClassicTabsPosition.Bottom;
		dir = ScrollDirections.Horizontal;
		SetBitmapSize();
		
		PrepareTabBorder();
		
		tab_border_pen = new Pen(Color.Black);
		
		tab_font_color = new SolidBrush(Color.Black);
		active_tab_font_color = new SolidBrush(Color.Black);
		
		bg_brush = new System.Drawing.Drawing2D.LinearGradientBrush
			(new PointF(0,-tab_size.Height),new PointF(0,0),
			Color.DarkGray,Color.Black);
		tab_brush = new System.Drawing.Drawing2D.LinearGradientBrush
			(new PointF(0,-tab_size.Height),new PointF(0,0),
			Color.DarkGray,Color.LightGray);

		active_tab_brush = new System.Drawing.Drawing2D.LinearGradientBrush
			(new PointF(0,-tab_size.Height),new PointF(0,0),
			Color.LightGray,Color.White);

		shadow_brush = new System.Drawing.Drawing2D.LinearGradientBrush
			(new PointF(0,0),new PointF(20,0),Color.Black,Color.Transparent);
	
		page_brush = new System.Drawing.Drawing2D.LinearGradientBrush(
			new PointF(0,0), new PointF(0,tab_size.Height), 
			Color.Transparent, Color.LightGray);
	}
	
	#endregion
	#region Operations

	public void AddTab(string t)
	{
		Names.Add(t);
		SetBitmapSize();
		must_be_prepared = true;
	}

	public void InsertTab(int idx, string t)
	{
		Names.Insert(idx,t);
		SetBitmapSize();
		must_be_prepared = true;
	}

	public void RemoveAllTabs()
	{
		Names.Clear();
		SetBitmapSize();
		must_be_prepared = true;
	}

	public void RemoveTab(int idx)
	{
		Names.RemoveAt(idx);
		// This keeps current_page_idx inside Names when the last tab was current. With 3 tabs and
		// current 2, removing any tab leaves Count 2, so current becomes 1. When the list empties,
		// current stays 0 and PrepareBitmap draws no active tab.
		if (current_page_idx == Names.Count && current_page_idx > 0)
			current_page_idx--;
		SetBitmapSize();
		must_be_prepared = true;
	}

	/// <summary>
	/// Tab captions in index order; index 0 is drawn at the far end of the strip.
	/// </summary>
	private ArrayList Names;
	private ClassicTabsPosition tab_pos;
	private SizeF tab_size;

	private Pen tab_border_pen;
	
	private Font tab_font;
	private SolidBrush tab_font_color;
	private SolidBrush active_tab_font_color;

	private Brush shadow_brush;
	private Brush bg_brush;
	private Brush tab_brush;
	private Brush active_tab_brush;
	private Brush page_brush;
	
	private GraphicsPath tab_border;

	/// <summary>
	/// Index in Names of the active tab, which is drawn last and in the active colours.
	/// </summary>
	private int current_page_idx;
	
	public override void PrepareBitmap()
	{
		double h = tab_size.Height;
		double w,cw;
		bool rot = false;
		bool scale = true;
		GraphicsState state;
		double n = (double)Names.Count;
		// Total length of all tabs. The origin moves to this far end so that each tab is placed by
		// stepping back one tab length.
		w = (float)(((double)tab_size.Width) * n);

		g.ResetTransform();
		g.ResetClip();
		g.Clear(Color.Transparent);

		// Transforms prepend, so for Top a local point (x, y) lands at (x + w, h - y), and the
		// tabs flip to sit above the page band. cw is the strip length to fill, taken across or
		// down logical_bounds.
		switch(tab_pos)
		{
			case ClassicTabsPosition.Left:
				g.RotateTransform(90);
				g.TranslateTransform((float)w,(float)-h);
				cw = logical_bounds.Height;
				rot = true;
				break;
			case ClassicTabsPosition.Right:
				g.RotateTransform(270);
				g.ScaleTransform(-1,1);
				g.TranslateTransform((float)w,(float)h);
				cw = logical_bounds.Height;
				break;
			case ClassicTabsPosition.Top:
				g.ScaleTransform(1,-1);
				g.TranslateTransform((float)w,(float)-h);
				cw = logical_bounds.Width;
				break;
			case ClassicTabsPosition.Bottom:
				scale = false;
				g.TranslateTransform((float)w,(float)h);
				cw = logical_bounds.Width;
				break;
			default:
				cw = 0;
				break;
		}

		// bg_brush fills the tab row and page_brush the band between the tabs and the page. Both
		// start at -w so they cover the whole strip.
		g.FillRectangle(bg_brush,new RectangleF((float)-w,0,(float)cw,(float)h));
		g.FillRectangle(page_brush,
			new RectangleF((float)-w,(float)-h,(float)cw,(float)h));

		foreach (string s in Names)
		{
			// Tab i ends up at w - (i + 1) × tab_size.Width. Each later tab and its shadow paint
			// over the start of the tab before it.
			g.TranslateTransform(-tab_size.Width,0);
		
			g.FillRectangle(shadow_brush,new RectangleF(
				tab_size.Width+5,0,14,tab_size.Height));

			g.FillPath(tab_brush,tab_border);
			g.DrawPath(tab_border_pen,tab_border);

			// The clip keeps the caption inside its slot. Restore drops the clip and any text flip
			// but keeps the step to the next tab.
			state = g.Save();
			g.SetClip(new RectangleF(0,0,tab_size.Width,tab_size.Height));
			// Top, Left and Right draw through a mirror, so the text is flipped back to read
			// normally and the flip is undone afterwards. The negative offsets land the caption
			// near the slot's corner once flipped.
			if (scale)
			{
				if (rot)
				{
					g.ScaleTransform(-1,-1);
					   
					g.DrawString(s,tab_font,tab_font_color,
						-tab_size.Width - 3,(float)(3 - h));

					g.ScaleTransform(-1,-1);
				}
				else
				{
					g.ScaleTransform(1,-1);
					g.DrawString(s,tab_font,tab_font_color,
						3,(float)(3 - h));

					g.ScaleTransform(1,-1);
				}
			}
			else
			{
				if (rot)
				{
					g.ScaleTransform(-1,1);
					   
					g.DrawString(s,tab_font,tab_font_color,
						-tab_size.Width - 3,3);

					g.ScaleTransform(-1,1);
				}
				else
				{
					g.DrawString(s,tab_font,tab_font_color,3,3);
				}
			}
			g.Restore(state);
		}
		// The current tab is drawn again on top, so it covers its neighbours' overlap. With 3 tabs
		// of 100 and current 1, the origin sits at 0 after the loop and moves by 300 - 200 = 100,
		// which is tab 1's slot.
		if (Names.Count > 0)
		{
			g.TranslateTransform((float)
				(w-(tab_size.Width*(current_page_idx+1))),0);

			g.FillPath(active_tab_brush,tab_border);
			g.DrawPath(tab_border_pen,tab_border);

			g.SetClip(new RectangleF(0,0,tab_size.Width,tab_size.Height));
			if (scale)
			{
				if (rot)
				{
					g.ScaleTransform(-1,-1);
					   
					g.DrawString((string)Names[current_page_idx],tab_font,
						active_tab_font_color,
						-tab_size.Width - 3,(float)(3 - h));

					g.ScaleTransform(-1,-1);
				}
				else
				{
					g.ScaleTransform(1,-1);
					g.DrawString((string)Names[current_page_idx],tab_font,
						active_tab_font_color,3,(float)(3 - h));

					g.ScaleTransform(1,-1);
				}
			}
			else
			{
				if (rot)
				{
					g.ScaleTransform(-1,1);
					   
					g.DrawString((string)Names[current_page_idx],tab_font,
						active_tab_font_color,
						-tab_size.Width - 3,3);

					g.ScaleTransform(-1,1);
				}
				else
				{
					g.DrawString((string)Names[current_page_idx],tab_font,
						active_tab_font_color,3,3);
				}
			}
		}
	}
	#endregion
}

}
