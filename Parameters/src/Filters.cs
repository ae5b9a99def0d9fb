/*
 * Defines the modes for filters over enumerated, numeric, base and date values, and the IFilter
 * contract. A filter exposes an XPath condition, an editing control, an activity flag, typed
 * arguments and a match test on one string value.
 */
namespace Parameters
{
	using System;
	using System.Collections;
	using System.Windows.Forms;

	[Serializable]
	public enum EnumFilterMode
	{
		Inclusive,
		Exclusive,
		/// <summary>
		/// Each of the four mode enums here ends with a Deactivated member.
		/// </summary>
		Deactivated
	}

	[Serializable]
	public enum NumericFilterMode
	{
		Inclusive,
		Exclusive,
		GreaterThan,
		LessThan,
		Deactivated
	}

	[Serializable]
	public enum BaseFilterMode
	{
		MatchString,
		NotEmpty,
		Empty,
		Deactivated
	}

	[Serializable]
	public enum DateFilterMode
	{
		Tomorrow,
		Today,
		Yesterday,
		NextWeek,
		ThisWeek,
		LastWeek,
		NextMonth,
		ThisMonth,
		LastMonth,
		NextYear,
		ThisYear,
		LastYear,
		InRange,
		NextDays,
		LastDays,
		Deactivated
	}

	public interface IFilter
	{
		string XPathCondition { get; }
		Control Form { get; }
		bool IsActive { get;}
		DataToolTypes Type { get; }
		object Args { get; set; }
		void GetTypeOptions(Hashtable opt);
		bool IsMatch(string value);

	}
}
