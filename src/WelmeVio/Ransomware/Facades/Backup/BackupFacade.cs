/*
 * Reports, for each backup job, the files recorded in that job's newest catalogue so they can be
 * compared with the files now on disk. GetLastBackupInfo takes one job id, or every id from the
 * job facade when none is given, and looks in a folder named after that id under the catalogues
 * path. It picks the .bac file written last and walks it into BackupFileInfo records. Jobs that
 * yield no files are left out of the dictionary but are still logged with their count.
 */
namespace WelmeVio.Ransomware.Facades.Backup
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;

    using Common.Extensions;
    using Common.FileSystem;
    using Configuration;

    using Job;
    using Logging;
    using Restore;

    public class BackupFileInfo
    {
        public string Path { get; set; }

        public DateTime ModificationDateTime { get; set; }

        public long SizeBytes { get; set; }

        public bool Exists
        {
            get
            {
                return File.Exists(Path);
            }
        }

        public bool IsModified
        {
            get
            {
                // A missing file reports false, so deletion has to be detected through Exists
                // rather than through this property.
                if (!Exists)
                {
                    return false;
                }

                IFileInfoAdapter info = new FileInfoAdapter(Path);
                // Both checks are exact. A recorded size of 1024 with an identical timestamp gives
                // false, while a difference of even one tick in the last write time gives true.
                return info.Length != SizeBytes || info.LastWriteTime != ModificationDateTime;
            }
        }
    }

    [ExcludeFromCodeCoverage]
    public class BackupFacade : IBackupFacade
    {
        private readonly IPreferencesFacade preferencesFacade;

        private readonly IJobFacade jobFacade;

        private readonly ILoggingFacade loggingFacade;

        public BackupFacade(IPreferencesFacade preferencesFacade, IJobFacade jobFacade, ILoggingFacade loggingFacade)
        {
            this.preferencesFacade = preferencesFacade;
            this.jobFacade = jobFacade;
            this.loggingFacade = loggingFacade;
        }

        public Dictionary<int, IEnumerable<BackupFileInfo>> GetLastBackupInfo(int? jobId)
        {
            var results = new Dictionary<int, IEnumerable<BackupFileInfo>>();
            // A null jobId means all jobs, in the order the job facade returns them.
            var jobIds = jobId.HasValue ? new List<int> { jobId.Value } : jobFacade.GetJobIds();
            foreach (var catalogueId in jobIds)
            {
                var info = GetLastBackupInfoForJob(catalogueId, preferencesFacade.CataloguesPath);
                if (info.Any())
                {
                    results.Add(catalogueId, info);
                }

                loggingFacade.Log($"GetLastBackupInfo - job {catalogueId} has {info.Count} files");
            }

            return results;
        }

        private List<BackupFileInfo> GetLastBackupInfoForJob(int jobId, string cataloguesPath)
        {
            var lastCatalog = this.GetLastCatalogueForJob(jobId, cataloguesPath);
            if (lastCatalog != null)
            {
                return this.GetBackupInfo(lastCatalog);
            }

            return new List<BackupFileInfo>();
        }

        private IFileInfoAdapter GetLastCatalogueForJob(int jobId, string cataloguesPath)
        {
            var catalogueFolderForCurrentJob = new DirectoryInfo(Path.Combine(cataloguesPath, jobId.ToString()));
            // When the job has no folder this returns null, which GetLastBackupInfoForJob turns
            // into an empty list.
            if (!catalogueFolderForCurrentJob.Exists)
            {
                return null;
            }

            // Sorting ascending by write time and taking the last element selects the newest
            // catalogue. Only the folder's top level is searched.
            return catalogueFolderForCurrentJob.GetFiles("*.bac", SearchOption.TopDirectoryOnly).
                OrderBy(f => f.LastWriteTime).
                LastOrDefault().ToFileInfoAdapter();
        }

        private List<BackupFileInfo> GetBackupInfo(IFileInfoAdapter lastCatalog)
        {
            using (var walker = FileCatalogueTraverserFactory.Instance.Create(
                new FileCatalogue.FileCatalogue(lastCatalog.FullName, false),
                new Restore.Passwords.CataloguePasswordPrompter()))
            {
                // Select runs lazily and the walker is disposed on return, so results are
                // materialized here before the using ends.
                return walker.GetAllFilesAndFileInfos().Select(f => new BackupFileInfo
                {
                    Path = f.Key.NormalPath,
                    ModificationDateTime = f.Value.ModificationTime,
                    SizeBytes = (long)f.Value.Size
                }).ToList();
            }
        }
    }

    public interface IBackupFacade
    {
        Dictionary<int, IEnumerable<BackupFileInfo>> GetLastBackupInfo(int? jobId);
    }
}
