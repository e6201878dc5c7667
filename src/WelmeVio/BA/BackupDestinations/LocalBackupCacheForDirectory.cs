/*
 * Treats each directory reported by the cache directory's usage traverser as one backup, so the
 * pruning rules of BackupCache act on whole backup directories. BackupDirs builds the list once,
 * reading sizes only for size-based cache types, and on later reads drops entries whose directory
 * has gone. Cache size adds currentBackupDelta, which grows through AddToCurrentBackupDelta, to
 * the listed sizes so the running backup counts towards the limit. Public wrappers expose the
 * startup and process checks and a request to free disk space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.Functional;
using WelmeVio.Settings;
using WelmeVio.Traverser;

namespace WelmeVio.BA.BackupDestinations
{
    [Serializable]
    [ClassSetting((ClassSectionType)6)]
    public class LocalBackupCacheForDirectory : LocalBackupCache
    {
        [NonSetting]
        private List<WinDirectoryInfo> backupDirs;

        /// <summary>
        /// Bytes added by the running backup; GetCurrentCacheSize includes them in the cache size.
        /// </summary>
        [NonSetting]
        private long currentBackupDelta;

        /// <summary>
        /// An empty extension lets every directory name pass IsBackupFile.
        /// </summary>
        [StaticSetting]
        private static string[] backupFileExtensionsForDirectory = new[] { "" };

        public LocalBackupCacheForDirectory(BackupCache copy, CatalogueGetter getCatalogues)
            : base(copy, getCatalogues)
        {
        }

        protected LocalBackupCacheForDirectory()
        {
            // for serializer only
        }

        public LocalBackupCacheForDirectory(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public override string[] BackupFileExtensions
        {
            get { return backupFileExtensionsForDirectory; }
        }

        private List<WinDirectoryInfo> BackupDirs
        {
            get
            {
                // The first read takes each directory's Compressed size from DiskUsage for
                // MaxCacheSize, LeaveSpaceOnDisk and DeleteAsNecessary. Other types pair each path
                // with a default Result, so their sizes are zero.
                if (backupDirs == null)
                {
                    backupDirs = new List<WinDirectoryInfo>();
                    var usageTraverser    = DiskUsage.GetMediaUsageTraverser(Traverser.Path.FromString(Directory));
                    var needActualResults = Type == BackupCacheType.MaxCacheSize || Type == BackupCacheType.LeaveSpaceOnDisk || Type == BackupCacheType.DeleteAsNecessary;
                    var results           = needActualResults
                                            ? DiskUsage.GetUsage(usageTraverser, new DirectoryMediaUsageCacheManager())
                                            : EnumerableEx.Zip(usageTraverser.GetDirectoryPaths(), EnumerableEx.Repeat(new DiskUsage.Result()));
                    foreach(var item in results)
                    {
                        var storedB  = new System.IO.DirectoryInfo(item.Item1.LogicalPath);
                        // Catalogues are looked up by the directory's file name.
                        var usedBy   = getCatalogues(item.Item1.FileName);
                        backupDirs.Add(new WinDirectoryInfo(storedB, (long) item.Item2.Compressed, usedBy));
                    }
                }
                else
                {
                    // Later reads keep the cached entries but drop those whose directory no longer
                    // exists, such as ones already deleted.
                    var oldBackupDirs = backupDirs;
                    backupDirs = new List<WinDirectoryInfo>();
                    foreach (WinDirectoryInfo backup in oldBackupDirs)
                    {
                        if (System.IO.Directory.Exists(backup.FullName))
                            backupDirs.Add(backup);
                    }
                }
                return backupDirs;
            }
        }

        public void AddToCurrentBackupDelta(long delta)
        {
            currentBackupDelta += delta;
        }

        /// <summary>
        /// Same filtering and ordering as the base version, but over the directory list and without
        /// a Distinct step.
        /// </summary>
        protected override IList<CacheFileInfo> GetBackupFilesByDate()
        {
            return
                BackupDirs.Where(info => IsBackupFile(info.Name) &&
                                      info.DateTime < instantiationTime)
                       .OrderBy(info => info.DateTime)
                       .ThenBy(info => info.Name)
                       .Select(info => (CacheFileInfo) info)
                       .ToList();
        }

        protected override long GetCurrentCacheSize()
        {
            long size = currentBackupDelta;
            foreach (WinDirectoryInfo info in BackupDirs) size += info.Length;
            return size;
        }

        /// <summary>
        /// Does nothing here, unlike the base version, which throws.
        /// </summary>
        public override void ActivateCache()
        {
        }

        public bool PerformStartupCheck(Maybe<Traverser.Path.Component> nextBackup)
        {
            return StartupCheck(nextBackup);
        }

        public void PerformProcessCheck()
        {
            ProcessCheck();
        }

        /// <summary>
        /// Only the three size-based types delete old backups to make room; any other type returns
        /// false without deleting anything.
        /// </summary>
        public bool RequestMoreDiskSpace(ulong spaceRequired)
        {
            switch (Type)
            {
                case BackupCacheType.DeleteAsNecessary:
                case BackupCacheType.LeaveSpaceOnDisk:
                case BackupCacheType.MaxCacheSize:
                    return ForceFreeSpace(spaceRequired);
                default:
                    return false;
            }
        }

        public TimeSpan TimeBetweenChecks()
        {
            return TimeSpan.FromMilliseconds(1000);
        }
    }
}
