/*
 * Shows an image inside an auto-scrolling panel and zooms it by resizing the PictureBox, whose
 * Zoom size mode stretches the image to fit. Assigning Bitmap resets the zoom to 100 percent. The
 * zoom buttons step it by 10 within the 0 to 500 clamp.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Parameters
{
    public class BitmapDisplayForm : Form
    {
				private PictureBox imgField;
				private ToolStrip strip;
				private ToolStripButton btnPrint;
				private ToolStripButton btnZoomIn;
				private ToolStripButton btnZoomOut;
				private Panel panel;
				private System.ComponentModel.Container components = null;

				private int zoomFactor;

				/// <summary>
				/// Creates the preview window.
				/// </summary>
				public BitmapDisplayForm() {
						InitializeComponent();
						zoomFactor = 100;
				}

				/// <summary>
				/// The displayed image.
				/// </summary>
				public System.Drawing.Image Bitmap {
						get {
								return(imgField.Image);
						}

						set {
								imgField.Image = value;
								Zoom = 100;
						}
						
				}

				/// <summary>
				/// The zoom factor, in percent (0 to 500).
				/// </summary>
				public int Zoom {
						set {
								if(value > 500) {
										zoomFactor = 500;
								} else if(value < 0) {
										zoomFactor = 0;
								} else {
										zoomFactor = value;
								}
								if(imgField.Image != null) {
										// Integer percent scaling: a 640x480 image at 150 gives
										// 960x720, and the panel scrolls once the box outgrows it.
										// With no image set, only the factor is stored.
										imgField.Width = (imgField.Image.Width * zoomFactor) / 100;
										imgField.Height = (imgField.Image.Height * zoomFactor) / 100;
								}
						}
						
						get {
								return(zoomFactor);
						}

				}

				/// <summary>
				/// Builds the controls of the window.
				/// </summary>
        public void InitializeComponent() {
						System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BitmapDisplayForm));
						this.imgField = new System.Windows.Forms.PictureBox();
						this.strip = new System.Windows.Forms.ToolStrip();
						this.btnPrint = new System.Windows.Forms.ToolStripButton();
						this.btnZoomIn = new System.Windows.Forms.ToolStripButton();
						this.btnZoomOut = new System.Windows.Forms.ToolStripButton();
						this.panel = new System.Windows.Forms.Panel();
						((System.ComponentModel.ISupportInitialize)(this.imgField)).BeginInit();
						this.strip.SuspendLayout();
						this.panel.SuspendLayout();
						this.SuspendLayout();
						// 
						// imgField
						// 
						this.imgField.InitialImage = ((System.Drawing.Image)(resources.GetObject("imgField.InitialImage")));
						this.imgField.Location = new System.Drawing.Point(0, 0);
						this.imgField.Name = "imgField";
						this.imgField.Size = new System.Drawing.Size(222, 172);
						this.imgField.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
						this.imgField.TabIndex = 0;
						this.imgField.TabStop = false;
						// 
						// strip
						// 
						this.strip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnPrint,
            this.btnZoomIn,
            this.btnZoomOut});
						this.strip.Location = new System.Drawing.Point(0, 0);
						this.strip.Name = "strip";
						this.strip.Size = new System.Drawing.Size(439, 25);
						this.strip.TabIndex = 1;
						this.strip.Text = "toolStrip1";
						// 
						// btnPrint
						// 
						this.btnPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
						this.btnPrint.Image = ((System.Drawing.Image)(resources.GetObject("btnPrint.Image")));
						this.btnPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
						this.btnPrint.Name = "btnPrint";
						this.btnPrint.Size = new System.Drawing.Size(23, 22);
						this.btnPrint.Text = "Print";
						// 
						// btnZoomIn
						// 
						this.btnZoomIn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
						this.btnZoomIn.Image = ((System.Drawing.Image)(resources.GetObject("btnZoomIn.Image")));
						this.btnZoomIn.ImageTransparentColor = System.Drawing.Color.Magenta;
						this.btnZoomIn.Name = "btnZoomIn";
						this.btnZoomIn.Size = new System.Drawing.Size(23, 22);
						this.btnZoomIn.Text = "Zoom In";
						this.btnZoomIn.Click += new System.EventHandler(this.btnZoomIn_Click);
						// 
						// btnZoomOut
						// 
						this.btnZoomOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
						this.btnZoomOut.Image = ((System.Drawing.Image)(resources.GetObject("btnZoomOut.Image")));
						this.btnZoomOut.ImageTransparentColor = System.Drawing.Color.Magenta;
						this.btnZoomOut.Name = "btnZoomOut";
						this.btnZoomOut.Size = new System.Drawing.Size(23, 22);
						this.btnZoomOut.Text = "Zoom Out";
						this.btnZoomOut.Click += new System.EventHandler(this.btnZoomOut_Click);
						// 
						// panel
						// 
						this.panel.AutoScroll = true;
						this.panel.Controls.Add(this.imgField);
						this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
						this.panel.Location = new System.Drawing.Point(0, 25);
						this.panel.Name = "panel";
						this.panel.Size = new System.Drawing.Size(439, 305);
						this.panel.TabIndex = 2;
						// 
						// BitmapDisplayForm
						// 
						this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
						this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
						this.ClientSize = new System.Drawing.Size(439, 330);
						this.Controls.Add(this.panel);
						this.Controls.Add(this.strip);
						this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
						this.Name = "BitmapDisplayForm";
						this.Text = "Bitmap preview";
						((System.ComponentModel.ISupportInitialize)(this.imgField)).EndInit();
						this.strip.ResumeLayout(false);
						this.strip.PerformLayout();
						this.panel.ResumeLayout(false);
						this.ResumeLayout(false);
						this.PerformLayout();

				}

				private void btnZoomIn_Click(object sender, EventArgs e) {
						// Past either limit the setter clamps, so repeated clicks stop at 500 or
						// at 0.
						Zoom = (Zoom + 10);
				}

				private void btnZoomOut_Click(object sender, EventArgs e) {
						Zoom = (Zoom - 10);
				}

				protected override void Dispose( bool disposing )
				{
						if( disposing )
						{
								if (components != null) 
								{
										components.Dispose();
								}
						}
						base.Dispose( disposing );
				}

    }
}
