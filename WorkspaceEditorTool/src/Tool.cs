/*
 * Turns a WORKSPACE item from the data context into a workspace folder. InitializeAction takes the
 * destination folder from the wizard, or reuses the last one for REGENERATION. PerformAction
 * creates the subfolders, then writes a .xws workspace file, one .xml per MODEL, one .xtl per
 * TOOL, one .xrd per RENDERER, and one .xpt per REPORT, and copies type handler libraries. Each
 * builder rebuilds editor nodes in a new XmlDocument, folding YES flags and OPT_ attributes into
 * comma-separated OPTIONS strings. RegisterFile copies each referenced file into the destination
 * and stores its path relative to it. DestPath is set by InitializeAction and myContext by
 * PerformAction, and every builder uses both, so InitializeAction must run first.
 */
using System;

using System.Windows.Forms;
using System.IO; // for the file management
using System.Xml;
using System.Collections;

using Parameters;

using LogManager;
using ToolInterfaces;

namespace WorkspaceEditorTool
{
    public class Tool : ITool
    {
        /// <summary>
        /// The destination folder without a trailing backslash. Every other path in this class is
        /// built from it.
        /// </summary>
        private string DestPath;
        private string ReportsPath;
        private string ModelsPath;
        private string ToolsPath;
        private string RenderersPath;
        private string TypesPath;
        private string ProjectPath;
        private bool RunWorkspace;
        /// <summary>
        /// Assigned at the start of PerformAction. RegisterFile and all Build methods read it, so
        /// none of them can run before PerformAction.
        /// </summary>
        private IProcessContext myContext;

        /// <summary>
        /// Removes DestPath and the separator after it. For example, with DestPath C:\Out,
        /// C:\Out\Bitmaps\a.bmp becomes Bitmaps\a.bmp. Null and paths outside DestPath come back
        /// unchanged. The +1 relies on DestPath having no trailing backslash.
        /// </summary>
        private string AbsoluteToRelativePath(string p)
        {
            if ((p != null) && (p.StartsWith(DestPath)))
                return String.Copy(p).Substring(DestPath.Length + 1);
            else
                return p;
        }

        /// <summary>
        /// The reverse of AbsoluteToRelativePath. With DestPath C:\Out, Bitmaps\a.bmp becomes
        /// C:\Out\Bitmaps\a.bmp, while rooted paths and null are returned as they are.
        /// </summary>
        private string RelativeToAbsolutePath(string p)
        {
            if ((p != null) && (!Path.IsPathRooted(p)))
                return DestPath + @"\" + p;
            else
                return p;
        }

        /// <summary>
        /// Resolves the source file through the application, copies it into DestPath\sub_folder and
        /// returns the copy's path relative to DestPath. For example, C:\Src\icons\t.bmp with
        /// "Bitmaps" gives Bitmaps\t.bmp. An existing copy is overwritten. If the copy fails, a
        /// warning is logged and the relative path is still returned.
        /// </summary>
        private string RegisterFile(string sub_folder, string OriginalFile)
        {
            string absfile = myContext.App.RelativeToAbsolutePath(OriginalFile); ;
            string AbsoluteFileName;

            FileInfo fi = new FileInfo(absfile);
            char sep = '\\';

            AbsoluteFileName = DestPath + sep + sub_folder + sep + fi.Name;
            try
            {
                File.Copy(absfile, AbsoluteFileName, true);
            }
            catch (Exception e)
            {
                myContext.Log.WriteWarning("Couldn't copy file " + absfile + " to the " + sub_folder + " directory.", null, e.Message);
            }
            
            return AbsoluteToRelativePath(AbsoluteFileName);
        }

        /// <summary>
        /// Imports the attribute into mdl and appends it to node, skipping null so optional source
        /// attributes need no check. If node already has an attribute of that name,
        /// XmlAttributeCollection.Append replaces it.
        /// </summary>
        private void CopyAttribute(XmlDocument mdl, XmlNode node, XmlAttribute attr)
        {
            if (attr != null)
                node.Attributes.Append((XmlAttribute) mdl.ImportNode(attr, false));
        }

        /// <summary>
        /// Copies an attribute definition under parent. The import is shallow, so only its XML
        /// attributes are copied and child nodes are rebuilt below. MANDATORY and READONLY are
        /// folded into OPTIONS and ID is removed. ENUM entries are rebuilt from the first child and
        /// GRP members from the second. It accepts editor ATTRIBUTE nodes, report PARAMETER nodes
        /// and the node built by BuildAttributeWithOptionsForModel.
        /// </summary>
        private void BuildAttributeForModel(XmlDocument mdl, XmlNode parent, XmlNode itm)
        {
            XmlNode new_node = mdl.ImportNode(itm, false);
            XmlNode child;
            parent.AppendChild(new_node);

            bool mandatory = false;
            bool readonly_att = false;

            if (new_node.Attributes["MANDATORY"] != null)
            {
                // Only the exact value "YES" counts as set. The source attribute is removed either
                // way, so it never reaches the output.
                mandatory = (new_node.Attributes["MANDATORY"].Value == "YES");
                new_node.Attributes.Remove(new_node.Attributes["MANDATORY"]);
            }

            if (new_node.Attributes["READONLY"] != null)
            {
                readonly_att = (new_node.Attributes["READONLY"].Value == "YES");
                new_node.Attributes.Remove(new_node.Attributes["READONLY"]);
            }

            new_node.Attributes.Remove(new_node.Attributes["ID"]);

            // The mandatory flag is prefixed first and readonly after it. So OPTIONS "x=1" with
            // both flags becomes "mandatory=yes,x=1" and then "readonly=yes,mandatory=yes,x=1".
            // Either flag needs an OPTIONS attribute on the node.
            if (mandatory)
            {
                string old_options = new_node.Attributes["OPTIONS"].Value;
                new_node.Attributes["OPTIONS"].Value = "mandatory=yes";
                if (!String.IsNullOrEmpty(old_options))
                    new_node.Attributes["OPTIONS"].Value += ("," + old_options);
            }

            if (readonly_att)
            {
                string old_options = new_node.Attributes["OPTIONS"].Value;
                new_node.Attributes["OPTIONS"].Value = "readonly=yes";
                if (!String.IsNullOrEmpty(old_options))
                    new_node.Attributes["OPTIONS"].Value += ("," + old_options);
            }

            if (new_node.Attributes["TYPE"].Value == "ENUM")
            {
                // The first child of the source node holds the enumeration entries. Each entry
                // becomes an ENUM element with its VALUE, plus its LABEL when that is not empty.
                XmlNode lists = itm.ChildNodes[0];
                if (lists != null)
                {

                    foreach (XmlNode list in lists)
                    {
                        child = mdl.CreateElement("ENUM");
                        new_node.AppendChild(child);
                        CopyAttribute(mdl, child, list.Attributes["VALUE"]);
                        if (!String.IsNullOrEmpty(list.Attributes["LABEL"].Value))
                            CopyAttribute(mdl, child, list.Attributes["LABEL"]);
                    }
                }
            }

            if (new_node.Attributes["TYPE"].Value == "GRP")
            {
                // The second child holds the group's member attributes. Each member is built
                // recursively under this node, so groups can nest to any depth.
                XmlNode children = itm.ChildNodes[1];
                if (children != null)
                {
                    foreach (XmlNode child_item in children)
                    {
                        BuildAttributeForModel(mdl, new_node, child_item);
                    }
                }
            }

        }

