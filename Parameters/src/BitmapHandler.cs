/*
 * Callback type that draws a string value as a w-by-h image.
 */
namespace Parameters {
	using System.Drawing;

	public delegate Image BitmapHandler(string val, int w, int h);
}
