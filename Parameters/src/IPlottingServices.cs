/*
 * Lets plotting code measure distance between string values, step by a distance, and get a zero.
 */
namespace Parameters {

	public interface IPlottingServices {

		DataToolTypes DataType		{ get; }
		float GetDistance(string v1, string v2);
		string GetNextValue(string orig, float distance, int precision);
		string GetNextValue(string orig, float distance);
		string GetZero();

	}
}
