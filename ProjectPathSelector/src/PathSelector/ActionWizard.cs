/*
 * Steps through a list of parameters one at a time, placing each one's own form control and label
 * in a single panel. ShowPage is the only code that changes the page index and the Previous and
 * Next buttons. The constructor shows page 0, so the list must hold at least one IParameter.
 * Finish closes with OK only after every mandatory parameter has a value. Cancel closes through
 * the form's CancelButton.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Parameters;

namespace PathSelector
{
    /// <summary>
    /// Wizard of an action: one page per parameter, showing its label and its control.
    /// The parameters are edited in place; Finish is refused while a mandatory one is undefined.
    /// </summary>
    public class ActionWizard : Form
    {
        private System.Windows.Forms.Label lblStep;
        private System.Windows.Forms.Panel pnlPage;
        private System.Windows.Forms.Button btnPrevious;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Button btnCancel;

        private ArrayList parameters;
        private int page;

        public ActionWizard(string Title, ArrayList Parameters)
        {
            InitializeComponent();
            this.Text = Title;
            this.parameters = Parameters;
            this.ShowPage(0);
        }

        /// <summary>
        /// Clearing the panel first means only the current parameter's controls are shown. The
        /// label docks into a 40-pixel strip at the top, and the filled control takes the rest.
        /// </summary>
        private void ShowPage(int i)
        {
            this.page = i;
            IParameter p = (IParameter)this.parameters[i];
            this.pnlPage.Controls.Clear();
            Control ctrl = p.FormControl;
            if (ctrl != null)
            {
                // the parameter is kept in its control's Tag, as the other parameter forms do
                ctrl.Tag = p;
                ctrl.Dock = DockStyle.Fill;
                this.pnlPage.Controls.Add(ctrl);
            }
            Control lbl = p.BuildLabel("Arial", FontStyle.Bold, 9);
            if (lbl != null)
            {
                lbl.Dock = DockStyle.Top;
                lbl.Height = 40;
                this.pnlPage.Controls.Add(lbl);
            }
            // For the third of five parameters this reads "Step 3 of 5 : " followed by the
            // parameter's name.
            this.lblStep.Text = String.Format("Step {0} of {1} : {2}", i + 1, this.parameters.Count, p.Name);
            this.btnPrevious.Enabled = (i > 0);
            this.btnNext.Enabled = (i < this.parameters.Count - 1);
        }

        private void btnPrevious_Click(object sender, EventArgs e)
        {
            this.ShowPage(this.page - 1);
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            this.ShowPage(this.page + 1);
        }

        /// <summary>
        /// Parameters are checked in list order, and the first mandatory one still undefined has
        /// its page shown before the warning. The dialog stays open in that case, and DialogResult
        /// becomes OK only when none fails.
        /// </summary>
        private void btnFinish_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < this.parameters.Count; i++)
            {
                IParameter p = (IParameter)this.parameters[i];
                if (p.IsMandatory && p.IsUndefined)
                {
                    this.ShowPage(i);
                    MessageBox.Show("Please fill in the mandatory fields of '" + p.Name + "'.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            this.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.lblStep = new System.Windows.Forms.Label();
            this.pnlPage = new System.Windows.Forms.Panel();
            this.btnPrevious = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnFinish = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblStep
            // 
            this.lblStep.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStep.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStep.Location = new System.Drawing.Point(12, 9);
            this.lblStep.Name = "lblStep";
            this.lblStep.Size = new System.Drawing.Size(536, 24);
            this.lblStep.TabIndex = 0;
            this.lblStep.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlPage
            // 
            this.pnlPage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlPage.Location = new System.Drawing.Point(12, 36);
            this.pnlPage.Name = "pnlPage";
            this.pnlPage.Size = new System.Drawing.Size(536, 300);
            this.pnlPage.TabIndex = 1;
            // 
            // btnPrevious
            // 
            this.btnPrevious.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPrevious.Location = new System.Drawing.Point(164, 346);
            this.btnPrevious.Name = "btnPrevious";
            this.btnPrevious.Size = new System.Drawing.Size(92, 28);
            this.btnPrevious.TabIndex = 2;
            this.btnPrevious.Text = "< Previous";
            this.btnPrevious.UseVisualStyleBackColor = true;
            this.btnPrevious.Click += new System.EventHandler(this.btnPrevious_Click);
            // 
            // btnNext
            // 
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.Location = new System.Drawing.Point(262, 346);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(92, 28);
            this.btnNext.TabIndex = 3;
            this.btnNext.Text = "Next >";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnFinish
            // 
            this.btnFinish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFinish.Location = new System.Drawing.Point(360, 346);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(92, 28);
            this.btnFinish.TabIndex = 4;
            this.btnFinish.Text = "Finish";
            this.btnFinish.UseVisualStyleBackColor = true;
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(458, 346);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 28);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // ActionWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(560, 386);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnFinish);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnPrevious);
            this.Controls.Add(this.pnlPage);
            this.Controls.Add(this.lblStep);
            this.MinimizeBox = false;
            this.Name = "ActionWizard";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
