/*
 * Restores selected files from Lazarus backups by mounting each backed-up volume's image file and
 * reading files through the mount points. It first loads an artefacts XML from the opened
 * catalogue directory and builds one LazarusBackupVolumeInfo per visible volume that has mounting
 * points. Mount then fills in each entry's mountable drive and mount point, and
 * BackupPathFromOriginalPath uses them to turn original paths into mounted paths. PreRestoreHook
 * mounts before the base restore work and PostRestoreHook unmounts after it, so _volumeDetails is
 * state shared by all these members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using WelmeVio;
using WelmeVio.Logging;
using WelmeVio.FileCatalogue;
using WelmeVio.Restore;
using WelmeVio.Traverser;
using WelmeVio.Text;
using MountToolLib;
using WelmeVio.IO;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.ResourceManagement;
using WelmeVio.BA.Core;
using WelmeVio.BA.BackupEngines.Lazarus;

using Path = WelmeVio.Traverser.Path;
using WelmeVio.BackupEncryption.Destination;
using WelmeVio.Globalization;


namespace WelmeVio.Lazarus.LazarusEngine
{
    /// <summary>
    /// This class does all the work to restore Lazarus backups.
    /// </summary>
    public class LazarusFileRestorer : FileReplicationRestorer, IHaveMountableVHDs, IHaveMountableVHDsEx
    {
        /// <summary>
        /// Default text with one argument, the volume file name; BackupPathFromOriginalPath uses it
        /// when a volume has an entry but no mount point and the decryption case does not apply.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsBackupVolumeFileMissingOrCantOpen = "Backup volume file '{0}' is missing or cannot be opened.";
        /// <summary>
        /// Used in place of the missing-file message when the destination has encryption enabled
        /// and the volume file exists, so the mount most likely failed on decryption rather than on
        /// a missing file.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsBackupVolumeFileCannotBeDecrypted = "Backup volume file '{0}' could not be decrypted. The encryption password may be incorrect or the backup data may be corrupted.";

        private static string _logCategory = "LazarusFileRestorer";
        /// <summary>
        /// Filled lazily by the BackupArtefacts property; while it is null, the next read of the
        /// property tries to load it again.
        /// </summary>
        private LazarusBackupConfig.BackupArtefacts _backupArtefacts;
        /// <summary>
        /// One entry per visible backed-up volume. UpdateVolumeDetails clears and rebuilds it,
        /// Mount sets each entry's mountable drive and mount point, and Unmount clears the
        /// mountable drive.
        /// </summary>
        private List<LazarusBackupVolumeInfo> _volumeDetails = new List<LazarusBackupVolumeInfo>();

        /// <summary>
        /// LocalizedSettings.Load runs once for the type, before any instance uses the ls* message
        /// fields.
        /// </summary>
        static LazarusFileRestorer()
        {
            LocalizedSettings.Load(typeof(LazarusFileRestorer));
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="selections"></param>
        public LazarusFileRestorer(RestoreSelections selections)
            : base(selections, false)
        {
        }

        /// <summary>
        /// Provides access to the Traverser for searching the backup location.
        /// </summary>
        public override Traverser.Traverser BackupLocationTraverser
        {
            // A new traverser is built on every read, rooted at the backup base directory computed
            // for this catalogue's machine and job.
            get { return new FilesystemTraverser(BackupBaseDirectory); }
        }

        /// <summary>
        /// This returns true since the *.backupcomponents file tells us if some of the selected 
        /// directories were unprotected. In which case, restore to that component.
        /// </summary>
        protected override bool BackupComponentsDocumentGivesComponentBackupStatus
        {
            get
            {
                // This is only logged; the value is always true.
                EventLog.AlternateLog(_logCategory, "BackupComponentsDocumentGivesComponentBackupStatus");
                return true;
            }
        }

        /// <summary>
        /// Returns the artefacts describing the backed-up volumes. It reads the file only while the
        /// cached value is null.
        /// </summary>
        private LazarusBackupConfig.BackupArtefacts BackupArtefacts
        {
            get
            {
                if (_backupArtefacts == null)
                {
                    string getBackupArtefactsFileName = GetBackupArtefactsFileName();
                    // When no artefacts file exists, an empty artefacts object is cached, so
                    // callers get a non-null value instead of a load error.
                    if (getBackupArtefactsFileName.IsNullOrWhiteSpace())
                    {
                        _backupArtefacts = new LazarusBackupConfig.BackupArtefacts();
                    }
                    else
                    {
                        Exception e = null;
                        // On failure the error is logged and the property returns whatever
                        // LoadFromFile placed in the out argument.
                        if (false == LazarusBackupConfig.BackupArtefacts.LoadFromFile(getBackupArtefactsFileName, out _backupArtefacts, out e))
                        {
                            EventLog.LogError(ErrorLevel.Error, _logCategory, "", "Failed loading BackupArtefacts file", e);
                        }
                    }
                }
                return _backupArtefacts;
            }
        }

        private Path BackupBaseDirectory
        {
            get
            {
                // Casts the inner destination to IBackupDestinationWithDestinationPath, which
                // throws if it does not implement that interface. The directory is keyed by the
                // catalogue's machine name and job ID.
                return LazarusEngineHelper.GetBackupBaseDirectory(BackupDestination.GetDestinationWithBackupSubFolder((IBackupDestinationWithDestinationPath)Catalogue.BackupDestination.InnerDestination), new MachineNameJobKeyImpl(Catalogue.MachineName, Catalogue.JobID));
            }
        }

        private bool IsMounted
        {
            get
            {
                // True as soon as any one volume is mounted, so after a partial mount Mount
                // returns early instead of retrying the others.
                return _volumeDetails.Any(volumeInfo => volumeInfo != null && volumeInfo.MountableVolumeBackup != null && volumeInfo.MountableVolumeBackup.IsMounted);
            }
        }

        /// <summary>
        /// This is the path where the backup engine expects to find the file/folder, 
        /// within the mounted backup volume that holds the original volume.
        /// </summary>
        public override Path BackupPathFromOriginalPath(Path originalPath)
        {
            // Picks the volume entry whose original root equals the path's root. FirstOrDefault
            // uses the first match if two entries share a root.
            var originalVolumeRoot = originalPath.VolumeRoot;
            var vi = _volumeDetails.FirstOrDefault(v => v.OriginalVolumeRoot == originalVolumeRoot);
            Path backupPath;
            if ((vi != null) && (!vi.MountPoint.IsEmpty))
            {
                // Swaps the volume root for the mount point. For example, C:\Data\a.txt with root
                // C:\ and mount point <dest dir>\file.hybd\0001 becomes <dest
                // dir>\file.hybd\0001\Data\a.txt.
                backupPath = originalPath.Reparent(originalVolumeRoot, vi.MountPoint);
            }
            else if (vi != null)
            {
                // The volume was backed up but has no mount point, so the error names only the
                // image file's name, not its full path.
                var fileName = Path.FromStringPath(vi.VolumeBackupFilePath).FileName.Name;
                // With encryption on, an existing file that did not mount is reported as a
                // decryption failure (IOException) instead of a missing file.
                if (Catalogue.BackupDestination.IsEncryptionEnabled() && File.Exists(vi.VolumeBackupFilePath))
                {
                    throw new IOException(string.Format(lsBackupVolumeFileCannotBeDecrypted, fileName));
                }

                throw new FileNotFoundException(string.Format(lsBackupVolumeFileMissingOrCantOpen, fileName), fileName);
            }
            else
            {
                // No entry matches this root, meaning the artefacts listed no visible volume with
                // mounting points for it.
                throw new FileNotFoundException(string.Format("Backup file for '{0}' not found.", originalPath.NormalPath));
            }
            return backupPath;
        }

        /// <summary>
        /// This is the location we'll place restored files (relative to the restore volume.)
        /// </summary>
        public override Path RestorePathFromOriginalPath(Path originalPath)
        {
            var restorePath = originalPath;
            // AlternateRestorePath is optional; Path.Empty stands for none, and then the original
            // path is returned unchanged.
            var alternateRestorePath = this.AlternateRestorePath.FromMaybe(Path.Empty);
            if (!alternateRestorePath.IsEmpty)
            {
                // With several volumes the relative part comes from makeRelativePath. With zero or
                // one volume the root is just dropped: alternate D:\Restore and C:\Data\a.txt give
                // D:\Restore\Data\a.txt.
                if (this._volumeDetails.Count > 1)
                {
                    restorePath = alternateRestorePath.ApplyRelative(this.makeRelativePath(originalPath));
                }
                else
                {
                    restorePath = alternateRestorePath.ApplyRelative(originalPath.PathWithoutVolumeRoot);
                }
            }
            return restorePath;
        }

        /// <summary>
        /// Checks that the backup volume files exist at the backup location.
        /// </summary>
        public override bool TestConnection(out IEnumerable<string> errors)
        {
            EventLog.LogMethodStart(_logCategory);
            bool result = false;
            var errorList = new List<string>();
            errors = errorList;

            // The BitLocker volume holding the backup root is unlocked first, because File.Exists
            // below would otherwise report files on a locked volume as missing.
            UnlockBitLockerVolume(BackupRoot.VolumeRoot);

            // If the artefacts are null the result stays false and errors stays empty.
            if (this.BackupArtefacts != null)
            {
                // Rebuilds the volume list so the check uses the current artefacts. With no
                // visible volumes the loop never runs and the result is true.
                this.UpdateVolumeDetails();

                // innocent until proven guilty
                result = true;
                // Each volume file that does not exist adds one message and makes the result
                // false. The loop goes on, so every missing file is reported.
                foreach (var vi in this._volumeDetails.Where(volInfo => !File.Exists(volInfo.VolumeBackupFilePath)))
                {
                    var msg = CommonStrings.lsBackupFileNotFound.FormatWith(vi.VolumeBackupFilePath);
                    EventLog.LogDebug(_logCategory, "TestConnection", msg);
                    errorList.Add(msg);
                    // we found a backup file that's missing
                    result = false;
                }
            }
            EventLog.LogMethodEnd(_logCategory, result);
            return result;
        }

        /// <summary>
        /// Mounting comes before the base hook, so base pre-restore work already sees the mounted
        /// volumes.
        /// </summary>
        protected override void PreRestoreHook()
        {
            ((IHaveMountableVHDs)this).Mount(false);
            base.PreRestoreHook();
        }

        /// <summary>
        /// Reverse of PreRestoreHook: base cleanup runs while the volumes are still mounted, and
        /// they are unmounted afterwards.
        /// </summary>
        protected override void PostRestoreHook()
        {
            base.PostRestoreHook();
            ((IHaveMountableVHDs)this).Unmount(false);
        }
        #region IHaveMountableVHDs Members

        /// <summary>
        /// Indicates whether the catalogues' target locations are currently mounted.
        /// </summary>
        bool IHaveMountableVHDs.IsMounted
        {
            // Delegates to the private IsMounted, which is true if any volume is mounted.
            get { return this.IsMounted; }
        }

        /// <summary>
        /// Mounts the target locations. Needed by some restorers in order to talk to the backup media, but not that of things like the DriveTransfer engine.
        /// </summary>
        /// <param name="forceMountVHDs_IGNORED">supplied only to match the interface</param>
        void IHaveMountableVHDs.Mount(bool forceMountVHDs_IGNORED) 
        {
            ((IHaveMountableVHDsEx) this).Mount(forceMountVHDs_IGNORED);
            // The list of newly mounted drives returned by the Ex overload is discarded here.
            return;
        }

        /// <summary>
        /// Always reports true, and the setter ignores assignments; Mount always works on every
        /// volume in the artefacts.
        /// </summary>
        bool IHaveMountableVHDs.MountAllVHDsRegardlessOfSelections
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// forceUnmountVHDs requested for interface compliance (only 
        /// really used by drive transfer things). This will figure it out on 
        /// its own since it mounted them in the first place.
        /// </summary>
        /// <param name="forceUnmountVHDs">supplied only to match the interface</param>
        void IHaveMountableVHDs.Unmount(bool forceUnmountVHDs)  // from IHaveMountableVHDs
        {
            EventLog.LogMethodStart(_logCategory);
            try
            {
                // If nothing is mounted the method returns at once; the finally block still logs
                // the method end.
                if (!IsMounted)
                    return; // already unmounted
                // Passes false, the counterpart of the true that Mount passes before mounting.
                BackupDestinationHelper.UpdateDestinationSecuritySettings(base.Catalogue, false);

                // The query is lazy: Count runs it once for the log and the foreach runs it again,
                // each time checking IsMounted on every entry.
                var mountedVols = _volumeDetails.Where(vi => vi.MountableVolumeBackup != null && vi.MountableVolumeBackup.IsMounted);
                EventLog.LogDebug(_logCategory, "Unmount", "Going to unmount {0} volumes".FormatWith(mountedVols.Count()));
                foreach (var vi in mountedVols)
                {
                    try
                    {
                        EventLog.LogDebug(_logCategory, "Unmount", "Unmounting {0}".FormatWith(vi.VolumeBackupFilePath));
                        // The id is taken before unmounting so
                        // MountableMonitoringHelper.Unregister matches the id given to Register
                        // during Mount.
                        var vhdId = new MountableId(vi.MountableVolumeBackup);
                        MountToolLib.MountToolConfiguration.Instance.Unmount(vi.MountableVolumeBackup, true);
                        MountableMonitoringHelper.Unregister(vhdId);
                        // Clearing the drive makes GetVHDPaths skip the entry and IsMounted ignore
                        // it. MountPoint is left as it was.
                        vi.MountableVolumeBackup = null;
                    }
                    catch (Exception e)
                    {
                        // A failure is logged and the loop moves on to the next volume. The failed
                        // entry keeps its drive, so IsMounted may remain true.
                        EventLog.LogError(ErrorLevel.Error, _logCategory, "", "", e, string.Format("Failed unmounting backup file \"{0}\" for volume {1}", vi.VolumeBackupFilePath, vi.Id));
                    }
                }
            }
            finally
            {
                EventLog.LogMethodEnd(_logCategory);
            }
        }

        #endregion

        #region IHaveMountableVHDsEx Members

        /// <summary>
        /// Returns only the drives mounted by this call. If any volume is already mounted it
        /// returns an empty list without doing anything.
        /// </summary>
        IEnumerable<IMountableDrive> IHaveMountableVHDsEx.Mount(bool forceMountVHDs_IGNORED)
        {
            EventLog.LogMethodStart(_logCategory);
            var mountedVHDs = new List<IMountableDrive>();
            if (IsMounted)
                return mountedVHDs; // already mounted
            // Rebuilding the entries drops any earlier mount state, which is why this comes after
            // the IsMounted early return.
            this.UpdateVolumeDetails();
            EventLog.LogDebug(_logCategory, "Mount", "Going to mount {0} volumes".FormatWith(this._volumeDetails.Count));

            BackupDestinationHelper.UpdateDestinationSecuritySettings(base.Catalogue, true);

            // Not null or empty only for destinations that expose an encryption virtual directory;
            // the image file is then read from there.
            var encryptedPath = base.Catalogue.BackupDestination.InnerDestination.GetEncryptionVirtualDirectory();
            try
            {
                // if we sprang from the graveyard after a crash, we might think some of this is already
                // set up and as a result leave it with a bluescreen, so let's make it check
                MountToolLib.MountToolConfiguration.Instance.EnsureStatusReflectsReality();
                foreach (var vi in _volumeDetails)
                {                        
                    var volumeBackupPath = vi.VolumeBackupFilePath;
                    // LogicalPath of the base directory is the prefix replaced in volumeBackupPath
                    // when encryption is active.
                    var backupLocation = BackupBaseDirectory.LogicalPath;

                    // if we have an encryption enabled destination, we need to replace our backup location with it
                    if ( !string.IsNullOrEmpty(encryptedPath) && !string.IsNullOrEmpty(backupLocation) && !string.IsNullOrEmpty(volumeBackupPath) )
                    {
                        var fullVolParts = Path.FromStringPath(volumeBackupPath);
                        var backupLocationParts = Path.FromStringPath(backupLocation);
                        var newBasePath = Path.FromStringPath(encryptedPath);

                        // For example, if the backup location is X:\Backups\PC, the volume path
                        // X:\Backups\PC\vol.hybd and the virtual directory V:\enc, the file
                        // mounted is V:\enc\vol.hybd.
                        volumeBackupPath = fullVolParts.Reparent(backupLocationParts, newBasePath).FullPath;
                    }

                    // A missing file is only logged. The mount is still attempted, and its failure
                    // is handled by the catch below.
                    if (!File.Exists(volumeBackupPath))
                    {
                        EventLog.LogError(ErrorLevel.Error, _logCategory, "", "Backup file not found", vi.VolumeBackupFilePath);
                    }
                    // Created outside the inner try, so an exception here ends the loop and
                    // propagates after the finally block has run.
                    vi.MountableVolumeBackup = MountToolLib.MountToolConfiguration.Instance.GetMountableForSingleVHD(volumeBackupPath);
                    try
                    {
                        EventLog.LogDebug(_logCategory, "Mount", "Mounting {0}".FormatWith(vi.VolumeBackupFilePath));
                        MountToolLib.MountToolConfiguration.Instance.Mount(vi.MountableVolumeBackup, true, false);
                        MountableMonitoringHelper.Register(vi.MountableVolumeBackup);
                        // The exposed path becomes the mount point that BackupPathFromOriginalPath
                        // reparents onto.
                        vi.MountPoint = Path.FromStringPath(vi.MountableVolumeBackup.ExposedPath);
                        mountedVHDs.Add(vi.MountableVolumeBackup);
                    }
                    catch (Exception e)
                    {
                        // The entry is reset to unmounted, so BackupPathFromOriginalPath later
                        // raises the missing-file or decryption error for this volume.
                        vi.MountPoint = Path.Empty;
                        vi.MountableVolumeBackup = null;
                        EventLog.LogError(ErrorLevel.Error, _logCategory, "", "Failed mounting backup file", e, string.Format("\"{0}\" for volume {1}", vi.VolumeBackupFilePath, vi.Id));
                    }
                }
            }
            finally
            {
                // Storage diagnostics are collected whether mounting succeeded, partly failed or
                // threw.
                WelmeVio.PrineRex.Diagnostics.Diagnostics.CollectStorageInfo("RestoreMount");
                EventLog.LogMethodEnd(_logCategory);
            }
            return mountedVHDs;
        }

        /// <summary>
        /// Maps each mount point to the SourcePath of the drive mounted there, for entries that
        /// still hold a drive.
        /// </summary>
        public IDictionary<Path, Path> GetVHDPaths()
        {
            var results = new Dictionary<Path, Path>();
            foreach (var v in this._volumeDetails)
            {
                // Volumes that failed to mount, or were unmounted, have no MountableVolumeBackup
                // and are skipped.
                if (v.MountableVolumeBackup == null)
                    continue;
                results[v.MountPoint] = Path.FromStringPath(v.MountableVolumeBackup.SourcePath);
            }

            return results;
        }

        /// <summary>
        /// Maps mount points to original volume roots for every entry, mounted or not. Entries
        /// never mounted all have the key Path.Empty, and the indexer keeps only the last of them.
        /// </summary>
        public IDictionary<Path, Path> GetOriginalPaths()
        {
            var results = new Dictionary<Path, Path>();
            foreach (var v in this._volumeDetails)
            {
                results[v.MountPoint] = v.OriginalVolumeRoot;
            }

            return results;
        }

        #endregion

        public CancellationToken GetStorageFailureCancellationToken()
        {
            // Returns CancellationToken.None when the inner destination lacks
            // ICanAccessBackupEncryptionWithPath or has no CbfsHandler.
            var storageFailureToken = (Catalogue.BackupDestination.InnerDestination as ICanAccessBackupEncryptionWithPath)?.CbfsHandler?.StorageFailureToken;
            return storageFailureToken ?? CancellationToken.None;
        }

        private string GetBackupArtefactsFileName()
        {
            // The artefacts file is <OpenedCatalogueDirectory>\<ExecutionKey>.xml.
            var backupArtefactsFileName = System.IO.Path.Combine(base.Catalogue.OpenedCatalogueDirectory, base.Catalogue.ExecutionKey + ".xml");
            if (!File.Exists(backupArtefactsFileName))
            {
                EventLog.LogDebug(_logCategory, "GetBackupArtefactsFileName", "Backup artefacts file {0} does not exist".FormatWith(backupArtefactsFileName));
                // An empty string tells the BackupArtefacts property that there is no file, so it
                // caches an empty artefacts object.
                backupArtefactsFileName = string.Empty;
            }
            return backupArtefactsFileName;
        }

        private void UpdateVolumeDetails()
        {
            // Cleared first so repeated calls from TestConnection and Mount do not duplicate
            // entries.
            this._volumeDetails.Clear();
            if (this.BackupArtefacts != null)
            {
                // Hidden volumes get no entry, so their paths later fail in
                // BackupPathFromOriginalPath with "Backup file ... not found".
                foreach (var volume in this.BackupArtefacts.Volumes.Where(v => !v.Hidden))
                {
                    // A volume without mounting points has no original root to match against, so
                    // it is skipped and logged.
                    if (volume.MountingPoints == null || volume.MountingPoints.Any() == false)
                    {
                        EventLog.LogDebug(_logCategory, "UpdateVolumeDetails", "MountingPoints are not set. Artefact Id: {0}".FormatWith(volume.Id));
                        continue;
                    }
                    var newEntry = new LazarusBackupVolumeInfo(volume.Id);
                    var ibdwdp = (IBackupDestinationWithDestinationPath)Catalogue.BackupDestination.InnerDestination;
                    // Only the first mounting point is used as the volume's original root.
                    newEntry.OriginalVolumeRoot = Path.FromStringPath(volume.MountingPoints.FirstOrDefault());
                    // The separator helpers keep Path.Combine from treating the relative part as
                    // rooted and discarding the destination. For example, E:\Backups and
                    // \PC\vol.hybd give E:\Backups\PC\vol.hybd.
                    newEntry.VolumeBackupFilePath = System.IO.Path.Combine(PathHandler.AddTrailingDirectorySeparator(ibdwdp.DestinationPath), PathHandler.RemoveLeadingDirectorySeparator(volume.RelativePath));
                    this._volumeDetails.Add(newEntry);
                }
            }
        }
    }
}
