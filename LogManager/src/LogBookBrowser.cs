/*
 * Shows each logbook in its own tab of a Windows Forms window, with a details ListView filling the
 * page and the LogBook kept in the page's Tag, keyed by the logbook name. The three lists given to
 * the constructor are held by reference: Shown displays every logbook in the saved list, and
 * FormClosing refills that list from the open tabs and detaches each logbook from its view.
 * CurrentLogbook follows the selected tab; the toolbar buttons act on it, and UpdateInfo writes
 * its message count to the status bar.
 */
#region Using directives
using System;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
#endregion

namespace LogManager
{
	/// <summary>
	/// Description of LogBookBrowser.
	/// </summary>
	public class LogBookBrowser : System.Windows.Forms.Form, ILogBookEnvironment
	{
		#region Internal fields

		/// <summary>
		/// Toolbox to manage interaction with the current logbook
		/// </summary>
		System.Windows.Forms.ToolStrip toolStrip1;
		/// <summary>
		/// Button to create a new logbook
		/// </summary>
		System.Windows.Forms.ToolStripButton btnNew;
		/// <summary>
		/// Button to reset a logbook
		/// </summary>
		System.Windows.Forms.ToolStripButton btnReset;
		/// <summary>
		/// Button to save a logbook to a file
		/// </summary>
		System.Windows.Forms.ToolStripButton btnSave;
		/// <summary>
		/// Button to delete a logbook
		/// </summary>
		System.Windows.Forms.ToolStripButton btnDelete;
		/// <summary>
		/// Contains the list of active logbooks
		/// </summary>
		System.Windows.Forms.TabControl tabLogbooks;
		/// <summary>
		/// List of message actions
		/// </summary>
		ArrayList ActionListItems;
		/// <summary>
		/// List of message functions
		/// </summary>
		ArrayList LoggerListItems;
		/// <summary>
		/// Saved logbooks list
		/// </summary>
		ArrayList LogBookList;

		/// <summary>
		/// Currently displayed logbook
		/// </summary>
		LogBook CurrentLogbook;

		/// <summary>
		/// Image list for message icons
		/// </summary>
		System.Windows.Forms.ImageList imageList;
		/// <summary>
		/// Save file dialog
		/// </summary>
		System.Windows.Forms.SaveFileDialog saveDlg;
		/// <summary>
		/// Edit logbook button
		/// </summary>
		ToolStripButton btnEdit;
		/// <summary>
		/// Status bar
		/// </summary>
		System.Windows.Forms.StatusStrip statusStrip1;
		/// <summary>
		/// Logbook info label
		/// </summary>
		System.Windows.Forms.ToolStripStatusLabel lblLgbInfo;
		/// <summary>
		/// Designer components container
		/// </summary>
		System.ComponentModel.IContainer components;
		#endregion

		/// <summary>
		/// Description of LogBook
		/// </summary>
		/// <param name="Actions">list of actions</param>
		/// <param name="Loggers">list of loggers</param>
		/// <param name="LogBooks">List of saved logbooks</param>
		public LogBookBrowser( ArrayList Actions, ArrayList Loggers, ArrayList LogBooks)
		{
			// Must run first, since every later step uses the controls it creates. The lists are
			// kept, not copied, so the caller sees the changes FormClosing makes to LogBookList.
			InitializeComponent();
			ActionListItems = Actions;
			LoggerListItems = Loggers;
			LogBookList = LogBooks;
		}
		
		#region Dispose override

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			// Each page's Tag is cast to LogBook, so every page must come from DisplayLogbook; the
			// views are released before the components go, and the finally still disposes the base
			// form if a release throws.
			if (disposing)
			{
                try
                {
                    foreach (TabPage P in tabLogbooks.TabPages)
                    {
                        LogBook lgb = (LogBook)P.Tag;

                        lgb.ReleaseFromListView();
                    }
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(true);
                }
			}
			else
			{
				// Finalizer path: managed objects are left alone.
				base.Dispose( false );
			}
		}
		#endregion

