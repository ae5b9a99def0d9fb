using System;
using System.Xml;
using System.Windows.Forms; 
using System.Drawing;
using System.Collections;
using System.IO;
using Parameters;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.ComponentModel; 
using System.Resources;

namespace Parameters{  
	///	<summary> A parameter for Bitmap type. Embeds a textual User interface to change the 
	/// setttings and a grahical interface to show what bitmap is. 
	///	</summary> 
	/// <remarks> 
	///	Parameter name <value>CMN_Bitmap</value><br/> Contains the name of the parameter ("DataTool type" in the technical documentation)<br/>
	///	Overriden: <see cref="Type"/> <br/> Overriden: <see cref="FormControl"/>
	/// </remarks>
	/// <example> 
	/// In this example, a parameter object of <see cref="Parameters.BitmapInput"/> type is created.
	///  <code> Parameters.BitmapInput p = new Parameters.BitmapInput()
	///	 p.Description = "Type or select a filename";
	///	 p.DisplayOnly = false;
	///	 p.Mandatory   = true;
	///	 p.Value       = "c:\\mydocs\\file1.bmp"; 
	///	 p.Tip         = "select a file name. Should be a .bmp filename"; </code>
	/// </example> 
	[Serializable()] public class BitmapInput : BaseParameter
	{
		///<summary>Default extension</summary>
		private string myDefExt; 		
		///<summary>Used to open a file</summary>
		[NonSerialized] private FileDialog dlg; 		
		///<summary>Is the file to write ?</summary>
		private bool ForOut;		 		
		///<summary>Embeds the text and buttons</summary>
		[NonSerialized] private TableLayoutPanel pnl; 	
		///<summary>Button to open a dialog</summary>
		[NonSerialized] private Button btnBrowse; 		
		///<summary>Button to open a viewer</summary>
		[NonSerialized] private Button btnDisplay; 		
		///<summary>The bitmap is shown here</summary>
		[NonSerialized] private PictureBox pic;			
		
		#region events 
		///<summary>Searches for a filename</summary>
		private void BrowseClick(Object sender,EventArgs e) 
		{
			if(File.Exists(Value))
				dlg.FileName = Value;
			else if (Directory.Exists(Value))
				dlg.InitialDirectory = Value;
			
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				Value = dlg.FileName; 
				if (!ForOut) 
					pic.ImageLocation = dlg.FileName;
				raise_OnValueChanged(this,new ParameterValueChangedEventArgs(PreviousValue,CurrentValue)); 
			}
		}
		
		///<summary> shows the image in a new form </summary>
		private void DisplayClick(Object sender,EventArgs e)
		{
			if (pic.Image != null)
			{
				BitmapDisplayForm s = new BitmapDisplayForm();
				s.Bitmap = pic.Image;
				s.Show();	
			}
		}
		
		///<summary> is called in the Leave event of the myField control </summary>
		private void FieldChanged(Object sender, EventArgs e)
		{
			if (!ForOut) 
					pic.ImageLocation = Value;
		}

