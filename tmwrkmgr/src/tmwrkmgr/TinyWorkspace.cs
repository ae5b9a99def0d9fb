/*
 * Minimal IWorkspace implementation. Apart from RunActionWizard, which shows the action wizard,
 * every member returns a fixed value or does nothing. Event accessors drop subscribers, the
 * workspace reports itself locked and not in command-line mode, access checks grant every action,
 * and lookups return null or a new empty table. All members are virtual, so a derived class can
 * replace any of these defaults.
 */
using System;
using System.Windows.Forms;
using DataToolBox;
using System.Xml;
using System.Drawing;
using ToolInterfaces;
using System.Collections;
using Parameters;
using PathSelector;
using LogManager;

namespace tmwrkmgr
{
    internal class TinyWorkspace : IWorkspace
    {
        public TinyWorkspace()
        {
        }
        /// <summary>
        /// Empty add and remove bodies discard subscriptions, so handlers attached to this or the
        /// other workspace events are never called.
        /// </summary>
        public virtual event IWorkspace.BaselineEventHandler BaselineChanged
        {
            add
            {
            }
            remove
            {
            }

        }

        public virtual event IWorkspace.BaselineEventHandler BaselineReferenceChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        public virtual event IWorkspace.AccessRightsEventHandler AccessRightsChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        public virtual event IWorkspace.DatabaseEventHandler DatabaseSaved
        {
            add
            {
            }
            remove
            {
            }
        }

        public virtual event IWorkspace.ProjectReloadedEventHandler ProjectReloaded
        {
            add
            {
            }
            remove
            {
            }
        }

        public virtual bool IsInCommandLineMode
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Reported as locked unconditionally, even though IsAccessGranted still grants every
        /// action.
        /// </summary>
        public virtual bool IsLocked
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// There is no baseline, identifier, icon or database manager; each of these getters
        /// returns null.
        /// </summary>
        public virtual IBaseline Baseline
        {
            get
            {
                return null;
            }
        }

        public virtual string WorkspaceID
        {
            get
            {
                return null;
            }
        }

        public virtual System.Drawing.Image WorkspaceIcon
        {
            get
            {
                return null;
            }
        }

        public virtual IDataManager DatabaseManager
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// A new empty table on each get means anything a caller stores is lost on the next read;
        /// the renderer and attribute profiles behave the same way.
        /// </summary>
        public virtual System.Collections.Hashtable UserProfileForTools
        {
            get
            {
                return new System.Collections.Hashtable();
            }
        }

        public virtual System.Collections.Hashtable UserProfileForRenderers
        {
            get
            {
                return new System.Collections.Hashtable();
            }
        }

        public virtual System.Collections.Hashtable UserProfileForAttributes
        {
            get
            {
                return new System.Collections.Hashtable();
            }
        }

        public virtual void SetActionsState(System.Xml.XmlNode n)
        {
        }

        public virtual void AppendActions(System.Windows.Forms.ToolStripItemCollection MenuItems, System.EventHandler Hdl)
        {
        }

        public virtual DialogResult RunActionWizard(string Title, System.Collections.ArrayList Parameters)
        {
            // Cancel is the result whenever no wizard is shown.
            DialogResult d = DialogResult.Cancel;
            // A null title or a null parameter list skips the dialog and returns Cancel; an empty
            // list still opens it.
            if ((Title != null) && (Parameters != null))
            {
                // The wizard runs modally and its dialog result is passed back unchanged.
                d = (new ActionWizard(Title, Parameters)).ShowDialog();
            }
            return d;
        }

        public virtual void InitializeToolStrip(System.Windows.Forms.ToolStrip ts)
        {
        }

        public virtual void SaveFormLayout(string id, System.Windows.Forms.Form frm, object userDefinedPrefs)
        {
        }

        public virtual void SaveFormLayout(string id, System.Windows.Forms.Form frm)
        {
        }

        /// <summary>
        /// Saving layouts does nothing, so there is never a stored preference to return.
        /// </summary>
        public virtual object RestoreFormLayout(string id, System.Windows.Forms.Form frm)
        {
            return null;
        }

        public virtual void ShowItem(System.Xml.XmlNode Item)
        {
        }

        /// <summary>
        /// No search is performed; every query yields null, not an empty packet.
        /// </summary>
        public virtual DataPacket PerformSearch(System.Xml.XmlNode root, string XQuery)
        {
            return null;
        }

        public virtual string GetItemSource(System.Xml.XmlNode Item)
        {
            return null;
        }

        public virtual string GetItemTypeDescription(System.Xml.XmlNode Item)
        {
            return null;
        }

        public virtual void SetFormTitle()
        {
        }

        public virtual void SetFormTitle(string Info)
        {
        }

        public virtual void RefreshAll()
        {
        }

        /// <summary>
        /// Both overloads grant any action, with or without an item name.
        /// </summary>
        public virtual bool IsAccessGranted(string Action)
        {
            return true;
        }

        public virtual bool IsAccessGranted(string Action, string ItemName)
        {
            return true;
        }

        /// <summary>
        /// Both path conversions return null for any input, so callers must handle a null path.
        /// </summary>
        public virtual string AbsoluteToRelativePath(string p)
        {
            return null;
        }

        public virtual string RelativeToAbsolutePath(string p)
        {
            return null;
        }

        /// <summary>
        /// Running a workspace from a path does nothing here.
        /// </summary>
        public virtual void RunWorkspace(string WorkspacePath)
        {
        }
}
}
