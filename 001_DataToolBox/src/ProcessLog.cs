using System;
using System.Drawing;
using System.Windows.Forms;
using LogManager;

namespace DataToolBox
{
	/// <summary>
	/// Window showing the messages logged by one action process.
	/// </summary>
	public class ProcessLog : Form
	{
		private DblBuffListView lstMessages;
		private Button btnClose;
		private LogBook ProcessLogbook;

		public ProcessLog(ActionProcess a)
		{
			InitializeComponent();
			Text = "Log of " + a.ProcessTitle;

			// A logbook that keeps only the messages of this process
			ProcessLogbook = new LogBook();
			ProcessLogbook.Name = Text;
			ProcessLogbook.Levels = 255;
			ProcessLogbook.ActionName = a.LogWriter.ActionName;
			ProcessLogbook.Logger = a.LogWriter.Author;
			ProcessLogbook.Activate();
			ProcessLogbook.GetAllMessages(0);
			ProcessLogbook.AttachToListView(lstMessages);
		}

		private void InitializeComponent()
		{
			this.lstMessages = new DblBuffListView();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lstMessages
			// 
			this.lstMessages.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lstMessages.FullRowSelect = true;
			this.lstMessages.Location = new System.Drawing.Point(8, 8);
			this.lstMessages.Name = "lstMessages";
			this.lstMessages.Size = new System.Drawing.Size(576, 312);
			this.lstMessages.TabIndex = 0;
			this.lstMessages.View = System.Windows.Forms.View.Details;
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(484, 328);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(100, 32);
			this.btnClose.TabIndex = 1;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// ProcessLog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(592, 368);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.lstMessages);
			this.Name = "ProcessLog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ProcessLog_FormClosed);
			this.ResumeLayout(false);
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void ProcessLog_FormClosed(object sender, FormClosedEventArgs e)
		{
			ProcessLogbook.ReleaseFromListView();
			ProcessLogbook.Dispose();
		}
	}
}