		#endregion events
		/// <summary>Constructor</summary>
		public BitmapInput():base()
		{
			ResourceManager rm;
			rm = new ResourceManager("Parameters.Resources",Assembly.GetExecutingAssembly());
			EventHandler d = new EventHandler(DisplayClick); 
			int xoff; 

			type_name = "CMN_Bitmap"; 

			pnl = new TableLayoutPanel(); 
			pnl.ColumnCount = 2; 
			pnl.RowCount    = 3; 
			pnl.RowStyles.Add(new RowStyle(SizeType.Absolute,30)); 
			pnl.RowStyles.Add(new RowStyle(SizeType.Absolute,30)); 
			pnl.RowStyles.Add(new RowStyle(SizeType.AutoSize)); 
			pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,90)); 
			pnl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize)); 
			pnl.Padding = new Padding(1); 

			pic = new PictureBox(); 
			pic.SizeMode = PictureBoxSizeMode.Zoom; 
			pic.AutoSize = false; 
			pic.Width  = 300; 
			pic.Height = 300; 
			pic.BorderStyle = BorderStyle.FixedSingle;
			pic.BackColor = Color.White; 
			pic.ErrorImage = (Image) rm.GetObject("nothing");
			pic.InitialImage = pic.ErrorImage; 
			pic.SizeMode = PictureBoxSizeMode.Zoom; 

			pic.DoubleClick += d;

			pnl.AutoSize = true; 
			pnl.Controls.Add(pic,0,1); 
			pnl.SetRowSpan(pic,2); 

			myField.Location = new Point(0,0);
			myField.Dock  = DockStyle.Fill; 
			myField.Leave += new EventHandler(FieldChanged);  

			xoff = (myField.Width - pic.Width)/2; 
			pic.Left = myField.Left + xoff; 

			dlg = new OpenFileDialog();

			dlg.Filter = "Bitmap (*.bmp;*.jpg;*.gif;*.png;*.tiff;*.wmf)|*.bmp;*.jpg;*.gif;*.png;*.tiff;*.wmf|All Files (*.*)|*.*"; 
			dlg.FileName = ""; 
			myDefExt = "jpg"; 
			ForOut = false; 
			
			btnBrowse = new Button(); 
			btnBrowse.Text  = "...";
			btnBrowse.Click += new EventHandler(BrowseClick); 
			btnBrowse.Width = 30; 

			btnDisplay = new Button(); 
			btnDisplay.Image = (Image) rm.GetObject("preview"); 
			btnDisplay.Click += d; 
			btnDisplay.Width = 30; 

			pnl.Controls.Add(myField,0,0); 
			pnl.Controls.Add(btnBrowse,1,0); 
			pnl.Controls.Add(btnDisplay,1,1); 

			

			
		}

		/// <summary>Sets the options.</summary>
		///	<value>
		/// possible options are :
		/// <list> 
		/// <item> mandatory (values yes|no): verifies that the parameter is defined (i.e. if a value is set) </item>
		/// <item> readonly (values yes|no): indicates that the parameter can not be modified </item>
		/// <item> filters (value the allowed filters) </item> 
		///	<item> extension (values allowed filters): the extension to add to the filename for output files </item>
		///	<item> bgcolor (HTML color string) the background color </item>
		///	<item> bordercolor (HTML color string) the border color. If not defined, there will be no border </item>
		///	<item> width (int value) the width (in pixels) of the bitmap </item> 
		///	<item> height (int value) the width (in pixels) of the bitmap </item>
		///	</list>
		///	</value>
		public override Hashtable Options
		{
			set
			{
				if (value != null)
				{
					if (value["mandatory"] != null ) 
					{
						String opt = (String) value["mandatory"];
						Mandatory = (opt == "yes"); 
					}

					String opt2;
					if (value["readonly"] != null ) 
					{
						opt2 = (String) value["readonly"];
						DisplayOnly = (opt2 == "yes"); 
					}

					if (value["foroutput"] != null)
						ForOutput = ((String) value["foroutput"] == "yes");

					if (value["filters"] != null)
						dlg.Filter = (String) value["filters"];  


					if (value["extension"] != null)
					{
						dlg.DefaultExt = (String) value["extension"]; 
						myDefExt = dlg.DefaultExt; 
					}	

					String w,h; 
					w = (String) value["width"]; 
					h = (String) value["height"]; 

					if(w != null) 
						pic.Width = Int32.Parse(w); 
					if (h != null)
						pic.Height = Int32.Parse(h);

					if (value["bgcolor"] != null) 
					{
						try 
						{
							pic.BackColor = ColorInput.HTMLToColor((String) value["bgcolor"]); 

						}
						catch( System.ArgumentException  ) 
						{	
							pic.BackColor = Color.Transparent; 
						}						
					}

					if (value["bordercolor"] != null) 
					{
						try
						{
							pic.BorderStyle = BorderStyle.FixedSingle; 
							pic.ForeColor = ColorInput.HTMLToColor((String)value["bordercolor"]);
									
						}
						catch(System.ArgumentException)
						{
							pic.BorderStyle = BorderStyle.None; 
						}
					}

				}
			}
		}

		/// <summary> Sets the attribute definition.</summary>
		///	<value>
		/// Relevant tags are : 
		///	<list>
		///	<item> DESC : the description. </item> 
		///	<item> TYPE : The data type ("DataTool type"). Must be defined before OPTIONS </item> 
		///	<item> NAME: Must be the first tag read. </item> 
		///	<item> HELP : The help for this attribute </item> 
		///	<item> OPTIONS : Optional specific options </item> 
		///	<item> DEFAULT_VALUE : The value after start-up or after clear</item>
		///	</list>
		///	</value>
		public override XmlNode XmlDefinition
		{
			set
			{
				myDef = value; 
				if (value != null)
				{
					if (value.Attributes["NAME"] != null)
						myName = value.Attributes["NAME"].Value; 
					if (value.Attributes["TYPE"] != null)
						type_name = value.Attributes["TYPE"].Value; 

					if (value.Attributes["OPTIONS"] != null)
						ParametersManager.SetParameterOptions(this,value.Attributes["OPTIONS"].Value); 
					
					if (value.Attributes["DEFAULT_VALUE"] != null)
						Value = value.Attributes["DEFAULT_VALUE"].Value;
					if(value.Attributes["DESC"] != null)
					{
						String desc = value.Attributes["DESC"].Value; 
						myDescr = desc; 
						dlg.Title = desc; 

					}
					if (value.Attributes["HELP"] != null)
						myHint = value.Attributes["HELP"].Value; 
						
				}
			}
		}
		
		/// <summary>Gets the DataTool type of this object (overriden).</summary>
		public override DataToolTypes Type
		{
			get
			{
				return DataToolTypes.CMN_Bitmap; 
			}
		}
		/// <summary> Gets or Sets the value of the parameter </summary>
		///	<value> 
		///	if for output is set, the value will be written to the text box, relative to the working directory <br/>
		///	but the value will be read as an absolute path value 
		///	</value>
		public override string Value
		{
			get
			{
				return FileInput.RelativeToAbsolutePath(myField.Text);
			}
			
			set
			{
				PreviousValue = myField.Text; 
				myField.Text = FileInput.AbsoluteToRelativePath(value); 

				if (!ForOut) 
					pic.ImageLocation = value;  
				Undefined = string.IsNullOrEmpty(value);
				CurrentValue = Value;  
			}
		}
		/// <summary>Sets the tool tip for this parameter.</summary>
		///	<value>The tool tip is shown when the user hove the mouse over each of the three widgets</value>
		public override ToolTip Tip
		{
			set
			{
				if (value != null)
				{
					value.SetToolTip(btnBrowse as Control,
							"Open a dialog box to select a file");  
					value.SetToolTip(btnDisplay as Control,
					 "Open a viewer for the bitmap to zoom in/out in it"); 
					value.SetToolTip(pic as Control,
							"Double-click to open a viewer for the bitmap to zoom in/out in it"); 

				}
			}
		}
		
		/// <summary>Returns the top widget of the displayed interface.</summary>
		///	<value>In this constructor, returns a layout control</value>
		public override Control FormControl 
		{
			get 
			{
				return pnl; 
			}			
		}

		/// <summary>Sets the widgets to read only. The browse button is disabled</summary>
		///	<value>
		/// if set to true, the myField widget becomes read only. <br/> 
		/// If it is false, it becomes editable. 
		///	</value>
		/// <inheritdoc/>		
		public override bool DisplayOnly
		{
			set
			{
				myField.Enabled = !value; 
				btnBrowse.Enabled = !value; 
				IsReadOnly = value; 
			}
		}
		/// <summary> Returns true if the user wants a preview of the bitmap (shows a <c>pictureBox</c> widget) </summary>
		public bool ShowPreview
		{
			get
			{
				return pic.Visible; 
			}
			set
			{
				pic.Visible = value; 
			}
		}

		/// <summary> The size of the preview window </summary>
		///	<value> 
		/// If the image is larger than this size, it will be resized. <br/>
		///	Do not use very large sizes ! 
		///	</value>
		public Size PreviewSize
		{
			get 
			{
				return pic.Size; 
			}
			set
			{
				pic.Size = value; 
			}
		}
		/// <summary> The image as the user wants ot see it. </summary>
		///
		public Image Preview
		{
			get
			{
				return pic.Image;
			}
			set
			{
				pic.Image = value; 
			}
		}
		/// <summary> Whether the parameter is ment to be a file to read or a file to write</summary>
		///	<value> When checked, the control opens a <see cref="SaveFileDialog"/> window and the preview only shows after the processing</value>
		public bool ForOutput
		{
			get
			{
				//default is false; 
				return ForOut; 
			}
			set
			{ 
				if (dlg != null)
					dlg.Dispose(); 
				ForOut = value; 
				if (value) 
				{ 
					dlg = new SaveFileDialog(); 
				} else { 
					dlg = new OpenFileDialog(); 
				}
				dlg.Title = myDescr; 
				dlg.Filter = "Bitmap (*.bmp;*.jpg;*.gif;*.png;*.tiff;*.wmf)|*.bmp;*.jpg;*.gif;*.png;*.tiff;*.wmf|All Files (*.*)|*.*"; 
				dlg.FileName = this.Value; 
				dlg.DefaultExt = myDefExt; 
			}
		}

		/// <summary> Default extension </summary>
		///	<value>The default extension to add to a file name if the user forgets to add it. </value>
		public string DefaultExtension
		{
			get
			{
				return myDefExt; 
			}
			set
			{
				myDefExt = value; 
				dlg.DefaultExt = value; 
			}
		}
		 
		/// <summary>Creates a dublicate of this object (overriden).</summary>
		///	<remarks> The attributes, type, value, are all copied. The title and help have their own instance (they are deeply copied). 
		/// An event added with OnValueChanged is not copied, though. </remarks>
		///	<returns> 
		///	<inheritdoc/> 
		/// This parameter in particular returns a BitmapInput object
		///	</returns>
		public override Object Clone() 
		{
			BitmapInput p = new BitmapInput();
			
			p.XmlDefinition = myDef; 
			
			p.DisplayOnly = IsReadOnly;
			p.Mandatory = Mandatory; 
			p.Value = Value;
			p.Undefined = Undefined; 
			p.myDefExt = this.myDefExt; 
			if (p.ForOut != this.ForOut) 
				p.ForOutput = this.ForOut; 
			
			String newName,newDescr,newHint; 
			 
			//dup the attributes
			newName = myName; 
			if (newName != null)
				p.myName = (String) newName.Clone(); 
			
			
			newDescr = myDescr; 
			if( newDescr != null) 
				p.myDescr = (String) newDescr.Clone(); 
			
			newHint  = myHint;  
			if (newHint != null ) 
				p.myHint = (String) newHint.Clone(); 
			
			p.myType = myType;    

			p.myMenu = myMenu; 
			
			p.myDef  = this.myDef; 
		
			// never dup event handlers ! 
			
			return p; 
		} 

		/// <summary>Saves this parameter.</summary>
		///	<param name="item"> The item is the XML_tool_desc node </param>
		///	<example>
		/// Saves the parameter ``par'' in the test.xml file  
		/// <code> 
		///	ParametersManager.SaveParameters(par as BaseParameter,"test.xml");
		/// </code>
		/// </example>
		public override void SaveValueInItem(XmlNode item)
		{
			XmlAttribute att; 
			if (item != null && item.Attributes != null)
			{
				att = item.Attributes[myName]; 
				if (att == null) 
				{
					att = item.OwnerDocument.CreateAttribute(myName);
					item.Attributes.Append(att); 
				}
				
				if (Value != null)
					att.Value = String.Copy(myField.Text ) ; 
				else
					 att.Value = "";
			}

		}
		
		/// <summary>Restore the value from the specified tool element node (overrides <see cref="Parameters.BaseParameter.RestoreValueFromItem" />).</summary>
		///	<param name="item"> The configuration tool element node.</param>
		///	<example> 
		/// Restore the value of the parameter "par" from the test.xml file. 
		/// <code> bool restored = ParametersManager.RestoreParameters(par as BaseParameter,"test.xml"); </code>
		/// </example>
		///	<seealso cref="Parameters.BaseParameter.SaveValueInItem" />
		public override void RestoreValueFromItem(XmlNode item)
		{
			if ((item != null) && (item.Attributes != null) && (item.Attributes[myName] != null))
			{
				myField.Text = item.Attributes[myName].Value;
				PreviousValue = myField.Text; 
				Undefined = string.IsNullOrEmpty(myField.Text);
			}
		}
		
		/// <summary>Returns the ImageFormat that fits f_name extension </summary> 
		///	<returns> 
		/// <c>png</c> by default. <c>jpeg</c> if extension is "jpg" or "JPG", <c>tiff</c> if extension is "tiff" or "TIFF", <c>bmp</c> if extension is "bmp" or "BMP", and same with <c>gif</c> and <c>wmf</c>.
		///	</returns> 
		/// <param name="f_name"> The full name of the file</param> 
		/// <seealso cref="System.Drawing.Imaging.ImageFormat" />
		public static System.Drawing.Imaging.ImageFormat GetImageFormatWithExtension( string f_name)
		{
			if ( !String.IsNullOrEmpty(f_name))
			{
				String ext; 
				String[] tokens; 
				tokens = f_name.Split(new char[1] {'.'});
				if (tokens != null) 
				{
					int n = tokens.Length; 
					if (n > 0)
					{
						ext = tokens[n-1]; 
						ext = ext.ToLower(); 
						if (ext == "jpg")  
							return System.Drawing.Imaging.ImageFormat.Jpeg; 
						if (ext == "tiff") 
							return System.Drawing.Imaging.ImageFormat.Tiff; 
						if (ext == "bmp") 
							return System.Drawing.Imaging.ImageFormat.Bmp; 
						if (ext == "gif") 
							return System.Drawing.Imaging.ImageFormat.Gif; 
						if (ext == "wmf") 
							return System.Drawing.Imaging.ImageFormat.Wmf; 
					}
				}

			}
			return System.Drawing.Imaging.ImageFormat.Png; 
		}
	} 
} 
