/*
 * Turns one backup job on an EBS server instance into a serializable display snapshot. The public
 * constructor takes the job, its current execution status and its last report, any of which may be
 * null, and flattens them into strings and icons. Missing text parts fall back to the localized
 * lsUnknown. The Get…TaskCondition methods then decide from that snapshot which actions are shown.
 * Two subclasses stand in for rows that are not real jobs: a job-count summary and a communication
 * error. Both hide every action and return no launcher argument.
 */
using System;
using System.Drawing;

using WelmeVio.BA.BackupJobs;
using Microsoft.EssentialBusinessServer.Console.ObjectModel;
using WelmeVio.Daemons;
using WelmeVio.Commands;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using WelmeVio.BA.Images;
using WelmeVio.Settings;

namespace WelmeVio.BA.EBS
{
	[Serializable]
	public class EBSBackupJob
	{
		/// <summary>
		/// Fallback text for the key, name, descriptions, overall status and execution keys when
		/// their source is null; the report text and the icons fall back to null instead.
		/// </summary>
		[LocalizedSetting]
		private static string lsUnknown = "<Unknown>";
		
		private EBSServerInstance serverInstance;

		private string key;
		private string name;
		private string methodDescription;
		private string destinationDescription;
		private string schemeDescription;
		private bool isGroupedDisplay;

		private BackupJobCurrentExecutionStatus currentExecutionStatus;
		private BackupReport lastReport;

		private string overallStatus;
		private string monitorExecutionKey;
		private string lastCompletedExecutionKey;
		private string lastResultStatus;
		private string lastPlainTextReport;
		private System.Drawing.Icon lastResultIcon;
		private System.Drawing.Icon engineIcon;
		private System.Drawing.Icon destinationIcon;
		private System.Drawing.Icon schemeIcon;
		private System.Drawing.Icon overallStatusIcon;
		private System.Drawing.Icon enabledIcon;
		
		/// <summary>
		/// Runs before the first instance is built, so lsUnknown has its loaded value before any
		/// constructor reads it as a fallback.
		/// </summary>
		static EBSBackupJob()
		{
			StaticSettings.Load( typeof( EBSBackupJob ) );
		}
		
		public string ComputerName
		{
			get
			{
				// Text of the preferred address rather than a host name, because
				// PreferredTCPServer is the same value compared against IPAddress.Loopback below.
				return serverInstance.PreferredTCPServer.ToString();
			}
		}
		
		public string ComputerDescription
		{
			get
			{
				return serverInstance.ServerDescription;
			}
		}
		
		public string Key
		{
			get
			{
				return key;
			}
		}
		
		public string MethodDescription
		{
			get
			{
				return methodDescription;
			}
		}
		
		public string DestinationDescription
		{
			get
			{
				return destinationDescription;
			}
		}
		
		public string SchemeDescription
		{
			get
			{
				return schemeDescription;
			}
		}
		
		public bool IsGroupedDisplay
		{
			get
			{
				return isGroupedDisplay;
			}
			set
			{
				isGroupedDisplay = value;
			}
		}
		
		public virtual string JobName
		{
			get
			{
				return name;
			}
		}
		
		/// <summary>
		/// A grouped row shows only JobName; otherwise FullDisplayName prefixes the server, e.g.
		/// description "Branch" and job "Nightly" give "Branch: Nightly".
		/// </summary>
		public virtual string DisplayName
		{
			get
			{
				if( IsGroupedDisplay )
					return JobName;
				else
					return FullDisplayName;
			}
		}
		
		public virtual string FullDisplayName
		{
			get
			{
				return string.Format( "{0}: {1}", ComputerDescription, JobName );
			}
		}
		
		public BackupJobCurrentExecutionStatus CurrentExecutionStatus
		{
			get
			{
				return currentExecutionStatus;
			}
		}

		public BackupReport LastReport
		{
			get
			{
				return lastReport;
			}
		}
		
		public string OverallStatus
		{
			get
			{
				return overallStatus;
			}
		}
		
		public string MonitorExecutionKey
		{
			get
			{
				return monitorExecutionKey;
			}
		}

		public string LastCompletedExecutionKey
		{
			get
			{
				return lastCompletedExecutionKey;
			}
		}

