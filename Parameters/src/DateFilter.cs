/*
 * Decides whether a date string passes a filter chosen by a DateFilterArgs mode, and orders date
 * strings for sorting. DateFilter holds the args and hands them to a DateFilterForm that is built
 * only when first asked for. Setting Args drops that form, so the next Form call rebuilds it on
 * the new args. IsMatch parses each value and tests it against a window taken either from the
 * current clock or from the args' range. DateSorter compares two strings by their parsed dates.
 */
using System;
using System.Windows.Forms;
namespace Parameters
{
	public class DateFilter : IFilter
	{
		private DateFilterArgs myParams;
		private DataToolTypes myType;
		private DateFilterForm myForm;
		public DateFilter(DataToolTypes type)
		{
			myType=type;myParams=new DateFilterArgs();myForm=null;
		}
		public virtual string XPathCondition
		{get{return null;}}
		public virtual object Args
		{get{return myParams;}set{myParams=(DateFilterArgs)value;myForm=null;}}
		public virtual Control Form
		{get{if(myForm==null){myForm=new DateFilterForm(myParams);}return myForm;}}
		public virtual DataToolTypes Type{get{return myType;}}
		public virtual bool IsActive{get{return myParams.Mode!=DateFilterMode.Deactivated;}}
		public virtual bool IsMatch(string value)
		{
			bool ret=false;DateTime val;val=new DateTime();
			// Empty and unparsable values match only when the filter is deactivated, and these
			// early returns skip the Inverted flip below.
			if(string.IsNullOrEmpty(value)){return(myParams.Mode==DateFilterMode.Deactivated);}
			try{val=DateTime.Parse(value);}catch(Exception){return(myParams.Mode==DateFilterMode.Deactivated);}
			DateFilterArgs df;df=myParams;
			switch(df.Mode)
			{
				case DateFilterMode.Tomorrow:ret=(val.Date==DateTime.Today+(new TimeSpan(1,0,0,0)));break;
				case DateFilterMode.Today:ret=(val.Date==DateTime.Today);break;
				case DateFilterMode.Yesterday:ret=(val.Date==(DateTime.Today-(new TimeSpan(1,0,0,0))));break;
				// Weeks run Sunday to Saturday because DayOfWeek casts Sunday to 0. On a Wednesday
				// (3), next week starts 7-3=4 days ahead, on the coming Sunday, and ends six days
				// after that.
				case DateFilterMode.NextWeek:
					int dow;dow=(int)(DateTime.Now.DayOfWeek);
					DateTime nwStart;nwStart=DateTime.Today+(new TimeSpan(7-dow,0,0,0));
					DateTime nwEnd;nwEnd=nwStart+(new TimeSpan(6,0,0,0));
					ret=(val.Date>=nwStart && val.Date<=nwEnd);break;
				case DateFilterMode.ThisWeek:
					int tdow;tdow=(int)DateTime.Now.DayOfWeek;
					// Steps back to this week's Sunday; on a Sunday tdow is 0, so the week starts
					// today.
					DateTime twStart;twStart=DateTime.Today-(new TimeSpan(tdow,0,0,0));
					DateTime twEnd;twEnd=twStart+(new TimeSpan(6,0,0,0));
					ret=(val.Date>=twStart && val.Date<=twEnd);
					break;
				case DateFilterMode.LastWeek:
					int ldow;ldow=(int)DateTime.Now.DayOfWeek;
					DateTime lwStart;lwStart=DateTime.Today-(new TimeSpan(7+ldow,0,0,0));
					DateTime lwEnd;lwEnd=lwStart+(new TimeSpan(6,0,0,0));
					ret=(val.Date>=lwStart && val.Date<=lwEnd);break;
				case DateFilterMode.NextMonth:
					// December wraps to January of the next year, just as LastMonth below wraps
					// January back to December.
					if(DateTime.Now.Month==12)
					{ret=(val.Month==1 && val.Year==(DateTime.Now.Year+1));}else{ret=(val.Month==(DateTime.Now.Month+1) && val.Year==DateTime.Now.Year);}
					break;
				case DateFilterMode.ThisMonth:
					ret=(val.Month==DateTime.Now.Month && val.Year==DateTime.Now.Year);break;
				case DateFilterMode.LastMonth:
					if(DateTime.Now.Month==1)
					{ret=(val.Month==12 && val.Year==(DateTime.Now.Year-1));}else{ret=(val.Month==(DateTime.Now.Month-1) && val.Year==DateTime.Now.Year);}
					break;
				case DateFilterMode.NextYear:ret=(val.Year==(DateTime.Now.Year+1));break;
				case DateFilterMode.ThisYear:ret=(val.Year==DateTime.Now.Year);break;
				case DateFilterMode.LastYear:ret=(val.Year==(DateTime.Now.Year-1));break;
				case DateFilterMode.InRange:
					// Compares the full date and time, not only the date; WithBounds makes both
					// ends inclusive.
					if(df.WithBounds)
					{ret=(val>=df.RangeStart && val<=myParams.RangeEnd);}
					else{ret=(val>df.RangeStart && val<myParams.RangeEnd);}
					break;
				case DateFilterMode.NextDays:
					// The window starts at the current moment, time of day included, and reaches
					// NbLastDays whole days ahead: with 3 at noon, it ends at noon three days
					// later.
					DateTime ndStart;ndStart=DateTime.Now;
					DateTime ndEnd;ndEnd=ndStart+(new TimeSpan(myParams.NbLastDays,0,0,0));
					ret=(val>=ndStart && val<=ndEnd);break;
				case DateFilterMode.LastDays:
					DateTime ldEnd;ldEnd=DateTime.Now;
					DateTime ldStart;ldStart=ldEnd-(new TimeSpan(myParams.NbLastDays,0,0,0));
					ret=(val>=ldStart && val<=ldEnd);break;
				// Returns before the Inverted flip, so a deactivated filter passes every parsed
				// value.
				case DateFilterMode.Deactivated:return true;
			}
			if(myParams.Inverted){ret=!ret;}
			return ret;
		}
		public virtual void GetTypeOptions(System.Collections.Hashtable opt)
		{}
	}
	public class DateSorter:System.Collections.IComparer
	{
		public DateSorter(){}
		public virtual int Compare(object x,object y)
		{
			DateTime dtX=System.DateTime.Parse((string)x);
			DateTime dtY=System.DateTime.Parse((string)y);
			return DateTime.Compare(dtX,dtY);
		}
	}
}
