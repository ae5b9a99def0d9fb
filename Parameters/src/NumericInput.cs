/*
 * Edits one decimal value, which can be shown as a text field, an up-down box, a slider, a rotary
 * button, a hexadecimal field or a linear or circular gauge, all inside one TableLayoutPanel. The
 * value is kept in curVal and bounded by minVal, maxVal and step. Each setter that changes the
 * display or a limit calls RefreshControl, which clears the panel and lays it out again for the
 * current mode. The Value setter parses text, checks it through the up-down box and then updates
 * the field and whichever visual is active. Mouse handlers on the rotary and the gauge work out a
 * new curVal, snap it to the step and report the change. Options from a hashtable or an XML
 * definition set all of this at once, and Clone copies the state into a new instance.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Resources;

namespace Parameters
{
	public class NumericInput : BaseParameter
	{
		private TextBox				fld;
		private TrackBar			bar;
		private NumericUpDown		updw;
		private TableLayoutPanel	pnl;
		private Label				lbl;
		private Label				lbl_min, lbl_max;
		/// <summary>
		/// Background of the rotary picture box, taken from a resource image or drawn as a 48x48
		/// circular gauge by DrawCircularGauge.
		/// </summary>
		private Image				img_bg;
		/// <summary>
		/// Unrotated cursor image. RotateCursor draws a rotated copy into rotary.Image and keeps
		/// this original unchanged.
		/// </summary>
		private Image				img_cursor;
		private PictureBox			rotary;
		private PictureBox			lineargauge;
		private Image				gaugecursor;
		private Image				verticalgaugecursor;
		/// <summary>
		/// Colour stops for the gradient gauge, built by BuildGradient or set to green-to-red by
		/// GradientColors when parsing fails.
		/// </summary>
		private ColorBlend			gaugeblend;
		/// <summary>
		/// Four-stop overlay, white to transparent to black, painted across the thickness of the
		/// gauge to shade it.
		/// </summary>
		private ColorBlend			shadoweffect;
		private Brush				red_pen, normal_pen;
		private Brush				black_pen, white_pen;
		private Font				myFont;

		private BitmapHandler		my_hdl;			// Used to draw into a bitmap

		/// <summary>
		/// Degrees out of the gauge's 270-degree sweep. GenerateBitmap also reads it as a share of
		/// the bar length by dividing by 270.
		/// </summary>
		private float				redzone_angle;	// angle offset for red zone on cursor
		private decimal				redzone_value; // value for red zone on cursor
		private bool				is_horizontal;
		private bool				show_cursor;
		/// <summary>
		/// Pixel height of the middle row that holds a vertical linear gauge.
		/// </summary>
		private int					gauge_height;

		private bool				LimitsOn; //expecting min and max

		private NumericDisplay		myDisplay;
		private NumericButtonType	btn_type;
		private NumericButtonCursor	btn_cursor_type;
		private GaugeType			gauge;
		/// <summary>
		/// Set to false while the Value setter pushes a value into the slider and up-down box, so
		/// that their change handlers do not call Value again or raise a second event.
		/// </summary>
		private bool				userchange;

		private decimal				minVal, maxVal, step;
		private decimal				curVal;
		/// <summary>
		/// Number of decimal places in step, worked out in StepValue and used to round values after
		/// snapping.
		/// </summary>
		private int					precision;
		/// <summary>
		/// Last mouse Y seen during a rotary drag. Each move is measured against it.
		/// </summary>
		private int					previousY;
		/// <summary>
		/// True from mouse down to mouse up on the rotary or the gauge. Drag handling only runs
		/// while it is set.
		/// </summary>
		private bool				rotate;

		// Format info
		//
		public static NumberFormatInfo FormatInfo;
		
		private string gradient_colors;

		/// <summary>
		/// Fixes "." as the decimal separator, so that every Parse and ToString call given
		/// FormatInfo behaves the same whatever the current culture is.
		/// </summary>
		static NumericInput()
		{
			FormatInfo = new NumberFormatInfo();
			FormatInfo.NumberDecimalSeparator = ".";
		}

		/// <summary>
		/// Sets the value from a string, forces horizontal orientation and renders the gauge two
		/// pixels smaller than the requested size in each direction. A zero width or height gives
		/// null, and so does any display other than Gauge.
		/// </summary>
		private Image BitmapMaker(string val, int w, int h)
		{
			if(w != 0 && h != 0)
			{
				Value = val;
				is_horizontal = true;
				return GenerateBitmap(w - 2, h - 2);
			}
			return null;
		}

		/// <summary>
		/// Builds the gauge image in layers: the background (plain, split by the red zone, or
		/// gradient), then the shadow overlay, then the value text, then either the cursor image at
		/// the value's position or a translucent cover over the part past the value. Returns null
		/// unless the display is Gauge. The caller owns the bitmap.
		/// </summary>
		private Image GenerateBitmap(int w, int h)
		{
			if(myDisplay == NumericDisplay.Gauge)
			{
				RectangleF r;

				Bitmap bitmap = new Bitmap(w, h);
				Graphics gr = Graphics.FromImage(bitmap);
				r = new RectangleF(0, 0, w, h);
				
				if(gauge != GaugeType.GradientLinear)
				{
					// Simple Linear Gauge
					if(redzone_angle > 0)
					{
						if(is_horizontal)
						{
							float nw;
							// The red zone angle is turned into a length. Example: range 0..100
							// and red zone 75 give an angle of 202.5, so with width 200, nw = 150.
							// The bar is green from 0 to 150 and red from 150 to 200.
							nw = r.Width * redzone_angle / 270;
							gr.FillRectangle(normal_pen, 0, 0, nw, r.Height);
							gr.FillRectangle(red_pen, nw, 0, r.Width - nw, r.Height);
						}
						else
						{
							float nh;
							nh = r.Height * redzone_angle / 270;
							// When vertical, red fills the top and the bottom nh pixels are green,
							// so higher values sit nearer the top.
							gr.FillRectangle(red_pen, 0, 0, r.Width, r.Height - nh);
							gr.FillRectangle(normal_pen, 0, r.Height - nh, r.Width, r.Height);
						}
					}
					else
					{
						gr.FillRectangle(normal_pen, 0, 0, r.Width, r.Height);
					}
				}
				else
				{
					// Gradient color filling
					Brush gb;
					if(is_horizontal)
					{
						// The green and red given to the constructor are replaced by the stops in
						// gaugeblend.
						LinearGradientBrush lb = new LinearGradientBrush(r, Color.Green, Color.Red, LinearGradientMode.Horizontal);
						lb.InterpolationColors = this.gaugeblend;
						gb = lb;
					}
					else
					{
						LinearGradientBrush lb = new LinearGradientBrush(r, Color.Green, Color.Red, LinearGradientMode.Vertical);
						lb.InterpolationColors = this.gaugeblend;
						gb = lb;
					}
					gr.FillRectangle(gb, r);
					gb.Dispose();
				}

				// Shadow effect
				LinearGradientBrush gsh;
				// The shading runs across the bar's thickness, so it uses a vertical gradient for
				// a horizontal gauge and the other way round.
				if(is_horizontal)
				{
					gsh = new LinearGradientBrush(r, Color.Transparent, Color.Black, LinearGradientMode.Vertical);
				}
				else
				{
					gsh = new LinearGradientBrush(r, Color.Transparent, Color.Black, LinearGradientMode.Horizontal);
				}
				gsh.InterpolationColors = this.shadoweffect;
				gr.FillRectangle(gsh, r);
				gsh.Dispose();
				// The text is drawn twice, white offset by one pixel and then black, so it stands
				// out on any fill.
				gr.DrawString(curVal.ToString(), myFont, white_pen, 3, 2);
				gr.DrawString(curVal.ToString(), myFont, black_pen, 2, 1);
				
				if(show_cursor)
				{
					if(is_horizontal)
					{
						decimal ml;
						ml = maxVal - minVal;
						// The cursor moves over the width minus the cursor width minus 4 pixels.
						// Example: width 200, cursor 10, range 0..100 and value 50 give wd = 186
						// and xp = 93.
						decimal wd = (decimal) (r.Width - gaugecursor.Width - 4);
						int xp = (int) ((curVal - minVal) * wd / ml);
						gr.DrawImage(gaugecursor, xp, 0, gaugecursor.Width, (int) r.Height);
					}
					else
					{
						decimal ml;
						ml = maxVal - minVal;
						decimal he = (decimal) ( r.Height - verticalgaugecursor.Height - 4);
						// Position is measured from maxVal, so the maximum sits at the top (y =
						// 0).
						int yp = (int) ((maxVal - curVal) * he / ml);
						gr.DrawImage(verticalgaugecursor, 0, yp, (int) r.Width, verticalgaugecursor.Height);
					}
				}
				else
				{
					// With no cursor, a white layer at alpha 200 covers the part past the value.
					// Example: width 200, range 0..100 and value 25 cover x from 50 to 200.
					SolidBrush tf = new SolidBrush(Color.FromArgb(200, 255, 255, 255));
					if(is_horizontal)
					{
						decimal ml;
						ml = maxVal - minVal;
						decimal wd = (decimal) (r.Width);
						int xp = (int) ((curVal - minVal) * wd / ml);
						gr.FillRectangle(tf, xp, 0, (int) r.Width - xp, (int) r.Height);
					}
					else
					{
						decimal ml;
						ml = maxVal - minVal;
						decimal he = (decimal) (r.Height);
						// Covers from the top down to height minus yp, leaving the lower, filled
						// part clear.
						int yp = (int) ((curVal - minVal) * he / ml);
						gr.FillRectangle(tf, 0, 0, (int) r.Width, (int) r.Height - yp);
					}
					tf.Dispose();
				}

				gr.Dispose();
				return bitmap;
			}
			return null;
		}

		/// <summary>
		/// Clears the panel's controls and styles, then adds the controls for the current display.
		/// A gauge without limits, or a slider or button without limits, skips the switch or leaves
		/// single_field true and ends as a single field. Field mode also ends there, shown as the
		/// up-down box when limits are on. Hexadecimal and any unhandled display clear
		/// single_field. An unhandled display therefore leaves the panel empty.
		/// </summary>
		private void RefreshControl()
		{
			bool gauge_without_limits = false;
			bool single_field = true;

			if((LimitsOn == false) && (myDisplay == NumericDisplay.Gauge))
			{
				gauge_without_limits = true;
			}

			pnl.Controls.Clear();
			pnl.RowStyles.Clear();
			pnl.ColumnStyles.Clear();

			lbl_max.Text = maxVal.ToString(FormatInfo);
			lbl_min.Text = minVal.ToString(FormatInfo);

			// decimal.ToInt32 truncates fractional limits and throws OverflowException for values
			// outside the int range. The defaults, int.MinValue and int.MaxValue, fit.
			bar.Minimum = decimal.ToInt32(minVal);
			bar.Maximum = decimal.ToInt32(maxVal);
			rotary.BackgroundImage = img_bg;

			// In the read-only state the field loses its border and takes the control colour, and
			// the whole panel is disabled.
			if(DisplayOnly)
			{
				myField.BorderStyle = BorderStyle.None;
				base.myField.BackColor = Color.FromKnownColor(KnownColor.Control);
				pnl.Enabled = false;
			}
			else
			{
				myField.BorderStyle = BorderStyle.FixedSingle;
				base.myField.BackColor = Color.White;
				pnl.Enabled = true;
			}

			if(gauge_without_limits == false)
			{
				switch(this.myDisplay)
				{
					case NumericDisplay.Slider:
					{
						if(LimitsOn)
						{
							pnl.RowCount = 2;
							pnl.ColumnCount = 1;
							// Trackbar in a 30-pixel row, with the field in a 20-pixel row beneath
							// it.
							pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
							pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));

							pnl.Controls.Add(bar, 0, 0);
							
							pnl.Height = 50;

							pnl.Controls.Add(myField, 0, 1);
							single_field = false;
						}
						break;
					}
					case NumericDisplay.Button:
					{
						if(LimitsOn)
						{
							pnl.RowCount = 2;
							// 3x2 grid: the rotary sits in the top of a fixed 54-pixel middle
							// column, the field is below it, and the min and max labels flank the
							// field in the bottom row.
							pnl.ColumnCount = 3;
							pnl.Height = 72;
							pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
							pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 54f));
							pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));

							pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, 52f));
							pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));

							pnl.Controls.Add(rotary, 1, 0);
							pnl.Controls.Add(myField, 1, 1);
							pnl.Controls.Add(lbl_min, 0, 1);
							pnl.Controls.Add(lbl_max, 2, 1);

							// Redraws the cursor at the current value now that the rotary has been
							// placed again.
							RotateCursor();
							single_field = false;
						}
						break;
					}
					case NumericDisplay.Gauge:
					{
						switch(gauge)
						{
							case GaugeType.Circular:
							{
								pnl.RowCount = 2;
								pnl.ColumnCount = 3;
								pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
								pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 54f));
								pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
								pnl.Height = 72;
								pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, 52f));
								pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));

								pnl.Controls.Add(rotary, 1, 0);
								pnl.Controls.Add(myField, 1, 1);
								pnl.Controls.Add(lbl_min, 0, 1);
								pnl.Controls.Add(lbl_max, 2, 1);
								break;
							}
							default:	//Linear or gradient
							{
								// Horizontal linear gauge: the gauge spans the middle 80% column,
								// with the min label, field and max label beneath it.
								if(is_horizontal)
								{
									pnl.RowCount = 2;
									pnl.ColumnCount = 3;
									pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10f));
									pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 80f));
									pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10f));
									pnl.Height = 40;
									pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
									pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));

									pnl.Controls.Add(lineargauge, 1, 0);
									pnl.Controls.Add(lbl_min, 0, 1);
									pnl.Controls.Add(myField, 1, 1);
									pnl.Controls.Add(lbl_max, 2, 1);
								}
								else
								{
									// Vertical linear gauge: a 24-pixel column holds the gauge in
									// a middle row gauge_height pixels tall. The max label is
									// above, the min label below, and the field is beside the
									// gauge.
									pnl.RowCount = 3;
									pnl.ColumnCount = 2;
									pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 24f));
									pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 80f));
									pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
									pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, this.gauge_height));
									pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));

									// The labels are aligned toward the gauge so they sit against
									// its top and bottom ends.
									lbl_max.TextAlign = ContentAlignment.BottomLeft;
									pnl.Controls.Add(lbl_max, 1, 0);
									pnl.Controls.Add(lineargauge, 0, 1);
									lbl_min.TextAlign = ContentAlignment.TopLeft;
									pnl.Controls.Add(lbl_min, 1, 2);
									pnl.Controls.Add(myField, 1, 1);
								}
								break;
							}
						}
						single_field = false;
						break;
					}
					case NumericDisplay.Hexadecimal:
					{
						pnl.RowCount = 1;
						pnl.ColumnCount = 1;
						pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, 25f));
						pnl.Height = 25;
						pnl.Controls.Add(myField, 0, 0);
						single_field = false;
						break;
					}
					// Leaves single_field true, so the block below shows either the field or the
					// up-down box.
					case NumericDisplay.Field:
					{
						break;
					}
					default:
					{
						single_field = false;
						break;
					}
				}
			}

			// Single-row layout. With limits on, the NumericUpDown is shown so min, max and step
			// apply. Otherwise the plain text field is shown.
			if(single_field)
			{
				pnl.RowCount = 1;
				pnl.ColumnCount = 1;
				pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, 25f));
				pnl.Height = 25;
				if(LimitsOn)
					pnl.Controls.Add(updw, 0, 0);
				else
					pnl.Controls.Add(myField, 0, 0);
			}
		}

		/// <summary>
		/// Turns curVal into an angle between -135 and +135 degrees around the middle of the range.
		/// a is the midpoint, and fact = (curVal - a) / (max - a) runs from -1 to 1. Example: range
		/// 0..100 and value 75 give a = 50, den = 50, fact = 0.5 and r = 67.5 degrees. When min is
		/// not below max the angle is 0.
		/// </summary>
		private void RotateCursor()
		{
			decimal deltaangle = 2;
			int angle = 135;
			int angleprecision = 0;

			Bitmap bmp = new Bitmap(img_cursor.Width, img_cursor.Height);

			decimal r;
			if(this.minVal < this.maxVal)
			{
				decimal a;
				decimal den;
				decimal fact;

				a = (this.maxVal + this.minVal) / deltaangle;
				den = this.maxVal - a;
				fact = (curVal - a) / den;
				r = angle * fact;
			}
			else
			{
				r = angleprecision;
			}

			Graphics g = Graphics.FromImage(bmp);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			// Translating, rotating and translating back turns the image about its centre instead
			// of its top-left corner.
			g.TranslateTransform(this.img_cursor.Width * 0.5f, this.img_cursor.Height * 0.5f); 
			g.RotateTransform((float) r);
			g.TranslateTransform(-this.img_cursor.Width * 0.5f, - this.img_cursor.Height * 0.5f);
			g.DrawImage(img_cursor, 0, 0, img_cursor.Width, img_cursor.Height);
			g.Dispose();
			// The new image is swapped in before the old one is disposed, so the picture box never
			// holds a disposed image. The original img_cursor is kept because it is needed for
			// later rotations.
			Image old = rotary.Image;
			rotary.Image = bmp;
			if(old != img_cursor)
				old.Dispose();
		}

		/// <summary>
		/// Splits the text on '|' and builds evenly spaced stops. "a|b|c" gives positions 0, 0.5
		/// and 1. With fewer than two entries gaugeblend is left untouched, and GradientColors then
		/// installs its default. The local float step only counts entries and is used as the array
		/// index.
		/// </summary>
		private void BuildGradient(string t)
		{
			string[] ca;
			int i;
			float step;
			int p;
			int nc;

			ca = t.Split(new char[] { '|' });

			if(ca != null)
			{
				nc = ca.Length;
				if(nc > 1)
				{
					this.gaugeblend = new ColorBlend(nc);
					step = 0;

					for(i=0; i<ca.Length; i++)
					{
						Color cl = (ca[i].Length < 7) ? Color.White : ColorInput.HTMLToColor(ca[i]);	// too short for #RRGGBB: white, as ColorInput shows it
						p = (int) step;
						this.gaugeblend.Colors[p] = cl;
						float fp = step / (ca.Length - 1);
						this.gaugeblend.Positions[p] = fp;
						step++;
					}
				}
			}
		}

		/// <summary>
		/// Draws into img_bg: a 270-degree pie outline starting at 135 degrees, measured clockwise
		/// from the x axis, which leaves the gap at the bottom. Green runs up to the red zone angle
		/// and red fills the rest. A control-coloured disc inset by 10 pixels then leaves a ring 10
		/// pixels wide. img_bg must be a bitmap that Graphics.FromImage can draw on, which is why
		/// callers create a new 48x48 Bitmap first.
		/// </summary>
		private void DrawCircularGauge()
		{
			// Creation du fond
			Graphics dc = Graphics.FromImage(this.img_bg);
			Rectangle rcpie = new Rectangle(0, 0, this.img_bg.Width - 2, this.img_bg.Height - 2);

			dc.SmoothingMode = SmoothingMode.AntiAlias;

			Pen p = new Pen(Color.Black);

			dc.DrawPie(p, rcpie, 135f, 270f);
			float ang;

			if(redzone_angle > 0)
			{
				// Example: angle 202.5 gives green from 135 to 337.5 degrees and red for the
				// remaining 67.5 degrees.
				ang = 270 - redzone_angle;
				dc.FillPie(this.normal_pen, rcpie, 135, redzone_angle);
				dc.FillPie(this.red_pen, rcpie, redzone_angle + 135, ang);
			}
			else
			{
				dc.FillPie(this.normal_pen, rcpie, 135, 270);
			}

			dc.FillPie(new SolidBrush(Color.FromKnownColor(KnownColor.Control)), rcpie.Left + 10, rcpie.Top + 10, rcpie.Width - 20, rcpie.Height - 20, 0, 360);
		}

		#region Linear gauge techniques
		/// <summary>
		/// Turns a pixel offset along the gauge into a value, scaling over the gauge size minus the
		/// cursor size and a 4-pixel gap, then snaps, rounds and clamps it. Example: width 200,
		/// cursor 10, range 0..100 and step 5. v = 100 gives 100 × 100 / 186 = 53.76, which snaps
		/// to 50.
		/// </summary>
		private void ComputeVal(decimal v)
		{
			int gp = 4;
			if(is_horizontal)
			{
				decimal wh = gp;
				decimal hta = this.gaugecursor.Width;
				decimal left = this.lineargauge.Width - hta - wh;
				decimal ml = this.maxVal - this.minVal;
				decimal val = v * ml / left;
				curVal = this.minVal + val;
			}
			else
			{
				decimal wh = gp;
				decimal ht = this.gaugecursor.Height;
				decimal bottom = this.lineargauge.Height - ht - wh;
				decimal ml = this.maxVal - this.minVal;
				decimal val = v * ml / bottom;
				curVal = this.minVal + val;
			}

			// Truncate snaps toward zero, so negative values snap upward: -7 with step 5 becomes
			// -5.
			curVal = decimal.Truncate( curVal / step) * step;
			curVal = decimal.Round(curVal, this.precision);

			if(curVal > this.maxVal)
				curVal = this.maxVal;
			if(curVal < this.minVal)
				curVal = this.minVal;
		}
		#endregion

		#region Event methods
		/// <summary>
		/// Renders the gauge again at the picture box's current size. It is also the SizeChanged
		/// handler. The old background is disposed only after the new one is assigned.
		/// </summary>
		private void BarRenderer(object sender, EventArgs e)
		{
			Image old = lineargauge.BackgroundImage;
			lineargauge.BackgroundImage = GenerateBitmap(lineargauge.Width, lineargauge.Height);
			if(old != null)
				old.Dispose();
		}

		/// <summary>
		/// Focus lets the picture box receive MouseWheel events while the rotary is in use.
		/// </summary>
		private void Rotary_RotateBegins(object sender, MouseEventArgs e)
		{
			rotary.Focus();
			rotate = true;
			previousY = e.Y;
		}

		private void Rotary_Rotates(object sender, MouseEventArgs e)
		{
			if(rotate)
			{
				// One step per pixel of vertical movement. Moving down increases the value because
				// Y grows downward. Example: step 0.5 and 4 pixels down add 2.
				decimal th = (e.Y - previousY) * step;
				decimal p = decimal.Truncate((curVal + th) / step) * step;
				decimal c = decimal.Round(p, this.precision);
				if(c >= this.minVal)
				{
					if(c <= this.maxVal)
						curVal = c;
					else
						curVal = this.maxVal;
				}
				else
				{
					curVal = this.minVal;
				}

				previousY = e.Y;
				// Setting updw.Value raises UpDwnValueChanged. With userchange true, that routes
				// the value through the Value setter and raises OnValueChanged.
				updw.Value = curVal;
				RotateCursor();
			}
		}

		private void Rotary_RotatesWheel(object sender, MouseEventArgs e)
		{
			// Integer division turns the wheel delta into whole notches, one step per notch. A
			// delta smaller than one notch gives 0.
			decimal th = (e.Delta / SystemInformation.MouseWheelScrollDelta) * step;
			decimal p = decimal.Truncate((curVal + th) / step) * step;
			decimal c = decimal.Round(p, this.precision);
			if(c >= this.minVal)
			{
				if(c <= this.maxVal)
					curVal = c;
				else
					curVal = this.maxVal;
			}
			else
			{
				curVal = this.minVal;
			}
			
			updw.Value = curVal;
			RotateCursor();
		}

		private void Rotary_RotateEnds(object sender, MouseEventArgs e)
		{
			rotate = false;
		}

		/// <summary>
		/// Starts a drag and maps the click to a value, measuring vertical gauges from the bottom.
		/// It then redraws, writes the field and raises the change event with the field's earlier
		/// text as the previous value.
		/// </summary>
		private void Gauge_MouseDown(object sender, MouseEventArgs e)
		{
			rotate = true;

			if(is_horizontal)
			{
				ComputeVal(e.X);
			}
			else
			{
				ComputeVal(lineargauge.Height - e.Y);
			}

			BarRenderer(null, null);
			PreviousValue = myField.Text;
			myField.Text = this.curVal.ToString(FormatInfo);
			myField.Refresh();

			Undefined = false;

			string newv = myField.Text;

			CurrentValue = newv;
			raise_OnValueChanged(this, new ParameterValueChangedEventArgs(PreviousValue, newv));
		}

		private void Gauge_MouseMove(object sender, MouseEventArgs e)
		{
			if(rotate)
			{
				if(is_horizontal)
				{
					// Dragging past either end pins the value to min or max. For a vertical gauge,
					// above the top means max.
					if((e.X >= 0) && (e.X <= lineargauge.Width))
					{
						ComputeVal(e.X);
					}
					else
					{
						if(e.X < 0)
							curVal = this.minVal;
						else
							curVal = this.maxVal;
					}
				}
				else
				{
					if((e.Y >= 0) && (e.Y <= lineargauge.Height))
					{
						ComputeVal(lineargauge.Height - e.Y);
					}
					else
					{
						if(e.Y < 0)
							curVal = this.maxVal;
						else
							curVal = this.minVal;
					}
				}

				BarRenderer(null, null);
				PreviousValue = myField.Text;
				myField.Text = this.curVal.ToString(FormatInfo);
				myField.Refresh();

				Undefined = false;
				
				string newv = myField.Text;
				CurrentValue = newv;
				raise_OnValueChanged(this, new ParameterValueChangedEventArgs(PreviousValue, newv));
			}
		}

		private void Gauge_MouseUp(object sender, MouseEventArgs e)
		{
			rotate = false;
		}

		/// <summary>
		/// Values for enter and leave events
		/// </summary>
		private void EnterFld(object sender, EventArgs e)
		{
			myField.BackColor = Color.White;
		}

		/// <summary>
		/// Reacts only to user moves. Updates made by the Value setter run with userchange false.
		/// old is read before Value overwrites CurrentValue.
		/// </summary>
		private void BarValueChanged(object sender, EventArgs e)
		{
			if(userchange == true)
			{
				int v = bar.Value;
				string old = CurrentValue;
				Value = v.ToString(FormatInfo);
				raise_OnValueChanged(this, new ParameterValueChangedEventArgs(old, CurrentValue));
			}
		}

		private void UpDwnValueChanged(object sender, EventArgs e)
		{
			if(userchange == true)
			{
				decimal v = updw.Value;
				string old = CurrentValue;
				Value = v.ToString(FormatInfo);
				raise_OnValueChanged(this, new ParameterValueChangedEventArgs(old, CurrentValue));
			}
		}

		/// <summary>
		/// Runs when the field loses focus. Text that does not parse leaves curVal as it was (see
		/// the Value setter). This handler raises no event itself.
		/// </summary>
		private void FldValueChanged(object sender, EventArgs e)
		{
			Value = myField.Text;
		}
		#endregion

		/// <summary>
		/// Defaults: Field display, step 1, precision 0, range int.MinValue..int.MaxValue with
		/// limits off, a horizontal linear gauge with its cursor shown, height 100 and no red zone.
		/// Every child control is built once here. RefreshControl chooses which ones go into the
		/// panel.
		/// </summary>
		public NumericInput()
		{
			int step_def = 1;
			int min_def = int.MinValue;
			int max_def = int.MaxValue;

			ResourceManager rm = new ResourceManager("Parameters.Resources", Assembly.GetExecutingAssembly());

			LimitsOn	= false;

			show_cursor	= true;
			is_horizontal = true;
			gauge_height	= 100;

			// decimal.MaxValue marks "no red zone", and an angle of 0 turns off red drawing.
			redzone_value	= decimal.MaxValue;
			redzone_angle	= 0.0F;

			type_name = "NUM";
			myDisplay = NumericDisplay.Field;
			step = step_def;
			precision = 0;
			btn_type = NumericButtonType.Normal;
			gauge = GaugeType.Linear;

			minVal = min_def;
			maxVal = max_def;

			my_hdl = new BitmapHandler(BitmapMaker);
			btn_cursor_type = NumericButtonCursor.Dot;

			lbl_min = new Label();
			lbl_min.Dock = DockStyle.Fill;
			lbl_min.TextAlign = ContentAlignment.TopRight;
			lbl_min.Text = minVal.ToString();

			lbl_max = new Label();
			lbl_max.Text = maxVal.ToString();
			lbl_max.Dock = DockStyle.Fill;
			lbl_max.TextAlign = ContentAlignment.TopLeft;

			pnl = new TableLayoutPanel();
			pnl.AutoSize = true;
			pnl.Tag = this;

			lbl = new Label();
			lbl.AutoSize = false;
			lbl.BackColor = Color.FromKnownColor(KnownColor.Window);
			lbl.ForeColor = Color.Black;
			lbl.BorderStyle = BorderStyle.FixedSingle;

			#region Slider InitializeComponent
			bar = new TrackBar();
			bar.Dock	= DockStyle.Fill;
			bar.TickStyle = TickStyle.BottomRight;
			bar.ValueChanged += new EventHandler(BarValueChanged);
			// The slider starts with the full int range. RefreshControl narrows it to the limits.
			bar.Minimum = int.MinValue;
			bar.Maximum = int.MaxValue;
			#endregion

			#region Updw
			updw = new NumericUpDown();
			updw.Dock	= DockStyle.Fill;

			updw.ValueChanged += new EventHandler(UpDwnValueChanged);
			
			updw.Minimum = min_def;
			updw.Maximum = max_def;
			#endregion

			#region Text field
			myField.TextAlign	= HorizontalAlignment.Center;
			myField.Enter += new EventHandler(EnterFld);
			myField.Leave += new EventHandler(FldValueChanged);
			myField.Dock	= DockStyle.Fill;
			#endregion

			#region Rotary
			rotary = new PictureBox();
			rotary.BackColor = Color.Transparent;
			rotary.BorderStyle = BorderStyle.None;
			rotary.AutoSize	= false;
			rotary.Width	= 48;
			rotary.Height	= 48;

			rotary.MouseDown += new MouseEventHandler(Rotary_RotateBegins);
			rotary.MouseUp += new MouseEventHandler(Rotary_RotateEnds);
			rotary.MouseMove += new MouseEventHandler(Rotary_Rotates);
			rotary.MouseWheel += new MouseEventHandler(Rotary_RotatesWheel);
			img_bg = (Image) rm.GetObject("rotary_button_bg");
			rotary.BackgroundImage = img_bg;
			img_cursor = (Image) rm.GetObject("rotary_button_dot");
			rotary.Image = img_cursor;
			previousY = 0;
			rotate = false;
			userchange = true;
			#endregion

			#region Gauge parts
			lineargauge = new PictureBox();
			lineargauge.BackColor = Color.Transparent;
			lineargauge.BorderStyle = BorderStyle.Fixed3D;
			lineargauge.Dock = DockStyle.Fill;
			lineargauge.SizeChanged += new EventHandler(BarRenderer);
			lineargauge.MouseDown += new MouseEventHandler(Gauge_MouseDown);
			lineargauge.MouseUp += new MouseEventHandler(Gauge_MouseUp);
			lineargauge.MouseMove += new MouseEventHandler(Gauge_MouseMove);
			gaugecursor = (Image) rm.GetObject("gauge_cursor");
			verticalgaugecursor	= (Image) rm.GetObject("gauge_cursor_vert");

			shadoweffect = new ColorBlend(4);
			shadoweffect.Colors[0] = Color.White;
			shadoweffect.Colors[1] = Color.Transparent;
			shadoweffect.Colors[2] = Color.Transparent;
			shadoweffect.Colors[3] = Color.Black;
			shadoweffect.Positions[0] = 0.0F;
			shadoweffect.Positions[1] = 0.5F;
			shadoweffect.Positions[2] = 0.7F;
			shadoweffect.Positions[3] = 1.0F;

			red_pen = new SolidBrush(Color.Red);
			normal_pen = new SolidBrush(Color.Green);
			black_pen = new SolidBrush(Color.Black);
			white_pen = new SolidBrush(Color.White);
			
			myFont = new Font(new FontFamily("Arial"), 10f, FontStyle.Bold, GraphicsUnit.Pixel);

			// An empty string splits into a single entry, so BuildGradient leaves gaugeblend null
			// and the setter installs the green-to-red default. This call also does the first
			// RefreshControl.
			GradientColors = "";

			#endregion
		}

		public bool UseLimits
		{
			set
			{
				LimitsOn = value;
				RefreshControl();
			}
			get
			{
				return LimitsOn;
			}
		}

		/// <summary>
		/// Minimal value
		/// </summary>
		public decimal MinValue
		{
			// Raising min above max moves max up with it, so min never exceeds max. Setting either
			// limit turns limits on.
			set
			{
				//We will increase max to prevent minVal always being higher than maxVal
				if(value > this.maxVal)
				{
					this.maxVal = value;
				}

				minVal = value;
				this.LimitsOn = true;

				// Fractional limits are truncated for the slider, so 2.7 becomes 2.
				bar.Minimum = decimal.ToInt32(minVal);
				// Ticks at a tenth of the range, with a minimum of 1. Range 0..100 gives 10. Range
				// 0..5 gives 0, which becomes 1.
				bar.TickFrequency = (bar.Maximum - bar.Minimum) / 10;
				if(bar.TickFrequency < 1)
					bar.TickFrequency = 1;
				updw.Minimum = minVal;

				RefreshControl();
			}
			get
			{
				return minVal;
			}
		}

		/// <summary>
		/// Maximal value
		/// </summary>
		public decimal MaxValue
		{
			set
			{
				//We will descrease min to prevent minVal always being higher than maxVal
				if(value < this.minVal)
				{
					this.minVal = value;
				}

				maxVal = value;
				this.LimitsOn = true;

				bar.Maximum = decimal.ToInt32(maxVal);
				bar.TickFrequency = (bar.Maximum - bar.Minimum) / 10;
				if(bar.TickFrequency < 1) bar.TickFrequency = 1;
				updw.Maximum = maxVal;

				RefreshControl();
			}
			get
			{
				return maxVal;
			}
		}

		/// <summary>
		/// Stepping value
		/// </summary>
		public decimal StepValue
		{
			// Precision is the number of decimal places in the step. The loop divides i by 10
			// until step is a multiple of it. Example: 0.25 % 1 and 0.25 % 0.1 are not 0, but 0.25
			// % 0.01 is, so p = 2. A step of 0 or less keeps the current precision and uses an
			// increment of 1.
			set
			{
				int min_prec = 0, dp = 10, one = 1, two = 2;

				step = value;
				if(step > min_prec)
				{
					updw.Increment = step;
					decimal i = new decimal(1);
					int p = 0;
					while(step % i != 0)
					{
						i = i / dp;
						p++;
					}
					this.precision = p;
				}
				else
				{
					updw.Increment = one;
				}
				// Holding an up-down arrow for 3 seconds doubles the increment, and holding for 10
				// seconds multiplies it by 10.
				updw.Accelerations.Add(new NumericUpDownAcceleration(3, updw.Increment * two));

				updw.Accelerations.Add(new NumericUpDownAcceleration(10, updw.Increment * dp));
				RefreshControl();
			}
			get
			{
				return step;
			}
		}

		/// <summary>
		/// Specify the way used to display the parameter : field, button or scrollbar
		/// </summary>
		public NumericDisplay Display
		{
			set
			{
				myDisplay = value;
				RefreshControl();
			}
			get
			{
				return myDisplay;
			}
		}

		/// <summary>
		/// Choosing Circular draws a new 48x48 background. This setter does not call
		/// RefreshControl, so the layout changes at the next refresh.
		/// </summary>
		public GaugeType GaugeDisplayType
		{
			set
			{
				gauge = value;
				switch(value)
				{
					case GaugeType.Circular:
					{
						this.img_bg = new Bitmap(48, 48);
						DrawCircularGauge();
						break;
					}
				}
			}
			get
			{
				return gauge;
			}
		}

		public System.Windows.Forms.Orientation GaugeOrientation
		{
			set
			{
				is_horizontal = (value == Orientation.Horizontal ? true: false);
				RefreshControl();
			}
			get
			{
				if(is_horizontal)
					return Orientation.Horizontal;
				else
					return Orientation.Vertical;
			}
		}

		public int GaugeHeight
		{
			set
			{
				gauge_height = value;
				RefreshControl();
			}
			get
			{
				return gauge_height;
			}
		}

		public bool GaugeCursorVisible
		{
			set
			{
				show_cursor = value;
				RefreshControl();
			}
			get
			{
				return show_cursor;
			}
		}

		/// <summary>
		/// angle = 270 × (value - min) / (max - min). Example: range 0..100 and value 75 give
		/// 202.5. It is not recalculated when the limits change, so set it after them. Equal limits
		/// (division by zero) or an overflowing product, such as decimal.MaxValue, go to the catch
		/// and clear the red zone.
		/// </summary>
		public decimal GaugeRedZone
		{
			set
			{
				int nm = 270;
				redzone_value = value;
				try
				{
					decimal diff;
					diff = this.maxVal - this.minVal;
					decimal delt = value - this.minVal;
					decimal angle = nm * delt / diff;
					this.redzone_angle = (float) angle;
				}
				catch(Exception)
				{
					redzone_angle = 0.0f;
					redzone_value = decimal.MaxValue;
				}
				if(gauge == GaugeType.Circular)
					DrawCircularGauge();
			}
			get
			{
				return redzone_value;
			}
		}

		/// <summary>
		/// Only img_bg is replaced. The rotary shows it when RefreshControl next assigns its
		/// BackgroundImage.
		/// </summary>
		public NumericButtonType ButtonDisplayType
		{
			set
			{
				ResourceManager rm = new ResourceManager("Parameters.Resources", Assembly.GetExecutingAssembly());
				btn_type = value;
				if(value == NumericButtonType.Metal)
				{
					img_bg = (Image) rm.GetObject("rotary_button_bg_metal");
				}
				else
				{
					img_bg = (Image) rm.GetObject("rotary_button_bg");
				}
			}
			get
			{
				return btn_type;
			}
		}

		/// <summary>
		/// Replaces the cursor image and shows it unrotated. RefreshControl rotates it again when
		/// the display is Button with limits.
		/// </summary>
		public NumericButtonCursor ButtonCursor
		{
			set
			{
				ResourceManager rm = new ResourceManager("Parameters.Resources", Assembly.GetExecutingAssembly());
				btn_cursor_type = value;
				if(value == NumericButtonCursor.Switch)
				{
					img_cursor = (Image) rm.GetObject("rotary_button_cursor");
				}
				else
				{
					img_cursor = (Image) rm.GetObject("rotary_button_dot");
				}
				rotary.Image = img_cursor;
				RefreshControl();
			}
			get
			{
				return btn_cursor_type;
			}
		}

		/// <summary>
		/// gaugeblend is set to null first so that a failed parse can be seen. In that case the
		/// stored string is replaced with the green-to-red default that matches the blend. Example:
		/// a single colour "#FF0000" falls back to the default.
		/// </summary>
		public string GradientColors
		{
			set
			{
				this.gradient_colors = value;
				gaugeblend = null;
				BuildGradient(value);
				if(gaugeblend == null)
				{
					this.gradient_colors = "#00FF00|#FF0000";
					gaugeblend = new ColorBlend(2);
					gaugeblend.Colors[0] = Color.Green;
					gaugeblend.Colors[1] = Color.Red;
					gaugeblend.Positions[0] = 0.0F;
					gaugeblend.Positions[1] = 1.0F;
				}
				RefreshControl();
			}
			get
			{
				return this.gradient_colors;
			}
		}

		/// <summary>
		/// Only sets the read-only flag and disables the panel. Border and colour changes are made
		/// in RefreshControl.
		/// </summary>
		public override bool DisplayOnly
		{
			set
			{
				this.IsReadOnly = value;
				pnl.Enabled = !value;
			}
		}

		/// <summary>
		/// Xml definition, actual parameter values can be specified in the definition.
		/// Otherwise they are setted to default values and must be modified after creation.
		/// 
		/// Recognized fields are : "NAME", "TYPE", "OPTIONS", "DESC", "DEFAULT_VALUE" and "HELP"
		/// </summary>
		public override XmlNode XmlDefinition
		{
			// OPTIONS is applied before DEFAULT_VALUE, so the default is parsed in the final
			// display mode (hexadecimal or decimal) and checked against the limits held by the
			// up-down box.
			set
			{
				myDef = value;
				if(value != null)
				{
					if(value.Attributes["NAME"] != null)
					{
						myName = value.Attributes["NAME"].Value;
					}

					if(value.Attributes["TYPE"] != null)
					{
						type_name = value.Attributes["TYPE"].Value;
					}

					if(value.Attributes["OPTIONS"] != null)
					{
						ParametersManager.SetParameterOptions(this, value.Attributes["OPTIONS"].Value);
					}

					if(value.Attributes["DESC"] != null)
					{
						myDescr = value.Attributes["DESC"].Value;
					}

					if(value.Attributes["DEFAULT_VALUE"] != null)
					{
						Value = value.Attributes["DEFAULT_VALUE"].Value;
					}

					if(value.Attributes["HELP"] != null)
					{
						myHint = value.Attributes["HELP"].Value;
					}
					
					RefreshControl();
				}
			}
		}

		/// <summary>
		/// Keys are applied in a fixed order. mini and maxi come before redzone, because the red
		/// zone angle uses the current limits. mini, maxi and step are parsed with "." and throw
		/// FormatException on bad text.
		/// </summary>
		public override Hashtable Options
		{
			set
			{
				if(value != null)
				{
					decimal dmo;

					myOptions = value;
					if(value["mandatory"] != null)
					{
						string sk = (string) value["mandatory"];
						if(sk == "yes")
							Mandatory = true;
						else
							Mandatory = false;
					}
					if(value["readonly"] != null)
					{
						string sk = (string) value["readonly"];
						if(sk == "yes")
							DisplayOnly = true;
						else
							DisplayOnly = false;
					}
					// Any showas value not listed falls back to the plain field.
					if(value["showas"] != null)
					{
						string sk = (string) value["showas"];
						if(sk == "slider")
						{
							this.myDisplay = NumericDisplay.Slider;
							RefreshControl();
						}
						else if(sk == "hexadecimal")
						{
							this.myDisplay = NumericDisplay.Hexadecimal;
							RefreshControl();
						}
						else if(sk == "button")
						{
							this.myDisplay = NumericDisplay.Button;
							RefreshControl();
							// The button background is chosen after this refresh. The
							// RefreshControl at the end puts it on the rotary.
							this.ButtonDisplayType = NumericButtonType.Normal;
						}
						else if(sk == "metalbutton")
						{
							this.myDisplay = NumericDisplay.Button;
							RefreshControl();
							this.ButtonDisplayType = NumericButtonType.Metal;
						}
						else if(sk == "gauge")
						{
							this.myDisplay = NumericDisplay.Gauge;
							RefreshControl();
						}
						else
						{
							this.myDisplay = NumericDisplay.Field;
							RefreshControl();
						}
					}
					if(value["withcursor"] != null)
					{
						show_cursor = ((string)value["withcursor"]).ToLower() == "yes";
						RefreshControl();
					}

					if(value["orientation"] != null)
					{
						is_horizontal = ((string)value["orientation"]).ToLower() == "horizontal";
						RefreshControl();
					}
					if(value["height"] != null)
					{
						string sk = (string) value["height"];
						try
						{
							// A height that does not parse resets the gauge height to 100.
							this.GaugeHeight = int.Parse(sk);
						}
						catch(Exception)
						{
							gauge_height = 100;
							RefreshControl();
						}
					}
					if(value["gaugetype"] != null)
					{
						string sk = (string) value["gaugetype"];
						if(sk == "circular")
						{
							this.gauge = GaugeType.Circular;
							this.img_bg = new Bitmap(48, 48);
							this.DrawCircularGauge();
						}
						else if(sk == "gradientlinear")
						{
							this.gauge = GaugeType.GradientLinear;
						}
						else
						{
							this.gauge = GaugeType.Linear;
						}
					}
					if(value["cursor"] != null)
					{
						string sk = (string) value["cursor"];
						if(sk == "switch")
							this.ButtonCursor = NumericButtonCursor.Switch;
						else
							this.ButtonCursor = NumericButtonCursor.Dot;
					}
					if(value["mini"] != null)
					{
						string sk = (string) value["mini"];
						dmo = decimal.Parse(sk, FormatInfo);
						this.MinValue = dmo;
					}
					if(value["maxi"] != null)
					{
						string sk = (string) value["maxi"];
						dmo = decimal.Parse(sk, FormatInfo);
						this.MaxValue = dmo;
					}
					if(value["colors"] != null)
					{
						string sk = (string) value["colors"];
						this.GradientColors = sk;
					}
					if(value["redzone"] != null)
					{
						string sk = (string) value["redzone"];
						try
						{
							this.GaugeRedZone = decimal.Parse(sk, FormatInfo);
						}
						catch(FormatException)
						{
							this.GaugeRedZone = decimal.MaxValue;
						}
					}
					if(value["step"] != null)
					{
						string sk = (string) value["step"];
						dmo = decimal.Parse(sk, FormatInfo);
						this.StepValue = dmo;
					}


					RefreshControl();
				}
			}
		}

		public override DataToolTypes Type
		{
			get
			{
				return DataToolTypes.CMN_Numeric;
			}
		}

		/// <summary>
		/// Parses the text: in hexadecimal mode an optional "0x" is stripped and the rest is read
		/// as an int, otherwise it is read as a decimal with ".". Text that does not parse keeps
		/// curVal. The value is then assigned to the up-down box, and one outside its
		/// Minimum..Maximum also keeps curVal, so with limits 0..100 the text "150" changes
		/// nothing. After that the field and the active visual are synced. A null or empty value
		/// marks the parameter undefined.
		/// </summary>
		public override string Value
		{
			set
			{
				decimal g = 0;

				this.PreviousValue = this.CurrentValue;
				if(!string.IsNullOrEmpty(value))
				{
					try
					{
						if(myDisplay == NumericDisplay.Hexadecimal)
						{
							if(value.StartsWith("0x"))
							{
								value = value.Substring(2);
							}
							// Example: "0xFF" gives 255. Eight hex digits with the top bit set,
							// such as "FFFFFFFF", parse to a negative int (-1).
							g = int.Parse(value, NumberStyles.HexNumber);
						}
						else
						{
							g = decimal.Parse(value, FormatInfo);
						}
					}
					catch(FormatException)
					{
						g = this.curVal;
					}
					catch(OverflowException)
					{
						g = this.curVal;
					}

					this.userchange = false;

					try
					{
						updw.Value = g;
					}
					catch(ArgumentOutOfRangeException)
					{
						g = this.curVal;
					}

					this.curVal = g;

					if(this.myDisplay == NumericDisplay.Hexadecimal)
					{
						// The cast truncates any fractional part before hex formatting.
						int val = (int) curVal;
						myField.Text = "0x" + val.ToString("X");
					}
					else
					{
						myField.Text = this.curVal.ToString(FormatInfo);
					}
					this.PreviousValue = myField.Text;

					switch(myDisplay)
					{
						case NumericDisplay.Slider:
						{
							// The cast truncates for the int slider, so 2.7 becomes 2.
							bar.Value = (int) g;
							break;
						}
						case NumericDisplay.Button:
						{
							RotateCursor();
							break;
						}
						case NumericDisplay.Gauge:
						{
							if(gauge != GaugeType.Circular)
							{
								BarRenderer(null, null);
							}
							else
							{
								RotateCursor();
							}
							break;
						}
						default:
						{
							break;
						}
					}
					this.userchange = true;
					Undefined = false;
				}
				else
				{
					myField.Text = value;
					Undefined = true;
				}
				// Taken from the getter, so it is null when undefined, "0x..." in hexadecimal mode
				// and "."-formatted otherwise.
				this.CurrentValue = this.Value;
			}
			get
			{
				if(Undefined)
				{
					return null;
				}
				else if(myDisplay == NumericDisplay.Hexadecimal)
				{
					int val = (int) curVal;
					return "0x" + val.ToString("X");
				}
				else
				{
					return this.curVal.ToString(FormatInfo);
				}
			}
		}

		/// <summary>
		/// Read-only parameters are shown as a plain label copying the field text. Otherwise the
		/// whole panel is returned.
		/// </summary>
		public override Control FormControl
		{
			get
			{
				if(IsReadOnly)
				{
					lbl.Text = myField.Text;
					return lbl;
				}
				else
				{
					return this.pnl;
				}
			}
		}

		public override BitmapHandler DrawHandler
		{
			get
			{
				return my_hdl;
			}
		}

		/// <summary>
		/// Copies the core numbers first so that the XML definition and Value are applied against
		/// them. The instance's current display, cursor, orientation, height, red zone, colours and
		/// gauge type then overwrite whatever the definition set. Limits and step go through their
		/// setters so the slider and up-down box match.
		/// </summary>
		public override object Clone()
		{
			NumericInput n = new NumericInput();

			n.minVal = this.minVal;
			n.maxVal = this.maxVal;
			n.curVal = this.curVal;
			n.step = this.step;

			n.XmlDefinition = this.myDef;
			n.Undefined	= this.Undefined;
			n.DisplayOnly = this.IsReadOnly;
			n.Mandatory = this.Mandatory;
			n.Value = this.myField.Text;
			n.myDisplay = this.myDisplay;
			n.RefreshControl();
			n.show_cursor = this.show_cursor;
			n.RefreshControl();
			n.is_horizontal = this.is_horizontal;
			n.RefreshControl();
			n.gauge_height = this.gauge_height;
			n.RefreshControl();

			// Duplicates the red zone
			n.GaugeRedZone = redzone_value;

			//Duplicates the gradient colors
			n.GradientColors = this.gradient_colors;

			n.gauge = this.gauge;
			switch(this.gauge)
			{
				case GaugeType.Circular:
				{
					n.img_bg = new Bitmap(48, 48);
					n.DrawCircularGauge();
					break;
				}
				default:
				{

					break;
				}
			}
			// UseLimits is restored after MinValue and MaxValue, because those setters always turn
			// limits on.
			n.MinValue = this.minVal;
			n.MaxValue = this.maxVal;
			n.UseLimits = this.LimitsOn;
			n.StepValue = this.step;
			n.ButtonCursor = btn_cursor_type;

			if(myName != null)
				n.myName = (string) myName.Clone();
			if(myDescr != null)
				n.myDescr = (string) myDescr.Clone();
			if(myHint != null)
				n.myHint = (string) myHint.Clone();
			n.myType = this.myType;
			n.myMenu = this.myMenu;
			n.myDef = this.myDef;

			return n;
		}

		/// <summary>
		/// Reads the attribute named after this parameter. If it is missing, the current value is
		/// kept.
		/// </summary>
		public override void RestoreValueFromItem(XmlNode item)
		{
			if(item != null)
			{
				if(item.Attributes != null)
				{
					if(item.Attributes[this.myName] != null)
					{
						Value = item.Attributes[this.myName].Value;
					}
				}
			}
		}
	}
}
