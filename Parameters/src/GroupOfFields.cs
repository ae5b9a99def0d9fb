/*
 * Builds a composite parameter whose value is made of child parameters, each shown as a label and
 * field pair inside a TableLayoutPanel that can carry a clickable banner for collapsing and
 * expanding. The children come from the ATTRIBUTE child nodes of the XML definition through
 * ParametersManager.BuildParameter, and most setters rebuild the whole control tree by calling
 * BuildControl. Labels go into one half of a SplitContainer and fields into the other, and the two
 * halves copy each other's vertical scroll position. The group's Value is its children's values
 * joined by a separator character, and the mandatory and undefined checks recurse into nested
 * groups.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace Parameters
{

	/// <summary>
	/// Of the fields declared here, only the Expanded flag, the saved height, the Expandable and
	/// Horizontal flags and the separator take part in binary serialization; every control and the
	/// child array are marked NonSerialized.
	/// </summary>
	[Serializable()]	
	public class GroupOfFields : BaseParameter
	{
		#region Private declarations
		[NonSerialized()]
		TableLayoutPanel mainPanel;
		[NonSerialized()]
		SplitContainer subPanel;
		[NonSerialized()]
		Panel labelPanel;
		[NonSerialized()]
		Panel fieldPanel;
		/// <summary>
		/// True while the field area is visible; starts true in the constructor and is flipped by
		/// each banner click.
		/// </summary>
		bool Expanded;
		[NonSerialized()]
		Label btn;
		/// <summary>
		/// The group's own label, kept by BuildLabel; BtnClick sets its height, so BuildLabel must
		/// have run before the banner is clicked.
		/// </summary>
		[NonSerialized()]
		Label lbl = null;
		[NonSerialized()]
		Control first_ctrl = null;
		/// <summary>
		/// Height of mainPanel captured when collapsing and put back when expanding.
		/// </summary>
		int SavedPanelHeight;
		[NonSerialized()]
		DockStyle SavedDockStyle;
		/// <summary>
		/// Holds the text and icon the banner will show after the next click; it lives in btn.Tag
		/// and is swapped with the banner's current text and icon on every click.
		/// </summary>
		private class PreviousState
		{
			public string Text;
			public Image Icon;

			#region Constructors
			public PreviousState() { }
			#endregion
		}
		#endregion
		#region Private methods
		/// <summary>
		/// Row 1 exists only in the expandable layout, which is the only layout that shows the
		/// banner. Collapsing saves the dock style and height, docks to the top and shrinks the
		/// panel to the banner row; expanding restores both. Example: a 200-pixel panel collapses
		/// to 20 (the banner row height) with 200 saved, and the next click restores 200.
		/// </summary>
		private void BtnClick(object o, EventArgs e)
		{
			RowStyle rscnt = mainPanel.RowStyles[1];
			if(Expanded == false)
			{
				Expanded = true;
				mainPanel.Dock = SavedDockStyle;
				mainPanel.Height = SavedPanelHeight;
				lbl.Height = mainPanel.Height;
				
				rscnt.SizeType = SizeType.Percent;
				rscnt.Height = 100;
			}
			else
			{
				Expanded = false;
				SavedDockStyle = mainPanel.Dock;
				SavedPanelHeight = mainPanel.Height;
				mainPanel.Dock = DockStyle.Top;
				rscnt.SizeType = SizeType.Absolute;
				// Row 0 is the 20-pixel banner row created by BuildControl, so only the banner
				// stays visible.
				mainPanel.Height = (int)mainPanel.RowStyles[0].Height;
				lbl.Height = mainPanel.Height;
			}

			// Swap the current banner text and icon with the stored ones, so the arrow always
			// shows the action the next click will take.
			PreviousState ss = (PreviousState)btn.Tag;
			Image img;
			string s;
			s = ss.Text;
			img = ss.Icon;
			ss.Text = btn.Text;
			ss.Icon = btn.Image;
			btn.Image = img;
			btn.Text = s;
		}
		private IParameter BuildParameter(System.Xml.XmlNode Attr)
		{
			return ParametersManager.BuildParameter(Attr);
		}
		/// <summary>
		/// Copies only the vertical offset to the label panel so each label stays level with its
		/// field; horizontal scrolling is left independent.
		/// </summary>
		private void fieldPanel_Scroll(object sender, ScrollEventArgs e)
		{
			if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
			{
				Point pos = labelPanel.AutoScrollPosition;
				Point new_pos = new Point(pos.X, e.NewValue);
				labelPanel.AutoScrollPosition = new_pos;
			}
		}
		/// <summary>
		/// Mirror of fieldPanel_Scroll, keeping the field panel level with the labels.
		/// </summary>
		private void labelPanel_Scroll(object sender, ScrollEventArgs e)
		{
			if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
			{
				Point pos = fieldPanel.AutoScrollPosition;
				Point new_pos = new Point(pos.X, e.NewValue);
				fieldPanel.AutoScrollPosition = new_pos;
			}
		}
		private void GotFocusHandler(object sender, EventArgs e)
		{
			Control ctrl = first_ctrl;
			if (ctrl != null)
			{
				ctrl.Focus();
			}
		}
		/// <summary>
		/// Starts by clearing every panel and row style, so it can be called again after any
		/// property change. The splitter is set to a quarter of the panel width, e.g. 400 pixels
		/// gives a 100-pixel label column.
		/// </summary>
		private void BuildControl()
		{
			IParameter p;
			Label lbl;
			Control ctrl;
			DockStyle dock;
			ResourceManager rManager;
			Font boldFont = new Font("Arial", 8, FontStyle.Bold, GraphicsUnit.Point, 0);

			rManager = new ResourceManager("Parameters.Resources", 
						   Assembly.GetExecutingAssembly());

			first_ctrl = null;
			mainPanel.Controls.Clear();
			mainPanel.RowStyles.Clear();
			subPanel.SplitterDistance = mainPanel.Width / 4;
			labelPanel.Controls.Clear();
			fieldPanel.Controls.Clear();

			// Expandable layout: a fixed 20-pixel banner row above a row taking the remaining
			// height.
			if (Expandable)
			{
				mainPanel.RowCount = 2;
				mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20));
				mainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
				// The leading spaces leave room for the arrow image drawn at the left of the
				// banner.
				btn.Text = "      " + myDescr;
				btn.Font = boldFont;
				btn.BackgroundImage = (Image)rManager.GetObject("group_banner");
				btn.BackgroundImageLayout = ImageLayout.Stretch;
				btn.Image = (Image)rManager.GetObject("collapse_arrow");
				btn.ImageAlign = ContentAlignment.MiddleLeft;
				// Primed with the expand arrow, which is what the banner shows once it has been
				// collapsed.
				PreviousState s = new PreviousState();
				s.Text = "      " + myDescr;
				s.Icon = (Image)rManager.GetObject("expand_arrow");
				btn.Tag = s;

				mainPanel.Controls.Add(btn,0,0);
				mainPanel.Controls.Add(subPanel,0,1);
			}
			else
			{
				mainPanel.RowCount = 1;
				mainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
				mainPanel.Controls.Add(subPanel,0,0);
			}
			// Horizontal docks labels and fields to the left so they sit side by side; otherwise
			// they stack from the top.
			if (Horizontal)
			{
				subPanel.Orientation = Orientation.Horizontal;
				dock = DockStyle.Left;
			}
			else
			{
				subPanel.Orientation = Orientation.Vertical;
				dock = DockStyle.Top;
			}

			int cnt = myParameters.Length;
			// Reserves a block of tab indexes that the loop hands out downwards. Example: counter
			// 10 and 3 children raises it to 13; child 2 gets 13, child 1 gets 12, child 0 gets
			// 11. When every child has a control the counter ends where it began.
			ParametersManager.CurrentTabIndex += cnt;
			
			// Adding in reverse leaves child 0 at the top (or left), since WinForms docks the most
			// recently added control against the edge first.
			for(int i = cnt-1; i >= 0; i--)
			{
				p = myParameters[i];
				// Children share the group's tooltip so their own hints can use it.
				p.Tip = myTip;
				
				lbl = (Label)p.BuildLabel("Arial", FontStyle.Bold, 8);
				if (lbl != null)
				{
					lbl.TextAlign = ContentAlignment.TopLeft;
					lbl.AutoEllipsis = true;
					lbl.AutoSize = false;
					lbl.Dock = dock;
					// Red marks a mandatory child.
					if (p.IsMandatory)
					{
						lbl.ForeColor = Color.Red;
					}

					if ((myTip != null) && (!String.IsNullOrEmpty(p.Hint)))
					{
						myTip.SetToolTip(lbl, p.Hint);
					}

					labelPanel.Controls.Add(lbl);
				}
				ctrl = p.FormControl;
				if (ctrl != null)
				{
					ctrl.Dock = dock;
					ctrl.AutoSize = false;
					// Tag points back to the parameter so code holding only the control can reach
					// it.
					ctrl.Tag = p;
					ctrl.TabIndex = ParametersManager.CurrentTabIndex--;
					p.DisplayOnly = DisplayOnly;
					fieldPanel.Controls.Add(ctrl);
					
					// Matching the label's size to the field keeps each label aligned with its
					// field across the splitter.
					if (lbl != null)
					{
						if (Horizontal)
						{
							lbl.Width = ctrl.Width;
						}
						else
						{
							lbl.Height = ctrl.Height;
						}
					}

					first_ctrl = ctrl;
				}
			}
		}
		/// <summary>
		/// Depth-first check that returns true at the first child, at any nesting depth, that is
		/// both mandatory and undefined; a null or empty list gives false.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		private bool IsOneFieldUndefined(IParameter[] list)
		{
			if (list == null) return false;

			for(int i = 0; i < list.Length; i++)
			{
				IParameter p = list[i];

				if (p.IsMandatory && p.IsUndefined) return true;
				if (p.Type == DataToolTypes.CMN_Group)
				{
					IParameter[] subList = ((GroupOfFields)p).myParameters;

					if (IsOneFieldUndefined(subList)) return true;
				}
			}

			return false;
		}
		/// <summary>
		/// Same depth-first walk as IsOneFieldUndefined, but true at the first mandatory child at
		/// any depth.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		private bool IsOneFieldMandatory(IParameter[] list)
		{
			if (list == null) return false;

			for(int i = 0; i < list.Length; i++)
			{
				IParameter p = list[i];

				if (p.IsMandatory) return true;
				if (p.Type == DataToolTypes.CMN_Group)
				{
					IParameter[] subList = ((GroupOfFields)p).myParameters;

					if (IsOneFieldMandatory(subList)) return true;
				}
			}

			return false;
		}
		#endregion
		#region Constructors
		/// <summary>
		/// Creates the banner and panel tree once and wires the click, focus and scroll handlers;
		/// later rebuilds only re-add these same controls. With no children yet, BuildControl
		/// produces the single-row layout.
		/// </summary>
		public GroupOfFields() : base()
		{
			btn = new Label();
			btn.TextAlign = ContentAlignment.MiddleLeft;
			btn.Click += new EventHandler(this.BtnClick);
			btn.Dock = DockStyle.Fill;
			btn.BackColor = Color.Black;
			btn.ForeColor = System.Drawing.Color.White;
			btn.Font = new System.Drawing.Font("Arial", 7, FontStyle.Regular, GraphicsUnit.Point, 0);
			btn.FlatStyle = FlatStyle.Flat;
			btn.Padding = new Padding(3);
			btn.Margin = new Padding(0);
			
			mainPanel = new TableLayoutPanel();
			mainPanel.ColumnCount = 1;
			mainPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			mainPanel.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;
			mainPanel.BorderStyle = BorderStyle.FixedSingle;
			mainPanel.Margin = new Padding(0);
			mainPanel.Padding = new Padding(0);
			mainPanel.AutoSize = false;
			mainPanel.AutoScroll = false;
			// Focus given to the whole group is passed on to its first field.
			mainPanel.GotFocus += new System.EventHandler(this.GotFocusHandler);

			subPanel = new SplitContainer();
			subPanel.Margin = new Padding(0);
			subPanel.Padding = new Padding(1);
			subPanel.BorderStyle = BorderStyle.None;
			subPanel.Dock = DockStyle.Fill;

			labelPanel = new Panel();
			labelPanel.Dock = DockStyle.Fill;
			labelPanel.AutoScroll = true;
			labelPanel.Scroll += new ScrollEventHandler(this.labelPanel_Scroll);
			subPanel.Panel1.Controls.Add(labelPanel);

			fieldPanel = new Panel();
			fieldPanel.Dock = DockStyle.Fill;
			fieldPanel.AutoScroll = true;
			fieldPanel.Scroll += new ScrollEventHandler(this.fieldPanel_Scroll);
			subPanel.Panel2.Controls.Add(fieldPanel);

			subPanel.AutoScroll = false;
			// An empty array lets Value, BuildControl and the checks run before any children are
			// assigned.
			myParameters = new IParameter[0];
			mySeparator = ',';
			Expanded = true;
			this.BuildControl();
		}
		#endregion
		#region Public properties
		[NonSerialized()]
		private IParameter[] myParameters;
		private bool Expandable = false;
		private bool Horizontal = false;
		private char mySeparator = ',';
		public IParameter[] Parameters
		{
			set
			{
				this.myParameters = value;
				BuildControl();
			}
			get
			{
				return myParameters;
			}
		}
		public bool IsExpandable
		{
			set
			{
				Expandable = value;
				BuildControl();
			}
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return Expandable;
			}
		}
		public bool IsHorizontal
		{
			set
			{
				Horizontal = value;
				BuildControl();
			}
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return Horizontal;
			}
		}
		/// <summary>
		/// Recognised keys: orientation ("horizontal" selects side by side, compared
		/// case-sensitively), expandable ("yes"), separator (a char or the first character of a
		/// string) and height. Options are stored in the base first, then the layout is rebuilt
		/// with the new flags.
		/// </summary>
		public override Hashtable Options 
		{
			set
			{
				if (value != null)
				{
					base.Options = value;
					if (value["orientation"] != null)
					{
						Horizontal = ((string)value["orientation"] == "horizontal");
						BuildControl();
					}
					if (value["expandable"] != null)
					{
						string bb = (string)(value["expandable"]);
						Expandable = (bb == "yes");
					}
					if (value["separator"] != null)
					{
						object sep = value["separator"];
						if (sep is char)
						{
							mySeparator = (char)sep;
						}
						else if (!String.IsNullOrEmpty(sep as string))
						{
							mySeparator = ((string)sep)[0];
						}
					}

					BuildControl();

					// A parsed height such as "150" gives the field area that fixed height with
					// scrolling; if parsing fails the height stays 0 and the area switches back to
					// auto-size. The row holding subPanel (1 when expandable, otherwise 0) is set
					// to AutoSize so this height drives the layout.
					if (value["height"] != null)
					{
						int h = 0;
						subPanel.AutoSize = false;
						subPanel.AutoScroll = true;
						try
						{
							h = int.Parse((string)(value["height"]));
						}
						catch (Exception)
						{
							subPanel.AutoSize = true;
							subPanel.AutoScroll = false;
						}
						if (Expandable)
						{
							mainPanel.RowStyles[1].SizeType = SizeType.AutoSize;
						}
						else
						{
							mainPanel.RowStyles[0].SizeType = SizeType.AutoSize;
						}
						subPanel.Height = h;
					}
				}
			}
		}		
		/// <summary>
		/// OPTIONS is applied before the children are built, so its rebuild still sees the old
		/// children; children come only from ATTRIBUTE nodes, and DEFAULT_VALUE is applied after
		/// they exist so it can be split across them. A final rebuild shows the result.
		/// </summary>
		public override System.Xml.XmlNode XmlDefinition
		{
			set
			{ 
				myDef = value;

				if (value != null)
				{
					if (value.Attributes["NAME"] != null)
					{ 
						myName = value.Attributes["NAME"].Value;
					}           
					if (value.Attributes["TYPE"] != null)
					{ 
						type_name = value.Attributes["TYPE"].Value;
					}
					if (value.Attributes["OPTIONS"] != null)
					{ 
						string options = value.Attributes["OPTIONS"].Value;					
						ParametersManager.SetParameterOptions(this, options);
					}
					if (value.Attributes["DESC"] != null)
					{ 
						myDescr = value.Attributes["DESC"].Value;					
					}
					if (value.Attributes["HELP"] != null)
					{ 
						myHint = value.Attributes["HELP"].Value;						
					}
					if (value.HasChildNodes)
					{
						if (myParameters != null)
						{
							myParameters = null;
						}
						
						// Sized for every child node, then trimmed to the number of ATTRIBUTE
						// nodes, e.g. 5 nodes with 3 ATTRIBUTE nodes leave 3 entries.
						myParameters = new IParameter[value.ChildNodes.Count];
						int index = 0;
						foreach(XmlNode Attr in value.ChildNodes)
						{
							if (Attr.Name != "ATTRIBUTE")
							{
								continue;
							}
							myParameters[index] = BuildParameter(Attr);						
							index++;
						}
						Array.Resize(ref myParameters, index);
					}
					if (value.Attributes["DEFAULT_VALUE"] != null)
					{ 
						Value = value.Attributes["DEFAULT_VALUE"].Value;
					}
					BuildControl();
				}
			}
		}
    	/// <summary>
    	/// Children are deep-cloned first, but assigning XmlDefinition rebuilds them from the XML
    	/// when the definition has child nodes, so values are copied afterwards by position, up to
    	/// the shorter of the two arrays.
    	/// </summary>
    	public override object Clone()
		{
			GroupOfFields p = new GroupOfFields();

			p.Expandable = Expandable;
			p.Horizontal = Horizontal;
			p.myParameters = Array.ConvertAll(myParameters, f => (IParameter)f.Clone());
			p.BuildControl();
			p.XmlDefinition = myDef;
			p.Undefined = this.Undefined;
			p.DisplayOnly = this.IsReadOnly;
			p.Mandatory = this.Mandatory;
			for(int i = 0; i < p.myParameters.Length && i < myParameters.Length; i++)
				p.myParameters[i].Value = myParameters[i].Value;
			if (myName != null) p.myName = (string)(myName.Clone());
			if (myDescr != null) p.myDescr = (string)(myDescr.Clone());
			if (myHint != null) p.myHint = (string)(myHint.Clone());
			p.myType = myType;
			p.myMenu = myMenu;
			p.myDef = myDef;
			
			return p;
		}		
		public override DataToolTypes Type
		{
			get
			{
				return DataToolTypes.CMN_Group;
			}
		}
		public override ToolTip Tip 
		{ 
			set 
			{ 
				// Replacing the tooltip disposes the previous one; a non-null tooltip triggers a
				// rebuild so every child label gets its hint.
				if (this.myTip != null) this.myTip.Dispose(); 

				if (value != null)
				{
					this.myTip = value;
					this.BuildControl();
				}
			} 
		}
		        
        public override String Value
        {
			// Splits on the separator and assigns by position. Example: "a,b,c" with two children
			// sets "a" and "b" and drops "c"; with fewer values the remaining children keep
			// theirs; null or empty changes nothing.
			set
			{
				if (!String.IsNullOrEmpty(value)) 
				{
					char[] separator = { mySeparator };
					string[] values = value.Split(separator);

					for(int i = 0; i < values.Length && i < myParameters.Length; i++)
					{
						myParameters[i].Value = values[i];
					}
				}
			}
            // Joins child values with the separator, e.g. "1" and "" give "1,"; with no children
            // the result is null.
            get
            {
                String sVal = null;

                for(int i = 0; i < myParameters.Length; i++)
                {
					IParameter p = myParameters[i];

                    if ( sVal != null )
                    {
						sVal = sVal + mySeparator + p.Value;
                    }
                    else
                    {
                        sVal = p.Value;
                    }
                }
                return sVal;
            }
        }

		public override bool IsMandatory
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return IsOneFieldMandatory(myParameters);
			}
		}
		public override bool IsUndefined
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return IsOneFieldUndefined(myParameters);
			}
		}
		/// <summary>
		/// The rebuild passes the group's display-only state to every child that has a form
		/// control.
		/// </summary>
		public override bool DisplayOnly
		{
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			set
			{
				IsReadOnly = value;
				BuildControl();
			}
		}
		/// <summary>
		/// The whole group, banner included, is presented as one control.
		/// </summary>
		public override Control FormControl
		{
			get
			{
				return mainPanel;
			}
		}
		/// <summary>
		/// Keeps the label so BtnClick can resize it along with the panel.
		/// </summary>
		public override Control BuildLabel(string TypeFace, FontStyle Style, ushort Size)
		{
			Label l = (Label)base.BuildLabel(TypeFace, Style, Size);
			
			lbl = l;
			return l;
		}
		public override string BuildHTMLString()
		{
			return "";
		}
		/// <summary>
		/// Every child writes into and reads from the same item node; the group adds nothing of its
		/// own.
		/// </summary>
		public override void SaveValueInItem(XmlNode item)
		{
			if (myParameters != null)
			{
				foreach (IParameter p in myParameters)
				{
					p.SaveValueInItem(item);
				}
			}
		}
		public override void RestoreValueFromItem(XmlNode item)
		{
			if (myParameters != null)
			{
				foreach (IParameter p in myParameters)
				{
					p.RestoreValueFromItem(item);
				}
			}
		}

		#endregion
	}
}
