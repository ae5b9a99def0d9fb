/*
 * Wraps a DateTimePicker as a parameter whose value is the picker's date turned into a string.
 * Setting Value parses the text and moves the picker, which fires dateChanged and raises the
 * value-changed event when the date actually differs. Text that fails to parse leaves the picker
 * as it was and marks the parameter undefined. Clone, save and restore all pass through that
 * string, so the stored form is whatever DateTime.ToString gives in the current culture.
 */
using System;
using Parameters; 
using System.Xml; 

using System.Windows.Forms; 
using System.Drawing;
using System.Collections;
namespace Parameters
{
	/// <summary> The parameter associated to a Date (Tool type <c>CMN_DateTime</c>).
	/// Uses a <c>DateTimePicker</c> instance.</summary>
	///	<remarks> 
	///The DateInput class inherits from <see cref="Parameters.BaseParameter" />. 
	/// </remarks>
	[Serializable()]public class DateInput : BaseParameter
	{
		
		
		///<summary>Control where the datetime is displayed (<see cref="BaseParameter.FormControl"/>).</summary>
		[NonSerialized]private DateTimePicker dtpick; 		
		[NonSerialized]private Control fld; 
	 
		///<summary>The dateChanged method is used as listener to check if the date is changed.</summary>
		private void dateChanged(Object sender,EventArgs e)
		{ 
			// Any change of date, by the user or through Value, counts as a defined value.
			Undefined = false;
			raise_OnValueChanged(this,new ParameterValueChangedEventArgs(PreviousValue,Value)); 
		}

		/// <summary>Constructor</summary>
		public DateInput() : base()
		{
			this.dtpick = new DateTimePicker();
			
			this.dtpick.Format = DateTimePickerFormat.Custom;
			// This format only shapes what the picker shows; the Value getter uses the culture's
			// default ToString, not this pattern.
			this.dtpick.CustomFormat = "dd/MM/yyyy HH:mm:ss";
			
			
				this.dtpick.MinDate = DateTimePicker.MinimumDateTime;
							
			this.dtpick.Visible = true;

			dtpick.Size = new Size(200,20);
			
			dtpick.ValueChanged+=new EventHandler(dateChanged);
			
			type_name = "DATETIME";


		}

		///<summary>Overriden.</summary>
		public override DataToolTypes Type
		{
			get
			{
				return DataToolTypes.CMN_DateTime;
			}
		}
		/// <summary>Gets or sets the value of the control</summary>
		///	<value> The parameter value is the string representation of the value entered in the control </value>
		public override String Value
		{
			get{return this.dtpick.Value.ToString();}
			set
			{
				DateTime date;
				try
				{
					// Captured before parsing, so PreviousValue moves even when the new text is
					// rejected.
					PreviousValue = Value;
					
					// Parse throws on null or unreadable text, and the picker throws on a date
					// outside its MinDate and MaxDate; both cases end in the catch below.
					date = DateTime.Parse(value);
					this.dtpick.Value = date;
					
					string s = Value;
					CurrentValue = s;
					Undefined = string.IsNullOrEmpty(s);
				}
				catch (Exception )
				{
					// The picker keeps its old date, so Value still returns a date while the
					// parameter reads as undefined.
					Undefined = true;
				}
				
			}
		}
		///<summary>Overriden</summary>
		public override Object Tag
		{
			get{return this.dtpick.Tag;}
			set{this.dtpick.Tag = value;}
		}

		///<summary>Overriden</summary>
		public override Boolean DisplayOnly
		{
			// Display-only is just the picker being disabled, with no separate flag kept here.
			get{return !this.dtpick.Enabled;}
			set{this.dtpick.Enabled = !value;}
		}
		///<summary>Overriden.</summary>
		public override Control FormControl
		{
			get{return this.dtpick;}
		}


		///<summary>Overriden</summary>
		public override Hashtable Options
		{
			set
			{	
				myOptions = value;
				if (value != null)
				{	
					if (value["mandatory"] != null)
					{
						String opt = (String) value["mandatory"];
						Mandatory = opt == "yes";
					}

					if (value["readonly"] != null)
					{
						String opt1 = (String) value["readonly"];
						DisplayOnly = (opt1 == "yes");

					}
				}
				

				

			}
		}
		
		/// <summary>Overriden</summary>
		public override string BuildHTMLString()
		{

			return "<INPUT TYPE='TEXT' NAME='" + myName + "'" + " VALUE='" + Value + "'>";
		}

		/// <summary>Overriden</summary>
		public override Object Clone()
		{
			DateInput d = new DateInput();
			d.XmlDefinition = myDef;
			d.DisplayOnly = IsReadOnly;
			d.Mandatory = Mandatory;
			d.Value = this.dtpick.Value.ToString();
			// Copied after setting Value, because the setter would otherwise mark the copy as
			// defined.
			d.Undefined = Undefined;

			String newName,newDescr,newHint;
			
			if ((newName = myName) != null)
				d.myName = (String) (newName.Clone());
			
			
			if ((newDescr = myDescr) != null)
				d.myDescr = (String) (newDescr.Clone());
			
			if ((newHint = myHint) != null)
				d.myHint = (String)(newHint.Clone());
			
			d.myType = myType;    
			
			d.myMenu = myMenu;
			
			d.myDef = myDef; 

			return d; 
		}
		///<summary>Overriden.</summary>
		public override void SaveValueInItem(XmlNode item) 
		{
			XmlAttribute att; 
			if ( item != null && item.Attributes != null) 
			{
				att = item.Attributes[myName];
				if (att == null) 
				{
					att = item.OwnerDocument.CreateAttribute(myName);
					item.Attributes.Append(att);
				}
				if (Value != null)
					att.Value = String.Copy(Value);
				else
					att.Value = "";
			}
			
		}

	  ///<summary>Overriden.</summary>
		public override void RestoreValueFromItem(XmlNode item) 
		{
			
			// Goes through the Value setter, so a stored string that no longer parses leaves the
			// parameter undefined instead of throwing.
			if ((item != null) && (item.Attributes != null) && (item.Attributes[myName] != null))
				Value = item.Attributes[myName].Value;
		}
		
	}
}
