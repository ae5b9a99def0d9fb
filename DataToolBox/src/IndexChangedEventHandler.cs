/*
 * A handler type that receives a sender and an IndexChangedEventArgs.
 */
namespace DataToolBox
{
	public delegate void IndexChangedEventHandler(object sender, IndexChangedEventArgs e);
}
