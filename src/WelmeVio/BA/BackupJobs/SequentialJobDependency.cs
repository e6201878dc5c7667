/*
 * A dependency that, when the job's engine is set to Queue, keeps an execution from starting while
 * another execution of the job is running. It needs no setup, and both reset and cleanup simply
 * mark it met.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupJobs
{
	[ClassSetting(ClassSectionType.Dependency)]
	[Serializable]
	public class SequentialJobDependency : BackupJobDependency
	{
		[Setting]
		private BackupJob job;

		public SequentialJobDependency(BackupJob job)
		{
			this.job = job;
		}

		public override bool RefreshDependency(BackupJobRuntimeState runtimeState)
		{
			// With no runtime state, the last stored result is returned unchanged. Otherwise the
			// result is recomputed and stored in DependencyMet.
			if (runtimeState == null)
			{
				return base.DependencyMet;
			}
			if (this.job.BackupEngine.JobParallelExecutionOption != ParallelExecutionOption.Queue)
			{
				base.DependencyMet = true;
			}
			else
			{
				base.DependencyMet = !runtimeState.IsJobRunning();
			}
			return base.DependencyMet;
		}

		public override void SetDependency(BackupJobExecution execution)
		{
		}

		public override void ResetDependency(BackupJobExecution execution, bool executionDied)
		{
			// Marks the dependency met through CleanupDependency, whether or not the execution
			// died.
			this.CleanupDependency(execution);
		}

		public override void CleanupDependency(BackupJobExecution execution)
		{
			base.DependencyMet = true;
		}

		public SequentialJobDependency(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
