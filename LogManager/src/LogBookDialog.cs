/*
 * Settings of one logbook: its name, the levels it captures, the action and logger it is
 * restricted to and the file it writes to. Without a logbook the dialog creates one, activates it
 * and hands it to the browser; with a logbook it edits that one. The browser is reached through
 * the dialog's Owner as ILogBookEnvironment.
 */
using System;
using System.Windows.Forms;

namespace LogManager
{
	public class LogBookDialog : System.Windows.Forms.Form
	{
		System.Windows.Forms.Label label1;
		System.Windows.Forms.TextBox txtName;
		System.Windows.Forms.GroupBox grpLevels;
		System.Windows.Forms.CheckBox chkError;
		System.Windows.Forms.CheckBox chkWarning;
		System.Windows.Forms.CheckBox chkInfo;
		System.Windows.Forms.CheckBox chkConfirmation;
		System.Windows.Forms.CheckBox chkQuestion;
		System.Windows.Forms.Label label2;
		System.Windows.Forms.ComboBox cmbAction;
		System.Windows.Forms.Label label3;
		System.Windows.Forms.ComboBox cmbLogger;
		System.Windows.Forms.Label label4;
		System.Windows.Forms.TextBox txtFile;
		System.Windows.Forms.Button btnBrowse;
		System.Windows.Forms.Button btnOK;
		System.Windows.Forms.Button btnCancel;
		System.Windows.Forms.SaveFileDialog fileDlg;

		/// <summary>
		/// The logbook being edited; null while creating a new one.
		/// </summary>
		LogBook Logbook;

		/// <summary>
		/// Create a new logbook
		/// </summary>
		public LogBookDialog()
		{
			InitializeComponent();
			Logbook = null;
		}

		/// <summary>
		/// Edit the settings of a logbook
		/// </summary>
		/// <param name="lgb">logbook to edit</param>
		public LogBookDialog(LogBook lgb)
		{
			InitializeComponent();
			Logbook = lgb;
		}

