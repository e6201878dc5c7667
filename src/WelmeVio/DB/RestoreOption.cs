using System;
using System.Collections;
using WelmeVio.Config;
using WelmeVio.Settings;
using WelmeVio.Globalization;

namespace WelmeVio.DB
{
	/// <summary>
	/// Describes a series of backup files which are necessary to successfully perform a restore on a particular database.
	/// This option may be accompanied by several others to allow multiple restore point options for a database.
	/// </summary>
	/// <remarks>
	/// Also defines methods capable of returning the list of individual backup files to be used for a restore and informs
	/// calling code of the available protection-from time and protection-to time.
	/// </remarks>
	[Serializable]
	[SettingContext("Item text appearing per-option in the listbox in the restire time picker", "SQLrw_restset_time.jpg")]
	public class RestoreOption : IEnumerable, ICollection
	{
		[LocalizedSetting, LocalizedSettingVerification(4)]
		private static string STR_OnFromTo = "{0} on {1}, from {2} to {3}";

		private string							instance;
		private ISqlAuth						auth;
		private string							database;
		private ArrayList						backupFileSpecifications;
		private DateTime						protectionFromTime;
		private DateTime						protectionToTime;
		private BackupFileSpecification			fullBackup;
		private bool							hasDiff;
		private bool							hasTLog;

		public string Instance
		{
			get { return instance; }
		}
		public ISqlAuth Auth
		{
			get { return auth; }
		}
		public string Database
		{
			get { return database; }
		}
		public DateTime ProtectionFromTime
		{
			get { return RoundDownToNearestSecond(protectionFromTime); }
		}
		/// <summary>
		/// Drops the fraction of a second, for example 12:00:05.730 becomes 12:00:05.000.
		/// </summary>
		private DateTime RoundDownToNearestSecond(DateTime timeToRound)
		{
			long oneSecondTicks = TimeSpan.FromSeconds(1).Ticks;
			long ticksToRound = timeToRound.Ticks % oneSecondTicks;
			return timeToRound.AddTicks(ticksToRound * -1);
		}
		public DateTime ProtectionToTime
		{
			get { return RoundDownToNearestSecond(protectionToTime); }
		}
		public BackupFileSpecification FullBackup
		{
			get { return fullBackup; }
		}
		public BackupFileSpecification DiffBackup
		{
			// Relies on Add putting a differential directly after the full backup.
			get { return hasDiff ? backupFileSpecifications[1] as BackupFileSpecification : null; }
		}
		public BackupFileSpecification[] TLogBackups
		{
			get
			{
				if (!hasTLog)
					return new BackupFileSpecification[0];

				ArrayList transactionLogSpecs = new ArrayList();
				foreach(BackupFileSpecification spec in backupFileSpecifications)
					if (spec.Type == BackupType.TransactionLog)
						transactionLogSpecs.Add(spec);
				return (BackupFileSpecification[])transactionLogSpecs.ToArray(typeof(BackupFileSpecification));
			}
		}
		internal bool HasDiff
		{
			get { return hasDiff; }
		}
		internal bool HasTLog
		{
			get { return hasTLog; }
		}

		public RestoreOption(string instance, ISqlAuth auth, string database)
		{
			this.instance	= instance;
			this.auth		= auth;
			this.database	= database;

			backupFileSpecifications	= new ArrayList();
		}

		/// <summary>
		/// Begins a new chain that reuses only the full backup of the existing option.
		/// </summary>
		public RestoreOption(RestoreOption existing)
		{
			this.instance = existing.Instance;
			this.auth = existing.Auth;
			this.database = existing.Database;
			backupFileSpecifications = new ArrayList();
			if (existing.FullBackup != null)
				this.Add(existing.FullBackup);
		}

        /// <summary>
        /// the array of backup files to be included in a restore to the given pointInTime.
        /// </summary>
		public BackupFileSpecification[] this[DateTime pointInTime]
		{
			get
			{
				// Times outside the window return null, not an empty array.
				if ((pointInTime < ProtectionFromTime) || (pointInTime > ProtectionToTime))
					return null;

				ArrayList specsToRestore = new ArrayList();
				foreach (BackupFileSpecification spec in backupFileSpecifications)
				{
					// All files that start at or before the point are taken, plus the first one
					// that starts after it, because the log covering that point lies in that file.
					if (spec.BackupStartDate > pointInTime)
					{
						specsToRestore.Add(spec);
						break;
					}
					else
					{
						specsToRestore.Add(spec);
					}
				}
					
				return (BackupFileSpecification[])specsToRestore.ToArray(typeof(BackupFileSpecification));
			}
		}

		public DateTime GetClosestAvailableTime(DateTime preferredTime)
		{

			if (preferredTime <= ProtectionFromTime)
				return ProtectionFromTime;
			else if (preferredTime >= ProtectionToTime)
				return ProtectionToTime;
			else
				return preferredTime;
		}

		static RestoreOption()
		{
			LocalizedSettings.Load(typeof(RestoreOption));
		}

		public void Add(BackupFileSpecification spec)
		{
			// The full backup must come first, and every later check depends on this.
			if (backupFileSpecifications.Count == 0)
			{
				if (spec.Type != BackupType.Full)
					throw new InvalidOperationException("First backup file in RestoreOption must be a Full");
				fullBackup = spec;
			}

			if (spec.Type == BackupType.Full || spec.Type == BackupType.Differential)
			{
				if (spec.Type == BackupType.Full && backupFileSpecifications.Count > 0)
					throw new InvalidOperationException("Only one Full backup can be added to a RestoreOption");
				else
					if (spec.Type == BackupType.Differential)
					{
						if (hasTLog)
							throw new InvalidOperationException("After transaction log backups have been added to a RestoreOption, only further tlogs can be added");
						hasDiff = true;
					}
				// A full or differential backup restores only to its own start time, so the window
				// collapses to that instant.
				protectionFromTime		= spec.BackupStartDate;
				protectionToTime		= spec.BackupStartDate;
			} else
			{
				if (spec.Type != BackupType.TransactionLog)
					throw new InvalidOperationException("Invalid backup type for file");

				hasTLog = true;
				// the t-log backup file is actually flushed a fraction of a second after the backups starts, so
				//    must adjust the protecttion-to time accordingly to allow restores to next backup file to
				//    proceed
				protectionToTime = spec.BackupStartDate.Subtract(TimeSpan.FromMilliseconds(5d));
			}

			backupFileSpecifications.Add(spec);
		}

		public override string ToString()
		{
			return String.Format(STR_OnFromTo, database, Instance, ProtectionFromTime.ToShortTimeString(), ProtectionToTime.ToShortTimeString());
		}

		public string Text
		{
			get { return ToString(); }
		}

		#region ICollection Members

		public void CopyTo(Array array, int index)
		{
			backupFileSpecifications.CopyTo(array, index);
		}

		public int Count
		{
			get { return backupFileSpecifications.Count; }
		}

		public bool IsSynchronized
		{
			get { return backupFileSpecifications.IsSynchronized; }
		}

		public object SyncRoot
		{
			get { return backupFileSpecifications.SyncRoot; }
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return backupFileSpecifications.GetEnumerator();
		}

		#endregion

	}
}