        /// <summary>
        /// Handles typed editor nodes named ATTR_&lt;type&gt;; any other node name is ignored. It
        /// builds an ATTRIBUTE element with the descriptive attributes and flags, a TYPE taken from
        /// the name, and an OPTIONS list from the OPT_ attributes. The result then goes through
        /// BuildAttributeForModel so the flags and ENUM or GRP children are converted the same way
        /// as for plain ATTRIBUTE nodes.
        /// </summary>
        private void BuildAttributeWithOptionsForModel(XmlDocument mdl, XmlNode parent, XmlNode itm)
        {
            if (itm.Name.StartsWith("ATTR_"))
            {
                XmlNode node = mdl.CreateElement("ATTRIBUTE");
                XmlAttribute attr;

                if (itm.Attributes["NAME"] != null)
                {
                    node.Attributes.Append((XmlAttribute) mdl.ImportNode(itm.Attributes["NAME"], false));
                }

                if (itm.Attributes["DESC"] != null)
                {
                    node.Attributes.Append((XmlAttribute)mdl.ImportNode(itm.Attributes["DESC"], false));
                }

                if (itm.Attributes["HELP"] != null)
                {
                    node.Attributes.Append((XmlAttribute)mdl.ImportNode(itm.Attributes["HELP"], false));
                }

                if (itm.Attributes["MANDATORY"] != null)
                {
                    node.Attributes.Append((XmlAttribute)mdl.ImportNode(itm.Attributes["MANDATORY"], false));
                }

                if (itm.Attributes["READONLY"] != null)
                {
                    node.Attributes.Append((XmlAttribute)mdl.ImportNode(itm.Attributes["READONLY"], false));
                }

                attr = mdl.CreateAttribute("TYPE");
                // Removes the five-character "ATTR_" prefix. For example, ATTR_ENUM gives TYPE
                // "ENUM".
                attr.Value = itm.Name.Substring(5);
                node.Attributes.Append(attr);

                XmlAttribute attrOpts = mdl.CreateAttribute("OPTIONS");
                node.Attributes.Append(attrOpts);
                string OptString = null;

                foreach (XmlAttribute opt in itm.Attributes)
                {
                    if (opt.Name.StartsWith("OPT_"))
                    {
                        if (!String.IsNullOrEmpty(opt.Value))
                        {
                            // Each non-empty OPT_ attribute becomes lowercase name=value. For
                            // example, OPT_MIN="1" and OPT_MAX="9" give "min=1,max=9", while empty
                            // ones are skipped. OPTIONS is reassigned on each pass and holds the
                            // full list after the loop.
                            string OptName = opt.Name.Substring(4).ToLower();
                            if (OptString != null) OptString += ",";
                            OptString += (OptName + "=" + opt.Value);
                        }
                    }
                    attrOpts.Value = OptString;
                }

                foreach (XmlNode child in itm.ChildNodes)
                {
                    // Child nodes are copied deeply, so BuildAttributeForModel finds ENUM entries
                    // at ChildNodes[0] and GRP members at ChildNodes[1].
                    node.AppendChild(mdl.ImportNode(child, true));
                }

                // node belongs to mdl but is not attached. BuildAttributeForModel imports a copy
                // of it under parent.
                BuildAttributeForModel(mdl, parent, node);
            }
        }

        /// <summary>
        /// Emits children grouped by kind in a fixed order: all ITEM, then FOLDER, SERIES and
        /// QUERY. Children of different kinds mixed together in CHILDREN therefore lose their
        /// relative order.
        /// </summary>
        private void BuildChildrenForItem(XmlDocument mdl, XmlNode parent, XmlNode itm)
        {
            XmlNodeList children = itm.SelectNodes("CHILDREN/ITEM");
            if (children != null)
            {
                foreach (XmlNode child in children)
                {
                    BuildItemForModel(mdl, parent, child);
                }
            }
            children = itm.SelectNodes("CHILDREN/FOLDER");
            if (children != null)
            {
                foreach (XmlNode child in children)
                {
                    BuildItemForModel(mdl, parent, child);
                }
            }
            children = itm.SelectNodes("CHILDREN/SERIES");
            if (children != null)
            {
                foreach (XmlNode child in children)
                {
                    BuildItemForModel(mdl, parent, child);
                }
            }
            children = itm.SelectNodes("CHILDREN/QUERY");
            if (children != null)
            {
                foreach (XmlNode child in children)
                {
                    BuildItemForModel(mdl, parent, child);
                }
            }
        }

