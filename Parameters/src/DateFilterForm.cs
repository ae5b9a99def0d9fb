/*
 * A modal dialog that edits a DateFilterArgs: the constructor loads the filter's mode, flags, day
 * count and range dates into the controls, and btnOK_Click writes them back into the same filter
 * before closing with DialogResult.OK. Only the OK handler writes to the filter, so Cancel or
 * Escape leaves it as it was. Three CheckedChanged handlers enable the date range panel and the
 * day count field only while a radio button that uses them is selected. All radio buttons share
 * the form as parent, so WinForms lets only one be checked at a time.
 */
namespace Parameters
{
    using System;
    using System.Drawing;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class DateFilterForm : Form
    {
        private RadioButton chkInclusive;
        private RadioButton chkToday;
        private RadioButton chkYesterday;
        private RadioButton chkThisWeek;
        private RadioButton chkLastWeek;
        private RadioButton chkThisMonth;
        private RadioButton chkLastMonth;
        private RadioButton chkThisYear;
        private RadioButton chkLastYear;
        private RadioButton chkStateOff;
        private TableLayoutPanel pnlTable;
        private DateTimePicker dateEnd;
        private DateTimePicker dateStart;
        private Label label1;
        private Label label2;
        private CheckBox chkWithBounds;
        private CheckBox chkInverse;
        private Button btnOK;
        private Button btnCancel;
        private RadioButton chkLastDays;
        private NumericUpDown fldLastDays;
        private Label label3;
        private System.ComponentModel.Container components;
        private RadioButton chkNextYear;
        private RadioButton chkNextMonth;
        private RadioButton chkNextWeek;
        private RadioButton chkTomorrow;
        private RadioButton chkNextDays;
        /// <summary>
        /// The filter given to the constructor; it is read once there and written only by
        /// btnOK_Click.
        /// </summary>
        private DateFilterArgs myFilter;

        public DateFilterForm(DateFilterArgs filter)
        {
            // Becomes true only after every control is loaded. If anything before it throws, the
            // finally disposes the half-built form and the exception still reaches the caller. For
            // example, a RangeStart outside the picker's MinDate..MaxDate, or a NbLastDays outside
            // the field's default 0..100 range, throws on assignment.
            bool built = false;
            try
            {
                this.InitializeComponent();
                this.myFilter = filter;
                // InitializeComponent has already wired the CheckedChanged handlers, so checking
                // chkInclusive here enables pnlTable, and checking LastDays or NextDays enables
                // the day count field. Deactivated and any unlisted mode fall to "Whenever".
                switch (filter.Mode)
                {
                    case DateFilterMode.Tomorrow:
                        this.chkTomorrow.Checked = true;
                        break;

                    case DateFilterMode.Today:
                        this.chkToday.Checked = true;
                        break;

                    case DateFilterMode.Yesterday:
                        this.chkYesterday.Checked = true;
                        break;

                    case DateFilterMode.NextWeek:
                        this.chkNextWeek.Checked = true;
                        break;

                    case DateFilterMode.ThisWeek:
                        this.chkThisWeek.Checked = true;
                        break;

                    case DateFilterMode.LastWeek:
                        this.chkLastWeek.Checked = true;
                        break;

                    case DateFilterMode.NextMonth:
                        this.chkNextMonth.Checked = true;
                        break;

                    case DateFilterMode.ThisMonth:
                        this.chkThisMonth.Checked = true;
                        break;

                    case DateFilterMode.LastMonth:
                        this.chkLastMonth.Checked = true;
                        break;

                    case DateFilterMode.NextYear:
                        this.chkNextYear.Checked = true;
                        break;

                    case DateFilterMode.ThisYear:
                        this.chkThisYear.Checked = true;
                        break;

                    case DateFilterMode.LastYear:
                        this.chkLastYear.Checked = true;
                        break;

                    case DateFilterMode.InRange:
                        this.chkInclusive.Checked = true;
                        break;

                    case DateFilterMode.NextDays:
                        this.chkNextDays.Checked = true;
                        break;

                    case DateFilterMode.LastDays:
                        this.chkLastDays.Checked = true;
                        break;

                    default:
                        this.chkStateOff.Checked = true;
                        break;
                }
                this.chkInverse.Checked = filter.Inverted;
                this.chkWithBounds.Checked = filter.WithBounds;
                this.fldLastDays.Value = filter.NbLastDays;
                this.dateStart.Value = filter.RangeStart;
                this.dateEnd.Value = filter.RangeEnd;
                built = true;
            }
            finally
            {
                if (!built)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// With disposing true, the components container is released first, and the finally still
        /// disposes the base form if that throws. The finalizer path (false) only passes through to
        /// the base.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (this.components != null)
                    {
                        this.components.Dispose();
                    }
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

        /// <summary>
        /// Builds and places every control with layout suspended until the end. It must run before
        /// any Checked value is set, because the handlers it attaches drive the enabled state.
        /// Enter triggers btnOK and Escape triggers btnCancel, which returns DialogResult.Cancel.
        /// ControlBox is false, so the title bar has no close box.
        /// </summary>
        private void InitializeComponent()
        {
            this.chkInclusive = new RadioButton();
            this.chkToday = new RadioButton();
            this.chkYesterday = new RadioButton();
            this.chkThisWeek = new RadioButton();
            this.chkLastWeek = new RadioButton();
            this.chkThisMonth = new RadioButton();
            this.chkLastMonth = new RadioButton();
            this.chkThisYear = new RadioButton();
            this.chkLastYear = new RadioButton();
            this.chkStateOff = new RadioButton();
            this.pnlTable = new TableLayoutPanel();
            this.dateEnd = new DateTimePicker();
            this.dateStart = new DateTimePicker();
            this.label1 = new Label();
            this.label2 = new Label();
            this.chkWithBounds = new CheckBox();
            this.chkInverse = new CheckBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.chkLastDays = new RadioButton();
            this.fldLastDays = new NumericUpDown();
            this.label3 = new Label();
            this.chkNextYear = new RadioButton();
            this.chkNextMonth = new RadioButton();
            this.chkNextWeek = new RadioButton();
            this.chkTomorrow = new RadioButton();
            this.chkNextDays = new RadioButton();
            this.pnlTable.SuspendLayout();
            this.fldLastDays.BeginInit();
            base.SuspendLayout();
            this.chkInclusive.AutoSize = true;
            this.chkInclusive.Location = new Point(12, 12);
            this.chkInclusive.Name = "chkInclusive";
            this.chkInclusive.Size = new Size(0x5b, 0x11);
            this.chkInclusive.TabIndex = 0;
            this.chkInclusive.TabStop = true;
            this.chkInclusive.Text = "In this period :";
            this.chkInclusive.UseVisualStyleBackColor = true;
            this.chkInclusive.CheckedChanged += new EventHandler(this.chkInclusive_CheckedChanged);
            this.chkToday.AutoSize = true;
            this.chkToday.Location = new Point(0xa2, 0x97);
            this.chkToday.Name = "chkToday";
            this.chkToday.Size = new Size(0x37, 0x11);
            this.chkToday.TabIndex = 9;
            this.chkToday.TabStop = true;
            this.chkToday.Text = "Today";
            this.chkToday.UseVisualStyleBackColor = true;
            this.chkYesterday.AutoSize = true;
            this.chkYesterday.Location = new Point(12, 0x97);
            this.chkYesterday.Name = "chkYesterday";
            this.chkYesterday.Size = new Size(0x48, 0x11);
            this.chkYesterday.TabIndex = 8;
            this.chkYesterday.TabStop = true;
            this.chkYesterday.Text = "Yesterday";
            this.chkYesterday.UseVisualStyleBackColor = true;
            this.chkThisWeek.AutoSize = true;
            this.chkThisWeek.Location = new Point(0xa2, 0xae);
            this.chkThisWeek.Name = "chkThisWeek";
            this.chkThisWeek.Size = new Size(0x4a, 0x11);
            this.chkThisWeek.TabIndex = 12;
            this.chkThisWeek.TabStop = true;
            this.chkThisWeek.Text = "This week";
            this.chkThisWeek.UseVisualStyleBackColor = true;
            this.chkLastWeek.AutoSize = true;
            this.chkLastWeek.Location = new Point(12, 0xae);
            this.chkLastWeek.Name = "chkLastWeek";
            this.chkLastWeek.Size = new Size(0x4a, 0x11);
            this.chkLastWeek.TabIndex = 11;
            this.chkLastWeek.TabStop = true;
            this.chkLastWeek.Text = "Last week";
            this.chkLastWeek.UseVisualStyleBackColor = true;
            this.chkThisMonth.AutoSize = true;
            this.chkThisMonth.Location = new Point(0xa2, 0xc5);
            this.chkThisMonth.Name = "chkThisMonth";
            this.chkThisMonth.Size = new Size(0x4d, 0x11);
            this.chkThisMonth.TabIndex = 15;
            this.chkThisMonth.TabStop = true;
            this.chkThisMonth.Text = "This month";
            this.chkThisMonth.UseVisualStyleBackColor = true;
            this.chkLastMonth.AutoSize = true;
            this.chkLastMonth.Location = new Point(12, 0xc5);
            this.chkLastMonth.Name = "chkLastMonth";
            this.chkLastMonth.Size = new Size(0x4d, 0x11);
            this.chkLastMonth.TabIndex = 14;
            this.chkLastMonth.TabStop = true;
            this.chkLastMonth.Text = "Last month";
            this.chkLastMonth.UseVisualStyleBackColor = true;
            this.chkThisYear.AutoSize = true;
            this.chkThisYear.Location = new Point(0xa2, 220);
            this.chkThisYear.Name = "chkThisYear";
            this.chkThisYear.Size = new Size(0x44, 0x11);
            this.chkThisYear.TabIndex = 0x12;
            this.chkThisYear.TabStop = true;
            this.chkThisYear.Text = "This year";
            this.chkThisYear.UseVisualStyleBackColor = true;
            this.chkLastYear.AutoSize = true;
            this.chkLastYear.Location = new Point(12, 220);
            this.chkLastYear.Name = "chkLastYear";
            this.chkLastYear.Size = new Size(0x44, 0x11);
            this.chkLastYear.TabIndex = 0x11;
            this.chkLastYear.TabStop = true;
            this.chkLastYear.Text = "Last year";
            this.chkLastYear.UseVisualStyleBackColor = true;
            this.chkStateOff.AutoSize = true;
            this.chkStateOff.Location = new Point(12, 0x102);
            this.chkStateOff.Name = "chkStateOff";
            this.chkStateOff.Size = new Size(0x84, 0x11);
            this.chkStateOff.TabIndex = 20;
            this.chkStateOff.TabStop = true;
            this.chkStateOff.Text = "Whenever (no filtering)";
            this.chkStateOff.UseVisualStyleBackColor = true;
            this.pnlTable.ColumnCount = 2;
            this.pnlTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            this.pnlTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            this.pnlTable.Controls.Add(this.dateEnd, 1, 0);
            this.pnlTable.Controls.Add(this.dateStart, 0, 0);
            this.pnlTable.Enabled = false;
            this.pnlTable.Location = new Point(0x74, 0x21);
            this.pnlTable.Name = "pnlTable";
            this.pnlTable.RowCount = 1;
            this.pnlTable.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            this.pnlTable.Size = new Size(0x113, 0x19);
            this.pnlTable.TabIndex = 0x18;
            this.dateEnd.Dock = DockStyle.Fill;
            this.dateEnd.Location = new Point(140, 3);
            this.dateEnd.Name = "dateEnd";
            this.dateEnd.Size = new Size(0x84, 20);
            this.dateEnd.TabIndex = 1;
            this.dateStart.Dock = DockStyle.Fill;
            this.dateStart.Location = new Point(3, 3);
            this.dateStart.Name = "dateStart";
            this.dateStart.Size = new Size(0x83, 20);
            this.dateStart.TabIndex = 0;
            this.label1.BackColor = Color.Cyan;
            this.label1.Location = new Point(0x74, 12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x86, 0x15);
            this.label1.TabIndex = 1;
            this.label1.Text = "Start date";
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            this.label2.BackColor = Color.FromArgb(0, 0xc0, 0xc0);
            this.label2.Location = new Point(0x100, 12);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x87, 0x15);
            this.label2.TabIndex = 2;
            this.label2.Text = "End date";
            this.label2.TextAlign = ContentAlignment.MiddleCenter;
            this.chkWithBounds.AutoSize = true;
            this.chkWithBounds.Location = new Point(0x73, 0x40);
            this.chkWithBounds.Name = "chkWithBounds";
            this.chkWithBounds.Size = new Size(0x7c, 0x11);
            this.chkWithBounds.TabIndex = 3;
            this.chkWithBounds.Text = "Including boundaries";
            this.chkWithBounds.UseVisualStyleBackColor = true;
            this.chkInverse.AutoSize = true;
            this.chkInverse.Location = new Point(0x131, 0x102);
            this.chkInverse.Name = "chkInverse";
            this.chkInverse.Size = new Size(0x56, 0x11);
            this.chkInverse.TabIndex = 0x15;
            this.chkInverse.Text = "Inverse logic";
            this.chkInverse.UseVisualStyleBackColor = true;
            this.btnOK.Location = new Point(0x1a5, 12);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(0x38, 20);
            this.btnOK.TabIndex = 0x16;
            this.btnOK.Text = "Filter";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(0x1a5, 0x26);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(0x38, 20);
            this.btnCancel.TabIndex = 0x17;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.chkLastDays.AutoSize = true;
            this.chkLastDays.Location = new Point(12, 0x59);
            this.chkLastDays.Name = "chkLastDays";
            this.chkLastDays.Size = new Size(0x5c, 0x11);
            this.chkLastDays.TabIndex = 4;
            this.chkLastDays.TabStop = true;
            this.chkLastDays.Text = "Within the last";
            this.chkLastDays.UseVisualStyleBackColor = true;
            this.chkLastDays.CheckedChanged += new EventHandler(this.chkLastDays_CheckedChanged);
            this.fldLastDays.Enabled = false;
            this.fldLastDays.Location = new Point(0x70, 0x63);
            this.fldLastDays.Name = "fldLastDays";
            this.fldLastDays.Size = new Size(0x35, 20);
            this.fldLastDays.TabIndex = 6;
            this.label3.AutoSize = true;
            this.label3.Location = new Point(0xab, 0x65);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0x23, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "day(s)";
            this.chkNextYear.AutoSize = true;
            this.chkNextYear.Location = new Point(0x138, 220);
            this.chkNextYear.Name = "chkNextYear";
            this.chkNextYear.Size = new Size(70, 0x11);
            this.chkNextYear.TabIndex = 0x13;
            this.chkNextYear.TabStop = true;
            this.chkNextYear.Text = "Next year";
            this.chkNextYear.UseVisualStyleBackColor = true;
            this.chkNextMonth.AutoSize = true;
            this.chkNextMonth.Location = new Point(0x138, 0xc5);
            this.chkNextMonth.Name = "chkNextMonth";
            this.chkNextMonth.Size = new Size(0x4f, 0x11);
            this.chkNextMonth.TabIndex = 0x10;
            this.chkNextMonth.TabStop = true;
            this.chkNextMonth.Text = "Next month";
            this.chkNextMonth.UseVisualStyleBackColor = true;
            this.chkNextWeek.AutoSize = true;
            this.chkNextWeek.Location = new Point(0x138, 0xae);
            this.chkNextWeek.Name = "chkNextWeek";
            this.chkNextWeek.Size = new Size(0x4c, 0x11);
            this.chkNextWeek.TabIndex = 13;
            this.chkNextWeek.TabStop = true;
            this.chkNextWeek.Text = "Next week";
            this.chkNextWeek.UseVisualStyleBackColor = true;
            this.chkTomorrow.AutoSize = true;
            this.chkTomorrow.Location = new Point(0x138, 0x97);
            this.chkTomorrow.Name = "chkTomorrow";
            this.chkTomorrow.Size = new Size(0x48, 0x11);
            this.chkTomorrow.TabIndex = 10;
            this.chkTomorrow.TabStop = true;
            this.chkTomorrow.Text = "Tomorrow";
            this.chkTomorrow.UseVisualStyleBackColor = true;
            this.chkNextDays.AutoSize = true;
            this.chkNextDays.Location = new Point(12, 110);
            this.chkNextDays.Name = "chkNextDays";
            this.chkNextDays.Size = new Size(0x60, 0x11);
            this.chkNextDays.TabIndex = 5;
            this.chkNextDays.TabStop = true;
            this.chkNextDays.Text = "Within the next";
            this.chkNextDays.UseVisualStyleBackColor = true;
            this.chkNextDays.CheckedChanged += new EventHandler(this.chkNextDays_CheckedChanged);
            base.AcceptButton = this.btnOK;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.btnCancel;
            base.ClientSize = new Size(0x1e9, 0x11e);
            base.ControlBox = false;
            base.Controls.Add(this.chkNextDays);
            base.Controls.Add(this.chkNextYear);
            base.Controls.Add(this.chkNextMonth);
            base.Controls.Add(this.chkNextWeek);
            base.Controls.Add(this.chkTomorrow);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.fldLastDays);
            base.Controls.Add(this.chkLastDays);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.btnOK);
            base.Controls.Add(this.chkInverse);
            base.Controls.Add(this.chkWithBounds);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.pnlTable);
            base.Controls.Add(this.chkStateOff);
            base.Controls.Add(this.chkLastYear);
            base.Controls.Add(this.chkThisYear);
            base.Controls.Add(this.chkLastMonth);
            base.Controls.Add(this.chkThisMonth);
            base.Controls.Add(this.chkLastWeek);
            base.Controls.Add(this.chkThisWeek);
            base.Controls.Add(this.chkYesterday);
            base.Controls.Add(this.chkToday);
            base.Controls.Add(this.chkInclusive);
            base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "DateFilterForm";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Date filter";
            this.pnlTable.ResumeLayout(false);
            this.fldLastDays.EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// CheckedChanged fires on both checking and unchecking. Selecting any other option
        /// therefore disables the date pickers again.
        /// </summary>
        private void chkInclusive_CheckedChanged(object sender, EventArgs e)
        {
            this.pnlTable.Enabled = this.chkInclusive.Checked;
        }

