/*
 * Turns type codes from XML ATTRIBUTE definitions into parameter, filter, sorter and
 * plotting-service objects, falling back to types found in external assemblies. LoadExternalTypes
 * scans folders for DLLs and records each loaded assembly under its upper-cased file name without
 * extension; the external helpers then reflect over that assembly for a type with a fixed simple
 * name and create an instance of it. BuildParameter creates the object and hands it its XML node,
 * which for groups recurses back here for their children. The static state is shared by every
 * caller: the external table, two plotting managers and a tab-index counter that GroupOfFields
 * uses during layout.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Xml;
using System.IO;

namespace Parameters
{
	public class ParametersManager
	{
		/// <summary>
		/// Single shared instances returned for every NUM and DATETIME request; ENUM instead gets a
		/// new manager per call because it is built from the node.
		/// </summary>
		private static DatePlottingManager DatePlotter = new DatePlottingManager();
		private static NumericPlottingManager NumericPlotter = new NumericPlottingManager();
		/// <summary>
		/// Null until the first assembly loads; keys are upper-cased file names without ".dll",
		/// e.g. "Speed.dll" is stored as "SPEED".
		/// </summary>
		private static Hashtable ExternalTypes = null;
		/// <summary>
		/// Running tab-index counter advanced and decremented by GroupOfFields.BuildControl.
		/// </summary>
		static public int CurrentTabIndex = 0;
		static public int NumberOfExternalTypes = 0;


		/// <summary>
		/// Creates the first type whose simple name is exactly "Parameter", in any namespace, from
		/// the assembly registered under the code; null when no assembly or no such type exists.
		/// </summary>
		private static IParameter BuildExternalParameter(string TypeName)
		{
			IParameter p = null;
			if (ExternalTypes != null && ExternalTypes[TypeName] != null)
			{
				Assembly assem = (Assembly)ExternalTypes[TypeName];

				Type[] types = assem.GetTypes();
				foreach (Type t in types)
				{
					if (t.Name == "Parameter")
					{
						p = (IParameter)assem.CreateInstance(t.FullName);
						break;

					}
				}
			}
			return p;
		}
		/// <summary>
		/// Same lookup as BuildExternalParameter, for a type named "Filter".
		/// </summary>
		private static IFilter GetExternalFilter(string TypeName)
		{
			IFilter f = null;

			if (ExternalTypes != null && ExternalTypes[TypeName] != null)
			{
				Assembly assem = (Assembly)ExternalTypes[TypeName];

				Type[] types = assem.GetTypes();
				foreach (Type t in types)
				{
					if (t.Name == "Filter")
					{
						f = (IFilter)assem.CreateInstance(t.FullName);
						break;
					}
				}
			}
			return f;
		}
		/// <summary>
		/// Same lookup, for a type named "Sorter".
		/// </summary>
		private static IComparer GetExternalSorter(string TypeName)
		{
			IComparer sorter = null;

			if (ExternalTypes != null && ExternalTypes[TypeName] != null)
			{
				Assembly assem = (Assembly)ExternalTypes[TypeName];

				Type[] types = assem.GetTypes();
				foreach (Type t in types)
				{
					if (t.Name == "Sorter")
					{
						sorter = (IComparer)assem.CreateInstance(t.FullName);
						break;
					}
				}
			}
			return sorter;
		}
		/// <summary>
		/// Same lookup, for a type named "PlottingManager".
		/// </summary>
		private static IPlottingServices GetExternalPlottingSvc(string TypeName)
		{
			IPlottingServices s = null;

			if (ExternalTypes != null && ExternalTypes[TypeName] != null)
			{
				Assembly assem = (Assembly)ExternalTypes[TypeName];

				Type[] types = assem.GetTypes();
				foreach (Type t in types)
				{
					if (t.Name == "PlottingManager")
					{
						s = (IPlottingServices)assem.CreateInstance(t.FullName);
						break;
					}
				}
			}
			return s;
		}

		/// <summary>
		/// Returns null for a node with no attributes or no TYPE; otherwise never returns null. The
		/// code is upper-cased, so "grp" and "GRP" both give a GroupOfFields; REG and unknown codes
		/// try the external table and then fall back to BaseParameter.
		/// </summary>
		public static IParameter BuildParameter(XmlNode Attr)
		{
			IParameter param = null;

			if (Attr.Attributes == null) return null;

			if (Attr.Attributes.Count == 0) return null;

			if (Attr.Attributes["TYPE"] == null) return null;

			string type_name = Attr.Attributes["TYPE"].Value.ToUpper();

			if (type_name == "STR")
				param = new BaseParameter();
			else if (type_name == "TXT")
				param = new BaseParameter();
			else if (type_name == "NUM")
                param = new NumericInput();
			else if (type_name == "DATETIME")
                param = new DateInput();
			else if (type_name == "BOOL")
                param = new BooleanInput();
			else if (type_name == "FILE")
				param = new FileInput();
			else if (type_name == "DIR")
				param = new DirectoryInput();
			else if (type_name == "COLOR")
				param = new ColorInput();
			else if (type_name == "IPADDR")
				param = new IPAddrInput();
			else if (type_name == "REG")
				param = null;
			else if (type_name == "BMP")
				param = new BitmapInput();
			else if (type_name == "ENUM")
				param = new EnumInput();
			else if (type_name == "GRP")
				param = new GroupOfFields();

			if (param == null)
			{
				param = BuildExternalParameter(type_name);
				if (param == null)
				{
					param = new BaseParameter();
				}
			}

			// The real configuration happens in the XmlDefinition setter, which for a group builds
			// its children through this same method.
			param.XmlDefinition = Attr;

			return param;
		}
		/// <summary>
		/// TypeName must not be null. Codes with no built-in filter fall through to the external
		/// table, so the result can still be null.
		/// </summary>
		public static IFilter GetFilter(string TypeName)
		{
			IFilter filter = null;
			string type_name = TypeName.ToUpper();

			if (type_name == "TXT")
				filter = new BaseFilter(DataToolTypes.CMN_String);
			else if  (type_name == "STR")
				filter = new BaseFilter(DataToolTypes.CMN_String);
			else if (type_name == "NUM")
				filter = new NumericFilter(DataToolTypes.CMN_Numeric);
			else if (type_name == "DATETIME")
				filter = new DateFilter(DataToolTypes.CMN_DateTime);
			else if (type_name == "BOOL")
				filter = new BooleanFilter(DataToolTypes.CMN_Boolean);
			else if (type_name == "FILE")
				filter = new BaseFilter(DataToolTypes.CMN_File);
			else if (type_name == "DIR")
				filter = new BaseFilter(DataToolTypes.CMN_Directory);
			else if (type_name == "COLOR")
				filter = null;
			else if (type_name == "IPADDR")
				filter = null;
			else if (type_name == "REG")
				filter = null;
			else if (type_name == "BMP")
				filter = new BaseFilter(DataToolTypes.CMN_Bitmap);
			else if (type_name == "ENUM")
				filter = new EnumFilter(DataToolTypes.CMN_Enumerate);
			else if (type_name == "GRP")
				filter = null;
			else if (type_name == "ITEM")
				filter = null;
			else if (type_name == "FOLDER")
				filter = null;
			else
				filter = null;

			if (filter == null)
			{
				filter = ParametersManager.GetExternalFilter(type_name);
			}

			return filter;
		}        
		/// <summary>
		/// Text-like codes get a culture-aware Comparer using the application's current culture;
		/// other unmatched codes try the external table and may return null.
		/// </summary>
		public static IComparer GetSorter(string TypeName)
		{
			IComparer comp = null;
			string type_name = TypeName.ToUpper();

			if  (type_name == "TXT")
				comp = new Comparer(System.Windows.Forms.Application.CurrentCulture);
			else if  (type_name == "STR")
				comp = new Comparer(System.Windows.Forms.Application.CurrentCulture);
			else if (type_name == "NUM")
				comp = new NumericSorter();
			else if (type_name == "DATETIME")
				comp = new DateSorter();
			else if (type_name == "BOOL")
				comp = new Comparer(System.Windows.Forms.Application.CurrentCulture);
			else if (type_name == "FILE")
				comp = new Comparer(System.Windows.Forms.Application.CurrentCulture);
			else if (type_name == "DIR")
				comp = new Comparer(System.Windows.Forms.Application.CurrentCulture);
			else if (type_name == "COLOR")
				comp = null;
			else if (type_name == "IPADDR")
				comp = null;
			else if (type_name == "REG")
				comp = null;
			else if (type_name == "BMP")
                comp = new Comparer(System.Windows.Forms.Application.CurrentCulture);
			else if (type_name == "ENUM")
				comp = null;
			else
				comp = null;

			if (comp == null)
			{
				comp = ParametersManager.GetExternalSorter(type_name);
			}

			return comp;
		}
		/// <summary>
		/// A node without TYPE yields an empty code, which matches no built-in manager and goes to
		/// the external lookup; null is returned when nothing matches.
		/// </summary>
		public static IPlottingServices GetPlottingServices(XmlNode attr_def)
			{
			IPlottingServices ps = null;
			string type_name = "";

			if (attr_def.Attributes["TYPE"] != null)
			{
				type_name = attr_def.Attributes["TYPE"].Value.ToUpper();
				}

			if (type_name == "NUM")
				{
				ps = NumericPlotter;
				}
			else if (type_name == "DATETIME")
				{
				ps = DatePlotter;
				}
			else if (type_name == "ENUM")
			{
				ps = new EnumPlottingManager(attr_def);
			}

			if (ps == null)
			{
				ps = ParametersManager.GetExternalPlottingSvc(type_name);
			}
			return ps;
		}
		/// <summary>
		/// Returns null when the node has no children or no ATTRIBUTE children, otherwise an array
		/// trimmed to the ATTRIBUTE count; an ATTRIBUTE without TYPE leaves a null entry.
		/// </summary>
		public static IParameter[] BuildAllParameters(XmlNode Item)
		{
			int i = 0;
			IParameter[] list = null;

			i = 0;
			if ( Item.ChildNodes.Count > 0)
			{
				list = new IParameter[Item.ChildNodes.Count];
				foreach(XmlNode Attr in Item.ChildNodes)
				{
					if (Attr.Name != "ATTRIBUTE")
					{
						continue;
					}

					list[i] = BuildParameter(Attr);						

					i++;
				}
				if (i == 0) 
				{
					list = null;
				}
				else
				{
					Array.Resize(ref list, i);
				}
			}
			return list;
		}

		/// <summary>
		/// Parses "key=value" pairs separated by commas into a Hashtable, e.g. "a=1,b=2" gives a to
		/// "1" and b to "2"; an entry without exactly one '=' such as "x" or "a=b=c" is dropped.
		/// Keys keep their case, and a previous options object that is IDisposable is disposed
		/// first.
		/// </summary>
		public static void SetParameterOptions(IParameter Param, string options)
		{
			string[] optionsArr;
			string[] values;
			char[] separator;
			Hashtable table;

			separator = new char[1];
			separator[0] = ',';
			optionsArr = options.Split(separator);

			IDisposable oldOptions = Param.Options as IDisposable;
			if (oldOptions != null) oldOptions.Dispose();
			table = new Hashtable();
			for(int i = 0; i < optionsArr.Length; i++)
			{
				string s = optionsArr[i];
						
				separator[0] = '=';
				values = s.Split(separator);
				if (values.Length == 2)
				{
					table[values[0]] = values[1];
				}
			}
			Param.Options = table;
		}
		/// <summary>
		/// Load failures are reported in a message box and skipped. A later file with the same name
		/// replaces the earlier entry, but the counter still counts every successful load.
		/// </summary>
		public static void LoadExternalTypes(ArrayList Path)
		{
			Assembly assem = null;
			
			if (Path != null && Path.Count > 0)
            {
				foreach(string path in Path)
				{
					string[] files = Directory.GetFiles(path, "*.dll");

					foreach (string fileName in files)
					{
						try 
						{
							assem = Assembly.LoadFrom(fileName);
						}
						catch (Exception)
						{
							MessageBox.Show("Failed to load assembly " + fileName);
							continue;
						}
						{
							string typeName;
							FileInfo fi = new FileInfo(fileName);
							if (ExternalTypes == null) ExternalTypes = new Hashtable();
							typeName = fi.Name.ToUpper();
							// Drops the last four characters, the ".DLL" extension.
							typeName = typeName.Substring(0, typeName.Length - 4);
							ExternalTypes[typeName] = assem;
							NumberOfExternalTypes++;
						}
					}
				}
			}
		}
		/// <summary>
		/// Each parameter, groups included, takes the value stored under its name, or null if
		/// absent. A group's own value is set first, split across its children, and then each child
		/// is overwritten from its own key.
		/// </summary>
		public static void RestoreParameterValue(IParameter[] Parameters, Hashtable cfg)
		{
			for(int i = 0; i < Parameters.Length; i++)
			{
				IParameter p = Parameters[i];

				p.Value = (string)cfg[p.Name];
				if (p.Type == DataToolTypes.CMN_Group)
				{
					RestoreParameterValue(((GroupOfFields)p).Parameters, cfg);
				}
			}
		}
		/// <summary>
		/// A group stores its joined value under its own name and each child under its name as
		/// well; a name repeated anywhere in the tree keeps the last value written.
		/// </summary>
		public static void BackupParameterValue(IParameter[] Parameters, Hashtable cfg)
		{
			for(int i = 0; i < Parameters.Length; i++)
			{
				IParameter p = Parameters[i];

				cfg[p.Name] = p.Value;
				if (p.Type == DataToolTypes.CMN_Group)
				{
					BackupParameterValue(((GroupOfFields)p).Parameters, cfg);
				}
			}
		}
	}
}
