/*
 * Modal dialog that shows one confirmation or question message with an icon for its level and, for
 * questions, the message's parameter editor. OK checks that every mandatory parameter is filled,
 * then closes with Yes when the user chose to save the reply and No otherwise; Cancel closes with
 * Cancel. The help button shows the message's help text or a fallback notice.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace LogManager
{
	public class QueryBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ImageList Icons;
		private System.Windows.Forms.PictureBox MessageIcon;
		private System.Windows.Forms.Panel parameterPanel;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox chkSaveReply;
		private System.Windows.Forms.Label MessageText;
		string Help;

		/// <summary>
		/// SaveReply decides whether the save-reply checkbox is offered; when shown it starts
		/// unchecked.
		/// </summary>
		public QueryBox(LogMessage m, bool SaveReply)
		{
			try
			{
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();
				MessageIcon.Image = Icons.Images[m.ErrorLevel()];
				// Confirmations take no input, so the parameter panel is hidden.
				if (m.Level == ErrorLevel.Confirmation)
				{
					Text = "Confirm statement from " + m.LoggedBy;
					parameterPanel.Visible = false;
				}
				else
				{
					Text = "Question from " + m.LoggedBy;
					if (m.Parameter != null)
					{
						System.Windows.Forms.Control parameterControl = m.Parameter.FormControl;
						if (parameterControl != null)
						{
							// The parameter is kept in the control's Tag so btnOK_Click can check
							// it.
							parameterControl.Tag = m.Parameter;
							parameterControl.Location = new System.Drawing.Point(0, 0);
							parameterControl.Width = parameterPanel.Width;
							parameterControl.Dock = DockStyle.Fill;
							parameterPanel.Controls.Add(parameterControl);
						}
					}
				}

				MessageText.Text = m.Text;
				Help = m.Help;

				if (!SaveReply)
				{
					chkSaveReply.Visible = false;
				}
				else
				{
					chkSaveReply.Checked = false;
				}
			}
			catch 
			{
				// If setup throws, the partly built form is disposed before the exception is
				// rethrown.
				base.Dispose(true);
				throw;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		private void DisposeComponents()
		{
			if (components != null) 
			{
				components.Dispose();
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( QueryBox ) );
			this.Icons = new System.Windows.Forms.ImageList( this.components );
			this.MessageIcon = new System.Windows.Forms.PictureBox();
			this.parameterPanel = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.chkSaveReply = new System.Windows.Forms.CheckBox();
			this.MessageText = new System.Windows.Forms.Label();
			( (System.ComponentModel.ISupportInitialize)(this.MessageIcon) ).BeginInit();
			this.SuspendLayout();
			// 
			// Icons
			// 
			this.Icons.ImageStream = ( (System.Windows.Forms.ImageListStreamer)( resources.GetObject( "Icons.ImageStream" ) ) );
			this.Icons.TransparentColor = System.Drawing.Color.Transparent;
			this.Icons.Images.SetKeyName( 0, "INF" );
			this.Icons.Images.SetKeyName( 1, "WAR" );
			this.Icons.Images.SetKeyName( 2, "ERR" );
			this.Icons.Images.SetKeyName( 3, "ACK" );
			this.Icons.Images.SetKeyName( 4, "ASK" );
			// 
			// MessageIcon
			// 
			this.MessageIcon.Location = new System.Drawing.Point( 12, 12 );
			this.MessageIcon.Name = "MessageIcon";
			this.MessageIcon.Size = new System.Drawing.Size( 50, 50 );
			this.MessageIcon.TabIndex = 0;
			this.MessageIcon.TabStop = false;
			// 
			// parameterPanel
			// 
			this.parameterPanel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.parameterPanel.AutoSize = false;
			this.parameterPanel.Location = new System.Drawing.Point( 87, 41 );
			this.parameterPanel.MinimumSize = new System.Drawing.Size( 300, 20 );
			this.parameterPanel.Name = "parameterPanel";
			this.parameterPanel.Size = new System.Drawing.Size( 349, 49 );
			this.parameterPanel.TabIndex = 2;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.groupBox1.Location = new System.Drawing.Point( 12, 96 );
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size( 429, 10 );
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnOK.Location = new System.Drawing.Point( 258, 135 );
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size( 86, 29 );
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler( this.btnOK_Click );
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point( 350, 135 );
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size( 86, 29 );
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler( this.btnCancel_Click );
			// 
			// chkSaveReply
			// 
			this.chkSaveReply.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.chkSaveReply.AutoSize = true;
			this.chkSaveReply.Location = new System.Drawing.Point( 12, 112 );
			this.chkSaveReply.Name = "chkSaveReply";
			this.chkSaveReply.Size = new System.Drawing.Size( 274, 17 );
			this.chkSaveReply.TabIndex = 6;
			this.chkSaveReply.Text = "Save my reply and do not ask me this question again";
			this.chkSaveReply.UseVisualStyleBackColor = true;
			// 
			// MessageText
			// 
			this.MessageText.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.MessageText.Location = new System.Drawing.Point( 87, 12 );
			this.MessageText.Name = "MessageText";
			this.MessageText.Size = new System.Drawing.Size( 354, 26 );
			this.MessageText.TabIndex = 7;
			this.MessageText.Text = "Message text";
			// 
			// QueryBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size( 453, 173 );
			this.Controls.Add( this.MessageText );
			this.Controls.Add( this.chkSaveReply );
			this.Controls.Add( this.btnCancel );
			this.Controls.Add( this.btnOK );
			this.Controls.Add( this.groupBox1 );
			this.Controls.Add( this.parameterPanel );
			this.Controls.Add( this.MessageIcon );
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "QueryBox";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "QueryBox";
			this.TopMost = true;
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler( this.QueryBox_HelpButtonClicked );
			( (System.ComponentModel.ISupportInitialize)(this.MessageIcon) ).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();
		}
		#endregion

		private void QueryBox_HelpButtonClicked(object sender, CancelEventArgs e)
		{
			if (Help != null)
			{
				System.Windows.Forms.MessageBox.Show(Help, Text, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("No help available", Text, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			foreach (System.Windows.Forms.Control c in this.parameterPanel.Controls)
			{
				// make sure that mandatory parameters are filled
				Parameters.IParameter p = (Parameters.IParameter)c.Tag;
				// The first mandatory parameter that is still undefined gets focus, and the dialog
				// stays open.
				if (p.IsMandatory && p.IsUndefined)
				{
					MessageBox.Show(String.Format("Please fill parameter {0}. This parameter is mandatory.", p.Name),
						"Missing value", 
						MessageBoxButtons.OK,
						MessageBoxIcon.Exclamation);
					c.Focus();

					return;
				}
			}

			// Both results come from OK; Yes versus No tells the caller whether the user chose to
			// save the reply.
			DialogResult = (chkSaveReply.Checked ? DialogResult.Yes : DialogResult.No);
			Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
			Close();
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			// The finally block makes sure the base form is disposed even if disposing the
			// components throws.
			if (disposing)
			{
				try
				{
					DisposeComponents();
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
