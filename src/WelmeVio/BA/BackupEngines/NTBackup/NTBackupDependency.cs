using System;
using System.Runtime.Serialization;
using System.Diagnostics;

using WelmeVio.Security;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.BA.Core;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Globalization;
using WelmeVio.VBUtils;

namespace WelmeVio.BA.BackupEngines.NTBackup
{
	/// <summary>
	/// Summary description for NTBackupDependency
	/// </summary>
	[ClassSetting(ClassSectionType.NonStatic), Serializable]
	public class NTBackupDependency : BackupJobDependency
	{
		#region Statics

		[StaticSetting]
		private static string STR_Ntbackupexe = "ntbackup";
		[LocalizedSetting]
		private static string STR_CouldntKillRunningNtbackupProcess = "Couldn't kill running ntbackup process";

		[NonSetting]
		private static NTBackupDependency StaticInstance;

		static NTBackupDependency() 
		{
			StaticSettings.Load(typeof(NTBackupDependency));
		}

		/// <summary>
		/// Lazily creates the single shared instance, loads its saved settings and refreshes it
		/// once with no runtime state. This is not thread-safe: two first callers could each create
		/// an instance.
		/// </summary>
		public static NTBackupDependency GetInstance()
		{
			if (NTBackupDependency.StaticInstance == null)
			{
				NTBackupDependency.StaticInstance = new NTBackupDependency();
				NTBackupDependency.StaticInstance.LoadSettings();
				NTBackupDependency.StaticInstance.RefreshDependency(null);
			}
			return NTBackupDependency.StaticInstance;
		}

		#endregion

		#region Overrides

		public override bool RefreshDependency(BackupJobRuntimeState runtimeState)
		{
			// Every public entry point forwards to the shared instance, so the saved state is only
			// ever read and written in one place.
			if (this != StaticInstance)
			{
				return GetInstance().RefreshDependency(runtimeState);
			}
			else
			{
				bool oldValue = this.DependencyMet;
				bool dependencyMet = true;
				if (Execution != null) 
				{
					// Check that the Execution has not finished
					dependencyMet = !Execution.CurrentStatus.IsRunning;
					// A process id of 0 means no ntbackup process is being tracked, so the
					// dependency is met as soon as the execution stops running.
					if (dependencyMet && ntBackupProcessId != 0)
					{
						Process p = null;
						try
						{
							p = Process.GetProcessById(this.ntBackupProcessId);
						} 
						catch (Exception ex)
						{
							WelmeVio.Logging.EventLog.UnsavedLog(ex.ToString());
						}

						// Also check that the process is running and it's the correct
						// process :). Sometimes a process might finish in a really short
						// interval of time and the OS might claim back the same process Id
						// we're storing here.
						if (p != null && !p.ProcessName.ToLower().StartsWith("ntba"))
						{
							p = null;
						}

						// Check whether the dependency is hanged. If the process is hanged for 
						// more than the specified timeout interval, then the dependency fails to 
						// refresh.
						dependencyMet = (p == null || p.HasExited);
						// The timeout is only enforced when the engine is an NTBackupEngine. With
						// any other engine, a live process keeps the dependency unmet
						// indefinitely.
						if (!dependencyMet && this.Execution.BackupEngine is NTBackupEngine)
						{
							int timeout = ((NTBackupEngine)Execution.BackupEngine).TimeoutPeriod;
							// The timeout counts from the start time recorded by UpdateDependency.
							// For example, a start at 10:00 with a 30-minute timeout expires after
							// 10:30. MaxValue is used when no process is tracked, and SafeAdd
							// keeps that from overflowing, so it never expires.
							if (DateTimeEx.SafeAdd(ntBackupProcessStartTime, TimeSpan.FromMinutes(timeout)) 
								< DateTimeEx.Now)
							{
								KillAllNTBackupProcesses();
								dependencyMet = true;
							}
						}
					}
				}

				this.DependencyMet = dependencyMet;
				// Cleanup runs only on the transition from unmet to met, so repeated refreshes do
				// not clear state twice.
				if (dependencyMet && !oldValue)
				{
					CleanupDependency(Execution);
				}

				return this.DependencyMet;
			}
		}
		
		#endregion

		#region Properties

		[NonSetting]
		private BackupJobExecution execution;
		public BackupJobExecution Execution
		{
			get 
			{
				if (this.execution == null && this.executionKey != null)
				{
					// Rebuilt from the persisted key after a reload, because the execution object
					// itself is not saved.
					this.execution = new BackupJobExecution(this.executionKey);
				}
				return this.execution;
			}
		}

