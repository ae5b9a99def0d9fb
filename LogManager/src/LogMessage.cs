/*
 * Defines the message records a log display shows. Every constructor stores the severity and text,
 * stamps the local capture time and clears the display flag; some also take an ID from a checked
 * XML node and a help text. Subclasses fix the severity for errors, warnings, infos, questions and
 * confirmations and pass their arguments to the matching base constructor, so the constructor
 * chosen decides whether colours are set. Questions take their help from the parameter's hint.
 * ErrorLevel() turns the severity into a three-letter code for display.
 */
using System;
using Parameters;
using System.Xml;
using System.Drawing;

namespace LogManager
{
    /// <summary>
    /// massage container for the LogManager displaying
    /// </summary>
    public class LogMessage
    {
        /// <summary>
        /// capture date/time of the messages
        /// </summary>
        public ValueType CaptureDate;

        /// <summary>
        /// level (error,info,warning,...)
        /// </summary>
        public ErrorLevel Level;

        /// <summary>
        /// displayed text
        /// </summary>
        public String Text;

        /// <summary>
        /// additional help text
        /// </summary>
        public String Help;

        /// <summary>
        /// ID of associated XML object being checked
        /// </summary>
        public String ItemID;

        
        /// <summary>
        /// action association
        /// </summary>
        public String ActionName;

        /// <summary>
        /// reporting object
        /// </summary>
        public String LoggedBy;

        /// <summary>
        /// No constructor here sets Answer, so it stays null until assigned from outside.
        /// </summary>
        public String Answer;

        /// <summary>
        /// Only the four-argument constructor sets the colours, to black on white; the other
        /// constructors leave both at default(Color), which is Color.Empty.
        /// </summary>
        public Color ForeColor;

        public Color BackColor;

        /// <summary>
        /// No constructor here sets ConsoleOutput, so it stays null until assigned.
        /// </summary>
        public String ConsoleOutput;

        /// <summary>
        /// parameter association
        /// </summary>
        public IParameter Parameter;

        /// <summary>
        /// Every constructor starts this at false, so a new message counts as not yet shown.
        /// </summary>
        public bool Displayed;

        /// <summary>
        /// message with information
        /// </summary>
        /// <param name="l">severity level</param>
        /// <param name="Text">message</param>
        public LogMessage(ErrorLevel l, String Text)
        {
            Level = l;
            // A null text stays null; it is not replaced by an empty string.
            if (Text != null)
            {
                this.Text = Text.Substring(0);
            }
            else
            {
                this.Text = null;
            }
            Displayed = false;
            Help = null;
            LoggedBy = null;
            ActionName = null;
            // DateTime.Now gives local time, not UTC.
            // CaptureDate is typed ValueType, so the DateTime is boxed here, and readers must cast
            // it back to DateTime.
            CaptureDate = DateTime.Now;
            ItemID = null;
        }

        /// <summary>
        /// Same as the two-argument constructor, plus the ID of the checked node; the colours also
        /// stay at default(Color).
        /// </summary>
        public LogMessage(ErrorLevel l, String Text, XmlNode Item)
        {
            Level = l;
            if (Text != null)
            {
                this.Text = Text.Substring(0);
            }
            else
            {
                this.Text = null;
            }


            Displayed = false;
            Help = null;
            LoggedBy = null;
            ActionName = null;
            CaptureDate = DateTime.Now;
            ItemID = null;
            // Item is optional; when it is null or has no ID attribute, ItemID stays null.
            // Attributes is null for node kinds other than elements, so Item is expected to be an
            // element.
            if (Item != null)
            {
                if (Item.Attributes["ID"] != null)
                {
                    // For example, the node <Item ID="A1"/> gives ItemID "A1".
                    ItemID = Item.Attributes["ID"].Value.Substring(0);
                }
            }
        }


        public LogMessage(ErrorLevel l, String Text, XmlNode Item, String Help)
        {
            Level = l;
            if (Text != null)
            {
                this.Text = Text.Substring(0);
            }
            else
            {
                this.Text = null;
            }

            // This is the only constructor that sets colours, so messages built by any other
            // constructor keep Color.Empty.
            ForeColor = Color.Black;
            BackColor = Color.White;
           
            LoggedBy = null;
            ActionName = null;
            CaptureDate = DateTime.Now;
            ItemID = null;
            Displayed = false;
            if (Item != null)
            {
                if (Item.Attributes["ID"] != null)
                {
                    ItemID = Item.Attributes["ID"].Value.Substring(0);
                }
            }
            this.Help = null;
            // Help is taken only when it is given; a null argument leaves Help null.
            if (Help != null)
            {
                this.Help = Help.Substring(0);
            }
            else
            {
                this.Help = null;
            }
        }


