/*
 * Edits a color parameter whose value is kept as "#RRGGBB" text. A full-fill Label shows the color
 * as its background and its text, and clicking it opens a ColorDialog when the parameter is
 * editable. Every path that changes the value goes through the Value setter: the dialog, the XML
 * default, restoring from an item, cloning and drawing a swatch. That setter parses the text to a
 * Color, writes it back through ColorToHTML and picks a readable text color. The two static
 * converters share the hexa digit table.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

namespace Parameters
{
		/// <summary>
		/// CMN_Color parameter class.
		/// </summary>
		public class ColorInput: BaseParameter {

				/// <summary>
				/// The visible control; its BackColor holds the parsed color that Value and
				/// BitmapMaker read back.
				/// </summary>
				Label lbl;
				Panel pnl;

				BitmapHandler my_hdl;            
				

				/// <summary>
				/// Drawing goes through the Value setter, so producing a swatch also replaces this
				/// parameter's current and previous value with val, normalized. A zero width or
				/// height returns null before anything is changed.
				/// </summary>
				Image BitmapMaker(string val, int w, int h)
				{
						if ( (w == 0) || (h == 0) )
								return(null);

						Bitmap res  = new Bitmap(w,h);
						Graphics g = Graphics.FromImage(res);

						Value = val; // Sets the color in the label.

						Color c = lbl.BackColor;

						g.FillRectangle(new SolidBrush(c),0,0,w,h);

						return(res);
				}
            
				/// <summary>
				/// Upper-case hex digits indexed by their value; ColorToHTML writes digits from it,
				/// and HTMLToColor reads a digit's value back from its position.
				/// </summary>
				static byte[] hexa ={
						(byte)'0',(byte)'1',(byte)'2',(byte)'3',
						(byte)'4',(byte)'5',(byte)'6',(byte)'7',
						(byte)'8',(byte)'9',(byte)'A',(byte)'B',
						(byte)'C',(byte)'D',(byte)'E',(byte)'F',
				};

				/// <summary>
				/// Adds the high four bits of the red, green and blue bytes (each 0 to 15) and
				/// reports dark when the total is below 20. The Value setter applies the same test.
				/// </summary>
				static bool IsDark(Color col) {
						int c = col.ToArgb();

						byte	r = (byte)((c >> 20) & 0xF); // Red
						byte	g = (byte)((c >> 12) & 0xF); // Green
						byte  b = (byte)((c >> 4) & 0xF); // Blue

						return(r+g+b<20);

				}

				void ColorFieldClick(object sender, System.EventArgs e) {
						if( ! IsReadOnly ) {
								ColorDialog dlg = new ColorDialog();

								if( DialogResult.OK == dlg.ShowDialog()) {
										Color c = dlg.Color;

										// Value must be set before the event is raised: the setter
										// first moves the old value into PreviousValue, so the
										// event carries both old and new text.
										Value = ColorToHTML(c);

										raise_OnValueChanged(this, new ParameterValueChangedEventArgs(PreviousValue, Value));

								}
						}
				}
            
				/// <summary>
				/// Parameter constructor. 
				/// </summary>
				public ColorInput() {

						lbl  = new Label();
						lbl.Dock = DockStyle.Fill;
						lbl.AutoSize = false;
						lbl.Height = 25;
						// Set directly rather than through Value, so PreviousValue is untouched
						// and the label starts white with its default text color.
						string c = "#FFFFFF";

						CurrentValue = c;
						lbl.Text = c;
						lbl.BackColor = Color.White;
						lbl.TextAlign = ContentAlignment.MiddleCenter;
						lbl.BorderStyle = BorderStyle.FixedSingle;

						lbl.Click += new System.EventHandler(this.ColorFieldClick);

						my_hdl = new BitmapHandler(BitmapMaker);
		
				}

				/// <summary>
				/// Converts a color to an HTML-ready string ("#RRGGBB" format).
				/// </summary>
				/// <param name="col">The color</param>
				/// <returns>"#RRGGBB" format color</returns>
				public static string ColorToHTML(Color col) {
						// Drops the alpha byte and emits six nibbles from high to low. For
						// example, RGB(255,128,0) gives 0xFF8000, digits F,F,8,0,0,0 and
						// "#FF8000".
						int colors = col.ToArgb() &0xFFFFFF;

						byte rHigh = (byte)((colors>>20) &0xF);
						byte rLow = (byte)((colors>>16) &0xF);
						byte gHigh = (byte)((colors>>12) &0xF);
						byte gLow = (byte)((colors>>8) &0xF);
						byte bHigh = (byte)((colors>>4) &0xF);
						byte bLow = (byte)(colors &0xF);

						byte[] res = {(byte)'#', hexa[rHigh], hexa[rLow], hexa[gHigh], hexa[gLow], hexa[bHigh], hexa[bLow]};

						return (new System.Text.ASCIIEncoding().GetString(res, 0, 7));

				}
          
				/// <summary>
				/// Converts a "#RRGGBB" format color to a .NET color.
				/// </summary>
				/// <param name="value">The color</param>
				/// <returns>The color</returns>
				/// <remarks>Global converter function.</remarks>
				public static Color HTMLToColor(string value) {
						if(string.IsNullOrEmpty(value))  
								return(Color.Black);

						byte[] st= new byte[6];
                    
						byte r = 0;
						byte g = 0;
						byte b = 0;

						// Reads the six characters after the first, which is taken to be '#', so
						// the text needs at least seven characters; digits are read in either
						// case. Each pair becomes one byte:
						// "#FF8000" gives 16*15+15 = 255, 16*8+0 = 128 and 0.
						if(6==new System.Text.ASCIIEncoding().GetBytes(value.ToUpper(), 1, 6, st, 0)) {
							r = (byte)((16 * Array.IndexOf<byte>(hexa, st[0])) + Array.IndexOf<byte>(hexa, st[1]));
							g = (byte)((16 * Array.IndexOf<byte>(hexa, st[2])) + Array.IndexOf<byte>(hexa, st[3]));
							b = (byte)((16 * Array.IndexOf<byte>(hexa, st[4])) + Array.IndexOf<byte>(hexa, st[5]));
						}

						return(Color.FromArgb(r, g, b));
				}

				/// <summary>
				/// See IParameter.XmlDefinition
				/// </summary>
				/// <example>
				/// <PARMS>
				///		<PA NAME="RCS_PA_Source_Register" TYPE="REGISTER" DESC="Source register" DEFAULT_VALUE=""/>
				///		<PA NAME="RCS_PA_Reconciliation_Register" TYPE="RECONCILIATION_REGISTER" DESC="Reconciliation register" DEFAULT_VALUE=""/>
				///		<PA NAME="RCS_PA_Dest_Register" TYPE="REGISTER" DESC="Destination register" DEFAULT_VALUE=""/>
				///		<PA NAME="RCS_PA_Polling_Time" TYPE="UINT_100_3600" DESC="Polling time (in seconds)" DEFAULT_VALUE="60"/>
				///		<PA NAME="RCS_PA_Dest_Definition" TYPE="XML_DEFINITION" DESC="Definition file" HELP="Select the definition file that will create the XML.XML" DEFAULT_VALUE=""/>
				///	</PARMS>
				/// </example>
				public override XmlNode XmlDefinition {
						set {
								myDef = value;
								if(value != null) {
										// NAME
										if(value.Attributes["NAME"] != null) { 
												myName = value.Attributes["NAME"].Value;
										}

										// DESCRIPTION 
										if(value.Attributes["DESC"] != null) {
												 myDescr = value.Attributes["DESC"].Value;
										}

										// DEFAULT VALUE
										if(value.Attributes["DEFAULT_VALUE"] != null) {
												 // Passed through the Value setter, so the default is
												 // normalized and also sets PreviousValue.
												 this.Value = value.Attributes["DEFAULT_VALUE"].Value;

										}

										// OPTIONS
										if(value.Attributes["OPTIONS"] != null) {
												ParametersManager.SetParameterOptions(this, value.Attributes["OPTIONS"].Value);
										}

										// TIP OR HELP
										if(value.Attributes["HELP"] != null) {
												myHint = value.Attributes["HELP"].Value;
										}
								}
						}
				}

				/// <summary>
				/// Read-only, strongly typed alias for Type
				/// </summary>
				public override DataToolTypes Type {
						get { return(DataToolTypes.CMN_Color); }
				}

				/// <summary>
				/// The value displayed by this parameter.
				/// </summary>
				/// <remarks>
				/// <para>In HTML format : #RRGGBB.</para>
				/// An empty value, or one shorter than "#RRGGBB", is set to "#FFFFFF"
				/// </remarks>
				public override string Value {
						get {
								return CurrentValue;
						}

						set {

								PreviousValue = CurrentValue;

								// An empty value, or one too short to parse, falls back to white; any
								// other text is parsed and then rewritten by ColorToHTML, so the stored
								// text always has the "#RRGGBB" form.
								if(!string.IsNullOrEmpty(value) && value.Length >= 7) {
										lbl.BackColor = HTMLToColor(value);
								} else  {
										lbl.BackColor = Color.White;
								}

								string newVal = ColorToHTML(lbl.BackColor);

								CurrentValue = newVal;
								lbl.Text = newVal;
								this.Undefined = (CurrentValue == null) || (CurrentValue.Length == 0);

								// Sums the high nibble of each color byte (0 to 45). "#404040"
								// gives 4+4+4 = 12, below 20, so the text turns white; "#FF8000"
								// gives 15+8+0 = 23, so it stays black.
								int argb = lbl.BackColor.ToArgb();
								byte	r = (byte)((argb >> 20) & 0xF); // Red
								byte	g = (byte)((argb >> 12) & 0xF); // Green
								byte  b = (byte)((argb >> 4) & 0xF); // Blue
								if(r+g+b<20)
										lbl.ForeColor = Color.White;
								else
										lbl.ForeColor = Color.Black;

						}
				}

				/// <summary>
				/// The Tag.
				/// </summary>
				public override object Tag {
						get {
								return(lbl.Tag);
						}

						set {
								lbl.Tag = value;
						}
				}
            
				/// <summary>
				/// Links the Form representation of the parameter.
				/// </summary>
				public override System.Windows.Forms.Control FormControl {
						get {
								return(lbl);
						}
				}
            
				/// <summary>
				/// Draws an image representation of the color.
				/// </summary>
				public override BitmapHandler DrawHandler {
						get {
								return my_hdl;
						}

				}
            
				/// <summary>
				/// Builds the HTML input representing this parameter.
				/// </summary>
				/// <returns>The HTML string</returns>
				public override string BuildHTMLString() {
						// The value inserted is the label text, which the Value setter keeps equal
						// to the normalized color.
						return string.Format("<INPUT TYPE='TEXTBOX' NAME='{0}' VALUE='{1}'>",lbl.Name, lbl.Text);
				}

				/// <summary>
				/// Creates a copy of this parameter.
				/// </summary>
				/// <returns>The copy</returns>
				public override object Clone() {
						ColorInput ret = new ColorInput();

						ret.XmlDefinition = myDef;
						ret.DisplayOnly = IsReadOnly;
						ret.Mandatory = Mandatory;
						// Set after XmlDefinition so the copy ends with this parameter's current
						// color rather than the XML default; Undefined after it, which it resets.
						ret.Value = this.Value;
						ret.Undefined = Undefined;

						if(myName != null)
								ret.myName = (string) myName.Clone();

						if(myDescr != null)
								ret.myDescr = (string) myDescr.Clone();

						if(myHint != null)
								ret.myHint = (string) myHint.Clone();

						ret.myType = myType;
						ret.myMenu = myMenu;
						ret.myDef = myDef;

						return(ret);
				}
            
				/// <summary>
				/// Stores the value in the attribute of the item named after this parameter.
				/// </summary>
				/// <param name="item">The item</param>
				public override void SaveValueInItem(XmlNode item) {

						if(item != null) {
								if((item.Attributes != null)) {
										// The attribute is named after the parameter and created
										// on the owner document when absent; an existing one is
										// overwritten.
										XmlAttribute myAttribute = item.Attributes[this.myName];
										if (myAttribute == null)
										{
												myAttribute = item.OwnerDocument.CreateAttribute(myName);
												item.Attributes.Append(myAttribute);
										}

										if(this.Value != null) {
												myAttribute.Value = string.Copy(this.Value);
										} else {
												myAttribute.Value = "";
										}
								}
						}
				}
            
				/// <summary>
				/// Reads the value from the attribute of the item named after this parameter.
				/// </summary>
				/// <param name="item">The item</param>
				public override void RestoreValueFromItem(XmlNode item) {

						// Nothing changes unless the item carries an attribute with this
						// parameter's name; a found value is normalized by the Value setter.
						if(	(item                  != null ) &&
								(item.Attributes       != null ) &&
								(item.Attributes[myName]    != null)) {
								this.Value = item.Attributes[myName].Value;
						}

				}

		}
}
