/*
 * Holds one workspace data file as an XmlDocument in Data and keeps the file path, model name, ID
 * and title read from its root element. The path-taking constructors build DataSourceName from the
 * folder, an optional baseline subfolder and the file name, then call ReadDataFromSource, which
 * loads the file and may start a FileSystemWatcher on it. The parameterless constructor leaves the
 * source unbound until InitNewDataSource gives it a name and a root element. WriteDataToDisk,
 * ReloadData and SwitchToBaseline all work through DataSourceName and pause or replace the watcher,
 * whose change callback sets DataChanged and raises SourceChangedExternal; Dispose releases that
 * watcher.
 */
using static DataToolBox.WorkspaceDef;
using System;
using System.Xml;
using System.IO;
using ToolInterfaces;
using Parameters;

namespace DataToolBox
{

    /// <summary>
    /// This class implements a data source which native representation is in XML
    /// </summary>
    public class DataSource : IDataSource, IDisposable
    {

        /// <summary>
        /// One XML document in DOM format, the 'root' of all other nodes with application data in DOM-tree format
        /// </summary>
        public XmlDocument Data;

        #region IDataSource Members

        /// <summary>
        /// Abbreviation for Data Source. Comes as a name of the file and has no spaces or any other special symbols. But it can contain
        /// dots that separate different file-extensions
        /// </summary>
        private string DataSourceName;

        /// <summary>
        /// Camel-cased name of the file, containded the data. Was introduced for the need of baselinied data. Everything is the same as 'DataSourceName'
        /// except for that the name doesn't contain path to the source file, but only short file name itself without the path.
        /// </summary>
        private string SourceFileName;

        /// <summary>
        /// This property should change depending on baseline's state
        /// </summary>
        public virtual bool IsReadOnly
        {
            // Mirrors the public ReadOnly field, which WriteDataToDisk also checks before it saves
            // anything.
            get { return ReadOnly; }
        }

        /// <summary>
        /// Comes as 'ModelName' + WorkspaceID + '#' + running number of Data source in workspace
        /// </summary>
        public virtual string Identifier
        {
            // Returns the public ID field, which ReadDataFromSource fills from the root's ID
            // attribute and InitNewDataSource sets to the workspace ID, a slash and the model
            // name.
            get { return ID; }
        }

        /// <summary>
        /// Comes as a name that is usually obtained from Title attribute of the root element of DOM document.
        /// This name is human readable and should be used for view purposes
        /// </summary>
        public virtual string Name
        {
            // Returns the Title field, taken from the root's TITLE attribute or, failing that,
            // from ModelName.
            get { return Title; }
        }

        /// <summary>
        /// Comes as path to the source file of the data.
        /// F.e. for 'DataBase.xml' source the path could be 'DataBases/DataBase.xml' as well as 'Data/V2/DataBase.xml' if it is baselined
        /// </summary>
        public virtual string FileName
        {
            // Despite the property name this is the full path (folder, optional baseline folder
            // and file name), or null for a source made with the parameterless constructor that
            // has not been initialised yet.
            get { return DataSourceName; }
        }

        #endregion

        /// <summary>
        /// Helper function that allows to create full pass from the root element in documefnt in the format that is further processed with
        /// one of XPath processors
        /// </summary>
        /// <param name="Item">Item is root item to start from</param>
        /// <param name="Path">Path is a string gathering path passed so far. Initial value has to be '' (empty string)</param>
        private static string BuildPath(XmlNode Item, string Path)
        {
            string s;

            // Path, when not empty, is appended after the item's own name, so the empty start
            // value passed by GetNodePath leaves no trailing slash.
            s = String.IsNullOrEmpty(Path) ? Item.Name : Item.Name + "/" + Path;

            // Walks up ParentNode links and prepends each ancestor's Name until the root element
            // (or a node without a parent) is reached; for a document whose root Root holds Parent,
            // which holds Item, the result is 'Root/Parent/Item'.
            if (Item.ParentNode != null && Item.ParentNode.NodeType != XmlNodeType.Document)
            {
                do
                {
                    Item = Item.ParentNode;
                    s = Item.Name + "/" + s;                    
                }
                while (Item.ParentNode != null && Item.ParentNode.NodeType != XmlNodeType.Document);

            };

            return s;
        }

        #region SourceWatcher EventHandler

