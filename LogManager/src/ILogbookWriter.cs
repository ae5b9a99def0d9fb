using System;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Parameters;

namespace LogManager
{
	/// <summary>
	///  Description of ILogbookWriter.
	/// </summary>
	public interface ILogbookWriter
	{
		/// <summary>
		/// No dialog mode, all answers are done automatically. The parameter list is scanned
		/// to find answers to questions (parameter name starts with !&gt;), the first one is used.
		/// </summary>
		/// <param name="active"></param>
		void SetQuietMode([MarshalAs(UnmanagedType.U1)] bool active);

		/// <summary>
		/// Write an info message
		/// </summary>
		/// <param name="Text">message text</param>
		void WriteInfo(String Text);

		/// <summary>
		/// Write an info message
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		void WriteInfo(String Text, XmlNode Item);

        /// <summary>
        /// Write an info message
        /// </summary>
        /// <param name="Text">message text</param>
        /// <param name="Item">a reference to an xml element describing the context</param>
        /// <param name="Help">help or addtionnal info</param>
        void WriteInfo(string Text, XmlNode Item, string Help);

		/// <summary>
		/// Write an info message
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtionnal info</param>
		/// <param name="fc">Message foreground color</param>
		void WriteInfo(String Text, XmlNode Item, String Help, Color fc);

		/// <summary>
		/// Write an info message
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtionnal info</param>
		/// <param name="fc">Message foreground color</param>
		/// <param name="bc">Message background color</param>
		void WriteInfo(String Text, XmlNode Item, String Help, Color fc, Color bc);

		/// <summary>
		/// Write a warning message
		/// </summary>
		/// <param name="Text">message text</param>
		void WriteWarning(String Text);

		/// <summary>
		/// Write a warning  message
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		void WriteWarning(String Text, XmlNode Item);

		/// <summary>
		/// Write a warning message
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtionnal info</param>
		void WriteWarning(String Text, XmlNode Item, String Help);
        
        /// <summary>
		/// Write a warning message
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtionnal info</param>
		/// <param name="fc">Message foreground color</param>
		void WriteWarning(String Text, XmlNode Item, String Help, Color fc);

		/// <summary>
		/// Write a warning message
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtionnal info</param>
		/// <param name="fc">Message foreground color</param>
		/// <param name="bc">Message background color</param>
		void WriteWarning(String Text, XmlNode Item, String Help, Color fc, Color bc);

		/// <summary>
		/// Write an error message
		/// </summary>
		/// <param name="Text">message text</param>
		void WriteError(String Text);

		/// <summary>
		/// Write an error message
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		void WriteError(String Text, XmlNode Item);

		/// <summary>
		/// Write an error message
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtionnal info</param>
		void WriteError(String Text, XmlNode Item, String Help);

		/// <summary>
		/// Write an error message
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtionnal info</param>
		/// <param name="fc">Message foreground color</param>
		void WriteError(String Text, XmlNode Item, String Help, Color fc);

		/// <summary>
		/// Write an error message
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtionnal info</param>
		/// <param name="fc">Message foreground color</param>
		/// <param name="bc">Message background color</param>
		void WriteError(String Text, XmlNode Item, String Help, Color fc, Color bc);

		/// <summary>
		/// Write an info message AND display an info box
		/// </summary>
		/// <param name="Text">message text</param>
		void ShowInfo(String Text);

		/// <summary>
		/// Write an info message AND display an info box
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		void ShowInfo(String Text, XmlNode Item);

		/// <summary>
		/// Write an info message AND display an info box
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtionnal info</param>
		void ShowInfo(String Text, XmlNode Item, String Help);

		/// <summary>
		/// Write an info message AND display an info box
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtionnal info</param>
		/// <param name="fc">colour of foreground</param>
		void ShowInfo(String Text, XmlNode Item, String Help, Color fc);

		/// <summary>
		/// Write an info message AND display an info box
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtionnal info</param>
		/// <param name="fc">colour of foreground</param>
		/// <param name="bc">colour of background</param>
		void ShowInfo(String Text, XmlNode Item, String Help, Color fc, Color bc);

		/// <summary>
		/// Write a warning message AND display a warning message box
		/// </summary>
		/// <param name="Text">message text</param>
		void ShowWarning(String Text);

		/// <summary>
		/// Write a warning message AND display a warning message box
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		void ShowWarning(String Text, XmlNode Item);

		/// <summary>
		/// Write a warning message AND display a warning message box
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtional info</param>
		void ShowWarning(String Text, XmlNode Item, String Help);
		/// <summary>
		/// Write a warning message AND display a warning message box
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtional info</param>
		/// <param name="fc">colour of foreground</param>
		void ShowWarning(String Text, XmlNode Item, String Help, Color fc);

		/// <summary>
		/// Write a warning message AND display a warning message box
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtional info</param>
		/// <param name="fc">colour of foreground</param>
		/// <param name="bc">colour of background</param>
		void ShowWarning(String Text, XmlNode Item, String Help, Color fc, Color bc);

		/// <summary>
		/// Write an error message AND display an error message box
		/// </summary>
		/// <param name="Text">message text</param>
		void ShowError(String Text);

		/// <summary>
		/// Write an error message AND display an error message box
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		void ShowError(String Text, XmlNode Item);

		/// <summary>
		/// Write an error message AND display an error message box
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtionnal info</param>
		void ShowError(String Text, XmlNode Item, String Help);

		/// <summary>
		/// Write an error message AND display an error message box
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtionnal info</param>
		/// <param name="fc">colour of foreground</param>
		void ShowError(String Text, XmlNode Item, String Help, Color fc);

		/// <summary>
		/// Write an error message AND display an error message box
		/// </summary>
		/// <param name="Text">message text</param>
		/// <param name="Item">a reference to an xml element describing the context</param>
		/// <param name="Help">help or addtionnal info</param>
		/// <param name="fc">colour of foreground</param>
		/// <param name="bc">colour of background</param>
		void ShowError(String Text, XmlNode Item, String Help, Color fc, Color bc);

        /// <summary>
        /// Display a custom dialog box, colour code applies to the box
        /// </summary>
        /// <param name="Question">a question to be asked</param>
        /// <param name="Param">A parameters table describing the questions and possible answers</param>
        /// <returns>The dialog result (Cancel, Ok, Yes, No...)</returns>
        DialogResult Query(String Question, IParameter Param);

		/// <summary>
		/// Display a confirmation box, colour code applies to the box
		/// </summary>
		/// <param name="Question">the question to be asked</param>
		/// <returns>The user asnswer, Yes or No</returns>
		DialogResult Confirm(String Question);

		/// <summary>
		/// Display a custom dialog box, colour code applies to the box
		/// </summary>
		/// <param name="Question">the question to be asked</param>
		/// <param name="Help">Some help or addtionnal indications</param>
		/// <returns>The user asnswer, Yes or No</returns>
		DialogResult Confirm(String Question, String Help);

		/// <summary>
		/// Turns autoreply on. Each time a message is intended to be displayed it is added
		/// to the list of messages to be replayed
		/// </summary>
		void StartAutoReply();

		/// <summary>
		/// Turn autoreply off
		/// </summary>
		void StopAutoReply();
	}
}