        /// <summary>
        /// Copies one item definition under parent and recurses into its children. Only ITEM,
        /// FOLDER and SERIES nodes get actions, triggers, attributes, inheritance and children.
        /// Other kinds, such as QUERY, keep only their attributes, icons and views.
        /// </summary>
        private void BuildItemForModel(XmlDocument mdl, XmlNode parent, XmlNode itm)
        {
            // Copy the item itself and all its attributes, except ID and TYPE
            XmlNode new_node = mdl.ImportNode(itm, false);
            parent.AppendChild(new_node);
            new_node.Attributes.Remove(new_node.Attributes["ID"]);
            new_node.Attributes.Remove(new_node.Attributes["TYPE"]);
            // MULTIVIEW is dropped from the copy but read again from itm below, where it becomes a
            // nested MULTIVIEW element.
            new_node.Attributes.Remove(new_node.Attributes["MULTIVIEW"]);

            // Process icons
            string att;
            if (new_node.Attributes["ICON"] != null)
            {
                att = new_node.Attributes["ICON"].Value;
                if (!String.IsNullOrEmpty(att))
                {
                    // The icon file is copied into Bitmaps, and the attribute then holds the
                    // relative path.
                    att = RegisterFile("Bitmaps", att);
                    new_node.Attributes["ICON"].Value = att;
                }
            }
            if ((new_node.Name == "FOLDER") && (new_node.Attributes["ICON_OPEN"] != null))
            {
                att = new_node.Attributes["ICON_OPEN"].Value;
                if (!String.IsNullOrEmpty(att))
                {
                    att = RegisterFile("Bitmaps", att);
                    new_node.Attributes["ICON_OPEN"].Value = att;
                }
            }


            // Process MultiView
            XmlNode child1;

            if (itm.Attributes["MULTIVIEW"] != null)
            {
                // The MULTIVIEW value is an item ID, resolved through the application's database
                // manager. Each child of the resolved node describes one view.
                XmlNode views = myContext.App.DatabaseManager.GetNodeById(itm.Attributes["MULTIVIEW"].Value);
                if (views != null)
                {
                    XmlNode mult = mdl.CreateElement("MULTIVIEW");

                    foreach (XmlNode vw in views)
                    {
                        child1 = mdl.CreateElement("VIEW");
                        CopyAttribute(mdl, child1, vw.Attributes["TITLE"]);
                        CopyAttribute(mdl, child1, vw.Attributes["RENDERER"]);
                        CopyAttribute(mdl, child1, vw.Attributes["POSITION"]);
                        CopyAttribute(mdl, child1, vw.Attributes["AUTOHIDE"]);
                        // AUTOHIDE "YES" becomes "true" and any other value becomes "false". The
                        // CopyAttribute just above gives child1 the attribute to overwrite.
                        if (vw.Attributes["AUTOHIDE"].Value == "YES")
                            child1.Attributes["AUTOHIDE"].Value = "true";
                        else
                            child1.Attributes["AUTOHIDE"].Value = "false";
                        CopyAttribute(mdl, child1, vw.Attributes["CONTENT"]);
                        CopyAttribute(mdl, child1, vw.Attributes["RENDERMODE"]);
                        CopyAttribute(mdl, child1, vw.Attributes["RENDEROPTIONS"]);
                        mult.AppendChild(child1);
                    }

                    new_node.AppendChild(mult);
                }
            }

            if ((new_node.Name == "ITEM") || (new_node.Name == "FOLDER") || (new_node.Name == "SERIES"))
            {
                // Actions management
                XmlNodeList acts = itm.SelectNodes("ACTIONS/ACTION");
                if (acts != null)
                {
                    foreach (XmlNode act in acts)
                    {
                        child1 = mdl.CreateElement("ACTION");
                        new_node.AppendChild(child1);

                        CopyAttribute(mdl, child1, act.Attributes["NAME"]);
                        CopyAttribute(mdl, child1, act.Attributes["DESC"]);
                    }
                }

                // Triggers management

                XmlNodeList trigs = itm.SelectNodes("TRIGGERS/TRIG");
                if (trigs != null)
                {
                    foreach (XmlNode trig in trigs)
                    {
                        // Editor TRIG nodes are written as TRIGGER elements with the listed
                        // attributes only.
                        child1 = mdl.CreateElement("TRIGGER");
                        CopyAttribute(mdl, child1, trig.Attributes["NAME"]);
                        CopyAttribute(mdl, child1, trig.Attributes["EVENT"]);
                        CopyAttribute(mdl, child1, trig.Attributes["DESC"]);
                        CopyAttribute(mdl, child1, trig.Attributes["ACTION"]);
                        CopyAttribute(mdl, child1, trig.Attributes["NODENAME"]);
                        CopyAttribute(mdl, child1, trig.Attributes["DATAMODEL"]);

                        new_node.AppendChild(child1);
                    }
                }

                // Attributes 
                XmlNodeList attrs = itm.SelectNodes("ATTRIBUTES/*");
                if (attrs != null)
                {
                    foreach (XmlNode attr in attrs)
                    {
                        // Plain ATTRIBUTE nodes are copied directly. Any other node name goes
                        // through the ATTR_<type> conversion.
                        if (attr.Name == "ATTRIBUTE")
                            BuildAttributeForModel(mdl, new_node, attr);
                        else
                            BuildAttributeWithOptionsForModel(mdl, new_node, attr);
                    }
                }

                // Inherits attributes, action and triggers

                XmlNodeList inherits = itm.SelectNodes("INHERITANCES/INHERITS");
                if (inherits != null)
                {
                    foreach (XmlNode inherit in inherits)
                    {
                        // Each inheritance entry keeps only its NAME, NODENAME, DATAMODEL and
                        // OVERRIDE attributes, and only the ones present.
                        child1 = mdl.CreateElement("INHERITS");

                        if (inherit.Attributes["NAME"] != null)
                            child1.Attributes.Append((XmlAttribute)mdl.ImportNode(inherit.Attributes["NAME"], false));

                        if (inherit.Attributes["NODENAME"] != null)
                            child1.Attributes.Append((XmlAttribute)mdl.ImportNode(inherit.Attributes["NODENAME"], false));

                        if (inherit.Attributes["DATAMODEL"] != null)
                            child1.Attributes.Append((XmlAttribute)mdl.ImportNode(inherit.Attributes["DATAMODEL"], false));

                        if (inherit.Attributes["OVERRIDE"] != null)
                            child1.Attributes.Append((XmlAttribute)mdl.ImportNode(inherit.Attributes["OVERRIDE"], false));

                        new_node.AppendChild(child1);
                    }
                }

                // Children are built last, so a node's ACTION, TRIGGER, ATTRIBUTE and INHERITS
                // elements come before its child items in the output.
                BuildChildrenForItem(mdl, new_node, itm);
            }
        }