		//// Methods required by ILogBookEnvironment interface
		
        /// <summary>
        /// Get the list of defined actions
        /// </summary>
        /// <returns></returns>
		public virtual ArrayList GetActionListItems()
		{
			// The same list object passed to the constructor.
			return ActionListItems;
		}
		
        /// <summary>
        /// Get the list of defined loggers
        /// </summary>
        /// <returns></returns>
		public virtual ArrayList GetLoggerListItems()
		{
			return LoggerListItems;
		}

        /// <summary>
        /// Check if a given logbook is already present
        /// </summary>
        /// <param name="name">Name of logbook</param>
        /// <returns>True if logbook is present</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsLogbookPresent( string name )
		{
			// False for a null name; otherwise true while a page keyed by that name exists, the
			// key DisplayLogbook gives each page.
			bool Present = false;

			if ( name != null )
			{
				if ( tabLogbooks.TabPages[name] != null)
				{
					Present = true;
				}
			}
			return Present;
		}

        /// <summary>
        /// Inc;ude a logbook in the Browser display
        /// </summary>
        /// <param name="lgb">Logbook to display</param>
		public virtual void DisplayLogbook( LogBook lgb)
		{
			if ( lgb != null )
			{
				// A page with that name is reused: only its tooltip is refreshed and it is
				// selected, and no new view is made or attached.
				if ( tabLogbooks.TabPages[lgb.Name] != null)
				{
					tabLogbooks.TabPages[lgb.Name].ToolTipText = lgb.GetDescription();
					tabLogbooks.SelectedTab = tabLogbooks.TabPages[lgb.Name];
				}
				else
				{
					// The view shares the form's image list, whose images are keyed INF, WAR, ERR,
					// ACK and ASK.
					ListView lv = new ListView();

					lv.Dock = DockStyle.Fill;
					lv.View = View.Details;
					lv.FullRowSelect = true;
					lv.MultiSelect = false;
					lv.SmallImageList = imageList;
					lv.Scrollable = true;

                    // Double-click opens the selected message; selection and item-cache events
                    // refresh the status bar count.
                    lv.DoubleClick += new EventHandler(this.Message_DblClick);
                    lv.SelectedIndexChanged += new EventHandler(ListChangeEvent); ;
					lv.CacheVirtualItems += new CacheVirtualItemsEventHandler(ListContentChangeEvent);

					string key = lgb.Name;
					// The name serves as both key and caption; later lookups by lgb.Name rely on
					// that key, and the Tag is what Selected, Dispose and FormClosing read back.
					tabLogbooks.TabPages.Add(key, key);
					tabLogbooks.TabPages[lgb.Name].Controls.Add(lv);
					tabLogbooks.TabPages[lgb.Name].Tag = lgb;
					tabLogbooks.TabPages[lgb.Name].ToolTipText = lgb.GetDescription();
					tabLogbooks.SelectedTab = tabLogbooks.TabPages[lgb.Name];
					// Attached only once the page owns the view.
					lgb.AttachToListView(lv);
				}
				// Set here too rather than relying on the Selected event to fire for this tab.
				CurrentLogbook = lgb;
				UpdateInfo();
			}
		}

        /// <summary>
        /// Update logbook info
        /// </summary>
        public void UpdateInfo()
        {
            int size;

            LogBook lgb;

            lgb = CurrentLogbook;
            if (lgb != null)
            {
                // Example: a size of 3 gives Logbook X contains 3 messages., while 0 and 1 get
                // their own wording.
                size = lgb.GetSize();

                if (size == 0)
                {
                    lblLgbInfo.Text = string.Format("Logbook {0} contains no messages.", CurrentLogbook.Name);
                }
                else if (size == 1)
                {
                    lblLgbInfo.Text = string.Format("Logbook {0} contains 1 message.", CurrentLogbook.Name);
                }
                else
                {
                    lblLgbInfo.Text = string.Format("Logbook {0} contains {1} messages.", CurrentLogbook.Name, size);
                }
            }
            else
            {
                lblLgbInfo.Text = "No logbook.";
            }

        }

