/*
 * A Windows Forms window holding one fixed button, laid out by InitializeComponent and releasing
 * its component container when disposed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BrileBex
{
	public class Icons : Form
	{
		private Button button1;
		private global::System.ComponentModel.Container components;
		public Icons()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			try
			{
				this.InitializeComponent();
			}
			catch
			{
				// If layout setup throws, the half-built form is disposed before the exception is
				// rethrown, so its handles are not left behind.
				this.Dispose(true);
				throw;
			}
		}
		
		/// <summary>
		/// Disposes resources used by this form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					if (components != null) {
						components.Dispose();
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		
		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// button1
			//
			this.button1.Location = new System.Drawing.Point(31, 41);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(71, 28);
			this.button1.TabIndex = 0;
			this.button1.Text = "button1";
			this.button1.UseVisualStyleBackColor = true;
			//
			// Icons
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 264);
			this.Controls.Add(this.button1);
			this.Name = "Icons";
			this.Text = "Icons";
			this.ResumeLayout(false);
		}
	}
}
