/*
 * Records info, warning and error messages in a shared logbook. The Show family can also display
 * them in a message box unless quiet mode is on. Every Write and Show overload builds the matching
 * message, fills in the optional item, help text and colors, then passes it to Save, which stamps
 * the current Author and ActionName before adding it to LogBook. Query and Confirm first ask a
 * static answering machine for a stored reply when auto-reply is active, open a modal QueryBox
 * otherwise, and log the settled answer. The answering machine is shared by all writers, so
 * SetAutoReply must run before any instance's StartAutoReply can take effect.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using Parameters;

namespace LogManager {
    ////////////////////////////////////
    ////////////////////////////////   
    /// 
    /// class LogbookWriter
    ///

    public class LogbookWriter : ILogbookWriter {

        /// <summary>
        /// Starts interactive: message boxes are shown, stored replies are not consulted and
        /// nothing is echoed to the console.
        /// </summary>
        public LogbookWriter()
        {
            Quiet = false;
            UseAutoReply = false;
            OutputToConsole = false;
        }

        /// <summary>
        /// When true, Show calls still log their messages but mark them as not displayed and skip
        /// the message box.
        /// </summary>
        private bool Quiet;

        public virtual void SetQuietMode(bool active)
        {
            Quiet = active;
        }

        /// <summary>
        /// Shared by all Show overloads: it records whether the user saw the message, logs it
        /// through Save, then shows a modal box. Displayed is set before Save, so the logbook entry
        /// reflects whether a box was shown.
        /// </summary>
        private void Ack(LogMessage m)
        {
            m.Displayed = !Quiet;
            Save(m);

            if (!Quiet) {
                MessageBoxIcon micon;
                // Error maps to the Hand icon, and any level other than these three gets no icon.
                switch (m.Level) {
                    case ErrorLevel.Error:
                        micon = MessageBoxIcon.Hand;
                        break;
                    case ErrorLevel.Warning:
                        micon = MessageBoxIcon.Warning;
                        break;
                    case ErrorLevel.Info:
                        micon = MessageBoxIcon.Information;
                        break;
                    default:
                        micon = MessageBoxIcon.None;
                        break;
                }
                // The caption is LoggedBy, which Save has just set to Author, so the box names the
                // writer that logged it.
                MessageBox.Show(m.Text, m.LoggedBy, MessageBoxButtons.OK, micon);
            }
            if (OutputToConsole) {
                Console.WriteLine(LogBook.FormatMessageForDisk(m));
            }
        }

        /// <summary>
        /// This is the single logging path for Write and Show messages. Author and ActionName are
        /// read at the moment of saving, so later changes to them leave earlier entries as they
        /// were.
        /// </summary>
        private void Save(LogMessage m)
        {
            m.LoggedBy = Author;
            m.ActionName = ActionName;
            LogBook.Add(m);
            if (OutputToConsole) {
                Console.WriteLine(LogBook.FormatMessageForDisk(m));
            }
        }

        //-- write methods
        public virtual void WriteInfo(string Text)
        {
            // The Write overloads only log and never show a box, whatever the quiet mode.
            InfoMessage m = new InfoMessage(Text);
            Save(m);
        }

        public virtual void WriteInfo(string Text, XmlNode Item)
        {
            InfoMessage m = new InfoMessage(Text, Item);
            Save(m);
        }

        public virtual void WriteInfo(string Text, XmlNode Item, string Help)
        {
            InfoMessage m = new InfoMessage(Text, Item, Help);
            Save(m);
        }

        /// <summary>
        /// Only the foreground color is set here; the background keeps whatever the message
        /// constructor gave it.
        /// </summary>
        public virtual void WriteInfo(string Text, XmlNode Item, string Help, Color fc)
        {
            InfoMessage m = new InfoMessage(Text, Item, Help);
            m.ForeColor = fc;
            Save(m);
        }

        public virtual void WriteInfo(string Text, XmlNode Item, string Help, Color fc, Color bc)
        {
            InfoMessage m = new InfoMessage(Text, Item, Help);
            m.ForeColor = fc;
            m.BackColor = bc;
            Save(m);
        }

        public virtual void WriteWarning(string Text)
        {
            WarningMessage m = new WarningMessage(Text);
            Save(m);
        }

        public virtual void WriteWarning(string Text, XmlNode Item)
        {
            WarningMessage m = new WarningMessage(Text, Item);
            Save(m);
        }

        public virtual void WriteWarning(string Text, XmlNode Item, string Help)
        {
            WarningMessage m = new WarningMessage(Text, Item, Help);
            Save(m);
        }

        public virtual void WriteWarning(string Text, XmlNode Item, string Help, Color fc)
        {
            WarningMessage m = new WarningMessage(Text, Item, Help);
            m.ForeColor = fc;
            Save(m);
        }

        public virtual void WriteWarning(string Text, XmlNode Item, string Help, Color fc, Color bc)
        {
            WarningMessage m = new WarningMessage(Text, Item, Help);
            m.ForeColor = fc;
            m.BackColor = bc;
            Save(m);
        }

        public virtual void WriteError(string Text)
        {
            ErrorMessage m = new ErrorMessage(Text);
            Save(m);
        }

        public virtual void WriteError(string Text, XmlNode Item)
        {
            ErrorMessage m = new ErrorMessage(Text, Item);
            Save(m);
        }

        public virtual void WriteError(string Text, XmlNode Item, string Help)
        {
            ErrorMessage m = new ErrorMessage(Text, Item, Help);
            Save(m);
        }

        public virtual void WriteError(string Text, XmlNode Item, string Help, Color fc)
        {
            ErrorMessage m = new ErrorMessage(Text, Item, Help);
            m.ForeColor = fc;
            Save(m);
        }

        public virtual void WriteError(string Text, XmlNode Item, string Help, Color fc, Color bc)
        {
            ErrorMessage m = new ErrorMessage(Text, Item, Help);
            m.ForeColor = fc;
            m.BackColor = bc;
            Save(m);
        }

        //-- show methods
        public virtual void ShowInfo(string Text)
        {
            // The Show overloads log just like the Write ones, but they go through Ack, so the
            // message is also displayed unless quiet mode is on.
            InfoMessage m = new InfoMessage(Text);
            Ack(m);
        }

        public virtual void ShowInfo(string Text, XmlNode Item)
        {
            InfoMessage m = new InfoMessage(Text, Item);
            Ack(m);
        }

        public virtual void ShowInfo(string Text, XmlNode Item, string Help)
        {
            InfoMessage m = new InfoMessage(Text, Item, Help);
            Ack(m);
        }

        public virtual void ShowInfo(string Text, XmlNode Item, string Help, Color fc)
        {
            InfoMessage m = new InfoMessage(Text, Item, Help);
            m.ForeColor = fc;
            Ack(m);
        }

        public virtual void ShowInfo(string Text, XmlNode Item, string Help, Color fc, Color bc)
        {
            InfoMessage m = new InfoMessage(Text, Item, Help);
            m.ForeColor = fc;
            m.BackColor = bc;
            Ack(m);
        }

        public virtual void ShowWarning(string Text)
        {
            WarningMessage m = new WarningMessage(Text);
            Ack(m);
        }

        public virtual void ShowWarning(string Text, XmlNode Item)
        {
            WarningMessage m = new WarningMessage(Text, Item);
            Ack(m);
        }

        public virtual void ShowWarning(string Text, XmlNode Item, string Help)
        {
            WarningMessage m = new WarningMessage(Text, Item, Help);
            Ack(m);
        }

        public virtual void ShowWarning(string Text, XmlNode Item, string Help, Color fc)
        {
            WarningMessage m = new WarningMessage(Text, Item, Help);
            m.ForeColor = fc;
            Ack(m);
        }

        public virtual void ShowWarning(string Text, XmlNode Item, string Help, Color fc, Color bc)
        {
            WarningMessage m = new WarningMessage(Text, Item, Help);
            m.ForeColor = fc;
            m.BackColor = bc;
            Ack(m);
        }

        public virtual void ShowError(string Text)
        {
            ErrorMessage m = new ErrorMessage(Text);
            Ack(m);
        }

        public virtual void ShowError(string Text, XmlNode Item)
        {
            ErrorMessage m = new ErrorMessage(Text, Item);
            Ack(m);
        }

        public virtual void ShowError(string Text, XmlNode Item, string Help)
        {
            ErrorMessage m = new ErrorMessage(Text, Item, Help);
            Ack(m);
        }

        public virtual void ShowError(string Text, XmlNode Item, string Help, Color fc)
        {
            ErrorMessage m = new ErrorMessage(Text, Item, Help);
            m.ForeColor = fc;
            Ack(m);
        }

        public virtual void ShowError(string Text, XmlNode Item, string Help, Color fc, Color bc)
        {
            ErrorMessage m = new ErrorMessage(Text, Item, Help);
            m.ForeColor = fc;
            m.BackColor = bc;
            Ack(m);
        }

        /// <summary>
        /// This field is static, so one answering machine serves every LogbookWriter, while
        /// UseAutoReply is per instance and decides whether this writer consults it.
        /// </summary>
        private static AnsweringMachine AutoReply = null;
        private bool UseAutoReply;

        public virtual DialogResult Query(String Question, IParameter Param)
        {
            // A stored reply is written straight into Param.Value and reported as OK without any
            // dialog.
            Question m = new Question(Question, Param);
            m.LoggedBy = Author;
            m.ActionName = ActionName;
            string Reply = null;
            if (UseAutoReply) {
                // A null answer means no stored reply, which falls through to the interactive
                // dialog.
                Reply = AutoReply.Answer(m);
            }
            DialogResult Result;
            if (Reply != null) {
                m.Answer = Reply;
                Param.Value = Reply;
                Result = DialogResult.OK;
            } else {
                QueryBox qb = new QueryBox(m, UseAutoReply);
                m.Displayed = true;

                Result = qb.ShowDialog();
                // Cancel logs the literal answer CANCELLED and returns Cancel. Any other result
                // logs the value now held in the parameter.
                if (Result == DialogResult.Cancel) {
                    m.Answer = "CANCELLED";
                } else {
                    m.Answer = m.Parameter.Value;
                    // A Yes result stores this answer in the answering machine and is then turned
                    // into OK, so Query only ever returns OK or Cancel.
                    if (Result == DialogResult.Yes) {
                        AutoReply.AddAnswer(m);
                    }
                    Result = DialogResult.OK;
                }
            }
            // The entry is logged only after the answer is settled, whether automatic or
            // interactive. Unlike Save, this path does not echo to the console.
            LogBook.Add(m);
            return Result;
        }

        public virtual DialogResult Confirm(String Question)
        {
            // With no help text, null is passed as Help.
            return Confirm(Question, null);
        }

        public virtual DialogResult Confirm(String Question, string Help)
        {
            Confirmation m = new Confirmation(Question, Help);
            m.LoggedBy = Author;
            m.ActionName = ActionName;
            string Reply = null;
            if (UseAutoReply) {
                Reply = AutoReply.Answer(m);
            }
            DialogResult Result;
            if (Reply != null) {
                m.Answer = Reply;
                // A stored reply counts as confirmation only if it equals CONFIRMED exactly; any
                // other stored string, for example CANCELLED, returns Cancel.
                Result = Reply == "CONFIRMED" ? DialogResult.OK : DialogResult.Cancel;
            } else {
                QueryBox qb = new QueryBox(m, UseAutoReply);
                m.Displayed = true;

                Result = qb.ShowDialog();
                if (Result == DialogResult.Cancel) {
                    m.Answer = "CANCELLED";
                } else {
                    // Any result other than Cancel is logged as CONFIRMED, the same string that
                    // stored replies are checked against.
                    m.Answer = "CONFIRMED";
                    if (Result == DialogResult.Yes) {
                        AutoReply.AddAnswer(m);
                    }
                    // Yes, OK or any other non-Cancel result is reported as OK, so callers only
                    // see OK or Cancel.
                    Result = DialogResult.OK;
                }
            }
            LogBook.Add(m);
            return Result;
        }

        /// <summary>
        /// Stamped onto every logged message as LoggedBy and also used as the message box caption.
        /// </summary>
        public string Author;
        public string ActionName;
        /// <summary>
        /// When true, each saved message is also written to the console in its on-disk format.
        /// </summary>
        public bool OutputToConsole;

        // automatic query-reply methods
        public static void SetAutoReply(AnsweringMachine m)
        {
            // Replaces the machine shared by all writers. Writers that already enabled auto-reply
            // keep their flag and consult the new machine from then on.
            AutoReply = m;
        }

        public virtual void StartAutoReply()
        {
            // Auto-reply is enabled only when a machine has been set, so with none set this call
            // does nothing.
            if (AutoReply != null) {
                UseAutoReply = true;
            }
        }

        public virtual void StopAutoReply()
        {
            // Stopping affects only this writer; the shared machine and its stored answers stay as
            // they are.
            UseAutoReply = false;
        }
    }
}