		public string LastResultStatus
		{
			get
			{
				return lastResultStatus;
			}
		}
		
		public string LastPlainTextReport
		{
			get
			{
				return lastPlainTextReport;
			}
		}
		
		public System.Drawing.Icon LastResultIcon
		{
			get
			{
				return lastResultIcon;
			}
		}
		
		public System.Drawing.Icon EngineIcon
		{
			get
			{
				return engineIcon;
			}
		}
		
		public System.Drawing.Icon DestinationIcon
		{
			get
			{
				return destinationIcon;
			}
		}
		
		public System.Drawing.Icon SchemeIcon
		{
			get
			{
				return schemeIcon;
			}
		}
		
		public System.Drawing.Icon OverallStatusIcon
		{
			get
			{
				return overallStatusIcon;
			}
		}
		
		public System.Drawing.Icon EnabledIcon
		{
			get
			{
				return enabledIcon;
			}
		}
		
		/// <summary>
		/// False when no report was supplied, since the constructor then leaves the plain text
		/// null, and also when the report renders to an empty string.
		/// </summary>
		public bool IsLastReportAvailable
		{
			get
			{
				return ( lastPlainTextReport != null ) && ( lastPlainTextReport.Length > 0 );
			}
		}
		
		/// <summary>
		/// The key passed is the lsUnknown text when the snapshot was built without an execution
		/// status.
		/// </summary>
		public Guid MonitorExecutionGuid
		{
			get
			{
				return serverInstance.FetchActivityGuidByKey( this.MonitorExecutionKey );
			}
		}
		
		/// <summary>
		/// The chained constructor runs first and sets serverInstance, key and name, with lsUnknown
		/// for both key and name when job is null; the body then fills every other field.
		/// </summary>
		public EBSBackupJob( EBSServerInstance serverInstance, 
					BackupJob job,
					BackupJobCurrentExecutionStatus currentExecutionStatus,
					BackupReport lastReport )
			:this
				( 
					serverInstance,
					job == null ? lsUnknown : job.Key, 
					job == null ? lsUnknown : job.Name
				)
		{
			this.currentExecutionStatus = currentExecutionStatus;
			this.lastReport = lastReport;
			this.methodDescription = ( job == null || job.BackupEngine == null ) ? lsUnknown : job.BackupEngine.UI_GetShortDescription();
			this.destinationDescription = ( job == null || job.Destination == null ) ? lsUnknown : job.Destination.UI_DescriptionShort;
			this.schemeDescription = ( job == null || job.Destination == null || job.Destination.BackupScheme == null ) ? lsUnknown : job.Destination.BackupScheme.UI_BriefDescription;
			// Stored as localized enum text for display; the raw status remains available through
			// CurrentExecutionStatus.
			this.overallStatus = ( currentExecutionStatus == null ) ? lsUnknown : LocalizedEnums.ToString( currentExecutionStatus.CurrentOverallStatus );
			this.monitorExecutionKey = ( currentExecutionStatus == null ) ? lsUnknown : currentExecutionStatus.CurrentExecutionKey;
			this.lastCompletedExecutionKey = ( currentExecutionStatus == null ) ? lsUnknown : currentExecutionStatus.LastCompletedExecutionKey;
			this.lastResultStatus = ( lastReport == null ) ? lsUnknown : LocalizedEnums.ToString( lastReport.Status );
			this.lastPlainTextReport = ( lastReport == null ) ? null : lastReport.ToPlainText();
			this.lastResultIcon = ( lastReport == null ) ? null : GetResultIcon( lastReport.Status );
			// Each icon helper returns null when the part it needs is missing, so these fields may
			// stay null.
			this.enabledIcon = GetEnabledIcon( job );
			this.engineIcon = GetEngineIcon( job );
			this.destinationIcon = GetDestinationIcon( job );
			this.schemeIcon = GetSchemeIcon( job );
			this.overallStatusIcon = GetOverallStatusIcon( currentExecutionStatus );
		}
		
		/// <summary>
		/// Used by the subclasses, which have no BackupJob; every field besides these three keeps
		/// its default, so descriptions, statuses and icons are null rather than lsUnknown.
		/// </summary>
		protected EBSBackupJob( EBSServerInstance serverInstance, string key, string name )
		{
			this.serverInstance = serverInstance;
			this.key = key;
			this.name = name;
		}
		