		[Setting]
		private string executionKey;

		[Setting]
		private int ntBackupProcessId;
		public int NTBackupProcessId
		{
			get { return this.ntBackupProcessId; }
		}

		/// <summary>
		/// MaxValue means no tracked process start time.
		/// </summary>
		[Setting]
		private DateTime ntBackupProcessStartTime = System.DateTime.MaxValue;

		#endregion

		#region Methods

		public bool IsNTBackupRunning()
		{
			if (this != StaticInstance)
			{
				return GetInstance().IsNTBackupRunning();
			}
			else
			{
				return (GetNTBackupProcesses().Length > 0);
			}
		}
		
		private Process[] GetNTBackupProcesses()
		{
			return Process.GetProcessesByName(STR_Ntbackupexe);
		}

		public bool KillAllNTBackupProcesses()
		{
			if (this != StaticInstance)
			{
				return GetInstance().KillAllNTBackupProcesses();
			}
			else
			{
				bool result = true;
				// Kill the extra processes
				Process[] ntBackupProcesses = GetNTBackupProcesses();
				foreach (Process p in ntBackupProcesses) 
				{
					try
					{
						p.Kill();
					}
					catch (Exception ex)
					{
						LogError(ErrorLevel.Error, LogCategory.CannotKillProcesses,
							 STR_CouldntKillRunningNtbackupProcess, ex);
						result = false;
					}
				}
				// This reports success if every Kill call succeeded, or if no ntbackup process
				// remains despite failures.
				return result || !IsNTBackupRunning();
			}
		}

		#endregion

		#region Constructors

		private NTBackupDependency() : base() {}

		public NTBackupDependency(SerializationInfo info, StreamingContext context) : base(info, context) 
		{
		}
			
		#endregion

		#region BackupJobDependency implementation

		public override void SetDependency(BackupJobExecution execution)
		{
			if (this != StaticInstance)
			{
				GetInstance().SetDependency(execution);
				return ;
			}

			// Tracking is reset and saved before any processes are killed, so a stale id from the
			// previous job is never checked.
			this.executionKey = execution.Key;
			this.execution = execution;
			this.ntBackupProcessId = 0;
			this.ntBackupProcessStartTime = System.DateTime.MaxValue;
			this.SaveSettings();

			// The cast throws if the execution does not use an NTBackupEngine.
			NTBackupEngine engine = (NTBackupEngine)execution.BackupEngine;
			if (engine.EndNTBackupProcesses)
			{
				KillAllNTBackupProcesses();
			}
		}

		/// <summary>
		/// Sets the process Id of the running instance of NTBACKUP.
		/// </summary>
		/// <param name="ntBackupProcessId">The process Id of the running instance of NTBACKUP (if any).</param>
		internal void UpdateDependency(int ntBackupProcessId)
		{
			if (this != StaticInstance)
			{
				GetInstance().UpdateDependency(ntBackupProcessId);
				return ;
			}

			// 0 indicates NTBACKUP is being executed by a sub process initiated by it.
			if (ntBackupProcessId == 0)
			{
				// This clears the execution key as well. The id and start time are then set, so
				// afterwards only the execution is unset.
				ResetDependency(null, false);
			}

			this.ntBackupProcessId = ntBackupProcessId;
			// Set the start time at the last moment to avoid the potential of timeout
			// while an NTBACKUP process is being killed.
			this.ntBackupProcessStartTime = DateTimeEx.Now;
			this.SaveSettings();
		}

		public override void CleanupDependency(BackupJobExecution execution)
		{
			if (this != StaticInstance)
			{
				GetInstance().CleanupDependency(execution);
				return ;
			}

			// Releases the job by clearing the key, the id and the start time, and persists that
			// so a restart does not wait on a finished job.
			this.executionKey = null;
			this.execution = null;
			this.ntBackupProcessId  = 0;
			this.ntBackupProcessStartTime = System.DateTime.MaxValue;
			this.SaveSettings();
		}

		public override void ResetDependency(BackupJobExecution execution, bool executionDied)
		{
			if (this != StaticInstance)
			{
				GetInstance().ResetDependency(execution, executionDied);
				return ;
			}

			CleanupDependency(execution);
		}
	
		#endregion
	}
}
