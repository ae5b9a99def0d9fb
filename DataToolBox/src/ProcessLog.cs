/*
 * A window that shows one ActionProcess in three tabs. The first holds messages from a LogBook
 * built from the process's log writer. The second lists the process's transactions as rows of
 * type, path, name, old and new value. The third shows the outer XML of each item in its original
 * data context. The LogBook is attached to the message list in the constructor, and released and
 * disposed when the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using LogManager;

namespace DataToolBox
{
	/// <summary>
	/// Window showing the messages logged by one action process, the data transactions it
	/// committed and the data it was given.
	/// </summary>
	public class ProcessLog : Form
	{
		private DblBuffListView lstMessages;
		private DblBuffListView lstTransactions;
		private TextBox txtOriginalData;
		private TabControl tabs;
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

			// What the process changed in the data, and the data as it was given to the tool
			TransactionInfo[] transactions = a.Transactions;
			// Either source may be null, which leaves its tab empty.
			if (transactions != null)
				foreach (TransactionInfo t in transactions)
					lstTransactions.Items.Add(new ListViewItem(new string[] { t.Type, t.NodePath, t.NodeName, t.OldValue, t.NewValue }));
			if (a.OriginalDataContext != null && a.OriginalDataContext.Items != null)
				foreach (XmlNode n in a.OriginalDataContext.Items)
					txtOriginalData.AppendText(n.OuterXml + Environment.NewLine);
		}

		private void InitializeComponent()
		{
			this.lstMessages = new DblBuffListView();
			this.lstTransactions = new DblBuffListView();
			this.txtOriginalData = new System.Windows.Forms.TextBox();
			this.tabs = new System.Windows.Forms.TabControl();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lstMessages
			// 
			this.lstMessages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstMessages.FullRowSelect = true;
			this.lstMessages.Name = "lstMessages";
			this.lstMessages.TabIndex = 0;
			this.lstMessages.View = System.Windows.Forms.View.Details;
			// 
			// lstTransactions
			// 
			this.lstTransactions.Columns.Add("Transaction", 120);
			this.lstTransactions.Columns.Add("Item", 200);
			this.lstTransactions.Columns.Add("Name", 100);
			this.lstTransactions.Columns.Add("Old value", 100);
			this.lstTransactions.Columns.Add("New value", 100);
			this.lstTransactions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstTransactions.FullRowSelect = true;
			this.lstTransactions.Name = "lstTransactions";
			this.lstTransactions.View = System.Windows.Forms.View.Details;
			// 
			// txtOriginalData
			// 
			this.txtOriginalData.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtOriginalData.Multiline = true;
			this.txtOriginalData.Name = "txtOriginalData";
			this.txtOriginalData.ReadOnly = true;
			this.txtOriginalData.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			// 
			// tabs
			// 
			this.tabs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.tabs.Location = new System.Drawing.Point(8, 8);
			this.tabs.Name = "tabs";
			this.tabs.Size = new System.Drawing.Size(576, 312);
			this.tabs.TabIndex = 0;
			this.tabs.TabPages.Add("Messages");
			this.tabs.TabPages.Add("Transactions");
			this.tabs.TabPages.Add("Original data");
			this.tabs.TabPages[0].Controls.Add(this.lstMessages);
			this.tabs.TabPages[1].Controls.Add(this.lstTransactions);
			this.tabs.TabPages[2].Controls.Add(this.txtOriginalData);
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
			this.Controls.Add(this.tabs);
			this.Name = "ProcessLog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ProcessLog_FormClosed);
			this.ResumeLayout(false);
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// FormClosed runs on every close path, whether Close or Escape, so the logbook is detached
		/// from lstMessages and disposed.
		/// </summary>
		private void ProcessLog_FormClosed(object sender, FormClosedEventArgs e)
		{
			ProcessLogbook.ReleaseFromListView();
			ProcessLogbook.Dispose();
		}
	}
}
