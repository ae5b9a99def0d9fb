/*
 * Small dialog that edits a BooleanFilterArgs in place, using three radio buttons: "Is true", "Is
 * false" and "no filtering". The constructor turns the args into a selection, and only the Filter
 * button writes the selection back; Cancel closes the dialog and leaves the args unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Parameters
{
	/// <summary>
	/// A simple form for choosing filtering options for boolean parameters
	/// </summary>
	/// <example>
	/// BooleanFilterArgs args = new BooleanFilterArgs();
	/// BooleanFilterForm f = new BooleanFilterForm(args);
	/// 
	/// if (f.ShowDialog() == DialogResult.OK)
	/// {
	///	......
	/// }
	/// </example>
	public class BooleanFilterForm : Form
	{
		Button btnOK;
		Button btnCancel;
		RadioButton chkTrue;
		RadioButton chkFalse;
		RadioButton chkStateOff;
		private System.ComponentModel.Container components;
		BooleanFilterArgs myFilter;

		/// <summary>
		/// A BooleanFiterForm constructor
		/// </summary>
		/// <param name="filter">The BooleanFiterArgs to apply by default</param>
		public BooleanFilterForm(BooleanFilterArgs filter)
		{
			try
			{
				InitializeComponent();
				myFilter = filter;

				// An inactive filter always selects "no filtering", whatever its Condition holds.
				if (filter.Activated)
				{
					if (filter.Condition) chkTrue.Checked = true;
					else chkFalse.Checked = true;
				}
				else chkStateOff.Checked = true;
			}
			catch
			{
				// If setup fails, the half-built form is disposed before the exception is passed
				// on.
				base.Dispose(true);
				throw;
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// The caller's object is changed directly; if "no filtering" is chosen, Condition
			// becomes false and Activated becomes false.
			myFilter.Condition = chkTrue.Checked;
			myFilter.Activated = (!chkStateOff.Checked);
			DialogResult = DialogResult.OK;
			this.Close();
		}

		private void InitializeComponent()
		{
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.chkTrue = new System.Windows.Forms.RadioButton();
            this.chkFalse = new System.Windows.Forms.RadioButton();
            this.chkStateOff = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(337, 12);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(56, 20);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "Filter";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(337, 38);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(56, 20);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // chkTrue
            // 
            this.chkTrue.AutoSize = true;
            this.chkTrue.Location = new System.Drawing.Point(12, 12);
            this.chkTrue.Name = "chkTrue";
            this.chkTrue.Size = new System.Drawing.Size(54, 17);
            this.chkTrue.TabIndex = 0;
            this.chkTrue.TabStop = true;
            this.chkTrue.Text = "Is true";
            this.chkTrue.UseVisualStyleBackColor = true;
            // 
            // chkFalse
            // 
            this.chkFalse.AutoSize = true;
            this.chkFalse.Location = new System.Drawing.Point(12, 35);
            this.chkFalse.Name = "chkFalse";
            this.chkFalse.Size = new System.Drawing.Size(58, 17);
            this.chkFalse.TabIndex = 1;
            this.chkFalse.TabStop = true;
            this.chkFalse.Text = "Is false";
            this.chkFalse.UseVisualStyleBackColor = true;
            // 
            // chkStateOff
            // 
            this.chkStateOff.AutoSize = true;
            this.chkStateOff.Location = new System.Drawing.Point(12, 58);
            this.chkStateOff.Name = "chkStateOff";
            this.chkStateOff.Size = new System.Drawing.Size(133, 17);
            this.chkStateOff.TabIndex = 2;
            this.chkStateOff.TabStop = true;
            this.chkStateOff.Text = "Nevermind (no filtering)";
            this.chkStateOff.UseVisualStyleBackColor = true;
            // 
            // BooleanFilterForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(405, 95);
            this.ControlBox = false;
            this.Controls.Add(this.chkStateOff);
            this.Controls.Add(this.chkFalse);
            this.Controls.Add(this.chkTrue);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BooleanFilterForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Boolean filter";
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The finally block makes sure the base form is disposed even if disposing the
				// components throws.
				try
				{
					if (components != null) components.Dispose();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
		#endregion
	}
}
