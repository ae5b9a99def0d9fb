/*
 * Implements a numeric filter. NumericFilterArgs holds the bounds and the mode, NumericFilterForm
 * edits them in a dialog, and NumericFilter tests string values against them in IsMatch. The
 * dialog writes straight into the same NumericFilterArgs object the filter holds, so accepting it
 * changes the filter's behaviour at once. Values are parsed with NumericInput.FormatInfo.
 * NumericSorter orders numeric strings that use a dot as the decimal separator, and EnumValue
 * pairs a value with a label and a checked flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;

namespace Parameters
{
	[Serializable()]
	public class NumericFilterArgs
	{
		// numerical filter
		public decimal Minimum;
		public decimal Maximum;
		public decimal Step;
		public decimal RangeStart;
		public decimal RangeEnd;
		/// <summary>
		/// Starts as Deactivated, so a fresh filter matches every value.
		/// </summary>
		public NumericFilterMode Mode = NumericFilterMode.Deactivated;
		public bool WithBounds;

		public NumericFilterArgs()
		{
			// Minimum, Maximum and Step only configure the input controls in the dialog; IsMatch
			// compares against RangeStart and RangeEnd.
			Minimum = Int32.MinValue;
			Maximum = Int32.MaxValue;
			Step = 1;
			RangeStart = 0;
			RangeEnd = 0;
		}
	}

	public class NumericFilterForm : System.Windows.Forms.Form
	{
		#region UI
		private System.Windows.Forms.RadioButton chkInclusive;
		private System.Windows.Forms.RadioButton chkExclusive;
		private System.Windows.Forms.CheckBox chkWithBounds;
		private System.Windows.Forms.Button btnMinToMax;
		private System.Windows.Forms.Button btnMaxToMin;
		private System.Windows.Forms.TableLayoutPanel pnlTable;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.RadioButton chkStateOff;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private NumericInput MinVal;
		private NumericInput MaxVal;
		private System.Windows.Forms.RadioButton chkGreater;
		private System.Windows.Forms.RadioButton chkLess;
		#endregion

		private NumericFilterArgs myFilter;

		public NumericFilterForm(NumericFilterArgs filter) : base()
		{
			try
			{
				// The caller's args object is kept rather than copied, and btnOK_Click writes the
				// user's choices back into it.
				myFilter = filter;
				InitializeComponent();
				// Both inputs receive this one option table, so the minimum and maximum controls
				// share the same bounds and step taken from the args.
				Hashtable opt = new Hashtable();
				opt["showas"] = "button";
				opt["mini"] = filter.Minimum.ToString(NumericInput.FormatInfo);
				opt["maxi"] = filter.Maximum.ToString(NumericInput.FormatInfo);
				opt["step"] = filter.Step.ToString(NumericInput.FormatInfo);
				MinVal = new NumericInput();
				MinVal.Options = opt;
				MinVal.Value = filter.RangeStart.ToString(NumericInput.FormatInfo);
				pnlTable.Controls.Add(MinVal.FormControl, 0, 0);
				MaxVal = new NumericInput();
				MaxVal.Options = opt;
				MaxVal.Value = filter.RangeEnd.ToString(NumericInput.FormatInfo);
				pnlTable.Controls.Add(MaxVal.FormControl, 1, 0);
				// Checking a radio button runs its CheckedChanged handler, which reads MinVal and
				// MaxVal, so this must come after both inputs exist. For Inclusive the designer
				// has already checked that button, no event fires, and the controls keep their
				// default enabled state, which suits that mode.
				switch (filter.Mode)
				{
					case NumericFilterMode.Inclusive: chkInclusive.Checked = true;break;
					case NumericFilterMode.Exclusive: chkExclusive.Checked = true;break;
					case NumericFilterMode.GreaterThan: chkGreater.Checked = true;break;
					case NumericFilterMode.LessThan: chkLess.Checked = true;break;
						
					default: chkStateOff.Checked = true;break;
				}
				chkWithBounds.Checked = filter.WithBounds;
			}
			catch(System.Exception)
			{
				// A partly built form is disposed before the exception goes on to the caller.
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try
			{
				if (disposing)
					DisposeComponents();
			}
			finally
			{
				base.Dispose( disposing );
			}
		}
		private void DisposeComponents()
		{
			if( components != null )
				components.Dispose();
		}


		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.chkInclusive = new System.Windows.Forms.RadioButton();
			this.chkExclusive = new System.Windows.Forms.RadioButton();
			this.chkWithBounds = new System.Windows.Forms.CheckBox();
			this.btnMinToMax = new System.Windows.Forms.Button();
			this.btnMaxToMin = new System.Windows.Forms.Button();
			this.pnlTable = new System.Windows.Forms.TableLayoutPanel();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.chkStateOff = new System.Windows.Forms.RadioButton();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.chkGreater = new System.Windows.Forms.RadioButton();
			this.chkLess = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// chkInclusive
			// 
			this.chkInclusive.AutoSize = true;
			this.chkInclusive.Checked = true;
			this.chkInclusive.Location = new System.Drawing.Point(12, 12);
			this.chkInclusive.Name = "chkInclusive";
			this.chkInclusive.Size = new System.Drawing.Size(74, 17);
			this.chkInclusive.TabIndex = 0;
			this.chkInclusive.TabStop = true;
			this.chkInclusive.Text = "Is in range";
			this.chkInclusive.UseVisualStyleBackColor = true;
			this.chkInclusive.CheckedChanged += new System.EventHandler(this.chkInclusive_CheckedChanged);
			// 
			// chkExclusive
			// 
			this.chkExclusive.AutoSize = true;
			this.chkExclusive.Location = new System.Drawing.Point(12, 35);
			this.chkExclusive.Name = "chkExclusive";
			this.chkExclusive.Size = new System.Drawing.Size(100, 17);
			this.chkExclusive.TabIndex = 1;
			this.chkExclusive.TabStop = true;
			this.chkExclusive.Text = "Is NOT in range";
			this.chkExclusive.UseVisualStyleBackColor = true;
			this.chkExclusive.CheckedChanged += new System.EventHandler(this.chkExclusive_CheckedChanged);
			// 
			// chkWithBounds
			// 
			this.chkWithBounds.AutoSize = true;
			this.chkWithBounds.Checked = true;
			this.chkWithBounds.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkWithBounds.Location = new System.Drawing.Point(156, 13);
			this.chkWithBounds.Name = "chkWithBounds";
			this.chkWithBounds.Size = new System.Drawing.Size(124, 17);
			this.chkWithBounds.TabIndex = 2;
			this.chkWithBounds.Text = "Including boundaries";
			this.chkWithBounds.UseVisualStyleBackColor = true;
			// 
			// btnMinToMax
			// 
			this.btnMinToMax.Location = new System.Drawing.Point(156, 35);
			this.btnMinToMax.Name = "btnMinToMax";
			this.btnMinToMax.Size = new System.Drawing.Size(154, 24);
			this.btnMinToMax.TabIndex = 3;
			this.btnMinToMax.Text = "Set min to max value";
			this.btnMinToMax.UseVisualStyleBackColor = true;
			this.btnMinToMax.Click += new System.EventHandler(this.btnMinToMax_Click);
			// 
			// btnMaxToMin
			// 
			this.btnMaxToMin.Location = new System.Drawing.Point(316, 35);
			this.btnMaxToMin.Name = "btnMaxToMin";
			this.btnMaxToMin.Size = new System.Drawing.Size(157, 24);
			this.btnMaxToMin.TabIndex = 4;
			this.btnMaxToMin.Text = "Set max to min value";
			this.btnMaxToMin.UseVisualStyleBackColor = true;
			this.btnMaxToMin.Click += new System.EventHandler(this.btnMaxToMin_Click);
			// 
			// pnlTable
			// 
			this.pnlTable.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Inset;
			this.pnlTable.ColumnCount = 2;
			this.pnlTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.pnlTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.pnlTable.Location = new System.Drawing.Point(156, 90);
			this.pnlTable.Name = "pnlTable";
			this.pnlTable.RowCount = 1;
			this.pnlTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.pnlTable.Size = new System.Drawing.Size(317, 107);
			this.pnlTable.TabIndex = 7;
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
			this.label1.Location = new System.Drawing.Point(156, 73);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(160, 17);
			this.label1.TabIndex = 5;
			this.label1.Text = "Minimum";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
			this.label2.Location = new System.Drawing.Point(313, 73);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(160, 17);
			this.label2.TabIndex = 6;
			this.label2.Text = "Maximum";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// chkStateOff
			// 
			this.chkStateOff.AutoSize = true;
			this.chkStateOff.Location = new System.Drawing.Point(12, 209);
			this.chkStateOff.Name = "chkStateOff";
			this.chkStateOff.Size = new System.Drawing.Size(138, 17);
			this.chkStateOff.TabIndex = 8;
			this.chkStateOff.TabStop = true;
			this.chkStateOff.Text = "Any number (no filtering)";
			this.chkStateOff.UseVisualStyleBackColor = true;
			this.chkStateOff.CheckedChanged += new System.EventHandler(this.chkStateOff_CheckedChanged);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(484, 13);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(56, 20);
			this.btnOK.TabIndex = 9;
			this.btnOK.Text = "Filter";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(484, 39);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(56, 20);
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// chkGreater
			// 
			this.chkGreater.AutoSize = true;
			this.chkGreater.Location = new System.Drawing.Point(12, 58);
			this.chkGreater.Name = "chkGreater";
			this.chkGreater.Size = new System.Drawing.Size(93, 17);
			this.chkGreater.TabIndex = 11;
			this.chkGreater.TabStop = true;
			this.chkGreater.Text = "Is greater than";
			this.chkGreater.UseVisualStyleBackColor = true;
			this.chkGreater.CheckedChanged += new System.EventHandler(this.chkGreater_CheckedChanged);
			// 
			// chkLess
			// 
			this.chkLess.AutoSize = true;
			this.chkLess.Location = new System.Drawing.Point(12, 81);
			this.chkLess.Name = "chkLess";
			this.chkLess.Size = new System.Drawing.Size(78, 17);
			this.chkLess.TabIndex = 12;
			this.chkLess.TabStop = true;
			this.chkLess.Text = "Is less than";
			this.chkLess.UseVisualStyleBackColor = true;
			this.chkLess.CheckedChanged += new System.EventHandler(this.chkLess_CheckedChanged);
			// 
			// NumericFilterForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(550, 239);
			this.ControlBox = false;
			this.Controls.Add(this.chkLess);
			this.Controls.Add(this.chkGreater);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.chkStateOff);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pnlTable);
			this.Controls.Add(this.btnMaxToMin);
			this.Controls.Add(this.btnMinToMax);
			this.Controls.Add(this.chkWithBounds);
			this.Controls.Add(this.chkExclusive);
			this.Controls.Add(this.chkInclusive);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NumericFilterForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Numeric filter";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Disables every range control. Leaving this mode relies on the handler of the newly
		/// checked button, since each of those sets the full enabled state itself.
		/// </summary>
		private void chkStateOff_CheckedChanged(object sender, System.EventArgs e)
		{
			if (chkStateOff.Checked)
			{
				chkWithBounds.Enabled = false;
				pnlTable.Enabled = false;
				btnMaxToMin.Enabled = false;
				btnMinToMax.Enabled = false;
				MinVal.FormControl.Enabled = false;
				MaxVal.FormControl.Enabled = false;
			}
		}

		private void btnMinToMax_Click(object sender, System.EventArgs e)
		{
			// Copies the text as it stands, without parsing it.
			MinVal.Value = MaxVal.Value;
		}

		private void btnMaxToMin_Click(object sender, System.EventArgs e)
		{
			MaxVal.Value = MinVal.Value;
		}

		/// <summary>
		/// The mode is taken from the first checked button in this order. RangeEnd is stored even
		/// for GreaterThan and LessThan, which ignore it in IsMatch.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
			decimal valMin = decimal.Parse(MinVal.Value, NumericInput.FormatInfo);
			myFilter.RangeStart = valMin;
			decimal valMax = decimal.Parse(MaxVal.Value, NumericInput.FormatInfo);
			myFilter.RangeEnd = valMax;
			myFilter.WithBounds = chkWithBounds.Checked;
			
			if (chkExclusive.Checked)
				myFilter.Mode = NumericFilterMode.Exclusive;
			else if (chkInclusive.Checked)
				myFilter.Mode = NumericFilterMode.Inclusive;
			else if (chkGreater.Checked)
				myFilter.Mode = NumericFilterMode.GreaterThan;
			else if (chkLess.Checked)
				myFilter.Mode = NumericFilterMode.LessThan;
			else
				myFilter.Mode = NumericFilterMode.Deactivated;
			// Closes the dialog, which has already been given the OK result.
			Close();
		}

		/// <summary>
		/// GreaterThan and LessThan compare only against RangeStart, so the maximum input and the
		/// copy buttons are disabled.
		/// </summary>
		private void chkGreater_CheckedChanged(object sender, System.EventArgs e)
		{
			if (chkGreater.Checked)
			{
				chkWithBounds.Enabled = true;
				pnlTable.Enabled = true;
				btnMaxToMin.Enabled = false;
				btnMinToMax.Enabled = false;
				MinVal.FormControl.Enabled = true;
				MaxVal.FormControl.Enabled = false;
			}
		}

		private void chkExclusive_CheckedChanged(object sender, System.EventArgs e)
		{
			if (chkExclusive.Checked)
			{
				chkWithBounds.Enabled = true;
				pnlTable.Enabled = true;
				btnMaxToMin.Enabled = true;
				btnMinToMax.Enabled = true;
				MinVal.FormControl.Enabled = true;
				MaxVal.FormControl.Enabled = true;
			}
		}

		private void chkInclusive_CheckedChanged(object sender, System.EventArgs e)
		{
			if (chkInclusive.Checked)
			{
				chkWithBounds.Enabled = true;
				pnlTable.Enabled = true;
				btnMaxToMin.Enabled = true;
				btnMinToMax.Enabled = true;
				MinVal.FormControl.Enabled = true;
				MaxVal.FormControl.Enabled = true;
			}
		}

		private void chkLess_CheckedChanged(object sender, System.EventArgs e)
		{
			if (chkLess.Checked)
			{
				chkWithBounds.Enabled = true;
				pnlTable.Enabled = true;
				btnMaxToMin.Enabled = false;
				btnMinToMax.Enabled = false;
				MinVal.FormControl.Enabled = true;
				MaxVal.FormControl.Enabled = false;
			}
		}
	}

	public class NumericFilter : IFilter
	{
		private NumericFilterArgs myParams;
		private DataToolTypes myType;
		private NumericFilterForm myForm;

		public NumericFilter(DataToolTypes type)
		{
			myType = type;
			myParams = new NumericFilterArgs();
			myForm=null;
		}

		/// <summary>
		/// These properties write into myParams. A form that already exists keeps the options it
		/// was built with, because the option table is read only in its constructor.
		/// </summary>
		public decimal Minimum
		{
			get
			{
				return myParams.Minimum;
			}
			set
			{
				myParams.Minimum = value;
			}
		}
		public decimal Maximum
		{
			get
			{
				return myParams.Maximum;
			}
			set
			{
				myParams.Maximum = value;
			}
		}
		public decimal Step
		{
			get
			{
				return myParams.Step;
			}
			set
			{
				myParams.Step = value;
			}
		}

		public bool Exclusive
		{
			get
			{
				return (myParams.Mode == NumericFilterMode.Exclusive);
			}
			set
			{
				// Assigning false sets Inclusive, which also reactivates a deactivated filter and
				// replaces GreaterThan or LessThan.
				if (value)
					myParams.Mode = NumericFilterMode.Exclusive;
				else
					myParams.Mode = NumericFilterMode.Inclusive;
			}
		}

		public bool WithBounds
		{
			get
			{
				return myParams.WithBounds;
			}
			set
			{
				myParams.WithBounds = value;
			}
		}

		public virtual string XPathCondition
		{
			get{return null;}
		}
		public virtual System.Windows.Forms.Control Form
		{
			get{
				// The dialog is built once and reused, and it edits myParams in place.
				if (myForm==null)
				{
					myForm = new NumericFilterForm(myParams);
				}
				return myForm;
			}
		}
		public virtual DataToolTypes Type
		{
			get{return myType;}
		}

		public virtual object Args
		{
			get{return myParams;}
			// Clearing the cached form makes the next Form access build a dialog bound to the new
			// args object.
			set{myParams = (NumericFilterArgs) value; myForm = null;}
		}

		public virtual bool IsActive
		{
			get{return (myParams.Mode != NumericFilterMode.Deactivated);}
		}

		/// <summary>
		/// Deactivated accepts anything, even null. Otherwise null or text that cannot be parsed is
		/// rejected. Example with range 1 to 5: Inclusive with bounds accepts "5", and without
		/// bounds rejects it.
		/// </summary>
		public virtual bool IsMatch(string value)
		{
			if (myParams.Mode == NumericFilterMode.Deactivated)
				return true;
			if (value == null)
				return false;
			decimal val = 0;
			try
			{
				val = decimal.Parse(value, NumericInput.FormatInfo);
			}
			catch (System.Exception )
			{
				return false;
			}
			NumericFilterArgs args = myParams;
			switch (args.Mode)
			{
				case NumericFilterMode.Inclusive:
					if (args.WithBounds)
						return ((val >= args.RangeStart)
							&& (val <= myParams.RangeEnd));
					else
						return ((val > args.RangeStart)
							&& (val < myParams.RangeEnd));
				// Here WithBounds treats the bounds as part of the excluded range. With range 1 to
				// 5, "5" is rejected when WithBounds is on and accepted when it is off.
				case NumericFilterMode.Exclusive:
					if (args.WithBounds)
						return ((val < args.RangeStart)
							|| (val > myParams.RangeEnd));
						else
							return ((val <= args.RangeStart)
								|| (val >=  myParams.RangeEnd));
				case NumericFilterMode.GreaterThan:
					if (args.WithBounds)
						return (val >= args.RangeStart);
					return (val > args.RangeStart);
				case NumericFilterMode.LessThan:
					if (args.WithBounds)
						return (val <= args.RangeStart);
					return (val < args.RangeStart);
			}				
			// Reached only for a mode value not handled above.
			return false;
		}

		/// <summary>
		/// The order is not checked. With start 5 and end 1, Inclusive mode matches nothing.
		/// </summary>
		public void SetRange(decimal start, decimal end)
		{
			myParams.RangeStart = start;
			myParams.RangeEnd = end;
		}

		/// <summary>
		/// Each of "mini", "maxi" and "step" is applied only if it parses; a bad value is ignored
		/// and the previous setting stays.
		/// </summary>
		public virtual void GetTypeOptions(System.Collections.Hashtable opt)
		{
			if (opt!=null)
			{
				if (opt.ContainsKey("mini"))
				{
					string mini = (string) opt["mini"];
					try
					{
						decimal val = decimal.Parse(mini, NumericInput.FormatInfo);
						this.myParams.Minimum=val;
					}
					catch(System.Exception )
					{
					}
				}
				if (opt.ContainsKey("maxi"))
				{
					string maxi = (string)opt["maxi"];
					try
					{
						decimal val = decimal.Parse(maxi, NumericInput.FormatInfo);
						this.myParams.Maximum=val;
					}
					catch(System.Exception )
					{
					}
				}
				if (opt.ContainsKey("step"))
				{
					string step = (string) opt["step"];
					try
					{
						decimal val = decimal.Parse(step, NumericInput.FormatInfo);
						this.myParams.Step=val;
					}
					catch(System.Exception )
					{
					}
				}
			}
		}
	}

	/// <summary>
	/// Compares strings as decimals. If either string fails to parse, the pair counts as equal.
	/// </summary>
	public class NumericSorter : System.Collections.IComparer
	{
		public NumberFormatInfo decimaldef;

		public NumericSorter() : base()
		{
			NumberFormatInfo numinfo = new NumberFormatInfo();
			decimaldef = numinfo;
			// Fixes the decimal separator at "." no matter what the current culture is.
			numinfo.NumberDecimalSeparator = ".";
		}

		public virtual int Compare(object x, object y) // IComparer.Compare
		{
			decimal myx = 0;
			decimal myy = 0;
			try
			{
				myx = decimal.Parse((string)x, decimaldef);
				myy = decimal.Parse((string)y, decimaldef);
			}
			catch (System.FormatException )
			{
				return 0;
			}
			if (myx == myy)
				return 0;
			// Equality was handled above, so only 1 or -1 remains. For example, "2.5" against "10"
			// gives -1.
			int toreturn = 1;
			if (myx <= myy)
				toreturn = -toreturn;
			return toreturn;
		}

	}

	[Serializable()]
	public class EnumValue
	{
		public string Value;
		public string Label;
		public bool Checked;

		/// <summary>
		/// A new entry starts unchecked.
		/// </summary>
		public EnumValue(string value, string label) : base()
		{
			Value = value;
			Label = label;
			Checked = false;
		}
	}
}
