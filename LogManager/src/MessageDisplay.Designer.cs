namespace LogManager
{
	public partial class MessageDisplay : global::System.Windows.Forms.Form
	{
		private global::System.Windows.Forms.Label label1;

		private global::System.Windows.Forms.Label lblDate;

		private global::System.Windows.Forms.Label label2;

		private global::System.Windows.Forms.Label lblAuthor;

		private global::System.Windows.Forms.Label label3;

		private global::System.Windows.Forms.Label lblAction;

		private global::System.Windows.Forms.Panel pnlAnswer;

		private global::System.Windows.Forms.Label lblLevel;

		private global::System.Windows.Forms.PictureBox imgLevel;

		private global::System.Windows.Forms.TabControl tabControl;

		private global::System.Windows.Forms.TabPage tabMessage;

		private global::System.Windows.Forms.TextBox fldMessage;

		private global::System.Windows.Forms.TabPage tabConsole;

		private global::System.Windows.Forms.TextBox fldConsole;

		private global::System.Windows.Forms.TabPage tabHelp;

		private global::System.Windows.Forms.Button btnClose;

		private global::System.Windows.Forms.TextBox fldHelp;

		private global::System.Windows.Forms.ImageList icons;

		private global::System.Windows.Forms.Label lblNotDisplayed;

		private global::System.Windows.Forms.TabPage tabAnswer;

		private global::System.ComponentModel.IContainer components;

		private void DisposeComponents()
		{
			global::System.ComponentModel.IContainer container = this.components;
			if (container != null)
			{
				container.Dispose();
			}
		}

		private void InitializeComponent()
		{
			this.components = new global::System.ComponentModel.Container();
			global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(global::LogManager.MessageDisplay));
			this.label1 = new global::System.Windows.Forms.Label();
			this.lblDate = new global::System.Windows.Forms.Label();
			this.label2 = new global::System.Windows.Forms.Label();
			this.lblAuthor = new global::System.Windows.Forms.Label();
			this.label3 = new global::System.Windows.Forms.Label();
			this.lblAction = new global::System.Windows.Forms.Label();
			this.pnlAnswer = new global::System.Windows.Forms.Panel();
			this.lblLevel = new global::System.Windows.Forms.Label();
			this.imgLevel = new global::System.Windows.Forms.PictureBox();
			this.tabControl = new global::System.Windows.Forms.TabControl();
			this.tabMessage = new global::System.Windows.Forms.TabPage();
			this.fldMessage = new global::System.Windows.Forms.TextBox();
			this.tabAnswer = new global::System.Windows.Forms.TabPage();
			this.tabConsole = new global::System.Windows.Forms.TabPage();
			this.fldConsole = new global::System.Windows.Forms.TextBox();
			this.tabHelp = new global::System.Windows.Forms.TabPage();
			this.fldHelp = new global::System.Windows.Forms.TextBox();
			this.btnClose = new global::System.Windows.Forms.Button();
			this.icons = new global::System.Windows.Forms.ImageList(this.components);
			this.lblNotDisplayed = new global::System.Windows.Forms.Label();
			((global::System.ComponentModel.ISupportInitialize)this.imgLevel).BeginInit();
			this.tabControl.SuspendLayout();
			this.tabMessage.SuspendLayout();
			this.tabAnswer.SuspendLayout();
			this.tabConsole.SuspendLayout();
			this.tabHelp.SuspendLayout();
			base.SuspendLayout();
			this.label1.AutoSize = true;
			this.label1.Location = new global::System.Drawing.Point(80, 27);
			this.label1.Name = "label1";
			this.label1.Size = new global::System.Drawing.Size(119, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Message generated on ";
			this.lblDate.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right;
			this.lblDate.AutoSize = true;
			this.lblDate.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 9.75f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
			this.lblDate.Location = new global::System.Drawing.Point(224, 25);
			this.lblDate.Name = "lblDate";
			this.lblDate.Size = new global::System.Drawing.Size(81, 16);
			this.lblDate.TabIndex = 1;
			this.lblDate.Text = "Date/Time";
			this.label2.AutoSize = true;
			this.label2.Location = new global::System.Drawing.Point(80, 45);
			this.label2.Name = "label2";
			this.label2.Size = new global::System.Drawing.Size(55, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Written by";
			this.lblAuthor.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right;
			this.lblAuthor.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 9.75f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
			this.lblAuthor.Location = new global::System.Drawing.Point(224, 43);
			this.lblAuthor.Name = "lblAuthor";
			this.lblAuthor.Size = new global::System.Drawing.Size(222, 19);
			this.lblAuthor.TabIndex = 3;
			this.lblAuthor.Text = "Author";
			this.label3.AutoSize = true;
			this.label3.Location = new global::System.Drawing.Point(80, 62);
			this.label3.Name = "label3";
			this.label3.Size = new global::System.Drawing.Size(138, 13);
			this.label3.TabIndex = 4;
			this.label3.Text = "During the following action :";
			this.lblAction.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right;
			this.lblAction.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 9.75f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
			this.lblAction.Location = new global::System.Drawing.Point(224, 62);
			this.lblAction.Name = "lblAction";
			this.lblAction.Size = new global::System.Drawing.Size(222, 23);
			this.lblAction.TabIndex = 5;
			this.lblAction.Text = "Action name";
			this.pnlAnswer.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.pnlAnswer.Enabled = false;
			this.pnlAnswer.Location = new global::System.Drawing.Point(0, 0);
			this.pnlAnswer.Name = "pnlAnswer";
			this.pnlAnswer.Size = new global::System.Drawing.Size(426, 180);
			this.pnlAnswer.TabIndex = 1;
			this.lblLevel.AutoSize = true;
			this.lblLevel.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 9.75f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
			this.lblLevel.Location = new global::System.Drawing.Point(68, 5);
			this.lblLevel.Name = "lblLevel";
			this.lblLevel.Size = new global::System.Drawing.Size(46, 16);
			this.lblLevel.TabIndex = 7;
			this.lblLevel.Text = "Level";
			this.imgLevel.Location = new global::System.Drawing.Point(12, 5);
			this.imgLevel.Name = "imgLevel";
			this.imgLevel.Size = new global::System.Drawing.Size(50, 50);
			this.imgLevel.TabIndex = 8;
			this.imgLevel.TabStop = false;
			this.tabControl.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left | global::System.Windows.Forms.AnchorStyles.Right;
			this.tabControl.Controls.Add(this.tabMessage);
			this.tabControl.Controls.Add(this.tabAnswer);
			this.tabControl.Controls.Add(this.tabConsole);
			this.tabControl.Controls.Add(this.tabHelp);
			this.tabControl.Location = new global::System.Drawing.Point(12, 119);
			this.tabControl.Multiline = true;
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new global::System.Drawing.Size(434, 206);
			this.tabControl.TabIndex = 9;
			this.tabMessage.Controls.Add(this.fldMessage);
			this.tabMessage.Location = new global::System.Drawing.Point(4, 22);
			this.tabMessage.Name = "tabMessage";
			this.tabMessage.Padding = new global::System.Windows.Forms.Padding(3);
			this.tabMessage.Size = new global::System.Drawing.Size(426, 180);
			this.tabMessage.TabIndex = 0;
			this.tabMessage.Text = "Message";
			this.tabMessage.UseVisualStyleBackColor = true;
			this.fldMessage.AcceptsReturn = true;
			this.fldMessage.AcceptsTab = true;
			this.fldMessage.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.fldMessage.Location = new global::System.Drawing.Point(3, 3);
			this.fldMessage.Multiline = true;
			this.fldMessage.Name = "fldMessage";
			this.fldMessage.ReadOnly = true;
			this.fldMessage.Size = new global::System.Drawing.Size(420, 174);
			this.fldMessage.TabIndex = 0;
			this.tabAnswer.Controls.Add(this.pnlAnswer);
			this.tabAnswer.Location = new global::System.Drawing.Point(4, 22);
			this.tabAnswer.Name = "tabAnswer";
			this.tabAnswer.Size = new global::System.Drawing.Size(426, 180);
			this.tabAnswer.TabIndex = 3;
			this.tabAnswer.Text = "Answer";
			this.tabAnswer.UseVisualStyleBackColor = true;
			this.tabConsole.BackColor = global::System.Drawing.SystemColors.Control;
			this.tabConsole.Controls.Add(this.fldConsole);
			this.tabConsole.Location = new global::System.Drawing.Point(4, 22);
			this.tabConsole.Name = "tabConsole";
			this.tabConsole.Size = new global::System.Drawing.Size(426, 180);
			this.tabConsole.TabIndex = 2;
			this.tabConsole.Text = "Console output";
			this.fldConsole.AcceptsReturn = true;
			this.fldConsole.AcceptsTab = true;
			this.fldConsole.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.fldConsole.Font = new global::System.Drawing.Font("Courier New", 8.25f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 0);
			this.fldConsole.Location = new global::System.Drawing.Point(0, 0);
			this.fldConsole.Multiline = true;
			this.fldConsole.Name = "fldConsole";
			this.fldConsole.ReadOnly = true;
			this.fldConsole.Size = new global::System.Drawing.Size(426, 180);
			this.fldConsole.TabIndex = 0;
			this.tabHelp.Controls.Add(this.fldHelp);
			this.tabHelp.Location = new global::System.Drawing.Point(4, 22);
			this.tabHelp.Name = "tabHelp";
			this.tabHelp.Padding = new global::System.Windows.Forms.Padding(3);
			this.tabHelp.Size = new global::System.Drawing.Size(426, 180);
			this.tabHelp.TabIndex = 1;
			this.tabHelp.Text = "Help";
			this.tabHelp.UseVisualStyleBackColor = true;
			this.fldHelp.AcceptsReturn = true;
			this.fldHelp.AcceptsTab = true;
			this.fldHelp.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.fldHelp.Location = new global::System.Drawing.Point(3, 3);
			this.fldHelp.Multiline = true;
			this.fldHelp.Name = "fldHelp";
			this.fldHelp.ReadOnly = true;
			this.fldHelp.Size = new global::System.Drawing.Size(420, 174);
			this.fldHelp.TabIndex = 0;
			this.btnClose.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right;
			this.btnClose.Location = new global::System.Drawing.Point(345, 331);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new global::System.Drawing.Size(97, 28);
			this.btnClose.TabIndex = 10;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new global::System.EventHandler(this.btnClose_Click);
			this.icons.ImageStream = (global::System.Windows.Forms.ImageListStreamer)resources.GetObject("icons.ImageStream");
			this.icons.TransparentColor = global::System.Drawing.Color.Transparent;
			this.icons.Images.SetKeyName(0, "INF");
			this.icons.Images.SetKeyName(1, "WAR");
			this.icons.Images.SetKeyName(2, "ERR");
			this.icons.Images.SetKeyName(3, "ACK");
			this.icons.Images.SetKeyName(4, "ASK");
			this.lblNotDisplayed.AutoEllipsis = true;
			this.lblNotDisplayed.Image = (global::System.Drawing.Image)resources.GetObject("lblNotDisplayed.Image");
			this.lblNotDisplayed.ImageAlign = global::System.Drawing.ContentAlignment.TopLeft;
			this.lblNotDisplayed.Location = new global::System.Drawing.Point(9, 85);
			this.lblNotDisplayed.Name = "lblNotDisplayed";
			this.lblNotDisplayed.Size = new global::System.Drawing.Size(434, 31);
			this.lblNotDisplayed.TabIndex = 11;
			this.lblNotDisplayed.Text = "       WARNING : This message has not been displayed on screen.\r\n       If necessary, answer has been generated automatically using a predefined answer.";
			base.AutoScaleDimensions = new global::System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = global::System.Drawing.SystemColors.Info;
			base.ClientSize = new global::System.Drawing.Size(459, 367);
			base.Controls.Add(this.lblNotDisplayed);
			base.Controls.Add(this.btnClose);
			base.Controls.Add(this.tabControl);
			base.Controls.Add(this.imgLevel);
			base.Controls.Add(this.lblLevel);
			base.Controls.Add(this.lblAction);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.lblAuthor);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.lblDate);
			base.Controls.Add(this.label1);
			this.Icon = (global::System.Drawing.Icon)resources.GetObject("$this.Icon");
			base.Name = "MessageDisplay";
			this.Text = "Message details";
			((global::System.ComponentModel.ISupportInitialize)this.imgLevel).EndInit();
			this.tabControl.ResumeLayout(false);
			this.tabMessage.ResumeLayout(false);
			this.tabMessage.PerformLayout();
			this.tabAnswer.ResumeLayout(false);
			this.tabConsole.ResumeLayout(false);
			this.tabConsole.PerformLayout();
			this.tabHelp.ResumeLayout(false);
			this.tabHelp.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private void btnClose_Click(object sender, global::System.EventArgs e)
		{
			base.Close();
		}

		[global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.DisposeComponents();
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
	}
}
