/*
 * Serialises NTBackup job launches across all schemes through one shared object. Every instance
 * method forwards to the object from GetInstance, so only that object's three timestamps count.
 * SetDependency records a launch, SignalJobStarted and SignalJobEnded mark the actual run,
 * ResetDependency marks an end, and CleanupDependency returns all three to their idle values.
 * RefreshDependency reads the timestamps to decide whether another job may start. It refuses while
 * an unanswered launch is under 120 seconds old and while a run has gone on for less than a day.
 * Otherwise it allows a job only after 30 seconds have passed since the last end.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.BA.BackupJobs;
using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupEngines.NTBackup
{
	[Serializable()]
	[ClassSetting(ClassSectionType.NonSettingKeys)]
	public class NTBackupEngineDependency : BackupJobDependency
	{
		[NonSetting()]
		private const int WAIT_TIME_BETWEEN_JOBS = 30; // seconds
		[NonSetting()]
		private const int LAUNCH_TIMEOUT = 120; // seconds

		[NonSetting()]
		private static NTBackupEngineDependency StaticInstance;

		[NonSetting()]
		private DateTime lastJobLaunchTime = DateTime.MinValue;
		[NonSetting()]
		private DateTime lastJobStartTime = DateTime.MinValue;
		/// <summary>
		/// Starts 30 seconds in the past so that, once the clock has moved on at all, a fresh
		/// instance passes the wait check in RefreshDependency.
		/// </summary>
		[NonSetting()]
		private DateTime lastJobEndTime = DateTimeEx.Now.Subtract(new TimeSpan(0, 0, WAIT_TIME_BETWEEN_JOBS));

		public NTBackupEngineDependency()
		{
		}

		public NTBackupEngineDependency(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Creates the shared instance on first call. Instances made by the public or
		/// deserialization constructors are different objects, and their methods forward to this
		/// one.
		/// </summary>
		public static NTBackupEngineDependency GetInstance() 
		{
			if (StaticInstance == null) 
			{
				StaticInstance = new NTBackupEngineDependency();
			}
			return StaticInstance;
		}

		public override bool RefreshDependency(BackupJobRuntimeState runtimeState)
		{
			// Any other instance defers to the shared one, so every job sees the same timestamps.
			if (this != GetInstance())
				return GetInstance().RefreshDependency(runtimeState);

			// A launch newer than the last end has not been followed by an end yet. Example:
			// launched at 10:00:00 and refreshed at 10:01:00 gives now minus 120 s = 09:59:00,
			// which is before the launch, so the job counts as still starting and false is
			// returned.
			if (lastJobLaunchTime > lastJobEndTime) 
			{
				DateTime currentTime = DateTimeEx.Now;
				if (currentTime.Subtract(new TimeSpan(0,0,LAUNCH_TIMEOUT)) < lastJobLaunchTime) 
				{
					// The job is still being started
					return false;
				}
			}

			// A start newer than the last end means a run is in progress. It blocks other jobs for
			// up to a day. After that, true is returned but no timestamp changes, so later
			// refreshes also return true.
			if (lastJobStartTime > lastJobEndTime) 
			{
				DateTime currentTime = DateTimeEx.Now;
				if (currentTime.AddDays(-1) > lastJobStartTime) 
				{
					// The job has been running for over a day. Don't allow multiple jobs from different schemes to run, but
					// remove the current job if it has been running for more than a day.
					EventLog.LogDebug("NTBackup Engine", "Detected that a job had been running for over a day. Resetting the dependency.");
					return true;
				}
				return false;
			}
			
			// Idle case: requires 30 seconds since the last end. Ended 10:00:00, refreshed
			// 10:00:20: 09:59:50 is not after the end, so false. Refreshed 10:00:31: 10:00:01 is
			// after it, so true.
			if (DateTimeEx.Now.Subtract(new TimeSpan(0, 0, WAIT_TIME_BETWEEN_JOBS)) > lastJobEndTime)  
			{
				return true;
			}
			return false;
		}

		public override void SetDependency(BackupJobExecution execution)
		{
			if (this != GetInstance()) 
			{
				GetInstance().SetDependency(execution);
				return;
			}

			// don't track the start as another job might be running - use job launch time instead to track these.
			this.lastJobLaunchTime = DateTimeEx.Now;
			EventLog.LogDebug("NTBackup Engine", "Signal job launched at " + this.lastJobLaunchTime.ToString());
		}

		public override void ResetDependency(BackupJobExecution execution, bool executionDied)
		{
			if (this != GetInstance()) 
			{
				GetInstance().ResetDependency(execution, executionDied);
				return;
			}

			// An end later than both the launch and the start clears the two blocking checks in
			// RefreshDependency, leaving only the 30-second wait.
			this.lastJobEndTime = DateTimeEx.Now;
			
			if (executionDied)
				EventLog.LogDebug("NTBackup Engine", "Signal job died at " + this.lastJobEndTime.ToString());
			else
				EventLog.LogDebug("NTBackup Engine", "Signal job finalised at " + this.lastJobEndTime.ToString());
		}
	
		public override void CleanupDependency(BackupJobExecution execution)
		{
			if (this != GetInstance()) 
			{
				GetInstance().CleanupDependency(execution);
				return;
			}

			// Back to the constructor's state: MinValue can never exceed the end time, so both
			// blocking checks pass at once.
			this.lastJobLaunchTime = DateTime.MinValue;
			this.lastJobStartTime = DateTime.MinValue;
			this.lastJobEndTime = DateTimeEx.Now.Subtract(new TimeSpan(0, 0, WAIT_TIME_BETWEEN_JOBS));
		}

		public void SignalJobStarted()
		{
			if (this != GetInstance()) 
			{
				GetInstance().SignalJobStarted();
				return;
			}
			
			this.lastJobStartTime = DateTimeEx.Now;
			EventLog.LogDebug("NTBackup Engine", "Signal job started at " + this.lastJobStartTime.ToString());
		}

		public void SignalJobEnded()
		{
			if (this != GetInstance()) 
			{
				GetInstance().SignalJobEnded();
				return;
			}
			
			this.lastJobEndTime = DateTimeEx.Now;
			EventLog.LogDebug("NTBackup Engine", "Signal job ended at " + this.lastJobEndTime.ToString());
		}
	}
}
