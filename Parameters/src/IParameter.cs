/*
 * Declares the contract for a cloneable, named, typed parameter whose value is held as a string.
 * It includes change notification and Windows Forms controls for editing and labelling. It also
 * has hooks for drawing, text conversion and XML handling. SaveValueInItem and
 * RestoreValueFromItem move the value to and from an XML node.
 */
namespace Parameters
{
	using System;
	using System.Windows.Forms;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Xml;
    
	/// <summary>
	/// Maps a string value to another string, the shape of TextHandler.
	/// </summary>
	public delegate string StringHandler(string val);
	public delegate void XmlHandler(XmlNode node);
	/// <summary>
	/// Raised through the ValueChanged event of a parameter.
	/// </summary>
	public delegate void ParameterValueChangedEventHandler(object sender, ParameterValueChangedEventArgs args);

    public interface IParameter : System.ICloneable
	{
		event ParameterValueChangedEventHandler ValueChanged;

		Hashtable Options { get; set; }
		XmlNode XmlDefinition { get; set; }
		string Name { get; set; }
		string TypeName { get; }
		string Description { get; set; }
		string Hint { get; set; }
		DataToolTypes Type { get; }
		string Value { get; set; }
		bool IsMandatory { get; set; }
		bool IsUndefined { get; }
		bool HasChanged { get; }
		object UserSettings { get; set; }
		bool DisplayOnly { get; set; }
		ToolTip Tip { get; set; }
		ContextMenuStrip ContextMenu { get; }
        Control FormControl { get; }
		BitmapHandler DrawHandler { get; }
		StringHandler TextHandler { get; }
		XmlHandler XmlNodeHandler { get; }

		string BuildHTMLString();
		Control BuildLabel(string TypeFace, FontStyle Style, ushort Size);

        void SaveValueInItem(XmlNode item);
		void RestoreValueFromItem(XmlNode item);
	}
}
