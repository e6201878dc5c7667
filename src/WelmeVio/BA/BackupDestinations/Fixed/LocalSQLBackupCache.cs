/*
 * Cache that prunes a local SQL backup store according to its configured type. ActivateCache first
 * runs a one-time startup check. The keep-by-count and keep-by-age types are pruned once and start
 * no thread. Any other type starts a worker that calls ProcessCheck every second until
 * DeactivateCache clears isRunning. Space-based types are enforced in that loop, and the
 * purge-after-backup type is handled only by CleanupCache.
 */
using System;
using System.Data.SQLite;
using System.Threading;
using WelmeVio.BA.BackupDestinations.Fixed.SQL;
using WelmeVio.Logging;
using System.Runtime.Serialization;

using WelmeVio.Settings;
using WelmeVio.Security.Cryptography;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [Serializable, ClassSetting(ClassSectionType.ClassInstance)]
    public class LocalSQLBackupCache : SQLBackupCache
    {
        private const string STR_ActivateCachelongSpaceRequiredNotImplementedForT = "ActivateCache(long spaceRequired) not implemented for threaded cache";
        private const int ThreadSleepTime = 1000;

        #region Members

        /// <summary>
        /// Read by the worker thread on each loop pass; ActivateCache sets it and DeactivateCache
        /// clears it.
        /// </summary>
        [NonSetting]
        private bool isRunning;

        #endregion

        #region Constructors
        public LocalSQLBackupCache(BackupCache copy) : base(copy) { }
        protected LocalSQLBackupCache() { }
        public LocalSQLBackupCache(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion

        #region Startup Check
        /// <summary>
        /// Returns false when the type was fully handled by a one-time prune, which tells
        /// ActivateCache not to start the thread. All other types return true.
        /// </summary>
        protected bool StartupCheck()
        {
            bool result = true;

            switch (Type)
            {
                case BackupCacheType.KeepNumberOfBackups:
                    KeepNumberOfBackups();
                    result = false;
                    break;

                case BackupCacheType.KeepNumberOfDaysOld:
                    KeepNumberOfDaysOld();
                    result = false;
                    break;
            }

            return result;
        }
        #endregion

        #region Process Check

        /// <summary>
        /// Enforces only the three space-based types. The loop still runs for other types, but each
        /// pass does nothing.
        /// </summary>
        protected void ProcessCheck()
        {
            switch (this.Type)
            {
                case BackupCacheType.LeaveSpaceOnDisk:
                    this.LeaveSpaceOnDisk(this.SpaceLeftOnDisk);
                    break;
                case BackupCacheType.MaxCacheSize:
                    this.MaxCacheSize(this.SizeOfCache);
                    break;
                case BackupCacheType.DeleteAsNecessary:
                    this.DeleteAsNecessary(this.CriticalSpaceToLeave_DuringProcess);
                    break;
            }
        }
        #endregion

        #region Run Thread

        /// <summary>
        /// The error counter counts consecutive failures and resets after any successful check. The
        /// loop ends on the 62nd failure in a row, roughly a minute at one-second sleeps. It also
        /// ends after the current pass once isRunning is false.
        /// </summary>
        private void Run()
        {
            int numSQLErrors = 0;

            while (this.isRunning)
            {
                try
                {
                    Thread.Sleep(ThreadSleepTime);

                    this.ProcessCheck();

                    numSQLErrors = 0;
                }
                catch (Exception ex)
                {
                    numSQLErrors++;

                    if (numSQLErrors > 61)
                    {
                        this.LogError(ErrorLevel.Critical, "xxxx", "ProcessCheck failed for 60 seconds", ex);
                        break;
                    }
                }
            }
        }
        #endregion

        #region Activate/Deactivate Cache

        public override void ActivateCache()
        {
            bool shouldWeActivate = StartupCheck();

            if (shouldWeActivate)
            {
                this.isRunning = true;

                ThreadStart threadStart = new ThreadStart(this.Run);
                Thread thread = new Thread(threadStart);
                // The thread is not kept or joined; stopping relies only on DeactivateCache
                // clearing the flag.
                thread.Start();
            }
        }

        /// <summary>
        /// Always throws, so callers that pass a required size cannot use this cache type.
        /// </summary>
        public override void ActivateCache(long spaceRequired)
        {
            throw new Exception(STR_ActivateCachelongSpaceRequiredNotImplementedForT);
        }

        public override void DeactivateCache()
        {
            this.isRunning = false;
        }
        #endregion

        #region CleanupCache
        /// <summary>
        /// Purges only for PurgeAfterMainBackup; other types do nothing here.
        /// </summary>
        public override void CleanupCache()
        {
            if (this.Type == BackupCacheType.PurgeAfterMainBackup)
            {
                this.PurgeBackups();
            }
        }
        #endregion

        #region Has Local Cache override
        public override bool HasThread()
        {
            return true;
        }
        #endregion
    }
}
