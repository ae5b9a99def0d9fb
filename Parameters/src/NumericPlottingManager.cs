/*
 * Supplies numeric arithmetic on string values for plotting: the distance between two numbers,
 * stepping a value by a distance, and the zero value.
 */
namespace Parameters
{
	internal class NumericPlottingManager:IPlottingServices
	{
		public virtual DataToolTypes DataType{get{return DataToolTypes.CMN_Numeric;}}
		public virtual float GetDistance(string v1,string v2)
		{
			// Empty inputs count as "0", and an unparsable input makes the distance 0. For
			// example, ("2.5","4") gives 1.5.
			if(string.IsNullOrEmpty(v1)){v1="0";}
			if(string.IsNullOrEmpty(v2)){v2="0";}
			float dist=0.0f;float fV1,fV2;
			if(float.TryParse(v1,out fV1) && float.TryParse(v2,out fV2))
			{dist=(float)((double)fV2-(double)fV1);
			}
			return dist;
		}
		public virtual string GetNextValue(string orig,float distance,int precision)
		{
			string ret=orig;
			float origF;
			// An unparsable orig is returned unchanged. Precision 0–4 gives that many decimals, so
			// "1.2" plus 0.5 at precision 2 gives "1.70"; any other precision uses general
			// formatting.
			if(float.TryParse(orig,out origF))
			{
				float next=(float)((double)origF+(double)distance);
				string f;
				switch(precision){
					case 0:f="F00";break;
					case 1:f="F01";break;
					case 2:f="F02";break;
					case 3:f="F03";break;
					case 4:f="F04";break;
					default:f="";break;
				}
				ret=next.ToString(f);
			}
			return ret;
		}
		public virtual string GetNextValue(string orig,float distance)
		{return GetNextValue(orig,distance,-1);}
		public virtual string GetZero()
		{return "0";}
	}
	
}
