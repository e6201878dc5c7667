/*
 * Builds, for one volume path, a map from VSS snapshot ID to a VSSBackupCacheFileInfo that also
 * carries the path, size and creation time of the snapshot's backing file. The constructor queries
 * the volume's snapshots and sorts them by creation time. It then, with elevated privileges, walks
 * "System Volume Information" for the backing files and sorts those by creation time too, and
 * pairs the two lists in order. Backing files created more than 10 seconds before the snapshot
 * they are compared with are deleted as aborted, which sets FoundAbortedSnapshots. Fetch
 * re-queries VSS and returns the paired entries, or plain entries when pairing failed and the map
 * is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.AccessControl;
using WelmeVio.FileCatalogue;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Replicator.Privileges;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.BackupEngines.WinImage
{
    public class VssBackupCacheFileInfoProvider
    {
        private Path targetPath;
        /// <summary>
        /// Keyed by snapshot Guid; null whenever the snapshot query, the file walk or the pairing
        /// fails, which makes Fetch fall back to plain snapshot info.
        /// </summary>
        private Dictionary<Guid, VSSBackupCacheFileInfo> infoForSnapshot;
        /// <summary>
        /// Set only inside the pairing loop, when a backing file is deleted.
        /// </summary>
        private bool foundAbortedSnapshots = false;

        public Path TargetPath
        {
            get { return targetPath; }
        }

        public bool FoundAbortedSnapshots
        {
            get { return foundAbortedSnapshots; }
        }

        /// <summary>
        /// All querying, pairing and any deletion of aborted files happen here, so constructing the
        /// provider has side effects on the volume.
        /// </summary>
        public VssBackupCacheFileInfoProvider(Path targetPath)
        {
            this.targetPath = targetPath;
            InitializeVSSInfo();
        }

        /// <summary>
        /// Detect any snapshots appearing as having not completed properly (which is a known issue with VSS). If detected, they are deleted
        /// </summary>
        /// <param name="forPath">The mount path that you want to detect aborted VSS snapshots for</param>
        /// <returns>True if it detected any aborted snapshots</returns>
        public static bool DetectAndRemoveAbortedSnapshots(Path forPath)
        {
            try
            {
                // Detection and deletion are side effects of construction; if construction throws,
                // this returns false even when some files were already deleted.
                return new VssBackupCacheFileInfoProvider(forPath).FoundAbortedSnapshots;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void InitializeVSSInfo()
        {
            // Keyed by creation timestamp, so two snapshots with the same timestamp make Add
            // throw, which the catch below turns into a null map.
            SortedList<DateTime, VSSBackupCacheFileInfo> vssSnapshots = new SortedList<DateTime, VSSBackupCacheFileInfo>();
            // VSSBackupCacheFileInfo and the underlying VssSnapshot class is pulled for the VSS info, but lacks the creation date.
            try
            {
                using (var vssQuery = VssFactory.CreateForQuery())
                {
                    foreach (VssSnapshotProperties backupVssSnapshot in vssQuery.QuerySnapshots())
                    {
                        if (backupVssSnapshot.PathMatchesOriginalVolume(targetPath))
                        {
                            vssSnapshots.Add(backupVssSnapshot.CreationTimestamp, new VSSBackupCacheFileInfo(targetPath, backupVssSnapshot));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EventLog.AlternateLog("VSSBackupCacheFileInfoProvider.InitializeVSSInfo", String.Format("Couldn't fetch vss snapshots: {0}", e.ToString()));
                infoForSnapshot = null;
                return;
            }

            // Each tuple holds the file path, size and creation time, keyed by creation time; a
            // duplicate time throws and ends in the outer catch.
            SortedList<DateTime, Tuple<Path, ulong, DateTime>> vssFiles = new SortedList<DateTime, Tuple<Path, ulong, DateTime>>();
            // As the VSSBackupCacheFileInfo lacks a creation date, we have to have a second lookup of the actual backing file to find its 
            // creation date, so we can match these two sides up together 
            try
            {
                Path sviBase = targetPath.Construct((Path.Component)"System Volume Information");
                using (var tokenpriv = new Privilege("SeTakeOwnershipPrivilege"))
                {
                    using (var backuppriv = new Privilege("SeBackupPrivilege"))
                    {
                        using (var restorepriv = new Privilege("SeRestorePrivilege"))
                        {
                            using (var securitytokenpriv = new Privilege("SeSecurityPrivilege"))
                            {
                                // All four privileges are enabled before the folder's access
                                // rights are changed, and the using blocks release them in reverse
                                // order after the delegate returns.
                                tokenpriv.Enable();
                                securitytokenpriv.Enable();
                                backuppriv.Enable();
                                restorepriv.Enable();
                                // The delegate reads through the captured sviBase, not its svi
                                // parameter, while read-and-execute access is temporarily granted.
                                WelmeVio.Replicator.Security.TemporarilyAllowRightsToPerformAction(sviBase, FileSystemRights.ReadAndExecute, delegate (Path svi)
                                {
                                    string uVSSBackupKeyfile = "{3808876b-c176-4e48-b7ae-04046e6cc752}";
                                    Traverser.Traverser sviTraverser = new FilesystemTraverser(sviBase);
                                    // The wildcard also matches the key file itself, which the
                                    // next check skips, so only files whose names end with that
                                    // name are collected.
                                    foreach (Path vssDirectory in new FilterTraverser(new FilePathFilterWildcard("*" + uVSSBackupKeyfile), sviTraverser).GetAllFiles())
                                    {
                                        if (vssDirectory.FileName.Name == uVSSBackupKeyfile)
                                            continue;
                                        // A file whose info can't be read yields nothing and is
                                        // simply left out of the pairing.
                                        foreach (FileInfo vssFile in FileInfo.MaybeFromPath(vssDirectory))
                                        {
                                            vssFiles.Add(vssFile.CreationTime, new Tuple<Path, ulong, DateTime>(vssDirectory, vssFile.Size, vssFile.CreationTime));
                                        }
                                    }

                                    infoForSnapshot = new Dictionary<Guid, VSSBackupCacheFileInfo>();
                                    // Pairing always takes the earliest remaining snapshot and
                                    // consumes backing files from the earliest, so both lists must
                                    // be in the same time order.
                                    while (vssSnapshots.Count > 0)
                                    {
                                        var vssSnapshot = vssSnapshots.First();
                                        vssSnapshots.Remove(vssSnapshot.Key);
                                        // More snapshots than backing files means the pairing
                                        // can't be trusted, so the whole map is abandoned.
                                        if (vssFiles.Count == 0)
                                        {
                                            EventLog.AlternateLog("VSSBackupCacheFileInfoProvider.InitializeVSSInfo", String.Format("Ran out of vss files for snapshot {0}:{1}", vssSnapshot.Value.Name, vssSnapshot.Value.DateTime));
                                            infoForSnapshot = null;
                                            return; 
                                        }

                                        KeyValuePair<DateTime, Tuple<Path, ulong, DateTime>> vssFile;
                                        TimeSpan td;
                                        // Each pass consumes one file, with td equal to snapshot
                                        // time minus file time. For example, with a snapshot at
                                        // t=100 s and files at t=75 s and t=99 s, the first gives
                                        // td=25 s and is deleted, and the second gives td=1 s and
                                        // is paired. If files run out inside this loop, First
                                        // throws and the outer catch nulls the map.
                                        do
                                        {
                                            vssFile = vssFiles.First();
                                            vssFiles.Remove(vssFile.Key);
                                            td = vssSnapshot.Key.Subtract(vssFile.Key);
                                            if (td > TimeSpan.FromSeconds(10))
                                            { //Aborted snapshot; delete it
                                                foundAbortedSnapshots = true;
                                                DeleteAbortedSnapshotFile(vssFile.Value.Item3, vssFile.Value.Item1);
                                            }
                                        } while (td > TimeSpan.FromSeconds(10)); // Our creation date approximations sometimes have a second+ or so difference, no mater how hard we try to make them the same
                                        // A file created more than 10 seconds after the snapshot
                                        // (for example td=-15 s) means the lists are out of step,
                                        // so the map is abandoned.
                                        if (td < TimeSpan.FromSeconds(-10))
                                        { // Mostly just debug; I don't even know if we get this far. 
                                            EventLog.AlternateLog("VSSBackupCacheFileInfoProvider.InitializeVSSInfo", String.Format("Gap between vss snapshot and supposed matching file creation time is bigger than 5 minutes for {0}:{1} <-> {2}:{3}", vssSnapshot.Value.Name, vssSnapshot.Value.DateTime, vssFile.Value.Item1, vssFile.Value.Item3));
                                            infoForSnapshot = null;
                                            return;
                                        }
                                        // The size is cast from ulong to long; files left over
                                        // after every snapshot is paired are not touched.
                                        vssSnapshot.Value.SetVssFileDetails(vssFile.Value.Item1, (long)vssFile.Value.Item2, vssFile.Value.Item3);
                                        infoForSnapshot.Add(vssSnapshot.Value.Guid, vssSnapshot.Value);
                                    }
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Files deleted before the failure stay deleted, while the map is left null.
                EventLog.AlternateLog("VSSBackupCacheFileInfoProvider.InitializeVSSInfo", String.Format("Couldn't fetch vss backing files: {0}", e.ToString()));
                infoForSnapshot = null;
            }
        }

        /// <summary>
        /// Logs the attempt, tries to take ownership, and then deletes the file even if taking
        /// ownership failed.
        /// </summary>
        private void DeleteAbortedSnapshotFile(DateTime vssFileDate, Path vssFileToDelete)
        {
            EventLog.AlternateLog("VSS abort", String.Format("Attempting deletion of aborted vss file {0} with modify date {1}",
                vssFileToDelete.LogicalPath, vssFileDate));
            try
            {
                WelmeVio.Replicator.Security.TakeOwnership(vssFileToDelete, false);
            }
            catch(Exception e)
            {
                EventLog.AlternateLog("VSS Abort", String.Format("Failed to take ownership of vss file {0}, " +
                    "but we'll try to delete anyway: {1}",
                    vssFileToDelete.LogicalPath, e));
            }

            // Delete the file
            var replicator = new LocalFileReplicator(new Options());
            // The handler is attached before DeleteDestinationFile so that errors reported through
            // DeleteFileError during that call are logged.
            replicator.DeleteFileError += delegate(Path FilePath, int ErrorCode)
            {
                Win32Exception win32exception = new Win32Exception(ErrorCode);
                EventLog.AlternateLog("VSS Abort", String.Format("Failed to take delete vss file {0}",
                    vssFileToDelete.LogicalPath, win32exception));
            };
            replicator.DeleteDestinationFile(vssFileToDelete);
        }

        /// <summary>
        /// Queries VSS again on every call. When the map exists, snapshots that weren't paired at
        /// construction, including ones created since, are left out. When the map is null, every
        /// snapshot matching the volume is returned with plain info.
        /// </summary>
        public List<VSSBackupCacheFileInfo> Fetch()
        {
            List<VSSBackupCacheFileInfo> fileInfos = new List<VSSBackupCacheFileInfo>();
            using (var vssQuery = VssFactory.CreateForQuery())
            {
                foreach (VssSnapshotProperties backupVssSnapshot in vssQuery.QuerySnapshots())
                {
                    if (backupVssSnapshot.PathMatchesOriginalVolume(targetPath))
                    {
                        if (infoForSnapshot != null)
                        {
                            if (infoForSnapshot.ContainsKey(backupVssSnapshot.SnapshotId))
                            {
                                fileInfos.Add(infoForSnapshot[backupVssSnapshot.SnapshotId]);
                            }
                        }
                        else
                        {
                            fileInfos.Add(new VSSBackupCacheFileInfo(targetPath, backupVssSnapshot));
                        }
                    }
                }
            }
            return fileInfos;
        }
    }
}
