using System;

namespace DataToolBox
{
	public delegate void SourceChangedExternalEventHandler(object sender, SourceChangedExternalEventArgs e);

	/// <summary>
	/// Raised by a DataSource when its file has been changed by another program.
	/// </summary>
	public class SourceChangedExternalEventArgs : EventArgs
	{
	}
}
