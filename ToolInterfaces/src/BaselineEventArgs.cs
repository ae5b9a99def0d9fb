/*
 * Bundles a BaselineEventType value with an XmlNode; the constructor sets both, and both remain
 * public, writable fields afterward.
 */
using Microsoft.VisualC;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;
using System.Xml;

namespace ToolInterfaces
{
	public class BaselineEventArgs
	{
		public BaselineEventType Type;
		public XmlNode Item;

		/// <summary>
		/// Both arguments are stored as given, with no null check, so Item may be null.
		/// </summary>
		public BaselineEventArgs(BaselineEventType t, XmlNode n)
		{
			this.Type = t;
			this.Item = n;
		}
	}
}
