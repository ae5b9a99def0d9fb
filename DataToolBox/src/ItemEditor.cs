using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using System.Linq;
using System.Drawing;
using System.Drawing.Text;
using Parameters;

namespace DataToolBox
{
	/// <summary>
	/// Some edition modes for the ItemEditor panel
	/// </summary>
	public enum ItemEditorModes { None, DTBForm, HTML }; 

    /// <summary>
    /// A panel intended to display item or series information.
    /// </summary>
    public class ItemEditor : Panel
    {
		private ItemEditorModes CurrentMode;
		private XmlDocument myDoc;
		private XmlNode CurrentItem;
		private XmlNode MergeItem;
		private string myModelName;
		private ArrayList ItemsList;
		private Hashtable InitialValues;

		private XmlNode CurrentTemplate;

		private ToolInterfaces.IDataManager Manager;
		private Hashtable mySettings;
		private bool read_only;

		private System.Windows.Forms.Panel labelPanel;
		private System.Windows.Forms.Panel fieldPanel;
		private System.Windows.Forms.WebBrowser HTMLDisplay;
		private SplitContainer splitForm;

		private System.Windows.Forms.ToolTip toolTip1;


		//Builds the Main Form, data contents are not filled
		private void BuildForm()
		{
			Controls.Clear();
			if (CurrentItem != null)
			{
				if ((CurrentMode != ItemEditorModes.HTML))
					BuildDTBForm();
				else 
					BuildHTML();
			}
		}

		private void UpdateForm()
		{
			if ((CurrentItem != null) && (CurrentMode != ItemEditorModes.HTML))
				UpdateDTBForm();
		}


		//DTB form generating functions
		private void BuildDTBForm()
		{
			labelPanel.Controls.Clear();
			fieldPanel.Controls.Clear();
			InitialValues.Clear();
			IParameter[] myParameters = ParametersManager.BuildAllParameters(CurrentTemplate);

			if (myParameters != null)
			{
				// Set the parameter tab indexes, so that they will be kept even if the user
				// reorder the displayed fields.
				ParametersManager.CurrentTabIndex = 0;

				Control myControl = null;

				for (int index = 0;index < myParameters.Length;index++)
				{
					IParameter myParameter = myParameters[index]; 

					// Set the read_only flag.
					if (read_only)
						myParameter.DisplayOnly = true;

					//Restore lastly used settings.
					if (mySettings != null)
					{
						string tag = DataManager.GetFullPath(myParameter.XmlDefinition);
						if (mySettings.ContainsKey(tag) && (mySettings[tag] != null))
							myParameter.UserSettings = mySettings[tag];
						else
							mySettings[tag] = myParameter.UserSettings;
					}

					myParameter.Tip = toolTip1;

					Control myLabel = myParameter.BuildLabel("Microsoft Sans Serif", FontStyle.Bold, 8);
					myLabel.Dock = DockStyle.Top;
					myLabel.AutoSize = false;

					labelPanel.Controls.Add(myLabel);
					myLabel.BringToFront();
					myLabel.Margin = new Padding(1);

					myParameter.RestoreValueFromItem(CurrentItem);
					if (myParameter.Type == DataToolTypes.CMN_File)
					{
						string Value = myParameter.Value;
						if (!string.IsNullOrEmpty(Value))
							myParameter.Value = WorkspaceDef.RelativeToAbsolutePath(Value);
					}

					if (myParameter.IsMandatory)
						myLabel.ForeColor = Color.Red;

					if ((toolTip1 != null) && (!string.IsNullOrEmpty(myParameter.Hint)))
						toolTip1.SetToolTip(myLabel, myParameter.Hint);

					Control myForm = myParameter.FormControl;

					// Only parameters with an input widget are added to the field panel.
					if (myForm != null)
					{
						if (myControl == null)
							myControl = myForm;

						myForm.Tag = myParameter;
						myForm.Padding = new Padding(1);
						myForm.Dock = DockStyle.Top;

						// Set the widget tab index once and for all so that it is not
						// changed if the user change the items order in the form.
						int lastindex = ParametersManager.CurrentTabIndex;
						ParametersManager.CurrentTabIndex = ParametersManager.CurrentTabIndex + 1;
						myForm.TabIndex = lastindex;

						fieldPanel.Controls.Add(myForm);

						InitialValues[myParameter] = myParameter.Value;
						myForm.BringToFront();
						myLabel.Height = myForm.Height;

					}
				}
				splitForm.Dock = DockStyle.Fill;
				this.Controls.Add(splitForm);

				Size ctrlsize = new System.Drawing.Size(splitForm.Panel1.Width, splitForm.Panel1.Height);
				labelPanel.Size = ctrlsize;
				ctrlsize = new System.Drawing.Size(splitForm.Panel2.Width, splitForm.Panel2.Height);
				fieldPanel.Size = ctrlsize;
				if (myControl != null)
					myControl.Focus();
			}
		}

