/*
 * Edits one value that holds a main project path followed by any number of external project paths,
 * each with a baseline name, kept as a single pipe-separated string. The Value setter splits that
 * string into the text field and the list view rows, and UpdateValue does the reverse, joining the
 * controls back into val. The browse, add, remove and leave handlers each change the controls and
 * call UpdateValue. They raise OnValueChanged when the rebuilt string differs from PreviousValue.
 * ValueToXmlNodes turns the same string format into PROJECTPATH elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ProjectPathSelector
{
    /// <summary>
    /// Many of the base members overridden here return null or ignore assignments; the editable
    /// state lives in val and in the controls on pnl.
    /// </summary>
    public class Parameter : Parameters.BaseParameter
    {
        private System.Windows.Forms.ToolTip tip;

        private System.Windows.Forms.TableLayoutPanel pnl;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView lstProjects;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox fldProject;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;



        private System.ComponentModel.Container components;

        /// <summary>
        /// Pipe-joined value: the main path, then a path and a baseline for each list row. For
        /// example, "m|e1|b1|e2|b2" holds two external paths.
        /// </summary>
        private string val;
        private System.Collections.Hashtable selections;

        public Parameter()
        {
            // The resource manager supplies the images of the add and remove buttons.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectPathSelector.Parameter));
            this.pnl = new System.Windows.Forms.TableLayoutPanel();
            this.lstProjects = new System.Windows.Forms.ListView();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.fldProject = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader1.Width = 400;
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.tip = new System.Windows.Forms.ToolTip();
            // Three columns: a fixed 72-pixel label column, a percent column that takes the
            // remaining width for the path field and list, and a fixed 40-pixel button column.
            this.pnl.ColumnCount = 3;
            this.pnl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 72F));
            this.pnl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 90F));
            this.pnl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.pnl.Controls.Add(this.label1, 0, 0);
            this.pnl.Controls.Add(this.fldProject, 1, 0);
            this.pnl.Controls.Add(this.btnBrowse, 2, 0);
            this.pnl.Controls.Add(this.label2, 0, 1);
            this.pnl.Controls.Add(this.btnAdd, 2, 1);
            this.pnl.Controls.Add(this.btnRemove, 2, 2);
            // The list sits in row 2 and, with the span set below, covers the label and field
            // columns beside the remove button.
            this.pnl.Controls.Add(this.lstProjects, 0, 2);
            this.pnl.SetColumnSpan(this.label2, 2);
            this.pnl.SetColumnSpan(this.lstProjects, 2);
            this.pnl.Location = new System.Drawing.Point(8, 9);
            this.pnl.Name = "pnl";
            this.pnl.RowCount = 3;
            // The first two rows are fixed at 31 pixels for the path field and the second label;
            // the last row sizes to its content.
            this.pnl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 31F));
            this.pnl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 31F));
            this.pnl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.pnl.Size = new System.Drawing.Size(483, 246);
            this.pnl.TabIndex = 0;
            this.lstProjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lstProjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstProjects.Location = new System.Drawing.Point(3, 65);
            this.lstProjects.MultiSelect = true;
            this.lstProjects.CheckBoxes = true;
            this.lstProjects.FullRowSelect = true;
            this.lstProjects.GridLines = true;
            this.lstProjects.Name = "lstProjects";
            this.lstProjects.Size = new System.Drawing.Size(66, 50);
            this.lstProjects.TabIndex = 0;
            this.lstProjects.UseCompatibleStateImageBehavior = false;
            this.lstProjects.View = System.Windows.Forms.View.Details;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Project Path";
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 31);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 31);
            this.label2.TabIndex = 2;
            this.label2.Text = "External Project Paths";
            this.fldProject.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fldProject.Location = new System.Drawing.Point(75, 3);
            this.fldProject.Name = "fldProject";
            this.fldProject.Size = new System.Drawing.Size(355, 20);
            this.fldProject.TabIndex = 3;
            // Text typed into the field reaches val only when focus leaves it, through
            // fldProjectLeave.
            this.fldProject.Leave += new System.EventHandler(this.fldProjectLeave);
            this.btnBrowse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnBrowse.Location = new System.Drawing.Point(436, 3);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(44, 25);
            this.btnBrowse.TabIndex = 5;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowseClick);
            this.tip.SetToolTip(this.btnBrowse, "Select the working project data path");
            this.btnAdd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd")));
            this.btnAdd.Location = new System.Drawing.Point(436, 34);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(44, 25);
            this.btnAdd.TabIndex = 6;
            this.btnAdd.Text = "+";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAddClick);
            this.tip.SetToolTip(this.btnAdd, "Add a new external project data path");
            this.btnRemove.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnRemove")));
            this.btnRemove.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnRemove.Location = new System.Drawing.Point(436, 65);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(44, 23);
            this.btnRemove.TabIndex = 7;
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemoveClick);
            this.tip.SetToolTip(this.btnRemove, "Remove selected external project data paths");
            this.columnHeader1.Text = "Path";
            this.columnHeader2.Text = "Baseline";

        }

        /// <summary>
        /// The getter returns null and assignments are ignored.
        /// </summary>
        public override Hashtable Options
        {
            get
            {
                return null;
            }
            set
            {

            }
        }
        public override string TypeName
        {
            get
            {
                return "ProjectPathSelector";
            }
        }
        public override bool DisplayOnly
        {
            get
            {
                return IsReadOnly;
            }
            // Read-only hides the three buttons and disables the path field; the list view itself
            // stays enabled.
            set
            {

                IsReadOnly = value;
                this.btnBrowse.Visible = !value;
                this.btnAdd.Visible = !value;
                this.btnRemove.Visible = !value;
                this.fldProject.Enabled = !value;
            }
        }

        public override Parameters.DataToolTypes Type
        {
            get
            {
                return Parameters.DataToolTypes.External;
            }
        }

        /// <summary>
        /// Only an empty string counts as undefined. A value such as "|e1|b1", with no main path
        /// but one external path, is defined.
        /// </summary>
        public override bool IsUndefined
        {
            get
            {
                return string.IsNullOrEmpty(this.Value);
            }
        }

        public override string Value
        {
            get
            {
                return this.val;
            }
            set
            {
                // PreviousValue records val as it was before this assignment.
                this.PreviousValue = this.val;
                if (!string.IsNullOrEmpty(value))
                {

                    // A non-empty string is stored exactly as given, not rebuilt from the
                    // controls, and InitValue records it too.
                    this.InitValue = value;
                    this.val = value;
                    // Splitting "m|e1|b1" gives "m", "e1" and "b1": the first entry goes to the
                    // path field and the rest are read two at a time.
                    string[] t = value.Split(new char[] { '|' });
                    if ((t != null) && (t.Length > 0))
                    {
                        this.fldProject.Text = t[0];
                        int i = 1;
                        // Existing rows are cleared so the string replaces the list rather than
                        // adding to it.
                        this.lstProjects.Items.Clear();
                        while(i<t.Length)
                        {
                            // Each row takes two entries in turn, the path and then its baseline,
                            // so the entries after the first are expected to come in pairs.
                            var lvi = new ListViewItem(t[i++]);
                            lvi.SubItems.Add(t[i++]);
                            this.lstProjects.Items.Add(lvi);
                        }
                    }
                }
                else
                {
                    this.InitValue = value;
                    // A null or empty string clears both controls and rebuilds val from them. This
                    // leaves val as "" even when null was passed.
                    this.fldProject.Text = "";
                    this.lstProjects.Items.Clear();
                    UpdateValue();
                }
                // In both branches CurrentValue ends up equal to val.
                this.CurrentValue = this.val;
            }
        }

        /// <summary>
        /// Rebuilds val from the controls: field "m" with rows (e1, b1) and (e2, empty baseline)
        /// gives "m|e1|b1|e2|". An empty baseline still writes its field, so the entries stay in
        /// pairs for the Value setter and ValueToXmlNodes.
        /// </summary>
        private void UpdateValue()
        {
           this.val= fldProject.Text;
            foreach (ListViewItem lvi in lstProjects.Items)
            {
                this.val += "|" + lvi.Text + "|" + lvi.SubItems[1].Text;
            }
        }
        

        public override object UserSettings
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Tag always reads as null and drops any assignment; the handler and menu members below
        /// likewise return null.
        /// </summary>
        public override object Tag
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public override System.Windows.Forms.ContextMenuStrip ContextMenu
        {
            get
            {
                return null;
            }
        }

        public override System.Windows.Forms.Control FormControl
        {
            get
            {
                return this.pnl;
            }
        }

        public override Parameters.BitmapHandler DrawHandler
        {
            get
            {
                return null;
            }
        }

        public override Parameters.StringHandler TextHandler
        {
            get
            {
                return null;
            }
        }

        public override Parameters.XmlHandler XmlNodeHandler
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The copy gets the name, description, mandatory flag and value. The value passes through
        /// the copy's Value setter, which fills its field and list rows.
        /// </summary>
        public override object Clone()
        {
            ProjectPathSelector.Parameter o = new ProjectPathSelector.Parameter();
            o.Name = this.Name;
            o.Description = this.Description;
            o.IsMandatory = this.IsMandatory;
            o.Value = this.Value;
            return o;
        }

        public override string BuildHTMLString()
        {
            return null;
        }


        private void btnAddClick(object sender, EventArgs e)
        {
           
            
            // The folder dialog opens on the main project path when that folder exists, otherwise
            // at the dialog's default.
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            if (System.IO.Directory.Exists(fldProject.Text))
            {
                dlg.SelectedPath = this.fldProject.Text;
            }
            dlg.Description = "Select an external project path";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var lvi = new ListViewItem(dlg.SelectedPath);
                // A null baseline result still adds an empty Baseline cell, so every row has the
                // second column that UpdateValue reads.
                DataToolBox.Baseline bs=DataToolBox.Baseline.SelectBaselineFile(dlg.SelectedPath);
                if (bs != null)
                {
                    lvi.SubItems.Add(bs.Name);
                }
                else
                {
                    lvi.SubItems.Add("");                    
                }
                
                this.lstProjects.Items.Add(lvi);
                
                this.UpdateValue();
                // PreviousValue here is what was last stored in it, for example by the Value
                // setter or fldProjectLeave. The event fires only when the rebuilt string differs
                // from it.
                if (this.PreviousValue != this.Value)
                {
                    this.raise_OnValueChanged(this, new Parameters.ParameterValueChangedEventArgs(this.PreviousValue, this.Value));
                }
            }
        }

        private void btnBrowseClick(object sender, EventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            if (System.IO.Directory.Exists(this.fldProject.Text))
            {
                dlg.SelectedPath = this.fldProject.Text;
            }
            dlg.Description = "Select your project path";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Browsing replaces only the main path; the external rows are kept.
                fldProject.Text = dlg.SelectedPath;
                this.UpdateValue();
                if (this.PreviousValue != this.Value)
                {
                    this.raise_OnValueChanged(this, new Parameters.ParameterValueChangedEventArgs(this.PreviousValue, this.Value));
                }
            }

        }

        private void fldProjectLeave(object sender, EventArgs e)
        {
            // This handler refreshes PreviousValue from val before rebuilding, so leaving the
            // field without editing raises nothing.
            this.PreviousValue = this.val;
            this.UpdateValue();
            if (this.PreviousValue != this.Value)
            {
                this.raise_OnValueChanged(this, new Parameters.ParameterValueChangedEventArgs(this.PreviousValue, this.Value));
            }
        }

        private void btnRemoveClick(object sender, EventArgs e)
        {
            // Walking from the last row down keeps the indexes of rows not yet visited valid while
            // rows are removed. A row is removed when it is highlighted, whatever its checkbox
            // state.
            for (int i = this.lstProjects.Items.Count - 1; i >= 0; i--)
            {
                ListViewItem lvi = this.lstProjects.Items[i];
                if (lvi.Selected == true)
                {
                    this.lstProjects.Items.RemoveAt(i);
                }
            }
            this.UpdateValue();
            if (this.PreviousValue != this.Value)
            {
                this.raise_OnValueChanged(this, new Parameters.ParameterValueChangedEventArgs(this.PreviousValue, this.Value));
            }
        }
        /// <summary>
        /// Turns a value string into PROJECTPATH elements created on doc but not inserted into it,
        /// so the caller appends them. For example, "m|e1|b1" gives one element with text m, then
        /// one with text e1 and a BASELINE attribute of b1.
        /// </summary>
        public static System.Xml.XmlNode[] ValueToXmlNodes(System.Xml.XmlDocument doc, string val)
        {
            System.Xml.XmlNode[] nodes = null;
            string[] t = val.Split(new char[] { '|' });
            if ((t != null) && (t.Length > 0))
            {
                 // The main path's element is the only one without a BASELINE attribute.
                 var node = doc.CreateElement("PROJECTPATH");                 
                 node.InnerText = t[0];
                 nodes = new System.Xml.XmlNode[] { node };
                 var i = 1;
                 while (i < t.Length)
                 {
                     System.Xml.XmlNode n;
                      // create a new element.
                     n = doc.CreateElement("PROJECTPATH");
                     n.InnerText = t[i++];
                     System.Xml.XmlAttribute att = doc.CreateAttribute("BASELINE");
                     att.Value=t[i++];
                     n.Attributes.Append(att);
                     // The array grows by one element for each path and baseline pair.
                     System.Array.Resize(ref nodes, nodes.Length + 1);
                     nodes[nodes.Length - 1] = n;
                 }
                 
            }
            return nodes;
        }
       
    }
}
