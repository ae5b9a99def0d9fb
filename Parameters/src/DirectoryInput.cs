/*
 * Provides a directory-path parameter whose editor is a text field plus a browse button, laid out
 * in a two-column panel. The XML definition supplies the name, options, description, default and
 * help. The options set mandatory, read-only and whether the folder dialog offers a new-folder
 * button. The field holds the path relative to FileInput.WorkspaceDirectory, while Value reads it
 * back as an absolute path. Both browsing and the Value setter go through that conversion.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace Parameters
{
	[Serializable]
	public class DirectoryInput:BaseParameter
	{
		[NonSerialized]
		private Button btnBrowse;
		[NonSerialized]
		private FolderBrowserDialog dlg;
		[NonSerialized]
		private TableLayoutPanel pnl;
		private void BrowseClick(object sender,EventArgs e)
		{
			// Only an existing directory seeds the dialog; otherwise it keeps whatever
			// SelectedPath it already has.
			if(Directory.Exists(Value)){dlg.SelectedPath=Value;}
			dlg.Description=myDescr;
			if(dlg.ShowDialog()==DialogResult.OK)
			{
				Value=dlg.SelectedPath;
				raise_OnValueChanged(this,new ParameterValueChangedEventArgs(PreviousValue,Value));
			}
		}
		public DirectoryInput()
		{
			pnl=new TableLayoutPanel();
			dlg=new FolderBrowserDialog();
			btnBrowse=new Button();
			btnBrowse.Text="...";btnBrowse.Click+=new EventHandler(BrowseClick);btnBrowse.Width=30;
			myField.Dock=DockStyle.Fill;
			pnl.ColumnCount=2;pnl.RowCount=1;
			pnl.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,90.0f));
			pnl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			pnl.Controls.Add(myField,0,0);
			pnl.Controls.Add(btnBrowse,1,0);
			pnl.AutoSize=false;pnl.Height=26;
			pnl.Padding=new Padding(1);
		}
		public bool ForOutput
		{
			get{return dlg.ShowNewFolderButton;}
			set{dlg.ShowNewFolderButton=value;}
		}
		public override System.Collections.Hashtable Options
		{
			set
			{
				myOptions=value;
				if(value!=null)
				{
					if(value["mandatory"]!=null)
					{string mand=(string)value["mandatory"];Mandatory=(mand=="yes");}
					if(value["readonly"]!=null)
					{string ro=(string)value["readonly"];DisplayOnly=(ro=="yes");}
					// for output?
					if(value["foroutput"]!=null)
					{bool ro=((string)value["foroutput"]=="yes");dlg.ShowNewFolderButton=ro;}
				}
			}
		}
		public override XmlNode XmlDefinition
		{
			set{
				myDef=value;
				if(value!=null)
				{
					if(value.Attributes["NAME"]!=null){myName=value.Attributes["NAME"].Value;}
					if(value.Attributes["TYPE"]!=null){type_name=value.Attributes["TYPE"].Value;}
					// Options are applied before DEFAULT_VALUE, so a readonly option is already in
					// effect when the default is written.
					if(value.Attributes["OPTIONS"]!=null)
					{ParametersManager.SetParameterOptions(this,value.Attributes["OPTIONS"].Value);}
					if(value.Attributes["DESC"]!=null)
					{string dsc=value.Attributes["DESC"].Value;myDescr=dsc;dlg.Description=dsc;}
					if(value.Attributes["DEFAULT_VALUE"]!=null){Value=value.Attributes["DEFAULT_VALUE"].Value;}
					if(value.Attributes["HELP"]!=null){myHint=value.Attributes["HELP"].Value;}
				}
			}
		}
		public override Control FormControl
		{
			get{return pnl;}
		}
		public override bool DisplayOnly
		{
			set{myField.Enabled=!value;btnBrowse.Enabled=myField.Enabled;}
		}
		public override string Value
		{
			get
			{
				return Parameters.FileInput.RelativeToAbsolutePath(myField.Text);
				}
			set{
				// Snapshot the old value before the field changes, so a later value-changed event
				// can report both old and new.
				PreviousValue=CurrentValue;
				myField.Text=Parameters.FileInput.AbsoluteToRelativePath(value);
				string val=myField.Text;CurrentValue=val;Undefined=string.IsNullOrEmpty(val);
				}
		}
		public override DataToolTypes Type
		{
			get{return DataToolTypes.CMN_Directory;}
		}
		public override object Clone()
		{
			DirectoryInput ret;ret=new DirectoryInput();
			// Re-applying the definition replays its options and default value. The lines after it
			// then overwrite those with this instance's current state, including its field text.
			ret.XmlDefinition=myDef;
			ret.Undefined=Undefined;
			ret.DisplayOnly=IsReadOnly;
			ret.Mandatory=Mandatory;
			ret.Value=myField.Text;
			if(myName!=null){ret.myName=(string)(myName.Clone());}
			if(myDescr!=null){ret.myDescr=(string)(myDescr.Clone());}
			if(myHint!=null){ret.myHint=(string)(myHint.Clone());}
			ret.myType=myType;
			ret.myMenu=myMenu;
			ret.myDef=myDef;
			return ret;
		}
		public override void SaveValueInItem(System.Xml.XmlNode item)
		{
			if(item!=null && item.Attributes!=null)
			{
				XmlAttribute att=item.Attributes[myName];
				if(att==null){att=item.OwnerDocument.CreateAttribute(myName);item.Attributes.Append(att);}
				// Stores the workspace-relative field text, not the absolute Value, under the
				// attribute named after the parameter, creating that attribute on the first save.
				if(Value!=null){att.Value=string.Copy(myField.Text);}else{att.Value="";}
			}
		}
		public override void RestoreValueFromItem(System.Xml.XmlNode item)
		{
			// Writes the field directly and bypasses the Value setter, so PreviousValue and
			// CurrentValue are not updated.
			if(item!=null && item.Attributes!=null && item.Attributes[myName]!=null){myField.Text=item.Attributes[myName].Value;Undefined=string.IsNullOrEmpty(myField.Text);}
		}
	}
}
