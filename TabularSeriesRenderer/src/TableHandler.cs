using System.Xml;
using System.Collections;
using System.Windows.Forms;
using ToolInterfaces;

namespace TabularSeriesRenderer
{
	// A table shown for one series: the series, its model, its title and its list view
	internal class TableHandler
	{
		public XmlNode Series;
		public IDataModel Model;
		public Label Title;
		public ListView Table;
		// true: attributes in rows, items in columns (unless RENDEROPTIONS says orientation=vertical)
		public bool horiz;
		// item node to its column header (horizontal) or its row (vertical)
		public Hashtable Indexes;
		// selected column or row, -1 when none
		public int SelectedIndex;

		public TableHandler(XmlNode Series, IDataModel Model, Label Title, ListView Table)
		{
			this.Series = Series;
			this.Model = Model;
			this.Title = Title;
			this.Table = Table;
			horiz = true;
			Indexes = new Hashtable();
			SelectedIndex = -1;
		}
	}
}
