/*
 * Three severity levels: information, warning and error.
 */
namespace DataToolBox
{
	public enum DataManagerEventTypes
	{
		Information,
		Warning,
		Error
	}
}
