/*
 * Holds the settings of a backup cache and prunes old backups from its directory by age, by count,
 * by total cache size or by free disk space. Each pruning path reads its candidates through
 * GetBackupFilesByDate, oldest first. It removes them through DeleteFile or DeleteOrRenameFile,
 * which record every outcome in lists exposed as SuccessfullyDeleted and UnsuccessfullyDeleted.
 * File access goes through an ICacheIO that Init creates lazily and whose catalogue getter is kept
 * in step with the getCatalogues field. Subclasses supply the activation methods, which throw
 * here, and may override how backups are listed and measured.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using WelmeVio.Collections;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Traverser;
using IDesign.Helpers;

namespace WelmeVio.BA.BackupDestinations
{
    [Serializable]
    [ClassSetting((ClassSectionType)6)]
    [SettingContext("Dynamic error messages shown in a report if files were unable to be deleted", "")]
    public class BackupCache : SettingsBase, IExecutionDictionaryConsumer
    {
        [Setting]
        public BackupCacheType Type;

        [Setting]
        public long SpaceLeftOnDisk;

        [Setting]
        public long SizeOfCache;

        [Setting]
        private string directory;

        /// <summary>
        /// Extra extensions copied onto each file's AdditionalFileToDeleteExtension list before it
        /// is removed. The field is not a setting, and the copy constructor does not copy it.
        /// </summary>
        [NonSetting]
        public List<string> AdditionalFilesToDeleteExtension = new List<string>();

        [StaticSetting] 
        private static long CriticalSpaceLeft_DuringProcess = 524288000L; // 500 MB
        [StaticSetting] 
        private static long CriticalSpaceLeft_UpFront = 52428800L; // 50MB 

        public virtual long CriticalSpaceToLeave_DuringProcess
        {
            get { return CriticalSpaceLeft_DuringProcess; }
        }

        public virtual long CriticalSpaceToLeave_UpFront
        {
            get { return CriticalSpaceLeft_UpFront; }
        }

        /// <summary>
        /// Reading returns whatever text the TranslateRequested handlers produce from the stored
        /// value. Writing stores the value untranslated.
        /// </summary>
        public string Directory
        {
            get { return RequestTranslate(directory, new string[0]); }
            set { directory = value; }
        }

        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsFileOpen = "{0} - The file is used by another process: {1}";

        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsSecurity = "{0} - The backup user does not have the required permissions: {1}";

        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsUnauthorised = "{0} - The path is a directory: {1}";

        [LocalizedSetting]
        [LocalizedSettingVerification(3)]
        private static string lsUnknown = "{0} - {1}: {2}";

        /// <summary>
        /// Only files dated strictly before this moment count as existing backups, so anything
        /// written after the object was created is never pruned.
        /// </summary>
        [NonSetting]
        protected DateTime instantiationTime = DateTimeEx.Now;

        [NonSetting]
        protected ArrayList successfullyDeleted = new ArrayList();

        /// <summary>
        /// This list holds messages at the same indices as the paths in unsuccessfullyDeleted.
        /// DeleteOrRenameFile always adds to or removes from both lists together to keep them
        /// aligned.
        /// </summary>
        [NonSetting]
        protected ArrayList unsuccessfullyDeletedReport = new ArrayList();

        [NonSetting]
        protected ArrayList unsuccessfullyDeleted = new ArrayList();

        [Setting]
        public int NumberOfBackupsToKeep = 1;

        [Setting]
        public int NumberOfDaysToKeep = 1;

        [NonSetting]
        protected ICacheIO cacheIO = null;

        /// <summary>
        /// Supplies the catalogues that refer to a backup directory; it defaults to noCatalogues,
        /// which yields an empty sequence.
        /// </summary>
        [NonSetting]
        protected CatalogueGetter getCatalogues = noCatalogues;

        public string[] SuccessfullyDeleted { get { return (string[])successfullyDeleted.ToArray(typeof(string)); } }
        public string[] UnsuccessfullyDeleted { get { return (string[])unsuccessfullyDeletedReport.ToArray(typeof(string)); } }
        public ICacheIO CacheIO { get { return cacheIO; } set { cacheIO = value; } }

        protected BackupCache(BackupCache copy) : this(copy, noCatalogues) { }
        /// <summary>
        /// Copies the stored settings and the ICacheIO reference, but the deletion lists and the
        /// extra extensions start empty. updateCatalogues then hands the new getter to that
        /// ICacheIO object.
        /// </summary>
        protected BackupCache(BackupCache copy, CatalogueGetter getCatalogues)
        {
            this.cacheIO = copy.CacheIO;
            this.Type = copy.Type;
            this.NumberOfBackupsToKeep = copy.NumberOfBackupsToKeep;
            this.NumberOfDaysToKeep = copy.NumberOfDaysToKeep;
            this.SpaceLeftOnDisk = copy.SpaceLeftOnDisk;
            this.SizeOfCache = copy.SizeOfCache;
            this.directory = copy.directory;
            this.getCatalogues = getCatalogues;
            updateCatalogues();
        }

        public virtual string[] BackupFileExtensions
        {
            get { return backupFileExtensions; }
        }

        [StaticSetting]
        private static string[] backupFileExtensions = new[] { ".bkf", ".bkf.gz", ".bkf.bz2", ".bkf.7z", ".bkf.zip", ".bkf.7z.exe", ".bkf.zip.exe", ".zip" };

        public BackupCache()
            : this(false)
        {
        }

        /// <summary>
        /// Init runs first, so CacheIO exists with the default empty catalogue getter. True selects
        /// PurgeAfterMainBackup and false selects DeleteAsNecessary.
        /// </summary>
        public BackupCache(bool allowPurgeAfterBackupOption)
        {
            Init();
            if (allowPurgeAfterBackupOption) Type = BackupCacheType.PurgeAfterMainBackup;
            else Type = BackupCacheType.DeleteAsNecessary;
        }

        /// <summary>
        /// Creates a FileCacheIO only when none is set, so a CacheIO assigned or copied earlier is
        /// kept. It is also called after deserialization because cacheIO is not a setting and may
        /// not have been restored.
        /// </summary>
        protected void Init()
        {
            if (cacheIO == null) cacheIO = new FileCacheIO(getCatalogues);
        }

        /// <summary>
        /// Init must run first so there is an ICacheIO to receive the getter. If that object is
        /// also used by the cache it was copied from, the source sees the new getter too.
        /// </summary>
        private void updateCatalogues()
        {
            Init();
            cacheIO.CatalogueGetter = getCatalogues;
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            Init();
        }

        /// <summary>
        /// Loads the [StaticSetting] values before any instance uses them, so the thresholds,
        /// extensions and messages may differ from their initialisers.
        /// </summary>
        static BackupCache()
        {
            StaticSettings.Load(typeof(BackupCache));
        }

        protected virtual bool DeleteFile(CacheFileInfo fi)
        {
            return DeleteOrRenameFile(fi, Maybe<Traverser.Path.Component>.Nothing);
        }

        /// <summary>
        /// Copies AdditionalFilesToDeleteExtension onto fi, then deletes fi when renameTo is
        /// Nothing and renames it otherwise. Success appends the path to successfullyDeleted and
        /// drops any earlier failure for it; failure records or updates its message. The method
        /// returns false instead of throwing.
        /// </summary>
        protected bool DeleteOrRenameFile(CacheFileInfo fi, Maybe<Traverser.Path.Component> renameTo)
        {
            foreach (string extensionToDelete in this.AdditionalFilesToDeleteExtension) {
                fi.AdditionalFileToDeleteExtension.Add(extensionToDelete);
            }

            try {
                renameTo.Match(() => fi.Delete(), fi.Rename);
                successfullyDeleted.Add(fi.FullName);
                // A path that failed before and now succeeds is removed from both failure lists at
                // the same index.
                int removeFullName = unsuccessfullyDeleted.IndexOf(fi.FullName);
                if (removeFullName >= 0)
                {
                    unsuccessfullyDeleted.RemoveAt(removeFullName);
                    unsuccessfullyDeletedReport.RemoveAt(removeFullName);
                }
                return true;
            }
            catch (Exception ex)
            {
                var errorMessage = ComposeErrorMessageWhileDeletingBackup(fi.FullName, ex);
                // A repeated failure replaces the earlier message instead of adding a second entry
                // for the same path.
                int addFullName = unsuccessfullyDeleted.IndexOf(fi.FullName);
                if (addFullName >= 0)
                {
                    unsuccessfullyDeletedReport[addFullName] = errorMessage;
                }
                else
                {
                    unsuccessfullyDeleted.Add(fi.FullName);
                    unsuccessfullyDeletedReport.Add(errorMessage);
                }
                return false;
            }
        }

        /// <summary>
        /// Chooses a template by exception type. The IOException test comes first, so its
        /// subclasses also get the file-in-use message. Any other type gets lsUnknown with the
        /// type's short name, such as ArgumentException.
        /// </summary>
        protected string ComposeErrorMessageWhileDeletingBackup(string fullPath, Exception e)
        {
            if (e is System.IO.IOException)
                return StringHelper.FormatWith(lsFileOpen, fullPath, e.Message);
            else if (e is SecurityException)
                return StringHelper.FormatWith(lsSecurity, fullPath, e.Message);
            else if (e is UnauthorizedAccessException)
                return StringHelper.FormatWith(lsUnauthorised, fullPath, e.Message);
            else
                return StringHelper.FormatWith(lsUnknown, fullPath, e.GetType().Name, e.Message);
        }

        protected void KeepNumberOfDaysOld()
        {
            KeepNumberOfDaysOld(Maybe<Traverser.Path.Component>.Nothing);
        }

        /// <summary>
        /// Uses the NumberOfDaysToKeep setting as the age limit.
        /// </summary>
        protected void KeepNumberOfDaysOld(Maybe<Traverser.Path.Component> nextBackup)
        {
            KeepNumberOfDaysOld(nextBackup, NumberOfDaysToKeep);
        }

        /// <summary>
        /// Removes files in list order; only the last one is given renameTo, and every earlier one
        /// is simply deleted. Callers pass lists ordered oldest first, so the newest of the doomed
        /// backups is the one renamed to the next backup's name. Failures are recorded by
        /// DeleteOrRenameFile and do not stop the loop.
        /// </summary>
        private void DeleteOrRenameFiles(IList<CacheFileInfo> files, Maybe<Traverser.Path.Component> renameTo, Action<CacheFileInfo, Maybe<Traverser.Path.Component>> log)
        {
            {
                for (int i = 0; i < files.Count; i++)
                {
                    if (i == files.Count-1)
                    {
                        log(files[i], renameTo);
                        DeleteOrRenameFile(files[i], renameTo);
                    }
                    else
                    {
                        log(files[i], Maybe<Traverser.Path.Component>.Nothing);
                        DeleteFile(files[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Adds nothing to the log line when no rename happens.
        /// </summary>
        private static String formatRenameLogMessage(Maybe<Traverser.Path.Component> renameTo)
        {
            return renameTo.Match("", newName => String.Format(". Renamed to {0}", newName));
        }

        /// <summary>Whether one of the backups already has the next backup's name.</summary>
        private static bool BackupNameExists(IList<CacheFileInfo> backups, Maybe<Traverser.Path.Component> nextBackup)
        {
            // Names compare case-insensitively under the current culture; when nextBackup is
            // Nothing, the name of Path.Component.Empty is compared instead.
            return backups.Any(ci => String.Compare(ci.Name, nextBackup.FromMaybe(Traverser.Path.Component.Empty).Name, StringComparison.CurrentCultureIgnoreCase) == 0);
        }

        /// <summary>
        /// Deletes every backup dated at or before the cutoff, renaming the newest of them to
        /// nextBackup unless that name is already taken. For example, numberOfDaysToKeep 3 gives a
        /// cutoff of now minus 2 days and 4 hours, and a value of 1 gives now minus 4 hours.
        /// </summary>
        protected virtual void KeepNumberOfDaysOld(Maybe<Traverser.Path.Component> nextBackup, int numberOfDaysToKeep)
        {
            DateTime deleteUpTo = DateTimeEx.SafeSubtractFromNow(TimeSpan.FromDays(numberOfDaysToKeep - 1) + TimeSpan.FromHours(4)); // this allows for daylight savings time
            var backups = GetBackupFilesByDate();
            var backupNameExists = BackupNameExists(backups, nextBackup);
            var toDelete = backups.Where(file => file.DateTime <= deleteUpTo).ToList();

            // As when keeping a number of backups: where the next backup's name already exists,
            // nothing is renamed (a backup is never renamed onto that name).
            DeleteOrRenameFiles(toDelete, (backupNameExists ? Maybe<Traverser.Path.Component>.Nothing : nextBackup), (file, renameTo) => LogEvent(EventLevel.DebugVerbose, String.Format("Removing file '{0}' from the cache as it is more than {1} day(s) old (dated '{2}'){3}", file.FullName, numberOfDaysToKeep, file.DateTime.ToString(DateTimeFormats.Formats.ShortDateOnly), formatRenameLogMessage(renameTo))));
        }

        protected void KeepNumberOfBackups()
        {
            KeepNumberOfBackups(Maybe<Traverser.Path.Component>.Nothing);
        }

        protected void KeepNumberOfBackups(Maybe<Traverser.Path.Component> nextBackup)
        {
            KeepNumberOfBackups(nextBackup, NumberOfBackupsToKeep);
        }

        /// <summary>
        /// Takes enough of the oldest backups that numberOfBackupsToKeep remain once the next
        /// backup exists. Example: with 5 backups, keep 3 and the next name absent, 5 - 3 + 1 = 3
        /// are taken; the two oldest are deleted and the third is renamed to the next name. If the
        /// name exists, only 2 are deleted. With fewer backups than the count, Take of zero or a
        /// negative number selects nothing.
        /// </summary>
        protected virtual void KeepNumberOfBackups(Maybe<Traverser.Path.Component> nextBackup, int numberOfBackupsToKeep)
        {
            var backups            = GetBackupFilesByDate();
            var backupNameExists   = BackupNameExists(backups, nextBackup);
            var numberOfBackupFilesToDelete = (backups.Count - numberOfBackupsToKeep) + (backupNameExists ? 0 : 1);
            var toDelete = backups.Take(numberOfBackupFilesToDelete).ToList();

            DeleteOrRenameFiles(toDelete, (backupNameExists ? Maybe<Traverser.Path.Component>.Nothing : nextBackup), (file, renameTo) => LogEvent(EventLevel.DebugVerbose, String.Format("Removing file '{0}' from the cache as it is not one of the {1} backup(s) to keep (dated '{2}'){3}", file.FullName, numberOfBackupsToKeep, file.DateTime.ToString(DateTimeFormats.Formats.ShortDateOnly), formatRenameLogMessage(renameTo))));
        }

        /// <summary>
        /// Deletes the oldest backups until free space exceeds criticalSpaceLeft; the success flag
        /// from ForceFreeSpace is discarded.
        /// </summary>
        protected void DeleteAsNecessary(long criticalSpaceLeft)
        {
            ForceFreeSpace((ulong)criticalSpaceLeft);
        }

        protected void MaxCacheSize(long sizeOfCache)
        {
            ForceCacheSize(sizeOfCache);
        }

        protected void LeaveSpaceOnDisk(long spaceLeftOnDisk)
        {
            ForceFreeSpace((ulong)spaceLeftOnDisk);
        }

        /// <summary>
        /// With a keep count of 0, the count reaches every backup and Take stops at the list's end.
        /// Because nextBackup is Nothing, all backups are deleted and none is renamed.
        /// </summary>
        protected void PurgeBackups()
        {
            KeepNumberOfBackups(Maybe<Traverser.Path.Component>.Nothing, 0);
        }

        /// <summary>
        /// Lower-cases the path and tests it against each extension suffix; for example,
        /// Full.BKF.ZIP ends with .bkf.zip. An empty extension matches every name, because EndsWith
        /// with an empty string is true.
        /// </summary>
        protected bool IsBackupFile(string path)
        {
            path = path.ToLower();
            foreach (string ex in BackupFileExtensions)
                if (path.EndsWith(ex)) return true;
            return false;
        }

        public virtual bool SupportsFreeSpaceCalculation()
        {
            return true;
        }

        /// <summary>
        /// Lists backup files older than instantiationTime, oldest first, with ties ordered by
        /// name. The pruning loops depend on this order to remove the oldest backups first.
        /// </summary>
        protected virtual IList<CacheFileInfo> GetBackupFilesByDate()
        {
            return
                CacheIO.GetFiles(Directory)
                       .Where(file => IsBackupFile(file.Name) && 
                                      file.DateTime < instantiationTime)
                       .OrderBy(file => file.DateTime)
                       .ThenBy(file => file.Name)
                       .Distinct()
                       .ToList();
        }

        protected virtual long GetCurrentCacheSize()
        {
            return CacheIO.GetDirSize(Directory);
        }

        protected virtual ulong GetFreeSpace()
        {
            return CacheIO.GetDiskFreeSpace(Directory);
        }

        protected virtual ulong GetCapacity()
        {
            return CacheIO.GetDiskCapacity(Directory);
        }

        /// <summary>
        /// Deletes the oldest backups until the size falls strictly below maxCacheSize, so a cache
        /// exactly at the limit is still trimmed. A file reporting length 0 triggers a fresh size
        /// reading; otherwise its length is subtracted. Example: with size 10 GB, limit 8 GB and
        /// oldest files of 1.5 GB and 1 GB, 8.5 GB remains after the first deletion and 7.5 GB
        /// after the second, which ends the loop.
        /// </summary>
        protected virtual void ForceCacheSize(long maxCacheSize)
        {
            long cacheSize = GetCurrentCacheSize();
            if (cacheSize < maxCacheSize) return;

            IList<CacheFileInfo> fileList = GetBackupFilesByDate();
            for (int i = 0; i < fileList.Count; i++)
            {
                try
                {
                    CacheFileInfo fi = fileList[i];
                    long lodged = fi.Length;
                    LogEvent(EventLevel.DebugVerbose, String.Format("Removing file '{0}' from the cache as the cache size (currently {1}) is larger than required ({2})", fi.FullName, SimpleByteSizeFormatter.FormatSize(cacheSize), SimpleByteSizeFormatter.FormatSize(maxCacheSize)));
                    if (DeleteFile(fi))
                    {
                        if (lodged == 0) cacheSize = GetCurrentCacheSize();
                        else cacheSize = cacheSize - lodged;
                    }
                }
                catch (Exception e)
                {
                    // An error for one file is logged, and the loop moves on to the next file.
                    EventLog.UnsavedLog(e.ToString());
                }
                if (cacheSize < maxCacheSize) break;
            } // for
        }

        // returns true if we were able to free enough space
        protected virtual bool ForceFreeSpace(ulong freeSpaceRequired)
        {
            // Works like ForceCacheSize but adds each deleted file's length to the free-space
            // figure and needs free space strictly above the requirement. Example: with 500 MB
            // required, 300 MB free and oldest files of 150 MB and 100 MB, free space is 450 MB
            // after the first deletion and 550 MB after the second, so it returns true. Running
            // out of files returns false.
            ulong freeSpace = GetFreeSpace();
            if (freeSpace > freeSpaceRequired) return true; // no need to do anything

            IList<CacheFileInfo> fileList = GetBackupFilesByDate();
            for (int i = 0; i < fileList.Count; i++)
            {
                try
                {
                    CacheFileInfo fi = fileList[i];
                    long lodged = fi.Length;
                    LogEvent(EventLevel.DebugVerbose, String.Format("Removing file '{0}' from the cache as the free space (currently {1}) is less than required ({2})", fi.FullName, SimpleByteSizeFormatter.FormatSize(freeSpace), SimpleByteSizeFormatter.FormatSize(freeSpaceRequired)));
                    if (DeleteFile(fi))
                    {
                        if (lodged == 0) freeSpace = GetFreeSpace();
                        else freeSpace = freeSpace + (ulong)lodged;
                    }
                }
                catch (Exception e)
                {
                    EventLog.UnsavedLog(e.ToString());
                }
                if (freeSpace > freeSpaceRequired) return true;
            } // for
            return false; // failed
        }

        const string STR_NotImplementedInBaseClass = "Not implemented in base class";
        /// <summary>
        /// The base versions of the activation and cleanup methods throw NotImplementedException,
        /// and subclasses override the ones they support.
        /// </summary>
        public virtual void ActivateCache()
        {
            throw new NotImplementedException(STR_NotImplementedInBaseClass);
        }

        public virtual void ActivateCache(long spaceRequired)
        {
            throw new NotImplementedException(STR_NotImplementedInBaseClass);
        }

        public virtual void DeactivateCache()
        {
            throw new NotImplementedException(STR_NotImplementedInBaseClass);
        }

        public virtual void CleanupCache()
        {
            throw new NotImplementedException(STR_NotImplementedInBaseClass);
        }

        public virtual bool HasThread()
        {
            throw new NotImplementedException(STR_NotImplementedInBaseClass);
        }

        public BackupCache(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Maps a backup directory's name to the catalogue paths that refer to it.
        /// </summary>
        public delegate IEnumerable<Traverser.Path> CatalogueGetter(Path.Component backupDir);
        private static IEnumerable<Traverser.Path> noCatalogues(Path.Component _) { yield break; }

        public static new void ResetDefaults()
        {
        }

        /// <summary>
        /// Handlers are not serialized, so a deserialized cache has none until they are attached
        /// again.
        /// </summary>
        [field: NonSerialized]
        public event ExecutionDictionaryTranslateRequestedEventHandler TranslateRequested;

        /// <summary>
        /// Raises TranslateRequested with the text and the keys to skip, then returns the
        /// TranslatedText left on the event arguments after the handlers ran.
        /// </summary>
        protected string RequestTranslate(string textToTranslate, string[] ignoreKeys)
        {
            ExecutionDictionaryTranslateRequestedEventArgs eventArgs = new ExecutionDictionaryTranslateRequestedEventArgs(textToTranslate, ignoreKeys);
            EventsHelper.UnsafeFire(TranslateRequested, this, eventArgs);
            return eventArgs.TranslatedText;
        }
    }
}
