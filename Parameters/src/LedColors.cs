/*
 * Lists the colours an LED-style indicator can show.
 */
namespace Parameters
{
	public enum LedColors
	{
		Red,
		Yellow,
		Green
	}

}
