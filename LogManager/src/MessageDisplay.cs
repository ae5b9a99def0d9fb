/*
 * Shows the details of one logged message: its level, date, author and action, its text, the
 * answer given to a question or confirmation, the console output and the help. Tabs with nothing
 * to show are removed.
 */
using System;
using System.Windows.Forms;

namespace LogManager
{
	public partial class MessageDisplay
	{
		public MessageDisplay(LogMessage m)
		{
			InitializeComponent();
			imgLevel.Image = icons.Images[m.ErrorLevel()];
			lblLevel.Text = m.Level.ToString();
			lblDate.Text = ((DateTime)m.CaptureDate).ToString();
			lblAuthor.Text = m.LoggedBy;
			lblAction.Text = m.ActionName;
			// Only a message that was not put on screen carries the warning.
			lblNotDisplayed.Visible = !m.Displayed;
			fldMessage.Text = m.Text;
			if (m.Answer != null)
			{
				Label answer = new Label();
				answer.Dock = DockStyle.Fill;
				answer.Text = m.Answer;
				pnlAnswer.Controls.Add(answer);
			}
			else
			{
				tabControl.TabPages.Remove(tabAnswer);
			}
			if (!string.IsNullOrEmpty(m.ConsoleOutput))
				fldConsole.Text = m.ConsoleOutput;
			else
				tabControl.TabPages.Remove(tabConsole);
			if (!string.IsNullOrEmpty(m.Help))
				fldHelp.Text = m.Help;
			else
				tabControl.TabPages.Remove(tabHelp);
		}
	}
}
