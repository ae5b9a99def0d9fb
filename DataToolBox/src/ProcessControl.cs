/*
 * Builds and refreshes one row of a process list for a single ActionProcess. The row has three
 * cells: an icon, a detail panel (title, progress bar, time text) and a status panel (status label
 * and one button). The constructor builds the controls and AddToPanel places them in a host
 * TableLayoutPanel. UpdateControl is then called on each status change to rewrite the text, bar
 * style and button caption. RemoveFromPanel takes the row out again and closes the gap. The
 * button's meaning follows the status: while the process waits it removes it from the queue,
 * otherwise it opens the detail window.
 */
using System;
using System.Collections.Generic;


using System.Windows.Forms;

namespace DataToolBox {
    class ProcessControl {
        
        /// <summary>
        /// Three-row column stacking the title, the progress bar and the time text, each row fixed
        /// at 20 pixels.
        /// </summary>
        private TableLayoutPanel DetailPanel;
        private TableLayoutPanel StatusPanel;
        /// <summary>
        /// Row of the host panel that holds this control's cells; RemoveFromPanel reads it again
        /// from the panel because earlier removals can shift it.
        /// </summary>
        private int RowIndex;
        

        public Label Status;
        public ProgressBar Progress;
        public Label Title;
        public Label RemainingTime;
        public PictureBox Icon;
        public Button myBtn;

        public ActionProcess Act;

        /// <summary>
        /// Builds the controls only; nothing is shown until AddToPanel puts them into a host panel.
        /// </summary>
        public ProcessControl(ActionProcess a) {
            Act = a;
            DetailPanel = new TableLayoutPanel();
            StatusPanel = new TableLayoutPanel();
            Status = new Label();
            Title = new Label();
            Progress = new ProgressBar();
            RemainingTime = new Label();
            RemainingTime.Text = "Computing remaining time...";
            RemainingTime.AutoEllipsis = true;
            Icon = new PictureBox();
            Icon.Padding = new Padding(2);

            Status.Text = ActionProcess.StatusLabel(a.Status);
            
            myBtn = new Button();
            myBtn.Text = "Remove";
            myBtn.Height = 20;
            myBtn.Width = 80;
            myBtn.Click += new EventHandler(this.Btn_Click);


            DetailPanel.RowCount = 3;
            DetailPanel.ColumnCount = 1;
            DetailPanel.Margin = new Padding(5);
            DetailPanel.Controls.Add(this.Title, 0, 0);
            this.Title.Dock = DockStyle.Fill;
            this.Title.Text = a.ProcessTitle;

            DetailPanel.Controls.Add(this.Progress, 0, 1);
            Progress.Dock = DockStyle.Fill;
            Progress.Value = 0;
            // Permanent actions have no end to measure, so they get an animated marquee instead of
            // a percentage bar.
            Progress.Style = a.ActionToProcess.IsPermanent ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
            Progress.MarqueeAnimationSpeed = 30;
            // GlobalProgress is later written straight into Value, so it must stay within 0..100
            // or the ProgressBar throws.
            Progress.Maximum = 100;

            DetailPanel.Controls.Add(this.RemainingTime, 0, 2);
            this.RemainingTime.Dock = DockStyle.Fill;

            DetailPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            DetailPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            DetailPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            DetailPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));

            DetailPanel.Dock = DockStyle.Fill;

            StatusPanel.RowCount = 2;
            StatusPanel.ColumnCount = 1;
            StatusPanel.Margin = new Padding(5);
            StatusPanel.Controls.Add(Status, 0, 0);
            Status.Dock = DockStyle.Fill;

