/*
 * Wraps a workspace tool in one of two ways: from an XML definition, whose library is loaded and
 * whose ACTION entries become Action objects keyed by name, or directly as a class name in a known
 * assembly. CreateInstance then finds that class by its short name in the held assembly and
 * creates it as ITool. When no assembly is held, it falls back to an ExternalTool built from the
 * XML definition. Actions is filled from the definition or later through AddAction.
 */
using System;
using System.Xml;
using ToolInterfaces;
using System.Reflection;
using System.Collections;
using static DataToolBox.WorkspaceDef;
using System.Text.RegularExpressions;

namespace DataToolBox
{

    /// <summary>
    /// This class incapsulates any tool according to Workspace pattern
    /// </summary>
    public class Tool : BaseWorkspaceElement, IDisposable
    {

        /// <summary>
        /// This is an assembly, gathered from the DLL of the tool
        /// </summary>
        private System.Reflection.Assembly Asm;


        /// <summary>
        /// A hashtable of actions, assigned to the tool, controls which action could be performed
        /// with selected data object
        /// </summary>
        public Hashtable Actions;

        /// <summary>
        /// Name of the class of the tool, needed for instantiating it
        /// </summary>
        public string ClassName;

        /// <summary>
        /// Initialization of the Tool is performed plainly, via the calling this constructor
        /// </summary>
        /// <param name="wrk_path"></param>
        /// <param name="ToolDef"></param>
        public Tool(string wrk_path, string ToolDef) : base(wrk_path, WorkspaceElementType.Tool, ToolDef)
        {
            // ClassName is not read from the definition here, so CreateInstance looks for a type
            // named Tool in the loaded library.
            ClassName = "Tool";
            Asm = null;

            // XmlIsValid comes from the base constructor; when it is false, Asm stays null and
            // Actions stays null.
            if (XmlIsValid)
            {                
                #region Loading library
                // Checking whether the parameter has been defined
                // Loading & checking the library
                
                string LibName = LibraryPath;
                if (LibName != null)
                {
                    // Upper-casing makes the check case-insensitive: 'tools\Calc.dll' and
                    // 'CALC.DLL' pass, while 'Calc.exe' leaves Asm null and the tool is marked
                    // invalid below.
                    if (Regex.IsMatch(LibName.ToUpper(), "DLL$"))
                    {
                        try
                        {
                            // Load failures, such as a missing or malformed file, are logged with
                            // the tool name and leave Asm null instead of propagating.
                            Asm = Assembly.LoadFrom(LibraryPath);
                        }
                        catch (Exception E)
                        {
                            SystemLogger.WriteError("Can't load assembly " + LibraryPath + ". Tool " + Name + " is not loaded.", null, E.Message);
                            Asm = null;
                        };
                    }
                    else
                    {
                        Asm = null;
                    }
                };

                #endregion

                // Reading methods
                Actions = new Hashtable();

                if (Asm != null)
                {
                    
                    // Only direct children named exactly ACTION become actions. Hashtable.Add
                    // throws an ArgumentException if two actions share a Name, which aborts the
                    // constructor.
                    foreach (XmlNode Item in XmlDefinition.ChildNodes)
                    {
                        if (Item.Name == "ACTION")
                        {
                            Action X = new Action(this, Item);
                            Actions.Add(X.Name, X);                                
                        };
                    };

                }
                else
                {
                    // A valid definition without a loadable library is downgraded to invalid, and
                    // Actions is left as an empty table.
                    XmlIsValid = false;
                };
            };
        }

        /// <summary>
        /// Initializes tool as only a reference to the class, located in system library
        /// </summary>
        /// <param name="nameOfClass"></param>
        /// <param name="assembly"></param>
        public Tool(string nameOfClass, Assembly assembly)
        {
            // Builds a tool with no XML definition and no actions; the class name doubles as Name
            // and is what CreateInstance looks up in the given assembly.
            ClassName = nameOfClass;
            Name = nameOfClass;
            Label = null;
            Icon = null;

            Asm = assembly;
            Actions = new Hashtable();
            ElementType = WorkspaceElementType.Tool;
        }

        /// <summary>
        /// Initializes tool as only a reference to the class, located in system library
        /// </summary>
        /// <param name="nameOfClass"></param>
        public Tool(string nameOfClass)
        {
            ClassName = nameOfClass;
            Name = nameOfClass;
            Label = null;
            Icon = null;

            // Uses the assembly that contains this Tool class, so the named class must be defined
            // alongside it.
            Asm = Assembly.GetExecutingAssembly();
            Actions = new Hashtable();
            ElementType = WorkspaceElementType.Tool;
        }

        /// <summary>
        /// Adds action to the hashtable of actions, contained inside the object
        /// </summary>
        public void AddAction(Action a)
        {
            // A null action is ignored; an action whose Name already exists makes Hashtable.Add
            // throw.
            if (a != null)
            {
                Actions.Add(a.Name, a);
            };
        }

        /// <summary>
        /// Creates instance of the instrument and returns the reference to it
        /// </summary>
        /// <returns></returns>
        public ITool CreateInstance()
        {
            System.Type[] Types;

            // External dll-tool is used only if internal one is not found
            if (Asm == null)
            {                
                // The ExternalTool receives the raw XML definition.
                return new ExternalTool(this.XmlDefinition);
            }
            else
            {                
                int I = 0;
                // Types are compared by short Name, ignoring namespace, so the first type in
                // GetTypes order named ClassName wins. CreateInstance needs a public parameterless
                // constructor, and the cast throws if that type does not implement ITool.
                Types = Asm.GetTypes();
                
                // The check before the do-while keeps an assembly with no types from reading
                // Types[0].
                if (I < Types.Length)
                {
                    System.Type T;
                    do
                    {
                        T = Types[I];
                        if (T.Name == ClassName)
                        {
                            return (ITool)Asm.CreateInstance(T.FullName);
                        };
                        ++I;
                    } while (I < Types.Length);
                }                
            };

            // Reached when no type matches ClassName, so callers must handle a null ITool.
            return null;
        }

        #region IDisposable Members

        /// <summary>
        /// This function gets invoked when the framework is going to disappear
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// This function gets invoked when the client is going to destroy the instance of the object
        /// </summary>
        public void Dispose()
        {
            // Tool holds nothing to release; Dispose(bool) is empty and virtual so a derived class
            // can release its own resources.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