        /// <summary>
        /// Writes the workspace definition for the first data context item. The file is named after
        /// the LOCK attribute and saved in DestPath. It also recomputes the output folder paths and
        /// writes the destination back into the source item.
        /// </summary>
        private void BuildXWS()
        {
            XmlDocument xwsdoc = new XmlDocument();
            XmlAttribute attr;

            // Only the first item in the data context is used. InitializeAction has already
            // checked that it is a WORKSPACE node.
            XmlNode root = (XmlNode) myContext.DataContext.Items[0];
            string[] Elements = new string[] {"DESCRIPTION", "ICON", "AUTHOR", "BASELINE", "HELPFILE",
                "BACKGROUNDIMAGE", "SPLASHSCREEN"};
            string strBaseName;
            string FileName;
            string strValue;

            XmlNode xmldecl = xwsdoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xwsdoc.AppendChild(xmldecl);
            XmlNode maindoc = xwsdoc.CreateElement("WORKSPACE");
            xwsdoc.AppendChild(maindoc);

            attr = xwsdoc.CreateAttribute("xmlns");
            attr.Value = "http://www.workspace-schemas.example/workspaces";
            maindoc.Attributes.Append(attr);

            attr = xwsdoc.CreateAttribute("NAME");
            attr.Value = root.Attributes["NAME"].Value;
            strBaseName = attr.Value;
            maindoc.Attributes.Append(attr);

            attr = xwsdoc.CreateAttribute("LOCK");
            attr.Value = root.Attributes["LOCK"].Value;
            // LOCK also names the output file. For example, LOCK "MyWs" with DestPath C:\Out gives
            // C:\Out\MyWs.xws.
            FileName = attr.Value;
            maindoc.Attributes.Append(attr);

            // Set Identifier
            XmlNode node2;
            node2 = xwsdoc.CreateElement("IDENTIFIER");
            node2.InnerText = root.Attributes["IDENTIFIER"].Value;
            maindoc.AppendChild(node2);

            // Each of these fixed names is relative, so each path becomes DestPath\<name>. For
            // example, C:\Out\Models gives the same values PerformAction has already assigned.
            strValue = "Project";
            if ((strValue != null) && (!Path.IsPathRooted(strValue)))
                strValue = DestPath + @"\" + strValue;
            ProjectPath = strValue;

            strValue = "Models";
            if ((strValue != null) && (!Path.IsPathRooted(strValue)))
                strValue = DestPath + @"\" + strValue;
            ModelsPath = strValue;

            strValue = "Reports";
            if ((strValue != null) && (!Path.IsPathRooted(strValue)))
                strValue = DestPath + @"\" + strValue;
            ReportsPath = strValue;

            strValue = "Tools";
            if ((strValue != null) && (!Path.IsPathRooted(strValue)))
                strValue = DestPath + @"\" + strValue;
            ToolsPath = strValue;

            strValue = "Types";
            if ((strValue != null) && (!Path.IsPathRooted(strValue)))
                strValue = DestPath + @"\" + strValue;
            TypesPath = strValue;

            strValue = "Renderers";
            if ((strValue != null) && (!Path.IsPathRooted(strValue)))
                strValue = DestPath + @"\" + strValue;
            RenderersPath = strValue;

            // Optional elements are emitted in the fixed Elements order, and only for attributes
            // that are present and not empty.
            for (int ix = 0; ix < Elements.Length; ix++)
            {
                string strCur = Elements[ix];
                if (root.Attributes[strCur] != null)
                {
                    strValue = root.Attributes[strCur].Value;
                    if (!String.IsNullOrEmpty(strValue))
                    {
                        node2 = xwsdoc.CreateElement(strCur);
                        maindoc.AppendChild(node2);
                        node2.InnerText = strValue;

                        if (strCur == "SPLASHSCREEN")
                        {
                            // The splash image is copied into Bitmaps and the element text is
                            // replaced by the relative path. DURATION comes from the item, or "10"
                            // when the item has none.
                            strValue = RegisterFile("Bitmaps", strValue);
                            node2.InnerText = strValue;
                            attr = xwsdoc.CreateAttribute("DURATION");
                            if (root.Attributes["DURATION"] != null)
                                attr.Value = root.Attributes["DURATION"].Value;
                            else
                                attr.Value = "10";

                            node2.Attributes.Append(attr);
                        }

                        if (strCur == "BACKGROUNDIMAGE")
                        {
                            // The background image is handled in the same way. LAYOUT defaults to
                            // "center" when the item has none.
                            strValue = RegisterFile("Bitmaps", strValue);
                            node2.InnerText = strValue;
                            attr = xwsdoc.CreateAttribute("LAYOUT");
                            if (root.Attributes["LAYOUT"] != null)
                                attr.Value = root.Attributes["LAYOUT"].Value;
                            else
                                attr.Value = "center";

                            node2.Attributes.Append(attr);
                        }
                    }
                }
            }

            string strZones;
            strZones = root.Attributes["PROJECTPATH"].Value;
            if (!String.IsNullOrEmpty(strZones))
            {
                // The PROJECTPATH string is turned into nodes of xwsdoc by the project path
                // parameter, and each one is appended to WORKSPACE.
                XmlNode[] ProjectPathNodes = ProjectPathSelector.Parameter.ValueToXmlNodes(xwsdoc, strZones);

                if (ProjectPathNodes != null)
                {
                    for (int ix = 0; ix < ProjectPathNodes.Length; ix++)
                    {
                        maindoc.AppendChild(ProjectPathNodes[ix]);
                    }
                }
            }

            strZones = DestPath + @"\" + FileName + ".xws";
            xwsdoc.Save(strZones);
            myContext.Log.WriteInfo("Built workspace definition file " + strZones);

            // Update config
            if (root.Attributes["LASTGENERATION"] != null)
            {
                // Stores the destination in the source item so a later REGENERATION run can skip
                // the wizard, and CommitTransactions saves that change. Nothing is stored if the
                // item has no LASTGENERATION attribute.
                root.Attributes["LASTGENERATION"].Value = DestPath;
                myContext.CommitTransactions();
            }
        }