            StatusPanel.Controls.Add(this.myBtn, 0, 1);

            

        }

        /// <summary>
        /// Value and status are set first, and the switch then adjusts the caption, colour and time
        /// text per status; the caption defaults to "Details..." and only a waiting process gets
        /// "Remove", matching what Btn_Click does.
        /// </summary>
        public void UpdateControl(ActionProcess a) {
            Status.Text = ActionProcess.StatusLabel(a.Status);
            Progress.Value = a.GlobalProgress;

            myBtn.Text = "Details...";

            switch (a.Status) {
                case ExecutionStatus.Waiting:
                    myBtn.Text = "Remove";
                    // A waiting process names the process it is queued behind; with no predecessor
                    // the time text is left as it was.
                    ActionProcess x = a.PreviousProcess;
                    if (x != null) { 
                        switch (x.Status) {
                            case ExecutionStatus.Running :
                            case ExecutionStatus.Paused :
                                this.RemainingTime.Text = String.Format("Waiting for action \"{0}\" started at {1} to complete", a.PreviousProcess.ActionToProcess.Description, x.StartTime.ToString());
                                break;
                            default :
                                this.RemainingTime.Text = String.Format("Waiting for action \"{0}\" - not yet started - to complete", a.PreviousProcess.ActionToProcess.Description, x.StartTime.ToString());
                                break;
                        }
                        
                    }                    
                    break;
                case ExecutionStatus.Completed:
                    // Only the hour, minute and second parts of the span are printed, e.g. start
                    // 10:00:00 and end 11:02:05 give "01h 02m 05s".
                    TimeSpan diff = a.EndTime.Subtract(a.StartTime);
                    this.RemainingTime.Text = String.Format(
                        "Ended at {0} after {1:00}h {2:00}m {3:00}s of execution.",
                        a.EndTime.ToString(),
                        diff.Hours, diff.Minutes, diff.Seconds);
                    // A permanent action's marquee carries no value, so on completion it becomes a
                    // solid bar forced to 100%.
                    Progress.Style = ProgressBarStyle.Blocks;
                    if (a.ActionToProcess.IsPermanent) Progress.Value = 100;
                    break;
                case ExecutionStatus.Failed:
                    // A StartTime still equal to the default DateTime (tick 0) means the process
                    // never started, so no duration is shown.
                    if (a.StartTime > new DateTime(0)) {
                        diff = a.EndTime.Subtract(a.StartTime);
                        this.RemainingTime.Text = String.Format(
                            "Failed at {0} after {1:00}h {2:00}m {3:00}s of execution.",
                            a.EndTime.ToString(),
                                diff.Hours, diff.Minutes, diff.Seconds);
                    }
                    else {
                        this.RemainingTime.Text = "Failed during initialization. Did not run.";
                    }
                    
                    Progress.Style = ProgressBarStyle.Blocks;
                    Progress.ForeColor = System.Drawing.Color.Red;
                    break;
                case ExecutionStatus.Cancelled:
                    if (a.StartTime > new DateTime(0)) { 
                        diff = a.EndTime.Subtract(a.StartTime);
                        this.RemainingTime.Text = String.Format(
                            "Cancelled at {0} after {1:00}h {2:00}m {3:00}s of execution.",
                            a.EndTime.ToString(),
                                diff.Hours, diff.Minutes, diff.Seconds);
                    }
                    else {
                        this.RemainingTime.Text = "Cancelled during initialization. Did not run.";
                    }
                    Progress.Style = ProgressBarStyle.Blocks;
                    Progress.ForeColor = System.Drawing.Color.Red;
                    break;
                // NotRun hides the time text; the default branch makes it visible again if the
                // process later runs.
                case ExecutionStatus.NotRun :
                    RemainingTime.Visible = false;
                    break;
                default:
                    if (a.ActionToProcess.IsPermanent) {
                        // Permanent actions show elapsed time, e.g. a RemainingTime of 1h 5m 9s
                        // shows as "Running time : 01:05:09".
                        this.RemainingTime.Text = String.Format("Running time : {0:00}:{1:00}:{2:00}", a.RemainingTime.Hours, a.RemainingTime.Minutes, a.RemainingTime.Seconds, Progress.Value);
                    }
                    else { 
                        // Placeholder {3} is the bar value set above from GlobalProgress, so the
                        // percentage and the bar always agree.
                        this.RemainingTime.Text = String.Format("Progress is {3}%. Estimated remaining time : {0:00}:{1:00}:{2:00}", a.RemainingTime.Hours, a.RemainingTime.Minutes, a.RemainingTime.Seconds, Progress.Value);
                    }
                    RemainingTime.Visible = true;
                    Progress.ForeColor = System.Drawing.Color.Green;
                    break;
            }
        }

        /// <summary>
        /// Status is read at click time, so the same button removes a waiting process but opens
        /// details once it has moved on.
        /// </summary>
        public void Btn_Click(object sender, EventArgs e) {

            ActionProcess ap = this.Act;
            switch (ap.Status) { 
                case ExecutionStatus.Waiting :
                    ActionProcess.RemoveFromQueue(ap);
                    break;
                default :
                    // The detail form is kept on the process and reused, so repeated clicks show
                    // and focus one window instead of opening new ones.
                    if (ap.myForm == null) {
                        Act.myForm = new ProcessDetail(ap);
                        Act.myForm.Show();
                    }
                    else {
                        ap.myForm.Visible = true;
                        Act.myForm.Focus();
                    }
                    break;
            }
        }

        /// <summary>
        /// The host panel's last row is taken as the empty slot: with RowCount 3 the cells go into
        /// row 2 and RowCount becomes 4, leaving a fresh empty row for the next control.
        /// </summary>
        public void AddToPanel(TableLayoutPanel pnl) {
            // Layout is suspended so the three adds and the row change are laid out once, not
            // after each step.
            pnl.SuspendLayout();
            int idx = pnl.RowCount - 1;
            this.RowIndex = idx;
            pnl.Controls.Add(this.Icon, 0, idx);
            pnl.Controls.Add(this.DetailPanel, 1, this.RowIndex);
            pnl.Controls.Add(this.StatusPanel, 2, this.RowIndex);
            pnl.RowCount++;
            // Each added row is given a fixed 70-pixel height.
            pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, 70));
            pnl.ResumeLayout();
        }

        public void RemoveFromPanel(TableLayoutPanel pnl) {
            pnl.SuspendLayout();
            // The current row is read from the panel, not taken from AddToPanel, because earlier
            // removals may have moved this control up.
            this.RowIndex = pnl.GetRow(this.DetailPanel);
            pnl.Controls.Remove(this.Icon);
            pnl.Controls.Remove(this.DetailPanel);
            pnl.Controls.Remove(this.StatusPanel);
            // Controls below the removed row move up one so no empty row remains; removing row 1
            // of rows 0..3 moves rows 2 and 3 to 1 and 2.
            foreach (Control c in pnl.Controls) {
                int idx = pnl.GetRow(c);
                if (idx > this.RowIndex) {
                    pnl.SetRow(c, idx - 1);
                }
            }
            // The matching row style is dropped so styles stay aligned with rows after the shift.
            pnl.RowStyles.RemoveAt(this.RowIndex);
            pnl.RowCount--;
            pnl.Refresh();
            pnl.ResumeLayout();
        }
    }
}