		private void BuildHTML()
		{
			if (CurrentTemplate.Attributes["FORM"] != null)
			{
				//Display the HTML form given by the template
				string HTMLfile = WorkspaceDef.RelativeToAbsolutePath(CurrentTemplate.Attributes["FORM"].Value);
				if (System.IO.File.Exists(HTMLfile))
				{
					HTMLDisplay.Visible = true;
					HTMLDisplay.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(FillHTMLForm);
					HTMLDisplay.Navigate(HTMLfile);
					Controls.Add(HTMLDisplay);
				}
			}
			else //Revert to DTB Form
			{
				CurrentMode = ItemEditorModes.DTBForm; 
				BuildForm();
			}
		}



		private void UpdateDTBForm()
		{
			foreach (Control myField in fieldPanel.Controls)
			{
				IParameter myParameter = (IParameter)myField.Tag;
				myParameter.RestoreValueFromItem(CurrentItem);
				if (myParameter.Type == DataToolTypes.CMN_File)
				{
					string Value = myParameter.Value;
					if (!string.IsNullOrEmpty(Value))
						myParameter.Value = WorkspaceDef.RelativeToAbsolutePath(Value);
				}
				InitialValues[myParameter] = myParameter.Value;
			}

		}
		private void UpdateHTML()
		{
		}

		private void SetAttrValue(string AttrName, string Value)
		{
			if (Item.Attributes != null)
			{
				XmlAttribute myAttr = Item.Attributes[AttrName];
				if (myAttr == null)
				{
					myAttr = Item.OwnerDocument.CreateAttribute(AttrName);
					Item.Attributes.Append(myAttr);
				}

				myAttr.Value = string.Copy(Value);
			}
		}
		
		private void fieldPanel_Scroll(object sender, ScrollEventArgs e)
		{
		    if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
		    {
		        Point p = labelPanel.AutoScrollPosition;
		        labelPanel.AutoScrollPosition = new Point(p.X, e.NewValue);
		    }
		}

		private void labelPanel_Scroll(object sender, ScrollEventArgs e)
		{
		    if (e.ScrollOrientation == ScrollOrientation.VerticalScroll)
		    {
		        Point p = fieldPanel.AutoScrollPosition;
		        fieldPanel.AutoScrollPosition = new Point(p.X, e.NewValue);
		    }
		}

		private void fieldPanel_SizeChanged(object sender, EventArgs e)
		{
			labelPanel.Height = fieldPanel.Height;
		}

        private void FillHTMLForm(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            foreach (XmlAttribute myAttr in CurrentItem.Attributes)
            {
                HtmlElement inputField = HTMLDisplay.Document.GetElementById(myAttr.Name);
                if (inputField != null)
					inputField.SetAttribute("VALUE", myAttr.Value);
            }
        }


		// Public declarations

		#region ItemEditor Control constructors