        /// <summary>
        /// Writes Reports\&lt;NAME&gt;.xpt for each REPORT found under any data context item. Each
        /// file gets NAME and GROUP, the copied icon, QUERY and STYLESHEET text elements, and every
        /// PARAMETER descendant converted as an attribute definition.
        /// </summary>
        private void BuildReports()
        {
            XmlDocument mdl;
            ArrayList nodes;
            XmlNode child;
            XmlNode child1;
            XmlAttribute attr;
            string strQueryPath;

            XmlNode root = (XmlNode) myContext.DataContext.Items[0];
            nodes = myContext.DataContext.PerformSearch(root, ".//REPORT");

            string strValue, strBaseName, FileName;

            if (nodes != null)
            {
                foreach (XmlNode report_node in nodes)
                {
                    mdl = new XmlDocument();

                    XmlNode xmldecl = mdl.CreateXmlDeclaration("1.0", "UTF-8", null);
                    mdl.AppendChild(xmldecl);
                    XmlNode reportnode = mdl.CreateElement("REPORT");
                    mdl.AppendChild(reportnode);

                    attr = mdl.CreateAttribute("xmlns");
                    attr.Value = "http://www.workspace-schemas.example/reports";
                    reportnode.Attributes.Append(attr);

                    reportnode.Attributes.Append((XmlAttribute)mdl.ImportNode(report_node.Attributes["NAME"], false));
                    strBaseName = report_node.Attributes["NAME"].Value;

                    // GROUP is imported directly and must exist on the report node.
                    reportnode.Attributes.Append((XmlAttribute) mdl.ImportNode(report_node.Attributes["GROUP"], false));

                    if (report_node.Attributes["ICON"] != null)
                    {
                        strValue = report_node.Attributes["ICON"].Value;
                        if (!String.IsNullOrEmpty(strValue))
                        {
                            strValue = RegisterFile("Bitmaps", strValue);
                            attr = mdl.CreateAttribute("ICON");
                            attr.Value = strValue;
                            reportnode.Attributes.Append(attr);
                        }
                    }

                    if (report_node.Attributes["QUERY"] != null)
                    {
                        strQueryPath = report_node.Attributes["QUERY"].Value;
                        if (!String.IsNullOrEmpty(strQueryPath))
                        {
                            child = mdl.CreateElement("QUERY");
                            child.InnerText = strQueryPath;
                            reportnode.AppendChild(child);
                        }
                    }

                    if (report_node.Attributes["STYLESHEET"] != null)
                    {
                        strValue = report_node.Attributes["STYLESHEET"].Value;
                        if (!String.IsNullOrEmpty(strValue))
                        {
                            child1 = mdl.CreateElement("STYLESHEET");
                            child1.InnerText = strValue;
                            reportnode.AppendChild(child1);
                        }
                    }

                    XmlNodeList param_nodes = report_node.SelectNodes(".//PARAMETER");
                    if (param_nodes != null)
                    {
                        foreach (XmlNode param_node in param_nodes)
                        {
                            // Report parameters share the attribute conversion, so MANDATORY,
                            // READONLY, ENUM and GRP handling apply to them too.
                            BuildAttributeForModel(mdl, reportnode, param_node);
                        }
                    }

                    FileName = ReportsPath + @"\" + strBaseName + ".xpt";
                    mdl.Save(FileName);
                    myContext.Log.WriteInfo("Built report file " + FileName);
                }
            }
        }

        /// <summary>
        /// Type handlers get no definition file. Only the LIB library is copied into Types and
        /// logged.
        /// </summary>
        private void BuildType(XmlNode def)
        {
            string strValue;

            strValue = def.Attributes["LIB"].Value;
            if (!String.IsNullOrEmpty(strValue))
            {
                strValue = RegisterFile("Types", strValue);
                myContext.Log.WriteInfo("Copied type handler " + strValue + " to workspace");
            }
        }