		/// <summary>
		/// Looks the job up on the server instance by Key alone; the out parameter is whatever
		/// execution key the server reports for the run it starts.
		/// </summary>
		public virtual BackupJobOverallStatus RunNow( out string expectedExecutionKey )
		{
			return serverInstance.RunNow( this.Key, out expectedExecutionKey );
		}
		
		public virtual string GetManualLauncherArgument()
		{
			return this.Key;
		}
		
		/// <summary>
		/// Hidden while any execution key is present. Without a status, monitorExecutionKey holds
		/// the non-empty lsUnknown text, so this also returns Invisible.
		/// </summary>
		public virtual TaskCondition GetRunJobNowTaskCondition()
		{
			if( ( this.MonitorExecutionKey != null ) && ( this.MonitorExecutionKey.Length > 0 ) )
				return TaskCondition.Invisible;
			
			return TaskCondition.Enabled;
		}
		
		public virtual TaskCondition GetViewHtmlReportTaskCondition()
		{
			if( ( LastCompletedExecutionKey != null ) && ( LastCompletedExecutionKey.Length > 0 ) )
				return TaskCondition.Enabled;
			
			return TaskCondition.Invisible;
		}
		
		/// <summary>
		/// All three checks must pass, so a Queued job with a key still returns Invisible; only
		/// Running enables monitoring.
		/// </summary>
		public virtual TaskCondition GetMonitorNowTaskCondition()
		{
			if( ( MonitorExecutionKey != null ) && ( MonitorExecutionKey.Length > 0 ) 
			    && ( CurrentExecutionStatus != null )
			    && ( CurrentExecutionStatus.CurrentOverallStatus == BackupJobOverallStatus.Running ) )
					return TaskCondition.Enabled;
				
			return TaskCondition.Invisible;
		}

		public virtual TaskCondition GetLaunchConsoleTaskCondition()
		{
			if( ( !System.Net.IPAddress.Loopback.Equals( serverInstance.PreferredTCPServer ) ) && 
				( !System.Net.IPAddress.IPv6Loopback.Equals( serverInstance.PreferredTCPServer ) ) )
				return TaskCondition.Invisible;

			return TaskCondition.Enabled;
		}
		
		/// <summary>
		/// A suspended job gets the Suspend menu image and any other job gets Activate, both
		/// converted to an icon.
		/// </summary>
		public static System.Drawing.Icon GetEnabledIcon( BackupJob job )
		{
			if( job == null )
				return null;
			
			return IconEx.GetIconFromImage( WelmeVio.BA.Images.MenuImages.GetImage( job.Suspended ? WelmeVio.BA.Images.MenuImagesType16.Suspend : WelmeVio.BA.Images.MenuImagesType16.Activate ) );
		}
		
		public static System.Drawing.Icon GetEngineIcon( BackupJob job )
		{
			if( ( job == null ) || ( job.BackupEngine == null ) )
				return null;
			
			return IconEx.GetIconFromImage( job.BackupEngine.UI_GetSmallImage() );
		}
		
		public static System.Drawing.Icon GetDestinationIcon( BackupJob job )
		{
			if( ( job == null ) || ( job.Destination == null ) )
				return null;
			
			return IconEx.GetIconFromImage( WelmeVio.BA.Images.MenuImages.GetImage( WelmeVio.BA.Images.MenuImagesType16.Destination ) );
		}
		
		/// <summary>
		/// Running and Queued get their own images; every other status maps to the None image
		/// rather than null, and null comes back only when there is no status.
		/// </summary>
		public static System.Drawing.Icon GetOverallStatusIcon( BackupJobCurrentExecutionStatus currentExecutionStatus )
		{
			if( currentExecutionStatus == null )
				return null;
			
			BackupJobOverallStatus status = currentExecutionStatus.CurrentOverallStatus;
			return IconEx.GetIconFromImage( WelmeVio.BA.Images.ResultImages.GetImage( status == BackupJobOverallStatus.Running ? WelmeVio.BA.Images.ResultImagesType.Running
				: status == BackupJobOverallStatus.Queued ? WelmeVio.BA.Images.ResultImagesType.Queued : WelmeVio.BA.Images.ResultImagesType.None ) );
		}
		
