/*
 * Holds an enumerated parameter whose allowed values come from ENUM child nodes of an XML
 * definition, and shows them in one panel as a drop-down, a checked list, checkboxes or
 * radio-style buttons. The Values list, the list box items, the combo box items and the generated
 * controls array share one index per enum value, so every lookup by index depends on them being
 * filled in the same order. Reading Value rebuilds the string from the list box in multi-select
 * mode or from the combo box otherwise, and setting Value pushes a comma-separated string back
 * into those controls. ControlType rebuilds the panel from the current multi-select flag and the
 * current number of values, so it is applied again whenever either changes.
 */
using System;
using System.Windows;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace Parameters
{
	/// <summary>
	/// This class supports enumerated-valued parameters.
	/// </summary>
	public class EnumInput : BaseParameter
	{

		/// <summary>
		/// When true, the value is a comma-separated list kept as checks in the list box; when
		/// false, it is a single value kept as the combo box selection.
		/// </summary>
		private bool MultiSelect;
		private EnumControlTypes ctrl_type;
		/// <summary>
		/// EnumValue entries in definition order; an entry's position here is also its index in
		/// lst, cmb and controls.
		/// </summary>
		private ArrayList Values;
		/// <summary>
		/// Labels matched by the last Value assignment, comma-joined in multi-select mode;
		/// StringMaker returns this.
		/// </summary>
		private String display_txt;
		private ComboBox cmb;
		private CheckedListBox lst;
		private TableLayoutPanel pnl;
		private StringHandler my_hdl;
		/// <summary>
		/// Checkboxes or radio buttons built by ControlType for the CheckBoxes and Buttons layouts,
		/// indexed like Values; it is null unless one of those layouts is built, which is why the
		/// Value setter checks it first.
		/// </summary>
		Control[] controls = null;
		/// <summary>
		/// Event handler to handle click events on either an enumerated parameter's
		/// combo box or one of its checkboxes.
		/// </summary>
		/// <param name="o">The control, either the combo box or one of its checkboxes.</param>
		/// <param name="e">Unused.</param>
		private void CheckEventHandler(object o, EventArgs e) {
			Control c = (Control)o;
			this.PreviousValue = this.CurrentValue ;
		
			// A generated checkbox or button carries its enum index in Tag, and that choice is
			// copied into the list box or combo box so that Value reads the new state from there.
			if (o != cmb) {
				int i = ((int)c.Tag);

				if (MultiSelect) {
					// Flips the list item to match the flip the click already made on the checkbox
					// itself.
					this.lst.SetItemChecked(i, !this.lst.GetItemChecked(i));
				}
				else {
					cmb.SelectedIndex = i;
				}
			}

			// Value is read back from the controls rather than the sender, so in multi-select mode
			// the event carries the whole joined string, e.g. "a,c".
			String new_val = Value;
			this.CurrentValue = new_val ;
			this.raise_OnValueChanged(this,new ParameterValueChangedEventArgs(PreviousValue, new_val));
			CheckStatus();
		}
		/// <summary>
		/// Parses a value string into the controls through the Value setter and returns the labels
		/// that setter collected, e.g. values "b,c" give their two labels joined by a comma.
		/// </summary>
		private string StringMaker(string val) {
			Value = val;
			return display_txt;
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		public EnumInput() {
			// The panel has a single cell; the combo box fills it by default and ControlType swaps
			// in other controls.
			this.pnl = new TableLayoutPanel();
			this.pnl.RowCount = 1;
			this.pnl.ColumnCount = 1;
			pnl.AutoSize = false;
			// Fixed one-line height for the drop-down layout; ControlType switches to AutoSize for
			// the taller layouts.
			this.pnl.Height = 25;

			this.lst = new CheckedListBox();
			this.lst.Dock = DockStyle.Fill;
			this.cmb = new ComboBox();
			this.cmb.Dock = DockStyle.Fill;
			this.cmb.SelectedIndexChanged += new EventHandler(CheckEventHandler);
			this.Values = new ArrayList();
			// Builds the default layout while Values is still empty, so no generated controls
			// exist yet.
			this.ControlType = EnumControlTypes.ListBox;
			this.MultiSelect = false;
			this.ControlType = ctrl_type;
			pnl.Controls.Add(cmb,0,0);
			my_hdl = new StringHandler(StringMaker);
			this.type_name = "ENUM";
		}
		/// <summary>
		/// Returns the collection of enum values associated with this parameter.
		/// </summary>
		public ArrayList ValuesCollection {
			get {
				return Values;
			}
		}
		/// <summary>
		/// Allows parameter options to be set.
		/// Caller supplies a HashTable containing option names and values.
		/// </summary>
public override Hashtable Options {
			set {
				// A null table changes nothing, and an absent key keeps its current setting; for
				// the flags, any text other than "yes" turns them off.
				if (value != null) {
					if (value["mandatory"] != null) {
						string mandat = (string)value["mandatory"];
						this.Mandatory = (mandat == "yes");
					}
					if (value["readonly"] != null) {
						string mandat = (string)value["readonly"];
						this.DisplayOnly = (mandat == "yes");
					}

					if (value["multiselect"] != null) {
						if ((string)value["multiselect"] == "yes") {
							this.MultiSelect = true;
						}
						else {
							this.MultiSelect = false;
						}
					}
					// Any showas text other than checkbox or button falls back to the list layout.
					if (value["showas"] != null) {
						string temp = (string)value["showas"];
						if (temp == "checkbox") {
							ctrl_type = EnumControlTypes.CheckBoxes;
						}
						else if (temp == "button") {
							ctrl_type = EnumControlTypes.Buttons;
						}
						else {
							ctrl_type = EnumControlTypes.ListBox;
						}
					}
					// Applied even without a showas key, so a changed multiselect flag still
					// rebuilds the panel.
					this.ControlType = ctrl_type;
				}
			}
		}
		/// <summary>
		/// Allows parameter XML definition to be set.
		/// Caller supplies an XmlNode containing the XML definition.
		/// Reads the XmlNode and sets parameter values accordingly.
		/// </summary>
		public override System.Xml.XmlNode XmlDefinition {
			set {
				// All three lists are cleared together so their indexes stay aligned for the new
				// definition.
				Values.Clear();
				lst.Items.Clear();
				cmb.Items.Clear();

				myDef = value;
				if (value != null) {
					if (value.HasChildNodes == true) {
						foreach(XmlNode tmp in value.ChildNodes) {
							// Only ENUM children that have a VALUE attribute become choices; other
							// children are skipped without taking an index.
							if ((tmp.Name == "ENUM") && (tmp.Attributes["VALUE"] != null)) {
								EnumValue item = new EnumValue(null,null);
								Values.Add(item);
								item.Value = tmp.Attributes["VALUE"].Value;
								if (tmp.Attributes["LABEL"] != null) {
									item.Label = tmp.Attributes["LABEL"].Value;
								}
								else {
									// Without a LABEL, the stored value is also the text shown.
									item.Label = item.Value;
								}

								lst.Items.Add(item.Label);
								cmb.Items.Add(item.Label);
							}
						}
					}
					// The layout in place is rebuilt for the new values; OPTIONS may choose another.
					this.ControlType = ctrl_type;
					if (value.Attributes["NAME"] != null) {
						myName = value.Attributes["NAME"].Value;
					}
					if (value.Attributes["TYPE"] != null) {
						type_name = value.Attributes["TYPE"].Value;
					}
					if (value.Attributes["OPTIONS"] != null) {
						// This comes after the value list is filled, which ControlType needs in
						// order to size its controls array.
						ParametersManager.SetParameterOptions(this, value.Attributes["OPTIONS"].Value);
					}
					if (value.Attributes["DESC"] != null) {
						this.myDescr = value.Attributes["DESC"].Value;
					}
					if (value.Attributes["DEFAULT_VALUE"] != null) {
						// The default goes through the Value setter, so it is parsed under
						// whatever multi-select mode is in effect at this point.
						Value = value.Attributes["DEFAULT_VALUE"].Value;
					}
					if (value.Attributes["HELP"] != null) {
						this.myHint = value.Attributes["HELP"].Value;
					}
				}
			}
		}
		/// <summary>
		/// Gets the tool type associated with the parameter's class.
		/// </summary>
		public override DataToolTypes Type {
			get {
				return DataToolTypes.CMN_Enumerate;
			}
		}
		/// <summary>
		/// Sets or gets the value of the parameter.
		/// </summary>
		public override string Value {
			get {
				string v="";

				// Checked values are joined in list order, not in the order they were set, so
				// setting "c,a" reads back as "a,c".
				if (MultiSelect) {
					bool first = true;
					foreach (int index in this.lst.CheckedIndices) {
						EnumValue e = (EnumValue)Values[index];
						if (first) {
							v = e.Value;
							first = false;
						}
						else {
							v += "," + e.Value;
						}
					}

				}
				else {
					// With nothing selected the result stays empty, which IsUndefined reports as
					// undefined.
					if (cmb.SelectedIndex >= 0) {
						EnumValue e = (EnumValue)Values[cmb.SelectedIndex];
						v = e.Value;
					}
				}
				return v;
			}
			set {
				
				this.PreviousValue = this.CurrentValue ;
				if (this.MultiSelect) {
					// Every choice is cleared first, so the new string replaces the previous
					// selection instead of adding to it.
					for (int j=0; j<Values.Count; j++) {
						lst.SetItemChecked(j, false);
						if (this.controls != null)
						{
							CheckBox box = (this.controls[j] as CheckBox);
							if (box != null)
								box.Checked = false;
						}
					}
					display_txt = "";

					// A null or empty string leaves everything unchecked and returns without
					// updating CurrentValue.
					if (!String.IsNullOrEmpty(value)) {
						// Each part must equal a stored value exactly, with no trimming: in "a, b"
						// only "a" matches. Parts that match nothing are ignored.
						String[] strings = value.Split(new char[] {','});
						for (int k=0; k<strings.Length; k++) {
							String s = strings[k];
							int j = 0;
							// j counts every entry, matching or not, so it stays equal to that
							// entry's index in lst and controls.
							foreach(EnumValue e in Values) {
								if (e.Value == s) {
									if (String.IsNullOrEmpty(display_txt)) {
										display_txt = e.Label;
									}
									else {
										display_txt += "," + e.Label;
									}
									this.lst.SetItemChecked(j, true);
									if (this.controls != null)
									{
										CheckBox box = (this.controls[j] as CheckBox);
										if (box != null)
											box.Checked = true;
									}
								}
								j++;
							}
						}
						this.CurrentValue = this.Value ;
					}
					return;
				}

				// Single-select: the first entry whose value equals the string is selected; if
				// nothing matches, the previous selection and display text stay as they were.
				int i = 0;
				foreach (EnumValue e in Values) {
					if (e.Value == value) {
						cmb.Text = e.Label;
						display_txt = e.Label;
						cmb.SelectedIndex = i;
						if (this.controls != null)
						{
							RadioButton rb = (this.controls[i] as RadioButton);
						
							if (rb != null)
								rb.Checked = true;
						}
						break;
					}
					i++;
				}
				this.CurrentValue = this.Value ;
			}
		}
		/// <summary>
		/// Sets whether the parameter is to be displayed as read-only
		/// or editable.
		/// </summary>
		public override bool DisplayOnly {
			set {
				this.IsReadOnly = value;
				// Disabling the panel disables every control inside it, whichever layout is
				// active.
				this.pnl.Enabled = !value;
			}
		}
		/// <summary>
		/// Returns the GUI form control on the parameter that allows the user
		/// to edit it.
		/// </summary>
		public override Control FormControl {
			get {
				return pnl;
			}
		}
		/// <summary>
		/// Gets the String handling component of the parameter.
		/// </summary>
		public override StringHandler TextHandler {
			get {
				return my_hdl;
			}
		}
		/// <summary>
		/// Gets the current "undefined" value of the parameter.
		/// </summary>
		public override bool IsUndefined {
			get {
				return String.IsNullOrEmpty(Value);
			}
		}
		/// <summary>
		/// Sets or gets the enum parameter's control type.
		/// </summary>
		public EnumControlTypes ControlType {
			get {
				return ctrl_type;
			}
			set {
				ctrl_type = value;
				this.controls = null;
				
				// The panel is first reset to the list box or the drop-down; the switch below
				// replaces that for the checkbox and button layouts.
				if (MultiSelect) {
					this.pnl.AutoSize = true;
					pnl.Controls.Clear();
					pnl.Controls.Add(this.lst,0,0);
				}
				else {
					pnl.Controls.Clear(); 
					pnl.Controls.Add(this.cmb,0,0);
					pnl.AutoSize = false;
					pnl.Height=25;
				}
				// ListBox needs nothing more; the two generated layouts share one path and differ
				// only in Appearance.
				switch (ctrl_type) {
					case EnumControlTypes.CheckBoxes:
					case EnumControlTypes.Buttons: {
						CheckBox cbx = null;
						RadioButton rbx = null;
						Appearance appr;
						if (ctrl_type == EnumControlTypes.CheckBoxes)
							appr = Appearance.Normal;
						else
							appr = Appearance.Button;
						
						// The array is sized from the current value count, so it covers only the
						// values present when ControlType was last applied.
						this.controls = new Control[Values.Count];
						pnl.AutoSize = true;
						pnl.Controls.Clear();
						if (MultiSelect == true) {
							// Built from the last value to the first, each box taking its checked
							// state from the list box so that the current selection survives a
							// rebuild.
							for (int j=Values.Count-1; j>=0; j--) {
								EnumValue e = (EnumValue)Values[j];
								cbx = new CheckBox();
								cbx.Appearance = appr;
								cbx.Checked = lst.GetItemChecked(j);
								cbx.Text = e.Label;
								// CheckEventHandler reads this index back to find the matching
								// list item or combo entry.
								cbx.Tag = j;
								cbx.Anchor = AnchorStyles.Left | AnchorStyles.Right ;
								// Each control is as wide as the panel minus its left and right
								// padding.
								cbx.Width = this.pnl.Width- this.pnl.Padding.Left -this.pnl.Padding.Right;
								cbx.Click += new EventHandler(CheckEventHandler);
								this.pnl.Controls.Add(cbx,0,0);
								this.controls[j] = cbx;
							}
						}
						else {
							for (int j=Values.Count-1; j>=0; j--) {
								EnumValue e = (EnumValue)Values[j];
								int index = cmb.SelectedIndex;
								rbx = new RadioButton();
								rbx.Appearance = appr;
								rbx.Text = e.Label;
								// Only the button at the combo box's selected index starts
								// checked; with no selection (-1), none does.
								rbx.Checked = (j == index);
								rbx.Tag = j;
								rbx.Anchor = AnchorStyles.Left | AnchorStyles.Right ;
								rbx.Width = this.pnl.Width- this.pnl.Padding.Left -this.pnl.Padding.Right;
								rbx.Click += new EventHandler(CheckEventHandler);
								this.pnl.Controls.Add(rbx,0,0);
								this.controls[j] = rbx;
							}
						}
					} break;
				}


			}
		}
		/// <summary>
		/// Sets or gets whether the enum can have multiple selected values.
		/// </summary>
		public bool MultiSelection {
			get {
				return MultiSelect;
			}
			set {
				this.MultiSelect = value;
				// Reapplying the layout swaps between list box and combo box. The two keep
				// separate selections, so after a switch Value reflects whatever the newly used
				// control already held.
				this.ControlType = ctrl_type;
			}
		}
		public override string BuildHTMLString() {
			return ("");
		}
		/// <summary>
		/// Duplicates a parameter in a new object.
		/// </summary>
		public override object Clone() {
			EnumInput p = new EnumInput();
			
			// Loading the definition rebuilds the values and reads the definition's attributes
			// before the source's current state is copied over them.
			p.XmlDefinition = this.myDef;
			// This OVERRIDES the XML definition.
			p.Undefined = this.Undefined;
			p.DisplayOnly = this.IsReadOnly;
			p.Mandatory = this.Mandatory;
			// Copied after the definition, so the current selection replaces the definition's
			// default.
			p.Value = this.Value;
			if (myName != null) p.myName = (string)myName.Clone();
			if (myDescr != null) p.myDescr = (string)myDescr.Clone();
			if (myHint != null) p.myHint = (string)myHint.Clone();
			if (myName != null) p.myName = (string)myName.Clone();
			p.myType = this.myType;
			p.myMenu = this.myMenu;
			p.myDef = myDef;

			return p;
		}
		/// <summary>
		/// Saves the current value of the parameter in an
		/// XmlNode item.
		/// </summary>
		/// <param name="item">The XML item to be modified. Modifies the attribute
		/// with the same name as the parameter.</param>
		public override void SaveValueInItem(XmlNode item) {
			if ((item != null) && (item.Attributes != null)) {
				XmlAttribute at = item.Attributes[this.myName];
				if (at == null) {
					// A missing attribute is created on the owning document and appended, so later
					// saves update it in place.
					at = item.OwnerDocument.CreateAttribute(this.myName);
					item.Attributes.Append(at);
				}
				if (Value != null) {
					at.Value = string.Copy(Value);
				}
				else {
					at.Value = "";
				}
			}
		}
		/// <summary>
		/// Sets the current value of the parameter from an XML item.
		/// </summary>
		/// <param name="item">The XML item to read from. Must have an attribute
		/// with the same name as the parameter.</param>
		public override void RestoreValueFromItem(XmlNode item) {
			// Items without the attribute leave the current value untouched.
			if ((item != null) && (item.Attributes != null) && (item.Attributes[myName] != null)) {
				this.Value = item.Attributes[myName].Value;
			}
		}

		/// <summary>
		/// Adds an enumeration value to an enum parameter.
		/// </summary>
		/// <param name="new_val">Adds this EnumValue to the enum parameter.</param>
		public void AddEnumerateValue(EnumValue new_val) {
			if (new_val != null) {
				// Added to all three lists together to keep their indexes aligned, then the layout
				// is applied again so the generated controls cover the new value. A null argument
				// is ignored.
				Values.Add(new_val);
				this.lst.Items.Add(new_val.Label);
				cmb.Items.Add(new_val.Label);
				this.ControlType = ctrl_type;
			}
		}
	}
}