        /// <summary>
        /// Writes Tools\&lt;NAME&gt;.xtl for one TOOL node. The file holds the copied library and
        /// icon paths, the description, and each action with its icon and an OPTIONS string built
        /// from the known flags.
        /// </summary>
        private void BuildTools(XmlNode def)
        {
            XmlDocument mdl;
            XmlAttribute attr;
            string strValue;
            string strFileName;
            string strBaseName;
            XmlNode child_action;
            string AttrOpts;
            string[] OptionsList = new string[] { "TRIGGERONLY", "BACKGROUND", "SHOWDETAILS", "CANCELABLE",
                "SUSPENSIBLE", "MULTISELECT", "REENTRANT", "READONLY", "PERMANENT" };
            string strOptionName;
            XmlNode child;

            mdl = new XmlDocument();

            XmlNode xmldecl = mdl.CreateXmlDeclaration("1.0", "UTF-8", null);
            mdl.AppendChild(xmldecl);
            XmlNode toolnode = mdl.CreateElement("TOOL");
            mdl.AppendChild(toolnode);

            attr = mdl.CreateAttribute("xmlns");
            attr.Value = "http://www.workspace-schemas.example/tools";
            toolnode.Attributes.Append(attr);

            if (def.Attributes["NAME"] != null)
                toolnode.Attributes.Append((XmlAttribute)mdl.ImportNode(def.Attributes["NAME"], false));

            // NAME gives the output file name. For example, NAME "Exporter" gives
            // Tools\Exporter.xtl.
            strBaseName = toolnode.Attributes["NAME"].Value;

            if (def.Attributes["LABEL"] != null)
                toolnode.Attributes.Append((XmlAttribute)mdl.ImportNode(def.Attributes["LABEL"], false));

            // Store Tool lib file

            strValue = def.Attributes["PATH"].Value;
            if (!String.IsNullOrEmpty(strValue))
            {
                strValue = RegisterFile("Tools", strValue);
                attr = mdl.CreateAttribute("PATH");
                attr.Value = strValue;
                toolnode.Attributes.Append(attr);
            }

            // Store Icon file

            strValue = def.Attributes["ICON"].Value;
            if (!String.IsNullOrEmpty(strValue))
            {
                strValue = RegisterFile("Bitmaps", strValue);
                attr = mdl.CreateAttribute("ICON");
                attr.Value = strValue;
                toolnode.Attributes.Append(attr);
            }

            // Copy descriptions
            if (def.Attributes["DESC"] != null)
            {
                child = mdl.CreateElement("DESC");
                toolnode.AppendChild(child);
                child.InnerText = def.Attributes["DESC"].Value;
            }

            // copy actions one after one

            XmlNodeList actions = def.SelectNodes("ACTIONS/ACTION");
            if (actions != null)
            {
                foreach (XmlNode action in actions)
                {
                    child_action = mdl.CreateElement("ACTION");
                    toolnode.AppendChild(child_action);

                    CopyAttribute(mdl, child_action, action.Attributes["NAME"]);
                    CopyAttribute(mdl, child_action, action.Attributes["DESC"]);
                    CopyAttribute(mdl, child_action, action.Attributes["GROUP"]);

                    // Store Icon file

                    strValue = action.Attributes["ICON"].Value;
                    if (!String.IsNullOrEmpty(strValue))
                    {
                        strValue = RegisterFile("Bitmaps", strValue);
                        attr = mdl.CreateAttribute("ICON");
                        attr.Value = strValue;
                        child_action.Attributes.Append(attr);
                    }

                    // Construct options list

                    AttrOpts = "";
                    // Each flag present on the action is listed in OptionsList order as lowercase
                    // name=yes or name=no, and absent flags are left out. For example,
                    // BACKGROUND="YES" and READONLY="NO" give "background=yes,readonly=no". With
                    // no flags the value is an empty string.
                    foreach (string opt in OptionsList)
                    {
                        if (action.Attributes[opt] != null)
                        {
                            if (!String.IsNullOrEmpty(AttrOpts))
                                AttrOpts += ",";
                            strOptionName = opt.ToLower();
                            if (action.Attributes[opt].Value == "YES") strValue = "yes"; else strValue = "no";
                            AttrOpts += (strOptionName + "=" + strValue);
                        }
                    }

                    attr = mdl.CreateAttribute("OPTIONS");
                    attr.Value = AttrOpts;
                    child_action.Attributes.Append(attr);
                }
            }

            strFileName = ToolsPath + @"\" + strBaseName + ".xtl";
            mdl.Save(strFileName);
            myContext.Log.WriteInfo("Built tool definition file " + strFileName);
        }

