/*
 * Turns an enumerated parameter's XML definition into an ordered list of its value strings and
 * treats each value's position in that list as a numeric coordinate for plotting. Distances are
 * differences of positions, stepping adds a whole number of positions, and the zero point is the
 * first value. A temporary EnumInput is built only to reuse its definition parsing, so values come
 * in the same order and follow the same skipping rules as in the input field.
 */
using System;
using System.Collections;
using System.Xml;

namespace Parameters
{

	/// <summary>
	/// An IPlottingServices object created from an Enumerate parameter.
	/// </summary>
	class EnumPlottingManager : IPlottingServices
	{
		/// <summary>
		/// Value strings in definition order; it is null only when the values collection was null.
		/// </summary>
		ArrayList list;
		/// <summary>
		/// Constructor: just get a list of values from the XML spec. 
		/// </summary>
		/// <param name="def">The XML specification of an Enum.</param>
		public EnumPlottingManager(XmlNode def) {
			EnumInput inp = new EnumInput();
			inp.XmlDefinition = def;
			if (inp.ValuesCollection != null) {
				list = new ArrayList();
				foreach (Parameters.EnumValue val in inp.ValuesCollection) {
					list.Add(val.Value);
				}
			}
		}
		/// <summary>
		/// Returns CMN_Enumerate.
		/// </summary>
		public virtual DataToolTypes DataType {
			get {return DataToolTypes.CMN_Enumerate;}
		}
		/// <summary>
		/// Calculates distance between two enumerate values. Will always be an integer.
		/// </summary>
		public virtual float GetDistance(string v1, string v2) {
			float result = 0;

			if (list != null) {
				int i1 = list.IndexOf(v1);
				int i2 = list.IndexOf(v2);
				if ((i1 >= 0) && (i2 >= 0)) {
					// Signed: with values a,b,c, GetDistance("c","a") is 0 - 2 = -2. An unknown
					// value gives 0, the same result as two equal values.
					result = i2 - i1;
				}
			}
			return result;
		}
		/// <summary>
		/// Calculates the next enumerate value. Returns null if the next value
		/// would be out of range.
		/// </summary>
		/// <param name="orig">The original value.</param>
		/// <param name="distance">The distance from the original value. Will be truncated to an integer.</param>
		/// <param name="precision">Ignored.</param>
		/// <returns>The next enumerate value</returns>
		public virtual string GetNextValue(string orig, float distance, int precision) {
			return GetNextValue(orig, distance);
		}
		/// <summary>
		/// Calculates the next enumerate value. Returns null if the next value
		/// would be out of range.
		/// </summary>
		/// <param name="orig">The original value.</param>
		/// <param name="distance">The distance from the original value. Will be truncated to an integer.</param>
		public virtual string GetNextValue(string orig, float distance) {
			if (list != null) {
				int i = list.IndexOf(orig);
				if (i >= 0) {
					// The cast truncates toward zero, so 1.9 steps forward one place and -1.9
					// steps back one; from b in a,b,c that gives c and a.
					i = (int)distance + i;			
					// A step past either end, or an unknown start value, yields null.
					if ((i >= 0) && (i < list.Count)) {
						return (string)list[i];
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Gets the first enumerate in the list of values.
		/// </summary>
		/// <returns>The first enumerate.</returns>
		public virtual string GetZero() {
			if ((list != null) && (list.Count > 0))
				return (string)list[0];
			else
				return null;
		}
	}
}
