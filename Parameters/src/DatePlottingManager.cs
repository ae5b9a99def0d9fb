using System;
using Parameters; 
namespace Parameters
{	
	///<summary>Plotting manager for date values.</summary>
	///<remarks> Implements <see cref="Parameters.IPlottingServices"/> </remarks>
	class DatePlottingManager : IPlottingServices
	{
		///<summary>Implements <see cref="Parameters.IPlottingServices.DataType" /> </summary>
		public virtual DataToolTypes DataType
		{
			get
			{
				return DataToolTypes.CMN_DateTime; 
			}
		}

		///<summary>Implements <see cref="Parameters.IPlottingServices.GetDistance" /></summary>
		public virtual float GetDistance(String v1, String v2)
		{
			float d1;
			DateTime d2, d3;
			d2 = new DateTime();
			d3 = new DateTime();

			d1 = 1.0f;
			if (DateTime.TryParse(v1, out d2) && DateTime.TryParse(v2, out d3))
			{
				d1 = d3.Ticks - d2.Ticks;
			}
			return d1;
		}

		///<summary>Implements <see cref="Parameters.IPlottingServices.GetNextValue" /> <param name="orig"/> <param name="distance"/> <param name="precision"/> </summary>
		public virtual String GetNextValue(String orig, float distance, int precision)
		{
			string s;
			String s1 = orig;
			DateTime d1, d2;

			d2 = new DateTime();
			d1 = new DateTime();

			if (DateTime.TryParse(orig, out d2))
			{
				d1 = d2.AddTicks((long)distance);
				// labels without fractions take the nearest second: a float of whole days may fall just short
				if (precision >= 0 && precision < 5)
					d1 = d2.AddSeconds(Math.Round(distance / TimeSpan.TicksPerSecond));
				switch (precision)
				{
					case 0:
						s = "yyyy";
						break;
					case 1:
						s = "MM/yyyy";
						break;
					case 2:
						s = "dd/MM/yyyy";
						break;
					case 3:
						s = "dd/MM.HH";
						break;
					case 4:
						s = "HH:mm:ss";
						break;
					case 5:
						s = "ss.ffff";
						break;
					default:
						s = "";
						break;
				}
				s1 = d1.ToString(s);
			}
			return s1;
		}

		///<summary>Implements <see cref="Parameters.IPlottingServices.GetNextValue" /> <param name="orig"/> <param name="distance"/> </summary>
		public virtual String GetNextValue(String orig, float distance)
		{
			return GetNextValue(orig, distance, -1);
		}



		///<summary>Implements <see cref="Parameters.IPlottingServices.GetZero" /> </summary>
		public virtual String GetZero()
		{
			return DateTime.Now.ToString();
		}
	}
}
