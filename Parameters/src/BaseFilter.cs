/*
 * Edits and applies a string filter. BaseFilter holds one BaseFilterArgs object and tests values
 * against it in IsMatch. Its Form property lazily builds a BaseFilterForm over that same object.
 * When Filter is pressed, the dialog writes the user's choices straight into that object, so the
 * next IsMatch call sees them with no copy step. Cancel writes nothing, so the settings stay as
 * they were.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections;

namespace Parameters
{
		/// <summary>
		/// Dialog used to edit the settings of a BaseFilter.
		/// </summary>
		public class BaseFilterForm : Form {
				private TextBox fldCondition;
				private CheckBox chkMatchCase;
				private CheckBox chkRegex;
				private Button btnOK;
				private Button btnCancel;
				private System.ComponentModel.Container components = null;
				private RadioButton chkState;
				private RadioButton chkStateAny;
				private RadioButton chkStateEmpty;
				private RadioButton chkStateOff;
				/// <summary>
				/// The caller's settings object; the dialog edits it in place rather than a copy,
				/// and only when Filter is pressed.
				/// </summary>
				private BaseFilterArgs myFilter;

				/// <summary>
				/// Builds the dialog from the given filter settings.
				/// </summary>
				/// <param name="filter">The settings edited by this dialog.</param>
				public BaseFilterForm(BaseFilterArgs filter) {
						myFilter = filter;
						// The controls must exist before the settings are loaded into them, so
						// this call comes first.
						InitializeComponent();
						chkMatchCase.Checked = filter.MatchCase;
						chkRegex.Checked = filter.UseRegExp;
						fldCondition.Text = filter.Condition;
						// chkState starts checked from the designer; checking another radio button
						// unchecks it, which fires chkState_CheckedChanged and greys out the
						// condition fields.
						switch(filter.Mode) {
								case BaseFilterMode.MatchString:
										chkState.Checked = true;
										break;
								case BaseFilterMode.NotEmpty:
										chkStateAny.Checked = true;
										break;
								case BaseFilterMode.Empty:
										chkStateEmpty.Checked = true;
										break;
								default:
										chkStateOff.Checked = true;
										break;
						}
				}

				private void InitializeComponent() {
						this.fldCondition = new System.Windows.Forms.TextBox();
						this.chkMatchCase = new System.Windows.Forms.CheckBox();
						this.chkRegex = new System.Windows.Forms.CheckBox();
						this.btnOK = new System.Windows.Forms.Button();
						this.btnCancel = new System.Windows.Forms.Button();
						this.chkState = new System.Windows.Forms.RadioButton();
						this.chkStateAny = new System.Windows.Forms.RadioButton();
						this.chkStateEmpty = new System.Windows.Forms.RadioButton();
						this.chkStateOff = new System.Windows.Forms.RadioButton();
						this.SuspendLayout();
						// 
						// fldCondition
						// 
						this.fldCondition.Location = new System.Drawing.Point(85, 12);
						this.fldCondition.Name = "fldCondition";
						this.fldCondition.Size = new System.Drawing.Size(313, 20);
						this.fldCondition.TabIndex = 1;
						// 
						// chkMatchCase
						// 
						this.chkMatchCase.AutoSize = true;
						this.chkMatchCase.Location = new System.Drawing.Point(138, 38);
						this.chkMatchCase.Name = "chkMatchCase";
						this.chkMatchCase.Size = new System.Drawing.Size(82, 17);
						this.chkMatchCase.TabIndex = 2;
						this.chkMatchCase.Text = "Match case";
						this.chkMatchCase.UseVisualStyleBackColor = true;
						// 
						// chkRegex
						// 
						this.chkRegex.AutoSize = true;
						this.chkRegex.Location = new System.Drawing.Point(138, 61);
						this.chkRegex.Name = "chkRegex";
						this.chkRegex.Size = new System.Drawing.Size(138, 17);
						this.chkRegex.TabIndex = 3;
						this.chkRegex.Text = "Use regular expressions";
						this.chkRegex.UseVisualStyleBackColor = true;
						// 
						// btnOK
						// 
						this.btnOK.Location = new System.Drawing.Point(412, 12);
						this.btnOK.Name = "btnOK";
						this.btnOK.Size = new System.Drawing.Size(56, 20);
						this.btnOK.TabIndex = 7;
						this.btnOK.Text = "Filter";
						this.btnOK.UseVisualStyleBackColor = true;
						this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
						// 
						// btnCancel
						// 
						this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
						this.btnCancel.Location = new System.Drawing.Point(412, 35);
						this.btnCancel.Name = "btnCancel";
						this.btnCancel.Size = new System.Drawing.Size(56, 20);
						this.btnCancel.TabIndex = 8;
						this.btnCancel.Text = "Cancel";
						this.btnCancel.UseVisualStyleBackColor = true;
						// 
						// chkState
						// 
						this.chkState.AutoSize = true;
						this.chkState.Checked = true;
						this.chkState.Location = new System.Drawing.Point(13, 16);
						this.chkState.Name = "chkState";
						this.chkState.Size = new System.Drawing.Size(66, 17);
						this.chkState.TabIndex = 0;
						this.chkState.TabStop = true;
						this.chkState.Text = "Contains";
						this.chkState.UseVisualStyleBackColor = true;
						this.chkState.CheckedChanged += new System.EventHandler(this.chkState_CheckedChanged);
						// 
						// chkStateAny
						// 
						this.chkStateAny.AutoSize = true;
						this.chkStateAny.Location = new System.Drawing.Point(13, 89);
						this.chkStateAny.Name = "chkStateAny";
						this.chkStateAny.Size = new System.Drawing.Size(189, 17);
						this.chkStateAny.TabIndex = 4;
						this.chkStateAny.Text = "Contains any character (not empty)";
						this.chkStateAny.UseVisualStyleBackColor = true;
						// 
						// chkStateEmpty
						// 
						this.chkStateEmpty.AutoSize = true;
						this.chkStateEmpty.Location = new System.Drawing.Point(13, 112);
						this.chkStateEmpty.Name = "chkStateEmpty";
						this.chkStateEmpty.Size = new System.Drawing.Size(64, 17);
						this.chkStateEmpty.TabIndex = 5;
						this.chkStateEmpty.Text = "Is empty";
						this.chkStateEmpty.UseVisualStyleBackColor = true;
						// 
						// chkStateOff
						// 
						this.chkStateOff.AutoSize = true;
						this.chkStateOff.Location = new System.Drawing.Point(13, 136);
						this.chkStateOff.Name = "chkStateOff";
						this.chkStateOff.Size = new System.Drawing.Size(129, 17);
						this.chkStateOff.TabIndex = 6;
						this.chkStateOff.Text = "Any value (no filtering)";
						this.chkStateOff.UseVisualStyleBackColor = true;
						// 
						// BaseFilterForm
						// 
						this.AcceptButton = this.btnOK;
						this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
						this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
						this.CancelButton = this.btnCancel;
						this.ClientSize = new System.Drawing.Size(480, 165);
						this.ControlBox = false;
						this.Controls.Add(this.chkStateOff);
						this.Controls.Add(this.chkStateEmpty);
						this.Controls.Add(this.chkStateAny);
						this.Controls.Add(this.chkState);
						this.Controls.Add(this.btnCancel);
						this.Controls.Add(this.btnOK);
						this.Controls.Add(this.chkRegex);
						this.Controls.Add(this.chkMatchCase);
						this.Controls.Add(this.fldCondition);
						this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
						this.MaximizeBox = false;
						this.MinimizeBox = false;
						this.Name = "BaseFilterForm";
						this.ShowIcon = false;
						this.ShowInTaskbar = false;
						this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
						this.Text = "Filter";
						this.ResumeLayout(false);
						this.PerformLayout();
				}

				private void btnOK_Click(object sender, EventArgs e) {
						DialogResult = DialogResult.OK;
						// Only the Contains choice copies the condition text, regex and case
						// flags; the other modes change just Mode and keep the earlier condition
						// for a later switch back.
						if(chkState.Checked) {
								myFilter.UseRegExp = chkRegex.Checked;
								myFilter.MatchCase = chkMatchCase.Checked;
								myFilter.Condition = fldCondition.Text;
								myFilter.Mode = BaseFilterMode.MatchString;
						} else if(chkStateAny.Checked) {
								myFilter.Mode = BaseFilterMode.NotEmpty;
						} else if(chkStateEmpty.Checked) {
								myFilter.Mode = BaseFilterMode.Empty;
						} else if(chkStateOff.Checked) {
								myFilter.Mode = BaseFilterMode.Deactivated;
						}
						Close();
				}

				/// <summary>
				/// Keeps the condition box and its two options usable only while Contains is
				/// selected.
				/// </summary>
				private void chkState_CheckedChanged(object sender, EventArgs e) {
						chkRegex.Enabled = chkState.Checked;
						chkMatchCase.Enabled = chkState.Checked;
						fldCondition.Enabled = chkState.Checked;
				}

				protected override void Dispose( bool disposing )
				{
						if( disposing )
						{
								if (components != null) 
								{
										components.Dispose();
								}
						}
						base.Dispose( disposing );
				}
		}
        
		/// <summary>
		/// A "tooltype" to filter string values.
		/// </summary>
		public class BaseFilter : IFilter {
				BaseFilterArgs myParams;
				DataToolTypes  myType;
				BaseFilterForm myForm;
				/// <summary>
				/// Constructor for BaseFilter.
				/// </summary>
				/// <param name="type">The datatool which owns us (a strange thing, I know).</param>
				public BaseFilter(DataToolTypes type){
						myType = type;
						myParams = new BaseFilterArgs();
						myForm = null;
				}
				/// <summary>
				/// Sets/gets a value indicating if the test string must be interpreted with Regex syntax.
				/// </summary>
				public bool UseRegularExpression {
						get {
								return myParams.UseRegExp;
						}

						set {
								myParams.UseRegExp = value;
						}
				}
				/// <summary>
				/// Sets/gets a value indicating if the test must match the exact case of the condition string.
				/// </summary>
				public bool CaseSensitive {
						get {
								return myParams.MatchCase;
						}

						set {
								myParams.MatchCase = value;
						}
				}

		 
        public virtual String XPathCondition 
        {
            get
            {
                return myParams.Condition;
            }
        }

        /// <summary>
        /// See IDataTool.Args
        /// </summary>
        public virtual object Args { 
            
						get {
								return myParams;
						}

            set {
								// Accepts only a BaseFilterArgs; any other object type makes the
								// cast throw InvalidCastException.
								myParams = (BaseFilterArgs)value;
								myForm = null;
						}
				}

				/// <summary>
				/// See IDataTool.Form.
				/// </summary>
				public virtual Control Form {
						get {
								// Built once and bound to the args object current at that moment;
								// an Args assignment drops it, so the next read binds the new one.
								if(myForm == null) {
										myForm = new BaseFilterForm(myParams);
								}
								return myForm;
						}
				}

				/// <summary>
				/// See IDataTool.Type.
				/// </summary>
				public virtual DataToolTypes Type {
						get {
								return myType;
						}
				}

				/// <summary>
				/// See IFilter.IsActive.
				/// </summary>
				public virtual bool IsActive {
						get {
								return myParams.Mode != BaseFilterMode.Deactivated;
						}

				}

						
				/// <summary>
				/// See IFilter.IsMatch.
				/// </summary>
				public virtual bool IsMatch(String value) {
						// Off accepts everything, and Empty and NotEmpty treat null the same as an
						// empty string. In Contains mode a null condition accepts every value and
						// a null value always fails.
						BaseFilterArgs args = myParams;
						switch(args.Mode) {
								case (BaseFilterMode.Deactivated):
										 return(true);
								case (BaseFilterMode.Empty):
										return string.IsNullOrEmpty(value);
								case (BaseFilterMode.NotEmpty): 
										return ! string.IsNullOrEmpty(value);
								default: {
										 if(args.Condition == null)  {
												 return true;
										 }

										 if(value == null) {
												 return false;
										 }

										 args = myParams;
										 // With regex on, Condition is used as the pattern, and an
										 // invalid pattern makes Regex.IsMatch throw
										 // ArgumentException.
										 if(args.UseRegExp) {
												 if(args.MatchCase) {
														 return Regex.IsMatch(value, args.Condition);
												 
												 } else {
														 return Regex.IsMatch(value, args.Condition, RegexOptions.IgnoreCase);
												 }
										 } else {
												 if(args.MatchCase) {
														 return value.Contains(args.Condition);
												 } else {
														 // Both sides are upper-cased before the substring
														 // test. For example, value "Report.TXT" with
														 // condition "txt" becomes "REPORT.TXT" containing
														 // "TXT", so it matches. An empty condition matches
														 // every non-null value.
														 return value.ToUpper().Contains(myParams.Condition.ToUpper());
												 }
										 }
								}
						}
				}
				
				/// <summary>
				/// Function required by generic IDataTool
				/// </summary>
				/// <param name="opt">The options</param>
				public virtual void GetTypeOptions(Hashtable opt) {}

		}
}
