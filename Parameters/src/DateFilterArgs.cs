/*
 * Holds the settings of a date filter as public fields; a new instance starts deactivated, with
 * both range ends set to the current local time.
 */
using System;
using Parameters;
using System.Windows.Forms;

namespace Parameters
{
	[Serializable]
	public class DateFilterArgs
	{
		/// <summary>
		/// Initialise the DateFilterArgs to a default state
		/// </summary>
		public DateFilterArgs()
		{
			Mode = DateFilterMode.Deactivated;
			this.RangeStart = DateTime.Now;
			this.RangeEnd = DateTime.Now;
		}
		public DateFilterMode	Mode;
		public bool				WithBounds;
		public bool				Inverted;
		public int				NbLastDays;
		public DateTime			RangeStart;
		public DateTime			RangeEnd;
	}

	
}
