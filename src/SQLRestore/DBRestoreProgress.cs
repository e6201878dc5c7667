/*
 * Collects a database restore's log text and timing, and puts itself on an Activity as its Detail
 * so the display named in ActivityDetailDisplay can show the log. StartDB restarts the timer and
 * writes the opening line. Progress and LogMessage add lines, Finish fixes the end time and logs
 * the duration, and Cancel logs a cancellation. The cancel flags only hold values for other code
 * to read and set.
 */
using System;
using System.IO;
using System.Text;
using WelmeVio.Activities;
using WelmeVio;
using WelmeVio.Preferences;
using SQLRestore;
using WelmeVio.Globalization;

namespace SQLRestore
{
	[Serializable()]
	[ActivityDetailDisplay("SQLRestore.DBRestoreProgressDetails, SQLRestore")]
	class DBRestoreProgress : ICancelProperty
	{
		private bool cancelButtonEnabled = true;

		
		private StringBuilder log = new StringBuilder();
		private DateTime? finishTime;
		[LocalizedSetting]
		private static string lsCurrentStatusRestoring01 = "Restoring {0}...";
		[LocalizedSetting]
		private static string lsCurrentStatusCompleted01 = "Completed in {0}.\n-----";
		[LocalizedSetting]
		private static string lsCurrentStatusCancelled = "Cancelled.";

		public DBRestoreProgress()
		{
		}


		[NonSerialized()]
		DateTime startTime = DateTime.MinValue;
		bool cancelled = false;
		bool cancelAcknowledged = false;

		
		public string Log
		{			
			get { return log.ToString();  }
		}

		public void LogMessage(string msg)
		{
			// Null or empty messages are skipped here, while Progress appends without this check,
			// so an empty msg there adds a blank line.
			if (!String.IsNullOrEmpty(msg)) {
				log.AppendLine(msg);
			}
		}

		public void ClearLog()
		{
			log = new StringBuilder();
		}


		public void SaveToFile()
		{
			try
			{
				// write log to file
				string logpath = Path.Combine(WelmeVio.Preferences.BasicPreferences.GetInstance().LogsPath, 
					string.Format("SQLRestore.progress.{0:yyyyMMdd.HHmmss.fff}.log", DateTimeEx.Now) );
				using (StreamWriter sw = new StreamWriter(logpath, 
					   false,		// append = false
					   Encoding.UTF8)) {					
					sw.Write(log);
				}
			}
			catch
			{
				// ignore any errors
			}
		}

		public TimeSpan TimeElapsed {
			get {
				// Before Finish this uses the current UTC time; after it, the value is fixed.
				// Start 10:00:00 and finish 10:02:30 give 00:02:30. Without a StartDB call,
				// startTime stays DateTime.MinValue.
				return (finishTime ?? DateTimeEx.UtcNow) - startTime;
			}
		}

		public void StartDB(Activity a, string msg)
		{  
			
			a.Start();
			startTime = DateTimeEx.UtcNow;
			finishTime = null;
			// An empty msg falls back to the localized "Restoring {0}..." filled with the
			// activity's Description.
			LogMessage(String.IsNullOrEmpty(msg) ? String.Format(lsCurrentStatusRestoring01, a.Description) : msg);
			a.Detail = this;
		}

		public void Cancel(Activity a)
		{  
			LogMessage(lsCurrentStatusCancelled);            
			a.Detail = this;
		}

		public void Progress(Activity a, string msg)
		{
			log.AppendLine(msg);
		}

		public void Finish(Activity a)
		{      
			finishTime = DateTimeEx.UtcNow;
			// With "g", 2.5 minutes formats as 0:02:30, so the log reads "Completed in 0:02:30."
			// followed by a line of dashes.
			LogMessage(String.Format(lsCurrentStatusCompleted01, string.Format("{0:g}", TimeElapsed)));
			a.Detail = this;
		}

		#region IGetCancelProperty Members
		public bool CancelButtonEnabled
		{			
			get
			{
				return cancelButtonEnabled;
			}
		}

		#endregion
		#region ISetCancelProperty Members
		/// <summary>
		/// Shares cancelButtonEnabled with CancelButtonEnabled, so setting this also changes what
		/// that getter returns.
		/// </summary>
		public bool CancelEnabled
		{			
			get
			{
				return cancelButtonEnabled;
			}

			set
			{
				cancelButtonEnabled = value;
			}
		}

		#endregion
		#region ICancelProperty Members

		public bool Cancelled
		{			
			get
			{				
				return cancelled;
			}

			set
			{
				cancelled = value;
			}
		}

		public bool CancelAcknowledged
		{			
			get
			{
				return cancelAcknowledged;
			}

			set
			{
				cancelAcknowledged = value;
			}
		}

		#endregion
	}
}
