/*
 * Stores saved replies to recurring questions as LogMessage objects and returns the stored reply
 * for a new message asking the same thing.
 */
using System;
using System.Collections;

namespace LogManager
{
	[Serializable]
	public class AnsweringMachine
	{
		ArrayList Answers;
		
		/// <summary>
		/// Matches on action name, logger and text together; the first match is returned.
		/// </summary>
		private LogMessage FindAnswer(LogMessage m)
		{
			foreach (LogMessage answer in Answers)
			{
				if (answer.ActionName == m.ActionName)
					if (answer.LoggedBy == m.LoggedBy)
						if (answer.Text == m.Text)
							return answer;
			}
			return null;
		}
		public AnsweringMachine()
		{
			Answers = new ArrayList();		
		}

		/// <summary>
		/// Null means no reply is saved for this message.
		/// </summary>
		public string Answer(LogMessage m)
		{
			LogMessage answer = FindAnswer(m);
			if (answer != null)
			{
				return answer.Answer;
			}
			return null;
		}
		public ArrayList GetAnswers()
		{
			return Answers;
		}

		public void AddAnswer(LogMessage m)
		{
			// overwrite previous answer (so no duplicate is to be expected).		
			LogMessage sameMessage = FindAnswer(m);

			if (sameMessage != null)
			{
				sameMessage.Answer = m.Answer;
			}
			else
			{
				Answers.Add(m);
			}
		}
	}
}