		/// <summary>
		/// Build an ItemEditor control. The style is set to reduce flicker
		/// during redraws.
		/// </summary>
		public ItemEditor(ToolInterfaces.IDataManager GMan)
		{
			try
			{
				//set default properties
				Manager = GMan;
				myDoc = new XmlDocument();
				mySettings = null;
				MergeItem = null;
				myModelName = null;
				CurrentItem = null;
				ItemsList = null;
				InitialValues = new Hashtable();

				//Build HTML
				HTMLDisplay = new WebBrowser();
				HTMLDisplay.AllowNavigation = false;
				HTMLDisplay.Anchor =
					AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				HTMLDisplay.Location = new Point(12, 12);
				HTMLDisplay.MinimumSize = new Size(20, 20);
				HTMLDisplay.Name = "HTMLDisplay";
				HTMLDisplay.Size = new Size(650, 300);
				HTMLDisplay.TabIndex = 50000;
				HTMLDisplay.Visible = false;
				HTMLDisplay.IsWebBrowserContextMenuEnabled = false;
				HTMLDisplay.WebBrowserShortcutsEnabled = false;
				HTMLDisplay.AllowWebBrowserDrop = false;

				//
				// labelPanel
				//
				labelPanel = new Panel();
				labelPanel.AutoScroll = true;
				labelPanel.AutoSize = true;
				labelPanel.Location = new Point(0, 0);
				labelPanel.BackColor = Color.Transparent;
				labelPanel.Name = "labelPanel";
				labelPanel.TabIndex = 50001;
				labelPanel.Dock = DockStyle.Fill;
				labelPanel.Scroll += new ScrollEventHandler(labelPanel_Scroll);

				//
				// fieldPanel
				//
				fieldPanel = new Panel();
				fieldPanel.AutoScroll = true;
				fieldPanel.AutoSize = true;
				fieldPanel.BackColor = Color.Transparent;
				fieldPanel.Location = new Point(0, 0);
				fieldPanel.Name = "fieldPanel";
				fieldPanel.Padding = new Padding(3);
				fieldPanel.TabIndex = 0;
				fieldPanel.Dock = DockStyle.Fill;
				fieldPanel.Scroll += new ScrollEventHandler(fieldPanel_Scroll);
				fieldPanel.SizeChanged += new EventHandler(fieldPanel_SizeChanged);

				//
				// splitForm
				//
				splitForm = new SplitContainer();
				splitForm.Orientation = Orientation.Vertical;
				splitForm.SplitterDistance = Width / 4;
				
				splitForm.Panel1.Controls.Add(labelPanel);
				splitForm.Panel2.Controls.Add(fieldPanel);

				CurrentMode = ItemEditorModes.DTBForm;

				// Set the control style to eliminate flicker during redraws.
				this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
					ControlStyles.OptimizedDoubleBuffer, true);

			}
			catch
			{
				Dispose(true);
				throw;
			}
		}
		#endregion

		#region ItemEditor Control Properties


		/// <summary>
		/// Gets or sets the display mode (DTBForm, HTML...).
		/// </summary>
		public ItemEditorModes DisplayMode
		{
			get
			{
				return CurrentMode;
			}
			set
			{
				if (value != CurrentMode)
				{
					CurrentMode = value; 
					BuildForm();
				}
			}
		}


		/// <summary>
		/// Gets or sets the item displayed by the editor.
		/// </summary>
		public XmlNode Item
		{
			get
			{
				return CurrentItem;
			}
			set
			{
				if (CurrentItem != value)
				{
					MergeItem = null;
					CurrentItem = null;
					CurrentTemplate = null;
					ToolInterfaces.IDataModel DModel = Manager.GetModel(value);
					if (DModel != null)
					{
					    XmlNode myNode = DModel.GetModelNode(value);
					    if (myNode != null)
					    {
					        CurrentTemplate = myNode;
							CurrentItem = value;
					    }
						read_only = DModel.IsReadOnly(value);
					}

					BuildForm();
				}
				else UpdateForm();
			}
		}

		public System.Collections.ArrayList Items 
		{
			set
			{
				XmlNode ANode = null;
				if (value.Count == 1)
					Item = (XmlNode)value[0];
				else
				{
					ArrayList SubSet;
					string ModelType = null;
					// Compare the new list with the existing one, (which may be null)
					ArrayList lItemsList = ItemsList;
					if ((lItemsList != null) && (MergeItem != null) && (value.Count > lItemsList.Count) && lItemsList.Cast<object>().All(value.Contains))
					{
						SubSet = new ArrayList();
						// Try to find new ones ...
						foreach(XmlNode myNode in value)
						{
							ANode = myNode;
							if (!ItemsList.Contains(ANode))
							{
								SubSet.Add(ANode);
								ItemsList.Add(ANode);
							}
						}
						ModelType = myModelName;
					}
					else
					{
						// rebuild the merged item from the new list
						ItemsList = value;
						SubSet = value;
						ModelType = null;
						MergeItem = null;
						CurrentItem = null;
						CurrentTemplate = null;
					}

					bool allSameType = true;
					foreach(XmlNode myNode in SubSet)
					{
						ANode = myNode;
						if (ModelType == null)
							ModelType = ANode.Name;
						else if (ModelType != ANode.Name)
						{
							allSameType = false;
							break;
						}
					}
					myModelName = ModelType;

					if ((ModelType != null) && allSameType)
					{
						if (MergeItem == null)
							MergeItem = myDoc.CreateElement(ModelType);
						foreach(XmlNode myNode in SubSet)
						{
							ANode = myNode;
							foreach(XmlAttribute myAttr in ANode.Attributes)
							{
								XmlAttribute MergeAttr = MergeItem.Attributes[myAttr.Name];
								if (MergeAttr == null)
								{
									MergeAttr = myDoc.CreateAttribute(myAttr.Name);
									MergeItem.Attributes.Append(MergeAttr);
									MergeAttr.Value = myAttr.Value;
								}
								else if (myAttr.Name != "ID")
								{
									if (MergeAttr.Value != myAttr.Value)
										MergeAttr.Value = "";
								}
								else MergeAttr.Value = myAttr.Value;
							}
						}

						// read_only is worked out over every selected item, those added to a merged selection too
						ToolInterfaces.IDataModel DModel = Manager.GetModel(MergeItem);
						bool was_read_only = read_only;
						if (DModel != null)
						{
							read_only = false;
							foreach(XmlNode n in ItemsList)
								if (DModel.IsReadOnly(n))
									read_only = true;
						}

						if (CurrentTemplate == null)
						{
							if (DModel != null)
							{

							    XmlNode myNode = DModel.GetModelNode(MergeItem);
							    if (myNode != null)
							    {
							        CurrentTemplate = myNode;
									CurrentItem = MergeItem;
							    }
							}

							BuildForm();
						}
						// a read-only item added to the merged one locks the form, which is built again
						else if (read_only != was_read_only)
							BuildForm();
						else
							UpdateForm();
					}
					else
					{
						// items of several models are not edited together: nothing is merged, as for a new such list
						MergeItem = null;
						CurrentItem = null;
						CurrentTemplate = null;
					}
				}
			}
		}