		public static System.Drawing.Icon GetResultIcon( BackupReportStatus lastStatus )
		{
			return IconEx.GetIconFromImage( WelmeVio.BA.Images.ResultImages.GetImage( lastStatus ) );
		}
		
		public static System.Drawing.Icon GetSchemeIcon( BackupJob job )
		{
			if( ( job == null ) || ( job.Destination == null ) || ( job.Destination.BackupScheme == null ) )
				return null;
			
			return null;
		}
	}
	
	/// <summary>
	/// Row showing how many jobs a server has instead of a single job; it carries a fixed key and
	/// hides every action.
	/// </summary>
	[Serializable]
	public class EBSBackupJobSummary : EBSBackupJob
	{
		private int jobCount;
		
		public int JobCount
		{
			get
			{
				return jobCount;
			}
		}
		
		public override string JobName
		{
			get
			{
				// Computed from jobCount on each read, e.g. 1 gives "1 job" and 5 gives "5 jobs";
				// zero or a negative count gives the no-jobs text.
				return EBSBackupJobSummary.GetJobCountDescription( this.JobCount );
			}
		}
		
		/// <summary>
		/// The base name gets the zero-count text, but JobName is overridden to read jobCount, so
		/// the display follows the count passed here.
		/// </summary>
		public EBSBackupJobSummary( EBSServerInstance serverInstance, int jobCount )
			:base( serverInstance, "-2", GetJobCountDescription( 0 ) )
		{
			this.jobCount = jobCount;
		}
		
		protected static string GetJobCountDescription( int jobCount )
		{
			if( jobCount <= 0 )
				return " No jobs";
					
			if( jobCount == 1 )
				return "1 job";
							
			return jobCount.ToString() + " jobs";
		}

		public override TaskCondition GetLaunchConsoleTaskCondition()
		{
			return TaskCondition.Invisible;
		}

		public override TaskCondition GetRunJobNowTaskCondition()
		{
			return TaskCondition.Invisible;
		}
		
		public override TaskCondition GetMonitorNowTaskCondition()
		{
			return TaskCondition.Invisible;
		}

		public override TaskCondition GetViewHtmlReportTaskCondition()
		{
			return TaskCondition.Invisible;
		}

		public override string GetManualLauncherArgument()
		{
			return null;
		}
	}
	
	/// <summary>
	/// Row standing in for a server instance whose jobs could not be fetched; like the summary, it
	/// hides every action.
	/// </summary>
	[Serializable]
	public class EBSBackupJobError : EBSBackupJob
	{
		[LocalizedSetting]
		private static string lsAnErrorOccurredWhileCommunicatingWithBackupAssis = "An error occurred while communicating with PrineRex. Please ensure that PrineRex is installed properly, and that the PrineRex service is running.";
		
		private Exception exception;
		
		/// <summary>
		/// Loads the localized message before the constructor wraps any exception with it.
		/// </summary>
		static EBSBackupJobError()
		{
			StaticSettings.Load( typeof( EBSBackupJobError ) );
		}
		
		public Exception Exception
		{
			get
			{
				return exception;
			}
		}
		
		public override string JobName
		{
			get
			{
				// Returns the wrapper's localized message, not the message of the exception passed
				// in, which only reaches the base name field.
				return exception.Message;
			}
		}
		
		/// <summary>
		/// e must not be null, since e.Message is read in the base call before the body runs.
		/// </summary>
		public EBSBackupJobError( EBSServerInstance serverInstance, Exception e )
			:base( serverInstance, "-1", e.Message )
		{
			// Wrap the exception in another exception to give more details
			exception = new ApplicationException( lsAnErrorOccurredWhileCommunicatingWithBackupAssis, e );
		}

		public override TaskCondition GetLaunchConsoleTaskCondition()
		{
			return TaskCondition.Invisible;
		}

		public override TaskCondition GetRunJobNowTaskCondition()
		{
			return TaskCondition.Invisible;
		}
		
		public override TaskCondition GetMonitorNowTaskCondition()
		{
			return TaskCondition.Invisible;
		}

		public override TaskCondition GetViewHtmlReportTaskCondition()
		{
			return TaskCondition.Invisible;
		}

		public override string GetManualLauncherArgument()
		{
			return null;
		}
	}
}
