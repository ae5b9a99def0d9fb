/*
 * Holds one yes/no parameter as a bool and shows it either as a checkbox or as a picture that
 * swaps between an "on" and an "off" image. The Value property converts between that bool and the
 * strings "YES" and "NO"; XML definitions, option tables, user clicks and the drawing callback all
 * go through it or through the two click handlers. The Display and LedColor properties, and the
 * "showas" option, call PrepareControl, which picks the control that FormControl returns and loads
 * the matching images from the assembly's "Parameters.Resources". RefreshControl then pushes the
 * bool into both the checkbox and the picture.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Resources;
using System.Reflection;
using System.Xml;

namespace Parameters
{
	/// <summary>
	/// A boolean switch button (checkbox) as a parameter for ParameterManager
	/// </summary>
	/// <example>
	/// <parameter name="RECT_CORNER" type="BOOL">
	///	<option showas="checkbox"/>
	///	<option mandatory="no"/>
	///	<option readonly="no"/>
	/// </parameter>
	/// </example>
	
	public class BooleanInput : BaseParameter
	{
		/// <summary>
		/// The only stored value; "YES" and "NO" are derived from it on each read of Value.
		/// </summary>
		bool state;
		System.Windows.Forms.CheckBox chk;
		PictureBox pic;
		Image img_on, img_off;
		Bitmap small_img_on, small_img_off;
		Bitmap my_bmp;
		/// <summary>
		/// Whichever of chk or pic is currently exposed through FormControl; BitmapMaker compares
		/// against chk to decide whether to draw anything.
		/// </summary>
		Control ctrl;
		/// <summary>
		/// Delegate wrapping BitmapMaker, handed out through DrawHandler so other code can render
		/// this parameter as an image.
		/// </summary>
		BitmapHandler my_hdl;
		BooleanDisplayTypes myDisplay;
		LedColors led_color;
		
		/// <summary>
		/// A BooleanInput constructor
		/// </summary>
		public BooleanInput() : base()
		{
			System.Resources.ResourceManager rm = new ResourceManager("Parameters.Resources",System.Reflection.Assembly.GetExecutingAssembly());
			//
			// the checkbox
			chk = new System.Windows.Forms.CheckBox();
			chk.Dock = DockStyle.Fill;
			chk.Text = "\n\r";
			chk.CheckedChanged += new EventHandler(Check_Handler);
			//
			// the switch
			pic = new PictureBox();
			pic.Height = 48;
			pic.Width = 48;
			pic.BorderStyle = BorderStyle.None;
			pic.BackColor = System.Drawing.Color.Transparent;
			// Only the picture needs a click handler, because a PictureBox has no checked state of
			// its own.
			pic.Click += new EventHandler(Switch_Handler);
			//
			// images
			img_on =(System.Drawing.Image)rm.GetObject("switch_up");
			img_off = (System.Drawing.Image)rm.GetObject("switch_down");
			//
			// default values
			myDisplay = BooleanDisplayTypes.Checkbox;
			led_color = LedColors.Green;
			pic.Image = img_off;
			// The picture's Tag points back to this parameter, while the Tag property further down
			// reads and writes the checkbox's Tag instead.
			pic.Tag = this;
			state = false;
			type_name = "BOOL";
			// Until Display, LedColor or the "showas" option changes it, the checkbox is the
			// exposed control.
			ctrl = chk;
			//
			// act as bitmap extern drawing service
			my_hdl = new BitmapHandler(BitmapMaker);
		}
		
		void Switch_Handler(object sender, EventArgs e)
		{
			// Value is read before the flip, so the event carries the old and the new string, for
			// example "NO" then "YES".
			PreviousValue = Value;
			state = (state) ? false : true;
			Undefined = false;
			// RefreshControl also sets chk.Checked, so when that changes, Check_Handler runs as
			// well and raises a second OnValueChanged.
			RefreshControl();
			raise_OnValueChanged(this, new ParameterValueChangedEventArgs(PreviousValue, Value));
		}
		
		void Check_Handler(object sender, EventArgs e)
		{
			// The checkbox has just flipped, and state may already hold the new value.
			PreviousValue = (chk.Checked) ? "NO" : "YES";
			state  = chk.Checked;
			Undefined = false;
			raise_OnValueChanged(this, new ParameterValueChangedEventArgs(PreviousValue, Value));
		}

		
		/// <summary>
		/// Prepares the control as one of "Switch", "Led", "SwitchWithLed". Used internally for initialisation
		/// </summary>
		void PrepareControl()
		{
			
			// The images and the exposed control change here, then RefreshControl shows the
			// new image for the current state.
			ResourceManager rm = new ResourceManager("Parameters.Resources", Assembly.GetExecutingAssembly());
			switch (myDisplay)
			{
				// In this mode the large switch images are tinted to the LED colour, and the small
				// LED images are what BitmapMaker draws.
				case BooleanDisplayTypes.SwitchWithLed :
					ctrl = pic;
					switch (led_color)
					{
						case LedColors.Green :
							img_on = (Image)rm.GetObject("switch_up_green");
							img_off = (Image)rm.GetObject("switch_down_green");
							small_img_on  = (Bitmap)rm.GetObject("green_on");
							small_img_off  = (Bitmap)rm.GetObject("green_off");
						break;
						case LedColors.Yellow :
							img_on = (Image)rm.GetObject("switch_up_yellow");
							img_off =(Image)rm.GetObject("switch_down_yellow");
							small_img_on  = (Bitmap)rm.GetObject("yellow_on");
							small_img_off  = (Bitmap)rm.GetObject("yellow_off");
						break;
						// Any colour other than Green or Yellow falls back to the red images.
						default :
							img_on = (Image)rm.GetObject("switch_up_red");
							img_off = (Image)rm.GetObject("switch_down_red");
							small_img_on  = (Bitmap)rm.GetObject("red_on");
							small_img_off  = (Bitmap)rm.GetObject("red_off");
						break;
					}
				break;
				case BooleanDisplayTypes.Led :
					ctrl = pic;
					switch (led_color)
					{
						case LedColors.Green :
							img_on = (System.Drawing.Image)rm.GetObject("green_on");
							img_off = (System.Drawing.Image)rm.GetObject("green_off");
							// For a plain LED, the large and small images are the same bitmaps.
							small_img_on  = (Bitmap)img_on;
							small_img_off  =(Bitmap)img_off;
						break;
						case LedColors.Yellow :
							img_on = (System.Drawing.Image)rm.GetObject("yellow_on");
							img_off = (System.Drawing.Image)rm.GetObject("yellow_off");
							small_img_on  = (Bitmap)img_on;
							small_img_off  =(Bitmap)img_off;
						break;
						default :
							img_on = (System.Drawing.Image)rm.GetObject("red_on");
							img_off = (System.Drawing.Image)rm.GetObject("red_off");
							small_img_on  = (Bitmap)img_on;
							small_img_off  =(Bitmap)img_off;
						break;
					}
				break;
				case BooleanDisplayTypes.Switch :
					ctrl = pic;
					img_on = (System.Drawing.Image)rm.GetObject("switch_up");
					img_off = (System.Drawing.Image)rm.GetObject("switch_down");
					// A plain switch still uses the red LED images when BitmapMaker draws it.
					small_img_on  = (Bitmap)rm.GetObject("red_on");
					small_img_off  = (Bitmap)rm.GetObject("red_off");
				break;
				case BooleanDisplayTypes.SlidingSwitch :
					ctrl = pic;
					img_on = (System.Drawing.Image)rm.GetObject("boolean_button_true");
					img_off = (System.Drawing.Image)rm.GetObject("boolean_button_false");
					small_img_on  = (Bitmap)img_on;
					small_img_off  =(Bitmap)img_off;
				break;
				// Checkbox and any other display value keep the images that were loaded earlier
				// and only change the exposed control.
				default :
					ctrl = chk;
				break;
			}
			RefreshControl();
		}
		
		///<inheritdoc/>
		public override Control FormControl { get { return ctrl; } }
		///<inheritdoc/>
		public override string Value
		{
			get
			{
				// There are only two possible results, so readers never see an empty string.
				return (state) ? "YES":"NO";
			}
			set
			{
				PreviousValue = CurrentValue;

				// The comparison ignores case, so "yes" or "Yes" gives true; any other text, such
				// as "TRUE" or "1", and null or empty give false.
				if (!String.IsNullOrEmpty(value)) state = (value.ToUpper() == "YES");
				else state = false;

				// The text is normalised by reading it back, so the input "yes" is stored in
				// CurrentValue as "YES".
				string val = Value;

				CurrentValue = val;
				// Value always yields "YES" or "NO", so this sets Undefined to false.
				Undefined = String.IsNullOrEmpty(val);
				
				// When the new bool differs from the checkbox, setting chk.Checked raises
				// CheckedChanged, and Check_Handler then raises OnValueChanged.
				RefreshControl();
			}
		}
		
		
	
		
		/// <summary>
		/// Gets or sets the way to display the boolean value as one of "Checkbox", "Switch", "Led", "SwitchWithLed"
		/// </summary>
		public BooleanDisplayTypes Display
		{
			get { return myDisplay; }
			// Switching the display reloads the images for the current led_color, so setting
			// LedColor first and Display second also works.
			set { myDisplay = value; PrepareControl(); }
		}
		/// <summary>
		/// Gets or sets the color of the led
		/// </summary>
		public LedColors LedColor
		{
			get { return led_color; }
			set { led_color = value; PrepareControl(); }
		}
		///<inheritdoc/>
		public override DataToolTypes Type { get { return DataToolTypes.CMN_Boolean; } }
		///<inheritdoc/>
		public override bool DisplayOnly
		{
			set 
			{ 
				chk.Enabled = (!value);
				// Both controls are enabled or disabled together; the getter reads only the
				// checkbox.
				pic.Enabled = !value;
			}
			get { return (!chk.Enabled); }
		}
		///<inheritdoc/>
		public override XmlNode XmlDefinition
		{
			set
			{
				myDef = value;
				if (value != null)
				{
					// Attribute names are matched in upper case, and any missing attribute leaves
					// the earlier field value as it was.
					if (value.Attributes["NAME"] != null) myName = value.Attributes["NAME"].Value;
					if (value.Attributes["TYPE"] != null) type_name = value.Attributes["TYPE"].Value;
					if (value.Attributes["OPTIONS"] != null) ParametersManager.SetParameterOptions(this, value.Attributes["OPTIONS"].Value);
					if (value.Attributes["DESC"] != null) myDescr = value.Attributes["DESC"].Value;
					// The default goes through the Value setter, which normalises it to "YES" or
					// "NO" and refreshes the controls.
					if (value.Attributes["DEFAULT_VALUE"] != null) Value = value.Attributes["DEFAULT_VALUE"].Value; 
					if (value.Attributes["HELP"] != null) myHint = value.Attributes["HELP"].Value;
				}
			}
		}
		///<inheritdoc/>
		public override Hashtable Options
		{
			set
			{
				if (value!=null)
				{
					myOptions = value;
                    string t, tmp;
					if (value["mandatory"] != null) 
					{
                        tmp = (string)value["mandatory"];
						// Only the exact lowercase "yes" counts; "Yes" or "no" both give false.
						Mandatory = (tmp == "yes");
					}
					if (value["readonly"] != null) 
					{
                        tmp = (string)value["readonly"];
						DisplayOnly = (tmp == "yes");
					}
					if (value["showas"] != null) 
					{
                        t = (string)value["showas"];
						if (t == "yellowswitch")
						{
							// led_color is still the previous colour during the first
							// PrepareControl; the second call, after the colour is set, loads the
							// images for the new colour.
							myDisplay = BooleanDisplayTypes.SwitchWithLed;
							PrepareControl();
							led_color = LedColors.Yellow;
							PrepareControl();
						}
						else if (t == "greenswitch")
						{
							
							myDisplay = BooleanDisplayTypes.SwitchWithLed;
							PrepareControl();
							led_color = LedColors.Green;
							PrepareControl();
						}
						else if (t == "redswitch")
						{
							myDisplay = BooleanDisplayTypes.SwitchWithLed;
							PrepareControl();
							led_color = LedColors.Red;
							PrepareControl();
						}
						else if (t == "redled")
						{
							myDisplay = BooleanDisplayTypes.Led;
							PrepareControl();
							led_color = LedColors.Red;
							PrepareControl();
						}
						else if (t == "greenled")
						{
							myDisplay = BooleanDisplayTypes.Led;
							PrepareControl();
							led_color = LedColors.Green;
							PrepareControl();
						}
						else if (t == "yellowled")
						{
							myDisplay = BooleanDisplayTypes.Led;
							PrepareControl();
							led_color = LedColors.Yellow;
							PrepareControl();
						}
						else if (t == "switch")
						{
							myDisplay = BooleanDisplayTypes.Switch;
							PrepareControl();
						}
						else if (t == "slider")
						{
							myDisplay = BooleanDisplayTypes.SlidingSwitch;
							PrepareControl();
						}
						else
						{
							// Any "showas" text not listed above, including one with different
							// letter case, falls back to the checkbox.
							myDisplay = BooleanDisplayTypes.Checkbox;
							PrepareControl();
						}
					}
				}
			}
		}
		///<inheritdoc/>
		public override object Tag
		{
			set { chk.Tag = value; }
			get { return chk.Tag; }
		}

		///<inheritdoc/>
		public override string BuildHTMLString()
		{
			// For a parameter named RECT_CORNER that is true, this gives <INPUT TYPE='CHECKBOX'
			// NAME='RECT_CORNER' VALUE='YES'>.
			return String.Format("<INPUT TYPE='CHECKBOX' NAME='{0}' VALUE='{1}'>",
			                     myName, Value);
		}
		///<inheritdoc/>
		public override BitmapHandler DrawHandler { get { return my_hdl; } }
		/// <summary>
		/// Returns a copy of the BooleanInput
		/// </summary>
		public override object Clone()
		{
			BooleanInput c = new BooleanInput();
			// The XML definition is applied first and may set a default value, which the Value
			// assignment below then overwrites with this instance's state.
			c.XmlDefinition = myDef;
			c.DisplayOnly = this.IsReadOnly;
			c.Mandatory = this.Mandatory;
			// Options are reapplied so the copy picks the same display mode and LED colour.
			c.Options = myOptions;
            c.Value = state ? "YES" : "NO";
			c.Undefined = Undefined;

			// The names and texts are copied after XmlDefinition so that they replace whatever the
			// definition set.
			if (myName != null) c.myName = (string) myName.Clone();
			if (myDescr!=null) c.myDescr = (string) myDescr.Clone();
			if (myHint != null) c.myHint = (string) myHint.Clone();
			c.myType = myType;
			c.myMenu = myMenu;
			c.myDef = myDef;
			return c;
		}
		
		
		/// <summary>
		/// Returns null when either size is zero or when the checkbox is the exposed control.
		/// </summary>
		private Image BitmapMaker(string val, int w, int h)
		{
			if ((w != 0) && (h != 0))
			{
				// Drawing also stores val as this parameter's value, which updates the controls
				// and state before the image is chosen.
				Value = val;
				if (ctrl == chk) my_bmp = null;
				else
				{
					Bitmap tmp;
					if (state) tmp = small_img_on;
					else tmp = small_img_off;
					
					
					// The image is fitted to 70% of the target area; for w = h = 40 and a 48×48
					// image, x = y = 28/48 ≈ 0.58.
					float x =  (float) (w*0.7/tmp.Width) ;
					float y =  (float) (h*0.7/tmp.Height);
					
					float c = System.Math.Min(x, y);
					
					// A factor below 1 draws a shrunken copy onto a new w×h bitmap; otherwise the
					// image is returned as is, for example a 16×16 image with w = h = 40 (factor
					// 1.75).
					if (c < 1.0)
					{
						
						my_bmp = new System.Drawing.Bitmap(w,h);
						System.Drawing.Graphics g = Graphics.FromImage(my_bmp);
						g.ScaleTransform(c,c);
						g.DrawImage(tmp, 0,0);
					}
					else
					{
						my_bmp = tmp;
					}
					
				}
				
				return my_bmp;
			}	
			return null;
		}
		
		void RefreshControl()
		{
			// Changing chk.Checked here also triggers Check_Handler whenever the value differs.
			chk.Checked = state;
			if (state) pic.Image = img_on;
			else pic.Image = img_off;
		}
	}
}
