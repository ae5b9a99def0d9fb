/*
 * Tracks one named step's status, timing and tick progress; GetProgressValue gives Ticks as a
 * truncated percentage of TotalTicks, or 0 when TotalTicks is 0.
 */
using System;

namespace DataToolBox
{
	public class Step
	{
		public string Name;
		public ExecutionStatus Status;
		public int TotalTicks;
		public int Ticks;

		public DateTime StartTime;
		public DateTime EndTime;

		public Step()
		{
			Name=null;
			Ticks=0;
			TotalTicks=100;
			Status=ExecutionStatus.Ready;
		}

		public int GetProgressValue()
		{
			int total=TotalTicks;

			if(total==0)
			    return 0;
			else
				return (int)Math.Round((double)((Ticks*100)/total));
		}
	}
}