        /// <summary>
        /// return the error level as text
        /// </summary>
        /// <returns>the error level as text</returns>
        public String ErrorLevel()
        {
            // Maps the severity to a fixed three-letter tag; for example, Warning gives "WAR" and
            // Confirmation gives "ACK".
            switch (Level)
            {
                // The enum is written with its namespace because, inside this class, ErrorLevel
                // also names this method.
                case LogManager.ErrorLevel.Error:
                    return "ERR";
                case LogManager.ErrorLevel.Warning:
                    return "WAR";

                case LogManager.ErrorLevel.Info:
                    return "INF";

                case LogManager.ErrorLevel.Question:
                    return "ASK";

                case LogManager.ErrorLevel.Confirmation:
                    return "ACK";

                // Any level not listed above yields "---".
                default:
                    return "---";
            }
        }
    }



    /// <summary>
    /// message container for LogManager
    /// </summary>
    public class ErrorMessage : LogMessage
    {

        /// <summary>
        /// Uses the two-argument base constructor, so the message has no item ID, no help and
        /// default colours.
        /// </summary>
        public ErrorMessage(String Text)
            : base(LogManager.ErrorLevel.Error, Text)
        { }

        /// <summary>
        /// message with information
        /// </summary>
        /// <param name="Text">error display text</param>
        /// <param name="Item">XML item node</param>
        public ErrorMessage(String Text, XmlNode Item)
            : base(LogManager.ErrorLevel.Error, Text, Item)
        {
        }


        /// <summary>
        /// message with information
        /// </summary>
        /// <param name="Text">error display text</param>
        /// <param name="Item">XML item node</param>
        /// <param name="Help">help text</param>
        public ErrorMessage(String Text, XmlNode Item, String Help)
            : base(LogManager.ErrorLevel.Error, Text, Item, Help)
        { }
    }




    /// <summary>
    /// message container for LogManager
    /// </summary>
    public class WarningMessage : LogMessage
    {

        /// <summary>
        /// Uses the two-argument base constructor, so the message has no item ID, no help and
        /// default colours.
        /// </summary>
        public WarningMessage(String Text)
            : base(LogManager.ErrorLevel.Warning, Text)
        { }

        /// <summary>
        /// message with information
        /// </summary>
        /// <param name="Text">warning display text</param>
        /// <param name="Item">XML item node</param>
        public WarningMessage(String Text, XmlNode Item)
            : base(LogManager.ErrorLevel.Warning, Text, Item)
        {
        }

        /// <summary>
        /// message with information
        /// </summary>
        /// <param name="Text">warning display text</param>
        /// <param name="Item">XML item node</param>
        /// <param name="Help">help text</param>
        public WarningMessage(String Text, XmlNode Item, String Help)
            : base(LogManager.ErrorLevel.Warning, Text, Item, Help)
        {
        }

    }



    /// <summary>
    /// message container for LogManager
    /// </summary>
    public class InfoMessage : LogMessage
    {

        /// <summary>
        /// Uses the two-argument base constructor, so the message has no item ID, no help and
        /// default colours.
        /// </summary>
        public InfoMessage(String Text)
            : base(LogManager.ErrorLevel.Info, Text)
        { }

        /// <summary>
        /// message with information
        /// </summary>
        /// <param name="Text">info display text</param>
        /// <param name="Item">XML item node</param>
        public InfoMessage(String Text, XmlNode Item)
            : base(LogManager.ErrorLevel.Info, Text, Item)
        {
        }

        /// <summary>
        /// message with information
        /// </summary>
        /// <param name="Text">info display text</param>
        /// <param name="Item">XML item node</param>
        /// <param name="Help">help text</param>
        public InfoMessage(String Text, XmlNode Item, String Help)
            : base(LogManager.ErrorLevel.Info, Text, Item, Help)
        {
        }


    }

    /// <summary>
    /// message container for LogManager,
    /// the display must prompt the user
    /// for further information
    /// </summary>
    public class Question : LogMessage
    {

        /// <summary>
        /// create a question
        /// </summary>
        /// <param name="Text">text</param>
        /// <param name="Param">parameter to be associated with an object</param>
        public Question(String Text, IParameter Param)
            : base(LogManager.ErrorLevel.Question, Text)
        {
            // The base constructor left Help null; it is replaced by the parameter's hint only
            // when a parameter is given.
            if (Param != null)
            {
                Help = Param.Hint;
            }
            // Parameter is stored even when it is null, so code that reads a Question must check
            // it before use.
            Parameter = Param;
        }

    }

    /// <summary>
    /// message container for LogManager,
    /// the display must prompt the user
    /// for a Y/N confirmation
    /// </summary>
    public class Confirmation : LogMessage
    {

        /// <summary>
        /// create a confirmation
        /// </summary>
        /// <param name="Text">text</param>
        public Confirmation(String Text)
            : base(LogManager.ErrorLevel.Confirmation, Text)
        {
        }

        /// <summary>
        /// create a confirmation
        /// </summary>
        /// <param name="Text">text</param>
        /// <param name="Help">help</param>
        public Confirmation(String Text, String Help)
            : base(LogManager.ErrorLevel.Confirmation, Text, null, Help)
        {
        }
    }
}