        /// <summary>
        /// Writes Renderers\&lt;NAME&gt;.xrd for one RENDERER node. It follows the same pattern as
        /// BuildTools: the library goes into Renderers, icons go into Bitmaps, and each MODE keeps
        /// NAME, DESC and a copied ICON.
        /// </summary>
        private void BuildRenderers(XmlNode def)
        {
            XmlDocument mdl;
            XmlAttribute attr;
            XmlNode child;
            XmlNode child1;
            string strValue;
            string strFileName;
            string strBaseName;

            mdl = new XmlDocument();

            XmlNode xmldecl = mdl.CreateXmlDeclaration("1.0", "UTF-8", null);
            mdl.AppendChild(xmldecl);
            XmlNode renderernode = mdl.CreateElement("RENDERER");
            mdl.AppendChild(renderernode);

            attr = mdl.CreateAttribute("xmlns");
            attr.Value = "http://www.workspace-schemas.example/renderers";
            renderernode.Attributes.Append(attr);

            if (def.Attributes["NAME"] != null)
                renderernode.Attributes.Append((XmlAttribute)mdl.ImportNode(def.Attributes["NAME"], false));

            strBaseName = renderernode.Attributes["NAME"].Value;

            if (def.Attributes["LABEL"] != null)
                renderernode.Attributes.Append((XmlAttribute)mdl.ImportNode(def.Attributes["LABEL"], false));

            // Store Renderer lib file

            strValue = def.Attributes["PATH"].Value;
            if (!String.IsNullOrEmpty(strValue))
            {
                strValue = RegisterFile("Renderers", strValue);
                attr = mdl.CreateAttribute("PATH");
                attr.Value = strValue;
                renderernode.Attributes.Append(attr);
            }

            // Store Icon file

            strValue = def.Attributes["ICON"].Value;
            if (!String.IsNullOrEmpty(strValue))
            {
                strValue = RegisterFile("Bitmaps", strValue);
                attr = mdl.CreateAttribute("ICON");
                attr.Value = strValue;
                renderernode.Attributes.Append(attr);
            }

            // Copy descriptions
            if (def.Attributes["DESC"] != null)
            {
                child = mdl.CreateElement("DESC");
                renderernode.AppendChild(child);
                child.InnerText = def.Attributes["DESC"].Value;
            }

            // copy modes one after one

            XmlNodeList modes = def.SelectNodes("MODES/MODE");
            if (modes != null)
            {
                foreach (XmlNode mode in modes)
                {
                    child1 = mdl.CreateElement("MODE");
                    renderernode.AppendChild(child1);

                    CopyAttribute(mdl, child1, mode.Attributes["NAME"]);
                    CopyAttribute(mdl, child1, mode.Attributes["DESC"]);

                    // Store Icon file

                    strValue = mode.Attributes["ICON"].Value;
                    if (!String.IsNullOrEmpty(strValue))
                    {
                        strValue = RegisterFile("Bitmaps", strValue);
                        attr = mdl.CreateAttribute("ICON");
                        attr.Value = strValue;
                        child1.Attributes.Append(attr);
                    }
                }
            }

            strFileName = RenderersPath + @"\" + strBaseName + ".xrd";
            mdl.Save(strFileName);
            myContext.Log.WriteInfo("Built renderer definition file " + strFileName);
        }

        /// <summary>
        /// Writes Models\&lt;NAME&gt;.xml for each MODEL found under any data context item. Each
        /// file has a DATAMODEL root with optional DESC, NAME, LABEL, COLOR and a copied icon, and
        /// the item tree is built by BuildChildrenForItem.
        /// </summary>
        private void BuildModels()
        {
            XmlDocument mdl;
            ArrayList nodes;
            XmlNode child;
            XmlNode child1;
            XmlAttribute attr;
            string strValue;
            string strBaseName;

            XmlNode root = (XmlNode)myContext.DataContext.Items[0];
            nodes = myContext.DataContext.PerformSearch(root, ".//MODEL");

            if (nodes != null)
            {
                foreach (XmlNode model in nodes)
                {
                    mdl = new XmlDocument();

                    XmlNode xmldecl = mdl.CreateXmlDeclaration("1.0", "UTF-8", null);
                    mdl.AppendChild(xmldecl);
                    child1 = mdl.CreateElement("DATAMODEL");
                    mdl.AppendChild(child1);


                    if (model.Attributes["DESC"] != null)
                    {
                        child = mdl.CreateElement("DESC");
                        child1.AppendChild(child);
                        child.InnerText = model.Attributes["DESC"].Value;
                    }

                    attr = mdl.CreateAttribute("xmlns");
                    attr.Value = "http://www.workspace-schemas.example/models";
                    child1.Attributes.Append(attr);

                    CopyAttribute(mdl, child1, model.Attributes["NAME"]);
                    strBaseName = model.Attributes["NAME"].Value;

                    CopyAttribute(mdl, child1, model.Attributes["LABEL"]);
                    CopyAttribute(mdl, child1, model.Attributes["COLOR"]);

                    if (model.Attributes["ICON"] != null)
                    {
                        strValue = model.Attributes["ICON"].Value;
                        if (!String.IsNullOrEmpty(strValue))
                        {
                            strValue = RegisterFile("Bitmaps", strValue);
                            attr = mdl.CreateAttribute("ICON");
                            attr.Value = strValue;
                            child1.Attributes.Append(attr);
                        }
                    }

                    // Only the model's CHILDREN are converted. The MODEL node itself passes on no
                    // actions or attributes.
                    BuildChildrenForItem(mdl, child1, model);

                    strValue = ModelsPath + @"\" + strBaseName + ".xml";
                    mdl.Save(strValue);
                    myContext.Log.WriteInfo("Built model file " + strValue);
                }
            }
        }

        public virtual ToolInterfaces.IProcessContext RunAfter
        {
            get { return null; }
        }

        public Tool()
        {
        }

        /// <summary>
        /// Returns the names of the data models this tool requires. The workspace and log arguments
        /// are not stored.
        /// </summary>
        public virtual string[] Init(IWorkspace wrk, ILogbookWriter log)
        {
            string[] requiredModels = new string[5];
            requiredModels[0] = "MODELS";
            requiredModels[1] = "WORKSPACES";
            requiredModels[2] = "RENDERERS";
            requiredModels[3] = "TOOLS";
            requiredModels[4] = "REPORTS";

            return requiredModels;
        }

        public virtual void BuildDataPacket(DataPacket d, DataObject o)
        {

        }

        public virtual void FillDataObject(DataObject o, DataPacket Item)
        {

        }

