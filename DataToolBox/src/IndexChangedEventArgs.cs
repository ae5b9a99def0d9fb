/*
 * Carries the before and after state of a selection change: the previous and new index strings and
 * their XML nodes, all set once by the constructor.
 */
using System.Windows.Forms;
using System.Xml;


namespace DataToolBox
{
    public class IndexChangedEventArgs {
        public string PreviousIndex;
        public string NewIndex;
        public XmlNode PreviousItem;
        public XmlNode NewItem;

        public IndexChangedEventArgs(string OldIdx, string NewIdx, System.Xml.XmlNode OldItm, System.Xml.XmlNode NewItm) {
            this.NewIndex = NewIdx;
            this.PreviousIndex = OldIdx;
            this.NewItem = NewItm;
            this.PreviousItem = OldItm;
        }
    }
}
