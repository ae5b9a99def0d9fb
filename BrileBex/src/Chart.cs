/*
 * Builds a chart from an XML series node: the constructor asks the data manager's model for the
 * index and series definitions, creates one SeriesOfPoints per series and then applies
 * preferences. SetUserPreferences subscribes the shared handler to every preferences object and
 * assigns Mode, whose setter disposes the current layout and builds a new one: a page per series,
 * one shared layer for Stacked or Merged, or overlaid layers for Superimposed. A change to any
 * subscribed preference reapplies the preferences, redraws the bitmap and raises an invalidation
 * for the whole bounds. PreferencesMenu builds an editor panel from slices filled by the same
 * preference objects.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;
using Parameters;
using ToolInterfaces;


namespace BrileBex {
	internal class Chart: BaseControl	{

		/// <summary>
		/// Copying the delegate into a local first means a handler removed between the null check
		/// and the call cannot cause a NullReferenceException.
		/// </summary>
		protected void raise_ModeChanged(object sender, EventArgs e)
		{
			EventHandler tmp = ModeChanged;
			if (tmp != null) {
				tmp(sender, e);
			}
		}

		private Hashtable layers;	// an Hashtable with a Layer for each SeriesOfPoints
		/// <summary>
		/// Keyed by series name, as GetCurve and the constructor show; layers is keyed by the
		/// SeriesOfPoints object itself.
		/// </summary>
		private Hashtable series;	// an Hashtable with SeriesOfPoints
		private ChartUserPrefs prefs;
		private XmlNode data;
		public XmlNode Series { get { return data; } }
		/// <summary>
		/// DESC attribute of the index definition, used as the default horizontal axis title; it
		/// stays null when no model or no child node was found.
		/// </summary>
		private string idx_desc;

		private Brush bgBrush;
		public Color BackColor { get { return prefs.bgColor; } set { prefs.bgColor = value; } }
		private LayerMode mode;

		/// <summary>
		/// Every assignment rebuilds the whole layout, even with the same value; only the
		/// ModeChanged event depends on an actual change.
		/// </summary>
		public LayerMode Mode {
			get { return mode; }
			set {
				bool changed = value != mode;

				mode = value;
				controls.Clear();

				if (only_layer != null) {
					only_layer.Dispose();
					only_layer = null;
				}

				if (layers != null) {
					foreach (SeriesOfPoints sop in series.Values) {
						if (layers[sop] != null) {
							IDisposable d = layers[sop] as IDisposable;
							if (d != null) d.Dispose();
							layers[sop] = null;
						}
					}
					layers.Clear();
				}

				current_layer = null;
				// Titles are filled only when empty, so titles set by the user survive a rebuild.
				if (String.IsNullOrEmpty(prefs.CommonLayerPrefs.h_axis_prefs.Title)) {
					prefs.CommonLayerPrefs.h_axis_prefs.Title = idx_desc;
				}
				foreach (SeriesOfPoints sop in series.Values) {
					// Cleared for every series because only the Stacked case links series again.
					sop.LowerSeries = null;
					LayerUserPrefs lprefs = (LayerUserPrefs)prefs.LayerPrefs[sop.Name];
					if (lprefs != null) {
						if (String.IsNullOrEmpty(lprefs.h_axis_prefs.Title)) {
							lprefs.h_axis_prefs.Title = idx_desc;
						}
						if (String.IsNullOrEmpty(lprefs.v_axis_prefs.Title)) {
							lprefs.v_axis_prefs.Title = sop.Name;
						}
					}
				}

				// Union with this zero rectangle keeps the origin inside the result: uniting it
				// with (5,5,10,10) gives (0,0,15,15).
				RectangleF max_bb = new RectangleF(0,0,0,0);
				SeriesOfPoints prev = null;
				PointInSeries first = new PointInSeries();	// the earliest first reading: a shared layer starts there
				foreach (SeriesOfPoints sop in series.Values) {
					// A negative distance means this series starts before the current earliest
					// one; series with null Points are skipped, so first.Index stays null when
					// none has points.
					if (sop.Points != null && (first.Index == null || sop.IndexPlotter.GetDistance(first.Index, sop.GetOrigin().Index) < 0))
						first = sop.GetOrigin();
				}
				switch (mode) {
					case LayerMode.Standalone:
						multipage.Location = new PointF(0,0);
						multipage.RemoveAllPages();

						int n = 0;
						foreach(SeriesOfPoints sop in series.Values) {
							RectangleF bb = sop.GetBounds();
							PointInSeries origin = sop.GetOrigin();

							// Standalone gives each series its own Layer and page, named after the
							// series and sized to the multipage page.
							layers[sop] = new Layer(sop.IndexPlotter, sop.ValuePlotter, origin, bb);
							current_layer = (Layer)layers[sop];
							current_layer.Preferences = (LayerUserPrefs)prefs.LayerPrefs[sop.Name];
							
							current_layer.Location = new PointF(0,0);
							current_layer.Size = multipage.PageSize;

							current_layer.AddSeries(sop);

							multipage.AppendPage(sop.Name, current_layer);
							n++;
						}

						if (multipage.Size != bounds.Size) multipage.Size = bounds.Size;
						AddControl(multipage);
						break;

					case LayerMode.Stacked:
						prev = null;
						// Series are pushed in enumeration order and popped later, so the shared
						// layer receives them in reverse order.
						Stack s = new Stack(series.Count);
						foreach(SeriesOfPoints sop in series.Values) {
							// Each series is linked to the one enumerated before it; the first
							// gets null.
							sop.LowerSeries = prev;
							RectangleF bb = sop.GetBounds();
							// Shifting X by the distance from the earliest origin puts all boxes
							// on one index axis: a series starting 10 index units after the
							// earliest one moves 10 to the right.
							if (first.Index != null) bb.X += sop.IndexPlotter.GetDistance(first.Index, sop.GetOrigin().Index);
							max_bb = RectangleF.Union(max_bb, bb);
							prev = sop;
							s.Push(sop);
						}

						// prev is null only when there are no series, and then no layer is
						// created.
						if (prev != null) {
							PointInSeries origin = prev.GetOrigin();
							// The layer takes the last series' origin and plotters but starts at
							// the earliest index found above.
							if (first.Index != null) origin.Index = first.Index;
							only_layer = new Layer(prev.IndexPlotter, prev.ValuePlotter, origin, max_bb);
							only_layer.Preferences = prefs.CommonLayerPrefs;
							only_layer.Location = new PointF(0,0);
							only_layer.Size = this.Size;
							if (s.Count > 0) {
								do {
									SeriesOfPoints sop = (SeriesOfPoints)s.Pop();
									only_layer.AddSeries(sop);
								}while (s.Count > 0);
							}
							AddControl(only_layer);
						}
						break;

					// Same bounding computation as Stacked, but without LowerSeries links, and
					// series are added in enumeration order.
					case LayerMode.Merged:
						foreach (SeriesOfPoints sop in series.Values) {
							RectangleF bb = sop.GetBounds();
							if (first.Index != null) bb.X += sop.IndexPlotter.GetDistance(first.Index, sop.GetOrigin().Index);
							max_bb = RectangleF.Union(max_bb, bb);
							prev = sop;
						}

						if (prev != null) {
							PointInSeries origin = prev.GetOrigin();
							if (first.Index != null) origin.Index = first.Index;
							only_layer = new Layer(prev.IndexPlotter, prev.ValuePlotter, origin, max_bb);
							only_layer.Preferences = prefs.CommonLayerPrefs;
							only_layer.Location = new PointF(0,0);
							only_layer.Size = this.Size;
							foreach (SeriesOfPoints sop in series.Values) {
								only_layer.AddSeries(sop);
							}
							AddControl(only_layer);
						}

						break;

					case LayerMode.Superimposed:
						int c = 0;
						foreach(SeriesOfPoints sop in series.Values) {
							RectangleF bb = sop.GetBounds();
							PointInSeries origin = sop.GetOrigin();

							layers[sop] = new Layer(sop.IndexPlotter, sop.ValuePlotter, origin, bb);
							current_layer = (Layer)layers[sop];
							current_layer.Preferences = (LayerUserPrefs)prefs.LayerPrefs[sop.Name];
							
							// Vertical axes alternate sides so overlaid layers do not cover each
							// other's axis: c = 0 left, 1 right, 2 left.
							AxisAlignment alignment = (c%2!=0)?AxisAlignment.Right:AxisAlignment.Left;
							current_layer.VerticalAxis.Alignment = alignment;
							current_layer.Location = new PointF(0,0);
							// Overlaid layers take the chart bounds, while Standalone pages use
							// the multipage page size.
							current_layer.Size = bounds.Size;

							current_layer.AddSeries(sop);

							AddControl(current_layer);
							c++;
						}
						break;
				}

				if (changed)
					raise_ModeChanged(this, null);
			}
		}

		private MultiPageControl multipage;
		private Layer only_layer;
		private Layer current_layer;

		private SmartRectangle captions;
		private SmartRectangle error_msg;

		/// <summary>
		/// A Hashtable returns null for a missing key, so an unknown name yields null rather than
		/// an exception.
		/// </summary>
		private SeriesOfPoints GetCurve(string AttrName)
		{
			return (SeriesOfPoints) (series[AttrName]);
		}

		SplitContainer prefs_panel;

		/// <summary>
		/// Removes the one shared handler from the chart, point, layer and common preferences;
		/// removing a handler that was never added has no effect.
		/// </summary>
		private void UnsuscribePrefsHandler()
		{
			if (prefs != null) prefs.PreferenceChanged -= prefs_hdl;
			if (series != null) {
				foreach(SeriesOfPoints s in series.Values)
				{
					PointsUserPrefs pup = (PointsUserPrefs)prefs.PointPrefs[s.Name];
					if (pup != null) pup.PreferenceChanged -= prefs_hdl;
				}
			}
			foreach(SeriesOfPoints s in series.Values)
			{
				LayerUserPrefs l_prefs = (LayerUserPrefs)prefs.LayerPrefs[s.Name];
				if (l_prefs != null) l_prefs.PreferenceChanged -= prefs_hdl;
			}
			LayerUserPrefs cprefs = prefs.CommonLayerPrefs;
			if (cprefs != null) cprefs.PreferenceChanged -= prefs_hdl;
		}

		private void slicesControl1_SliceClicked(object sender, Slice s)
		{
			if (prefs_panel != null) {
				// Panel2 is rebuilt on every click with editors for the clicked slice's leaf
				// children only.
				prefs_panel.Panel2.Controls.Clear();
				Slice[] children = s.ChildSlices;
				for(int i=0; i<children.Length; i++)
				{
					Slice child = children[i];
					if (!child.CanBeExpanded) {
						Parameters.IParameter p = (Parameters.IParameter)child.Item;
						if (p != null) {
							Control c = p.FormControl;
							c.Dock = DockStyle.Top;
							// With Top docking, controls added later end up higher, so each label
							// sits above its editor and the title added last sits above
							// everything.
							prefs_panel.Panel2.Controls.Add(c);
							Control lbl = p.BuildLabel("Arial", FontStyle.Bold, 10);
							lbl.Dock = DockStyle.Top;
							prefs_panel.Panel2.Controls.Add(lbl);
						}
					}
				}

				Label title_lbl = new Label();
				title_lbl.Text = s.Text;
				title_lbl.Font = new Font("Arial", 12F, FontStyle.Bold);
				title_lbl.Dock = DockStyle.Top;
				title_lbl.BackColor = Color.Aquamarine;
				prefs_panel.Panel2.Controls.Add(title_lbl);
			}
		}

		/// <summary>
		/// The same delegate instance is used for every subscription and every removal.
		/// </summary>
		private EventHandler prefs_hdl;

		private void PreferenceChangeHandler(object sender, EventArgs e)
		{
			// SetUserPreferences reassigns Mode, so any preference change rebuilds all layers
			// before the bitmap is redrawn.
			SetUserPreferences(prefs);
			PrepareBitmap();
			raise_invalidated(this, new InvalidateEventArgs(
			  new Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height)));
		}

		public Chart(IDataManager man, XmlNode Series)
		{
			// If anything throws, the finally block releases the base control's resources and the
			// exception still propagates; ReleaseResources is not run on that path.
			bool succeeded = false;
			try
			{
				series = new Hashtable();
				layers = new Hashtable();
				prefs = new ChartUserPrefs();
				prefs_hdl = PreferenceChangeHandler;
				multipage = new MultiPageControl();

				// Default 100×100 bounds until a size is assigned.
				bounds.Location = new PointF(0,0);
				bounds.Width = 100;
				bounds.Height = 100;

				captions = new SmartRectangle();
				captions.Transparency = 0.1F;
				captions.Moved += CaptionsHandler;

				error_msg = null;
				if (Series != null)
				{
					data = Series;
					XmlNode firstmatch = Series.FirstChild;
					IDataModel mdl = man.GetModel(Series);
					if (mdl != null && firstmatch != null) {

						XmlNode index_def = mdl.GetIndexDef(Series);
						XmlNodeList series_def = mdl.GetSeriesAttributes(Series);
												
						string idx_name = index_def.Attributes["NAME"].Value;
						idx_desc = index_def.Attributes["DESC"].Value;
						foreach(XmlNode ser_node in series_def) {
							string ser_name = ser_node.Attributes["NAME"].Value;
							// A failing series is skipped without aborting the rest; error_msg is
							// replaced on each failure, so only the last message is shown.
							try {
								SeriesOfPoints sop = new SeriesOfPoints(man, Series, ser_name);
								this.series[ser_name] = sop;
							} catch (Exception e) {
								error_msg = new SmartRectangle();
								error_msg.BackColor = Color.White;
								error_msg.BorderColor = Color.Red;
								SeriesLabel lbl = new SeriesLabel(e.Message);
								lbl.Color = Color.Red;
								error_msg.AddControl(lbl);
								error_msg.PrepareBitmap();
							}
						}
					}

					// Set even when no series were read, in which case idx_desc is still null.
					prefs.CommonLayerPrefs.h_axis_prefs.Title = idx_desc;
				}

				SetUserPreferences(prefs);
				succeeded = true;
			}
			finally
			{
				if (!succeeded)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// Releases subscriptions, child controls, per-series layers and both bitmaps; each
		/// Graphics is disposed only together with its bitmap.
		/// </summary>
		private void ReleaseResources()
		{
			UnsuscribePrefsHandler();
			if (multipage != null) multipage.Dispose();
			if (only_layer != null) only_layer.Dispose();
			if (captions != null) captions.Dispose();
			if (layers != null) {
				foreach(SeriesOfPoints s in series.Values) {
					if (layers[s] != null) {
						IDisposable d = layers[s] as IDisposable;
						if (d != null) d.Dispose();
					}
				}
			}
			if (bmp != null) {
				bmp.Dispose();
				if (g != null) g.Dispose();
				bmp = null;
			}
			if (child_bmp != null) {
				child_bmp.Dispose();
				if (child_g != null) child_g.Dispose();
				child_bmp = null;
			}
			ClearControls();
		}

		public event EventHandler ModeChanged;

		public object GetUserPreferences()
		{
			return prefs;
		}

		public void SetUserPreferences(object prefs)
		{
			// Handlers are removed from the old preferences before switching, so repeated calls do
			// not subscribe twice.
			UnsuscribePrefsHandler();
			this.prefs = (ChartUserPrefs)prefs;
			this.prefs.PreferenceChanged += prefs_hdl;
			multipage.BackgroundColor = this.prefs.bgColor;

			if (series != null)
			{
				foreach(SeriesOfPoints s in series.Values)
				{
					PointsUserPrefs pup = (PointsUserPrefs)this.prefs.PointPrefs[s.Name];
					// Stored point preferences win; otherwise the series' own preferences are
					// recorded, so PointPrefs gets an entry for every series.
					if (pup != null) {
						s.Preferences = pup;
					} else {
						pup = s.Preferences;
						this.prefs.PointPrefs[s.Name] = pup;
					}
					s.Preferences.PreferenceChanged += prefs_hdl;
				}
			}

			// Assigned here so the layers read by the next loop exist; only Standalone and
			// Superimposed fill layers.
			Mode = this.prefs.mode;

			foreach(SeriesOfPoints s in series.Values)
			{
				Layer layer = (Layer)layers[s];
				if (layer != null) {
					LayerUserPrefs l_prefs = (LayerUserPrefs)this.prefs.LayerPrefs[s.Name];
					// Missing layer preferences are taken from the new layer and given the default
					// axis titles before being stored.
					if (l_prefs == null) {
						l_prefs = layer.Preferences;
						l_prefs.h_axis_prefs.Title = idx_desc;
						l_prefs.v_axis_prefs.Title = s.Name;
						this.prefs.LayerPrefs[s.Name] = l_prefs;
					}
					l_prefs.PreferenceChanged += prefs_hdl;
				}
			}
			if (only_layer != null) only_layer.Preferences = this.prefs.CommonLayerPrefs;
			this.prefs.CommonLayerPrefs.PreferenceChanged += prefs_hdl;
		}

		public System.Windows.Forms.Control PreferencesMenu
		{
			// Each access builds a new SplitContainer and replaces prefs_panel, which slice clicks
			// then fill.
			get {
				prefs_panel = new SplitContainer();
				prefs_panel.Orientation = Orientation.Horizontal;
				prefs_panel.Height = (int)Math.Max(bounds.Height, 60.0);
				// Leaves roughly 60 pixels for the editor panel: bounds height 300 gives a
				// splitter at 240.
				prefs_panel.SplitterDistance = (int)Math.Max(bounds.Height-60.0, prefs_panel.Panel1MinSize);
				prefs_panel.Panel2.AutoScroll = true;

				SlicesControl sc = new SlicesControl();
				sc.ShowOnlyExpandable = true;
				Slice pref_content = new Slice("Chart settings");
				pref_content.Item = null;
				sc.Slices[data] = pref_content;
				sc.Dock = DockStyle.Fill;
				sc.SliceClicked += slicesControl1_SliceClicked;
				prefs.FillPreferencesSlice(pref_content);
				// only_layer exists only in Stacked and Merged modes, so those show one common
				// layer entry instead of one per series.
				if (only_layer != null) {
					Slice x = new Slice("Single Layer with all series");
					x.Item = null;
					x.CanBeExpanded = true;
					pref_content.AddChild(x);
					prefs.CommonLayerPrefs.FillPreferencesSlice(x);
				} else {
					foreach(SeriesOfPoints s in series.Values)
					{
						Slice x = new Slice("Layer "+s.Name);
						x.Item = null;
						x.CanBeExpanded = true;
						pref_content.AddChild(x);
						LayerUserPrefs l_prefs = (LayerUserPrefs)prefs.LayerPrefs[s.Name];
						if (l_prefs != null) l_prefs.FillPreferencesSlice(x);
					}
				}
				foreach(SeriesOfPoints s in series.Values)
				{
					Slice c = new Slice("Series "+s.Name);
					c.Item = null;
					c.CanBeExpanded = true;
					pref_content.AddChild(c);
					PointsUserPrefs p_prefs = (PointsUserPrefs)prefs.PointPrefs[s.Name];
					p_prefs.FillPreferencesSlice(c);
				}
				sc.ParentSlice = pref_content;
				prefs_panel.Panel1.Controls.Add(sc);
				// Fills the editor panel for the top slice right away.
				slicesControl1_SliceClicked(null, pref_content);

				return prefs_panel;
			}
		}

		/// <summary>
		/// Forwards the new size to whichever layout the current mode built.
		/// </summary>
		public override SizeF Size {
			set {
				base.Size = value;
				switch (mode) {
					case LayerMode.Standalone:
						multipage.Size = value;
						break;

					case LayerMode.Stacked:
					case LayerMode.Merged:
						if (only_layer != null) {
							only_layer.Size = value;
						}
						break;

					case LayerMode.Superimposed:
						foreach(Layer l in layers.Values) {
							if (l != null) l.Size = value;
						}
						break;
				}
			}
		}

		public override void PrepareBitmap()
		{
			if (!bounds.IsEmpty && series != null)
			{
				multipage.Style = prefs.PageMode;
				// The caption legend is built only in modes where series share one area.
				if (mode != LayerMode.Standalone)
				{
					RectangleF max_caption = new RectangleF(0,0,0,0);
					Font arial = new Font("Arial", 10F);
					captions.ClearControls();
					int y = 4;
					foreach(SeriesOfPoints s in series.Values) {
						SizeF sz = g.MeasureString(s.Name, arial);
						// Adds room for a square swatch as tall as the text plus a 2-pixel gap:
						// text 50×14 gives width 66.
						sz.Width += (float)(sz.Height + 2.0);
						if (max_caption.Width < sz.Width) max_caption.Width = sz.Width;

						Bitmap colour = new Bitmap((int)sz.Height, (int)sz.Height);
						Graphics tmpg = Graphics.FromImage(colour);
						SolidBrush def = new SolidBrush(s.Color);
						tmpg.FillRectangle(def, 0,0, colour.Width, colour.Height);

						SeriesLabel l = new SeriesLabel(colour, s.Name);
						l.Font = arial;

						l.Location = new PointF(4, y);
						l.Size = sz;

						captions.AddControl(l);

						// Rows start at y = 4 and advance by text height + 2, so with 14-pixel
						// text the second row starts at 20; the final y becomes the legend height.
						y += (int)(sz.Height + 2.0);
					}
					max_caption.Height = y;
					if (!max_caption.IsEmpty) {
						// Inflate grows the box by 12 horizontally and 4 vertically on each side
						// and moves its corner by (−12, −4); Offset moves it back, and only the
						// size is used.
						max_caption.Inflate(12,4);
						max_caption.Offset(12,4);
						// Uses the location saved by CaptionsHandler, so a dragged legend stays
						// where it was dropped.
						captions.Location = prefs.captions_loc;
						captions.Size = max_caption.Size;
						AddControl(captions);
					}
				}
				if (error_msg != null) AddControl(error_msg);

				base.PrepareBitmap();

				if (bmp != null) {
					// Vertical gradient from the background colour at the top to white at the
					// bottom, painted on both the main and child graphics after the base bitmap is
					// prepared.
					bgBrush = new LinearGradientBrush(new PointF(0,0), new PointF(0,bounds.Height), prefs.bgColor, Color.White);
					g.FillRectangle(bgBrush, bounds);
					child_g.ResetClip();
					child_g.FillRectangle(bgBrush, bounds);
				} 
			}
		}

		private void CaptionsHandler(object sender, ControlMovedEventArgs e)
		{
			prefs.captions_loc = e.NewLocation;
		}
		
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			// Only explicit disposal releases managed resources; the finally block makes sure base
			// disposal runs even if ReleaseResources throws.
			if (disposing)
			{
				try
				{
					ReleaseResources();
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
			else
			{
				base.Dispose(disposing);
			}
		}

	}
}
