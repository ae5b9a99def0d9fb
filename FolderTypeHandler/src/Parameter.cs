using System;
using System.Xml;
using Parameters;
using System.Windows.Forms;

namespace FolderTypeHandler
{
    public class Parameter : BaseParameter// implements IParameter1
    {
        #region fields

        /// <summary>
        /// an xml document containing lots of scratch space
        /// </summary>
        private XmlDocument itm;

        private TableLayoutPanel pnl;

        /// <summary>
        /// object to execute the StringMaker delegate
        /// </summary>
        private StringHandler myhdl;

        /// <summary>
        /// the button on the form that raises the browse dialogue
        /// </summary>
        private Button btnBrowse;

        /// <summary>
        /// the dialogue box
        /// </summary>
        private FolderSelectDialog dlg;

        /// <summary>
        /// the directory nod that will have been chosen
        /// </summary>
        private XmlNode folder;

        /// <summary>
        /// the string to display in the editor box
        /// </summary>
        private string display_str;

        #endregion fields
        #region constructor

        /// <summary>
        /// create and initialise a directory handler
        /// </summary>
        public Parameter()
        {
            pnl = new TableLayoutPanel();//interface object
            pnl.ColumnCount = 2;
            pnl.RowCount = 1;
            pnl.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 90));
            pnl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            pnl.Tag = this;
            pnl.Padding = new Padding(1);
            //control initialisation
            myField.Location = new System.Drawing.Point(0, 0);//top_left
            myField.Dock = DockStyle.Fill;
            myField.Enabled = false;//user can't edit this box
            myField.BackColor = System.Drawing.Color.White;
            //dialogue initialisation
            dlg = new FolderSelectDialog();
            btnBrowse = new Button();
            btnBrowse.Text = "...";
            btnBrowse.Click +=new EventHandler(BrowseClick);
            btnBrowse.Width=30;
            //assemble button and textbox
            pnl.Controls.Add(myField, 0, 0);//this is a text box on the form
            pnl.Controls.Add(btnBrowse, 1, 0);//this is the button
            folder = null;// at start
            //interface requires the string maker but not until it's chosen
            myhdl = new StringHandler(StringMaker);

        }//end of constructor

        #endregion /constructor
        #region public properties

        /// <summary>
        /// holds some text and scratch space
        /// </summary>
        public XmlDocument XmlData
        {
            get { return itm; }
            set { itm = value; }
        

        }//end of XMLData

        #endregion /public
        #region abstracted overldes

        public override DataToolTypes Type//BaseParameter : Parameters.INotifier
        {
            get {return DataToolTypes.DTT_Folder ;}
        }

        public override Control FormControl//BaseParameter : Parameters.INotifier
        {
            get { return pnl ; }
        }
        //IParameter1 : Parameters.IParameter0 : Parameters.INotifier
        public override string Value
        {
           get
           {
              return(DataToolBox.DataSource.GetAttrValue(folder, "ID"));
           }//means send folder by ID
           set
           {
              folder = DataToolBox.WorkspaceDef.DataManager.GetNodeById(value);//the folder of that ID
              display_str = (folder != null) ? DataToolBox.DataManager.GetFullPath(folder) : null;
              myField.Text = display_str;
           }
        }//end of Value

        public override StringHandler TextHandler
        {
            get { return myhdl; }
        }
        #endregion /abstracted
        #region event handlers

        private void BrowseClick(object sender, EventArgs e)
        {
            dlg.Selection = folder;//might as well start at the current position
            //the system might want to limit movement
            if (Options["readonly"] != null)
            {
                string ro = (string)Options["readonly"];
                dlg.CanCreate = ((ro == "no"));//then other code can do may not
            }
            else
            {
                dlg.CanCreate = false;
            }
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                XmlNode n = dlg.Selection;
                //also need to check that there is a selection
                if (n != null)
                {
                    folder = n;// remember the user's choice
                    myField.Text = DataToolBox.DataManager.GetFullPath(n);
                }

            }//end of if dialogue is OK
            //else, no need to do anything
        }

        #endregion /eventHandlers
        #region internal stuff

        /// <summary>
        /// maker of display text
        /// </summary>
        private string StringMaker(string e)
        {
            Value = e;//execute the setter
            return (display_str);
        }

  
#endregion evils


    }//end of class
}//end of namespace
