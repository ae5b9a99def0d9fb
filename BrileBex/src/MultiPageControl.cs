/*
 * Shows one of several pages at a time, each an IControl kept in a PageHandler. Pages change by a
 * tab click in the ClassicFolder style, which goes through TabsControl, or by a drag in a 32-pixel
 * strip at the bottom where a row of circles marks the pages. A drag records a speed in vector and
 * starts the mover timer. Its ticks run on a pool thread and, through the MovingProc that Style
 * chose, slide, shrink and fade the current page and its neighbours, which PreparePages has
 * rendered into current_page, prev_page and next_page. Each tick raises Invalidated, and Refresh
 * then composes background, tabs and pages in child_bmp and copies the clipped part to the parent.
 * Ticks and Refresh exclude each other through busy, and a call that finds it set does nothing.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime;
using System.Runtime.ExceptionServices;
using System.Drawing.Imaging;
using System.Collections;


namespace BrileBex {
	internal class MultiPageControl:BaseControl, IEnumerable, IEnumerator {

		/// <summary>
		/// Added as a child only in the ClassicFolder style; in the other styles it still supplies
		/// TabFont for the page numbers, and PrepareBitmap places it.
		/// </summary>
		private TabsControl tabs = null;
		/// <summary>
		/// move_starts holds while the mouse is down after a press in the strip; mouse-up turns it
		/// into move_ends, the phase in which a tick lets the motion finish on a page.
		/// </summary>
		bool move_starts = false;
		bool move_ends = false;

		/// <summary>
		/// Point and time of the previous mouse event of a drag; vector is the speed from them in
		/// pixels per millisecond, with X doubled, and a tick moves a page by vector.X*100.
		/// </summary>
		PointF previous_p;
		PointF vector;
		Color bg_color;

		DateTime previous_p_date;
		System.Threading.Timer mover;

		/// <summary>
		/// The current page and its two neighbours, rendered at full control size by PreparePages;
		/// the animation moves these bitmaps rather than the pages themselves.
		/// </summary>
		Bitmap prev_page = null;
		Bitmap current_page = null;
		Bitmap next_page = null;

		/// <summary>
		/// Horizontal offsets in pixels at which Refresh draws the three page bitmaps during a
		/// move; 0 is the control's own left edge.
		/// </summary>
		float current_page_pos;
		float next_page_pos;
		float prev_page_pos;

		bool show_next_page;
		bool show_prev_page;

		/// <summary>
		/// Pixels by which each page bitmap is grown on every side when drawn; negative values
		/// shrink it, so a sliding page looks smaller.
		/// </summary>
		int inflate_factor;
		int inflate_factor_next;
		int inflate_factor_prev;

		/// <summary>
		/// matrix fades current_page and matrix2 both neighbours through Matrix33, the alpha scale;
		/// after each change the matrix is handed to its ImageAttributes again, as the moving procs
		/// do.
		/// </summary>
		ColorMatrix matrix;
		ImageAttributes imgAttr;
		ColorMatrix matrix2;
		ImageAttributes imgAttr2;

		/// <summary>
		/// Page order is also the order of the tabs and the circles; current_page_idx and
		/// enumerator_idx index into it.
		/// </summary>
		PageHandler[] Pages;
		int current_page_idx;
		int busy;	//1 while a Refresh (UI thread) or a tick of the mover (pool thread) works on the pages
		int enumerator_idx;
		MultiPageStyle style;
		
		/// <summary>
		/// Local rectangles of the tab strip and the page area, set by SetClippingRegions from the
		/// style, the tab position and the size.
		/// </summary>
		RectangleF tab_clip;
		RectangleF page_clip;

		Image close_sym;
		
		/// <summary>
		/// Radius of each page circle; the current page's circle is drawn at twice this.
		/// </summary>
		float circle_radius;
        float highlight_circle_radius;

        SolidBrush circle_color;

		/// <summary>
		/// Forwards a page's invalidation with the rectangle exactly as the page gave it and this
		/// control as sender.
		/// </summary>
		void InvalidationHandler(object o, InvalidateEventArgs e) {
			raise_invalidated(this, e);
		}

		/// <summary>
		/// Repaints bmp with a vertical gradient from bg_color at the top toward black at twice the
		/// height, so the bottom edge only reaches the colour halfway between; outside
		/// ClassicFolder the page circles are drawn over it.
		/// </summary>
		void PrepareBackground() {

			RectangleF canv = new RectangleF(0,0, this.bounds.Width, this.bounds.Height);
			
			PointF a = new PointF (0, this.bounds.Height*2);
			PointF b = new PointF (0, 0);
			Color col2 = Color.Black;

			System.Drawing.Drawing2D.LinearGradientBrush custGrad = new System.Drawing.Drawing2D.LinearGradientBrush(b, a, this.bg_color,  col2);
			g.FillRectangle (custGrad, canv);
			
			if (Pages != null)
				if (style != MultiPageStyle.ClassicFolder)
				{
					DrawCircleTabs();
				}

		}

		/// <summary>
		/// Renders the current page and whichever neighbours exist into the page bitmaps, each
		/// cleared first; a side with no neighbour leaves its bitmap as it was.
		/// </summary>
		void PreparePages() {
            if (Pages.Length > 0)
            {
                Graphics curr = Graphics.FromImage(current_page);
                curr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                curr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                curr.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

                curr.Clear(Color.Transparent);
                // The page draws at its own Location, page_clip's top left, so the bitmap holds it
                // where it sits in the control.
                this.Pages[current_page_idx].Page.Refresh(curr);
                curr.Dispose();

                if (current_page_idx > 0)
                {
                    Graphics prv = Graphics.FromImage(prev_page);
                    prv.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    prv.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    prv.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

                    prv.Clear(Color.Transparent);

                    this.Pages[current_page_idx - 1].Page.Refresh(prv);
                    prv.Dispose();
                }

                if (current_page_idx < this.Pages.Length - 1)
                {
                    Graphics nxt = Graphics.FromImage(next_page);
                    nxt.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    nxt.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    nxt.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

                    nxt.Clear(Color.Transparent);

                    this.Pages[current_page_idx + 1].Page.Refresh(nxt);
                    nxt.Dispose();

                }
            }
		}


		/// <summary>
		/// The base constructor has already made 1x1 bitmaps; if anything here throws, the finally
		/// block releases them through base.Dispose.
		/// </summary>
		public MultiPageControl()
		{
			bool ok=false;
			try{
				this.Pages = new PageHandler[0] ;

				this.ClearControls();

				this.style = MultiPageStyle.ScrollAndFade;

				// Created stopped; OnMouseMove starts it, and Style replaces it for the other
				// moving styles.
				mover = new System.Threading.Timer(new TimerCallback(MovingProcScrollNFade), null, Timeout.Infinite, Timeout.Infinite);

				// With the style ScrollAndFade this takes the fixed 32-pixel branch, which does
				// not read tabs; tabs is only created further down.
				SetClippingRegions();
					
				if (style == MultiPageStyle.ClassicFolder)
					this.AddControl(tabs);

				move_ends = false;
				move_starts = false;

				inflate_factor = 0;
				inflate_factor_prev = 0;
				inflate_factor_next = 0;

				// Identity matrices, so pages draw fully opaque until a move sets Matrix33.
				matrix = new ColorMatrix();

				matrix.Matrix00 = 1;
				matrix.Matrix11 = 1;
				matrix.Matrix22 = 1;
				matrix.Matrix33 = 1;
				matrix.Matrix44 = 1;

				imgAttr = new ImageAttributes();
				imgAttr.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

				matrix2 = new ColorMatrix();

				matrix2.Matrix00 = 1;
				matrix2.Matrix11 = 1;
				matrix2.Matrix22 = 1;
				matrix2.Matrix33 = 1;
				matrix2.Matrix44 = 1;

				imgAttr2 = new ImageAttributes();
				imgAttr2.SetColorMatrix(matrix2, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

				this.current_page_idx = 0;
				enumerator_idx = -1;

				circle_radius = 3;

				this.bg_color =  Color.Aqua;

				this.circle_color = new SolidBrush (Color.White);

				ResourceManager r = new ResourceManager("BrileBex.Icons", Assembly.GetExecutingAssembly());
				close_sym = (Image)r.GetObject("close");

				// Tab clicks reach OnTabChanged, which switches the page.
				tabs = new TabsControl();
				tabs.TabClicked+= OnTabChanged;
				ok= true;
			}finally{
				if(!ok)
					base.Dispose(true);
			}
		}

		/// <summary>
		/// Disposes the three page bitmaps, bmp and child_bmp with their Graphics, and tabs, and
		/// sets the bitmap fields to null; Dispose calls it before the base class frees the rest.
		/// </summary>
		private void ReleaseResources(){
			if(next_page!=null){
				next_page.Dispose();
				next_page = null;
			}
			if(current_page!=null){
				current_page.Dispose();
				current_page = null;
			}
			if(prev_page!=null){
				prev_page.Dispose();
				prev_page = null;
			}
			if(this.bmp!=null){
				bmp.Dispose();
				if(this.g!=null)
					this.g.Dispose();

				bmp = null;
				this.g = null;
			}
			if(child_bmp!=null){
				child_bmp.Dispose();
				if(this.child_g!=null)
					this.child_g.Dispose();

				child_bmp = null;
				this.child_g= null;
			}
			if(this.tabs!=null)
				this.tabs.Dispose();
		}

		/// <summary>
		/// Only the setter is overridden. The base call rebuilds bmp and child_bmp with each side
		/// at least 1, then the page bitmaps are rebuilt at that size; they stay blank until
		/// PreparePages runs at the next press in the strip.
		/// </summary>
		public override SizeF Size
		{
			set {
				base.Size = value;
				
				if(next_page!=null){
					next_page.Dispose();
					next_page = null;
				}
				if(prev_page!=null){
					prev_page.Dispose();
					prev_page = null;
				}
				if(current_page!=null){
					current_page.Dispose();
					current_page = null;
				}
				GC.WaitForPendingFinalizers();

				next_page = new System.Drawing.Bitmap((int)bounds.Width, (int)bounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				prev_page = new System.Drawing.Bitmap((int)bounds.Width, (int)bounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				current_page = new System.Drawing.Bitmap((int)bounds.Width, (int)bounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

				// Both rectangles depend on the size, so they are recomputed here.
				this.SetClippingRegions();
			}
		}

		/// <summary>
		/// Out-of-range values are ignored; setting it neither redraws the circles nor raises
		/// Invalidated.
		/// </summary>
		public int ActivePageIndex{
			get{return current_page_idx;}
			set{if(value >=0 && value < Pages.Length)current_page_idx=value;}
		}

		public int NumberOfPages{
			get{return this.Pages.Length;}
		}

		/// <summary>
		/// Drops tabs from the child list and re-adds it only for ClassicFolder. Each moving style
		/// gets a new, stopped timer bound to its own MovingProc, while ClassicFolder keeps the
		/// timer it had, which its mouse handling never starts.
		/// </summary>
		public MultiPageStyle Style
		{
			get {return this.style;}
			set
			{
				this.ClearControls();

				this.style =  value;
				switch (value) {
                case MultiPageStyle.FadeAway:
                    {
                        this.mover = new System.Threading.Timer(new TimerCallback(MovingProcFadeAway), null, Timeout.Infinite, Timeout.Infinite);
                        break;
                    }
                case MultiPageStyle.ScrollAndFade:
                    {
						this.mover = new System.Threading.Timer(new TimerCallback(MovingProcScrollNFade), null, Timeout.Infinite, Timeout.Infinite);
                        break;
                    }
                case MultiPageStyle.ScrollingPages:
                    {
						this.mover = new System.Threading.Timer(new TimerCallback(MovingProcScrolling), null, Timeout.Infinite, Timeout.Infinite);
                        break;
                    }
                }

                this.SetClippingRegions();
				if (this.style == MultiPageStyle.ClassicFolder)
					this.AddControl(tabs);

			}
		}

		/// <summary>
		/// SetClippingRegions is not rerun here, so the rectangles follow the new side at the next
		/// change of Size or Style.
		/// </summary>
		public ClassicTabsPosition TabsPosition{
			set{tabs.Position=value;}
			get {return this.tabs.Position;}
		}

		public SizeF PageSize
		{
			get {return page_clip.Size;}	
		}

		public Color BackgroundColor{
			get{return this.bg_color;}
			set{this.bg_color = value;}
		}

		/// <summary>
		/// Grows Pages by one and adds a matching tab, keeping page i and tab i paired. The page is
		/// not added to Controls: Refresh and the mouse handlers reach it through Pages, and its
		/// invalidations come through InvalidationHandler.
		/// </summary>
		public PageHandler AppendPage(string title, IControl ctl){

			PageHandler hnd = new PageHandler();

			int last = this.Pages.Length;

			Array.Resize(ref this.Pages, last +1);
			hnd.CanBeRemoved = false;
			hnd.Page = ctl;
			ctl.Invalidated +=new InvalidateEventHandler(InvalidationHandler);

			hnd.Title = title;

			this.Pages[last] = hnd;

			this.tabs.AddTab( title);

			// child_bmp is null only after ReleaseResources, and is then rebuilt at the current
			// size.
			if(this.child_bmp ==null){
				this.child_bmp = new System.Drawing.Bitmap((int)bounds.Width, (int)bounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				this.child_g = Graphics.FromImage(this.child_bmp);
    			this.child_g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
    			this.child_g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
    			this.child_g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
			}

			return hnd;
		}

		/// <summary>
		/// Titles count from 1: with two pages already there, the new page is titled Page 3.
		/// </summary>
		public PageHandler AppendPage(IControl ctl){
			return AppendPage(string.Format("Page {0}",Pages.Length+1), ctl);
		}

		/// <summary>
		/// Same as AppendPage, except the handler is marked as removable.
		/// </summary>
		public PageHandler AppendRemovablePage(string title, IControl ctl){

			PageHandler hnd = new PageHandler();

			int last = this.Pages.Length;

			Array.Resize(ref this.Pages, last +1);
			hnd.CanBeRemoved = true;
			hnd.Page = ctl;
			ctl.Invalidated +=new InvalidateEventHandler(InvalidationHandler);

			hnd.Title = title;

			this.Pages[last] = hnd;

			this.tabs.AddTab( title);

			if(this.child_bmp ==null){
				this.child_bmp = new System.Drawing.Bitmap((int)bounds.Width, (int)bounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				this.child_g = Graphics.FromImage(this.child_bmp);
    			this.child_g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
    			this.child_g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
    			this.child_g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
			}
			return hnd;
		}

		/// <summary>
		/// Appends, then shifts later entries up by one and puts the handler at index: pages A, B,
		/// C with X at 1 go to A, B, C, X and then A, X, B, C. The tab is moved the same way, and
		/// the page is never removable.
		/// </summary>
		public PageHandler InsertPage(int index, string title, IControl ctl){

			PageHandler hnd = AppendPage(title, ctl);

			for (int i = Pages.Length - 1; i > index; i--) {
				Pages[i] = Pages[i-1];
			}

			Pages[index] =hnd;

			tabs.RemoveTab(Pages.Length - 1);
			tabs.InsertTab(index, title);

			return hnd;
		}

		/// <summary>
		/// An index out of range gets a new, empty PageHandler rather than null.
		/// </summary>
		public PageHandler GetPageHandler(int page_idx)
		{
			if (page_idx < 0 || page_idx>= Pages.Length)
			{
				return new PageHandler();
			}else
				return this.Pages[page_idx];
		}

		/// <summary>
		/// Shifts later pages down by one and shrinks the array; out-of-range indexes are ignored.
		/// current_page_idx moves back only if it was the old last slot: with pages 0 to 2 and page
		/// 2 shown, removing page 1 leaves index 1, where page 2 now sits.
		/// </summary>
		public void RemovePage(int index)
		{	
			if (index >= 0 && index < this.Pages.Length )
			{				
				int last = Pages.Length-1;
				if (index != last)
				{
					for (int i = index; i< last; i++)
					{
						Pages[i] = Pages[i+1];
					}
				}

				Array.Resize(ref this.Pages, last);
				if (current_page_idx == last && last > 0)
					current_page_idx--;
				this.tabs.RemoveTab(index);

			}
		}

		/// <summary>
		/// current_page_idx is not reset; with no pages left, Refresh and the mouse handlers skip
		/// all page work.
		/// </summary>
		public void RemoveAllPages()
		{
			Array.Resize(ref this.Pages, 0);
			this.tabs.RemoveAllTabs();
		}

		/// <summary>
		/// Coordinates go on as received, without ToLocal. In the moving styles a press in the
		/// strip starts a drag, recording point and time and rendering the page bitmaps the ticks
		/// will move.
		/// </summary>
		public override void OnMouseDown(MouseEventArgs e)
		{
			if (bounds.Contains(e.X, e.Y))
			{
				if (tab_clip.Contains(e.X, e.Y))
				{
					if (style != MultiPageStyle.ClassicFolder)
					{
						this.move_starts = true;
						previous_p = new PointF(e.X, e.Y);
						previous_p_date = DateTime.Now;
						PreparePages();
					}
					else
						this.tabs.OnMouseDown(e);
				}
				else if (page_clip.Contains(e.X, e.Y))
				{
					if (Pages.Length > 0)
						Pages[current_page_idx].Page.OnMouseDown(e);
				}
				else
					base.OnMouseDown(e);
			}
		}

		/// <summary>
		/// Hands any drag to the ticks' ending phase, then routes the release by the same
		/// rectangles as a press.
		/// </summary>
		public override void OnMouseUp(MouseEventArgs e)
		{
			if (move_starts)
			{
				move_starts = false;
				move_ends  = true;
			}

			if (tab_clip.Contains(e.X, e.Y))
			{
				if (style == MultiPageStyle.ClassicFolder)
					this.tabs.OnMouseUp(e);
			}
			else if (page_clip.Contains(e.X, e.Y))
			{
				if (Pages.Length > 0)
					Pages[current_page_idx].Page.OnMouseUp(e);
			}
			else
				base.OnMouseUp(e);

		}

		/// <summary>
		/// During a drag in the strip, vector comes from distance over time since the last event,
		/// with at least 1 ms: 15 pixels left in 30 ms gives vector.X = -15*2/30 = -1, so each tick
		/// moves 100 pixels left. The timer then fires at once and every 30 ms.
		/// </summary>
		public override void OnMouseMove(MouseEventArgs e)
		{
			if (tab_clip.Contains(e.X, e.Y))
			{
				if (style == MultiPageStyle.ClassicFolder)
					this.tabs.OnMouseMove(e);
				else
				{
					if (Pages.Length > 0)
						if (move_starts && bounds.Contains(previous_p))
						{
							DateTime now = DateTime.Now;
							TimeSpan milisecs = now.Subtract(previous_p_date);
							vector.X = ((e.X - previous_p.X)*2 )/ (float)Math.Max(milisecs.TotalMilliseconds, 1);
							vector.Y = (e.Y - previous_p.Y ) / (float)Math.Max(milisecs.TotalMilliseconds, 1);
							previous_p = new PointF(e.X, e.Y);	
							previous_p_date = now;
							mover.Change(0,30);
						}
						
				}
			}
			else if (page_clip.Contains(e.X, e.Y))
			{
				if (Pages.Length > 0)
					Pages[current_page_idx].Page.OnMouseMove(e);
			}

		}

		/// <summary>
		/// Draws one circle per page in a row 16 pixels above the bottom of bmp. The step is the
		/// width over the gaps, capped at 32: width 300 and 5 pages give a step of 32 and a start
		/// of (300 - 4*32)/2 = 86. The current page's circle is twice as wide and carries its
		/// 1-based number.
		/// </summary>
		private void DrawCircleTabs()
		{
			float step;
			float strt;

			if(Pages.Length>1){
				step = bounds.Width / (float)(Pages.Length-1);
				if (step > 32)
					step = 32;
				strt = (float)((bounds.Width - (float)(Pages.Length - 1) * step)*0.5);
			}else{
				strt = (float)(bounds.Width*0.5);
				step =0;
			}

			// Save and Restore undo the translations, so later drawing into g is not shifted.
			System.Drawing.Drawing2D.GraphicsState old_state = g.Save();
			g.TranslateTransform(strt,bounds.Height-16);

			RectangleF r = new RectangleF(0,0,0,0);
			for (int i = 1; i <= Pages.Length; ++i)
			{
				r = new RectangleF(0,0,0,0);			
				// Inflating an empty rectangle at 0,0 gives a circle of radius circle_radius
				// centred on the translated origin.
				r.Inflate(new SizeF(circle_radius, circle_radius));
				if (i == current_page_idx + 1) {
					r.Inflate (new SizeF((float)1.0 * circle_radius, (float)1.0 * circle_radius));
					g.FillEllipse(this.circle_color, r);
					String index = i.ToString();
					SizeF stringSize = g.MeasureString(index, tabs.TabFont);
					g.DrawString(index, tabs.TabFont, Brushes.Black, stringSize.Width * (float)-0.5, (float)(1.0 - stringSize.Height * 0.5));
				} else {
					g.FillEllipse(this.circle_color, r);
				}
				g.TranslateTransform(step, 0);
			}

			g.Restore(old_state);
		}

		/// <summary>
		/// ClassicFolder gives a strip twice the tab height along the chosen side and the rest to
		/// the pages. The other styles keep the bottom 32 pixels, so a 400 by 300 control gets
		/// page_clip 0,0,400,268 and tab_clip 0,268,400,32.
		/// </summary>
		private void SetClippingRegions(){
			SizeF client_size = this.bounds.Size;
			if(style == MultiPageStyle.ClassicFolder){
				float offset2 = tabs.TabSize.Height *2;
				switch (tabs.Position){
				case ClassicTabsPosition.Left:{
						tab_clip = new RectangleF(0,0,offset2,client_size.Height);
						page_clip = new RectangleF(offset2,0,client_size.Width-offset2,client_size.Height);
					}break;
				case ClassicTabsPosition.Right:{
						tab_clip = new RectangleF(client_size.Width-offset2,0, offset2,client_size.Height);
						page_clip = new RectangleF(0,0,client_size.Width-offset2,client_size.Height);
					}break;
				case ClassicTabsPosition.Top:{
						tab_clip = new RectangleF(0,0,client_size.Width,offset2 );
						page_clip = new RectangleF(0, offset2,client_size.Width,client_size.Height-offset2);
					}break;
				case ClassicTabsPosition.Bottom:{
						tab_clip = new RectangleF(0, client_size.Height-offset2, client_size.Width,offset2);
						page_clip = new RectangleF(0, 0, client_size.Width,client_size.Height-offset2);
					}break;
				}
			}else{
				page_clip = new RectangleF(0,0,client_size.Width, client_size.Height - 32);
				tab_clip = new RectangleF(0, client_size.Height-32, client_size.Width, 32);
			}
		}

		/// <summary>
		/// A click on the shown tab, or an index below 0, changes nothing. Otherwise the background
		/// is redrawn, with the circles marking the new page in the moving styles, and the whole
		/// control is invalidated.
		/// </summary>
		private void OnTabChanged(object sender, TabEventArgs e)
		{
			int tab_index = e.TabIndex;

			if (tab_index != current_page_idx && tab_index >= 0)
			{
				this.current_page_idx = tab_index;
				this.PrepareBackground();
				raise_invalidated(this, new System.Windows.Forms.InvalidateEventArgs(new System.Drawing.Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height)));
			}
		}

		/// <summary>
		/// Runs on a pool thread every 30 ms during a move; a tick that finds busy set is skipped
		/// and raises nothing. The current page moves by vector.X*100 per tick, with neighbours one
		/// width to each side. While the mouse is down the offset stays within one width, and a
		/// drag toward a side with no page ends the move.
		/// </summary>
		private void MovingProcScrollNFade(Object o)
		{	
			if (Interlocked.CompareExchange(ref busy, 1, 0) == 0)
			{

				float current_pos;
	
				current_pos = (vector.X*100) + current_page_pos;
				bool current_pos_out = false;
				
				if (move_starts && (this.current_page != null))
				{
					if (vector.X < 0)
					{
						if (current_page_idx >= Pages.Length-1)
							current_pos_out = true;
						if (current_pos < -bounds.Width)
							current_pos = -bounds.Width;
					}
					else
					{
						if (current_page_idx <= 0)
							current_pos_out = true;
						if (current_pos > bounds.Width)
							current_pos = bounds.Width;
					}
				}
				else if (move_ends)
				{
					// After mouse-up the page runs on until it passes one width: past the left the
					// next page becomes current, past the right the previous one, and the bitmaps
					// are rendered again around it.
					if (current_pos < -bounds.Width)
					{
						move_ends = false;
						if (current_page_idx < Pages.Length - 1)
		{
							this.current_page_idx++;
							PreparePages();
						}
						this.PrepareBackground();
						current_pos_out = true;
					}
					else if (current_pos > bounds.Width)
					{
						move_ends = false;
						if (current_page_idx > 0)
						{
							this.current_page_idx--;
							this.PreparePages();
						}
						this.PrepareBackground();
						current_pos_out = true;
					}
				}
				
				// Puts the whole move back to rest, with offsets, shrinking and neighbour fade
				// reset and the timer stopped.
				if (current_pos_out)
				{
					this.move_starts = false;
					this.move_ends = false;
					this.vector.X = 0; 
					this.current_page_pos = 0;
					this.mover.Change(Timeout.Infinite, Timeout.Infinite);
					this.show_next_page = false;
					this.show_prev_page = false;
					this.inflate_factor_next = 0;
					this.inflate_factor_prev = 0;
					this.inflate_factor = 0;
					this.matrix2.Matrix33 = 1;
					this.imgAttr2.SetColorMatrix(this.matrix2, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
				}
				else
				{ 
					this.current_page_pos = current_pos;

                    // Each factor steps one pixel per tick toward a fifth of its page's offset: at
                    // offset -100 it moves to -20 and then alternates between -20 and -19.
                    if (inflate_factor > -Math.Abs(current_pos)/5)
						inflate_factor--;
                    else if (inflate_factor < 0)
						inflate_factor++;
					prev_page_pos = current_pos - bounds.Width;

					if (inflate_factor_prev > -Math.Abs(prev_page_pos)/5 )
						inflate_factor_prev--;
					else if (inflate_factor_prev < 0 )
						inflate_factor_prev++;
					next_page_pos = bounds.Width + current_pos;
					if (inflate_factor_next > -Math.Abs(next_page_pos)/5)
						inflate_factor_next--;
					else if (inflate_factor_next < 0)
						inflate_factor_next++;
						
					this.show_next_page = true;
					this.show_prev_page = true;
					// With no speed left, the timer stops and the pages stay put until the next
					// mouse move restarts it.
					if (Math.Abs(this.vector.X) < 0.00001)
						this.mover.Change(Timeout.Infinite, Timeout.Infinite);
					
					// Neighbours grow opaque as the current page moves out: offset 100 in a
					// 400-wide control gives alpha 0.25.
					this.matrix2.Matrix33 = Math.Abs(current_pos)/bounds.Width;
					this.imgAttr2.SetColorMatrix(this.matrix2, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
				} 

				// busy is released before the event, so a Refresh that the event leads to is not
				// shut out by this tick.
				Interlocked.Exchange(ref busy, 0);
				raise_invalidated(this, new System.Windows.Forms.InvalidateEventArgs(new System.Drawing.Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height)));
			}	
		}
		/// <summary>
		/// Keeps the current page in place while one neighbour slides over it. While the mouse is
		/// down that neighbour waits one width out: on the right for the next page on a left drag,
		/// on the left for the previous one. After mouse-up it moves by vector.X*100 per tick.
		/// Reaching 0 makes it current, and leaving past the far edge cancels the move.
		/// </summary>
		private void MovingProcFadeAway(Object o)
		{	
			if (Interlocked.CompareExchange(ref busy, 1, 0) == 0)
			{

     			float current_pos = 0;
				bool current_pos_out = false;
				
				if (move_starts && current_page != null)
				{
					if (vector.X < 0)
					{
						if (current_page_idx >= Pages.Length-1)
							current_pos_out = true;
						else
							current_pos = bounds.Width;
					}
					else
					{
						if (current_page_idx <= 0)
							current_pos_out = true;
						else
							current_pos = -bounds.Width;
					}
				}
				else if (move_ends)
				{
					if (this.show_next_page)
					{
						current_pos = (vector.X*100) + next_page_pos;
						if (current_pos <= 0 || current_pos > bounds.Width)
						{
							if (current_pos <= 0)
							{
								if (current_page_idx < Pages.Length - 1)
								{
									this.current_page_idx++;
									this.PreparePages();
								}
							}
							this.PrepareBackground();
							current_pos_out = true;
						}
					}
					else
					{
						current_pos = (vector.X*100) + prev_page_pos;
						if (current_pos >= 0 || current_pos < -bounds.Width)
						{
							if (current_pos >= 0)
							{
								if (current_page_idx > 0)
								{
									this.current_page_idx--;
									this.PreparePages();
								}
							}
							this.PrepareBackground();
							current_pos_out = true;
						}
					}
				}
				else
				{
					if (this.show_next_page)
						current_pos = (vector.X*100) + next_page_pos;
					else
						current_pos = (vector.X*100) + prev_page_pos;
				}

				if (current_pos_out)
				{
					this.move_starts = false;
					this.move_ends = false;
					this.vector.X = 0; 
					this.next_page_pos = 0;
					inflate_factor = 0;
					this.mover.Change(Timeout.Infinite, Timeout.Infinite);
					this.matrix.Matrix33 = 1;
					this.imgAttr.SetColorMatrix(this.matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
				}
				else
				{ 
					if (current_pos > 0)
					{
						show_next_page = true;
						next_page_pos = current_pos;
						show_prev_page = false;
					}
					else
					{
						show_next_page = false;
						prev_page_pos = current_pos;
						show_prev_page = true;
					}
					// The current page's alpha is the neighbour's distance over the width, and the
					// page shrinks by a quarter of the distance covered: with width 400 and the
					// neighbour at 100, alpha is 0.25 and inflate_factor is (400 - 100) * -0.25 =
					// -75.
					this.matrix.Matrix33 = Math.Abs(current_pos)/bounds.Width;
					this.imgAttr.SetColorMatrix(this.matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

					inflate_factor = (int)((this.bounds.Width - Math.Abs(current_pos))*(-0.25));
					if (Math.Abs(this.vector.X) < 0.00001)
						this.mover.Change(Timeout.Infinite, Timeout.Infinite);
				} 

				Interlocked.Exchange(ref busy, 0);
				raise_invalidated(this, new System.Windows.Forms.InvalidateEventArgs(new System.Drawing.Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height)));
			}	
		}
		
		/// <summary>
		/// Slides the current page with only the neighbour it uncovers: an offset of 0 or more
		/// shows the previous page one width to its left, a negative one the next page one width to
		/// its right. Nothing fades or shrinks. After mouse-up a page moving left ends back at 0 or
		/// beyond one width, where the next page becomes current, and a page moving right does the
		/// same toward the previous one.
		/// </summary>
		private void MovingProcScrolling(Object o)
		{	
			if (Interlocked.CompareExchange(ref busy, 1, 0) == 0)
			{
				float current_pos;
	
				current_pos = (vector.X*100) + current_page_pos;
				bool current_pos_out = false;
				
				if (move_starts && (this.current_page != null))
				{
					if (vector.X < 0)
					{
						if (current_page_idx >= Pages.Length-1)
							current_pos_out = true;
						if (current_pos < -bounds.Width)
							current_pos = -bounds.Width;
					}
					else
					{
						if (current_page_idx <= 0)
							current_pos_out = true;
						if (current_pos > bounds.Width)
							current_pos = bounds.Width;
					}
				}
				else if (move_ends)
				{
					if (this.show_next_page)
					{

						if ((current_pos >= 0) || (current_pos < -bounds.Width))
						{
							move_ends = false;
							if (current_pos < -bounds.Width)
							{
								if (current_page_idx < Pages.Length - 1)
								{
									this.current_page_idx++;
									this.PreparePages();
								}
							}
							this.PrepareBackground();
							current_pos_out = true;
						}
					}
					else
					{
						if ((current_pos <= 0) || (current_pos > bounds.Width))
						{
							move_ends = false;
							if (current_pos > bounds.Width)
							{
								if (current_page_idx > 0)
								{
									this.current_page_idx--;
									this.PreparePages();
								}
							}
							this.PrepareBackground();
							current_pos_out = true;
						}
					}
				}
				

			
				if (current_pos_out)
				{
					this.move_starts = false;
					this.move_ends = false;
					this.vector.X = 0; 
					this.current_page_pos = 0;
					this.mover.Change(Timeout.Infinite, Timeout.Infinite);
					this.show_next_page = false;
					this.show_prev_page = false;
					this.inflate_factor_next = 0;
					this.inflate_factor_prev = 0;
					this.inflate_factor = 0;
				}
				else
				{ 
					this.current_page_pos = current_pos;
					if (current_pos >= 0)
					{
						show_prev_page = true;
						prev_page_pos = current_pos - bounds.Width;
						show_next_page = false;
					}
					else
					{
						show_prev_page = false;
						next_page_pos = bounds.Width + current_pos;
						show_next_page = true;
					}
					if (Math.Abs(this.vector.X) < 0.00001)
						this.mover.Change(Timeout.Infinite, Timeout.Infinite);
				} 

				Interlocked.Exchange(ref busy, 0);
				raise_invalidated(this, new System.Windows.Forms.InvalidateEventArgs(new System.Drawing.Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height)));
			}	
		}

		/// <summary>
		/// Paint the current Tab page
		/// </summary>
		/// <param name="parent_g">Graphics object <see cref="System.Drawing.Graphics">Graphics</see></param>
		public override void Refresh(Graphics parent_g)
		{
			// The paint is skipped when the parent's clip is empty or a tick holds busy.
			RectangleF clip = parent_g.ClipBounds;

			if (!clip.IsEmpty && Interlocked.CompareExchange(ref busy, 1, 0) == 0)
			{
				if (must_be_prepared)
					PrepareBitmap();

				// clip_region is the part to repaint in parent coordinates, source_rect the same
				// part in local ones: bounds at 10,20 and a clip of 0,0,100,100 give 10,20,90,80
				// and 0,0,90,80.
				RectangleF clip_region = System.Drawing.RectangleF.Intersect(clip, bounds);

				if (!clip_region.IsEmpty)
				{
					RectangleF source_rect = clip_region;
					source_rect.Offset(new PointF(-bounds.X, -bounds.Y));
					if(Pages.Length >0){
					System.Drawing.Drawing2D.GraphicsState child_state =  child_g.Save();
					child_g.SetClip(clip_region);

					// During a move the background comes first. The current page follows, shifted
					// by its offset, resized by inflate_factor and faded by matrix, and then the
					// shown neighbours faded by matrix2; Restore below also undoes the next page's
					// translation.
					if (move_starts || move_ends)
					{
						child_g.DrawImage(this.bmp,0,0);
						if (this.current_page != null)
						{
							child_g.TranslateTransform(this.current_page_pos, 0);
							Rectangle temp = new Rectangle(0,0,(int)bounds.Width, (int)bounds.Height);temp.Inflate(inflate_factor,inflate_factor);
							child_g.DrawImage(this.current_page, temp, 0, 0, bounds.Width, bounds.Height, System.Drawing.GraphicsUnit.Pixel, imgAttr);
							child_g.TranslateTransform(-this.current_page_pos, 0);
						}
						if (this.prev_page != null && show_prev_page)
						{
							child_g.TranslateTransform(this.prev_page_pos, 0);
							Rectangle temp = new Rectangle(0,0,(int)bounds.Width, (int)bounds.Height);temp.Inflate(inflate_factor_prev, inflate_factor_prev);
							child_g.DrawImage(this.prev_page, temp, 0, 0, bounds.Width, bounds.Height, System.Drawing.GraphicsUnit.Pixel, imgAttr2);
							child_g.TranslateTransform(-this.prev_page_pos, 0);	
						}
						if (this.next_page != null && show_next_page)
						{
							child_g.TranslateTransform(this.next_page_pos, 0);
							Rectangle temp = new Rectangle(0,0,(int)bounds.Width, (int)bounds.Height);temp.Inflate(inflate_factor_next, inflate_factor_next);
							child_g.DrawImage(this.next_page, temp, 0, 0, bounds.Width, bounds.Height, System.Drawing.GraphicsUnit.Pixel, imgAttr2);
						}
					}
					else
					{
						// At rest the background is drawn, then the tabs in ClassicFolder, then
						// the current page, each clipped to its own rectangle.
						child_g.DrawImage(this.bmp,0,0);
						
						if (style == MultiPageStyle.ClassicFolder)
						{ 
							RectangleF tab_clip_reg = RectangleF.Intersect(source_rect, tab_clip);
							if (!tab_clip_reg.IsEmpty)
							{
								child_g.SetClip(tab_clip_reg);
								this.tabs.Refresh(child_g);
							}
						}
						RectangleF page_clip_reg = RectangleF.Intersect(source_rect, page_clip);
						if (!page_clip_reg.IsEmpty)
						{
							child_g.SetClip(page_clip_reg);
							Pages[current_page_idx].Page.Refresh(child_g);
						}
					}
					
					// Only the repainted part of child_bmp is copied, with no ImageAttributes
					// applied.
					parent_g.DrawImage(child_bmp, clip_region, source_rect, GraphicsUnit.Pixel);

					child_g.Restore(child_state);
					}else{
						// With no pages, only the background is shown.
						parent_g.DrawImage(this.bmp, clip_region, source_rect, GraphicsUnit.Pixel);
					}
				}
				Interlocked.Exchange(ref busy, 0);
			}
		}

		/// <summary>
		/// Prepare the buffer
		/// </summary>
		public override void PrepareBitmap()
		{
			// Redraws the background and lays out tabs and pages for the current size; rendering
			// the page bitmaps is left to PreparePages. Tabs are placed even in styles that hide
			// them: on the right of a 400-wide control with tabs 20 high, x is 400 - 40 = 360.
			PrepareBackground();

			switch (this.tabs.Position)
			{
				case ClassicTabsPosition.Left :
				{					
					tabs.Location = new PointF(0,0);
				}break;
				case ClassicTabsPosition.Right :
				{
					SizeF offset = tabs.TabSize;	
					tabs.Location = new PointF(bounds.Width - offset.Height*2,0);
				}break;
				case ClassicTabsPosition.Top :
				{
					tabs.Location = new PointF(0,0);
				}break;
				case ClassicTabsPosition.Bottom :
				{
					SizeF offset = tabs.TabSize;	
					tabs.Location = new PointF(0, bounds.Height-offset.Height*2);
				}break;		
			}

			tabs.Size = tab_clip.Size;
			
			if (Pages != null)
			{
				foreach (PageHandler h in Pages)
				{
					// Every page gets the same area; for a BaseControl page, setting Size rebuilds
					// its bitmaps and marks it for preparing.
					h.Page.Location = page_clip.Location;
					h.Page.Size = page_clip.Size;
				}
			}

			must_be_prepared = false;
		}

		/// <summary>
		/// The control is its own enumerator, so its position is shared: a second GetEnumerator, as
		/// in a nested foreach, resets a walk in progress.
		/// </summary>
		public virtual IEnumerator GetEnumerator(){
			Reset();
			return this;
		}

		/// <summary>
		/// Steps through indexes 0 to Length-1; with no pages, the first call returns false.
		/// </summary>
		public virtual bool MoveNext(){
			int idx = this.enumerator_idx;

			if(idx < Pages.Length-1 ){
				enumerator_idx = idx+1;
				return true;
			}else
				return false;
		}

		public virtual void Reset(){
			this.enumerator_idx =-1;
		}

		/// <summary>
		/// Checks the index against the array read into hn, returning null before the first
		/// MoveNext and after the last page.
		/// </summary>
		public virtual Object Current{
			get {

				int i=0;
				PageHandler[] hn = this.Pages;

				i = enumerator_idx;

				if( i >=0 && i < hn.Length)
					return hn[i];

				return null;
			}
		}

		/// <summary>
		/// Releases the page bitmaps and tabs first. The finally block runs base.Dispose even if
		/// that throws, and base.Dispose frees what remains, such as the ImageAttributes.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if(disposing){
				try{
					ReleaseResources();
				}finally{
					base.Dispose(true);
				}
			}else
				base.Dispose(false);
		}
	}
}
