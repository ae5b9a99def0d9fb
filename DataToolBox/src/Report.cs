/*
 * Holds a report definition read from an XML element: a name, a group, an icon, an XPath query
 * with %%name%% placeholders, a stylesheet path and a list of parameters. The definition can be
 * written back as XML, either to the file it came from or to any other file. Every Build path
 * first writes the selected data to a temporary XML file. Unless XML-only output is asked for and
 * a stylesheet file exists, it then runs that file through XSLT into a second temporary file.
 * MoveResult finally copies the result to a destination, falling back to the temporary path when
 * that fails. The static Build exports one item and uses its model's stylesheet, while the
 * instance Build runs the report query over every data source.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Xsl;
using Parameters;


namespace DataToolBox
{
    public class Report
    {
        private string myName;
        private string XPath;
        private string StyleSheet;
        /// <summary>
        /// Local path of the document the definition was loaded from; Save writes back to it.
        /// </summary>
        private string FileName;
        private string myIconPath;
        private ArrayList ParamList;
        private Image prvIcon;
        public string Group;

        private string BuildXPath() {
			string res = this.XPath;
			if (!string.IsNullOrEmpty(res) && ParamList.Count > 0) {
				foreach (IParameter i in ParamList) {
					res = res.Replace(string.Format("%%{0}%%", i.Name), i.Value);
				}
			}
      return res;
		}

        /// <summary>
        /// Returns DestFile when the copy succeeds; otherwise, or when either path is null, it
        /// returns result_file so the caller still gets a readable file.
        /// </summary>
        private static string MoveResult(string result_file, string DestFile) {
            if (result_file != null && DestFile != null) {
                // File.Copy without the overwrite flag fails on an existing target, so any old
                // file is deleted first.
                if (System.IO.File.Exists(DestFile)) {
                    try {
                        System.IO.File.Delete(DestFile);
                    }
                    catch (UnauthorizedAccessException) {
                        System.Windows.Forms.MessageBox.Show("You don't have permission to overwrite file '" + DestFile + "'. Temporary file is '" +
                            result_file + "'.", "File error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    }

                }
                try { 
                    System.IO.File.Copy(result_file, DestFile);
                    result_file = DestFile;
                }
                catch (UnauthorizedAccessException) {
                    System.Windows.Forms.MessageBox.Show("You don't have permission to create file '" + DestFile + "'. Temporary file is '" +
                            result_file + "'.", "File error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);                
                }
                catch (Exception e) {
                    System.Windows.Forms.MessageBox.Show(e.Message, "File error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);                
                }
            }
            return result_file;
        }

        /// <summary>
        /// Picks TEMP\TMPn with n in 0..99999, retrying until no such file exists; the name has no
        /// extension and the file is not created here.
        /// </summary>
        private static string GenerateTempFileName() {
            string res;
            string strTempDir = System.Environment.GetEnvironmentVariable("TEMP");
            Random rnd = new Random((int)DateTime.Now.Ticks);
            do {
                Int32 i = rnd.Next(100000);
                res = strTempDir + "\\TMP" + i.ToString();

            } while (System.IO.File.Exists(res));
            return res;
        }

        public string Name { get { return myName; } 
            set { myName = value;}
        }
        public string Query {
            get { return XPath;} 
            set { XPath = value; }
        }

        public Image Icon {
            get { return prvIcon;}
        }

		public string Style {
			get { return StyleSheet; }
		}

		public ArrayList Parameters {
			get { return ParamList; }
		}

        /// <summary>
        /// Starts from defaults ("noname", query "//", no stylesheet) and then fills only the
        /// values present in the element; a null element leaves the defaults and no source file.
        /// </summary>
        public Report(XmlNode ReportDef) {
            myName = "noname";
            Group = null;
            myIconPath = null;
            XPath = "//";
            StyleSheet = "";
			prvIcon = null;
            ParamList = new ArrayList();
			if (ReportDef != null) {
                // The owner document's base URI becomes the save target, so Save rewrites the file
                // this element came from.
                FileName = new Uri(ReportDef.OwnerDocument.BaseURI).LocalPath;
				myName = DataSource.GetAttrValue(ReportDef, "NAME");
                Group =  DataSource.GetAttrValue(ReportDef, "GROUP");
                string IconPath = DataSource.GetAttrValue(ReportDef, "ICON");
                if (!String.IsNullOrEmpty(IconPath)) { 
                    IconPath = WorkspaceDef.RelativeToAbsolutePath(IconPath);
                    // The icon is loaded only if the resolved file exists; backslashes are
                    // converted for the current platform.
                    if (File.Exists(IconPath)) {
                        this.prvIcon = Image.FromFile(IconPath.Replace('\\', Path.DirectorySeparatorChar));
                        myIconPath = IconPath;
                    }
                }
				if (ReportDef.HasChildNodes) {
					foreach (XmlNode child in ReportDef.ChildNodes) {
						// Children are scanned in order, so a repeated QUERY or STYLESHEET keeps
						// the last one, while every PARAMETER is appended.
						if (child.Name == "QUERY") {
							XPath = child.InnerText;
						}
						if (child.Name == "STYLESHEET") {
							StyleSheet = WorkspaceDef.RelativeToAbsolutePath(child.InnerText);
						}
						if (child.Name == "PARAMETER") {
							IParameter p = ParametersManager.BuildParameter(child);
							ParamList.Add(p);
						}
					}
				}
			}
        }

        /// <summary>
        /// Defaults only, with no source file; the query "//" and the empty stylesheet stand until
        /// the members are set.
        /// </summary>
        public Report()
        {
            myName = "noname";
            Group = null;
            myIconPath = null;
            XPath = "//";
            StyleSheet = "";
            prvIcon = null;
            FileName = null;
            ParamList = new ArrayList();
        }

        /// <summary>
        /// Same resolution as the loader: an empty or missing path leaves the current icon
        /// unchanged.
        /// </summary>
        public void SetIcon(string iconpath) {
            if (!String.IsNullOrEmpty(iconpath)) {
                iconpath = WorkspaceDef.RelativeToAbsolutePath(iconpath);
                if (File.Exists(iconpath)) {
                    this.prvIcon = Image.FromFile(iconpath.Replace('\\', Path.DirectorySeparatorChar));
                    myIconPath = iconpath;
                }
            }

        }

        /// <summary>
        /// Writes the definition as a REPORT element with its children in the same namespace,
        /// turning the icon and stylesheet paths back to relative form; each parameter's own XML
        /// definition is deep-copied in.
        /// </summary>
        public void SaveACopy(string filename) {
            XmlDocument doc = new XmlDocument();
            XmlNode NewItem = doc.CreateElement("REPORT", "http://www.workspace-schemas.example/reports");
            XmlAttribute attr = doc.CreateAttribute("NAME");
            attr.Value = this.myName;
            NewItem.Attributes.Append(attr);
            attr = doc.CreateAttribute("ICON");
            attr.Value = WorkspaceDef.AbsoluteToRelativePath(this.myIconPath);
            NewItem.Attributes.Append(attr);
            attr = doc.CreateAttribute("GROUP");
            attr.Value = Group;
            NewItem.Attributes.Append(attr);
            doc.AppendChild(NewItem);
            XmlNode QueryNode = doc.CreateElement("QUERY", NewItem.NamespaceURI);
            QueryNode.InnerText = this.XPath;
            doc.DocumentElement.AppendChild(QueryNode);
            XmlNode StyleSheetNode = doc.CreateElement("STYLESHEET", NewItem.NamespaceURI);
            StyleSheetNode.InnerText = WorkspaceDef.AbsoluteToRelativePath(StyleSheet);
            doc.DocumentElement.AppendChild(StyleSheetNode);
            foreach (IParameter p in ParamList)
                doc.DocumentElement.AppendChild(doc.ImportNode(p.XmlDefinition, true));
            doc.Save(filename);
        }

        public void Save() {
            SaveACopy(FileName);
        }

        /// <summary>
        /// Uses only Items[0]: it is exported to a temporary XML file and transformed with the
        /// stylesheet named on its model node. An empty list, a missing model node or a failed
        /// export returns null or no file. The returned path is the destination file or the
        /// temporary one.
        /// </summary>
        public static string Build(GeneralManager GMan, ArrayList Items , string DestFile, bool ShowXMLOnly) {
            string xslfile = null;
            string result_file = null ;
            string extension = null;

            XmlDocument doc;
            string tmp_name;
            XmlException catched_exception = null;
            string result_path = null;

            if (Items.Count > 0) {
                xslfile = null;
                XmlNode TobeProcessed = (XmlNode)Items[0];
                DataManager dm = GMan.GetItemSource(TobeProcessed);
                // No data manager owns the item, so there is no model and no report.
                if (dm == null) return null;
                XmlNode ModelNode = dm.GetModelNode(TobeProcessed);
                if (ModelNode != null) {
                    tmp_name = GenerateTempFileName();
                    doc = new XmlDocument();
                    GMan.ExportItem(doc, null, TobeProcessed);
                    // An export that produced no root element yields no report.
                    if (doc.DocumentElement == null) return null;
                    // A version declaration is placed before the root so the saved temporary file
                    // begins with it.
                    XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
                    XmlElement root = doc.DocumentElement;
                    doc.InsertBefore(xmldecl, root);
                    doc.Save(tmp_name);
                    doc = null;
                    if (!ShowXMLOnly) {
                        xslfile = DataSource.GetAttrValue(ModelNode, "STYLESHEET");
                        if (!string.IsNullOrEmpty(xslfile)) {
                            xslfile = WorkspaceDef.RelativeToAbsolutePath(xslfile);
                            // A missing stylesheet is logged and the raw XML is returned instead
                            // of an HTML report.
                            if (!File.Exists(xslfile)) {
                                WorkspaceDef.SystemLogger.WriteWarning("Stylesheet '" + xslfile + "' not found. HTML report can't be generated.");
                                xslfile = null;
                            }
                        }
                        else {
                            xslfile = null;
                        }
                    }
                    if (xslfile != null) {
                        result_path = GenerateTempFileName();
                        XslCompiledTransform xslt = new XslCompiledTransform();
                        xslt.Load(xslfile);
                        try {
                            xslt.Transform(tmp_name, result_path);
                            result_file = result_path;
                            extension = ".html";
                        } catch (XmlException ex) {
                            catched_exception = ex;
                            System.Windows.Forms.MessageBox.Show("ZENROVEX caught a XSLT exception. Transformation failed.\r\nException is :" + catched_exception.Message,
                                "XSLT transformation error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            result_file = tmp_name;
                            extension = ".xml";
                        }
                    }
                    else {
                        result_file = tmp_name;
                        extension = ".xml";
                    }
                }
            }
            // The extension follows the output kind, e.g. DestFile "C:\out\rep" becomes
            // "C:\out\rep.html" after a transform or "C:\out\rep.xml" otherwise.
            if (DestFile != null)
                return MoveResult(result_file, (DestFile + extension));
            else
                return result_file;
        }

        public static string Build(GeneralManager GMan, ArrayList Items, bool ShowXMLOnly) {
            return Build(GMan, Items, null, ShowXMLOnly);
        }

        /// <summary>
        /// Builds a REPORT document stamped with the current time and report name, copies into it
        /// every node matching the expanded query across all data sources, then optionally
        /// transforms it. Unlike the static Build, DestFile is used as given, with no extension
        /// added.
        /// </summary>
        public string Build(GeneralManager GMan, string DestFile, bool ShowXMLOnly)
        {
            XmlDocument doc = new XmlDocument();
            XmlDocument tmpdoc = new XmlDocument();
            string tmp_name = null;
            XmlNode NewItem = doc.CreateElement("REPORT");
            XmlAttribute attr = doc.CreateAttribute("DATE");
            string result_file = null;

            attr.Value = DateTime.Now.ToString();
            NewItem.Attributes.Append(attr);
            attr = doc.CreateAttribute("NAME");
            attr.Value = this.myName;
            NewItem.Attributes.Append(attr);
            doc.AppendChild(NewItem);

            string NewXPath = BuildXPath();
            if (!String.IsNullOrEmpty(NewXPath)) {
                // Get the nodes that match the query in the data manager.
                foreach (DataManager dm in GMan.DataManagers) {
                    foreach (DataSource ds in dm.Databases) {
                        if (ds.Data.DocumentElement != null) {
                            // Each source is exported into a fresh scratch document so the query
                            // runs against exported data, relative to that source's root.
                            tmpdoc = new XmlDocument();
                            GMan.ExportItem(tmpdoc, tmpdoc.DocumentElement, ds.Data.DocumentElement);

                            XmlNodeList List = tmpdoc.DocumentElement.SelectNodes(NewXPath);
                            if (List.Count > 0)
                                foreach (XmlNode newnode in List) {
                                    GMan.ExportItem(doc, doc.DocumentElement, newnode);
                                }
                        }
                    }
                }
            }
            if (doc.DocumentElement == null) return null;
            tmp_name = GenerateTempFileName();
            XmlDeclaration tmpxmldecl = doc.CreateXmlDeclaration("1.0", null, null);
            XmlElement tmproot = doc.DocumentElement;
            doc.InsertBefore(tmpxmldecl, tmproot);
            doc.Save(tmp_name);
            doc = null;

            string xslfile = Style;
            
            if (!String.IsNullOrEmpty(xslfile) && !ShowXMLOnly) {
                if (!File.Exists(xslfile)) {
                    WorkspaceDef.SystemLogger.WriteWarning("Stylesheet '" + xslfile + "' not found. HTML report can't be generated.");
                    result_file = tmp_name;
                }
                else { 
                    string result_path = GenerateTempFileName();
                    XslCompiledTransform xslt = new XslCompiledTransform();
                    XsltArgumentList args = new XsltArgumentList();
                    // Each report parameter is passed to the stylesheet under its name, with an
                    // empty namespace URI.
                    foreach (IParameter param in ParamList) {
                        args.AddParam(param.Name, "", param.Value);
                    }
                    xslt.Load(xslfile);
                    XmlException catched_exception = null;
                    try {
                        // The writer is disposed by the using block, so the output file is
                        // complete before its path is returned.
                        using (XmlWriter output = System.Xml.XmlWriter.Create(result_path))
                            xslt.Transform(tmp_name, args, output);
                        result_file = result_path;
                    }
                    catch (XmlException ex) {
                        catched_exception = ex;
                        System.Windows.Forms.MessageBox.Show("ZENROVEX caught a XSLT exception. Transformation failed.\r\nException is :" + catched_exception.Message,
                            "XSLT transformation error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        result_file = tmp_name;
                    }
                }
            }
            else
                result_file = tmp_name;
            // With a null DestFile, MoveResult returns the temporary path unchanged.
            return MoveResult(result_file, DestFile);
        }

        public string Build(GeneralManager GMan, bool ShowXMLOnly) {
            // The cast picks the instance overload with a destination, so passing null returns the
            // temporary path.
            return Build(GMan, (string)null, ShowXMLOnly);
        }

    }
}
