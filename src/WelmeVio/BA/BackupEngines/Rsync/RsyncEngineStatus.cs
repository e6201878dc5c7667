/*
 * Holds the live state of one rsync backup run and is handed to an Activity as its Detail so a
 * monitor or report can display it. Each Start method marks a new step: it starts the activity,
 * sets the status text and clears the finish time. Progress and AddOutputLine then feed in rsync
 * events and output lines. Counters, current file and a capped output buffer are updated on each
 * call, but the Activity is refreshed at most once a second. That same throttled refresh also
 * polls the daemon for cancellation. Finish or Cancel stamps the finish time, which stops the
 * elapsed-time clock.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Collections;
using System.Text.RegularExpressions;

using WelmeVio.BA.Daemons.Core;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Activities;
using WelmeVio.Rsync;
using WelmeVio.Settings;
using WelmeVio.Globalization;


namespace WelmeVio.BA.BackupEngines.Rsync
{
	[ActivityDetailDisplayAttribute( "WelmeVio.BA.BackupEngines.Rsync.Controls.RsyncEngineStatusDisplay, WelmeVio.BA.BackupEngines" )]
	[ClassSettingAttribute( ClassSectionType.ClassInstance )]
	[SettingContextAttribute( "Dynamic text used when running a file copy job, and displayed in the monitor or the report", "MC_tm_mo_completejob.jpg" )]
	[Serializable]
	public class RsyncEngineStatus : WelmeVio.Settings.SettingsBase, ILoggable, ICancelProperty
	{
		//localisation messages
		[LocalizedSettingAttribute]
		private static string findingLinkDestText            = "Finding previous backup to use as a basis";
		
		[LocalizedSettingAttribute]
		private static string creatingDirText                = "Creating destination directory";

		[LocalizedSettingAttribute]
		private static string vssText                        = "Performing VSS snapshot";

		[LocalizedSettingAttribute]
		private static string exchText                       = "Performing Exchange consistency check";
		
		[LocalizedSettingAttribute]
		private static string catalogueText                  = "Backing up file catalogue";

		[LocalizedSettingAttribute]
		private static string preparingText                  = "Preparing to start backup";
		
		[LocalizedSettingAttribute]
		private static string inProgressText                 = "In progress";
		
		[LocalizedSettingAttribute]
		private static string completeText                   = "Completed";
		
		[LocalizedSettingAttribute]
		private static string cancelledText                  = "Cancelled";
		
		[LocalizedSettingAttribute]
		private static string retryText                      = "Waiting to retry";
		
		[LocalizedSettingAttribute]
		private static string mediaUsageText				 = "Calculating media usage";
		
		

		[SettingAttribute]
		private string executionKey;

		/// <summary>
		/// Reads the percentage from an rsync progress line: optional leading spaces, a byte count,
		/// at least one space, then digits before '%'. For "   1048576  42%" the percent group is
		/// 42.
		/// </summary>
		static Regex rxProgress = new Regex( @"^ *[0-9][0-9]*  *(?<percent>[0-9][0-9]*)%" );

		#region member variables

		// dynamic status text
		[SettingAttribute] private DateTime lastDetailUpdate;

		//current operation details
		[SettingAttribute] private string	currentDrive;
		[SettingAttribute] private string	currentStatus;
		
		//timings
		[SettingAttribute] private DateTime startTime;
		[SettingAttribute] private DateTime? finishTime;
		
		//current file progress details
		[SettingAttribute] private string currentFile;
		[SettingAttribute] private string progressMessage;
		[SettingAttribute] private int progressPercent;
		
		//totals for all files in this step
		[SettingAttribute] private ulong filesProcessed;
		[SettingAttribute] private ulong bytesProcessed;
		[SettingAttribute] private ulong bytesTransferred;
		
		//indicate whether cancel button state
		[SettingAttribute] private bool cancelButtonEnabled;

		//output text area
		[SettingAttribute] private ArrayList outputText;

		[NonSettingAttribute]
		private static readonly int maxOutputLines = 100;

		#endregion member variables

		static RsyncEngineStatus()
		{
			WelmeVio.Globalization.LocalizedSettings.Load( typeof( RsyncEngineStatus ) );
		}

		/// <summary>
		/// Setting lastDetailUpdate to startTime means the first throttled display refresh can only
		/// happen once more than a second has passed.
		/// </summary>
		public RsyncEngineStatus( string executionKey )
		{
			this.executionKey = executionKey;

			startTime = DateTimeEx.UtcNow;
			finishTime = null;
			lastDetailUpdate = startTime;

			currentDrive = "";
			currentStatus = preparingText;

			currentFile = "";
			progressMessage = "";
			filesProcessed = 0;
			bytesProcessed = 0;
			bytesTransferred = 0;

			outputText = new ArrayList();
		}

		public RsyncEngineStatus( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}

		/// <summary>
		/// A file's full size goes into bytesProcessed, and the amount actually sent goes into
		/// bytesTransferred. The parameter hides the field, hence the this prefix.
		/// </summary>
		public void UpdateFileCopied( ulong fileSize, ulong bytesTransferred )
		{
			filesProcessed ++;
			bytesProcessed += fileSize;
			this.bytesTransferred += bytesTransferred;
		}

		public string ExecutionKey { get { return executionKey; } }

		/// <summary>
		/// The counters are not reset here, so files and bytes add up across volumes. Setting
		/// lastDetailUpdate to MinValue forces the next MaybeUpdateDisplay to refresh at once.
		/// </summary>
		public void StartVolume( Activity a, string drive )
		{
			a.Start();

			this.currentDrive = drive;
			this.currentStatus = preparingText;
			this.finishTime = null;

			a.Detail = this;

			lastDetailUpdate = DateTime.MinValue;
		}

		/// <summary>
		/// Like the other non-volume steps, this clears the drive and finish time so TimeElapsed
		/// runs live again. It leaves the display throttle alone.
		/// </summary>
		public void StartFindLinkDest( Activity a )
		{
			a.Start();

			currentDrive = "";
			currentStatus = findingLinkDestText;
			finishTime = null;

			a.Detail = this;
		}

		public void StartCreateDir( Activity a )
		{
			a.Start();

			currentDrive = "";
			currentStatus = creatingDirText;
			finishTime = null;

			a.Detail = this;
		}

		public void StartVSS( Activity a )
		{
			a.Start();

			currentDrive = "";
			currentStatus = vssText;
			finishTime = null;

			a.Detail = this;
		}

		public void StartExchangeConsistencyCheck( Activity a )
		{
			a.Start();

			currentDrive = "";
			currentStatus = exchText;
			finishTime = null;

			a.Detail = this;
		}

		public void StartBackupFileCatalogue( Activity a )
		{
			a.Start();

			currentDrive = "";
			currentStatus = catalogueText;
			finishTime = null;

			a.Detail = this;
		}
		
		public void StartMediaUsage( Activity a )
		{
			a.Start();

			currentDrive = "";
			currentStatus = mediaUsageText;
			finishTime = null;

			a.Detail = this;
		}
		
		/// <summary>
		/// Retrying only changes the status text, and StartingNewFile resets the percentage.
		/// FileProgress parses the message if one is present. Any other event type is counted as a
		/// finished file.
		/// </summary>
		public void Progress( Activity a, string executionKey,RsyncWrapper.LogEventType eventType, string path, ulong fileSize, ulong bytesTransferred, Maybe<string> message )
		{
			if ( eventType == RsyncWrapper.LogEventType.Retrying ) // it tried a file that it couldnt open, restart
			{
				currentStatus = retryText;
				
			}
			else if( eventType == RsyncWrapper.LogEventType.StartingNewFile )
			{
				currentFile = path;
				currentStatus = inProgressText;
				progressPercent = 0;
			}
			else if( eventType == RsyncWrapper.LogEventType.FileProgress )
			{
				// The loop runs once if message has a value and not at all if it is empty, which
				// leaves the previous message and percentage as they were.
				foreach( string msg in message )
				{
					progressMessage = msg;
					progressPercent = parseProgress( msg );
				}
			}
			else
			{
				UpdateFileCopied( fileSize, bytesTransferred );

				progressPercent = 100;
				currentFile = path;
				currentStatus = inProgressText;
			}
			
			MaybeUpdateDisplay( a );
		}

		/// <summary>
		/// The refresh happens only when strictly more than one second has passed since the last
		/// one. Cancelled is sticky: once set, either locally or because the daemon reports the
		/// execution cancelled, every later refresh calls Cancel again.
		/// </summary>
		private void MaybeUpdateDisplay( Activity a )
		{
			DateTime now = DateTimeEx.UtcNow;

			if( now - lastDetailUpdate > TimeSpan.FromSeconds( 1 ) )
			{
				a.Detail = this;
				lastDetailUpdate = now;
				Cancelled = ( Cancelled || FlexibleBADaemonProxy.Instance.Jobs.IsJobExecutionCancelled( executionKey ));

				if( Cancelled )
				{
					Cancel( a );
				}
			}
		}

		/// <summary>
		/// Only the first match is used. No match, or a number too large for an int, gives 0.
		/// </summary>
		private static int parseProgress( string s )
		{
			MatchCollection m = rxProgress.Matches( s );
			try
			{
				foreach( Match mt in m )
				{
					return int.Parse( mt.Groups[ "percent" ].Value );
				}
			}
			catch { }

			return 0;
		}

		public void Finish( Activity a )
		{
			currentStatus = completeText;
			finishTime = DateTimeEx.UtcNow;
			progressPercent = 100;

			a.Detail = this;
		}

		public void Cancel( Activity a )
		{
			currentStatus = cancelledText;
			finishTime = DateTimeEx.UtcNow;
			cancelButtonEnabled = false;

			a.Detail = this;
		}

		public string CurrentDrive { get { return currentDrive;	} }
		public string CurrentStatus { get { return currentStatus; } }

		/// <summary>
		/// While finishTime is null the elapsed time keeps growing. For a start at 10:00:00 and a
		/// current time of 10:00:30 it returns 30 seconds, and after Finish it stays fixed.
		/// </summary>
		public TimeSpan TimeElapsed
		{
			get	
			{ 
				DateTime dt = finishTime ?? DateTimeEx.UtcNow;
				return dt - startTime;
			}
		}
		
		public string CurrentFile { get { return currentFile; } }
		public string ProgressMessage { get { return progressMessage; } }
		public int ProgressPercent { get { return progressPercent; } }

		public ulong FilesProcessed { get { return filesProcessed; } }
		public ulong BytesProcessed { get { return bytesProcessed; } }
		public ulong BytesTransferred { get { return bytesTransferred; } }
		
		public bool CancelButtonEnabled { get { return cancelButtonEnabled; } }

		/// <summary>
		/// Each line is stored without trailing whitespace, and only the last 100 are kept. Adding
		/// the 101st line removes the oldest one. A line containing "done" (case-sensitive) sets
		/// the status back to in progress, for example after a retry.
		/// </summary>
		public void AddOutputLine( Activity a, Maybe<string> text )
		{
			foreach ( string t in text )
			{
				outputText.Add( t.TrimEnd() );
				
				int n = outputText.Count;
				if ( n > maxOutputLines )
					outputText.RemoveRange( 0, n - maxOutputLines );
					
				if ( t.Contains( "done" ) )
					currentStatus = inProgressText;
			}

			MaybeUpdateDisplay( a );
		}

		/// <summary>
		/// Each stored line is followed by a newline, so the result ends with one unless the buffer
		/// is empty.
		/// </summary>
		public string OutputText
		{
			get
			{
				StringBuilder outputBuilder = new StringBuilder();

				foreach ( string s in outputText )
					outputBuilder.AppendLine( s );

				return outputBuilder.ToString();
			}
		}

		#region ILoggable Members
		/// <summary>
		/// A new category object is created on every read.
		/// </summary>
		public ILogCategory LogCategory {
			get { return new FileBackupEngineLC(); }
		}
		#endregion ILoggable Members

		#region ICancelProperty Members

		/// <summary>
		/// CancelEnabled shares its backing field with CancelButtonEnabled. Cancel sets that field
		/// to false.
		/// </summary>
		public bool CancelEnabled { get { return cancelButtonEnabled; } set { cancelButtonEnabled = value; } }

		[SettingAttribute]
		private bool cancelled;

		public bool Cancelled { get { return cancelled; } set { cancelled = value; } }

		
		[SettingAttribute]
		private bool cancelAcknowledged;
		
		public bool CancelAcknowledged { get { return cancelAcknowledged; } set { cancelAcknowledged = value; } }
		#endregion
	}
}
