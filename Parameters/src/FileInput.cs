/*
 * Provides a file-path parameter edited through a text field and a browse button that opens either
 * an open or a save file dialog. Paths are kept relative to the static WorkspaceDirectory in the
 * field and turned back into absolute paths by Value and by the static helpers, which
 * DirectoryInput shares. Filters and the default extension are held in fields as well as on the
 * dialog. Switching ForOutput disposes the dialog and builds a new one from those fields. The XML
 * definition and its options configure each instance, and Clone builds a copy by the same route.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;

namespace Parameters
{
	[Serializable]
	public class FileInput:BaseParameter
	{
		private string myFilters;
		private string myDefExt;
		private bool ForOut;
		[NonSerialized]
		private Button btnBrowse;
		[NonSerialized]
		private FileDialog dlg;
		[NonSerialized]
		private TableLayoutPanel pnl;
		/// <summary>
		/// Shared by every FileInput and DirectoryInput. Prefixes are joined by plain concatenation
		/// with no separator added, so "C:\\ws\\" and "a.txt" give "C:\\ws\\a.txt".
		/// </summary>
		public static string WorkspaceDirectory = "";
		private void BrowseClick(object sender,EventArgs e)
		{
			// An existing file preselects that file; failing that, an existing directory becomes
			// the starting folder.
			if(File.Exists(Value)){dlg.FileName=Value;}
			else if(Directory.Exists(Value)){dlg.InitialDirectory=Value;}
			if(dlg.ShowDialog()==DialogResult.OK)
			{
				Value=dlg.FileName;
				raise_OnValueChanged(this,new ParameterValueChangedEventArgs(PreviousValue,Value));
			}
		}
		public FileInput()
		{
			btnBrowse=new Button();
			pnl=new TableLayoutPanel();
			pnl.ColumnCount=2;pnl.RowCount=1;
			pnl.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,90.0f));
			pnl.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			pnl.AutoSize=false;pnl.Height=26;
			pnl.Padding=new Padding(1);
			myField.Location=new Point(0,0);myField.Dock=DockStyle.Fill;
			myFilters="All Files (*.*)|*.*";myDefExt="";ForOut=false;
			dlg=new OpenFileDialog();dlg.Filter=myFilters;dlg.DefaultExt=myDefExt;dlg.FileName="";
			btnBrowse.Text="...";btnBrowse.Click+=new EventHandler(BrowseClick);btnBrowse.Width=30;
			pnl.Controls.Add(myField,0,0);
			pnl.Controls.Add(btnBrowse,1,0);
		}
		public bool ForOutput
		{
			get{return ForOut;}
			set
			{
				// Replaces the dialog outright, then carries over the title, the current field
				// text, and the filters and default extension from the stored fields.
				if(dlg!=null){dlg.Dispose();}
				ForOut=value;
				if(value==true)
				{dlg=new SaveFileDialog();}
				else
				{dlg=new OpenFileDialog();}
				dlg.Title=myDescr;
				dlg.Filter="*.*|All Files";
				dlg.FileName=myField.Text;
				dlg.Filter=myFilters;
				dlg.DefaultExt=myDefExt;
			}
		}
		public string DefaultExtension
		{get{return myDefExt;}set{myDefExt=value;dlg.DefaultExt=value;}}
		public string Filters
		{
			get{return myFilters;}
			set{myFilters=value;dlg.Filter=value;}
		}
		public override System.Collections.Hashtable Options
		{
			set
			{
				if(value!=null)
				{
					if(value["mandatory"]!=null)
					{string mand=(string)value["mandatory"];Mandatory=(mand=="yes");}
					if(value["readonly"]!=null)
					{string ro=(string)value["readonly"];DisplayOnly=(ro=="yes");}
					// for output?
					if(value["foroutput"]!=null)
					{string ro=(string)value["foroutput"];ForOutput=(ro=="yes");}
					if(value["filters"]!=null)
					{
						// Also kept in myFilters, so a later ForOutput switch, which rebuilds the
						// dialog, keeps these filters.
						string f=(string)value["filters"];myFilters=(string)value["filters"];
						dlg.Filter=f;
					}
					if(value["extension"]!=null)
					{
						string e=(string)value["extension"];myDefExt=(string)value["extension"];
						dlg.DefaultExt=e;
					}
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
					if(value.Attributes["OPTIONS"]!=null)
					{ParametersManager.SetParameterOptions(this,value.Attributes["OPTIONS"].Value);}
					if(value.Attributes["DESC"]!=null)
					{string dsc=value.Attributes["DESC"].Value;myDescr=dsc;dlg.Title=dsc;}
					if(value.Attributes["DEFAULT_VALUE"]!=null){Value=value.Attributes["DEFAULT_VALUE"].Value;}
					if(value.Attributes["HELP"]!=null){myHint=value.Attributes["HELP"].Value;}
				}
			}
		}
		public override DataToolTypes Type
		{
			get{return DataToolTypes.CMN_File;}
		}
		public override Control FormControl
		{
			get{return pnl;}
		}
		public override bool DisplayOnly
		{
			set{myField.Enabled=!value;btnBrowse.Enabled=!value;}
		}
		public override string Value
		{
			get{
				string v=myField.Text;
				// Only relative text gets the workspace prefix; rooted paths and null pass through
				// unchanged.
				if(v!=null && !Path.IsPathRooted(v))
				{return(WorkspaceDirectory+v);}else{return v;}
				}
			set{
				PreviousValue=CurrentValue;
				string v;
				// Strips the workspace prefix when present. With an empty WorkspaceDirectory every
				// string starts with it, so nothing is removed.
				if(value!=null && value.StartsWith(WorkspaceDirectory))
				{v=string.Copy(value).Substring(WorkspaceDirectory.Length);}else{v=value;}
				myField.Text=v;
				string val=myField.Text;CurrentValue=val;Undefined=string.IsNullOrEmpty(val);
				}
		}
		public override object Clone()
		{
			FileInput ret;ret=new FileInput();
			// The filters and extension are set before ForOutput, so the dialog it rebuilds
			// already carries them.
			ret.myDefExt=myDefExt;ret.myFilters=myFilters;ret.ForOutput=ForOut;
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
				if(Value!=null){att.Value=string.Copy(myField.Text);}else{att.Value="";}
			}
		}
		public override void RestoreValueFromItem(System.Xml.XmlNode item)
		{
			// Sets the field without going through the Value setter, so the stored text is taken
			// as is and PreviousValue and CurrentValue are not updated.
			if(item!=null && item.Attributes!=null && item.Attributes[myName]!=null){myField.Text=item.Attributes[myName].Value;Undefined=string.IsNullOrEmpty(myField.Text);}
		}
		public static string AbsoluteToRelativePath(string p)
		{
			// With WorkspaceDirectory "C:\\ws\\", "C:\\ws\\in\\a.csv" becomes "in\\a.csv"; paths
			// outside the workspace come back unchanged.
			if(p!=null && p.StartsWith(WorkspaceDirectory))
			{return string.Copy(p).Substring(WorkspaceDirectory.Length);}else{return p;}
		}
		public static string RelativeToAbsolutePath(string p)
		{
			if(p!=null && !Path.IsPathRooted(p))
			{return WorkspaceDirectory+p;}else{return p;}
		}
	}
}
