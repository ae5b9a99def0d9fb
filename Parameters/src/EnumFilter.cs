/*
 * Filters data by enumerated values: EnumFilterArgs holds a mode and a list of EnumValue entries,
 * EnumFilterForm lets the user edit both, and EnumFilter decides whether a value passes. The form
 * writes its results straight into the args object the filter owns, so the Checked flag set in the
 * dialog is what IsMatch later tests. Inclusive mode passes values that match a checked entry,
 * exclusive mode passes values that match none, and the deactivated mode passes everything.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace Parameters
{
	/// <summary>
	/// Parameters and constants for use in enumerate filtering.
	/// </summary>
	[Serializable] public class EnumFilterArgs 
	{
		/// <summary>
		/// The filter mode, i.e. whether values are to taken as included or excluded
		/// from the filtered display.
		/// </summary>
		public EnumFilterMode Mode;
		/// <summary>
		/// A collection of enumerated values.
		/// </summary>
		public ArrayList Values;
		/// <summary>
		/// Original constructor. Sets Mode=Deactivated and clears Values.
		/// </summary>
		public EnumFilterArgs()
		{
			// A new filter starts deactivated, so every value passes until a mode is chosen.
			Mode = EnumFilterMode.Deactivated;
			Values = new ArrayList();
		}
	}


}
namespace Parameters
{

	/// <summary>
	/// Designer-generated user form for setting enumerate filter modes and values.
	/// </summary>
	public class EnumFilterForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.RadioButton chkInclusive;
		private System.Windows.Forms.RadioButton chkExclusive;
		private System.Windows.Forms.RadioButton chkStateOff;
		/// <summary>
		/// Rows are matched to myFilter.Values by position, so the list must show the same entries
		/// in the same order.
		/// </summary>
		private System.Windows.Forms.CheckedListBox chklstValues;
		private System.Windows.Forms.Button btnChkAll;
		private System.Windows.Forms.Button btnChkNone;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		// My parameters.
		private EnumFilterArgs myFilter;

		/// <summary>
		/// An EnumFilterForm constructor
		/// </summary>
		/// <param name="filter">The EnumFilterArgs to edit</param>
		public EnumFilterForm(EnumFilterArgs filter)
		{
			InitializeComponent();
			myFilter = filter;
			foreach (EnumValue val in filter.Values) {
				chklstValues.Items.Add(val.Label, val.Checked);
			}
			if (filter.Mode == EnumFilterMode.Inclusive) chkInclusive.Checked = true;
			else if (filter.Mode == EnumFilterMode.Exclusive) chkExclusive.Checked = true;
			else chkStateOff.Checked = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		protected override void Dispose( bool disposing ) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}    
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent() {
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.chkInclusive = new System.Windows.Forms.RadioButton();
			this.chkExclusive = new System.Windows.Forms.RadioButton();
			this.chkStateOff = new System.Windows.Forms.RadioButton();
			this.chklstValues = new System.Windows.Forms.CheckedListBox();
			this.btnChkAll = new System.Windows.Forms.Button();
			this.btnChkNone = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(420, 12);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(56, 20);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "Filter";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(420, 38);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(56, 20);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// chkInclusive
			// 
			this.chkInclusive.AutoSize = true;
			this.chkInclusive.Location = new System.Drawing.Point(12, 15);
			this.chkInclusive.Name = "chkInclusive";
			this.chkInclusive.Size = new System.Drawing.Size(158, 17);
			this.chkInclusive.TabIndex = 0;
			this.chkInclusive.TabStop = true;
			this.chkInclusive.Text = "One of the selected values :";
			this.chkInclusive.UseVisualStyleBackColor = true;
			// 
			// chkExclusive
			// 
			this.chkExclusive.AutoSize = true;
			this.chkExclusive.Location = new System.Drawing.Point(12, 41);
			this.chkExclusive.Name = "chkExclusive";
			this.chkExclusive.Size = new System.Drawing.Size(164, 17);
			this.chkExclusive.TabIndex = 1;
			this.chkExclusive.TabStop = true;
			this.chkExclusive.Text = "None of the selected values :";
			this.chkExclusive.UseVisualStyleBackColor = true;
			// 
			// chkStateOff
			// 
			this.chkStateOff.AutoSize = true;
			this.chkStateOff.Location = new System.Drawing.Point(12, 164);
			this.chkStateOff.Name = "chkStateOff";
			this.chkStateOff.Size = new System.Drawing.Size(129, 17);
			this.chkStateOff.TabIndex = 5;
			this.chkStateOff.TabStop = true;
			this.chkStateOff.Text = "Any value (no filtering)";
			this.chkStateOff.UseVisualStyleBackColor = true;
			this.chkStateOff.CheckedChanged += new System.EventHandler(this.chkStateOff_CheckedChanged);
			// 
			// chklstValues
			// 
			this.chklstValues.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.chklstValues.FormattingEnabled = true;
			this.chklstValues.Location = new System.Drawing.Point(176, 15);
			this.chklstValues.Name = "chklstValues";
			this.chklstValues.Size = new System.Drawing.Size(232, 122);
			this.chklstValues.TabIndex = 2;
			// 
			// btnChkAll
			// 
			this.btnChkAll.Location = new System.Drawing.Point(270, 143);
			this.btnChkAll.Name = "btnChkAll";
			this.btnChkAll.Size = new System.Drawing.Size(66, 23);
			this.btnChkAll.TabIndex = 3;
			this.btnChkAll.Text = "Check all";
			this.btnChkAll.UseVisualStyleBackColor = true;
			this.btnChkAll.Click += new System.EventHandler(this.btnChkAll_Click);
			// 
			// btnChkNone
			// 
			this.btnChkNone.Location = new System.Drawing.Point(342, 143);
			this.btnChkNone.Name = "btnChkNone";
			this.btnChkNone.Size = new System.Drawing.Size(66, 23);
			this.btnChkNone.TabIndex = 4;
			this.btnChkNone.Text = "Clear";
			this.btnChkNone.UseVisualStyleBackColor = true;
			this.btnChkNone.Click += new System.EventHandler(this.btnChkNone_Click);
			// 
			// EnumFilterForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(488, 193);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnChkNone,
																		  this.btnChkAll,
																		  this.chklstValues,
																		  this.chkStateOff,
																		  this.chkExclusive,
																		  this.chkInclusive,
																		  this.btnCancel,
																		  this.btnOK});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EnumFilterForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Enumerate filter";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		/// <summary>
		/// Selects all items in the checked list box.
		/// </summary>
		private void btnChkAll_Click(object sender, System.EventArgs e) {
			for (int i=0; i<chklstValues.Items.Count; i++) {
				chklstValues.SetItemChecked(i, true);
			}
		}
		/// <summary>
		/// Deselects all items in the checked list box.
		/// </summary>
		private void btnChkNone_Click(object sender, System.EventArgs e) {
			for (int i=0; i<chklstValues.Items.Count; i++) {
				chklstValues.SetItemChecked(i, false);
			}
		}
		/// <summary>
		/// Stores the user input values in the EnumFilterArgs object,
		/// sets the DialogResult to DialogResult.OK, then closes.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e) {
			// Update parameters with new values.
			this.DialogResult=DialogResult.OK;
			// Exclusive is tested first; when neither Inclusive nor Exclusive is checked, whether
			// the off option is chosen or nothing is, the filter is deactivated.
			if (chkExclusive.Checked) {
				myFilter.Mode = EnumFilterMode.Exclusive;
			}
			else if (chkInclusive.Checked) {
				myFilter.Mode = EnumFilterMode.Inclusive;
			}
			else {
				myFilter.Mode = EnumFilterMode.Deactivated;
			}
			int i = 0;
			// Copies each row's check into the entry at the same position; entries are changed in
			// place, so the filter sees them without Values being reassigned.
			foreach(EnumValue val in myFilter.Values) {
				val.Checked = chklstValues.GetItemChecked(i);
				i++;
			}
			Close();
		}
		/// <summary>
		/// Enables or disables the selections in the sheet as needed.
		/// </summary>
		private void chkStateOff_CheckedChanged(object sender, System.EventArgs e) {
			// With no filtering chosen, the value list and its buttons are locked, although their
			// checks are still saved on OK.
			chklstValues.Enabled = !chkStateOff.Checked;
			btnChkAll.Enabled = !chkStateOff.Checked;
			btnChkNone.Enabled = !chkStateOff.Checked;
		}
	}
}
namespace Parameters
{
	/// <summary>
	/// Enumerated parameter filter - knows how to cooperate with enumerate tools.
	/// </summary>
	public class EnumFilter : IFilter
	{
		/// <summary>
		/// Shared with the dialog; its Mode and the entries' Checked flags drive IsMatch.
		/// </summary>
		private EnumFilterArgs myParams;
		private DataToolTypes myType;
		/// <summary>
		/// Created on the first read of Form and reused until Args or Values is assigned.
		/// </summary>
		private EnumFilterForm myForm;

		/// <summary>
		/// Original constructor.
		/// </summary>
		/// <param name="type">DataToolType</param>
		public EnumFilter(DataToolTypes type) 
		{
			myType = type;
			myParams = new EnumFilterArgs();
			myForm = null;
		}

		/// <summary>
		/// Gets and sets the values collection for the enumerate filter.
		/// </summary>
		public ArrayList Values {
			get {
				return myParams.Values;
			}
			set {
				// Replaces the list object inside the current args rather than the args object
				// itself; the dialog, whose rows follow the list, is built again on the next read.
				myParams.Values = value;
				myForm = null;
			}
		}

		/// <summary>
		/// Returns the XPath condition as a string.
		/// </summary>
		public virtual string XPathCondition {
			get {
				return null;
			}
		}
		/// <summary>
		/// Gets and sets the EnumFilterArgs parameter values.
		/// </summary>
		public virtual Object Args {
			get {
				return myParams;
			}
			set {
				// Any object that is not an EnumFilterArgs throws InvalidCastException here.
				myParams = (EnumFilterArgs)value;
				myForm = null;
			}
		}
		/// <summary>
		/// Loads, then returns the EnumFilterForm object.
		/// </summary>
		public virtual Control Form {
			get {
				if (myForm == null) {
					myForm = new EnumFilterForm(myParams);
				}
				return myForm;
			}
		}
		/// <summary>
		/// Returns the tool type that was entered with the constructor.
		/// </summary>
		public virtual DataToolTypes Type {
			get {
				return myType;
			}
		}
		/// <summary>
		/// Tells whether the filter is active or not. (If the filter mode is
		/// Deactivated, returns false, otherwise assumes the filter is active and
		/// returns true.)
		/// </summary>
		public virtual bool IsActive { 
			get{
				return (myParams.Mode != EnumFilterMode.Deactivated);
			}
		}
		/// <summary>
		/// Tells if a value passes the filter or not. Returns true if the filter mode
		/// is Deactivated, or if the inclusive/exclusive condition is met:
		/// <c>inclusive => match any, exclusive => match none</c>.
		/// A filter without values passes only in exclusive mode.
		/// </summary>
		/// <param name="value">the value</param>
		/// <returns>true if the value passes</returns>
		public virtual bool IsMatch(string value) {
			bool result;
			EnumFilterArgs args = this.myParams;
			switch (args.Mode) {
				case EnumFilterMode.Deactivated: {		//Filter is unused. Match.
					result = true;
					break;
				}
				default: {		//Mode is active.
					// With an active mode but no entries, exclusive passes everything and
					// inclusive passes nothing.
					if (args.Values == null)	{			//No values in the filter. Act as per the mode.
						result = (args.Mode == EnumFilterMode.Exclusive);
					}
					else {
						if (args.Values.Count == 0) {		//No values in the filter. Act as per the mode.
							result = (myParams.Mode == EnumFilterMode.Exclusive);
						}
						else {
							// When there are entries, a null value fails in both active modes.
							if (value == null)	{				//Nothing to compare.
								result = false;
							}
							else {
								// Starts from the no-match answer and flips it on the first
								// checked entry with an equal value: with a and b checked, "a"
								// passes inclusive and fails exclusive, while "c" does the
								// reverse. Unchecked entries never count as a match.
								result = (myParams.Mode == EnumFilterMode.Exclusive);
								foreach(EnumValue val in myParams.Values) {
									if ((val.Checked) && (val.Value == value)) {
										result = (myParams.Mode == EnumFilterMode.Inclusive);
										break;
									}
								}
							}
						}
					}
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// This function will silently do nothing as enum filters have no options.
		/// </summary>
		/// <param name="opt">Ignored.</param>
		public virtual void GetTypeOptions(Hashtable opt) {
		}
	}
}
