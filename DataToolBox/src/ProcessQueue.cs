/*
 * Keeps one ProcessControl row per running ActionProcess by listening to the static ActionProcess
 * events. A process that is added gets a row, and the row is stored in Rows under the process as
 * key. Status and progress changes refresh that row, and removing the process takes the row out of
 * the panel and out of Rows. Each handler hands itself over to the UI thread with Invoke, so Rows
 * is only changed on the control's thread.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace DataToolBox
{
	/// <summary>
	/// The queue of action processes: one ProcessControl row per process added to the queue,
	/// kept up to date with its status and removed with it.
	/// </summary>
	public class ProcessQueue : TableLayoutPanel
	{
		/// <summary>
		/// Maps each ActionProcess to its row. An unknown process gives null, and the remove and
		/// change handlers skip it.
		/// </summary>
		private Hashtable Rows;
		/// <summary>
		/// The handlers are kept as fields so Dispose can remove the same delegate instances from
		/// the static events, which would otherwise keep this control alive.
		/// </summary>
		private ActionProcess.ProcessQueueEventHandler AddedHandler;
		private ActionProcess.ProcessQueueEventHandler RemovedHandler;
		private ActionProcess.ProcessQueueEventHandler ChangedHandler;

		public ProcessQueue()
		{
			Rows = new Hashtable();
			ColumnCount = 3;
			RowCount = 1;
			ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40F));
			ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
			AutoScroll = true;

			AddedHandler = new ActionProcess.ProcessQueueEventHandler(ProcessAdded);
			RemovedHandler = new ActionProcess.ProcessQueueEventHandler(ProcessRemoved);
			ChangedHandler = new ActionProcess.ProcessQueueEventHandler(ProcessChanged);
			ActionProcess.OnProcessAdded += AddedHandler;
			ActionProcess.OnProcessRemoved += RemovedHandler;
			ActionProcess.OnProcessStatusChanged += ChangedHandler;
			// Status and progress share one handler because both only refresh the row.
			ActionProcess.OnProcessProgressChanged += ChangedHandler;
		}

		private void ProcessAdded(ActionProcess a)
		{
			if (InvokeRequired)
			{
				// Invoke blocks the raising thread until the handler has run on the UI thread, and
				// the return keeps the body from running a second time.
				Invoke(AddedHandler, new object[] { a });
				return;
			}
			ProcessControl row = new ProcessControl(a);
			Rows[a] = row;
			row.AddToPanel(this);
			row.UpdateControl(a);
		}

		private void ProcessRemoved(ActionProcess a)
		{
			if (InvokeRequired)
			{
				Invoke(RemovedHandler, new object[] { a });
				return;
			}
			ProcessControl row = (ProcessControl)Rows[a];
			if (row != null)
			{
				row.RemoveFromPanel(this);
				Rows.Remove(a);
			}
		}

		private void ProcessChanged(ActionProcess a)
		{
			if (InvokeRequired)
			{
				Invoke(ChangedHandler, new object[] { a });
				return;
			}
			ProcessControl row = (ProcessControl)Rows[a];
			if (row != null)
				row.UpdateControl(a);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				ActionProcess.OnProcessAdded -= AddedHandler;
				ActionProcess.OnProcessRemoved -= RemovedHandler;
				ActionProcess.OnProcessStatusChanged -= ChangedHandler;
				ActionProcess.OnProcessProgressChanged -= ChangedHandler;
			}
			base.Dispose(disposing);
		}
	}
}