        /// <summary>
        ///  Inform framework that the source file has been changed, and then calls SourceChangedExternal event
        /// </summary>
        /// <param name="source">Source must have type FileSystemWatcher</param>
        /// <param name="e">Event parameteres that need nothing</param>
        private void SourceFileChangedHandler(System.Object source, FileSystemEventArgs e)
        {
            // Runs on the watcher's thread rather than the caller's; the flag is set before
            // subscribers run, so they and any later check see the source as changed.
            DataChanged = true;

            SourceChangedExternalEventArgs ea = new SourceChangedExternalEventArgs();

            // Copying the delegate to a local first means a handler removed on another thread
            // between the null test and the call cannot leave a null to invoke.
            SourceChangedExternalEventHandler handler = SourceChangedEvent;
            if (handler != null)
            {                
                handler.Invoke(this, ea);    
            }
        }

        #endregion
        
        #region Data variables

        /// <summary>
        /// Delegate variable that stores all functions, subscribed to notification that external source has been changed
        /// </summary>
        private SourceChangedExternalEventHandler SourceChangedEvent = null;

        /// <summary>
        /// System watcher tool that waits for changes on the file-system level
        /// </summary>
        private FileSystemWatcher SourceWatcher;

        /// <summary>
        /// Class name of data object of Unity/Model. Helps to determine the type of data tool needs to treat
        /// </summary>
        public string ModelName;

        /// <summary>
        /// ID of the source where the data was stored. All elements inside the file have ID which can bee uniquely obtained from combination of 
        /// [Number] + '@' + ID
        /// </summary>
        public string ID;

        /// <summary>
        /// Name of the source as a single word accepted as a title inside XML documents
        /// </summary>
        public string Title;

        /// <summary>
        /// Link on the Baseline of the source. If it is set to 'null', then there is no baselining
        /// command for this source. If otherwise, then the source is in read only state
        /// </summary>
        public Baseline Baseline;

        /// <summary>
        /// Accumulated path to the source folder the source has been downloaded from
        /// </summary>
        public string SourcePath;

        /// <summary>
        /// Stores backward reference that the source should and does belongs to one project
        /// </summary>
        public ProjectHandler OwnerProject;

        /// <summary>
        /// Flag that tells that somebody changed the state of the source data
        /// </summary>
        public bool DataChanged;

        /// <summary>
        /// This flag tells to controls that edit widgets should stay in inactive mode and don't allow to change contained in it data
        /// </summary>
        public bool ReadOnly;

        #endregion

        /// <summary>
        /// If the source is assigned as observer to external changes in the source file then this method should be called
        /// when the owner is going to destroy. It releases the OS-resource that was taken when the source file was actually opened
        /// </summary>
        private void ReleaseChangeWatcher()
        {
            // Disposing stops further change events, and clearing the field makes repeated calls
            // do nothing; ReloadData and WriteDataToDisk test the same field, so they skip the
            // watcher afterwards.
            if (SourceWatcher != null)
            {
                SourceWatcher.Dispose();
                SourceWatcher = null;
            };

        }

        /// <summary>
        /// Event arrives when the data source received changes from external program
        /// </summary>
        public event SourceChangedExternalEventHandler SourceChangedExternal
        {
            // The Synchronized option locks the instance around add and remove, so concurrent
            // subscriptions cannot lose a handler while Delegate.Combine and Delegate.Remove
            // rebuild the invocation list.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                SourceChangedEvent = (SourceChangedExternalEventHandler)System.Delegate.Combine(SourceChangedEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                SourceChangedEvent = (SourceChangedExternalEventHandler)System.Delegate.Remove(SourceChangedEvent, value);
            }
        }
        
        /// <summary>
        /// Constructor creates the data source for an existing document file
        /// </summary>
        /// <param name="PathToSource">Path that has to be pre-pended to the name of the file</param>
        /// <param name="SourceName">Name of the file where the destination document has to be stored</param>
        public DataSource (string PathToSource, string SourceName, bool detectExternalChanges)
        {
            Data = new XmlDocument();

            // Always unbaselined here: folder 'Data' and file 'DataBase.xml' give
            // 'Data\DataBase.xml'.
            DataSourceName = PathToSource + @"\" + SourceName;
            SourceFileName = SourceName;
            SourcePath = PathToSource;
            Baseline = null;
            DataChanged = false;

            // Loading happens inside the constructor. A missing file yields a source with an empty
            // Data and no watcher instead of an error, while a malformed file makes
            // XmlDocument.Load throw from here.
            ReadDataFromSource(detectExternalChanges);
        }

