/*
 * Builds the ARG parameters of an action definition. Their names are kept in order in
 * CommandLineArgs, and each parameter is stored by name in ArgsValues. A null definition leaves
 * both null, and a repeated name makes Hashtable.Add throw.
 */
using System.Xml;
using ToolInterfaces;
using BrileBex;
using Parameters;
using LogManager;
using System.Collections;

namespace DataToolBox
{
  public class RunExec
  {
    public ArrayList CommandLineArgs;
    public Hashtable ArgsValues;

    public RunExec(XmlNode ActionDef)
    {		
			if(ActionDef!=null)
			{
				IParameter p;

				CommandLineArgs = new ArrayList();
				ArgsValues = new Hashtable();
				
				foreach (XmlNode n in ActionDef.ChildNodes) 
				{
					if(n.Name=="ARG")
					{
						p = ParametersManager.BuildParameter(n);
						CommandLineArgs.Add(p.Name);
						ArgsValues.Add(p.Name,p);
					}
				}
			}
    }
	}
}
