/*
 * Holds a project's path and baseline name as public strings, plus an untyped ArrayList of data
 * models that the constructor leaves unset.
 */
using Microsoft.VisualC;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;

namespace ToolInterfaces
{
	public class ProjectHandler
	{
		public string Path;
		public string BaselineName;
		public System.Collections.ArrayList DataModels;

		public ProjectHandler(string p, string b)
		{
			this.Path = p;
			this.BaselineName = b;
			// DataModels starts as null, not as an empty list, so code must assign a list to it
			// before adding items or enumerating it.
			this.DataModels = null;
		}
	}
}
