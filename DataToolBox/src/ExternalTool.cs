/*
 * Wraps a tool defined in XML: the CLASS attribute gives ToolPath, and each ACTION child becomes a
 * RunExec command keyed by its NAME. Its ITool members return fixed results.
 */
using System.Xml;
using ToolInterfaces;
using BrileBex;
using Parameters;
using LogManager;
using System.Collections;

namespace DataToolBox 
{
  public class ExternalTool: ITool 
  {
    public string ToolPath;
    public Hashtable Commands;

    public ExternalTool(XmlNode ToolDef)
    {
      ToolPath = DataSource.GetAttrValue(ToolDef, "CLASS");
      Commands = new Hashtable();
      
      // A RunExec is built for every child node, but only those named ACTION are stored. A
      // repeated NAME replaces the earlier entry.
      foreach(XmlNode n in ToolDef.ChildNodes)
        {
          RunExec re = new RunExec(n);
          if (n.Name == "ACTION")
            Commands[DataSource.GetAttrValue(n, "NAME")] = re;
        }      
    }

    public virtual IProcessContext RunAfter 
    {
      get {
        return null;
      }
    }

    /// <summary>
    /// Returns Abort, so initialisation of an action on this tool does not continue.
    /// </summary>
    public virtual InitResult InitializeAction(IProcessContext Context) 
    {
      return InitResult.Abort;
    }
    public virtual ExecutionResult PerformAction(IProcessContext Context) 
    {
      return ExecutionResult.Successfull;
    }

    public virtual string[] Init(IWorkspace wrk, ILogbookWriter log)
    {
      return null;
    }

    public virtual void BuildDataPacket(DataPacket pkt, System.Windows.Forms.DataObject o)
    {
    }
    public virtual void FillDataObject(System.Windows.Forms.DataObject obj, DataPacket Dp)
    {
    }

    public virtual IParameter[] GetConfigSet()
    {
      return null;
    }
  }
}
