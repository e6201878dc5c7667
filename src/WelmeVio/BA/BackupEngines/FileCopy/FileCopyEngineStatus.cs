using System;
using System.Diagnostics;

using WelmeVio.Activities;
using WelmeVio.BA.BackupEngines.FileCopy.Controls;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Config;
using WelmeVio.DB;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using Activity = WelmeVio.Activities.Activity;

namespace WelmeVio.BA.BackupEngines.FileCopy {
	/// <summary>
	/// Current status of the Filecopy engine as it runs (or not).
	/// </summary>
    [Serializable, ClassSetting( ClassSectionType.Computer ), ActivityDetailDisplay( "WelmeVio.BA.BackupEngines.FileCopy.Controls.FileCopyEngineStatusDisplay, WelmeVio.BA.BackupEngines" ), SettingContext( "Dynamic text used when running a file copy job, and displayed in the monitor or the report", "MC_tm_mo_completejob.jpg" )]
	public class FileCopyEngineStatus : SettingsBase, ILoggable, ICopyStats, ICancelProperty, IGetCancelProperty, ISetCancelProperty {

		#region Private instance variables
		/// <summary>
		/// Every field marked Setting is persisted, so the monitor and the report see the same
		/// counters the engine updated.
		/// </summary>
		[Setting] private string executionKey;
		[Setting] private DateTime lastDetailUpdate;
		[Setting] private string currentDrive;
		[Setting] private string currentStatus;
		[Setting] private DateTime startTime;
		[Setting] private DateTime? finishTime;
		[Setting] private string currentFile;
		[Setting] private ulong filesProcessed;
		[Setting] private ulong filesCopied;
		[Setting] private ulong filesNotCopied;
		[Setting] private ulong bytesProcessed;
		[Setting] private ulong bytesCopiedFullFiles;
		[Setting] private ulong bytesCopiedCurrentFile;
		[Setting] private ulong bytesNotCopied;
		[Setting] private bool cancelButtonEnabled;
		[Setting] private bool cancelled;
		[Setting] private bool cancelAcknowledged;
		#endregion Private instance variables

