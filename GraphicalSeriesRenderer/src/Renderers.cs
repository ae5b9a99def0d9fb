/*
 * Delegate types that the renderer passes to Control.Invoke, each matching the signature of the
 * method it wraps.
 */
using System.Xml;
using System.Windows.Forms;
using System.Collections;

using Parameters;
using ToolInterfaces;

namespace GraphicalSeriesRenderer
{
	internal delegate void RefreshTitlesHandler(ArrayList Titles);
	internal delegate void DeleteHandler(XmlNode n);
	internal delegate void RefreshHandler(IWorkspaceForm.DisplayEventArgs e);
	internal delegate void RenderHandler(XmlNode n);
}