		/// <summary>
		/// Get or set the ToolTip source for the editor. If null
		/// no tool tip is displayed.
		/// </summary>
		public ToolTip ToolTip
		{
			get
			{
				return toolTip1;
			}
			set
			{
				toolTip1 = value;
			}
		}

		/// <summary>
		/// Get or set the user settings for embedded parameters.
		/// </summary>
		public Hashtable UserSettings
		{
			get
			{
				return mySettings;
			}
			set
			{
				mySettings = value;
			}
		}

		/// <summary>
		/// Gets or sets the left-to-right amount separarting the label panel
		/// right border from the field panel left border. Can be between 0
		/// and the panel width.
		/// </summary>
		public int SplitterDistance
		{
			get
			{
				return splitForm.SplitterDistance;
			}
			set
			{
				splitForm.SplitterDistance = value;
			}
		}

		/// <summary>
		/// Gets or sets the background color of the label panel.
		/// </summary>
		public Color BgColor
		{
			get
			{
				return labelPanel.BackColor;
			}
			set
			{
				labelPanel.BackColor = value;
			}
		}


		#endregion

		#region ItemEditor control methods



		/// <summary>
		/// Saves the editor contents into the current Item.
		/// </summary>
		public int SaveChanges()
		{
			XmlNode ANode = this.CurrentItem;
			if (ANode == null)
				return 0;
			int change_count = 0;

			if (CurrentMode == ItemEditorModes.HTML)
			{
				foreach (XmlAttribute myAttr in ANode.Attributes)
				{
					HtmlElement inputField = HTMLDisplay.Document.GetElementById(myAttr.Name);
					if (inputField != null && inputField.GetAttribute("VALUE") != myAttr.Value)
					{
						if (MergeItem == null)
							SetAttrValue(myAttr.Name, inputField.GetAttribute("VALUE"));
						else
							foreach(XmlNode ANode2 in ItemsList)
								((XmlElement)ANode2).SetAttribute(myAttr.Name, inputField.GetAttribute("VALUE"));
						change_count++;
					}
				}
			}
			else foreach (Control myField in fieldPanel.Controls)
				{
					// Load form values back
					IParameter myParameter = (IParameter)myField.Tag;
					if (myParameter != null)
					{
						if (myParameter.IsMandatory && myParameter.IsUndefined)
						{
							MessageBox.Show(string.Format("Please fill parameter {0}. This parameter is mandatory.", myParameter.Name), "Missing value", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							myField.Focus();
							return -1;
						}

						if (myParameter.Value != (string)InitialValues[myParameter])
						{
							if (myParameter.Type == DataToolTypes.CMN_File)
								myParameter.Value = WorkspaceDef.AbsoluteToRelativePath(myParameter.Value);

							if (MergeItem == null)
								myParameter.SaveValueInItem(Item);
							else
							{
								foreach(XmlNode ANode2 in ItemsList)
									myParameter.SaveValueInItem(ANode2);
							}
							change_count++;
						}
					}
				}

			return change_count;
		}

		public void RefreshForm()
		{
			this.BuildForm();
		}


		#endregion

		public new bool Focus()
		{
			// Set focus on the first widget in the form.
			if (fieldPanel.Controls.Count > 0)
				fieldPanel.Controls[0].Focus();
			return true; 
		}
	}


}
