using System.Xml;
using System.Collections;
using System.Windows.Forms;

using ToolInterfaces;
using BrileBex;

namespace GraphicalSeriesRenderer
{
	/// <summary>
	/// A chart shown for one series, with its title.
	/// </summary>
	internal class ChartHandler
	{
		public ChartPanel Chart;
		public Label Title;

		public ChartHandler(XmlNode Series, IDataManager dm, Label title)
		{
			Title = title;
			Chart = new ChartPanel(dm);
			// the panel draws its chart on resize and paint: give it the series first
			Chart.Series = Series;
			Chart.Dock = DockStyle.Top;
			Chart.Height = 360;
		}

		public XmlNode Series
		{
			get { return Chart.Series; }
		}

		/// <summary>
		/// Per-series chart preferences, kept by series ID.
		/// </summary>
		public void SetUserPreferences(Hashtable prefs)
		{
			Chart.UserProfile = prefs;
		}
	}
}