		#region Constructors
		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="executionKey">The execution key.</param>
		public FileCopyEngineStatus( string executionKey ){
			this.executionKey = executionKey;
			startTime = DateTimeEx.UtcNow;
			finishTime = null;
			lastDetailUpdate = startTime;
			currentDrive = "";
			// preparingText is a static field, so this reads the text after the static constructor
			// has loaded the localized strings.
			currentStatus =  preparingText;
			currentFile = "";
			filesProcessed = 0;
			filesCopied = 0;
			filesNotCopied = 0;
			bytesProcessed = 0;
			bytesCopiedFullFiles = 0;
			bytesCopiedCurrentFile = 0;
			bytesNotCopied = 0;
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info">The SerializationInfo from the serialized stream.</param>
		/// <param name="context">The StreamingContext for the serialized stream.</param>
		public FileCopyEngineStatus( System.Runtime.Serialization.SerializationInfo info, 
										System.Runtime.Serialization.StreamingContext context )
			: base( info, context ){
		}

		[LocalizedSetting]
		private static string preparingText = "Preparing to start backup";
		[LocalizedSetting]
		private static string inProgressText = "In progress";
		[LocalizedSetting]
		private static string completeText = "Finalizing backup.";
		[LocalizedSetting]
		private static string cancelledText = "Cancelled";

		/// <summary>
		/// The text fields above start in English. This load swaps in the localized values before
		/// any instance reads them.
		/// </summary>
		static FileCopyEngineStatus(){
			LocalizedSettings.Load( typeof(FileCopyEngineStatus) );
		}

		#endregion Constructors

		#region Logging
		/// <summary>
		/// Update the file copied.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="args">The FileEventArgs arguments.</param>
		public void UpdateFileCopied( object sender, FileEventArgs args ){
			// update full files processed
			filesCopied++;
			// update bytes fully copied
			bytesCopiedFullFiles += args.Size;
			// update overall processed file count
			filesProcessed++;
			// update overall bytes processed
			bytesProcessed += args.Size;
			// done copying this file, set back to zero
			bytesCopiedCurrentFile = 0;
		}

		/// <summary>
		/// Update the file not copied.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="args">The FileEventArgs arguments.</param>
		public void UpdateFileNotCopied( object sender, FileNotCopiedEventArgs args ){
			// A skipped file still counts as processed, so FilesProcessed equals FilesCopied plus
			// FilesNotCopied. The progress of a partly copied file is then dropped.
			filesNotCopied++;
			bytesNotCopied += args.Size;
			filesProcessed++;
			bytesProcessed += args.Size;
			bytesCopiedCurrentFile = 0;
		}

		/// <summary>
		/// Update the current file bytes copied.
		/// </summary>
		/// <param name="size">The size to add to the current bytes.</param>
		public void UpdateBytesCopiedCurrentFile( ulong size ){
			// This holds the progress of a file still being copied. BytesProcessed and BytesCopied
			// add it on top, so a live total grows during a large copy. For example, 10 MB of
			// finished files plus 3 MB of the current file shows 13 MB.
			bytesCopiedCurrentFile += size;
		}
		#endregion Logging

		#region ILoggable Members
		public ILogCategory LogCategory {
			get { return new FileBackupEngineLC(); }
		}
		#endregion ILoggable Members


		#region Control
		public string ExecutionKey {
			get { return executionKey; }
		}

		/// <summary>
		/// Start working with the specified volume.
		/// </summary>
		/// <param name="a">The current activity.</param>
		/// <param name="drive">The drive that is now being worked with.</param>
		public void StartVolume( Activity a, string drive ){
			a.Start();
			currentDrive = drive;
			currentStatus = inProgressText;
			// A cache run calls StartVolume a second time after Finish. Clearing finishTime lets
			// TimeElapsed run again instead of staying frozen at the first finish.
			finishTime = null;		// needed for cache runs, where we do this twice
			lastDetailUpdate = DateTimeEx.UtcNow;
		}

		/// <summary>
		/// Progress made with an engine step.
		/// </summary>
		/// <param name="a">The current activity.</param>
		/// <param name="executionKey">The current execution key.</param>
		/// <param name="path">The file that is now being worked on.</param>
		public void Progress( Activity a, string executionKey, string path ){
			DateTime now = DateTimeEx.UtcNow;
			// Checking the daemon and pushing the detail happen at most once every 2 seconds, so a
			// job with many small files does not flood the daemon or the monitor. Files in between
			// are not shown as the current file.
			if ( now - lastDetailUpdate > TimeSpan.FromSeconds( 2 ) ){
				Cancelled = FlexibleBADaemonProxy.Instance.Jobs.IsJobExecutionCancelled( executionKey );
				if ( Cancelled ){
					// Returning here leaves currentFile and lastDetailUpdate unchanged, so a later
					// call checks cancellation again at once.
					Cancel( a );
					return;
				}
				currentFile = path;
				a.Detail = this;
				lastDetailUpdate = now;
			}
		}

		/// <summary>
		/// Finish work with the current volume.
		/// </summary>
		/// <param name="a">The current activity.</param>
		public void Finish( Activity a ){
			currentStatus = completeText;
			cancelButtonEnabled = false;
			finishTime = DateTimeEx.UtcNow;
			cancelButtonEnabled = false;
			// This runs after finishTime is set, so the final detail pushed below carries totals
			// that no longer include a partial file, unless the registry switch turns this off.
			ClearPartialCopyStats();
			a.Detail = this;
		}

		/// <summary>
		/// Clear partial file copy statistics.
		/// </summary>
		public void ClearPartialCopyStats(){
			// The registry value FPClearPartialCopyStats defaults to true when it is absent, so
			// the current-file bytes are cleared unless it is set to false.
			bool clearPartialCopyStats = ( (IConfigHelper)ConfigHelper.RegistryOnly ).GetPropertyAsBool( "", "FPClearPartialCopyStats", true );
			if ( clearPartialCopyStats ) {
				bytesCopiedCurrentFile = 0;
			}
		}

		/// <summary>
		/// Cancel the backup.
		/// </summary>
		/// <param name="a">The current activity.</param>
		public void Cancel( Activity a ){
			currentStatus = cancelledText;
			cancelButtonEnabled = false;
			a.Detail = this;
		}
		#endregion Control

		#region Properties
		/// <summary>
		/// Return the current backup drive.
		/// </summary>
		public string CurrentDrive {
			get { return currentDrive; }
		}

		/// <summary>
		/// Return the current status string.
		/// </summary>
		public string CurrentStatus {
			get { return currentStatus; }
		}

		/// <summary>
		/// Return the time elapsed for the backup.
		/// </summary>
		public TimeSpan TimeElapsed {
			// Before Finish this reads the clock and keeps growing. After Finish it is fixed at
			// finishTime minus startTime.
			get { return ( finishTime != null ? (DateTime)finishTime : DateTimeEx.UtcNow ) - startTime; }
		}

		/// <summary>
		/// Return the current file being processed.
		/// </summary>
		public string CurrentFile {
			get { return currentFile; }
		}

		/// <summary>
		/// Return the total files processed.
		/// </summary>
		public ulong FilesProcessed {
			get { return filesProcessed; }
		}

		/// <summary>
		/// Return the files copied.
		/// </summary>
		public ulong FilesCopied {
			get { return filesCopied; }
		}

		/// <summary>
		/// Return the files not copied.
		/// </summary>
		public ulong FilesNotCopied {
			get { return filesNotCopied; }
		}

		/// <summary>
		/// Return the total bytes processed.
		/// </summary>
		public ulong BytesProcessed {
			// This equals bytesProcessed plus the partial bytes of the file being copied, so it
			// can run ahead of the total of finished files only.
			get { return bytesProcessed + bytesCopiedCurrentFile; }
		}

		/// <summary>
		/// Return the total bytes copied.
		/// </summary>
		public ulong BytesCopied {
			get { return bytesCopiedFullFiles + bytesCopiedCurrentFile; }
		}

		/// <summary>
		/// Return the total bytes not copied.
		/// </summary>
		public ulong BytesNotCopied {
			get { return bytesNotCopied; }
		}
		public bool CancelButtonEnabled {
			get { return cancelButtonEnabled; }
		}

		public bool CancelEnabled {
			get { return cancelButtonEnabled; }
			set { cancelButtonEnabled = value; }
		}

		public bool Cancelled {
            get { return cancelled; }
            set { cancelled = value; }
        }

        public bool CancelAcknowledged {
            get { return cancelAcknowledged; }
            set { cancelAcknowledged = value; }
        }
		#endregion Properties
	}
}
