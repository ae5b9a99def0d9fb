/*
 * Copies XML subtrees between the workspace data and files for the IMPORT and EXPORT actions.
 * InitializeAction checks the current selection, asks for the file (and, when several nodes are
 * exported, a root element name), and keeps the chosen nodes in fields. PerformAction must follow,
 * since it stores the context in myContext, which the recursive copy helpers use for logging and
 * progress. Both directions count the nodes first, open progress step 1 with that total, and
 * advance the shared progress counter per node. Import keeps only nodes a data model accepts for
 * their new parent; export copies everything and drops ID attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ToolInterfaces;
using BrileBex;
using Parameters;
using LogManager;
using System.Collections;

namespace DataToolBox {
    internal class ImportExportTool : ITool {     
        private FileInput file;
        private ArrayList nodes_to_export;
        private XmlNode import_node;
        private BaseParameter root_node_name;
        private IProcessContext myContext;
        private int progress;

        /// <summary>
        /// Copies n under Parent only when a data model recognises n's name. It uses the model of
        /// Parent when there is one, otherwise the first model in the context that knows the name.
        /// The copy is shallow, and children are then imported one by one under it, so each level
        /// is checked against the model of its new parent. A rejected node is logged and its whole
        /// subtree is left out, with a single progress tick.
        /// </summary>
        private void ImportNode(XmlDocument doc, XmlNode Parent, XmlNode n)
        {
          XmlNode model_node = null;
          IDataModel model;
          XmlNode n2 = null;

          model = myContext.DataContext.GetModel(Parent);
          if (model != null)
            {
              model_node = model.GetModelByName(n.Name);
            }
          else
            {
              foreach(IDataModel mod in myContext.DataContext.Models)
                {
                  model = mod;
                  model_node = mod.GetModelByName(n.Name);
                  if (model_node != null)
                    {
                      break;
                    }
                }
            }
          if (model_node != null)
            {
              n2 = doc.ImportNode(n, false);
              if (Parent != null)
                {
                  Parent.AppendChild(n2);
                }
              else
                {
                  doc.AppendChild(n2);
                }
            }
          else
            {
              myContext.Log.WriteWarning("Skipped node not compliant with model " + model.ModelName, n as XmlElement, n.OuterXml);
            }
          myContext.SetStepProgress(1, ++progress);
          if (n2 != null)
            {
              foreach (XmlNode n3 in n.ChildNodes)
                {
                  ImportNode(doc, n2, n3);
                }
            }
        }

        private void ExportNode(XmlDocument doc, XmlNode Parent, XmlNode n)
        {
          // The shallow copy keeps attributes but not children, which the loop below copies
          // recursively. Attributes is null for non-element nodes such as text, hence the
          // null-conditional lookup.
          XmlNode n2 = doc.ImportNode(n, false);
          XmlAttribute a = n2.Attributes?["ID"];

          // The ID attribute is removed from the copy only, so the written file has no ID
          // attributes and the source node is unchanged.
          if (a != null)
            {
              n2.Attributes.Remove(a);
            }

          if (Parent != null)
            {
              Parent.AppendChild(n2);
            }
          else
            {
              doc.AppendChild(n2);
            }          
          myContext.SetStepProgress(1, ++progress);
          foreach(XmlNode n3 in n.ChildNodes)
            {
              ExportNode(doc, n2, n3);
            }
        }

        private ExecutionResult Export(ArrayList nodes)
        {
            int total = 0;
            XmlDocument doc;
            XmlDeclaration dec;
            XmlNode Root;

            foreach (XmlNode n in nodes)
            {
                total = CountNodes(n) + total;
            }

            myContext.AddStep("Exporting to " + file.Value, total);
            myContext.StartStep(1);
            progress = 0;
            doc = new XmlDocument();
            dec = doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            doc.AppendChild(dec);
            // Several nodes are wrapped in one element named by the ROOT parameter, because an XML
            // document has a single root. With one node, DocumentElement is still null, so
            // ExportNode makes that node the root. For example, exporting items A, B and C with
            // ROOT gives <ROOT><A/><B/><C/></ROOT>.
            if (nodes.Count > 1)
            {
                Root = doc.CreateElement(root_node_name.Value);
                doc.AppendChild(Root);
            }
            foreach (XmlNode n in nodes)
            {
                ExportNode(doc, doc.DocumentElement, n);
            }

            // A save failure is shown to the user and returns Failed without completing the step.
            try 
            {
                doc.Save(file.Value);
            }
            catch (Exception e) 
            {
                myContext.Log.ShowError(e.Message);
                return (ExecutionResult.Failed);
            }

            myContext.CompleteStep(1);

            return (ExecutionResult.Successfull);
        }

        private ExecutionResult Import(XmlNode node)
        {
            XmlDocument doc = new XmlDocument();
            int total;
            XmlNode p;
            XmlDocument doc2;

            // Clearing XmlResolver stops Load from fetching external DTDs or entities referenced
            // by the file.
            doc.XmlResolver = null;
            try
            {
              doc.Load(file.Value);
            }
            catch (Exception e)
            {
                myContext.Log.ShowError(e.Message);
                return (ExecutionResult.Failed);
            }

            total = CountNodes(doc.DocumentElement);

            if (total > 0)
              {
                myContext.AddStep("Importing from " + file.Value, total);
                progress = 0;                                
                myContext.StartStep(1);
                // The import target is the first item in the context's selection, and new nodes
                // are created in that item's own document.
                p = (XmlNode)myContext.DataContext.Items[0];
                doc2 = p.OwnerDocument;
                ImportNode(doc2, p, doc.DocumentElement);
                myContext.CompleteStep(1);
              }
            else
              {
                myContext.Log.ShowInfo("The file has no XML elements");
              }
            return (ExecutionResult.Successfull);
        }

        /// <summary>
        /// Counts n and every descendant, text nodes included, matching one progress tick per node
        /// in the copy helpers. For example, an element with two text children gives 1 + 1 + 1 = 3.
        /// </summary>
        private int CountNodes(XmlNode n)
        {
          int i = 0;
          if (n.HasChildNodes)
            {
              foreach(XmlNode n2 in n.ChildNodes)
                {
                  i = CountNodes(n2)+i;
                }
              i++;
            }
          else
            {
              i = 1;
            }
          return i;
        }

        /// <summary>
        /// The built-in tool a workspace offers with its own tools: IMPORT and EXPORT.
        /// </summary>
        internal static Tool BuiltInTool() {
            Tool t = new Tool("ImportExportTool");
            Action a = new Action(t);
            a.Name = "IMPORT";
            a.Description = "Import an XML file";
            t.AddAction(a);
            a = new Action(t);
            a.Name = "EXPORT";
            a.Description = "Export to an XML file";
            // EXPORT accepts several selected items and does not change the data. IMPORT keeps the
            // defaults of single selection and not read-only.
            a.MultiSelectAllowed = true;
            a.ReadOnly = true;
            t.AddAction(a);
            return t;
        }

        public virtual IProcessContext RunAfter {
            get {
                return null;
            }
        }

        #region ITool Members

        /// <summary>
        /// FILE is mandatory, with .xml as the default extension; its direction and prompt are set
        /// per action in InitializeAction. ROOT defaults to "ROOT" and is asked for only when more
        /// than one node is exported.
        /// </summary>
        public ImportExportTool() {                        
            file = new FileInput();
            file.Name = "FILE";
            file.IsMandatory = true;
            file.DefaultExtension = ".xml";
            file.Filters = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
            root_node_name = new BaseParameter();
            root_node_name.Name = "ROOT";
            root_node_name.IsMandatory = true;
            root_node_name.Value = "ROOT";
            root_node_name.Description = "Root node of the XML document";
        }

        public virtual string[] Init(IWorkspace wrk, ILogbookWriter log)
        {
            return null;
        }

        public virtual void BuildDataPacket(DataPacket pkt, System.Windows.Forms.DataObject o)
        {
        }

        public virtual void FillDataObject(System.Windows.Forms.DataObject obj, DataPacket Item)
        {
        }

        public virtual InitResult InitializeAction(IProcessContext Context)
        {
            bool ok = false;
            FileInput fi;
            ArrayList nodes;

            // IMPORT needs exactly one selected item, which becomes the parent of the imported
            // tree. Zero or several items give an error, and the action stops.
            if (Context.ActionToPerform == "IMPORT")
            {
                switch (Context.DataContext.Items.Count)
                {
                    case 0:
                        Context.Log.ShowError("Please select the parent element the import data shall be linked to");
                        break;
                    case 1:
                        import_node = (XmlNode)Context.DataContext.Items[0];
                        ok = true;
                        break;
                    default:
                        Context.Log.ShowError("Please select only one parent element");
                        break;
                }

                file.ForOutput = false;
                file.Description = "Select the XML file to import";
            }
            else if (Context.ActionToPerform == "EXPORT")
            {
                if (Context.DataContext.Items.Count == 0)
                {
                    Context.Log.ShowError("Please select at least one element to export");
                }
                else
                {
                    nodes = Context.DataContext.Items;
                    nodes_to_export = nodes;
                    ok = true;
                    // Only a multi-node export asks for the root name, and cancelling that dialog
                    // stops the action.
                    if (nodes.Count > 1)
                    {
                        if (Context.Log.Query("Enter the name of the root element of the Xml file", root_node_name) == System.Windows.Forms.DialogResult.Cancel)
                        {
                            ok = false;
                        }
                    }
                }
                file.ForOutput = true;
                file.Description = "Define the XML file to create";
            }

            // The file dialog is shown only after the selection check passed. Any result but OK,
            // or an unknown action name, returns Stop.
            if (ok)
            {
                fi = file;
                if (Context.Log.Query(fi.Description, fi) == System.Windows.Forms.DialogResult.OK)
                {
                    return (InitResult.Continue);
                }
            }
            return (InitResult.Stop);           
        }

        public virtual ExecutionResult PerformAction(IProcessContext Context)
        {
            // myContext must be set before Import or Export, since their helpers log and report
            // progress through it. An unknown action returns Failed.
            this.myContext = Context;
            if (Context.ActionToPerform == "IMPORT")
            {
                return Import(import_node);
            }
            else if (Context.ActionToPerform == "EXPORT")
            {
                return Export(nodes_to_export);
            }
            return (ExecutionResult.Failed);
        }

        public virtual Parameters.IParameter[] GetConfigSet()
        {
            return null;
        }

        #endregion
    }
}
