/*
 * Builds the file catalogue for the latest Windows image backup version as one staged activity
 * step, then copies it to the backup location and prunes catalogues whose versions are no longer
 * listed. A StepCommand picks the mode: setup registers the activity, skip records it as skipped,
 * and run does the work. A run pauses the protector for container destinations. It resolves the
 * last version, its volumes, snapshot and VHD directory, then catalogues each volume either by
 * mounting its VHD (full) or by walking the original volume path (short), switching to short for
 * good after the first failure. Failures become report conditions rather than exceptions. The
 * shared fields vhdDirectory, catalogueName, originalRootPath, downgradedToShortCatalogue and
 * createdCatalogue carry the results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines.FileCopy;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Core;
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.BA.WinImage;
using WelmeVio.Config;
using WelmeVio.ErrorHandling;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.SupportedApplications;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using MountToolLib;
using MountToolLib.Mountables;
using System.Threading;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.BackupEngines.WinImage
{
    public partial class WinImageEngine : BackupEngine, IReportCollator, IEngineHasDestinationControls, IEngineHasWizardDestinationControls, IDoVSSBackup
    {
        /// <summary>
        /// Every path that returns gives true, so the caller learns the outcome through the
        /// activity status and the createdCatalogue field, not the return value. An exception
        /// reaches the caller only if one escapes the catch blocks and is rethrown by the outermost
        /// catch.
        /// </summary>
        protected bool StepCreateFileCatalogue(ActivityCollection root, StepCommand stepCommand)
        {
            // Starts false so that any path that throws before cataloguing completes is treated as
            // a failure by the finally blocks below: the builder is disposed, old catalogues are
            // pruned and the activity ends as Executing.
            bool catalogueCreated = false;
            this.LogMethodStart();
            string createFileCatalogue = WinImageEngineSteps.CreateFileCatalogue;
            if (stepCommand == StepCommand.SetupActivity)
            {
                // Later commands fetch the activity by this same key, so the key string here and
                // in the lookup below must stay identical.
                root.AddActivityAtomic("StepCreateFileCatalogue", createFileCatalogue);
                this.LogMethodEnd(true);
                return true;
            }
            Activity activity = root["StepCreateFileCatalogue"];
            if (stepCommand == StepCommand.SkipStep)
            {
                // A skipped step still goes through Start before End, so the activity passes
                // through its normal lifecycle and ends with status Skipped.
                activity.Start();
                activity.End(ActivityStatus.Skipped);
                this.LogMethodEnd(true);
                return true;
            }
            activity.Start();
            // Any command other than SetupActivity, SkipStep or RunStep leaves the activity
            // started but not ended, and returns without logging the method end.
            if (stepCommand != StepCommand.RunStep)
                return true;
            // The protector state is captured once at entry. The outer finally restarts the
            // protector only if it was running here and is no longer running afterwards.
            bool started = ProtectorHelper.Started;
            string protectorState = started ? "running" : "stopped";
            LogDebug("CSG", string.Format("Catalogue step: Protector is currently {0}", (object)protectorState));
            try
            {
                // The protector is stopped only for container destinations; for any other
                // destination it keeps running through cataloguing.
                if (started && this.instructions.Destination is IContainerDestination)
                {
                    LogDebug("CSG", "Stopping running protector");
                    ProtectorHelper.StopBackupProtector();
                    LogDebug("CSG", "Stopped protector");
                }
                FileCatalogueBuilderForImage catalogueBuilderForImage = null;
                IAuthentication destination = this.instructions.Destination as IAuthentication;
                if (destination != null)
                {
                    // A failed authentication is logged as a minor error and cataloguing
                    // continues; nothing here stops the step.
                    AuthenticationResult authenticationResult = destination.Authenticate(true);
                    if (!authenticationResult.Success)
                        this.LogError(ErrorLevel.Minor, "StepCreateFileCatalogue", string.Format("Error authenticating backup destination due to {0}", (object)authenticationResult.ErrorMessage));
                }
                // Reset on every run, so a downgrade recorded by an earlier run cannot turn this
                // run's final activity status into Error.
                this.downgradedToShortCatalogue = false;
                FileCatalogueBuilder.Instructions catalogueInstructions = null;
                try
                {
                    try
                    {
                        // A null last version throws WbadminGetLastVersionException, which the
                        // matching catch below turns into an UltraCritical report condition and a
                        // failed catalogue.
                        BackupVersion lastVersion = this.GetLastVersion();
                        if (lastVersion == (BackupVersion)null)
                            throw new WbadminGetLastVersionException("Cannot retrieve the LastVersion after backup.", (Exception)null);
                        VssSnapshotProperties snapshot = null;
                        Maybe<Guid> snapshotId = Maybe<Guid>.Nothing;
                        // When the version carries a snapshot ID, that snapshot is looked up; if
                        // it is missing, an error is logged but cataloguing goes on without a
                        // snapshot. Otherwise the loop keeps the last entry of
                        // mostRecentVssSnapshot, so with several entries the final one wins. The
                        // 'as' cast leaves snapshot null if that entry is not a
                        // VssSnapshotProperties.
                        if (lastVersion.SnapshotID != Guid.Empty)
                        {
                            snapshot = this.GetVSSSnapshot(lastVersion.SnapshotID);
                            if (snapshot == null)
                            {
                                string message = string.Format("Failed to detect VSS snapshot '{0}' for backup version '{1}' in '{2}'", (object)lastVersion.SnapshotID, (object)lastVersion.VersionID, (object)this.instructions.targetPath);
                                this.LogError(ErrorLevel.Error, "", message);
                            }
                        }
                        else
                        {
                            this.LogEvent(EventLevel.Debug, string.Format("No VSS snapshot is associated with backup version '{0}' in destination '{1}'", (object)lastVersion.VersionID, (object)this.instructions.targetPath));
                            foreach (IVssSnapshotProperties snapshotProperties in this.mostRecentVssSnapshot)
                            {
                                snapshot = snapshotProperties as VssSnapshotProperties;
                                this.LogEvent(EventLevel.Debug, string.Format("But we found a VSS snapshot dated '{0}' with ID '{1}'", (object)snapshotProperties.CreationTimestamp, (object)snapshotProperties.SnapshotId));
                            }
                        }
                        // allVolumes is taken before the zero-volume check. That check throws
                        // WbadminNoBackedUpVolumeDetected, which the catch below maps to its own
                        // UltraCritical condition.
                        WinImageBackupVolumes backedupVolumes = this.GetBackedupVolumes(lastVersion);
                        IEnumerable<WinImageBackupVolumeInfo> allVolumes = backedupVolumes.GetAllVolumes();
                        if (backedupVolumes.NumberOfVolumes == 0)
                            throw new WbadminNoBackedUpVolumeDetected();
                        this.VSSSnapshotFound = snapshot != null;
                        WinImageCatalogueMetadata catalogueMetadata = new WinImageCatalogueMetadata();
                        catalogueMetadata.BackedUpVolumes = backedupVolumes;
                        catalogueMetadata.WbadminBackupVersion = lastVersion.VersionID;
                        // Only the first volume's GUID builds the search pattern; the trailing
                        // wildcard lets "<guid>.vhd*" match both .vhd and .vhdx files. The volume
                        // count has already been checked, so the loop runs at least once.
                        string vhdPattern = "";
                        foreach (WinImageBackupVolumeInfo imageBackupVolumeInfo in allVolumes)
                        {
                            vhdPattern = imageBackupVolumeInfo.VolumeGUID.ToString() + ".vhd*";
                            break;
                        }
                        // The first matching file under BackupBaseDirectory sets vhdDirectory to
                        // its parent folder and catalogueName to that folder's name. The
                        // per-volume loop below then looks up every volume's VHD in this one
                        // directory.
                        foreach (Path path in new FilterTraverser((Filter)new FilePathFilterWildcard(vhdPattern), (Traverser.Traverser)new FilesystemTraverser(this.BackupBaseDirectory)).GetAllFiles())
                        {
                            this.vhdDirectory = path.Parent;
                            this.catalogueName = this.vhdDirectory.FileName.Name;
                            break;
                        }
                        // If no file matched and vhdDirectory is empty, UnableToLocateVHDException
                        // is thrown and caught below as the UltraCritical "unable to locate VHD
                        // file" condition.
                        if (this.vhdDirectory.IsEmpty)
                            throw new UnableToLocateVHDException(vhdPattern);
                        catalogueMetadata.VHDDirectory = this.vhdDirectory.LogicalPath.ToString();
                        // snapshotId is filled only when a snapshot was found, and it is passed to
                        // MountVHD. Without a snapshot, the VHDs are mounted with an empty Maybe.
                        if (this.VSSSnapshotFound)
                        {
                            catalogueMetadata.SnapshotProperties = snapshot;
                            snapshotId = (Maybe<Guid>)snapshot.SnapshotId;
                            LogEvent(EventLevel.Debug, string.Format("VSS snapshot '{0}' for backup version '{1}' detected in the destination '{2}'", (object)snapshot.SnapshotId, (object)lastVersion.VersionID, (object)this.instructions.targetPath));
                        }
                        catalogueInstructions = this.FileCatalogueBuilderInstructions();
                        // The metadata goes into the builder instructions as Just. The catalogue
                        // therefore records the backed-up volumes, the wbadmin version ID, the VHD
                        // directory and, when found, the snapshot properties.
                        catalogueInstructions.WinImageMetadata = (Maybe<WinImageCatalogueMetadata>)catalogueMetadata;
                        catalogueBuilderForImage = new FileCatalogueBuilderForImage(catalogueInstructions);
                        WinImageEngine.VssMetadataProvider vssMetadataProvider = new WinImageEngine.VssMetadataProvider(this.vhdDirectory, this.instructions.SystemState);
                        // Saved because the hang mitigation below may clear
                        // catalogueMetadata.SnapshotProperties. The saved value is written back
                        // after all volumes are catalogued.
                        VssSnapshotProperties originalSnapshotProperties = catalogueMetadata.SnapshotProperties;
                        // The mitigator applies to container destinations, or to every destination
                        // when the configuration property UseVhdmpHangMitigatorOnAllDestinations
                        // is true. When the property is absent it defaults to false.
                        bool useMitigatorOnDestination = this.instructions.Destination is IContainerDestination || ConfigHelper.Default.GetPropertyAsBool("", "UseVhdmpHangMitigatorOnAllDestinations", false);
                        // All three must hold: the mitigator is enabled; the OS is susceptible or
                        // a hang has already been observed; and the destination qualifies as
                        // computed above.
                        if (VhdmpHangMitigator.Instance.UseVhdmpMitigator && (VhdmpHangMitigator.Instance.IsSusceptibleOS || VhdmpHangMitigator.Instance.VhdmpHangWasObserved) && useMitigatorOnDestination)
                        {
                            bool mustUseSnapshot = WelmeVio.Restore.BackupCatalogueHelper.MustUseSnapshotForCataloguing(snapshot, allVolumes, this.vhdDirectory, this.BackupBaseDirectory);
                            // The snapshot is kept only when it was found, is required for
                            // cataloguing, and no hang has been observed. Example: found, required
                            // and no hang means the snapshot is kept. The same case with a hang
                            // drops the snapshot and sets avoidFullCatalogueDueToPossibleHang.
                            // When the snapshot is not required, it is dropped and the flag is
                            // false.
                            bool keepSnapshot = this.VSSSnapshotFound && mustUseSnapshot && !VhdmpHangMitigator.Instance.VhdmpHangWasObserved;
                            // Stored in a field only; this method does not read the flag itself.
                            this.avoidFullCatalogueDueToPossibleHang = mustUseSnapshot && VhdmpHangMitigator.Instance.VhdmpHangWasObserved;
                            // Dropping the snapshot clears all four views of it together: the
                            // local, the found flag, the metadata and the mount ID. This keeps the
                            // mounts below consistent with what the log reports.
                            if (!keepSnapshot)
                            {
                                snapshot = null;
                                this.VSSSnapshotFound = false;
                                catalogueMetadata.SnapshotProperties = null;
                                snapshotId = snapshotId.Empty();
                            }
                        }
                        LogDebug(string.Format("Using snapshot '{0}' for cataloguing.", (object)(snapshot?.SnapshotId.ToString() ?? "<null>")));
                        // A local copy of CreateFullCatalogue, so the first failure can switch the
                        // remaining volumes to short cataloguing. Example: with three volumes and
                        // a mount failure on the second, the first gets a full catalogue and the
                        // second and third get short ones.
                        bool fullCatalogueCreation = this.CreateFullCatalogue;
                        foreach (WinImageBackupVolumeInfo imageBackupVolumeInfo in allVolumes)
                        {
                            // Drive letter is preferred; when it is null or None, the volume GUID
                            // path is used. originalRootPath is both the source for short
                            // cataloguing and the path named in report conditions for this volume.
                            if (imageBackupVolumeInfo.DriveLetter != (DriveLetter)null && imageBackupVolumeInfo.DriveLetter != DriveLetter.None)
                                this.originalRootPath = Path.FromDriveLetter(imageBackupVolumeInfo.DriveLetter, true);
                            else
                                this.originalRootPath = Path.FromVolumeGuid(imageBackupVolumeInfo.VolumeGUID);
                            if (fullCatalogueCreation)
                            {
                                Path vhdOrVhdxFile = MountToolLib.Traverser.VhdTraverser.LocateVhdOrVhdxFile(this.vhdDirectory, imageBackupVolumeInfo.VolumeGUID.ToString());
                                // Stays SUCCESSFUL unless the MFT-parser failure case sets it. The
                                // catch below treats SUCCESSFUL as "no condition reported yet for
                                // this volume" and only then adds one.
                                BackupConditionEnum failureCondition = BackupConditionEnum.SUCCESSFUL;
                                MountableDrive mountableDrive = null;
                                try
                                {
                                    // The mount uses the snapshot ID chosen above, and the thread
                                    // then waits four seconds before the mounted volume path is
                                    // traversed.
                                    mountableDrive = this.MountVHD(vhdOrVhdxFile.LogicalPath, snapshotId, false);
                                    Thread.Sleep(4000);
                                    // useMFT keeps the configured intent, while enableMFTParsing
                                    // is passed by ref and may be turned off by Construct.
                                    // Comparing the two afterwards shows whether the MFT parser
                                    // was requested but not used.
                                    bool useMFT = !ProductConfig.DisableMFTParsing;
                                    bool enableMFTParsing = useMFT;
                                    bool volumeIsReallyNTFS = false;
                                    bool filesFound = false;
                                    Traverser.Traverser traverser = null;
                                    try
                                    {
                                        traverser = NTFSFilesystemTraverser.Construct(Path.FromString(mountableDrive.VolumePath), ref enableMFTParsing, ref volumeIsReallyNTFS);
                                        // On the full path, the possibly-missing-files dictionary
                                        // is passed. The last argument is true exactly when MFT
                                        // parsing ended up disabled.
                                        filesFound = catalogueBuilderForImage.BuildCatalogueFromTraverser(true, traverser, Maybe<IDictionary>.Just(this.instructions.PossiblyMissingFilesDict), !enableMFTParsing);
                                    }
                                    catch (Exception ex)
                                    {
                                        LoggingHelper.LogError(ex, string.Format("Unable to create a full catalogue for: {0} ({1}, useMFT: {2}, volumeIsReallyNTFS: {3})", (object)this.originalRootPath, (object)mountableDrive.VolumePath, (object)enableMFTParsing, (object)volumeIsReallyNTFS));
                                        // When the failure happened with the MFT parser on a real
                                        // NTFS volume, a specific Information condition is
                                        // reported. failureCondition is set so the catch below
                                        // does not add a second, generic one. The rethrow sends
                                        // control there for the short-catalogue fallback.
                                        if (enableMFTParsing && volumeIsReallyNTFS)
                                        {
                                            failureCondition = BackupConditionEnum.WINIMAGE_UNABLE_TO_COMPLETE_CATALOGUE_CREATION_WITH_MFT_PARSER;
                                            if (this.BackupReports.Exceptions == null)
                                                this.BackupReports.Exceptions = new ExceptionSection();
                                            ((BackupReportSection)this.BackupReports.Exceptions).AddCondition(new BackupCondition(BackupConditionSeverity.Information, failureCondition, this.originalRootPath.NormalPath, string.Empty));
                                        }
                                        throw;
                                    }
                                    // The MFT parser was wanted but Construct fell back. On a real
                                    // NTFS volume this is reported as Information. A fallback that
                                    // found no files is turned into an exception so the catch
                                    // below builds a short catalogue instead.
                                    if (useMFT && !enableMFTParsing)
                                    {
                                        if (volumeIsReallyNTFS)
                                        {
                                            if (this.BackupReports.Exceptions == null)
                                                this.BackupReports.Exceptions = new ExceptionSection();
                                            ((BackupReportSection)this.BackupReports.Exceptions).AddCondition(new BackupCondition(BackupConditionSeverity.Information, BackupConditionEnum.WINIMAGE_UNABLE_TO_CREATE_CATALOGUE_WITH_MFT_PARSER, this.originalRootPath.NormalPath, string.Empty));
                                        }
                                        if (!filesFound)
                                            throw new ApplicationException("Legacy parser failed to find any files, treating as failure to trigger downgradeToShortCatalogue");
                                    }
                                    // Invalid paths collected by the builder are reported as an
                                    // Information warning in the backed-up items section. The
                                    // section is created on demand, and the truncation flag is
                                    // passed with them.
                                    if (catalogueBuilderForImage.InvalidPaths?.Count > 0)
                                    {
                                        if (this.BackupReports.BackedUpItems == null)
                                            this.BackupReports.BackedUpItems = new BackedUpItemsSection();
                                        this.AddInvalidSpaceDotSyntaxWarningToLogSection((GenericLogSection)this.BackupReports.BackedUpItems, (IList<Path>)((FileCatalogueBuilder)catalogueBuilderForImage).InvalidPaths, catalogueBuilderForImage.InvalidPathsTruncated, BackupConditionSeverity.Information);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any failure while mounting or traversing lands here. The
                                    // volume is marked downgraded, full cataloguing is switched
                                    // off for the remaining volumes, and this volume is catalogued
                                    // from its original root without the possibly-missing
                                    // dictionary. If this short build throws, the finally still
                                    // unmounts, and the exception goes to the outer catches.
                                    this.downgradedToShortCatalogue = true;
                                    fullCatalogueCreation = false;
                                    catalogueBuilderForImage.BuildCatalogueFromTraverser(false, (Traverser.Traverser)new FilesystemTraverser(this.originalRootPath), Maybe<IDictionary>.Nothing, true);
                                    // Maps the exception type to a condition only when none was
                                    // reported yet. VHDMountToolAPINotAvailableException maps to
                                    // "API not available". InvalidVHDException and
                                    // VHDMountingException both map to "VHD mount error". Anything
                                    // else maps to "unspecified error".
                                    if (failureCondition == BackupConditionEnum.SUCCESSFUL)
                                    {
                                        if (ex is FileCatalogue.VHDMountToolAPINotAvailableException)
                                            failureCondition = BackupConditionEnum.WINIMAGE_VHD_MOUNT_API_NOT_AVAILABLE;
                                        else if (ex is InvalidVHDException)
                                            failureCondition = BackupConditionEnum.WINIMAGE_CATALOGUE_VHD_MOUNT_ERROR;
                                        else if (ex is VHDMountingException)
                                            failureCondition = BackupConditionEnum.WINIMAGE_CATALOGUE_VHD_MOUNT_ERROR;
                                        else
                                            failureCondition = BackupConditionEnum.WINIMAGE_CATALOGUE_UNSPECIFIED_ERROR;
                                        if (this.BackupReports.Exceptions == null)
                                            this.BackupReports.Exceptions = new ExceptionSection();
                                        ((BackupReportSection)this.BackupReports.Exceptions).AddException(failureCondition, BackupConditionSeverity.Information, ex);
                                    }
                                    this.LogEvent(EventLevel.Info, "Failed to create a full catalogue for " + this.originalRootPath.ToString(), "Detailed error message to follow");
                                    this.LogError(ErrorLevel.Minor, failureCondition, ex);
                                }
                                finally
                                {
                                    // Unmounting runs whether or not cataloguing failed. Its
                                    // errors are swallowed so they cannot replace the outcome
                                    // already recorded for this volume.
                                    if (mountableDrive != null)
                                    {
                                        try
                                        {
                                            this.UnmountVHD(mountableDrive, true);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                            else
                                catalogueBuilderForImage.BuildCatalogueFromTraverser(false, (Traverser.Traverser)new FilesystemTraverser(this.originalRootPath), Maybe<IDictionary>.Nothing, true);
                        }
                        // Restores the snapshot properties the hang mitigation may have cleared,
                        // so the metadata reflects the snapshot found before mitigation.
                        catalogueMetadata.SnapshotProperties = originalSnapshotProperties;
                        // Set before the VSS and embedded-engine additions. An exception from
                        // those additions still reaches the catches below, which set it back to
                        // false.
                        catalogueCreated = true;
                        this.SaveVssMetadata(vssMetadataProvider, catalogueBuilderForImage);
                        this.CreateVssApplicationsReportSection(vssMetadataProvider, backedupVolumes);
                        if (this.BackupReports.VssApplications != null)
                        {
                            // Writer names are saved only for writers selected in VssSelections.
                            // Components listed in the VssApplications section are saved without a
                            // selection check.
                            foreach (Tuple<Guid, string, bool> writerName in this.BackupReports.VssApplications.GetAllWriterNames())
                            {
                                if (this.instructions.VssSelections.IsWriterSelected(writerName.Item1))
                                    ((FileCatalogueBuilder)catalogueBuilderForImage).SaveWriterName(writerName.Item1, writerName.Item2, writerName.Item3);
                            }
                            foreach (IComponentWithCaption componentWithCaption in this.BackupReports.VssApplications.GetAllComponents())
                                ((FileCatalogueBuilder)catalogueBuilderForImage).SaveWriterComponent(componentWithCaption.WriterId, componentWithCaption.ComponentName, new Guid(), componentWithCaption.LogicalPath, componentWithCaption.Caption);
                        }
                        // Only when the CSV collection is non-empty: each embedded file-copy
                        // engine that requires execution has its catalogue paths added as embedded
                        // catalogues.
                        if (!this.instructions.CSVCollection.IsEmpty)
                        {
                            foreach (IEmbeddedEngine embeddedEngine in this.EmbeddedEngines)
                            {
                                if (embeddedEngine is EmbeddedFileCopyEngine && embeddedEngine.RequiresExecution)
                                {
                                    foreach (Path additionalCatalogueItem in ((BackupEngine)(embeddedEngine as EmbeddedFileCopyEngine)).CataloguePath)
                                        ((FileCatalogueBuilder)catalogueBuilderForImage).AddEmbeddedCatalogue(additionalCatalogueItem);
                                }
                            }
                        }
                    }
                    catch (WbadminGetBackupVolumesException ex)
                    {
                        BackupConditionEnum condition = BackupConditionEnum.WINIMAGE_CATALOGUE_UNABLE_TO_GET_BACKEDUP_VOLUMES;
                        if (this.BackupReports.Exceptions == null)
                            this.BackupReports.Exceptions = new ExceptionSection();
                        ((BackupReportSection)this.BackupReports.Exceptions).AddException(condition, BackupConditionSeverity.UltraCritical, (Exception)ex);
                        this.LogError(ErrorLevel.Minor, condition, (Exception)ex);
                        catalogueCreated = false;
                    }
                    catch (WbadminNoBackedUpVolumeDetected ex)
                    {
                        BackupConditionEnum condition = BackupConditionEnum.WINIMAGE_CATALOGUE_NO_BACKEDUP_VOLUMES_DETECTED;
                        if (this.BackupReports.Exceptions == null)
                            this.BackupReports.Exceptions = new ExceptionSection();
                        ((BackupReportSection)this.BackupReports.Exceptions).AddException(condition, BackupConditionSeverity.UltraCritical, (Exception)ex);
                        this.LogError(ErrorLevel.Minor, condition, (Exception)ex);
                        catalogueCreated = false;
                    }
                    catch (WbadminGetLastVersionException ex)
                    {
                        BackupConditionEnum condition = BackupConditionEnum.WINIMAGE_CATALOGUE_UNABLE_TO_DETECT_LATEST_VERSION;
                        if (this.BackupReports.Exceptions == null)
                            this.BackupReports.Exceptions = new ExceptionSection();
                        ((BackupReportSection)this.BackupReports.Exceptions).AddException(condition, BackupConditionSeverity.UltraCritical, (Exception)ex);
                        this.LogError(ErrorLevel.Minor, condition, (Exception)ex);
                        catalogueCreated = false;
                    }
                    catch (UnableToLocateVHDException ex)
                    {
                        BackupConditionEnum condition = BackupConditionEnum.WINIMAGE_CATALOGUE_UNABLE_TO_LOCATE_VHD_FILE;
                        if (this.BackupReports.Exceptions == null)
                            this.BackupReports.Exceptions = new ExceptionSection();
                        ((BackupReportSection)this.BackupReports.Exceptions).AddException(condition, BackupConditionSeverity.UltraCritical, (Exception)ex);
                        this.LogError(ErrorLevel.Minor, condition, (Exception)ex);
                        catalogueCreated = false;
                    }
                    catch (FileCatalogue.VHDMountToolAPINotAvailableException ex)
                    {
                        BackupConditionEnum condition = BackupConditionEnum.WINIMAGE_VHD_MOUNT_API_NOT_AVAILABLE;
                        if (this.BackupReports.Exceptions == null)
                            this.BackupReports.Exceptions = new ExceptionSection();
                        ((BackupReportSection)this.BackupReports.Exceptions).AddException(condition, BackupConditionSeverity.UltraCritical, (Exception)ex);
                        this.LogError(ErrorLevel.Minor, condition, (Exception)ex);
                        catalogueCreated = false;
                    }
                    catch (InvalidVHDException ex)
                    {
                        BackupConditionEnum condition = BackupConditionEnum.WINIMAGE_CATALOGUE_VHD_MOUNT_ERROR;
                        if (this.BackupReports.Exceptions == null)
                            this.BackupReports.Exceptions = new ExceptionSection();
                        ((BackupReportSection)this.BackupReports.Exceptions).AddException(condition, BackupConditionSeverity.UltraCritical, (Exception)ex);
                        this.LogError(ErrorLevel.Minor, condition, (Exception)ex);
                        catalogueCreated = false;
                    }
                    catch (VHDMountingException ex)
                    {
                        BackupConditionEnum condition = BackupConditionEnum.WINIMAGE_CATALOGUE_VHD_MOUNT_ERROR;
                        if (this.BackupReports.Exceptions == null)
                            this.BackupReports.Exceptions = new ExceptionSection();
                        ((BackupReportSection)this.BackupReports.Exceptions).AddException(condition, BackupConditionSeverity.UltraCritical, (Exception)ex);
                        this.LogError(ErrorLevel.Minor, condition, (Exception)ex);
                        catalogueCreated = false;
                    }
                    catch (Exception ex)
                    {
                        BackupConditionEnum condition = BackupConditionEnum.WINIMAGE_CATALOGUE_UNSPECIFIED_ERROR;
                        if (this.BackupReports.Exceptions == null)
                            this.BackupReports.Exceptions = new ExceptionSection();
                        ((BackupReportSection)this.BackupReports.Exceptions).AddException(condition, BackupConditionSeverity.UltraCritical, ex);
                        this.LogError(ErrorLevel.Minor, condition, ex);
                        catalogueCreated = false;
                    }
                }
                finally
                {
                    // On success with Exchange or Hyper-V VSS, extra logging runs. On failure, the
                    // post-processor is told to ignore processing before the catalogue is closed.
                    try
                    {
                        if (catalogueCreated)
                        {
                            if (this.instructions.HasExchangeVss || this.instructions.HasHyperVVss)
                                this.PostProcessLogging();
                        }
                        else if (catalogueInstructions?.PostProcessor != null)
                            catalogueInstructions.PostProcessor.IgnoreProcessing = true;
                        if (catalogueBuilderForImage != null)
                            ((FileCatalogueBuilder)catalogueBuilderForImage).CloseCatalogue();
                        // Read after CloseCatalogue. A post-processor exception found here turns a
                        // created catalogue into a failure with its own UltraCritical condition.
                        Exception postProcessingException = catalogueInstructions?.PostProcessor?.Exception;
                        if (postProcessingException != null)
                        {
                            BackupConditionEnum condition = BackupConditionEnum.WINIMAGE_CATALOGUE_POST_PROCESSING_ERROR;
                            if (this.BackupReports.Exceptions == null)
                                this.BackupReports.Exceptions = new ExceptionSection();
                            ((BackupReportSection)this.BackupReports.Exceptions).AddException(condition, BackupConditionSeverity.UltraCritical, postProcessingException);
                            this.LogError(ErrorLevel.Minor, condition, postProcessingException);
                            catalogueCreated = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // If closing throws, it is logged only as a warning. The post-processor
                        // check above is then skipped, and catalogueCreated keeps its value.
                        this.LogEvent(EventLevel.Warning, "CloseCatalogue() : " + ex.ToString());
                    }
                    // On failure, cleanup and activity end happen here, and the step returns right
                    // after this block. The final status code below is not reached, so
                    // createdCatalogue is left unchanged on this path.
                    if (!catalogueCreated)
                    {
                        if (catalogueBuilderForImage != null)
                            ((FileCatalogueBuilder)catalogueBuilderForImage).Dispose();
                        this.DeleteOldCataloguesNoException();
                        activity.End(ActivityStatus.Executing);
                        this.LogMethodEnd(true);
                    }
                }
                if (!catalogueCreated)
                    return true;
                // Reached only with a created catalogue: it is copied to the backup via
                // BackupCatalogue. A copy failure is reported and flips catalogueCreated, which
                // makes the final status Error. The finally disposes the builder and prunes old
                // catalogues either way.
                try
                {
                    try
                    {
                        if (catalogueBuilderForImage != null)
                            ((FileCatalogueBuilder)catalogueBuilderForImage).BackupCatalogue();
                    }
                    catch (Exception ex)
                    {
                        BackupConditionEnum condition = BackupConditionEnum.WINIMAGE_CATALOGUE_UNABLE_TO_BACKUP_CATALOGUE;
                        if (this.BackupReports.Exceptions == null)
                            this.BackupReports.Exceptions = new ExceptionSection();
                        ((BackupReportSection)this.BackupReports.Exceptions).AddException(condition, BackupConditionSeverity.UltraCritical, ex);
                        this.LogError(ErrorLevel.Minor, condition, ex);
                        catalogueCreated = false;
                    }
                }
                finally
                {
                    if (catalogueBuilderForImage != null)
                        ((FileCatalogueBuilder)catalogueBuilderForImage).Dispose();
                    this.DeleteOldCataloguesNoException();
                }
            }
            catch
            {
                LogDebug("CSG", "Exception during catalogue step - catch/throw to ensure finally block is executed.");
                throw;
            }
            finally
            {
                LogDebug("CSG", string.Format("Catalogue done. Protector was {0}", (object)protectorState));
                // Restarts only a protector that was running at entry and is now stopped, for
                // example one stopped above for a container destination.
                if (started && !ProtectorHelper.Started)
                {
                    LogDebug("CSG", "Restarting protector after catalogue step");
                    ProtectorHelper.StartBackupProtector();
                    LogDebug("CSG", "Started");
                }
            }
            // Error covers both a failed catalogue and a saved one that fell back to short
            // cataloguing for any volume. Example: all volumes full gives Success; one volume
            // downgraded gives Error even though a catalogue was saved.
            this.createdCatalogue = catalogueCreated;
            if (!catalogueCreated || this.downgradedToShortCatalogue)
                activity.End(ActivityStatus.Error);
            else
                activity.End(ActivityStatus.Success);
            this.LogMethodEnd(true);
            return true;
        }

        /// <summary>
        /// Lets the finally blocks prune catalogues without throwing. Only versions missing from
        /// listBackupVersions are removed, and any error is logged as a warning.
        /// </summary>
        private void DeleteOldCataloguesNoException()
        {
            try
            {
                this.DeleteOldCatalogues(false);
            }
            catch (Exception ex)
            {
                this.LogEvent(EventLevel.Warning, "DeleteOldCatalogue() : " + ex.ToString());
            }
        }

        /// <summary>
        /// Logs only on Windows 7 with Hyper-V VSS and a non-null list. Each path is prefixed with
        /// two spaces, so ["A","B"] becomes "  A  B". Errors are logged as Minor and never
        /// rethrown.
        /// </summary>
        private void PostProcessLogging()
        {
            try
            {
                if (WindowsInfo.Instance.WindowsVersion != WindowsVersion.Windows7 || !this.instructions.HasHyperVVss || this.nonRecursiveIncludePaths == null)
                    return;
                string pathList = string.Empty;
                foreach (string path in this.nonRecursiveIncludePaths)
                    pathList = pathList + "  " + path;
                EventLog.LogEvent(EventLevel.Warning, "PostProcessingCatalogue", "Non-recursive VSS include paths are " + pathList);
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Minor, "WinImageEngine", "", "PostProcessLogging failed", ex);
            }
        }

        /// <summary>
        /// Deletes every file the traverser yields whose path ends with ".bac.destination",
        /// compared in lower case. A missing directory is only logged at debug level. A failed
        /// delete is logged, and the loop moves on to the next file.
        /// </summary>
        private void DeleteOldTempCatalogues(Path catalogueDirectory)
        {
            if (!catalogueDirectory.Exists())
            {
                LoggingHelper.LogDebug((object)this, string.Format("Catalogue directory '{0}' is not found.", (object)catalogueDirectory));
            }
            else
            {
                foreach (Path path in new FilesystemTraverser(catalogueDirectory).GetAllFiles())
                {
                    if (path.NormalPath.ToLower().EndsWith(".bac.destination"))
                    {
                        try
                        {
                            LoggingHelper.LogDebug((object)this, string.Format("Deleting old backup catalogue '{0}'...", (object)path));
                            File.Delete(path.NormalPath);
                        }
                        catch (Exception ex)
                        {
                            LoggingHelper.LogError((object)this, string.Format("Error deleting old backup catalogue '{0}'.", (object)path), ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First clears temporary catalogues from the local CatalogueDirectory, then scans the
        /// backup catalogue directory. With deleteAll every ".bac" file goes; otherwise only
        /// catalogues whose WinImage metadata names a version absent from listBackupVersions go.
        /// Each deleted catalogue's same-named local copy is removed too.
        /// </summary>
        private void DeleteOldCatalogues(bool deleteAll)
        {
            this.DeleteOldTempCatalogues(this.CatalogueDirectory);
            Path backupCatalogueDirectory = this.BackupCatalogueDirectory;
            string tempdir = null;
            string logicalPath = null;
            // For each value VolumeGuid yields, the volume root is normalised to exactly one
            // trailing backslash and assigned a temporary directory. The scan path is then
            // reparented from that root onto the directory. The finally releases the assignment.
            foreach (Guid volumeGuid in backupCatalogueDirectory.VolumeGuid)
            {
                logicalPath = backupCatalogueDirectory.VolumeRoot.LogicalPath.TrimEnd('\\') + "\\";
                tempdir = WelmeVio.IO.Volume.AssignToTempDir(logicalPath);
                backupCatalogueDirectory = backupCatalogueDirectory.Reparent(backupCatalogueDirectory.VolumeRoot, Path.FromString(tempdir));
            }
            try
            {
                foreach (Path path in new FilesystemTraverser(backupCatalogueDirectory).GetAllFiles())
                {
                    bool deleteCatalogue = false;
                    // Lower-casing makes the match case-insensitive. A ".bac.destination" file
                    // does not end with ".bac", so temporary catalogues are never picked up here.
                    if (path.LogicalPath.ToLower().EndsWith(".bac"))
                    {
                        if (deleteAll)
                        {
                            deleteCatalogue = true;
                        }
                        else
                        {
                            try
                            {
                                using (FileCatalogue.FileCatalogue fileCatalogue = new FileCatalogue.FileCatalogue(path.LogicalPath, false))
                                {
                                    // The null prompter lets the catalogue open without asking for
                                    // a password. Catalogues without WinImage metadata are never
                                    // chosen for deletion on this path.
                                    IPasswordPrompter<CatalogueID> passwordPrompter = (IPasswordPrompter<CatalogueID>)new NullPasswordPrompter<CatalogueID>();
                                    fileCatalogue.Open(passwordPrompter);
                                    if (fileCatalogue.HasWinImageMetadata && !this.listBackupVersions.Contains(fileCatalogue.WinImageMetadata.WbadminBackupVersion))
                                        deleteCatalogue = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                this.LogEvent(EventLevel.Info, "DeleteOldCatalogues: Error opening " + path.LogicalPath + " : " + ex.ToString());
                                // A catalogue that cannot be opened is logged and kept, never
                                // deleted.
                                continue;
                            }
                        }
                        if (deleteCatalogue)
                        {
                            try
                            {
                                File.Delete(path.LogicalPath);
                            }
                            catch (Exception ex)
                            {
                                this.LogEvent(EventLevel.Info, "Error deleting old backup catalogue " + path.LogicalPath + " : " + ex.ToString());
                            }
                            // The local copy has the same name under CatalogueDirectory, e.g.
                            // "<backup dir>\x.bac" maps to "<CatalogueDirectory>\x.bac". Each of
                            // the two deletes is attempted and logged independently.
                            Path localCataloguePath = path.Reparent(path.Parent, this.CatalogueDirectory);
                            try
                            {
                                File.Delete(localCataloguePath.LogicalPath);
                            }
                            catch (Exception ex)
                            {
                                this.LogEvent(EventLevel.Info, "Error deleting old local catalogue " + localCataloguePath.LogicalPath + " : " + ex.ToString());
                            }
                        }
                    }
                }
            }
            finally
            {
                // tempdir is non-null only when a temporary directory was assigned above. Errors
                // while releasing it are ignored.
                if (tempdir != null)
                {
                    try
                    {
                        WelmeVio.IO.Volume.UnassignTempDir(logicalPath, tempdir);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
