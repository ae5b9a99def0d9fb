using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using ToolInterfaces;
using System.Xml;

namespace BrileBex
{
	public class ChartPanel : Panel
	{
		/// <summary>
		/// The embedded chart
		/// </summary>
		Chart chart;
		BufferedGraphics buf_g;
		IDataManager man;	//The data manager for this chart
		object prof;		//User's preferences
		/// <summary>
		/// Occurs when the user changed the chart's display mode
		/// </summary>
		public event EventHandler ModeChanged;	//To inform subscribers the mode has changed

		/// <summary>
		/// Invalidate only the current rectangle, as opposed to the whole Panel. Gives a real performance gain when
		/// the chart is partially updated (eg scrolling)
		/// </summary>
		void InvalidationHandler(object o, InvalidateEventArgs e)
		{
			this.Invalidate(e.InvalidRect);
		}

		void ModeHandler(object o, EventArgs e)
		{
			raise_ModeChanged(o, null);
		}

		protected void raise_ModeChanged(object sender, EventArgs e)
		{
			EventHandler h=ModeChanged;
			if(h!=null)
				h(sender, e);
		}

		/// <summary>
		/// Applies the stored user preferences to the current series.
		/// </summary>
		void ApplyProfile(object p)	
		{
			XmlNode n=chart.Series;
			Hashtable h=(Hashtable)p;
			string s=n.Attributes["ID"].Value;
			object o=h[s];
			if(o==null)	//the profile isn't stored
			{
				o=chart.GetUserPreferences();
				h[s]=o;
			}
			chart.SetUserPreferences(o);
		}

		protected override void OnResize(EventArgs e)
		{
			if(chart==null)
				return;
			chart.Size=new SizeF(Width, Height);
			chart.PrepareBitmap();
			Refresh();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if(chart==null)
				return;
			buf_g=BufferedGraphicsManager.Current.Allocate(e.Graphics, e.ClipRectangle);
			Graphics g=buf_g.Graphics;
			g.SetClip(e.ClipRectangle);
			chart.Refresh(g);
			buf_g.Render(e.Graphics);
			buf_g.Dispose();
		}
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			//just to be do nothing, to avoid flickering
		}
		protected override void OnMouseClick(MouseEventArgs e)
		{
			if(chart!=null)
				chart.OnMouseClick(e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(chart!=null)
				chart.OnMouseMove(e);
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if(chart!=null)
				chart.OnMouseDown(e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if(chart!=null)
				chart.OnMouseUp(e);
		}
		protected override void OnMouseEnter(EventArgs e)
		{
			if(chart!=null)
				chart.OnMouseEnter(null);
		}
		protected override void OnMouseLeave(EventArgs e)
		{
			if(chart!=null)
				chart.OnMouseLeave(null);
		}

		public ChartPanel(IDataManager m)
		{
			try
			{
				man=m;
			}
			catch
			{
				Dispose(true);
				throw;
			}

		}

		void DisposeChart()
		{
			if(chart!=null)
				chart.Dispose();
		}

		/// <summary>
		/// The XML description of the series to draw
		/// </summary>
		public XmlNode Series
		{
			get
			{
				if(chart!=null)
					return chart.Series;
				return null;
			}
			set
			{
				if(chart!=null)
					chart.Dispose();
				chart=new Chart(man, value);
				chart.Size=new SizeF(Width, Height);
				chart.Invalidated+=new InvalidateEventHandler(InvalidationHandler);	
				chart.ModeChanged+=new EventHandler(ModeHandler);
				if(prof!=null)
					ApplyProfile(prof);
				Invalidate();
			}
		}


		

		/// <summary>
		/// Passes the user preferences for the data series as an object.
		/// Two users accounts may mix up the same series, if the series
		/// contains the same ID attribute.
		/// </summary>
		public object UserProfile
		{
			set
			{
				prof=value;
				if(value!=null)
					if(chart!=null)
						ApplyProfile(value);
			}
		}
		/// <summary>
		/// This menu allows the end-user to customize the display proerties 
		/// of the chart: color scheme, fonts, colors etc.
		/// </summary>
		public Control PreferencesMenu
		{
			get
			{
				if(prof==null)
				{
					return null;
				}
				if(chart!=null)
					return chart.PreferencesMenu;
				return null;
			}
		}

		/// <summary>
		/// The current display preferences of the chart.
		/// </summary>
		public object Preferences
		{
			get
			{
				return chart.GetUserPreferences();
			}
		}
		/// <summary>
		/// Equivalent to <b>Draw</b> in other corraborations, the Image
		/// contains the current state of the Chart. This image can be
		/// resized and drawn on any drawing device.
		/// </summary>
		public Image Image
		{
			get
			{
				if(chart!=null)
				{
					Bitmap b=new Bitmap(Width, Height);
					DrawToBitmap(b, new Rectangle(0, 0, Width, Height));
					return b;
				}
				return null;			}
		}
		public override void Refresh()
		{
			Invalidate();
		}
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions] protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				try
				{
					DisposeChart();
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