        /// <summary>
        /// Requires the first item to be a WORKSPACE. The destination defaults to the item's
        /// LASTGENERATION value. REGENERATION with a defined destination skips the wizard and
        /// always switches to the workspace afterwards. Otherwise the wizard asks for the folder
        /// and the run flag, and cancelling returns Stop.
        /// </summary>
        public virtual InitResult InitializeAction(IProcessContext Context)
        {
            DirectoryInput DestFolder = new DirectoryInput();
            BooleanInput pstRunWorkspace = new BooleanInput();
            string strValue;
            XmlNode root;
            bool run_wizard = true;

            root = (XmlNode) Context.DataContext.Items[0];
            if (root.Name != "WORKSPACE")
            {
                Context.Log.ShowError("Selected item is not a Workspace Item !");
                return InitResult.Abort;
            }

            DestFolder.IsMandatory = true;
            DestFolder.ForOutput = true;
            DestFolder.Name = "Destination Folder";
            DestFolder.Description = "Select the destination folder for the workspace";
            DestFolder.Value = "";

            if (root.Attributes["LASTGENERATION"] != null)
                DestFolder.Value = root.Attributes["LASTGENERATION"].Value;

            if ((Context.ActionToPerform == "REGENERATION") && (!DestFolder.IsUndefined))
                run_wizard = false;

            pstRunWorkspace.Name = "Run Workspace";
            pstRunWorkspace.Description = "Shall we switch to the new workspace after generation ?";
            pstRunWorkspace.Display = BooleanDisplayTypes.Checkbox;
            pstRunWorkspace.Value = "YES";

            if (run_wizard)
            {
                IParameter[] TransProp = new IParameter[2] { DestFolder, pstRunWorkspace };

                if (Context.RunWizard("Generate workspace", TransProp) == DialogResult.OK)
                {
                    strValue = DestFolder.Value;
                    DestPath = strValue;

                    // Trailing backslashes are trimmed so paths can be joined with a single
                    // separator and AbsoluteToRelativePath can skip exactly one character. For
                    // example, "C:\Out\" becomes "C:\Out".
                    if (strValue.EndsWith(@"\"))
                        DestPath = DestPath.TrimEnd(new char[] { '\\' });

                    // The checkbox parameter reports "YES" when ticked.
                    RunWorkspace = (pstRunWorkspace.Value == "YES");

                    return InitResult.Continue;
                }
                else return InitResult.Stop;
            }
            else
            {
                strValue = DestFolder.Value;
                DestPath = strValue;

                if (strValue.EndsWith(@"\"))
                    DestPath = DestPath.TrimEnd(new char[] { '\\' });

                RunWorkspace = true;

                return InitResult.Continue;
            }
        }

        /// <summary>
        /// Sets the shared context and the output paths, asks before using a folder that already
        /// holds files, creates the subfolders, and then builds everything in a fixed order.
        /// Directory errors return Failed and declining the prompt returns Cancelled. Errors inside
        /// the builders are not caught here.
        /// </summary>
        public virtual ExecutionResult PerformAction(IProcessContext Context)
        {
            XmlNode root;
            XmlNodeList nodes;

            myContext = Context;

            ModelsPath = DestPath + @"\Models";
            ProjectPath = DestPath + @"\Project";
            ReportsPath = DestPath + @"\Reports";
            ToolsPath = DestPath + @"\Tools";
            RenderersPath = DestPath + @"\Renderers";
            TypesPath = DestPath + @"\Types";

            Context.Log.WriteInfo("Starting workspace generation...");
            DirectoryInfo di = new DirectoryInfo(DestPath);
            // Only files directly in DestPath count. A folder that holds only subfolders, as left
            // by an earlier run, goes ahead without asking.
            if (di.Exists && (di.GetFiles().Length > 0) && (Context.Log.Confirm("Destination folder is not empty. Shall we continue ? Project Data will be kept unchanged") != DialogResult.OK))
                return ExecutionResult.Cancelled;

            Context.Log.WriteInfo("Creating sub-directories...");
            try
            {
                // CreateDirectory also succeeds when the folder already exists, so regeneration
                // reuses the existing layout. No builder writes into Project.
                Directory.CreateDirectory(DestPath + @"\Bitmaps");
                Directory.CreateDirectory(ProjectPath);
                Directory.CreateDirectory(ModelsPath);
                Directory.CreateDirectory(ToolsPath);
                Directory.CreateDirectory(RenderersPath);
                Directory.CreateDirectory(TypesPath);
                Directory.CreateDirectory(ReportsPath);
                Directory.CreateDirectory(DestPath + @"\Output");
            }
            catch (Exception e)
            {
                Context.Log.ShowError("Exception occured. See detailed message in logbook.", null, e.Message);
                return ExecutionResult.Failed;
            }

            Context.Log.WriteInfo("Done");

            root = (XmlNode)Context.DataContext.Items[0];

            Context.Log.WriteInfo("Creating workspace definition file...");
            // BuildXWS runs first and writes LASTGENERATION back. The later builders write into
            // the folders created above.
            BuildXWS();
            Context.Log.WriteInfo("Done");

            Context.Log.WriteInfo("Creating models...");
            BuildModels();
            Context.Log.WriteInfo("Done");

            Context.Log.WriteInfo("Setting up tools...");
            // Tools, renderers and type handlers are searched only under the WORKSPACE node.
            // Models and reports are found through PerformSearch over every data context item.
            nodes = root.SelectNodes(".//TOOL");
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    BuildTools(node);
                }
            }
            Context.Log.WriteInfo("Done");

            Context.Log.WriteInfo("Setting up renderers...");
            nodes = root.SelectNodes(".//RENDERER");
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    BuildRenderers(node);
                }
            }
            Context.Log.WriteInfo("Done");

            Context.Log.WriteInfo("Setting up type handlers...");
            nodes = root.SelectNodes(".//TYPEHANDLER");
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    BuildType(node);
                }
            }
            Context.Log.WriteInfo("Done");

            Context.Log.WriteInfo("Creating reports...");
            BuildReports();
            Context.Log.WriteInfo("Done");

            Context.Log.WriteInfo("Workspace successfully prepared");

            if (RunWorkspace)
            {
                Context.Log.WriteInfo("Starting workspace...");
                // Starts the new workspace from DestPath only after all files have been written.
                Context.App.RunWorkspace(DestPath);
            }

            return ExecutionResult.Successfull;
        }

        public virtual IParameter[] GetConfigSet()
        {
            return null;
        }
    }
}
