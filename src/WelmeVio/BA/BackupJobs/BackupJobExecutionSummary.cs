/*
 * Holds a persisted snapshot of one backup execution, keyed by its execution key, for history
 * views that do not need the full execution. A snapshot is built from a live BackupJobExecution by
 * copying the report, engine and job fields, and the settings base saves it under the "summaries"
 * file store. Other constructors reload a stored snapshot from the store, from preloaded section
 * data or from another subdirectory. Most members read back a stored field. A few derive values:
 * the end time, the label shown to the user, the engine type and success tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.ServiceProcess;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Management;
using WelmeVio.Settings;
using WelmeVio.Serialization.Stores;
using WelmeVio.Security;
using WelmeVio.Data;
using WelmeVio.Collections;
using WelmeVio.BA.BackupVerification;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSources;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Functional;

namespace WelmeVio.BA.BackupJobs
{
	[ClassSetting(ClassSectionType.Serialized, StoreType.File, "summaries", false)]
	[Serializable]
	public class BackupJobExecutionSummary : SettingsBase
	{
		[NonSetting]
		private const int CurrentVersion = 1;

		/// <summary>
		/// Key has to be set before loading, because the settings base finds the stored record by
		/// the field marked KeySetting.
		/// </summary>
		public BackupJobExecutionSummary(string executionKey)
		{
			this.Key = executionKey;

			// A failed load, or a record whose StartDateTime is still DateTime.MinValue, counts as
			// no summary and throws, so callers must catch this when the key may be missing.
			if( !LoadSettings() || StartDateTime == DateTime.MinValue ) {
				throw new ApplicationException("Could not load summary for execution key " + executionKey);
			}
		}

		public BackupJobExecutionSummary(string executionKey, Hashtable preloadedSectionData)
		{
			this.Key = executionKey;

			// Fills the fields from section data already in memory instead of reading the store.
			// Unlike the single-key constructor, this one does not check the result.
			SettingsBase.LoadSettings(this, FieldSetType.Settings, null, true, preloadedSectionData);
		}
		
		public BackupJobExecutionSummary(string executionKey, string loadFromAlternativeSubdirectory)
		{
			this.Key = executionKey;

			LoadSettingsDirectFromFile(loadFromAlternativeSubdirectory);
		}

		/// <summary>
		/// Stores CurrentVersion with every summary made this way, so SummaryVersion tells which
		/// layout the stored fields follow.
		/// </summary>
		public BackupJobExecutionSummary(BackupJobExecution execution)
		{
			this.summaryVersion          = CurrentVersion;
						                 
			// Both the storage key and executionKey take the execution's key, so a summary saved
			// here reloads under ExecutionKey.
			this.Key                     = execution.Key;
			
			this.executionKey            = execution.Key;
			this.jobKey                  = execution.JobKey;
			this.jobName                 = execution.JobName;
			this.jobDescription          = execution.JobDescription;
			this.isBackupSkipped         = execution.IsBackupSkipped;
			this.hasVssWriterFailures    = execution.HasVssWriterFailures;

			this.startDateTime           = execution.BackupReport.StartDateTime;
			
			this.backupLabel             = execution.BackupReport.BackupLabel;
			this.customizedBackupLabel   = execution.RuntimeInstance.UI_CustomizedBackupLabel;

			this.computerName            = execution.BackupReport.ComputerName;
			this.duration                = execution.BackupReport.Duration;
			this.status                  = execution.BackupReport.Status;
			this.isHiddenEngine          = execution.BackupEngine.IsHiddenEngine;
			// The engine type is stored as its enum name. EngineType parses it back.
			this.engineType              = execution.BackupEngine.BackupEngineType.ToString();

			// Keeps at most the first five conditions of the report; an empty list gives an empty
			// array.
			this.conditions              = execution.BackupReport.Conditions.Take(5).ToArray();

			this.bytes                   = execution.BackupReport.Bytes;
			this.bytesTransferred        = execution.BackupReport.DataTransferred;
			this.bytesChanged            = execution.BackupReport.BytesChanged;
			this.allBackupsSizeOnMedium  = execution.BackupReport.AllBackupsSizeOnMedium;
			this.destinationUsedSpace    = execution.BackupReport.DestinationUsedSpace;
		}

		public string ExecutionKey
		{
			get
			{
				return executionKey;
			}
		}

		public int SummaryVersion
		{
			get
			{
				return summaryVersion;
			}
		}

		public string JobName
		{
			get
			{
				return jobName;
			}
		}

		public string JobDescription
		{
			get
			{
				return jobDescription;
			}
		}

		public bool IsBackupSkipped
		{
			get
			{
				return isBackupSkipped;
			}
		}

		public bool HasVssWriterFailures
		{
			get
			{
				return hasVssWriterFailures;
			}
		}

		public string JobKey
		{
			get
			{
				return jobKey;
			}
		}

		public DateTime StartDateTime
		{
			get
			{
				return startDateTime;
			}
		}

		public string BackupLabel
		{
			get
			{
				return backupLabel;
			}
		}

		public string CustomizedBackupLabel
		{
			get
			{
				// Falls back to the report's BackupLabel when no label was set in the UI, whether
				// null or empty.
				if( string.IsNullOrEmpty( customizedBackupLabel ) ) {
					return BackupLabel;
				}
				else {
					return customizedBackupLabel;
				}
			}
		}

		public string ComputerName
		{
			get
			{
				return computerName;
			}
		}

		public TimeSpan Duration
		{
			get
			{
				return duration;
			}
		}

		public BackupReportStatus Status
		{
			get
			{
				return status;
			}
		}

		public BackupCondition[] Conditions
		{
			get
			{
				return conditions;
			}
		}

		public ulong Bytes
		{
			get
			{
				return bytes;
			}
		}

		public long BytesTransferred
		{
			get
			{
				return bytesTransferred;
			}
		}

		public long BytesChanged
		{
			get
			{
				return bytesChanged;
			}
		}

		public long AllBackupsSizeOnMedium
		{
			get
			{
				return allBackupsSizeOnMedium;
			}
		}

		public long DestinationUsedSpace
		{
			get
			{
				return destinationUsedSpace;
			}
		}

		public DateTime EndDateTime
		{
			get
			{
				// Derived rather than stored: a start of 10:00 with a 1:30 duration gives 11:30.
				return StartDateTime.Add(Duration);
			}
		}

		public BackupEngineType EngineType
		{
			get
			{
				// A null stored name is parsed as "INVALID". Enum.Parse throws an
				// ArgumentException if the name matches no BackupEngineType member.
				return (BackupEngineType)Enum.Parse(typeof(BackupEngineType), engineType ?? "INVALID");
			}
		}

		public bool IsHiddenEngine
		{
			get
			{
				return isHiddenEngine;
			}
		}

		public bool IsSuccessful(bool tolerateWarnings)
		{
			// Success always passes. Minor and major warnings pass only when tolerateWarnings is
			// true, so MajorWarnings with false gives false. Every other status gives false.
			return Status == BackupReportStatus.Success || ( tolerateWarnings && ( Status == BackupReportStatus.MinorWarnings || Status == BackupReportStatus.MajorWarnings ) );
		}

		public bool IsSuccessfulOrMinor()
		{
			return Status == BackupReportStatus.Success || Status == BackupReportStatus.MinorWarnings;
		}

		public bool LoadSettings()
		{
			// Wraps the base load with false as its argument and returns whether the load
			// succeeded, which the single-key constructor checks.
			return base.LoadSettings(false);
		}

		public void SaveSettings()
		{
			base.SaveSettings();
		}

		public void DeleteSettings()
		{
			base.DeleteSettings();
		}

		/// <summary>
		/// Deserialization constructor, which hands off to the settings base.
		/// </summary>
		public BackupJobExecutionSummary(SerializationInfo info, StreamingContext context): base(info, context)
		{
		}

		/// <summary>
		/// The storage key that load, save and delete use in the summaries store.
		/// </summary>
		[KeySetting]
		public string Key;

		[Setting] private string executionKey;
		[Setting] private int    summaryVersion;
		[Setting] private string jobKey;
		[Setting] private string jobName;
		[Setting] private string jobDescription;
		[Setting] private bool   isBackupSkipped;
		[Setting] private bool   hasVssWriterFailures;
		[Setting] private DateTime startDateTime;
		[Setting] private string backupLabel;
		[Setting] private string customizedBackupLabel;
		[Setting] private string computerName;
		[Setting] private TimeSpan duration;
		[Setting] private BackupReportStatus status;
		[Setting] private BackupCondition[] conditions;

		[Setting] private ulong bytes;
		[Setting] private long bytesTransferred;
		[Setting] private long bytesChanged;
		[Setting] private long allBackupsSizeOnMedium;
		[Setting] private long destinationUsedSpace;

		[Setting] private bool isHiddenEngine;
		[Setting] private string engineType;
	}
}
