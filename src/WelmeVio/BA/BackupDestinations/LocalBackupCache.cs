/*
 * Applies retention policies for backup caches on top of BackupCache's cleanup routines. The local
 * variant runs the count- and age-based rules once in ActivateCache and, for any other type,
 * starts a background loop that calls ProcessCheck once a second until DeactivateCache clears
 * isRunning or failures pile up. The remote variant has no thread, and each
 * ActivateCache(spaceRequired) call runs one cleanup sized for the coming backup. The comparer
 * orders cache entries by timestamp, then by name.
 */
using WelmeVio.Traverser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Functional;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupDestinations
{
	[Serializable]
    [ClassSetting(ClassSectionType.BackupDestination)]
	public class LocalBackupCache : BackupCache
	{
		protected const int ThreadSleepTime = 1000;

		[NonSetting()]
		private volatile bool isRunning;
		[NonSetting()]
		private bool isStopped;

		public LocalBackupCache(BackupCache copy): base(copy) { }

		public LocalBackupCache(BackupCache copy, CatalogueGetter getCatalogues) : base(copy, getCatalogues) { }

		protected LocalBackupCache()
		{

		}

		/// <summary>
		/// Also reads false before the background thread has started, so it only means "finished"
		/// once ActivateCache has started the loop.
		/// </summary>
		public bool IsStopped { get { return isStopped; } }

		protected bool StartupCheck() { return StartupCheck(Maybe<Traverser.Path.Component>.Nothing); }

		protected bool StartupCheck(Maybe<Traverser.Path.Component> nextBackup)
		{
			bool allClear = true;

			switch (Type)
			{
				case BackupCacheType.KeepNumberOfBackups:
					KeepNumberOfBackups(nextBackup);
					// Returning false means the type was fully handled here, so ActivateCache
					// starts no background thread for it.
					allClear = false;
					break;
				case BackupCacheType.KeepNumberOfDaysOld:
					KeepNumberOfDaysOld(nextBackup);
					allClear = false;
					break;
			}

			return allClear;
		}




		/// <summary>
		/// Types not listed here do nothing on each pass, so for them the thread only idles until
		/// it is deactivated.
		/// </summary>
		protected void ProcessCheck()
		{
			switch (Type)
			{
				case BackupCacheType.LeaveSpaceOnDisk:
					LeaveSpaceOnDisk(SpaceLeftOnDisk);
					break;
				case BackupCacheType.MaxCacheSize:
					MaxCacheSize(SizeOfCache); 
					break;
				case BackupCacheType.DeleteAsNecessary:
					DeleteAsNecessary(CriticalSpaceToLeave_DuringProcess);
					break;
			}
		}

		private void Run()
		{
			isStopped = false;
			int errCount = 0;
			while (isRunning)
			{
				try
				{
					if (!isRunning) break;
					ProcessCheck();
					// Resetting after a success makes only consecutive failures count toward the
					// limit.
					errCount = 0;
					System.Threading.Thread.Sleep(ThreadSleepTime);
				}
				catch (Exception e)
				{
					// Failures sleep too, so 61 failures in a row span about a minute, matching the
					// logged message.
					if (errCount++ > 60)
					{
						// The comparison uses the value before incrementing, so the loop gives up
						// on the 62nd consecutive failure.
						LogError(ErrorLevel.Warning, "xxxx", "ProcessCheck failed for 60 seconds", e);
						break;
					}
					System.Threading.Thread.Sleep(ThreadSleepTime);
					
                }
			}
			// Set on every exit path, both a normal stop and the error break.
			isStopped = true;
		}



		public override void ActivateCache()
		{
			if (StartupCheck())
			{
				isRunning = true;
				System.Threading.ThreadStart thread = new System.Threading.ThreadStart(Run);
				System.Threading.Thread backgroundThread = new System.Threading.Thread(thread);
				// A background thread does not keep the process alive on exit.
				backgroundThread.IsBackground = true;
				backgroundThread.Name = "PrineRex Local Backup Cache";
				backgroundThread.Start();
			}
		}

        public override void ActivateCache(long spaceRequired)
		{
            throw new Exception("ActivateCache(long spaceRequired) not implemented for threaded cache");
		}

		public override void DeactivateCache()
		{
			// Does not wait for the loop, which may still run one more ProcessCheck and sleep;
			// poll IsStopped to know when it has ended.
			isRunning = false;
		}

		public override bool HasThread()
		{
			return true;
		}


		public override void CleanupCache()
		{
			// Only this type needs work after the main backup, and any other type is left alone.
			if (Type == BackupCacheType.PurgeAfterMainBackup)
				PurgeBackups();
		}


		public LocalBackupCache(SerializationInfo info, StreamingContext context)
			: base(info, context) {}
	}



	public class FileLastWriteTimeComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			DateTime dx = ((CacheFileInfo)x).DateTime;
			DateTime dy = ((CacheFileInfo)y).DateTime;
			if (dx == dy)
				return ((CacheFileInfo)x).Name.CompareTo(((CacheFileInfo)y).Name);
			else if (dx > dy)
				return 1;
			else
				return -1;
		}
	}


	[Serializable]
    [ClassSetting(ClassSectionType.BackupDestination)]

	public class RemoteBackupCache: BackupCache
	{
		const string STR_NoSuchCacheType = "No such cache type";


		public RemoteBackupCache(BackupCache copy)
			: base(copy) {}


		protected RemoteBackupCache()
		{
		}



		/// <summary>
		/// Performs the cleanup.  How much space will be needed?
		/// </summary>
		/// <param name="spaceRequired">How much space will we need, in bytes.</param>
		private void CleanupCache(long spaceRequired)
		{
			switch (Type)
			{
				case BackupCacheType.KeepNumberOfBackups:
                    KeepNumberOfBackups();
					break;
				case BackupCacheType.KeepNumberOfDaysOld:
					KeepNumberOfDaysOld();
					break;
				case BackupCacheType.LeaveSpaceOnDisk:
					// The threshold passed is raised by the coming backup's size, e.g. 1,000 + 200
					// = 1,200.
					LeaveSpaceOnDisk(SpaceLeftOnDisk + spaceRequired);
					break;
				case BackupCacheType.MaxCacheSize:
					// The limit passed is lowered by the coming backup's size, e.g. 5,000 − 200 =
					// 4,800, leaving room for it inside the limit.
					MaxCacheSize(SizeOfCache - spaceRequired);
					break;
				case BackupCacheType.DeleteAsNecessary:
					DeleteAsNecessary(CriticalSpaceToLeave_UpFront + spaceRequired);
					break;
				case BackupCacheType.Unmanaged:
					break;
				default:
					// PurgeAfterMainBackup also lands here, since this variant has no post-backup
					// purge.
					throw new NotSupportedException(STR_NoSuchCacheType);
			}
		}


		#region IBackupCache Members

		public override void ActivateCache()
		{
			// This variant only supports activation with a known size, through the overload below.
			throw new NotSupportedException();
		}


        public override void ActivateCache(long spaceRequired)
        {
			CleanupCache(spaceRequired);
		}

		public override void DeactivateCache()
		{

		}

		public override bool HasThread()
		{
			return false;
		}

		public override void CleanupCache()
		{
		}

		#endregion


		#region ISerializable Members

		public RemoteBackupCache(SerializationInfo info, StreamingContext context) : base(info, context) {}

		#endregion
	}
}
