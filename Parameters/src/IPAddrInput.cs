/*
 * Provides a dotted four-part address parameter, edited through four NumericUpDown boxes limited
 * to 0–255 and separated by dot labels in a one-row panel. Value joins the boxes' text with dots.
 * Any change in a box copies that string into the inherited myField and re-runs CheckStatus.
 * Setting Value splits the input on dots, fills the boxes and then raises the value-changed event.
 * Space or Tab in a box moves focus through the four boxes in a cycle.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace Parameters
{
	[Serializable]
	public class IPAddrInput:BaseParameter
	{
		[NonSerialized]
		private NumericUpDown[] flds;
		[NonSerialized]
		private Label lbl;
		[NonSerialized]
		private TableLayoutPanel pnl;
		private NumericUpDown CreateField()
		{
			NumericUpDown fld = new NumericUpDown();
			fld.Maximum=255;
			fld.Minimum=0;
			fld.Dock=DockStyle.Fill;
			fld.ValueChanged+=new EventHandler(ValueChangeHandler);
			fld.KeyPress+=new KeyPressEventHandler(KeyHandler);
			fld.GotFocus+=new EventHandler(FocusHandler);
			return fld;
		}
		private void KeyHandler(object sender,KeyPressEventArgs e)
		{
			NumericUpDown fld=(NumericUpDown)sender;
			if(e.KeyChar==' ' || e.KeyChar=='\t')
			{
				// Tag holds the box index set in the constructor; box 3 wraps back to box 0.
				int idx;idx=(int)(fld.Tag);
				if(idx==3){flds[0].Focus();}else{flds[idx+1].Focus();}
			}
		}
		private void FocusHandler(object sender,EventArgs e)
		{((NumericUpDown)sender).Select(0,3);}
		private void ValueChangeHandler(object sender,EventArgs e)
		{myField.Text=Value;CheckStatus();}
		public IPAddrInput()
		{
			pnl=new TableLayoutPanel();
			pnl.Padding=new Padding(0);
			pnl.Margin=new Padding(0);
			pnl.RowCount=1;pnl.ColumnCount=8;
			pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,50.0f));
			pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,2.0f));
			pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,50.0f));
			pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,2.0f));
			pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,50.0f));
			pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,2.0f));
			pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,50.0f));
			pnl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,50.0f));
			pnl.AutoSize=false;pnl.Height=26;
			flds=new NumericUpDown[4];
			for(int i=0;i<4;i++)
			{
				flds[i]=CreateField();
				flds[i].Tag=i;
				// Boxes go in even columns 0, 2, 4 and 6. Dots go in odd columns 1, 3 and 5, after
				// the first three boxes only.
				int cnum=i*2;
				pnl.Controls.Add(flds[i],cnum,0);
				if(i<3)
				{
					Label dot=new Label();dot.Text=".";
					pnl.Controls.Add(dot,cnum+1,0);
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
					if(value.Attributes["DESC"]!=null){myDescr=value.Attributes["DESC"].Value;}
					if(value.Attributes["DEFAULT_VALUE"]!=null){Value=value.Attributes["DEFAULT_VALUE"].Value;}
					if(value.Attributes["HELP"]!=null){myHint=value.Attributes["HELP"].Value;}
				}
			}
		}
		public override DataToolTypes Type
		{
			get{return DataToolTypes.CMN_IPAddress;}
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
				}
			}
		}
		public override string Value
		{
			get{
				return string.Format("{0}.{1}.{2}.{3}",flds[0].Text,flds[1].Text,flds[2].Text,flds[3].Text);
				}
			set{
				string[] subs=null;
				if(value!=null){subs=value.Split('.');}
				if(subs!=null && subs.Length==4)
				{
					PreviousValue=CurrentValue;
					flds[0].Text=subs[0];
					flds[1].Text=subs[1];
					flds[2].Text=subs[2];
					flds[3].Text=subs[3];
					myField.Text=value;CheckStatus();
					// CurrentValue is read back from the boxes, so it reflects their text rather
					// than the raw input string.
					CurrentValue=Value;
					raise_OnValueChanged(this,new ParameterValueChangedEventArgs(PreviousValue,Value));
				}
				}
		}
		public override Control FormControl
		{
			get{return pnl;}
		}
		public override bool DisplayOnly
		{
			// Disabling the whole panel disables all four boxes together.
			set{pnl.Enabled=!(value);}
			get{return !(pnl.Enabled);}
		}
		public override object Clone()
		{
			IPAddrInput ret;ret=new IPAddrInput();
			ret.XmlDefinition=myDef;
			ret.Undefined=Undefined;
			ret.DisplayOnly=IsReadOnly;
			ret.Mandatory=Mandatory;
			// myField mirrors the dotted string, so this copies the address into the new boxes.
			ret.Value=myField.Text;
			if(myName!=null){ret.myName=(string)(myName.Clone());}
			if(myDescr!=null){ret.myDescr=(string)(myDescr.Clone());}
			if(myHint!=null){ret.myHint=(string)(myHint.Clone());}
			ret.myType=myType;
			ret.myMenu=myMenu;
			ret.myDef=myDef;
			return ret;
		}

	}
}
