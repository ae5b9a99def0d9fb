using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using LogManager;
using ToolInterfaces;

namespace RendererInterfaces
{
    /// <summary>
    /// What a workspace window gives the renderer it hosts.
    /// </summary>
    public interface IRendererContext
    {
        /// <summary>
        /// The control the renderer draws its own controls in.
        /// </summary>
        ScrollableControl ParentControl { get; }
        /// <summary>
        /// The workspace window hosting the renderer.
        /// </summary>
        IWorkspaceForm ParentForm { get; }
        /// <summary>
        /// The log the renderer writes to.
        /// </summary>
        ILogbookWriter Log { get; }
        /// <summary>
        /// The items the renderer is asked to show.
        /// </summary>
        DataPacket DataContext { get; }
    }

    /// <summary>
    /// A viewer of items, loaded from the library a renderer definition names.
    /// </summary>
    public interface IRenderer
    {
        ArrayList SelectedItems { get; }
        ArrayList Items { get; }
        XmlNode ParentItem { get; }
        string Mode { get; }

        event IWorkspaceForm.DisplayEventHandler RootItemChanged;
        event IWorkspaceForm.SelectionEventHandler ItemSelectionChanged;
        event IWorkspaceForm.DragDropEventHandler Drop;
        event IWorkspaceForm.DragDropEventHandler DragOver;
        event IWorkspaceForm.DragDropEventHandler ItemDrag;

        void Init(IRendererContext Context);
        void ApplyUserSettings(object Settings);
        object GetUserSettings();
        void ShowOptionDialog();
        void SetMode(string Name);
        void SetMode(string Name, string Options);
        void Terminate();
        string RenderHTML();
    }
}