        /// <summary>
        /// Both day-based options share one field, so the test covers both buttons. Switching from
        /// LastDays to NextDays keeps the field enabled even if the events arrive in either order.
        /// </summary>
        private void chkLastDays_CheckedChanged(object sender, EventArgs e)
        {
            this.fldLastDays.Enabled = this.chkLastDays.Checked || this.chkNextDays.Checked;
        }

        private void chkNextDays_CheckedChanged(object sender, EventArgs e)
        {
            this.fldLastDays.Enabled = this.chkLastDays.Checked || this.chkNextDays.Checked;
        }

        /// <summary>
        /// Setting DialogResult first makes the caller's ShowDialog return OK. At most one radio
        /// button can be checked, so the chain order only matters when none is checked, which falls
        /// through to Deactivated.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.OK;
            if (this.chkInclusive.Checked)
            {
                this.myFilter.Mode = DateFilterMode.InRange;
            }
            else if (this.chkLastDays.Checked)
            {
                this.myFilter.Mode = DateFilterMode.LastDays;
            }
            else if (this.chkNextDays.Checked)
            {
                this.myFilter.Mode = DateFilterMode.NextDays;
            }
            else if (this.chkTomorrow.Checked)
            {
                this.myFilter.Mode = DateFilterMode.Tomorrow;
            }
            else if (this.chkToday.Checked)
            {
                this.myFilter.Mode = DateFilterMode.Today;
            }
            else if (this.chkYesterday.Checked)
            {
                this.myFilter.Mode = DateFilterMode.Yesterday;
            }
            else if (this.chkNextWeek.Checked)
            {
                this.myFilter.Mode = DateFilterMode.NextWeek;
            }
            else if (this.chkThisWeek.Checked)
            {
                this.myFilter.Mode = DateFilterMode.ThisWeek;
            }
            else if (this.chkLastWeek.Checked)
            {
                this.myFilter.Mode = DateFilterMode.LastWeek;
            }
            else if (this.chkNextMonth.Checked)
            {
                this.myFilter.Mode = DateFilterMode.NextMonth;
            }
            else if (this.chkThisMonth.Checked)
            {
                this.myFilter.Mode = DateFilterMode.ThisMonth;
            }
            else if (this.chkLastMonth.Checked)
            {
                this.myFilter.Mode = DateFilterMode.LastMonth;
            }
            else if (this.chkNextYear.Checked)
            {
                this.myFilter.Mode = DateFilterMode.NextYear;
            }
            else if (this.chkThisYear.Checked)
            {
                this.myFilter.Mode = DateFilterMode.ThisYear;
            }
            else if (this.chkLastYear.Checked)
            {
                this.myFilter.Mode = DateFilterMode.LastYear;
            }
            else
            {
                this.myFilter.Mode = DateFilterMode.Deactivated;
            }
            // These values are copied whatever the mode. A filter set to Today still keeps the
            // last typed day count and range dates. The decimal-to-int cast drops any fraction,
            // though the field shows whole numbers by default.
            this.myFilter.NbLastDays = (int) this.fldLastDays.Value;
            this.myFilter.RangeStart = this.dateStart.Value;
            this.myFilter.RangeEnd = this.dateEnd.Value;
            this.myFilter.WithBounds = this.chkWithBounds.Checked;
            this.myFilter.Inverted = this.chkInverse.Checked;
            base.Close();
        }
    }
}
