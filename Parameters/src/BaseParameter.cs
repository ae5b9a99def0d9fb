/*
 * Keeps one text parameter in a WinForms TextBox. It is configured from an XML definition node and
 * an options table, tracks the initial, previous and current text, and raises ValueChanged when
 * the box loses focus. Mandatory parameters left empty are tinted salmon. The value can be written
 * to and read back from an XML attribute named after the parameter, or rendered as a label or an
 * HTML input. Most members are virtual so derived parameters can replace the field's behaviour.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;

namespace Parameters;

public class BaseParameter : IParameter
{
	protected bool IsReadOnly;

	protected bool Mandatory;

	protected bool Undefined;

	protected string InitValue;

	protected string CurrentValue;

	protected string PreviousValue;

	protected string type_name;

	protected string myHint;

	protected DataToolTypes myType;

	protected Hashtable myOptions;

	protected ContextMenuStrip myMenu;

	protected TextBox myField;

	protected XmlNode myDef;

	protected string myName;

	protected string myDescr;

	protected Color myColor;

	protected ToolTip myTip;

	protected int myNumberOfLines;

	protected int myMaxNumberOfChars;

	/// <summary>
	/// Shared by every instance and incremented once per construction, including clones, to give
	/// default names such as PARAM0, then PARAM1.
	/// </summary>
	protected static int Counter = 0;

	/// <summary>
	/// Subscribers are forwarded to the private OnValueChanged event, which both Field_OnChange and
	/// raise_OnValueChanged invoke.
	/// </summary>
	public virtual event ParameterValueChangedEventHandler ValueChanged
	{
		add
		{
			this.OnValueChanged += value;
		}
		remove
		{
			this.OnValueChanged -= value;
		}
	}

	private event ParameterValueChangedEventHandler OnValueChanged;

	public int NumberOfLines
	{
		get
		{
			return myNumberOfLines;
		}
		set
		{
			// Values of 1 or less give a single-line box stored as 1. For 3 lines with a font
			// height of 13, the height is (13 + 2) * 3 = 45.
			myField.Multiline = value > 1;
			if (myField.Multiline)
			{
				myNumberOfLines = value;
				myField.Height = (myField.Font.Height + 2) * value;
				myField.AcceptsReturn = true;
				myField.AcceptsTab = true;
			}
			else
			{
				myNumberOfLines = 1;
				myField.Height = myField.Font.Height;
				myField.AcceptsReturn = false;
				myField.AcceptsTab = false;
			}
		}
	}

	public int MaxNumberOfChars
	{
		get
		{
			return myMaxNumberOfChars;
		}
		set
		{
			// The starting value is 0, so assigning 0 before any other value leaves the field's
			// MaxLength untouched.
			if (value != myMaxNumberOfChars)
			{
				myField.MaxLength = value;
				myMaxNumberOfChars = value;
			}
		}
	}

	public virtual Hashtable Options
	{
		get
		{
			return myOptions;
		}
		set
		{
			// Only present keys are applied, and each entry must hold a string or the cast throws.
			// "mandatory" and "readonly" are true only for exactly "yes". An unparsable "lines"
			// falls back to 1, for example "abc" gives 1, and an unparsable "length" falls back to
			// 0.
			myOptions = value;
			if (value == null)
			{
				return;
			}
			if (value["mandatory"] != null)
			{
				string mandatory = (string)value["mandatory"];
				Mandatory = mandatory == "yes";
			}
			if (value["readonly"] != null)
			{
				string readOnly = (string)value["readonly"];
				DisplayOnly = readOnly == "yes";
			}
			if (value["lines"] != null)
			{
				string lines = (string)value["lines"];
				try
				{
					NumberOfLines = int.Parse(lines);
				}
				catch (Exception)
				{
					NumberOfLines = 1;
				}
			}
			if (value["length"] != null)
			{
				string length = (string)value["length"];
				try
				{
					MaxNumberOfChars = int.Parse(length);
				}
				catch (Exception)
				{
					MaxNumberOfChars = 0;
				}
			}
		}
	}

	public virtual XmlNode XmlDefinition
	{
		get
		{
			return myDef;
		}
		set
		{
			// Each attribute is optional; a missing one keeps the current setting. OPTIONS is
			// applied before DEFAULT_VALUE, and the default goes through Value, so it also becomes
			// the initial value that HasChanged compares against.
			myDef = value;
			if (value == null)
			{
				return;
			}
			if (value.Attributes["NAME"] != null)
			{
				string name = value.Attributes["NAME"].Value;
				myName = name;
				myField.Name = name;
			}
			if (value.Attributes["TYPE"] != null)
			{
				type_name = value.Attributes["TYPE"].Value;
			}
			if (value.Attributes["OPTIONS"] != null)
			{
				ParametersManager.SetParameterOptions(this, value.Attributes["OPTIONS"].Value);
			}
			if (value.Attributes["DESC"] != null)
			{
				myDescr = value.Attributes["DESC"].Value;
			}
			if (value.Attributes["DEFAULT_VALUE"] != null)
			{
				Value = value.Attributes["DEFAULT_VALUE"].Value;
			}
			if (value.Attributes["HELP"] != null)
			{
				myHint = value.Attributes["HELP"].Value;
			}
		}
	}

	public virtual string Name
	{
		get
		{
			return myName;
		}
		set
		{
			myName = value;
			myField.Name = value;
		}
	}

	public virtual string Description
	{
		get
		{
			return myDescr;
		}
		set
		{
			myDescr = value;
		}
	}

	public virtual string Hint
	{
		get
		{
			return myHint;
		}
		set
		{
			myHint = value;
		}
	}

	public virtual DataToolTypes Type => myType;

	public virtual string TypeName => type_name;

	public virtual string Value
	{
		get
		{
			return myField.Text;
		}
		set
		{
			// The previous text is recorded before overwriting. Both the field and InitValue
			// receive the new text, so HasChanged is false right after assignment. Null and empty
			// both become "".
			PreviousValue = myField.Text;
			if (!string.IsNullOrEmpty(value))
			{
				InitValue = myField.Text = value;
			}
			else
			{
				InitValue = "";
				myField.Text = "";
			}
			string text = myField.Text;
			CurrentValue = text;
			Undefined = string.IsNullOrEmpty(text);
		}
	}

	public virtual ToolTip Tip
	{
		get
		{
			return myTip;
		}
		set
		{
			// The parameter owns its tooltip: replacing it disposes the old one.
			myTip?.Dispose();
			myTip = value;
		}
	}

	public virtual bool IsMandatory
	{
		get
		{
			return Mandatory;
		}
		set
		{
			Mandatory = value;
		}
	}

	public virtual bool IsUndefined => Undefined;

	/// <summary>
	/// Compares against the live field text. After Value = "a", typing "b" makes this true, and
	/// typing "a" again makes it false.
	/// </summary>
	public virtual bool HasChanged => InitValue != Value;

	public virtual object UserSettings
	{
		get
		{
			return null;
		}
		set
		{
		}
	}

	public virtual object Tag
	{
		get
		{
			return myField.Tag;
		}
		set
		{
			myField.Tag = value;
		}
	}

	public virtual bool DisplayOnly
	{
		get
		{
			return IsReadOnly;
		}
		set
		{
			// Read-only is shown by disabling the box, not by making it read-only.
			myField.Enabled = !value;
			IsReadOnly = value;
		}
	}

	public virtual ContextMenuStrip ContextMenu => myMenu;

	public virtual Control FormControl => myField;

	public virtual BitmapHandler DrawHandler => null;

	public virtual StringHandler TextHandler => null;

	public virtual XmlHandler XmlNodeHandler => null;

	/// <summary>
	/// Undefined is refreshed for every parameter, but only mandatory ones change colour: salmon
	/// when empty, otherwise back to myColor.
	/// </summary>
	protected void CheckStatus()
	{
		Undefined = string.IsNullOrEmpty(myField.Text);
		if (!Mandatory)
		{
			return;
		}
		if (Undefined)
		{
			myField.BackColor = Color.FromKnownColor(KnownColor.Salmon);
		}
		else
		{
			myField.BackColor = myColor;
		}
	}

	private void InitObject()
	{
		myHint = null;
		InitValue = "";
		Mandatory = false;
		Undefined = true;
		IsReadOnly = false;
		myOptions = new Hashtable();
		myMenu = null;
		myColor = Color.FromKnownColor(KnownColor.Window);
		myType = DataToolTypes.CMN_String;
		// Goes through the Tip property; myTip is still null here, so nothing is disposed.
		Tip = null;
		type_name = "STR";
		myField = new TextBox();
		myName = $"PARAM{Counter++}";
		myField.Name = myName;
		myField.Multiline = false;
		// Changes are reported when focus leaves the box, not on each keystroke.
		myField.Leave += Field_OnChange;
		myField.Padding = new Padding(2);
		myMaxNumberOfChars = 0;
		myNumberOfLines = 1;
	}

	private void Field_OnChange(object sender, EventArgs e)
	{
		// Leave fires even if the text did not change, so handlers can receive equal old and new
		// values. PreviousValue is advanced only after the handlers run.
		ParameterValueChangedEventArgs args = new ParameterValueChangedEventArgs(PreviousValue, myField.Text);
		this.OnValueChanged?.Invoke(this, args);
		PreviousValue = myField.Text;
		CheckStatus();
	}

	public BaseParameter(string initValue)
	{
		InitObject();
		Value = initValue;
	}

	public BaseParameter()
	{
		InitObject();
	}

	protected void raise_OnValueChanged(object sender, ParameterValueChangedEventArgs e)
	{
		this.OnValueChanged?.Invoke(sender, e);
	}

	public virtual Control BuildLabel(string TypeFace, FontStyle Style, ushort Size)
	{
		// The background images come from the "Parameters.Resources" resources of this assembly;
		// Size is taken in points.
		ResourceManager rm = new ResourceManager("Parameters.Resources", Assembly.GetExecutingAssembly());
		Label label = new Label();
		label.Font = new Font(TypeFace, Size, Style, GraphicsUnit.Point, (byte)0);
		label.Text = myDescr;
		label.AutoSize = false;
		label.Padding = new Padding(4, 2, 4, 2);
		if (Mandatory)
		{
			label.BackgroundImage = (Image)rm.GetObject("labelbgmandatory");
		}
		else
		{
			label.BackgroundImage = (Image)rm.GetObject("labelbg");
		}
		label.BackgroundImageLayout = ImageLayout.Stretch;
		return label;
	}

	public virtual string BuildHTMLString()
	{
		// The current text is HTML-encoded with WebUtility before it is placed in the VALUE
		// attribute.
		return $"<INPUT TYPE='TEXT' NAME='{myField.Name}' VALUE='{WebUtility.HtmlEncode(myField.Text)}'>";
	}

	public virtual void SaveValueInItem(XmlNode item)
	{
		// The attribute named after the parameter is created if absent, and a null value is stored
		// as "".
		if (item != null && item.Attributes != null)
		{
			XmlAttribute xmlAttribute = item.Attributes[myName];
			if (xmlAttribute == null)
			{
				xmlAttribute = item.OwnerDocument.CreateAttribute(myName);
				item.Attributes.Append(xmlAttribute);
			}
			if (Value != null)
			{
				xmlAttribute.Value = string.Copy(Value);
			}
			else
			{
				xmlAttribute.Value = "";
			}
		}
	}

	public virtual void RestoreValueFromItem(XmlNode item)
	{
		if (item != null && item.Attributes != null && item.Attributes[myName] != null)
		{
			// Only an existing attribute is read. PreviousValue is then set to the restored text,
			// so the next Leave reports changes relative to it.
			Value = item.Attributes[myName].Value;
			PreviousValue = myField.Text;
		}
	}

	public virtual object Clone()
	{
		// Initializer order matters: XmlDefinition is applied after the size settings and can set
		// name, options and value, but the later Value assignment replaces any default with this
		// field's text. The name copied below overrides a NAME attribute. Handlers and the tooltip
		// are not copied, and the menu reference is shared.
		BaseParameter obj = new BaseParameter
		{
			MaxNumberOfChars = myMaxNumberOfChars,
			NumberOfLines = myNumberOfLines,
			XmlDefinition = myDef,
			Undefined = Undefined,
			DisplayOnly = IsReadOnly,
			Mandatory = Mandatory,
			Value = myField.Text,
			myColor = myColor
		};
		if (myField.Name != null)
		{
			string name = (string)myField.Name.Clone();
			obj.myName = name;
			obj.myField.Name = name;
		}
		if (myDescr != null)
		{
			obj.myDescr = (string)myDescr.Clone();
		}
		if (myHint != null)
		{
			obj.myHint = (string)myHint.Clone();
		}
		obj.myType = myType;
		obj.myMenu = myMenu;
		obj.myDef = myDef;
		return obj;
	}
}