        /// <summary>
        /// Required method for Designer support -
        /// do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        public void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogBookBrowser));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnNew = new System.Windows.Forms.ToolStripButton();
            this.btnEdit = new System.Windows.Forms.ToolStripButton();
            this.btnReset = new System.Windows.Forms.ToolStripButton();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.tabLogbooks = new System.Windows.Forms.TabControl();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.saveDlg = new System.Windows.Forms.SaveFileDialog();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblLgbInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnNew,
            this.btnEdit,
            this.btnReset,
            this.btnSave,
            this.btnDelete});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(471, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnNew
            // 
            this.btnNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnNew.Image = ((System.Drawing.Image)(resources.GetObject("btnNew.Image")));
            this.btnNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(23, 22);
            this.btnNew.Text = "New Logbook";
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnEdit.Image = ((System.Drawing.Image)(resources.GetObject("btnEdit.Image")));
            this.btnEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(23, 22);
            this.btnEdit.Text = "Edit logbook settings";
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnReset
            // 
            this.btnReset.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnReset.Image = ((System.Drawing.Image)(resources.GetObject("btnReset.Image")));
            this.btnReset.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(23, 22);
            this.btnReset.Text = "Reset";
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(23, 22);
            this.btnSave.Text = "Save to file";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(23, 22);
            this.btnDelete.Text = "Delete Logbook";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // tabLogbooks
            // 
            this.tabLogbooks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabLogbooks.ImageList = this.imageList;
            this.tabLogbooks.Location = new System.Drawing.Point(0, 25);
            this.tabLogbooks.Name = "tabLogbooks";
            this.tabLogbooks.SelectedIndex = 0;
            this.tabLogbooks.ShowToolTips = true;
            this.tabLogbooks.Size = new System.Drawing.Size(471, 217);
            this.tabLogbooks.TabIndex = 3;
            this.tabLogbooks.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabLogbooks_Selected);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Empty;
            this.imageList.Images.SetKeyName(0, "INF");
            this.imageList.Images.SetKeyName(1, "WAR");
            this.imageList.Images.SetKeyName(2, "ERR");
            this.imageList.Images.SetKeyName(3, "ACK");
            this.imageList.Images.SetKeyName(4, "ASK");
            // 
            // saveDlg
            // 
            this.saveDlg.CheckPathExists = false;
            this.saveDlg.DefaultExt = "xlg";
            this.saveDlg.Filter = "Xml Log file (*.xlg)|*.xlg|Text Log file (*.log)|*.log|All files (*.*)|*.*";
            this.saveDlg.Title = "Save messages to a file...";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblLgbInfo});
            this.statusStrip1.Location = new System.Drawing.Point(0, 242);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(471, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // lblLgbInfo
            // 
            this.lblLgbInfo.Name = "lblLgbInfo";
            this.lblLgbInfo.Size = new System.Drawing.Size(68, 17);
            this.lblLgbInfo.Text = "Logbook info";
            // 
            // LogBookBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(471, 264);
            this.Controls.Add(this.tabLogbooks);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LogBookBrowser";
            this.Text = "Logbooks Browser";
            this.Shown += new System.EventHandler(this.LogBookBrowser_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LogBookBrowser_FormClosing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void btnNew_Click(object sender, EventArgs e)
		{
			// Opened modally with this form as owner; nothing here reads its result.
			LogBookDialog lgb = new LogBookDialog();

			lgb.ShowDialog(this);
		}

		private void tabLogbooks_Selected(object sender, TabControlEventArgs e)
		{
			// A null page, as after the last tab is removed, clears the current logbook so the
			// status bar shows no logbook.
			if (e.TabPage != null)
			{
				CurrentLogbook = (LogBook) e.TabPage.Tag;
			}
			else
			{
				CurrentLogbook = null;
			}
			UpdateInfo();
		}

		private void btnReset_Click(object sender, EventArgs e)
		{
			if (CurrentLogbook != null)
			{
				// Button2 makes No the default, so Enter does not reset.
				if ( MessageBox.Show("Do you really want to reset this logbook ?",
					"Reset a logbook",
					MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning,
					MessageBoxDefaultButton.Button2) == DialogResult.Yes)
				{
					CurrentLogbook.Reset();
					UpdateInfo();
				}
			}
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			if (CurrentLogbook != null)
			{
				if ( MessageBox.Show("Do you really want to delete this logbook ?",
					"Delete a logbook",
					MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning,
					MessageBoxDefaultButton.Button2) == DialogResult.Yes)
				{
					// Checked again after the modal box.
					if (CurrentLogbook != null)
					{
						// Released first: its worker's last pass would otherwise Invoke on this
						// thread while Dispose waits for that pass.
						CurrentLogbook.ReleaseFromListView();
						CurrentLogbook.Dispose();
					}
					// Focus leaves the page first: Mono fails to move it off a page being removed.
					tabLogbooks.Focus();
					tabLogbooks.TabPages.Remove(tabLogbooks.SelectedTab);
					// the page shown now, or none (Mono reports no selection when the last page goes)
					tabLogbooks_Selected(tabLogbooks, new TabControlEventArgs(tabLogbooks.SelectedTab, tabLogbooks.SelectedIndex, TabControlAction.Selected));
				}
			}
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			LogBook CurrentLgb;

			CurrentLgb = CurrentLogbook;	// Copy for multithreading protection
			if (CurrentLgb != null)
			{
				// The logbook name is offered as file name; the dialog adds .xlg when no extension
				// is typed.
				saveDlg.FileName = CurrentLgb.Name;
				if ( saveDlg.ShowDialog() == DialogResult.OK)
				{
					CurrentLogbook.SaveToDisk(saveDlg.FileName);
				}
			}
		}

		private void btnEdit_Click(object sender, EventArgs e)
		{
			LogBook LgB;

			LgB = CurrentLogbook;
			if ( LgB != null)
			{
				// The dialog receives the logbook whose settings are to be edited.
				LogBookDialog lbd = new LogBookDialog(LgB);

				lbd.ShowDialog(this);
			}
		}

		private void ListChangeEvent(object sender, EventArgs e)
		{
			UpdateInfo();
		}

		private void ListContentChangeEvent(object sender, CacheVirtualItemsEventArgs e)
		{
			UpdateInfo();
		}

		private void LogBookBrowser_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The shared list is cleared and refilled in tab order, so it ends with exactly the
			// logbooks open at closing, each detached from its view; the next Shown redisplays
			// them.
			LogBookList.Clear();
			// Copy original logbook list
			foreach(TabPage P in tabLogbooks.TabPages)
			{
				LogBook lgb = (LogBook) P.Tag;
				
				LogBookList.Add(lgb);
				lgb.ReleaseFromListView();
			}
		}

		private void LogBookBrowser_Shown(object sender, EventArgs e)
		{
			// Display saved logbooks
			foreach (LogBook lgb in LogBookList)
			{
				// Each gets a new page, or reuses one with the same name.
				DisplayLogbook( lgb );
			}
		}

		private void Message_DblClick(object sender, EventArgs e)
		{
			LogMessage lm;

			ListView lv = (ListView) sender;

			// The selected row index is looked up in CurrentLogbook, the logbook of the selected
			// tab; a null result opens nothing.
			if ( lv.SelectedIndices != null && lv.SelectedIndices.Count > 0)
			{
				int Idx = lv.SelectedIndices[0];

				lm = CurrentLogbook.GetMessage(Idx);
				if (lm != null)
				{
					// Shown modeless with this form as owner, so several messages can be open at
					// once.
					MessageDisplay msgDsp = new MessageDisplay(lm);
					msgDsp.Show(this);
				}
			}
		}
	}
}
