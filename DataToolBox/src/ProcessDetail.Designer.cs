using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DataToolBox
{
	public class ProcessDetail : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label lblName;
		private DblBuffListView lstSteps;
		private ProgressBar barProgress;
		private Label label1;
		private Label label2;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private Label lblProgress;
		private Label lblStartDate;
		private Label lblRemain;
		private Button btnClose;
		private Button btnPause;
		private Button btnCancel;
		private Label lblStatus;
		private Label lblEnd;
		private ColumnHeader columnHeader3;
		private Button btnRestart;
		private ActionProcess ActionHandler;
		private Button btnLog;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					if (components != null)
						components.Dispose();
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

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(ProcessDetail));
			lblName = new System.Windows.Forms.Label();
			lstSteps = new DblBuffListView();
			columnHeader1 = new System.Windows.Forms.ColumnHeader();
			columnHeader3 = new System.Windows.Forms.ColumnHeader();
			columnHeader2 = new System.Windows.Forms.ColumnHeader();
			barProgress = new System.Windows.Forms.ProgressBar();
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			lblEnd = new System.Windows.Forms.Label();
			lblProgress = new System.Windows.Forms.Label();
			lblStartDate = new System.Windows.Forms.Label();
			lblRemain = new System.Windows.Forms.Label();
			btnClose = new System.Windows.Forms.Button();
			btnPause = new System.Windows.Forms.Button();
			btnCancel = new System.Windows.Forms.Button();
			lblStatus = new System.Windows.Forms.Label();
			btnRestart = new System.Windows.Forms.Button();
			btnLog = new System.Windows.Forms.Button();
			pnlSteps = new System.Windows.Forms.TableLayoutPanel();
			btnDetails = new System.Windows.Forms.Button();
			imageList1 = new System.Windows.Forms.ImageList(components);
			progressTimer = new System.Windows.Forms.Timer();
			pnlSteps.SuspendLayout();
			SuspendLayout();
			// 
			// lblName
			// 
			lblName.BackColor = System.Drawing.Color.Black;
			lblName.Dock = System.Windows.Forms.DockStyle.Top;
			lblName.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			lblName.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			lblName.ForeColor = System.Drawing.Color.White;
			lblName.Image = (System.Drawing.Image)(resources.GetObject("lblName.Image"));
			lblName.Location = new System.Drawing.Point(0, 0);
			lblName.Name = "lblName";
			lblName.Size = new System.Drawing.Size(423, 39);
			lblName.TabIndex = 1;
			lblName.Text = "label1";
			lblName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lstSteps
			// 
			lstSteps.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			lstSteps.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeader1,
            columnHeader3,
            columnHeader2});
			lstSteps.Dock = System.Windows.Forms.DockStyle.Top;
			lstSteps.FullRowSelect = true;
			lstSteps.GridLines = true;
			lstSteps.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			lstSteps.Location = new System.Drawing.Point(0, 24);
			lstSteps.Margin = new System.Windows.Forms.Padding(0);
			lstSteps.MultiSelect = false;
			lstSteps.Name = "lstSteps";
			lstSteps.ShowGroups = false;
			lstSteps.Size = new System.Drawing.Size(414, 230);
			lstSteps.TabIndex = 2;
			lstSteps.UseCompatibleStateImageBehavior = false;
			lstSteps.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			columnHeader1.Text = "Step Name";
			columnHeader1.Width = 255;
			// 
			// columnHeader3
			// 
			columnHeader3.DisplayIndex = 2;
			columnHeader3.Text = "Progress";
			columnHeader3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// columnHeader2
			// 
			columnHeader2.DisplayIndex = 1;
			columnHeader2.Text = "Status";
			columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			columnHeader2.Width = 80;
			// 
			// barProgress
			// 
			barProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			barProgress.Location = new System.Drawing.Point(6, 64);
			barProgress.Name = "barProgress";
			barProgress.Size = new System.Drawing.Size(409, 19);
			barProgress.TabIndex = 3;
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(3, 48);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(48, 13);
			label1.TabIndex = 4;
			label1.Text = "Progress";
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(6, 93);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(89, 13);
			label2.TabIndex = 5;
			label2.Text = "Start Date/Time :";
			// 
			// lblEnd
			// 
			lblEnd.AutoSize = true;
			lblEnd.Location = new System.Drawing.Point(6, 110);
			lblEnd.Name = "lblEnd";
			lblEnd.Size = new System.Drawing.Size(138, 13);
			lblEnd.TabIndex = 6;
			lblEnd.Text = "Estimated Remaining Time :";
			// 
			// lblProgress
			// 
			lblProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			lblProgress.Location = new System.Drawing.Point(326, 48);
			lblProgress.Name = "lblProgress";
			lblProgress.Size = new System.Drawing.Size(89, 13);
			lblProgress.TabIndex = 7;
			lblProgress.Text = "PROGRESS %";
			lblProgress.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblStartDate
			// 
			lblStartDate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			lblStartDate.Location = new System.Drawing.Point(166, 93);
			lblStartDate.Name = "lblStartDate";
			lblStartDate.Size = new System.Drawing.Size(249, 13);
			lblStartDate.TabIndex = 8;
			lblStartDate.Text = "DATE/TIME";
			lblStartDate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblRemain
			// 
			lblRemain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			lblRemain.Location = new System.Drawing.Point(163, 110);
			lblRemain.Name = "lblRemain";
			lblRemain.Size = new System.Drawing.Size(252, 13);
			lblRemain.TabIndex = 9;
			lblRemain.Text = "REMAIN";
			lblRemain.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// btnClose
			// 
			btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			btnClose.Location = new System.Drawing.Point(315, 406);
			btnClose.Name = "btnClose";
			btnClose.Size = new System.Drawing.Size(100, 32);
			btnClose.TabIndex = 11;
			btnClose.Text = "Close";
			btnClose.UseVisualStyleBackColor = true;
			btnClose.Click += new System.EventHandler(btnClose_Click);
			// 
			// btnPause
			// 
			btnPause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			btnPause.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			btnPause.Image = (System.Drawing.Image)(resources.GetObject("btnPause.Image"));
			btnPause.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			btnPause.Location = new System.Drawing.Point(6, 406);
			btnPause.Name = "btnPause";
			btnPause.Size = new System.Drawing.Size(79, 33);
			btnPause.TabIndex = 13;
			btnPause.Text = "Pause";
			btnPause.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			btnPause.UseVisualStyleBackColor = false;
			btnPause.Click += new System.EventHandler(btnPause_Click);
			// 
			// btnCancel
			// 
			btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			btnCancel.Image = (System.Drawing.Image)(resources.GetObject("btnCancel.Image"));
			btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			btnCancel.Location = new System.Drawing.Point(91, 406);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new System.Drawing.Size(78, 33);
			btnCancel.TabIndex = 14;
			btnCancel.Text = "Cancel";
			btnCancel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			btnCancel.UseVisualStyleBackColor = false;
			btnCancel.Click += new System.EventHandler(btnCancel_Click);
			// 
			// lblStatus
			// 
			lblStatus.AutoSize = true;
			lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			lblStatus.Location = new System.Drawing.Point(174, 48);
			lblStatus.Name = "lblStatus";
			lblStatus.Size = new System.Drawing.Size(56, 13);
			lblStatus.TabIndex = 15;
			lblStatus.Text = "STATUS";
			// 
			// btnRestart
			// 
			btnRestart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			btnRestart.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			btnRestart.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			btnRestart.Image = (System.Drawing.Image)(resources.GetObject("btnRestart.Image"));
			btnRestart.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			btnRestart.Location = new System.Drawing.Point(6, 405);
			btnRestart.Name = "btnRestart";
			btnRestart.Size = new System.Drawing.Size(80, 33);
			btnRestart.TabIndex = 16;
			btnRestart.Text = "Restart";
			btnRestart.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			btnRestart.UseVisualStyleBackColor = false;
			btnRestart.Click += new System.EventHandler(btnRestart_Click);
			// 
			// btnLog
			// 
			btnLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			btnLog.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			btnLog.Image = (System.Drawing.Image)(resources.GetObject("btnLog.Image"));
			btnLog.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			btnLog.Location = new System.Drawing.Point(175, 406);
			btnLog.Name = "btnLog";
			btnLog.Size = new System.Drawing.Size(78, 33);
			btnLog.TabIndex = 17;
			btnLog.Text = "View log";
			btnLog.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			btnLog.UseVisualStyleBackColor = false;
			btnLog.Visible = false;
			btnLog.Click += new System.EventHandler(btnLog_Click);
			// 
			// pnlSteps
			//   
			pnlSteps.ColumnCount = 1;
			pnlSteps.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			pnlSteps.Controls.Add(lstSteps, 0, 1);
			pnlSteps.Controls.Add(btnDetails, 0, 0);
			pnlSteps.Location = new System.Drawing.Point(4, 126);
			pnlSteps.Margin = new System.Windows.Forms.Padding(0);
			pnlSteps.Name = "pnlSteps";
			pnlSteps.RowCount = 3;
			pnlSteps.RowStyles.Add(new System.Windows.Forms.RowStyle());
			pnlSteps.RowStyles.Add(new System.Windows.Forms.RowStyle());
			pnlSteps.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 1F));
			pnlSteps.Size = new System.Drawing.Size(414, 271);
			pnlSteps.TabIndex = 18;
			// 
			// btnDetails
			// 
			btnDetails.BackColor = System.Drawing.SystemColors.Control;
			btnDetails.CausesValidation = false;
			btnDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			btnDetails.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			btnDetails.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.ControlDark;
			btnDetails.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.ControlLightLight;
			btnDetails.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			btnDetails.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			btnDetails.ImageIndex = 1;
			btnDetails.ImageList = imageList1;
			btnDetails.Location = new System.Drawing.Point(0, 0);
			btnDetails.Margin = new System.Windows.Forms.Padding(0);
			btnDetails.Name = "btnDetails";
			btnDetails.Size = new System.Drawing.Size(414, 24);
			btnDetails.TabIndex = 18;
			btnDetails.Text = "Hide process steps";
			btnDetails.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			btnDetails.UseVisualStyleBackColor = false;
			btnDetails.Click += new EventHandler(btnDetails_Click);
			// 
			// imageList1
			// 
			imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			imageList1.TransparentColor = System.Drawing.Color.Transparent;
			imageList1.Images.SetKeyName(0, "zoom_in.png");
			imageList1.Images.SetKeyName(1, "zoom_out.png");
			// 
			// progressTimer
			// 
			progressTimer.Interval = 1000;
			progressTimer.Tick += new EventHandler(TimeRefresh);
			// 
			// ProcessDetail
			// 
			AcceptButton = btnClose;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			ClientSize = new System.Drawing.Size(423, 446);
			Controls.Add(pnlSteps);
			Controls.Add(btnLog);
			Controls.Add(btnRestart);
			Controls.Add(lblStatus);
			Controls.Add(btnCancel);
			Controls.Add(btnPause);
			Controls.Add(btnClose);
			Controls.Add(lblRemain);
			Controls.Add(lblStartDate);
			Controls.Add(lblProgress);
			Controls.Add(lblEnd);
			Controls.Add(label2);
			Controls.Add(label1);
			Controls.Add(barProgress);
			Controls.Add(lblName);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ProcessDetail";
			StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Text = "Process Details";
			Load += new System.EventHandler(ProcessDetail_Load);
			Shown += new System.EventHandler(ProcessDetail_Shown);
			FormClosing += new FormClosingEventHandler(ProcessDetail_FormClosing);
			pnlSteps.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion
		private System.Windows.Forms.TableLayoutPanel pnlSteps;
		private Button btnDetails;

        public ProcessDetail(ActionProcess a)
        {
            InitializeComponent();
            ActionHandler = a;
            UpdateForm(a);
            OnProcessEvent = new ActionProcess.ProcessQueueEventHandler(EventsHandler);
            if (a.ActionToProcess.IsPermanent)
            {
                lblProgress.Visible = false;
                Height = lblRemain.Top + 120;
                pnlSteps.Visible = false;
                barProgress.Style = ProgressBarStyle.Marquee;
                barProgress.MarqueeAnimationSpeed = 30;
                btnCancel.Text = "Stop";
                lblEnd.Text = "Running time";
            }
            if (a.Steps.Count == 0)
            {
                Height = lblRemain.Top + 120;
                pnlSteps.Visible = false;
            }
        }

        public void ShowDetails()
        {
            this.Visible = true;
            this.Focus();
        }

        private void AddStepToList(Step s)
        {
            ListViewItem ss = new ListViewItem(s.Name);
            ListViewItem.ListViewSubItem d;
            ListViewItem.ListViewSubItem newSub = new ListViewItem.ListViewSubItem();
            newSub.Text = "0%";
            ss.SubItems.Add(newSub);
            ListViewItem.ListViewSubItem n1s = new ListViewItem.ListViewSubItem();
            n1s.Text = ActionProcess.StatusLabel(s.Status);
            ss.SubItems.Add(n1s);
            d = new ListViewItem.ListViewSubItem();
            d.Text = ActionProcess.StatusLabel(s.Status);
            ss.ImageKey = d.Text;
            ss.SubItems.Add(d);

            ss.Tag = s;
            ss.UseItemStyleForSubItems = true;
            lstSteps.Items.Add(ss);

        }

        /// <summary>
        /// Called at event triggered by background Processor
        /// </summary>
        /// <param name="a">Concerned background process</param>
        private void EventsHandler(ActionProcess a)
        {
            try
            {
                this.Invoke(new UpdateListHandler(UpdateForm), new object[] { a });
            }
            catch (System.Threading.ThreadInterruptedException)
            {
            }
        }

        public delegate void UpdateListHandler(ActionProcess a);

        private void SetupButtons(ActionProcess a)
        {
            switch (a.Status)
            {
                case ExecutionStatus.Paused:
                    btnPause.Text = "Resume";
                    btnCancel.Visible = a.ActionToProcess.IsCancelable;
                    btnRestart.Visible = false;
                    btnLog.Visible = true;
                    break;
                case ExecutionStatus.Cancelled:
                case ExecutionStatus.Completed:
                case ExecutionStatus.Failed:
                    btnPause.Visible = false;
                    btnCancel.Visible = false;
                    DateTime MinDate = new DateTime();
                    btnRestart.Visible = a.StartTime > MinDate;
                    btnLog.Visible = true;
                    break;
                default:
                    btnPause.Text = "Pause";
                    btnPause.Visible = (a.ActionToProcess.IsSuspensible && a.Status == ExecutionStatus.Running);
                    btnCancel.Visible = a.ActionToProcess.IsCancelable;
                    btnRestart.Visible = false;
                    btnLog.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Updates the form to reflect the state of the background process
        /// </summary>
        /// <param name="a">The concerned background process</param>
        private void UpdateForm(ActionProcess a)
        {
            if (ActionHandler == a)
            {
                lblName.Text = a.ProcessTitle;
                DateTime MinDate = new DateTime();
                if (a.StartTime > MinDate)
                {
                    lblStartDate.Text = a.StartTime.ToString();
                }
                else
                {
                    lblStartDate.Text = "--:--:--";
                }

                lblStatus.Text = ActionProcess.StatusLabel(a.Status);
                ListViewItem ss;
                int i;
                if (a.Steps.Count == 0)
                {
                    if (pnlSteps.Visible)
                    {
                        Height = lblRemain.Top + 120;
                        pnlSteps.Visible = false;
                    }
                }
                else
                {
                    if (!pnlSteps.Visible)
                    {
                        Height = pnlSteps.Height + lblRemain.Top + 120;
                        pnlSteps.Visible = true;
                    }
                    switch (a.Status)
                    {
                        case ExecutionStatus.Failed:
                        case ExecutionStatus.Cancelled:
                        case ExecutionStatus.Completed:
                            if (lstSteps.Columns.Count != 4)
                            {
                                //We change the columns organization to match keeping log information
                                lstSteps.Columns.Clear();
                                // Create columns for the items and subitems.
                                lstSteps.Columns.Add(columnHeader1);
                                lstSteps.Columns.Add(columnHeader2);
                                ColumnHeader h4 = new ColumnHeader();
                                h4.Text = "End Time"; h4.Width = 150;
                                lstSteps.Columns.Add(h4);
                                ColumnHeader h5 = new ColumnHeader();
                                h5.Text = "Duration"; h5.Width = 150;
                                lstSteps.Columns.Add(h5);
                            }
                            break;
                        default:
                            if (lstSteps.Columns.Count != 3)
                            {
                                //We keep only the standard columns
                                lstSteps.Columns.Clear();
                                // Create columns for the items and subitems.
                                lstSteps.Columns.Add(columnHeader1);
                                lstSteps.Columns.Add(columnHeader3);
                                lstSteps.Columns.Add(columnHeader2);
                            }
                            break;
                    }


                    if (a.Steps.Count > lstSteps.Items.Count)
                    {
                        for (i = lstSteps.Items.Count; i < a.Steps.Count; i++)
                            AddStepToList((Step)a.Steps[i]);
                    }
                    i = 0;

                    //Update items on list
                    foreach (Step s in a.Steps)
                    {
                        ss = lstSteps.Items[i];

                        switch (a.Status)
                        {
                            case ExecutionStatus.Failed:
                            case ExecutionStatus.Cancelled:
                            case ExecutionStatus.Completed:
                                //We format columns to display the status of each step and the end time
                                ss.SubItems[1].Text = ActionProcess.StatusLabel(s.Status);
                                ss.SubItems[2].Text = s.EndTime.ToString();
                                TimeSpan elapsedTime = s.EndTime.Subtract(s.StartTime);
                                ss.SubItems[3].Text = elapsedTime.ToString();
                                break;
                            default:
                                string sStep = string.Format("{0}%", s.GetProgressValue());
                                if (sStep != ss.SubItems[1].Text)
                                {
                                    ss.SubItems[1].Text = sStep;
                                }
                                string status = ActionProcess.StatusLabel(s.Status);
                                if (status != ss.SubItems[2].Text)
                                {
                                    ss.SubItems[2].Text = status;
                                }
                                break;
                        }

                        
                        Color cColor = new Color();
                        switch (s.Status)
                        {
                            case ExecutionStatus.Completed:
                                cColor = Color.LightGreen;
                                break;
                            case ExecutionStatus.Cancelled:
                                cColor = Color.LightSalmon;
                                break;
                            default:
                                cColor = Color.White;
                                break;
                        }
                        if (ss.BackColor != cColor) ss.BackColor = cColor;
                        i += 1;
                    }
                }

                switch (a.Status)
                {
                    case ExecutionStatus.Running:
                        if (!a.ActionToProcess.IsPermanent)
                            Text = string.Format("{0} ({1}%)", a.ProcessTitle, a.GlobalProgress);
                        else
                            Text = string.Format("{0} ({1})", a.ProcessTitle, ActionProcess.StatusLabel(a.Status));
                        break;
                    default:
                        Text = string.Format("{0} ({1})", a.ProcessTitle, ActionProcess.StatusLabel(a.Status));
                        break;
                }

                try
                {
                    barProgress.Value = a.GlobalProgress;
                }
                catch (Exception) { barProgress.Value = 0; }
                lblProgress.Text = string.Format("{0}%", a.GlobalProgress);

                SetupButtons(a);
                switch (a.Status)
                {
                    case ExecutionStatus.Failed:
                    case ExecutionStatus.Cancelled:
                    case ExecutionStatus.Completed:
                        barProgress.Style = ProgressBarStyle.Blocks;
                        if (a.ActionToProcess.IsPermanent)
                            barProgress.Value = 100;
                        lblEnd.Text = "End Date/Time :";
                        if (a.EndTime > MinDate)
                        {
                            TimeSpan ts = a.EndTime.Subtract(a.StartTime);
                            lblRemain.Text = string.Format("(Duration is {1:00}:{2:00}:{3:00}) {0}",
                                a.EndTime.ToString(), ts.Hours, ts.Minutes, ts.Seconds);
                        }
                        else
                        {
                            lblRemain.Text = "--";
                        }
                        break;
                    default:
                        lblRemain.Text = string.Format("{0:00}:{1:00}:{2:00}", a.RemainingTime.Hours,
                            a.RemainingTime.Minutes, a.RemainingTime.Seconds);
                        break;
                }
            }
        }
        public delegate void FocusHandler();

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void ProcessDetail_FormClosing(object sender, FormClosingEventArgs e)
        {
            ActionHandler.myForm = null;
            ActionProcess.OnProcessProgressChanged -= OnProcessEvent;
            ActionProcess.OnProcessStatusChanged -= OnProcessEvent;
        }

        private void btnPause_Click(object sender, EventArgs e)
        {
            ActionProcess a = ActionHandler;
            if (a.Status == ExecutionStatus.Paused)
                a.Resume();
            else
                a.Pause();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {

            ActionHandler.Stop();
        }

        private void btnRestart_Click(object sender, EventArgs e)
        {
            ActionHandler.Restart();
        }

        private void btnLog_Click(object sender, EventArgs e)
        {
            ProcessLog p = new ProcessLog(ActionHandler);
            p.Show(this);
        }

        private void ProcessDetail_Shown(object sender, EventArgs e)
        {
            ActionProcess.OnProcessProgressChanged += OnProcessEvent;
            ActionProcess.OnProcessStatusChanged += OnProcessEvent;

            this.progressTimer.Enabled = true;
        }

        private void TimeRefresh(object sender, EventArgs e)
        {
            ActionProcess h = ActionHandler;
            if (h != null)
            {
                switch (h.Status)
                {
                    case ExecutionStatus.Failed:
                    case ExecutionStatus.Cancelled:
                    case ExecutionStatus.Completed:
                        break;
                    default:
                        lblRemain.Text = string.Format("{0:00}:{1:00}:{2:00}", h.RemainingTime.Hours,
                            h.RemainingTime.Minutes, h.RemainingTime.Seconds);
                        break;
                }
            }
        }

        private void btnDetails_Click(object sender, EventArgs e)
        {
            if (lstSteps.Visible)
            {
                lstSteps.Visible = false;
                btnDetails.ImageIndex = 0;
                pnlSteps.Height = btnDetails.Height + 8;
                btnDetails.Text = "Show process steps";
            }
            else
            {
                lstSteps.Visible = true;
                btnDetails.ImageIndex = 1;
                pnlSteps.Height = lstSteps.Height + btnDetails.Height + 8;
                Height = lstSteps.Height + Height;
                btnDetails.Text = "Hide process steps";
            }
            Height = pnlSteps.Height + pnlSteps.Top + 72;
        }

		private void ProcessDetail_Load(object sender, EventArgs e)
		{
		}

		private ImageList imageList1;
		private System.Windows.Forms.Timer progressTimer;
		private ActionProcess.ProcessQueueEventHandler OnProcessEvent;
	}
}
