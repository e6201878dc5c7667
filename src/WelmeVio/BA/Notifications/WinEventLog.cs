/*
 * Writes start, success, failure, warning and hang entries to the Windows Application event log
 * under a fixed source. The constructor registers the source if it is missing, and every method
 * swallows all exceptions, so logging failures never reach the caller. Each report method uses its
 * own event ID and entry type.
 */
using System;
using System.Diagnostics;

namespace WelmeVio.BA.Notifications
{
	/// <summary>
	/// Summary description for WinEventLog.
	/// </summary>
	[Serializable]
	public class WinEventLog
	{
		private const string EVENT_SOURCE = "PrineRex";

		public WinEventLog()
		{
			try
			{
				// Creating a source can fail without sufficient rights; the error is ignored and
				// later writes may fail silently.
				if (!EventLog.SourceExists(EVENT_SOURCE))
				{
					EventLog.CreateEventSource(EVENT_SOURCE, "Application");
				}
			}
			catch {}
		}

		public void ReportStart(string message)
		{
			try
			{
				// Only ReportStart passes a non-zero category.
				EventInstance evt = new EventInstance(5632, 0x5, EventLogEntryType.Information);
				EventLog.WriteEvent(EVENT_SOURCE, evt, message);
			}
			catch {}		
		}

		public void ReportSuccess(string message)
		{
			try
			{
				EventInstance evt = new EventInstance(5633, 0x0, EventLogEntryType.Information);
				EventLog.WriteEvent(EVENT_SOURCE, evt, message);
			}
			catch {}		
		}

		public void ReportFailure(string message)
		{
			try
			{
				EventInstance evt = new EventInstance(5634, 0x0, EventLogEntryType.Error);
				EventLog.WriteEvent(EVENT_SOURCE, evt, message);
			}
			catch {}		
		}

		public void ReportWarning(string message)
		{
			try
			{
				EventInstance evt = new EventInstance(5635, 0x0, EventLogEntryType.Warning);
				EventLog.WriteEvent(EVENT_SOURCE, evt, message);
			}
			catch {}		
		}
		public void ReportHang(string message)
		{
			try
			{
				EventInstance evt = new EventInstance(5636, 0x0, EventLogEntryType.Error);
				EventLog.WriteEvent(EVENT_SOURCE, evt, message);
			}
			catch {}		
		}

	}
}
