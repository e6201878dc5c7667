/*
 * Wraps a BackupJobRuntimeStatus enum value in a comparable object and gives one shared instance
 * per value. Equality and hashing go by the wrapped value, so an instance built with the public
 * constructor still matches the shared ones. IsRunning and IsFinished group the values into
 * running and finished states, and the instance can be shown as text or as localized text.
 */
using WelmeVio.Globalization;
using System;

namespace WelmeVio.BA.BackupJobs
{
	[Serializable]
	public class BackupExecutionStatus
	{
		public static readonly BackupExecutionStatus New       = new BackupExecutionStatus(BackupJobRuntimeStatus.New);
		public static readonly BackupExecutionStatus Queued    = new BackupExecutionStatus(BackupJobRuntimeStatus.Queued);
		public static readonly BackupExecutionStatus Pending   = new BackupExecutionStatus(BackupJobRuntimeStatus.Pending);
		public static readonly BackupExecutionStatus Started   = new BackupExecutionStatus(BackupJobRuntimeStatus.Started);
		public static readonly BackupExecutionStatus Died      = new BackupExecutionStatus(BackupJobRuntimeStatus.Died);
		public static readonly BackupExecutionStatus Cancelled = new BackupExecutionStatus(BackupJobRuntimeStatus.Cancelled);
		public static readonly BackupExecutionStatus Completed = new BackupExecutionStatus(BackupJobRuntimeStatus.Completed);

		/// <summary>
		/// The wrapped value. It is set once in the constructor, and no member changes it
		/// afterwards.
		/// </summary>
		private BackupJobRuntimeStatus internalStatus;
		public BackupJobRuntimeStatus InternalStatus
		{
			get
			{
				return internalStatus;
			}
		}

		public BackupExecutionStatus(BackupJobRuntimeStatus status)
		{
			internalStatus = status;
		}

		public bool IsRunning
		{
			get
			{
				// Pending and Started count as running. New and Queued count as neither running
				// nor finished.
				return this == Pending || this == Started;
			}
		}

		public bool IsFinished
		{
			get
			{
				return this == Died || this == Cancelled || this == Completed;
			}
		}

		public override bool Equals(object obj)
		{
			// Anything that is not a BackupExecutionStatus, null included, is unequal. Two
			// instances are equal when they wrap the same value, so new
			// BackupExecutionStatus(Started) equals Started.
			BackupExecutionStatus otherStatus = obj as BackupExecutionStatus;
			if (otherStatus == null) {
				return false;
			}
			else {
				return internalStatus.Equals(otherStatus.internalStatus);
			}
		}

		public static bool operator ==(BackupExecutionStatus status1, BackupExecutionStatus status2)
		{
			// Object.Equals returns true when both sides are null, false when only one is, and
			// otherwise calls Equals above. So == compares the wrapped values, not the references.
			return Object.Equals(status1, status2);
		}

		public static bool operator !=(BackupExecutionStatus status1, BackupExecutionStatus status2)
		{
			return !Object.Equals(status1, status2);
		}

		public override int GetHashCode()
		{
			return internalStatus.GetHashCode();
		}

		public override string ToString()
		{
			return InternalStatus.ToString();
		}

		public string ToLocalizedString()
		{
			return LocalizedEnums.ToString(internalStatus);
		}
	}
}