        /// <summary>
        /// Constructor creates the data source for an existing document file in the baselined folder
        /// </summary>
        /// <param name="PathToSource">Path that has to be pre-pended to the name of the file</param>
        /// <param name="SourceName">Name of the file where the destination document has to be stored</param>
        /// <param name="DataBL">Baselined object or 'null' if the source is not belongs to any baseline</param>
        public DataSource(string PathToSource, string SourceName, Baseline DataBL, bool detectExternalChanges)
        {
            Data = new XmlDocument();
            
            // If the source of data be relates to baseline the all needed data are stored there
            if (DataBL != null)
            {
                // The baseline's Name becomes a subfolder between the source folder and the file,
                // so folder 'Data', baseline 'V2' and file 'DataBase.xml' give
                // 'Data\V2\DataBase.xml'; SwitchToBaseline and the watcher setup use the same
                // layout.
                DataSourceName = PathToSource + @"\" + DataBL.Name + @"\" + SourceName;
            }
            else
            {
                DataSourceName = PathToSource + @"\" + SourceName;
            };


            SourceFileName = SourceName;
            SourcePath = PathToSource;
            // Set before reading so that ReadDataFromSource points the watcher at the baseline
            // subfolder.
            Baseline = DataBL;
            DataChanged = false;

            ReadDataFromSource(detectExternalChanges);
        }

        /// <summary>
        /// Constructor needed to create the new document and to fill its data later or not fill anything at all
        /// </summary>
        public DataSource()
        {
            Data = new XmlDocument();
            // A null DataSourceName makes ReadDataFromSource return at once and WriteDataToDisk
            // skip saving until InitNewDataSource assigns a name.
            DataSourceName = null;
            DataChanged = false;
        }

        /// <summary>
        /// This method should be called to create the new document. Its difference from 'ReadDataFromSource()' is that it doesn't assume any file system action,
        /// so data source stays an 'ephemeral' source of data. Until the moment the data source is directed to the disk location and is writen there.
        /// </summary>
        /// <param name="SourceName">Name of the source be used in path of the source</param>
        /// <param name="Model">The ModelName of the source</param>
        /// <param name="Title">Attribute TITLE of the model's data main node</param>
        public void InitNewDataSource(string SourceName, string Model, string Title)
        {
            // String.Copy throws if SourceName is null. The name becomes the full save path used
            // by WriteDataToDisk; SourcePath and SourceFileName are split from it as the
            // path-taking constructors set them, leaving out the baseline subfolder.
            this.DataSourceName = String.Copy(SourceName);
            SourceFileName = SourceName.Substring(SourceName.LastIndexOf('\\') + 1);
            SourcePath = SourceName.Substring(0, SourceName.Length - SourceFileName.Length - 1);
            if (Baseline != null)
                SourcePath = SourcePath.Substring(0, SourcePath.Length - Baseline.Name.Length - 1);
            
            if (Model != null)
            {
                // With Model 'Req' and Title 'Requirements' the root becomes ReqDB with TITLE
                // 'Requirements', MODEL 'Req', ID set to the workspace ID plus '/Req', and LASTID
                // '1'. ModelName is only written into the MODEL attribute, not assigned. With a
                // null Model no root is created and Data stays empty.
                String ItemName = Model + "DB";

                ID = WorkspaceDef.Workspace.WorkspaceID + "/" + Model;
                this.Title = Title;

                Data.LoadXml("<" + ItemName + " TITLE='" + System.Security.SecurityElement.Escape(Title) + "' MODEL='" + Model + "' ID='" + System.Security.SecurityElement.Escape(ID) + "' LASTID='1'>\n</" + ItemName + ">");
            };
        }

