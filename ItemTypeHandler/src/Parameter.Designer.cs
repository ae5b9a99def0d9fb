#pragma warning disable 1591

namespace ItemTypeHandler
{
    partial class Parameter
    {
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnl = new System.Windows.Forms.TableLayoutPanel();
            this.lst = new System.Windows.Forms.ListView();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnOpen = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.dlg = new ItemSelectDialog();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemSelectDialog));
            myVal = null;
            this.myUserPrefs = new ItemTypePrefsHandler.ParameterUserPrefs("");
            this.ConfigSet  = new Parameters.IParameter[1] { new Parameters.BaseParameter() };

            this.pnl.ColumnCount = 2;
            this.pnl.RowCount = 4;
            this.pnl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.pnl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.pnl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.pnl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.pnl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 90F));
            this.pnl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.pnl.Tag = this;
            this.pnl.Padding = new System.Windows.Forms.Padding(1);

            this.lst.View = System.Windows.Forms.View.SmallIcon;
            this.lst.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lst.FullRowSelect = true;
            this.lst.Columns.Add("Name", 200);
            this.lst.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.SelectionChanged);
            this.btnBrowse.Click += new System.EventHandler(this.BrowseClick);
            this.btnBrowse.Width = 30;
            this.btnBrowse.Height = 30;
            this.btnBrowse.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnBrowse.BackgroundImage = (System.Drawing.Image)resources.GetObject("add");

            this.btnOpen.Click += new System.EventHandler(this.OpenClick);
            this.btnOpen.Width = 30;
            this.btnOpen.Height = 30;
            this.btnOpen.Enabled = false;
            this.btnOpen.BackgroundImage = (System.Drawing.Image)resources.GetObject("open");
            this.btnOpen.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;

            this.btnRemove.Click += new System.EventHandler(this.RemoveClick);
            this.btnRemove.Width = 30;
            this.btnRemove.Height = 30;
            this.btnRemove.Enabled = false;
            this.btnRemove.BackgroundImage = (System.Drawing.Image)resources.GetObject("remove");
            this.btnRemove.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnl.Controls.Add(lst, 0, 0);
            this.pnl.Controls.Add(btnBrowse, 1, 0);
            this.pnl.Controls.Add(btnRemove, 1, 1);
            this.pnl.Controls.Add(btnOpen, 1, 2);
            this.pnl.SetRowSpan(lst, 4);
            pnl.AutoSize = false;
            this.wrkspc = DataToolBox.WorkspaceDef.Workspace;
            this.multiselect = true;

            this.defDB = null;
            this.defPath = null;

            myhdl = StringMaker;

        }

        #endregion

    }
}
#pragma warning restore
