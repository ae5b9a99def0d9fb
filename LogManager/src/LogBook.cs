/*
 * Keeps one process-wide list of log messages that every active logbook reads, each through its
 * own cursor and filter. Static Add appends a message and signals the wait handle of every
 * activated logbook. That logbook's worker thread wakes, copies new matching messages into its
 * captured list, optionally appends them to an attached file, and asks its list view to resize.
 * The list view runs in virtual mode and pulls rows on demand from the captured list. Activate
 * must come before capture starts, and Dispose stops the worker and closes an attached XML file
 * with its end tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Parameters;

namespace LogManager
{
	[Serializable]
	public partial class LogBook : IDisposable
	{
		/// <summary>
		/// One handle per activated logbook; Add sets them all, so each worker wakes for every new
		/// message.
		/// </summary>
		[NonSerialized] static ArrayList MessageEvents = new ArrayList();
		[NonSerialized] System.Threading.Thread process;
		/// <summary>
		/// Shared by all logbooks and only appended to here; each logbook's CurrentIndex points at
		/// the first entry it has not yet filtered.
		/// </summary>
		[NonSerialized] static ArrayList Messages = new ArrayList();
		[NonSerialized] System.IO.StreamWriter Writer = null;
		[NonSerialized] System.IO.FileStream LogStream = null;
		[NonSerialized] System.Windows.Forms.ListView List;
		/// <summary>
		/// Index in Messages of the next message this logbook will examine.
		/// </summary>
		[NonSerialized] int CurrentIndex = 0;
		[NonSerialized] System.Threading.EventWaitHandle ewh = null;
		/// <summary>
		/// Messages that passed this logbook's filter, in arrival order; stays null until the first
		/// match, which the readers below treat as empty.
		/// </summary>
		[NonSerialized] ArrayList CapturedMessages = null;
		/// <summary>
		/// Loop flag for the worker; clearing it and then setting ewh makes the worker finish one
		/// last pass and exit.
		/// </summary>
		[NonSerialized] bool Active = false;
		[NonSerialized] static string DefaultAuthor = "ZENROVEX";
		[NonSerialized] static string DefaultAction = "";
		[NonSerialized] System.Windows.Forms.ListViewItem[] ListViewCache = null;
		[NonSerialized]
		static string[] ListViewImageKeys =
			{
			        	"INF",
			        	"WAR",
			        	"ERR",
			        	"ACK",
			        	"ASK",
			        };

		/// <summary>
		/// Inclusive range of list view indexes covered by ListViewCache.
		/// </summary>
		[NonSerialized] int CacheStart = 0;
		[NonSerialized] int CacheEnd = 0;

		/// <summary>
		/// The public fields are the serialized configuration; the NonSerialized fields above are
		/// rebuilt at run time.
		/// </summary>
		public string Name;
		/// <summary>
		/// Bitmask of ErrorLevel values to capture; zero captures nothing.
		/// </summary>
		public int Levels;
		public string ActionName;
		public string Logger;
		public int MaxFileSize;
		public string LogFile;
		public FileFormat LogFileFormat;
		public bool DirectToDisk;

		public LogBook()
		{
			Name = null;
			Levels = 0;
			Logger = null;
			ActionName = null;
			DirectToDisk = false;
			MaxFileSize = 0;
			LogFile = null;
			Writer = null;
			ewh = null;
			process = null;
			CapturedMessages = null;
			List = null;
			CurrentIndex = 0;
			Active = false;
			LogFileFormat = FileFormat.Xml;
		}

		/// <summary>
		/// Each wake-up of the auto-reset handle runs one pass over new messages.
		/// </summary>
		void CaptureProcess()
		{
			if (Active)
			{
				do
				{
					ewh.WaitOne();
					GetAllMessages();
				} while (Active );
			}
		}

		/// <summary>
		/// Runs on the UI thread via BeginInvoke, possibly after the list view was released;
		/// resizing the virtual list makes the view request the new rows.
		/// </summary>
		void UpdateList()
		{
			if (CapturedMessages != null && List != null)
				List.VirtualListSize = CapturedMessages.Count;
		}

		void ClearList()
		{
			List.VirtualListSize = 0;
		}

		private void ListViewItemProvider(object sender, System.Windows.Forms.RetrieveVirtualItemEventArgs e)
		{
			if (ListViewCache !=null)
			{
				// Cache hit: item 105 with CacheStart 100 reads ListViewCache[5].
				if (e.ItemIndex >= CacheStart && e.ItemIndex <= CacheEnd)
				{
					// crawl data from cache
					int index = e.ItemIndex - CacheStart;
					e.Item = ListViewCache[index];
				}
			}
			// Builds the row from the captured list when the cache is missing or does not cover
			// the index; an index past the end leaves e.Item null.
			if (e.Item == null)
			{ 
				ArrayList l = CapturedMessages;
				if (l !=null)
				    if (e.ItemIndex < l.Count)
				    {
					    e.Item = BuildListItem((LogMessage)CapturedMessages[e.ItemIndex]);
				    }
			}
		}

		void ListViewSearchHandler(
			object sender,
			System.Windows.Forms.SearchForVirtualItemEventArgs e)
		{
		}

		/// <summary>
		/// Fills ListViewCache with the rows the view asks for, clipped to the captured messages;
		/// a range the cache already covers is kept.
		/// </summary>
		private void ListViewCacheProvider(object sender, System.Windows.Forms.CacheVirtualItemsEventArgs e)
		{
			if (ListViewCache != null && e.StartIndex >= CacheStart && e.EndIndex <= CacheEnd)
				return;
			ArrayList l = CapturedMessages;
			if (l == null)
				return;
			int end = Math.Min(e.EndIndex, l.Count - 1);
			if (end < e.StartIndex)
				return;
			System.Windows.Forms.ListViewItem[] cache = new System.Windows.Forms.ListViewItem[end - e.StartIndex + 1];
			for (int i = 0; i < cache.Length; i++)
			{
				cache[i] = BuildListItem((LogMessage)l[e.StartIndex + i]);
			}
			CacheStart = e.StartIndex;
			CacheEnd = end;
			ListViewCache = cache;
		}

		/// <summary>
		/// One row per message, in the columns AttachToListView declares; the icon is the level.
		/// </summary>
		System.Windows.Forms.ListViewItem BuildListItem(LogMessage m)
		{
			System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(((DateTime)m.CaptureDate).ToString("yyyy/MM/dd HH:mm:ss"), m.ErrorLevel());
			item.SubItems.Add(m.Text);
			item.SubItems.Add(m.ActionName);
			item.SubItems.Add(m.LoggedBy);
			item.SubItems.Add(m.ItemID);
			item.SubItems.Add(m.Help);
			if (!m.ForeColor.IsEmpty)
				item.ForeColor = m.ForeColor;
			if (!m.BackColor.IsEmpty)
				item.BackColor = m.BackColor;
			return item;
		}

		/// <summary>
		/// One line of a text log: date, level, text, action, logger, item and help, tab separated.
		/// </summary>
		public static string FormatMessageForDisk(LogMessage m)
		{
			return String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}",
				((DateTime)m.CaptureDate).ToString("yyyy/MM/dd HH:mm:ss"), m.ErrorLevel(), m.Text,
				m.ActionName, m.LoggedBy, m.ItemID, m.Help);
		}

		/// <summary>
		/// A MESSAGE element for the LOGBOOK element of an XML log; null for no message.
		/// </summary>
		public static System.Xml.XmlNode FormatMessageForXml(LogMessage m)
		{
			if (m == null)
				return null;
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			System.Xml.XmlElement node = doc.CreateElement("MESSAGE");
			node.SetAttribute("DATE", ((DateTime)m.CaptureDate).ToString("yyyy/MM/dd HH:mm:ss"));
			node.SetAttribute("LEVEL", m.ErrorLevel());
			if (m.ActionName != null)
				node.SetAttribute("ACTION", m.ActionName);
			if (m.LoggedBy != null)
				node.SetAttribute("LOGGEDBY", m.LoggedBy);
			if (m.ItemID != null)
				node.SetAttribute("ITEM", m.ItemID);
			node.AppendChild(doc.CreateElement("TEXT")).InnerText = m.Text ?? "";
			if (m.Help != null)
				node.AppendChild(doc.CreateElement("HELP")).InnerText = m.Help;
			if (m.Answer != null)
				node.AppendChild(doc.CreateElement("ANSWER")).InnerText = m.Answer;
			return node;
		}

		/// <summary>
		/// Writes every message in the shared list, unfiltered, inside a LOGBOOK element with this
		/// logbook's name and description; messages whose XML node is null are skipped.
		/// </summary>
		void SaveToXml(String FileName)
		{
			System.IO.FileStream fs = new System.IO.FileStream(FileName, System.IO.FileMode.Create);
			if (fs != null)
			{
				System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);
				sw.WriteLine(String.Format("<LOGBOOK NAME='{0}'>\n<DESCRIPTION>{1}</DESCRIPTION>", Name, GetDescription()));
				lock (Messages)
				foreach (LogMessage lm in Messages)
				{
					System.Xml.XmlNode node = FormatMessageForXml(lm);
					if (node != null)
					{
						sw.WriteLine(node.OuterXml);
					}
				}
				sw.WriteLine("</LOGBOOK>");
				sw.Flush();
				sw.Close();
				fs.Close();
			}
		}

		/// <summary>
		/// Same as SaveToXml but one formatted line per message, with no header or footer.
		/// </summary>
		void SaveToText(String FileName)
		{
			System.IO.FileStream fs = new System.IO.FileStream(FileName, System.IO.FileMode.Create);
			if (fs != null)
			{
				System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);
				lock (Messages)
				foreach (LogMessage lm in Messages)
				{
					sw.WriteLine(FormatMessageForDisk(lm));

				}
				sw.Flush();
				sw.Close();
				fs.Close();
			}
		}

		/// <summary>
		/// Does nothing when already active. A requested disk log is reopened only if the file
		/// exists; otherwise disk logging is turned off. The cursor starts at the current end of
		/// the shared list, so messages logged before activation are not captured unless
		/// GetAllMessages(int) rewinds it.
		/// </summary>
		public void Activate()
		{
			if (ewh == null)
			{
				if (DirectToDisk && Writer == null)
				{
					if (System.IO.File.Exists(LogFile))
					{
						AttachToFile(LogFile);
					}
					else
					{
						DirectToDisk = false;
					}
				}
				// Auto-reset, so several Add calls before the worker wakes collapse into one pass,
				// which still reads every new message through the cursor.
				System.Threading.EventWaitHandle ne = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);
				ewh = ne;
				lock (Messages)
				MessageEvents.Add(ne);
				process = new System.Threading.Thread(CaptureProcess);
				// A background thread, so a waiting worker does not keep the program alive.
				process.IsBackground = true;
				CurrentIndex = 0;
				if (Messages != null)
				    CurrentIndex = Messages.Count;
				Active = true;
				process.Start();
			}
		}

		public void Deactivate()
		{
			Active = false;
			if (ewh != null)
				ewh.Set();		// the process must stop now.
		}

		/// <summary>
		/// Active is cleared before the worker is woken so that its last pass ends the loop. Only the
		/// disk case waits, for the worker to end (at once when it never ran or has stopped), so the
		/// final entries are written before the closing tag and the file close.
		/// </summary>
		private void ReleaseResources()
		{
			Active = false;
			if (ewh != null)
			{
				ewh.Set();	// The process must stop now.
			}
			if (DirectToDisk && Writer != null)
			{
				if (process != null)
					process.Join();	// wait for the background processing to complete.
				if (LogFileFormat == FileFormat.Xml)
				{
					Writer.WriteLine("</LOGBOOK>");
					Writer.Flush();
				}
				Writer.Close();
				LogStream.Close();
			}
		}

		/// <summary>
		/// The three short overloads stamp DefaultAuthor and DefaultAction on the message.
		/// </summary>
		public static void Add(ErrorLevel l, String Text)
		{
			LogMessage message = new LogMessage(l, Text);
			message.LoggedBy = DefaultAuthor;
			message.ActionName = DefaultAction;
			Add(message);
		}

		public static void Add(ErrorLevel l, String Text, System.Xml.XmlNode Item)
		{
			LogMessage message = new LogMessage(l, Text, Item);
			message.LoggedBy = DefaultAuthor;
			message.ActionName = DefaultAction;
			Add(message);
		}

		public static void Add(ErrorLevel l, String Text, System.Xml.XmlNode Item, string Help)
		{
			LogMessage message = new LogMessage(l, Text, Item, Help);
			message.LoggedBy = DefaultAuthor;
			message.ActionName = DefaultAction;
			Add(message);
		}

		/// <summary>
		/// Filtering happens later on each logbook's worker, not here.
		/// </summary>
		public static void Add(LogMessage m)
		{
			lock (Messages)
			{
				Messages.Add(m);
				foreach (System.Threading.EventWaitHandle ewh in MessageEvents)
				{
					ewh.Set();
				}
			}
		}

		public void SaveToDisk(String fileName)
		{
			// Case-insensitive: report.LOG is written as text, anything else as XML.
			if (fileName.ToLower().EndsWith(".log"))
			{
				SaveToText(fileName);
			}
			else
			{
				SaveToXml(fileName);
			}
		}

		/// <summary>
		/// Clears the captured list and the view, then empties the attached file and reopens it,
		/// so that an XML log starts again with its header.
		/// </summary>
		public void Reset()
		{
			lock (Messages)
			if (CapturedMessages != null)
				CapturedMessages.Clear();
			if (List != null)
			{
				try
				{
					List.Invoke((ILogBookEnvironment.ResetList)ClearList);
				}
				catch (System.Threading.ThreadInterruptedException)
				{
				}
			}
			lock (Messages)
			if (DirectToDisk)
			{
				DetachFromFile();
				System.IO.File.Delete(LogFile);
				AttachToFile(LogFile);
			}
		}

		/// <summary>
		/// Disk logging stays off if the file cannot be opened. The extension picks the format the
		/// same way as SaveToDisk.
		/// </summary>
		public void AttachToFile(String fileName)
		{
			DirectToDisk = false;
			try
			{
				this.LogStream = new System.IO.FileStream(fileName, System.IO.FileMode.OpenOrCreate);
			}
			catch (Exception)
			{
				return;
			}
			if (fileName.ToLower().EndsWith(".log"))
			{
				LogFileFormat = FileFormat.Text;
			}
			else
			{
				LogFileFormat = FileFormat.Xml;
			}

			if (LogStream.Length > 0)
			{
				if (LogFileFormat == FileFormat.Xml)
				{
					String footer = "</LOGBOOK>" + Environment.NewLine;
					// Seeks back over the closing tag and the line ending WriteLine put after it.
					// New entries then overwrite the old closing tag, which ReleaseResources
					// writes again.
					LogStream.Seek(-footer.Length, System.IO.SeekOrigin.End);
				}
				else
				{
					LogStream.Seek(0, System.IO.SeekOrigin.End);
				}
			}
			this.LogFile = fileName;

			lock (Messages)
			{
				this.Writer = new System.IO.StreamWriter(LogStream);
				DirectToDisk = true;

				// Only a new or empty file gets the opening tag and description.
				if (LogFileFormat == FileFormat.Xml && LogStream.Length == 0)
				{
					Writer.WriteLine(String.Format("<LOGBOOK NAME='{0}'>\n<DESCRIPTION>{1}</DESCRIPTION>", Name, GetDescription()));
				}
			}
		}

		public void DetachFromFile()
		{
			lock (Messages)
			if (DirectToDisk)
			{
				DirectToDisk = false;
				Writer.Close();
				if (Writer != null)
				   Writer.Dispose();
				Writer = null;
				LogStream.Close();
				if (LogStream != null)
				   LogStream.Dispose();
				LogStream = null;
			}
		}

		/// <summary>
		/// Switches the view to virtual mode, where rows come from ListViewItemProvider rather than
		/// from stored items.
		/// </summary>
		public void AttachToListView(System.Windows.Forms.ListView lst)
		{
			lst.Columns.Clear();

			lst.Columns.Add("Date/Time", 200);
			lst.Columns.Add("Description", 400);
			lst.Columns.Add("Action", 200);
			lst.Columns.Add("Logged by", 200);
			lst.Columns.Add("Item concerned", 200);
			lst.Columns.Add("Help", 400);

			List = lst;
			lst.VirtualMode = true;
			lst.RetrieveVirtualItem += this.ListViewItemProvider;
			lst.CacheVirtualItems += this.ListViewCacheProvider;
			lst.SearchForVirtualItem += this.ListViewSearchHandler;

			if (CapturedMessages != null)
			{
				lst.VirtualListSize = CapturedMessages.Count;
			}
			else
			{
				lst.VirtualListSize = 0;
			}
		}

		public void ReleaseFromListView()
		{
			List = null;
		}

		/// <summary>
		/// Moves the cursor, so 0 filters the whole shared list again; matches already captured are
		/// added a second time.
		/// </summary>
		public void GetAllMessages(int StartIndex)
		{
			CurrentIndex = StartIndex;
			GetAllMessages();
		}

		public void GetAllMessages()
		{
			// A message passes when its level shares a bit with Levels and its action name and
			// logger equal ActionName and Logger; a null or empty filter value lets any value
			// through. Every examined message advances the cursor, whether it matches or not.
			lock (Messages)
			if (CurrentIndex < Messages.Count)
			{
				do 
				{
					LogMessage message = (LogMessage) Messages[CurrentIndex];
					if (message != null)
					if (((int)message.Level & this.Levels) != 0)
					{
						if (string.IsNullOrEmpty(ActionName) || (ActionName == message.ActionName))
						if (string.IsNullOrEmpty(Logger) || (Logger == message.LoggedBy))
						{
							if (CapturedMessages == null)
							{
								CapturedMessages = new ArrayList();
							}
							CapturedMessages.Add(message);

							if (DirectToDisk)
							{
								string formattedMessage = null;

								if (LogFileFormat != FileFormat.Text)
								{
									// log to disk immediately
									System.Xml.XmlNode xmlNode = FormatMessageForXml(message);
									if (xmlNode != null)
									{
										formattedMessage = xmlNode.OuterXml;
									}
								}
								else
								{
									formattedMessage = FormatMessageForDisk(message);
								}
								if (!string.IsNullOrEmpty(formattedMessage))
								{
									// Flushed per message so the file stays current even if the
									// process ends before ReleaseResources.
									Writer.WriteLine(formattedMessage);
									Writer.Flush();
								}
							}
						}
					}
					CurrentIndex++;
				} while (CurrentIndex < Messages.Count);
				//
				//	There are new messages in the log
				//
			}
			System.Windows.Forms.ListView lst = List;
			if (lst != null)
			{
				try
				{
					// BeginInvoke queues the resize on the thread that owns the list view without
					// waiting, so a Dispose on that thread never waits on a pass that waits on it;
					// an InvalidOperationException from it is ignored.
					lst.BeginInvoke((ILogBookEnvironment.UpdateList)UpdateList);
				}
				catch (System.InvalidOperationException)
				{

				}
			}
		}

		/// <summary>
		/// Returns null for an index past the end, or when nothing has been captured yet.
		/// </summary>
		public LogMessage GetMessage(int index)
		{
			if (CapturedMessages != null)
			if (index < CapturedMessages.Count)
			{
				return (LogMessage)CapturedMessages[index];
			}
			return null;
		}

		public int GetSize()
		{
			if (CapturedMessages != null)
			{
				return CapturedMessages.Count;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// With only the Error bit set, no Logger and ActionName Build, the text ends "- Errors",
		/// then "logged by any process when performing Build." on the next line.
		/// </summary>
		public String GetDescription()
		{
			string s = "This logbook shows the following message(s) : \n";
			if ((Levels & ((int)ErrorLevel.Error)) != 0)
			{
				s = s + "- Errors\n";
			}
			if ((Levels & ((int)ErrorLevel.Info)) != 0)
			{
				s = s + "- Informations\n";
			}
			if ((Levels & ((int)ErrorLevel.Warning)) != 0)
			{
				s = s + "- Warning\n";
			}
			if ((Levels & ((int)ErrorLevel.Confirmation)) != 0)
			{
				s = s + "- Confirmations\n";
			}
			if ((Levels & ((int)ErrorLevel.Question)) != 0)
			{
				s = s + "- Questions\n";
			}

			if (!string.IsNullOrEmpty(Logger))
			{
				s = s + "logged by " + Logger;
			}
			else
			{
				s = s + "logged by any process";
			}

			if (!string.IsNullOrEmpty(ActionName))
			{
				s = s + " when performing " + ActionName;
			}
			else
			{
				s = s + " when performing any action";
			}
			s = s + ".";
			if (DirectToDisk)
			{
				s = s + "\nMessages are saved directly to " + LogFile;
			}
			return s;
		}
		/// <summary>
		/// Resources are released only when disposing is true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				ReleaseResources();
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