        /// <summary>
        /// Reads data from the data-source, specified in constructor as a 'Source'. In actuality the method assumes that the 'Source' is a Workspace's source file
        /// </summary>
        public void ReadDataFromSource(bool detectExternalChanges)
        {

            // This local shadows the Title field, which is why the field is written through
            // this.Title further down.
            string Title;

            if (DataSourceName != null)
            {
                // When the file is absent nothing is loaded and no watcher starts, so Data keeps
                // the tree it already had; when Load runs it replaces the whole tree.
                if (System.IO.File.Exists(DataSourceName))
                {

                    // Opening the source file
                    Data.Load(DataSourceName);

                    // The watcher is created only after a successful load, so a Load exception
                    // leaves no watcher behind.
                    if (detectExternalChanges == true)
                    {

                        // Watches the folder that actually holds the file (the baseline subfolder
                        // when Baseline is set) and filters by the bare file name; the watcher of
                        // the file read before, if any, is released.
                        ReleaseChangeWatcher();
                        if (Baseline != null)
                        {
                            SourceWatcher = new FileSystemWatcher(SourcePath + @"\" + Baseline.Name);
                        }
                        else
                        {
                            SourceWatcher = new FileSystemWatcher(SourcePath);
                        }

                        SourceWatcher.Filter = SourceFileName;
                        // Only last-write changes are reported, so renaming, deleting or changing
                        // the attributes of the file does not raise SourceChangedExternal.
                        SourceWatcher.NotifyFilter = NotifyFilters.LastWrite;
                        SourceWatcher.Changed += new FileSystemEventHandler(this.SourceFileChangedHandler);
                        SourceWatcher.EnableRaisingEvents = true;                        
                    }

                    // GetAttrValue returns null for a missing attribute, so a root without MODEL,
                    // ID or TITLE leaves the matching field null rather than throwing.
                    ModelName = GetAttrValue(Data.DocumentElement, "MODEL");
                    ID = GetAttrValue(Data.DocumentElement, "ID");
                    Title = GetAttrValue(Data.DocumentElement, "TITLE");

                    this.Title = Title;
                    // An empty TITLE counts as missing, so a root with MODEL 'Req' and TITLE ''
                    // gets the title 'Req'.
                    if (String.IsNullOrEmpty(Title))
                    {
                        this.Title = ModelName;
                    };

                }
                else
                {
                    // If the source is not existing then it will be created automatically when data will be stored or
                    // when changes in control files will be made

                };

            }
            else
            {
                return;
            };
        }

        /// <summary>
        /// Reloads all data from the main file of the source
        /// </summary>
        public void ReloadData()
        {
            // Events are switched off around the load and back on after it, and stay off if Load
            // throws. Unlike ReadDataFromSource there is no existence check, so DataSourceName
            // must name a readable file. ModelName, ID and Title keep their earlier values.
            if (Data != null)
            {
                if (SourceWatcher != null)
                {
                    SourceWatcher.EnableRaisingEvents = false;
                };
                
                Data.Load(DataSourceName);

                if (SourceWatcher != null)
                {
                    SourceWatcher.EnableRaisingEvents = true; 
                };
            }
        }

        /// <summary>
        /// Points the source at its file again after its baseline has been renamed, which moved the baseline folder
        /// </summary>
        public void FollowBaseline()
        {
            if (this.Baseline != null)
            {
                DataSourceName = SourcePath + @"\" + this.Baseline.Name + @"\" + SourceFileName;
            }
        }

        /// <summary>
        /// Switches source of data from one org another in case of baselining
        /// </summary>
        /// <param name="NewBL">New baseline of data source. Could be set to 'null' to switch from stable baseline to the main development version.
        /// or why not to even older baseline</param>
        public void SwitchToBaseline(Baseline NewBL)
        {
            // Compares references, so passing the current baseline, or null when already
            // unbaselined, reloads nothing.
            if (this.Baseline != NewBL)
            {
                this.Baseline = NewBL;
                if (NewBL != null)
                {
                    // Rebuilt with the same folder, baseline-name and file-name layout the
                    // constructors use, which needs SourcePath and SourceFileName set by a
                    // path-taking constructor.
                    DataSourceName = SourcePath + @"\" + NewBL.Name + @"\" + SourceFileName;
                }
                else
                {
                    DataSourceName = SourcePath + @"\" + SourceFileName;
                };

                // Passing whether a watcher exists keeps change detection on or off as before;
                // DataChanged is not reset by the switch.
                ReadDataFromSource(SourceWatcher != null);
            };
        }

        /// <summary>
        /// Writes all data to the file with name stored in 'DataSourceName'
        /// </summary>
        public void WriteDataToDisk()
        {

            // Nothing is written for an unnamed source or while ReadOnly is true, and DataChanged
            // is then left as it was.
            if ((DataSourceName != null) && (!ReadOnly))
            {
                // Switch off external notification while writing the file
                if (SourceWatcher != null)
                {
                    // Turned off so that the source's own save is not reported back as an outside
                    // edit, which would set DataChanged again and raise SourceChangedExternal.
                    SourceWatcher.EnableRaisingEvents = false;
                };

                // XmlDocument.Save creates or overwrites the file, but the target folder must
                // already exist. If Save throws, DataChanged stays set and raising stays off.
                Data.Save(DataSourceName);

                DataChanged = false;

                // After writing data to disk the object needs to enable back listening to outer changes
                if (SourceWatcher != null)
                {
                    SourceWatcher.EnableRaisingEvents = true;
                };
            };
        }

        /// <summary>
        /// Generates an XPath-compatible path item in 'root/.../Parent-node/Item' format for the requested node
        /// </summary>
        /// <param name="Item">Item is a node/// that requires its own path gathering</param>
        /// <returns></returns>
        public static string GetNodePath(XmlNode Item)
        {
            // The empty tail is the start value BuildPath expects.
            return BuildPath(Item, "");
        }

        /// <summary>
        /// Gets value of the attribute. Returns 'null' if the node doesn't have the requested Node or if the node itself is 'null'
        /// </summary>
        /// <param name="Node">XML Node attribute is being obtained from</param>
        /// <param name="AttrName">Exact name of an attribute</param>
        /// <returns></returns>
        public static string GetAttrValue(XmlNode Node, string AttrName)
        {
            XmlAttribute attr;

            // Node.Attributes is null for node kinds that cannot carry attributes, such as text
            // nodes, so each missing piece ends in null instead of an exception.
            if (Node != null)
            {
                if (Node.Attributes != null)
                {
                    attr = Node.Attributes[AttrName];
                    if (attr != null)
                    {
                        return attr.Value;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets XML-node by of the 'model' document by its 'ID' attribute
        /// </summary>
        /// <param name="ID">String representation of ID with components in message-specific format, separated with '@' symbol</param>
        /// <returns></returns>
        public XmlNode GetNodeById(string ID)
        {
            string Path;

            // Every constructor creates Data, so this check only matters if the public field is
            // set to null from outside.
            if (Data == null)
            {
                return null;
            };

            Path = "//*[@ID='" + ID + "']";
            return Data.SelectSingleNode(Path);
        }

        /// <summary>
        /// Gets XML-node by of the 'model' document by its name place
        /// </summary>
        /// <param name="Name">Name includes full path of the element in the XML-file</param>
        /// <returns></returns>
        public XmlNode GetNodeByName(string Name)
        {
            if (Data == null)
            {
                return null;
            };

            // Name is used as a relative XPath after '//', so 'ITEM' matches the first ITEM
            // element anywhere in the document and 'GROUP/ITEM' matches the first ITEM directly
            // inside a GROUP.
            string Path = "//" + Name;
            
            return Data.SelectSingleNode(Path);
        }

        /// <summary>
        /// Provides reader of LASTID attribute from the main node of the data source document
        /// </summary>
        /// <returns></returns>
        public UInt32 GetLastID()
        {
            string val;
            UInt32 res;            
            
            // UInt32.MaxValue is the result when there is no document or no LASTID attribute.
            // TryParse overwrites res even when it fails, so 'abc' or '-1' gives 0, while '42'
            // gives 42.
            res = UInt32.MaxValue;

            if (Data != null)
                if(Data.DocumentElement != null)
                { 
            val = GetAttrValue(Data.DocumentElement, "LASTID");
            if (val != null)
            {
                UInt32.TryParse(val, out res);
            };
            };

            return res;
        }
        #region IDisposable Members

        /// <summary>
        /// This function gets invoked when the framework is going to disappear
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The watcher is released only on the disposing path, which Dispose() takes.
            if (disposing)
            {
                // Dispose managed resources
                ReleaseChangeWatcher();
            };

            // Unmanaged resources will be freed by the system 
            // during finalization of the heap

        }

        /// <summary>
        /// This function gets invoked when the client is going to destroy the instance of the object
        /// </summary>
        public void Dispose()
        {
            // Releases the watcher through Dispose(bool), then tells the runtime not to finalize
            // this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
