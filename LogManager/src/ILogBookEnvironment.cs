/*
 * Lets logbook code reach its browser: read the action and logger lists, ask whether a named
 * logbook is shown, and have a logbook displayed.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace LogManager
{
	/// <summary>
	/// The logbook environment, interface with the logbook browser
	/// </summary>
	public interface ILogBookEnvironment
	{
        public delegate void AddItemToList(LogMessage m);
        public delegate void UpdateList();
        public delegate void ResetList();

		ArrayList GetActionListItems();
		ArrayList GetLoggerListItems();
		[return: MarshalAs(UnmanagedType.U1)]
		bool IsLogbookPresent(string name);
		void DisplayLogbook(LogBook lgb);
	}
}