		/// <summary>
		/// The OK button has no DialogResult, so pressing it or Enter runs btnOK_Click and the
		/// dialog stays open when validation returns early. Cancel and Escape close it with
		/// DialogResult.Cancel.
		/// </summary>
		void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.grpLevels = new System.Windows.Forms.GroupBox();
			this.chkError = new System.Windows.Forms.CheckBox();
			this.chkWarning = new System.Windows.Forms.CheckBox();
			this.chkInfo = new System.Windows.Forms.CheckBox();
			this.chkConfirmation = new System.Windows.Forms.CheckBox();
			this.chkQuestion = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cmbAction = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.cmbLogger = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.txtFile = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.fileDlg = new System.Windows.Forms.SaveFileDialog();
			this.grpLevels.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Text = "Name";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(90, 12);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(280, 20);
			this.txtName.TabIndex = 0;
			// 
			// grpLevels
			// 
			this.grpLevels.Controls.Add(this.chkError);
			this.grpLevels.Controls.Add(this.chkWarning);
			this.grpLevels.Controls.Add(this.chkInfo);
			this.grpLevels.Controls.Add(this.chkConfirmation);
			this.grpLevels.Controls.Add(this.chkQuestion);
			this.grpLevels.Location = new System.Drawing.Point(12, 40);
			this.grpLevels.Name = "grpLevels";
			this.grpLevels.Size = new System.Drawing.Size(358, 70);
			this.grpLevels.TabIndex = 1;
			this.grpLevels.TabStop = false;
			this.grpLevels.Text = "Messages";
			// 
			// chkError
			// 
			this.chkError.AutoSize = true;
			this.chkError.Location = new System.Drawing.Point(10, 20);
			this.chkError.Name = "chkError";
			this.chkError.Text = "Errors";
			// 
			// chkWarning
			// 
			this.chkWarning.AutoSize = true;
			this.chkWarning.Location = new System.Drawing.Point(120, 20);
			this.chkWarning.Name = "chkWarning";
			this.chkWarning.Text = "Warnings";
			// 
			// chkInfo
			// 
			this.chkInfo.AutoSize = true;
			this.chkInfo.Location = new System.Drawing.Point(230, 20);
			this.chkInfo.Name = "chkInfo";
			this.chkInfo.Text = "Informations";
			// 
			// chkConfirmation
			// 
			this.chkConfirmation.AutoSize = true;
			this.chkConfirmation.Location = new System.Drawing.Point(10, 44);
			this.chkConfirmation.Name = "chkConfirmation";
			this.chkConfirmation.Text = "Confirmations";
			// 
			// chkQuestion
			// 
			this.chkQuestion.AutoSize = true;
			this.chkQuestion.Location = new System.Drawing.Point(120, 44);
			this.chkQuestion.Name = "chkQuestion";
			this.chkQuestion.Text = "Questions";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 121);
			this.label2.Name = "label2";
			this.label2.Text = "Action";
			// 
			// cmbAction
			// 
			this.cmbAction.Location = new System.Drawing.Point(90, 118);
			this.cmbAction.Name = "cmbAction";
			this.cmbAction.Size = new System.Drawing.Size(280, 21);
			this.cmbAction.TabIndex = 2;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 148);
			this.label3.Name = "label3";
			this.label3.Text = "Logged by";
			// 
			// cmbLogger
			// 
			this.cmbLogger.Location = new System.Drawing.Point(90, 145);
			this.cmbLogger.Name = "cmbLogger";
			this.cmbLogger.Size = new System.Drawing.Size(280, 21);
			this.cmbLogger.TabIndex = 3;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 175);
			this.label4.Name = "label4";
			this.label4.Text = "Log file";
			// 
			// txtFile
			// 
			this.txtFile.Location = new System.Drawing.Point(90, 172);
			this.txtFile.Name = "txtFile";
			this.txtFile.Size = new System.Drawing.Size(248, 20);
			this.txtFile.TabIndex = 4;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(344, 170);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(26, 23);
			this.btnBrowse.TabIndex = 5;
			this.btnBrowse.Text = "...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(202, 205);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 26);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(290, 205);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 26);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			// 
			// fileDlg
			// 
			this.fileDlg.CheckPathExists = false;
			this.fileDlg.DefaultExt = "xlg";
			this.fileDlg.Filter = "Xml Log file (*.xlg)|*.xlg|Text Log file (*.log)|*.log|All files (*.*)|*.*";
			this.fileDlg.OverwritePrompt = false;
			this.fileDlg.Title = "Record messages to a file...";
			// 
			// LogBookDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(382, 241);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.grpLevels);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cmbAction);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cmbLogger);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.txtFile);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LogBookDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Logbook settings";
			this.Load += new System.EventHandler(this.LogBookDialog_Load);
			this.grpLevels.ResumeLayout(false);
			this.grpLevels.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void LogBookDialog_Load(object sender, EventArgs e)
		{
			// Without an owner implementing ILogBookEnvironment, both combo boxes start empty but
			// still accept typed text.
			ILogBookEnvironment env = Owner as ILogBookEnvironment;
			if (env != null)
			{
				if (env.GetActionListItems() != null)
					cmbAction.Items.AddRange(env.GetActionListItems().ToArray());
				if (env.GetLoggerListItems() != null)
					cmbLogger.Items.AddRange(env.GetLoggerListItems().ToArray());
			}
			if (Logbook != null)
			{
				Text = "Logbook " + Logbook.Name;
				txtName.Text = Logbook.Name;
				// The name is the logbook's key in the browser, so it is not edited.
				txtName.ReadOnly = true;
				// Each box reflects one bit of the Levels mask. Levels = Error | Info checks only
				// Errors and Informations.
				chkError.Checked = (Logbook.Levels & (int)ErrorLevel.Error) != 0;
				chkWarning.Checked = (Logbook.Levels & (int)ErrorLevel.Warning) != 0;
				chkInfo.Checked = (Logbook.Levels & (int)ErrorLevel.Info) != 0;
				chkConfirmation.Checked = (Logbook.Levels & (int)ErrorLevel.Confirmation) != 0;
				chkQuestion.Checked = (Logbook.Levels & (int)ErrorLevel.Question) != 0;
				cmbAction.Text = Logbook.ActionName;
				cmbLogger.Text = Logbook.Logger;
				// A logbook not writing to disk shows an empty path, matching the "" that
				// btnOK_Click compares against.
				txtFile.Text = Logbook.DirectToDisk ? Logbook.LogFile : "";
			}
			else
			{
				Text = "New logbook";
				// A new logbook starts with errors, warnings and informations selected.
				chkError.Checked = true;
				chkWarning.Checked = true;
				chkInfo.Checked = true;
			}
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			// OverwritePrompt and CheckPathExists are off, so an existing file, or one in a folder
			// not yet present, can be picked without warning.
			fileDlg.FileName = txtFile.Text;
			if (fileDlg.ShowDialog(this) == DialogResult.OK)
			{
				txtFile.Text = fileDlg.FileName;
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			ILogBookEnvironment env = Owner as ILogBookEnvironment;
			LogBook lgb = Logbook;

			if (lgb == null)
			{
				// Name checks apply only when creating, since an edited logbook's name cannot
				// change. Leading and trailing spaces are trimmed.
				string name = txtName.Text.Trim();
				if (name.Length == 0)
				{
					MessageBox.Show("Please give a name to the logbook.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
				// The duplicate-name check is skipped when there is no browser to ask.
				if (env != null && env.IsLogbookPresent(name))
				{
					MessageBox.Show(String.Format("A logbook named {0} already exists.", name), Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
				lgb = new LogBook();
				lgb.Name = name;
			}

			// Rebuilt from the boxes rather than patched, so unchecking a level clears its bit.
			int levels = 0;
			if (chkError.Checked) levels |= (int)ErrorLevel.Error;
			if (chkWarning.Checked) levels |= (int)ErrorLevel.Warning;
			if (chkInfo.Checked) levels |= (int)ErrorLevel.Info;
			if (chkConfirmation.Checked) levels |= (int)ErrorLevel.Confirmation;
			if (chkQuestion.Checked) levels |= (int)ErrorLevel.Question;
			lgb.Levels = levels;
			lgb.ActionName = cmbAction.Text;
			lgb.Logger = cmbLogger.Text;

			string file = txtFile.Text.Trim();
			// The file is touched only when the path differs from the current one. Going from
			// "a.xlg" to "" detaches it, "" to "b.log" attaches, and "a.xlg" to "b.log" detaches
			// and then attaches. An unchanged path keeps the existing attachment.
			string current = lgb.DirectToDisk ? lgb.LogFile : "";
			if (file != current)
			{
				lgb.DetachFromFile();
				if (file.Length > 0)
				{
					lgb.AttachToFile(file);
				}
			}
			if (Logbook == null)
			{
				// Only a logbook created here is activated; an edited one keeps its state.
				lgb.Activate();
			}
			if (env != null)
			{
				env.DisplayLogbook(lgb);
			}
			// Setting DialogResult before Close lets the caller of ShowDialog see OK.
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
