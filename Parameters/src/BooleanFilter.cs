/*
 * Yes/no filter that decides which parameter values pass, using a BooleanFilterArgs that its
 * dialog edits in place. When the filter is off, every value passes; when it is on, only the exact
 * strings "YES" or "NO" can match.
 */
using System;
using System.Collections;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Windows.Forms;

namespace Parameters
{
	/// <summary>
	/// A boolean filter that behaves as any BaseFilter.
	/// </summary>
	public class BooleanFilter : IFilter
	{
		BooleanFilterArgs myParams;
		DataToolTypes myType;
		BooleanFilterForm myForm;
		/// <summary>
		/// A BooleanFilter constructor
		/// </summary>
		/// <param name="type">The type of associated parameter (ie BOOL)</param>
		public BooleanFilter(DataToolTypes type) : base()
		{ 
			myType = type;
			myParams = new BooleanFilterArgs();
			myForm = null;
		}
		///<inheritdoc/>
		public virtual string XPathCondition { get { return null; } }
		///<inheritdoc/>
		public virtual object Args
		{
			get { return myParams;}
			// The cast throws if the object given is not a BooleanFilterArgs.
			set { myParams = (BooleanFilterArgs) value; myForm = null; }
		}	
		///<inheritdoc/>
		public virtual Control Form 
		{
			get
			{
				// The dialog is created once, around the args object current at that time; assigning
				// Args drops it, so the next read builds it around the new args.
				if (myForm == null) myForm = new BooleanFilterForm(myParams);
				return myForm;
			}
		}
		///<inheritdoc/>
		public virtual DataToolTypes Type 
		{ 
			get { return myType; }
		}
		///<inheritdoc/>
		public virtual bool IsActive
		{
			get { return myParams.Activated; }
		}
		///<inheritdoc/>
		public virtual bool IsMatch(string value)
		{
			
			if (!myParams.Activated) return true;
			// Once the filter is active, a missing value never matches.
			if (value== null) return false;
			// The comparison is case-sensitive, so "yes" matches neither condition.
			return ((myParams.Condition== true) ? value == "YES" :  value == "NO");
		}
		///<inheritdoc/>
		public virtual void GetTypeOptions(System.Collections.Hashtable opt)
		{
		
		}
	}
}
