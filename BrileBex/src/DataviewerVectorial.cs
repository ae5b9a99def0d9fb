/*
 * Turns one attribute of a data series into chart shapes. SeriesOfPoints reads ordered items from
 * the data manager, caches them as index/value string pairs, measures their extent with the
 * plotting services, and draws them through one tracer: dots, a gradient-filled curve or gradient
 * bars. Each tracer is driven by StartDrawing, then MoveTo for the first point and DrawTo for the
 * rest. Series link into a chain through LowerSeries and HigherSeries, and a point is lifted by
 * the values of lower series at the same index when they share the same value plotter.
 * PointsUserPrefs holds the colour, tracer choice and point-marker flag as editable, serializable
 * inputs.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Collections;
using System.Runtime.Serialization;
using System.Windows.Forms;

using Parameters;
using ToolInterfaces;

namespace BrileBex
{
	internal class CurveTracer : ITracer
	{
		Graphics		gc		= null;
		/// <summary>
		/// Four corners of the strip under one segment: the previous point, the current point, the
		/// current point dropped to y 0, and the previous point dropped to y 0.
		/// </summary>
		PointF[]		polygon		= null;
		Pen			p		= null;
		LinearGradientBrush	b		= null;
		
		public CurveTracer()
		{
			Color = Color.Red;
		}

		#region ITracer Members

		public virtual Color Color {
			get {
				return p.Color;
			}
			set {
				// Every colour change builds a new 2-pixel pen, but the fill brush is only rebuilt
				// in StartDrawing, so a colour set after StartDrawing changes the line and not the
				// fill.
				this.p = new Pen( value, 2 );
			}
		}

		public virtual TracerIdent ID {
			get {
				return TracerIdent.Curve;
			}
		}

		public virtual void StartDrawing(Graphics g) {
			this.gc = g;
			
			PointF[]	new_pg	= new PointF[4];
			new_pg[0] = new PointF( 0, 0 );
			new_pg[1] = new PointF( 0, 0 );
			new_pg[2] = new PointF( 0, 0 );
			new_pg[3] = new PointF( 0, 0 );
			this.polygon = new_pg;

			// The fill fades from the pen colour at y 0 to transparent at the clip height above
			// it; with an empty clip a one-unit span is used so the two gradient points stay
			// apart.
			if( gc.ClipBounds.IsEmpty ) {
				Color pen_col	= p.Color;
				Color c_temp	= Color.Transparent;
				PointF c_end	= new PointF( 0, -1 );
				PointF c_start	= new PointF( 0, 0 );
				b	= new LinearGradientBrush( c_start, c_end, pen_col, c_temp );
			} else {
				Color c_start	= p.Color;
				Color c_temp	= Color.Transparent;
				PointF c_end	= new PointF( 0, -gc.ClipBounds.Height );
				PointF c_begin	= new PointF( 0, 0 );
				b	= new LinearGradientBrush( c_begin, c_end, c_start, c_temp );
			}
		}

		public virtual void MoveTo(float x, float y) {
			// MoveTo only seeds the left edge of the first strip; nothing is drawn until the next
			// DrawTo.
			polygon[0] = new PointF( x, y );
			polygon[3] = new PointF( x, 0 );
		}

		public virtual void DrawTo(float x, float y) {
			if( polygon!=null ) {
				polygon[1] = new PointF( x, y );
				polygon[2] = new PointF( x, 0 );

				// Filling before drawing the line keeps the 2-pixel stroke on top of the shaded
				// area.
				gc.FillPolygon( b, polygon );

				gc.DrawLine( p, polygon[0], polygon[1] );				
				
				// The current corners become the previous ones, so each segment starts where the
				// last one ended.
				polygon[0] = polygon[1];
				polygon[3] = polygon[2];
			}
		}

		#endregion
	}

	internal class BarTracer : ITracer
	{
		Graphics		gc		= null;
		LinearGradientBrush	b		= null;
		Pen			p		= null;

		int			bar_width	= 10;
		/// <summary>
		/// Right edge of the last bar drawn, used to narrow the next bar so that neighbouring bars
		/// do not overlap.
		/// </summary>
		float			last_bar_right_edge;

		public BarTracer()
		{
			Color = Color.Red;
		}

		#region Properties

		public int Width {
			get {
				return bar_width;
			}
			set {
				bar_width = value;
				// Reassigning the colour rebuilds the gradient brush across the new width.
				this.Color = this.Color;
			}
		}

		#endregion

		#region ITracer Members

		public virtual Color Color {
			get {
				byte r = p.Color.R;
				byte g = p.Color.G;
				byte b = p.Color.B;
				return Color.FromArgb( 255, r, g, b );
			}
			set {
				// Alpha is forced to 255, so bars are opaque whatever colour is passed in.
				this.p = new Pen( Color.FromArgb( 255, value ), 1 );

				Color c_end	= Color.White;
				Color c_start	= p.Color;
				PointF c_max	= new PointF( this.bar_width, 0 );
				PointF c_origin	= new PointF( 0, 0 );
				// The brush runs horizontally over one bar width, from the colour to white;
				// SetSigmaBellShape(0.2f) puts the pure white at one fifth of that span.
				this.b = new LinearGradientBrush( c_origin, c_max, c_start, c_end );
				this.b.SetSigmaBellShape( 0.2f );
			} 
		}

		public virtual TracerIdent ID {
			get {
				return TracerIdent.Bars;
			}
		}

		public virtual void StartDrawing(Graphics g) {
			this.gc = g;
		}

		public virtual void MoveTo(float x, float y) {
			// Starting the edge one full bar width left of zero keeps the first bar at full width
			// unless x lies more than half a bar left of zero.
			this.last_bar_right_edge = -this.bar_width;
			this.DrawTo( x, y );
		}

		public virtual void DrawTo(float x, float y) {
			int width	= this.bar_width;
			Rectangle r	= new Rectangle();
			// Example with width 10: a bar at x 20 spans 15 to 25; a next bar at x 28 would start
			// at 23, so its width becomes (28 - 25) * 2 = 6 and it spans 25 to 31.
			if( x - width/2 < this.last_bar_right_edge ) {
				width = (int)((x-this.last_bar_right_edge)*2);
			}
			
			// width/2 is integer division, so an odd width puts the extra pixel on the right.
			float	left_edge	= width/2;
			// Bars stand on y 0 and reach up (or down) to y, drawn as a rectangle of height |(int)y|.
			r = new Rectangle( (int)(x-left_edge), Math.Min( 0, (int)y ), width, Math.Abs( (int)y ) );

			this.last_bar_right_edge = left_edge+x;

			gc.FillRectangle( b, r );
			gc.DrawRectangle( p, r );
		}

		#endregion
	}
	
	internal class DotTracer : ITracer
	{
		protected float			current_x;
		protected float			current_y;

		protected Graphics		gc;
		protected SolidBrush		b;
		/// <summary>
		/// A 10 by 10 sprite holding the filled dot; DrawTo stamps it offset by 5 on each axis so
		/// that it is centred on the point.
		/// </summary>
		protected Bitmap			dot	= new Bitmap( 10, 10, System.Drawing.Imaging.PixelFormat.Format32bppArgb );
		
		public DotTracer()
		{
			Color = Color.Red;
		}

		#region ITracer Members

		public virtual Color Color
		{
			get {
				return this.b.Color;
			}

    			set {
    				// Changing the colour repaints the ellipse into the same bitmap, filling the
    				// whole bitmap area.
    				Graphics g1 = System.Drawing.Graphics.FromImage( dot );
    				this.b	    = new SolidBrush( value );
    				g1.FillEllipse( this.b, g1.ClipBounds );
    			}
		}

		public virtual TracerIdent ID {
			get {
				return TracerIdent.Dots;
			}
		}

		public virtual void StartDrawing(Graphics g) {
			this.gc	= g;

			this.current_x	= 0;
			this.current_y	= 0;
		}

		/// <summary>
		/// MoveTo only records the position; a dot appears only on DrawTo.
		/// </summary>
		public virtual void MoveTo(float x, float y) {
			this.current_x	= x;
			this.current_y	= y;
		}

		public virtual void DrawTo(float x, float y) {
			this.gc.DrawImage( dot, x-5, y-5 );
		}

		#endregion
	}

	[Serializable]
	internal class PointsUserPrefs : ISerializable
	{
		/// <summary>
		/// Preferences are kept as string-valued inputs: YES/NO for the flag, an HTML colour string
		/// for the colour, and the tracer number as text.
		/// </summary>
		private		BooleanInput	show_pts_select;
		private		ColorInput	pts_color_select;
		private		EnumInput	tracer_select;

		/// <summary>
		/// Sixteen colours; rand.Next(16) yields 0 to 15, so every index drawn lands inside this
		/// array.
		/// </summary>
		public	static		Color[]		DefaultColors = new Color[] {
			Color.Red, Color.Blue, Color.Green, Color.Yellow, Color.Orange, Color.Violet,
			Color.Black, Color.Azure, Color.Cyan, Color.Gold, Color.Silver, Color.DeepPink,
			Color.SteelBlue, Color.Brown, Color.Bisque, Color.Aqua
		};

#region Properties

		public bool		b_show_points {
			get {
				return show_pts_select.Value == "YES";
			}
			set {
				show_pts_select.Value = value ?"YES":"NO";
			}
		}

		public Color		PointsColor {
			get {
				return ColorInput.HTMLToColor( pts_color_select.Value );
			}
			set {
				pts_color_select.Value = ColorInput.ColorToHTML( value );
			}
		}

		public TracerIdent	TracerID {
			get {
				try {
					// The text is parsed with NumericInput.FormatInfo, matching the "0", "1" and
					// "2" entries offered by tracer_select; unparsable text falls back to Dots.
					return (TracerIdent)int.Parse( tracer_select.Value, NumericInput.FormatInfo );
				}
				catch( FormatException fe ) {
					return TracerIdent.Dots;
				}
			}
			set {
				tracer_select.Value = ((int)value).ToString( NumericInput.FormatInfo );
			}
		}
		
#endregion

		public event EventHandler		PreferenceChanged;

		private void ParamValueChangeHandler( object sender, ParameterValueChangedEventArgs e ) {
			// Copying the delegate first keeps it from turning null between the test and the call.
			EventHandler handler = PreferenceChanged;
			if( handler != null ) {
				handler( this, new EventArgs() );
			}
		}

		/// <summary>
		/// Deserialization constructor: each stored value is read separately, so a missing value
		/// falls back on its own default without losing the others.
		/// </summary>
		public PointsUserPrefs( SerializationInfo info, StreamingContext ctx )
		{
			Random		rand	= new Random();
			
			show_pts_select	= new BooleanInput();
			show_pts_select.Description	= "Show curve points";
			pts_color_select	= new ColorInput();
			pts_color_select.Description	= "Curve points color";
			tracer_select		= new EnumInput();
			tracer_select.Description	= "Curve tracer selection";

			tracer_select.AddEnumerateValue( new EnumValue( "0", "Dots" ) );
			tracer_select.AddEnumerateValue( new EnumValue( "1", "Curve" ) );
			tracer_select.AddEnumerateValue( new EnumValue( "2", "Bars" ) );

			try {
				this.b_show_points	= info.GetBoolean( "ShowPoints" );
			} catch( SerializationException se ) {
				show_pts_select.Value	= "NO";
			}
			
			try {
				pts_color_select.Value	= (string)info.GetValue( "PointsColor", typeof(string) );
			} catch( SerializationException se ) {
				// A missing or non-string colour gets a random default colour, as a new preference
				// would.
				pts_color_select.Value	= ColorInput.ColorToHTML( DefaultColors[ rand.Next(16) ] );
			} catch( InvalidCastException ice ) {
				pts_color_select.Value	= ColorInput.ColorToHTML( DefaultColors[ rand.Next(16) ] );
			}

			try {
				this.TracerID		= (TracerIdent)info.GetValue( "Tracer", typeof(TracerIdent) );
			} catch( SerializationException se ) {
				// Without a stored tracer the curve tracer is chosen, matching the "1" (Curve)
				// entry that the parameterless constructor picks.
				this.TracerID		= TracerIdent.Curve;
			}

			// Handlers are attached only after the initial values are set, so loading raises no
			// PreferenceChanged.
			show_pts_select.ValueChanged	+= new ParameterValueChangedEventHandler( this.ParamValueChangeHandler );
			pts_color_select.ValueChanged	+= new ParameterValueChangedEventHandler( this.ParamValueChangeHandler );
			tracer_select.ValueChanged	+= new ParameterValueChangedEventHandler( this.ParamValueChangeHandler );
		}

		public PointsUserPrefs()
		{
			Random		rand	= new Random();
			show_pts_select		= new BooleanInput();
			show_pts_select.Description	= "Show curve points";
			pts_color_select	= new ColorInput();
			pts_color_select.Description	= "Curve points color";
			tracer_select		= new EnumInput();
			tracer_select.Description	= "Curve tracer selection";

			tracer_select.AddEnumerateValue( new EnumValue( "0", "Dots" ) );
			tracer_select.AddEnumerateValue( new EnumValue( "1", "Curve" ) );
			tracer_select.AddEnumerateValue( new EnumValue( "2", "Bars" ) );

			this.show_pts_select.Value	= "NO";
			this.pts_color_select.Value	= ColorInput.ColorToHTML( DefaultColors[ rand.Next(16) ] );
			// A new preference starts with points hidden, a random colour and entry "1", the curve
			// tracer.
			this.tracer_select.Value	= ((int)TracerIdent.Curve).ToString( NumericInput.FormatInfo );

			show_pts_select.ValueChanged	+= new ParameterValueChangedEventHandler( this.ParamValueChangeHandler );
			pts_color_select.ValueChanged	+= new ParameterValueChangedEventHandler( this.ParamValueChangeHandler );
			tracer_select.ValueChanged	+= new ParameterValueChangedEventHandler( this.ParamValueChangeHandler );
		}
		
		#region snippet ISerializable
		public virtual void  GetObjectData(SerializationInfo info, StreamingContext ctx)
		{
			// The tracer is stored as the enum and the flag as a bool, the types the
			// deserialization constructor reads back.
			info.AddValue( "Tracer", this.TracerID );
			info.AddValue( "PointsColor", this.pts_color_select.Value );
			info.AddValue( "ShowPoints", this.show_pts_select.Value == "YES" );
		}
		#endregion
		
		/// <summary>
		/// The child slices hold the same input objects, so edits made through them raise
		/// ValueChanged and therefore PreferenceChanged.
		/// </summary>
		public void FillPreferencesSlice( Slice parent_slice ) {
			Slice show_pts_slice	= new Slice( "Show points" );
			show_pts_slice.Item	= show_pts_select;
			parent_slice.AddChild( show_pts_slice );

			Slice pts_col_slice	= new Slice( "Points color" );
			pts_col_slice.Item	= pts_color_select;
			parent_slice.AddChild( pts_col_slice );

			Slice tracer_slice	= new Slice( "Tracer" );
			tracer_slice.Item	= tracer_select;
			parent_slice.AddChild( tracer_slice );
		}
	}

	[Serializable]
	internal struct PointInSeries
	{
		/// <summary>
		/// Index and value stay as raw attribute strings; the plotting services turn them into
		/// distances.
		/// </summary>
		public string Index;
		public string Value;
		public string[] ExtraValues;

		public PointInSeries( string s1, string s2 )
		{
			this.Index = s1;
			this.Value = s2;
			this.ExtraValues = null;
		}
	}

	internal class SeriesOfPoints
	{
		private ITracer				tracer;
		
		private XmlNode				s;
		private IDataModel			model;
		private IDataManager			man;
		
		private PointsUserPrefs		prefs;
		
		private string				name;
		/// <summary>
		/// attr_name names the attribute read for values on each item node; idx_name names the one
		/// read for indices.
		/// </summary>
		private string				attr_name;
		
		private IPlottingServices	idx_plot;
		private string				idx_name;
		
		private IPlottingServices	val_plot;
		
		private PointInSeries[]		list;
		/// <summary>
		/// list is the lazily built ordered cache; points maps each index string to its point so
		/// that higher series can find the value at the same index when stacking.
		/// </summary>
		private Hashtable			points;

		/// <summary>
		/// Reference point for the bounds and the values' distances: it starts at both plotters' zero,
		/// and its Index is replaced by the first point's index once GetBounds sees data. Points are
		/// drawn from the layer's origin, the earliest first index of the series sharing the layer.
		/// </summary>
		private PointInSeries		origin;

		private RectangleF			bounds		= new RectangleF( 0, 0, 0, 0 );

		private SeriesOfPoints		lower_series;
		private SeriesOfPoints		higher_series;
		
		#region Properties
		
		public PointInSeries[]	Points {
			get {
				if( this.list == null ) {
					// Items come in the manager's order; an item is kept only when it has a
					// non-empty value attribute and an index attribute.
					IEnumerator	i	= man.GetAllItemsOrdered( this.s ).GetEnumerator();
					XmlAttribute	value_att;
					while( i.MoveNext() ) {
						XmlNode		n	= (XmlNode)i.Current;
						value_att		= n.Attributes[this.attr_name];
						if( value_att != null ) {
							string	val	= value_att.Value;
							XmlAttribute	idx_att		= n.Attributes[this.idx_name];
							if( idx_att != null && !string.IsNullOrEmpty( val ) ) {
								string		idx	= idx_att.Value;
								if( this.list == null ) {
									this.list	= new PointInSeries[1];
								} else {
									// The array grows by one per kept item, so list order follows
									// item order.
									Array.Resize<PointInSeries>( ref this.list, this.list.Length + 1 );
								}
								PointInSeries lpoint	= new PointInSeries();
								lpoint.Index		= idx;
								lpoint.Value		= val;

								this.list[this.list.Length - 1]	= lpoint;
								// A repeated index keeps both entries in list but only the later
								// one in points.
								this.points[idx]		= lpoint;
							}
						}
					}
				}

				// With no usable items list stays null, so each read scans the items again.
				return this.list;
			}
		}

		public PointInSeries[]	RefreshedPoints {
			get {
				// Force ReQualification of the 'list' member
				if( this.list != null ) {
					this.list	= null;
				}
				// Clearing both caches makes Points rebuild them from the current items.
				this.list		= null;
				this.points.Clear();

				return this.Points;
			}
		}

		public Color			Color {
			get {
				return this.prefs.PointsColor;
			}
			set {
				this.prefs.PointsColor	= value;
			}
		}
		
		public bool			ShowPoints {
			get {
				return this.prefs.b_show_points;
			}
			set {
				this.prefs.b_show_points = value;
			}
		}

		public ITracer			Tracer {
			get {
				return tracer;
			}
			set {
				tracer			= value;
				// The tracer's ID is written back so that the saved preferences name the tracer in
				// use.
				this.prefs.TracerID	= value.ID;
			}
		}

		public PointsUserPrefs	Preferences {
			get {
				return this.prefs;
			}
			set {
				this.prefs	= value;
				// A new preference object brings its own tracer; an ID outside the three cases
				// leaves the current tracer in place.
				switch( value.TracerID ) {
					case TracerIdent.Dots :
						this.tracer	= new DotTracer();
						break;
					case TracerIdent.Curve :
						this.tracer	= new CurveTracer();
						break;
					case TracerIdent.Bars :
						this.tracer	= new BarTracer();
						break;
				}
			}
		}
		
		public string			Name {
			get {
				return this.name;
			}
			set {
				this.name	= value;
			}
		}

		public IPlottingServices	IndexPlotter {
			get {
				return this.idx_plot;
			}
		}
		
		public IPlottingServices	ValuePlotter {
			get {
				return this.val_plot;
			}
		}

		public SeriesOfPoints		LowerSeries {
			get {
				return lower_series;
			}
			set {
				this.lower_series	= value;
				// The back link is written to the field, not the property, so linking does not
				// recurse; either setter leaves the new pair pointing at each other.
				if( value != null && value.higher_series != this ) {
					value.higher_series	= this;
				}
			}
		}

		public SeriesOfPoints		HigherSeries {
			get {
				return higher_series;
			}
			set {
				this.higher_series	= value;
				if( value != null && value.lower_series != this ) {
					value.lower_series	= this;
				}
			}
		}
		
#endregion

		public SeriesOfPoints( IDataManager m, XmlNode Series, string attr )
		{
			this.s		= Series;
			this.attr_name	= attr;

			this.man	= m;
			this.model	= m.GetModel( Series );

			this.points	= new Hashtable();
			
			if( Series != null ) {
				XmlNode index		= this.model.GetIndexDef( Series );
				if( index != null ) {
					this.idx_plot   = ParametersManager.GetPlottingServices( index );
					this.idx_name	= index.Attributes["NAME"].Value;
				}

				XmlNode attribute	= this.model.GetAttributeDef( Series, attr );
				if( attribute != null ) {
					this.val_plot   = ParametersManager.GetPlottingServices( attribute );
					this.name	= attribute.Attributes["DESC"].Value;
				}
			}

			// A series needs plotters for both its index and its value; without either one the
			// constructor throws.
			if( this.idx_plot == null ) {
				throw new Exception( "The data '" + this.idx_name + "' can't be plotted on a chart" );
			}

			IPlottingServices ps	= this.val_plot;
			if( ps == null ) {
				throw new Exception( "The data '" + this.name + "' can't be plotted on a chart" );
			}
			string		zero		= ps.GetZero();

			PointInSeries _origin		= new PointInSeries();
			_origin.Index			= this.idx_plot.GetZero();
			_origin.Value			= zero;
			this.origin			= _origin;
			

			// Bounds are measured before any LowerSeries link exists, so no stacking is included;
			// calling GetBounds again after linking adds it.
			this.GetBounds();

			// The default preference selects the curve tracer through the Preferences setter, so
			// tracer is set only from this point on.
			this.Preferences	= new PointsUserPrefs();
		}

		public RectangleF	GetBounds()
		{
			PointInSeries[]	ip	= this.Points;
			
			if( ip != null && ip.Length > 0 ) {
				// Index distances are measured from the first point, so the first point sits at x
				// 0.
				this.origin.Index		= ip[0].Index;

				int			i;
				int			j		= 0;
				int			n		= ip.Length;
				for( i = 0; i < n; i++ ) {
					PointInSeries p	= ip[i];
					// j equals i + 1, so Width is set once, on the last point, as the distance
					// from the first index to the last.
					j = j + 1;
					if( j == n ) {
						this.bounds.Width	= this.idx_plot.GetDistance( this.origin.Index, p.Index );
					}

					SeriesOfPoints	next	= this.lower_series;
					float		offset	= 0;
					// Stacking walks every lower series; only those that share the same value
					// plotter object and hold this index add their value. Example: lower values 4
					// and 2 at this index plus the series' own 3 give an offset of 9.
					while( next != null ) {
						IPlottingServices ps1	= next.val_plot;
						IPlottingServices ps2	= this.val_plot;
					
						if( ps1 == ps2 ) {
						
							string idx	= p.Index;
							if( next.points.ContainsKey( idx ) ) {
								PointInSeries ips	= (PointInSeries)next.points[idx];
								offset	+= ps2.GetDistance( this.origin.Value, ips.Value );
							}

						}					
						next		= next.lower_series;
					}

					offset	+= this.val_plot.GetDistance( this.origin.Value, p.Value );
					// Example from empty bounds: offsets 3 and then 9 set Height to 3 and then 9,
					// with Y staying at 0.
					if( offset > this.bounds.Height + this.bounds.Y ) {
						this.bounds.Height = offset - this.bounds.Y;
					}
					if( offset < this.bounds.Y ) {
						this.bounds.Height	+= this.bounds.Y - offset;
						this.bounds.Y		= offset;
					}
				}
			}

			return bounds;
		}

		public void		DrawInto( Layer l )
		{
			Graphics		g	= l.Graphics;
			DotTracer		marker_tracer	= null;
			if( g != null ) {
				// Point markers get a separate dot tracer, drawn over the main one.
				if( prefs.b_show_points ) {
					marker_tracer	= new DotTracer();
				}
				
				// Nothing is drawn when bounds is empty; a single point gives a Width of 0, so it
				// is skipped as well.
				if( this.Points != null && !bounds.IsEmpty ) {
					// The colour is reapplied from the preferences on every draw, so colour
					// changes show on the next paint.
					tracer.Color		= prefs.PointsColor;
					tracer.StartDrawing( g );

					if( marker_tracer != null ) {
						marker_tracer.StartDrawing( g );
						marker_tracer.Color	= prefs.PointsColor;
					}

					bool		first_draw	= true;
					// Bar width follows the layer on every draw; the cast relies on the Bars ID
					// belonging to BarTracer.
					if( tracer.ID == TracerIdent.Bars ) {
						((BarTracer)tracer).Width	= (int)l.GetBarWidth();
					}
					foreach( PointInSeries p in this.Points ) {
						string	idx		= p.Index;
						float x_px		= idx_plot.GetDistance( l.Origin.Index, idx );
						SeriesOfPoints	next	= lower_series;
					
						float offset_px		= 0;
						// Stacking uses the same rule as GetBounds, so drawn heights agree with
						// the measured bounds.
						while( next != null ) {
							IPlottingServices ps1	= next.val_plot;
							IPlottingServices ps2	= val_plot;
							if( ps1 == ps2 && next.points.ContainsKey( idx ) ) {
									PointInSeries ips	= (PointInSeries)next.points[idx];
									offset_px		+= ps2.GetDistance( origin.Value, ips.Value );
							}
						
							next			= next.lower_series;
						}

						offset_px			+= val_plot.GetDistance( origin.Value, p.Value );
						
						RectangleF	layer_bounds	= l.Bounds;
						// Layer distances are scaled to pixels by clip size over layer size.
						// Example: clip width 400, layer width 100 and distance 25 give x 100.
						double 		relat_pos_x	= g.ClipBounds.Width * x_px;
						x_px		= (float)(relat_pos_x / layer_bounds.Width);
						double		relat_pos_y	= Math.Abs( g.ClipBounds.Height ) * offset_px;	// under the layer's flip, Mono gives the clip a negative height
						offset_px		= (float)(relat_pos_y / layer_bounds.Height);

						// The first point only positions the tracer; every later point draws from
						// the previous one.
						if( first_draw ) {
							tracer.MoveTo( x_px, offset_px );
							first_draw		= false;
						} else {
							tracer.DrawTo( x_px, offset_px );
						}
					
						// Markers are stamped at every point, the first one included.
						if( marker_tracer != null ) {
							marker_tracer.DrawTo( x_px, offset_px );
						}
					}
				}
			}
		}

		public PointInSeries	GetOrigin()
		{
			// The struct is returned by value, so changing the copy leaves the series' origin
			// unchanged.
			return this.origin;
		}

		public PointInSeries	GetPointAt( string idx )
		{
			// A missing index gives null from the Hashtable, and unboxing that null into the
			// struct throws a NullReferenceException.
			return (PointInSeries)this.points[idx];
		}
	}
}
