using System.Windows.Forms;

namespace DataToolBox
{
	/// <summary>
	/// A ListView painted through a double buffer, so that frequent updates do not flicker.
	/// </summary>
	public class DblBuffListView : ListView
	{
		public DblBuffListView()
		{
			this.DoubleBuffered = true;
		}
	}
}
