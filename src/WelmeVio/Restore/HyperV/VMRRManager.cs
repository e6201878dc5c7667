/*
 * Runs Hyper-V rapid recovery: a guest from a backup catalogue is registered as a new VM whose
 * disks are served from the mounted backup, and is later either fully recovered into a target
 * folder or deleted. Recover opens the catalogue and maps the guest's files into the backup. On
 * Windows Server 2016 or later it then imports the VM in place through WMI; on older hosts it
 * copies the configuration XMLs with new ids into a per-guest root folder and attaches them. Each
 * recovered guest is kept in the persisted Settings list together with its mount service, and the
 * unmount, remount, start, delete and full-recovery methods all work from that list. Around each
 * mount operation the global mount tool instance is swapped for the guest's own mount service and
 * restored afterwards. The expected order is CanRecover, then Recover, then optional remount and
 * start calls, ending with FullyRecover or DeleteRecoveredVM.
 */
#region using statements
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Collections;
using WelmeVio.Globalization;
using WelmeVio.HyperV;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Replicator;
using WelmeVio.SupportedApplications;
using WelmeVio.Text;
using MountToolLib;
using MountToolLib.Providers.Mountable;
using MountToolLib.Providers.VSS;
using MountToolLib.Services;
using WelmeVio.Traverser;
using WelmeVio.WMI;
using WelmeVio.FileCatalogue;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using WelmeVio.Functional;
using System.IO;
using Path = WelmeVio.Traverser.Path;
#endregion

namespace WelmeVio.Restore.HyperV
{
	/// <summary>
	/// Normally reached through Default, the one instance whose Enabled flag the static constructor
	/// sets. Every public mutator reloads Settings, changes RecoveredGuests and saves it back, so
	/// the persisted list is what ties a Recover call to later unmount, start, delete or
	/// full-recovery calls.
	/// </summary>
	public class VMRRManager : LoggingBase
	{        
        /// <summary>
        /// The ls-prefixed statics are default user messages that LocalizedSettings.Load can
        /// replace when the type is first used. Where LocalizedSettingVerificationAttribute is
        /// present, its number equals the count of {n} placeholders in the string, for example 2
        /// here for {0} and {1}.
        /// </summary>
        [LocalizedSettingAttribute, LocalizedSettingVerificationAttribute(2)]
        private static string lsTheVMIsAlreadyInRapidlyRecoveredMode = "Virtual machine \"{0}\" has already been rapidly recovered as \"{1}\"";
	    /// <summary>
	    /// Returned by CanRecover when some other guest already has a recorded rapid recovery; {0}
	    /// is that other guest's original name.
	    /// </summary>
	    [LocalizedSettingAttribute]
        private static string lsVMRRLimitHasBeenReached = "Only one virtual machine can be rapidly recovered at a time.\nVirtual machine \"{0}\" is currently in Rapid Recover mode.";
        [LocalizedSettingAttribute, LocalizedSettingVerificationAttribute(1)]
        private static string lsVMShutdownError = "Virtual machine \"{0}\" failed to shutdown.\n\nPlease shutdown the VM manually and try Full Recovery again.";
        [LocalizedSettingAttribute]
        private static string lsGuestConfigFileNotFound = "Guest configuration file was not generated";
        [LocalizedSettingAttribute, LocalizedSettingVerificationAttribute(1)]
        private static string lsGuestSnapshotFileNotFoundFormat = "Guest snapshot file was not found, symlink was not created to file: {0}";		
        [LocalizedSettingAttribute, LocalizedSettingVerificationAttribute(1)]
        private static string lsCatalogueOpeningError = "Cannot open backup catalogue \"{0}\".";
        [LocalizedSettingAttribute, LocalizedSettingVerificationAttribute(1)]
        private static string lsGuestIsNotInTheBackupError = "The Hyper-V VM \"{0}\" is not found in the backup.";
        [LocalizedSettingAttribute]
        private static string lsCannotGetGuestFilesError = "Cannot retrieve the list of Hyper-V VM files.";
        [LocalizedSettingAttribute]
        private static string lsCannotAccessBackup = "Cannot access the selected backup.";
        [LocalizedSettingAttribute]
        private static string lsCannotAccessObjectsInBackup = "Cannot access one or more Hyper-V VM files in the backup.";
        [LocalizedSettingAttribute]
        private static string lsCannotAttachGuest = "Cannot attach recovered VM.";
        [LocalizedSettingAttribute]
        private static string lsCannotCreateGuest = "Cannot create Hyper-V VM.";
		/// <summary>
		/// Filled by the TreeReplicator error handler in FRCopyVMFiles with the event type, error
		/// code, source path and optional target path, in that order.
		/// </summary>
		[LocalizedSettingAttribute, LocalizedSettingVerificationAttribute(4)]
        private static string lsFileCopyError = "Failed copying (error {0} {1}) \"{2}\" to \"{3}\"";
        [LocalizedSettingAttribute]
        private static string lsVMFilesCopyError = "Failed copying VM files.";
        [LocalizedSettingAttribute,LocalizedSettingVerificationAttribute(1)]
        private static string lsVMFilesCopyDetailedError = "Failed copying VM files.\n\n{0}";
        [LocalizedSettingAttribute]
        private static string lsVMFilesACLChangeError = "Failed to set security attributes for VM files.";
        [LocalizedSettingAttribute]
        private static string lsVMFilesACLChangeDetailedError = "Failed to set security attributes for VM files.\n\n{0}";
        [LocalizedSettingAttribute]
        private static string lsSnapshotFileCopyError = "Failed to copy snapshot files.";
        [LocalizedSettingAttribute]
        private static string lsBackupUnmountingError = "Failed unmounting the backup.";
        [LocalizedSettingAttribute]
        private static string lsFinalizingVMRecoveryError = "Failed finalizng the VM recovery.";

        /// <summary>
        /// Created once in the static constructor and exposed through Default; Recover itself calls
        /// GetGuestFiles through this instance.
        /// </summary>
        private static VMRRManager _defaultInstance;
        /// <summary>
        /// Created, loaded and saved on first use of Settings; after that, most public methods call
        /// Settings.Load again to pick up changes from other processes before they edit the list.
        /// </summary>
        private VMRRSettings _settings;
        private VMRRRuntimeSettings _runtimeSettings;
        /// <summary>
        /// The two locks are static although the fields they guard are per instance; they only
        /// serialise the double-checked creation inside the Settings and RuntimeSettings getters.
        /// </summary>
        private static object _settingsLock = new object();
        private static object _runtimeSettingsLock = new object();
        /// <summary>
        /// Both names are only fallbacks; UpdateVirtualMachinesGroupName replaces them with the
        /// localized account names when the well-known SID can be translated, and the per-VM
        /// service SID is built as domain plus backslash plus guest id.
        /// </summary>
        private static string lsNTVirtualMachinesDomainName = "NT VIRTUAL MACHINE";
        private static string lsNTVirtualMachinesGroupName = "NT VIRTUAL MACHINE\\Virtual Machines";

		static VMRRManager()
		{
            // Localized strings are loaded before anything else so that any message built later
            // already uses the localized text.
            LocalizedSettings.Load(typeof(VMRRManager));
			_defaultInstance = new VMRRManager();
            // Only Default gets this check; rapid recovery counts as enabled on server editions
            // that are not older than Windows 7, and any other instance keeps the field's initial
            // true.
            _defaultInstance._enabled = WindowsInfo.Instance.IsServer && !WindowsInfo.Instance.PreWindows7;
            // Runs before any caller can grant ACLs, so GrantFullControl calls made later use the
            // translated group and domain names.
            UpdateVirtualMachinesGroupName();
		}

        public static VMRRManager Default
        {
			get
            {
				return _defaultInstance;
            }
        }

        public VMRRSettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    // Double-checked locking: the outer null test skips the lock once the settings
                    // exist, and the inner test stops two racing threads from both creating and
                    // loading them.
                    lock (_settingsLock)
                    {
                        if (_settings == null)
                        {
                            _settings = new VMRRSettings();
                            // Saving right after loading writes the loaded values back to storage
                            // on first access, so the store exists from then on even if nothing
                            // changes.
                            _settings.Load();
                            _settings.Save();
                        }
                    }
                }
                return _settings;
            }
        }

        public bool Enabled
        {
            get 
            {
                return _enabled;
            }
            
        }

        public VMRRRuntimeSettings RuntimeSettings
        {
            get
            {
                if (_runtimeSettings == null)
                {
                    lock(_runtimeSettingsLock)
                    {
                        if (_runtimeSettings == null)
                        {
                            // Unlike Settings, runtime settings are only loaded here and never
                            // saved, so this class only reads them (for example the per-guest
                            // Enabled flag used in StartRecoveredGuests).
                            _runtimeSettings = new VMRRRuntimeSettings();
                            _runtimeSettings.Load();
                        }
                    }
                }
                return _runtimeSettings;
            }
        }

        public bool CanRecover(string guestId, out IEnumerable<string> reasons)
        {
            LogMethodStart(guestId);

            bool result = true;
            List<string> validationResults = new List<string>();
            // reasons refers to the same list that is filled below, so the caller sees any
            // messages added after this assignment; for a blank guestId it stays empty.
            reasons = validationResults;

            if (guestId.IsNullOrWhiteSpace())
            {
                LogError(ErrorLevel.Error, "", "guestId is empty!");
                LogMethodEnd(false);
                return false;
            }

            // Only the first recorded guest is checked, so any single entry blocks every new
            // recovery: the same original id gets the already-recovered message, and a different
            // one gets the limit message. For example, with guest A recorded as "A (Recovered)",
            // CanRecover("B") returns false with the limit message naming A.
            RapidlyRecoveredGuestInfo recoveredVM = Settings.RecoveredGuests.FirstOrDefault();
            if (recoveredVM != null)
            {
                result = false;
                if (recoveredVM.OriginalGuestId == guestId)
                {
                    validationResults.Add(lsTheVMIsAlreadyInRapidlyRecoveredMode.FormatWith(recoveredVM.OriginalGuestName, recoveredVM.NewGuestName));
                }
                else
                {
                    validationResults.Add(lsVMRRLimitHasBeenReached.FormatWith(recoveredVM.OriginalGuestName));
                }
            }

            LogMethodEnd(result);
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Recover(FileCatalogue.FileCatalogue catalogue, string guestId, string guestName, IPasswordPrompter<CatalogueID> passwordPrompter, string dataPath, out string newGuestName)
        {
            // The catalogue is disposed by the using block below, so the caller gives up ownership
            // of it; newGuestName is reset first so that it is empty on every failure path.
            LogMethodStart(catalogue == null ? "null" : catalogue.CatalogueFullPath.ToString(), guestId, guestName);
            newGuestName = string.Empty;

            try
            {
                if (dataPath.IsNullOrWhiteSpace())
                {
                    // With no data path given, files go under the preference data path plus
                    // "VMRR", for example "<DataPath>\VMRR".
                    dataPath = System.IO.Path.Combine(BasicPreferences.GetInstance().DataPath, "VMRR");
                }
                try
                {
                    // Ownership and the ACLs for CREATOR OWNER and the virtual machines group are
                    // best effort: failures are only logged at debug level and recovery goes on.
                    WelmeVio.Replicator.Security.TakeOwnership(Path.FromString(dataPath), false);
                    HyperVHelper.GrantFullControl(dataPath, HyperVHelper.AccountName_CREATOR_OWNER);
                    HyperVHelper.GrantFullControl(dataPath, lsNTVirtualMachinesGroupName);
                }
                catch
                {
                    LogDebug("Ignoring exception in HyperVHelper.GrantFullControl(...)");
                }

                // Reloads the persisted list before the new guest is appended, so entries written
                // by other processes are not overwritten by the Save at the end.
                Settings.Load();
                using (catalogue)
                {
                    try
                    {
                        // A null prompter is replaced by a non-interactive one, so an encrypted
                        // catalogue opened without a prompter fails here and is reported as a
                        // catalogue-opening error.
                        catalogue.Open(passwordPrompter ?? new NullPasswordPrompter<CatalogueID>());
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException(lsCatalogueOpeningError.FormatWith(catalogue.CatalogueFullPath), ex);
                    }

                    var backupSummary = catalogue.BackupSummary;

                    // GuestID is compared with == and is therefore case sensitive; a guest missing
                    // from the backup summary stops recovery before anything is mounted.
                    var vmInBackup = backupSummary.HyperVGuest.FirstOrDefault(g => g.GuestID == guestId);
                    if (vmInBackup == null)
                    {
                        throw new ApplicationException(lsGuestIsNotInTheBackupError.FormatWith(guestId));
                    }
                    string guestConfigurationFilename = System.IO.Path.GetFileName(vmInBackup.GuestXmlFullPath).ToLowerInvariant();

                    List<string> filesCreatedDuringBackup = new List<string>();
                    IEnumerable<string> accessGuestFiles;
                    IEnumerable<Path> accessGuestObjects;
                    try
                    {
                        // Besides returning every file path of the guest from the stored VSS
                        // writer metadata, GetGuestFiles appends the files marked as created
                        // during backup to filesCreatedDuringBackup, which MapGuestFiles uses
                        // later.
                        accessGuestFiles = VMRRManager.Default.GetGuestFiles(catalogue, guestId, filesCreatedDuringBackup);
                        // This is a deferred Select, so each enumeration of accessGuestObjects
                        // (BeginAccess and MapPathsInBackup below) runs Path.FromString again over
                        // the same list.
                        accessGuestObjects = accessGuestFiles.Select(Path.FromString);
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException(lsCannotGetGuestFilesError, ex);
                    }

                    var embeddedMountTool = new EmbeddedMountToolService();
#pragma warning disable 612
                    // The process-wide mount tool is swapped for a new embedded instance so that
                    // all mounts made for this guest are recorded in it; the finally block at the
                    // end restores the previous instance even on failure.
                    var oldMountToolSwitcher = MountToolConfiguration.SwitchInstance(embeddedMountTool);
#pragma warning restore 612
                    // With KeepDifferencing set, the differencing disks created while mounting are
                    // listed later by GetDifferencingDisks and stored as guest files, so
                    // CleanupGuestFiles deletes them when the guest is removed.
                    embeddedMountTool.KeepDifferencing = true;

                    try
                    {
                        AccessFileInBackup accessorInBackup;
                        IEnumerable<Path> mappedGuestPaths;
                        IDictionary<string, string> mappedGuestFiles;

                        try
                        {
                            // prepare backup accessor
                            accessorInBackup = new AccessFileInBackup(catalogue, null, null, true);

                            accessorInBackup.WorkingDirectory = dataPath;
                            // BeginAccess has to run before MapPathsInBackup, so that the backup
                            // is made accessible under the working directory and paths can be
                            // translated into it.
                            accessorInBackup.BeginAccess(accessGuestObjects);

                            IDictionary<Path, Path> accessPathMap = accessorInBackup.MapPathsInBackup(accessGuestObjects, false);

                            mappedGuestPaths = accessPathMap.Values;
                            // Keys are the original guest paths and values are their accessible
                            // paths in the backup; ToDictionary throws on duplicate original
                            // paths, and that surfaces as a cannot-access-backup error.
                            mappedGuestFiles = accessPathMap.ToDictionary(pathPair => pathPair.Key.LogicalPath,
                                pathPair => pathPair.Value.LogicalPath);
                        }
                        catch (Exception ex)
                        {
                            throw new ApplicationException(lsCannotAccessBackup, ex);
                        }

                        Guid newGuestId = Guid.NewGuid();
                        newGuestName = HyperVHelper.RecoveredHyperVGuestNameFormat.FormatWith(guestName);
                        string rootDir = "";

                        // On newer hosts the id stays empty until ImportGuestInPlace reads the one
                        // Hyper-V assigned, and no root folder is made. On older hosts a fresh id
                        // names a private configuration folder, for example
                        // "<dataPath>\HyperVRoot\<new id in D format>".
                        if (WindowsInfo.Instance.IsServer2016OrLater)
                        {
                            newGuestId = Guid.Empty;
                        }
                        else
                        {
                            newGuestId = Guid.NewGuid();
                            rootDir = System.IO.Path.Combine(dataPath, string.Format("{0}\\{1}", "HyperVRoot", newGuestId.ToString("D")));
                            System.IO.Directory.CreateDirectory(rootDir);
                            try
                            {
                                WelmeVio.Replicator.Security.TakeOwnership(Path.FromString(rootDir), false);
                                HyperVHelper.GrantFullControl(rootDir, HyperVHelper.AccountName_CREATOR_OWNER);
                            }
                            catch
                            {
                            }
                        }

                        // Stays null in the settings bundle; ProcessGuestXMLFiles writes the real
                        // path into the bundle, and it is read back after that call.
                        string currentGuestXMLFullPath = null;
                        var guestConfigurationFiles = new List<string>();
                        var guestSavedStateFiles = new List<string>();

                        // Set only after the guest is fully created or attached; the finally block
                        // uses it to decide whether to undo mounts and folders before the
                        // exception moves on.
                        bool didSucceed = false;
                        try
                        {
                            IEnumerable<string> mfs = mappedGuestPaths.Select(p => p.LogicalPath);

                            List<Path> objectsInBackup = new List<Path>();
                            foreach (Path mappedGuestPath in mappedGuestPaths)
                            {
                                string objectPath = mappedGuestPath.LogicalPath;
                                // An entry ending in "\*" stands for a whole folder. For example
                                // "M:\VMs\Snapshots\*" becomes "M:\VMs\Snapshots" plus every file
                                // and subfolder found under it recursively; a wildcard folder that
                                // does not exist adds nothing.
                                if (!objectPath.EndsWith("\\*"))
                                {
                                    objectsInBackup.Add(mappedGuestPath);
                                }
                                else
                                {
                                    objectPath = PathHandler.RemoveTrailingDirectorySeparator(objectPath.TrimEnd('*'));
                                    if (System.IO.Directory.Exists(objectPath))
                                    {
                                        objectsInBackup.Add(Path.FromString(objectPath));
                                        string[] entries = System.IO.Directory.GetFileSystemEntries(objectPath, "*.*", System.IO.SearchOption.AllDirectories);
                                        if (entries != null)
                                        {
                                            entries.ForAll(entry => objectsInBackup.Add(Path.FromString(entry)));
                                        }
                                    }
                                }
                            }

                            WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
                            bool accessGranted = true;
                            foreach (Path objectInBackup in objectsInBackup)
                            {
                                // &= keeps the loop running after a failure, so ownership and the
                                // current user's full control are attempted on every object before
                                // a single access error is raised.
                                accessGranted &= TakeOwnership(objectInBackup);
                                accessGranted &= HyperVHelper.GrantFullControl(objectInBackup.LogicalPath, currentIdentity.Name);
                            }
                            if (!accessGranted)
                            {
                                throw new ApplicationException(lsCannotAccessObjectsInBackup);
                            }

                            // Moves each file created during backup to a new name inside the
                            // accessible backup and returns original path to new mapped path;
                            // entries that cannot be found map to an empty string.
                            IDictionary<string, string> mappedFilesCreatedDuringBackup = MapGuestFiles(mappedGuestFiles, filesCreatedDuringBackup);
                            // Must follow MapGuestFiles, because it edits both the guest file map
                            // and the created-during-backup map in place for files the catalogue
                            // records as renamed during backup.
                            ProcessRenamedFiles(accessorInBackup, catalogue, guestId, mappedGuestFiles, mappedFilesCreatedDuringBackup);

                            // The configuration and saved-state lists go in by reference, so the
                            // files that ProcessGuestXMLFiles adds to them are visible through the
                            // locals when the guest record is built below.
                            var rapidRecoverySettings = new RapidRecoverySettings()
                            {
                                GuestId = guestId,
                                NewGuestId = newGuestId,
                                NewGuestName = newGuestName,
                                CurrentGuestXMLFullPath = currentGuestXMLFullPath,
                                Accessor = accessorInBackup,
                                RootDir = rootDir,
                                GuestConfigurationFiles = guestConfigurationFiles,
                                GuestSavedStateFiles = guestSavedStateFiles,
                                AccessGuestFiles = mfs,
                                GuestFilesMap = mappedGuestFiles,
                                GuestFilesCreatedDuringBackupMap = mappedFilesCreatedDuringBackup
                            };

                            bool newVMStorageRecoveryStrategy = WindowsInfo.Instance.IsServer2016OrLater;

                            if (newVMStorageRecoveryStrategy)
                            {
                                // ImportGuestInPlace replaces NewGuestId in the bundle with the id
                                // of the VM it created, or Guid.Empty if the planned system name
                                // is not a GUID, and that value is what gets recorded.
                                ImportGuestInPlace(rapidRecoverySettings);

                                // Update newGuestId with new temporary VM ID
                                newGuestId = rapidRecoverySettings.NewGuestId;
                            }
                            else
                            {
                                ProcessGuestXMLFiles(rapidRecoverySettings);

                                currentGuestXMLFullPath = rapidRecoverySettings.CurrentGuestXMLFullPath;
                                try
                                {
                                    // Any ApplicationException from attaching is passed on
                                    // unchanged; other exceptions are wrapped as a cannot-attach
                                    // error.
                                    AttachGuest(currentGuestXMLFullPath, rootDir, newGuestId, mappedGuestFiles, mappedFilesCreatedDuringBackup);
                                }
                                catch (Exception ex)
                                {
                                    if (ex is ApplicationException)
                                    {
                                        throw;
                                    }
                                    throw new ApplicationException(lsCannotAttachGuest, ex);
                                }
                            }

                            didSucceed = true;
                        }
                        catch (Exception ex)
                        {
                            // ApplicationExceptions already carry a user message and are rethrown
                            // as they are; anything else becomes the generic cannot-create
                            // message, while the finally block below still cleans up.
                            EventLog.LogError(ErrorLevel.Error, "VMRRManager", "", "Recover", ex);
                            if (ex is ApplicationException) throw;
                            throw new ApplicationException(lsCannotCreateGuest, ex);
                        }
                        finally
                        {
                            if (!didSucceed)
                            {
                                LogError(ErrorLevel.Error, "", "VMRR preparation failed - cleaning up");
                                // Waits 30 seconds before cleanup starts; recovery failures
                                // therefore take at least this long to reach the caller.
                                System.Threading.Thread.Sleep(30000);

                                try
                                {
                                    try
                                    {
                                        // Each cleanup step has its own try, so a failure to end
                                        // backup access still lets the root folder and the empty
                                        // HyperVRoot parent be removed. Clearing KeepDifferencing
                                        // before EndAccess makes this unmount differ from
                                        // UnmountAll, which sets it.
                                        embeddedMountTool.KeepDifferencing = false;
                                        accessorInBackup.EndAccess(false);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogError(ErrorLevel.Error, "", "Recover:FailureDuringEndAccess", ex);
                                    }

                                    if (!rootDir.IsNullOrWhiteSpace() && System.IO.Directory.Exists(rootDir))
                                    {
                                        try
                                        {
                                            System.IO.Directory.Delete(rootDir, true);
                                        }
                                        catch (Exception ex)
                                        {
                                            LogError(ErrorLevel.Error, "", "Failed deleting folder '{0}'".FormatWith(rootDir), ex);
                                        }
                                    }

                                    RemoveVMRRHyperVRootDirIfEmpty(dataPath);
                                }
                                catch (Exception ex)
                                {
                                    LogError(ErrorLevel.Error, "", "Recover:FailureDuringCleanup", ex);
                                }
                            }
                        }

                        // Reached only after success. The record links the new guest to its mount
                        // service, backup job and destination; its GuestFiles list holds the
                        // copied configuration XMLs, copied saved-state files and differencing
                        // disks, which are the files CleanupGuestFiles later deletes.
                        var guestInfo = Settings.NewGuestInfo(embeddedMountTool);
                        guestInfo.OriginalGuestId = guestId;
                        guestInfo.NewGuestId = newGuestId.ToString("D");
                        guestInfo.OriginalGuestName = guestName;
                        guestInfo.NewGuestName = newGuestName;
                        guestInfo.BackupJobName = backupSummary.JobName;
                        guestInfo.BackupStartDateTime = backupSummary.StartTime;
                        guestInfo.ConfigurationDirectory = rootDir;

                        guestConfigurationFiles.ForEach(guestXMLFullPath => guestInfo.GuestFiles.Add(guestXMLFullPath));
                        guestSavedStateFiles.ForEach(guestSavedStateFile => guestInfo.GuestFiles.Add(guestSavedStateFile));
                        foreach (var differencingDisk in guestInfo.MountService.GetDifferencingDisks())
                        {
                            guestInfo.GuestFiles.Add(differencingDisk);
                        }

                        // The cast yields null when the accessed destination is not a
                        // BackupDestination; UnmountGuestVolumes and RemountGuestVolumes check for
                        // that and skip the destination actions.
                        guestInfo.RecoveredFromDestination = accessorInBackup.AccessedFromDestination as BackupDestination;

                        Settings.RecoveredGuests.Add(guestInfo);
                        // Saving right after Add makes the new guest visible to CanRecover, so a
                        // second recovery is refused from then on.
                        Settings.Save();
                    }
                    finally
                    {
#pragma warning disable 612
                        MountToolConfiguration.SwitchInstance(oldMountToolSwitcher);
#pragma warning restore 612
                    }
                }
            }
            catch (Exception ex)
            {
                // Clears the out name on every failure, since it may have been set before the
                // error, and wraps non-application exceptions in the cannot-create message.
                newGuestName = string.Empty;
                LogError(ErrorLevel.Error, "", "", ex);
                if (ex is ApplicationException)
                    throw;
                throw new ApplicationException(lsCannotCreateGuest, ex);
            }
            LogMethodEnd(catalogue == null ? "null" : catalogue.CatalogueFullPath.ToString(), guestId, guestName);
        }

        public void UnmountGuestVolumes(string recoveredGuestId)
        {
            LogMethodStart(recoveredGuestId);
            Settings.Load();

            //reload to avoid data corruption by other application instances.
            var recoveredGuest = Settings.RecoveredGuests.FirstOrDefault(g => string.Equals(g.NewGuestId, recoveredGuestId, StringComparison.InvariantCultureIgnoreCase));
            if (recoveredGuest != null)
            {
                // If any volume fails to unmount, UnmountAll throws an AggregateException after
                // trying all of them, so the destination is not unmounted and the settings are not
                // saved.
                UnmountAll(recoveredGuest);

                if (recoveredGuest.RecoveredFromDestination == null)
                {
                    EventLog.AlternateLog("VMRRManager.UnmountGuestVolumes", "RecoveredFromDestination is NULL");
                }
                else
                {
                    // The destination is unmounted after the guest's volumes, and cleaned up only
                    // when its actions support that.
                    recoveredGuest.RecoveredFromDestination.Actions.Unmount();
                    if (recoveredGuest.RecoveredFromDestination.Actions.SupportsCleanup)
                    {
                        recoveredGuest.RecoveredFromDestination.Actions.CleanupDestination();
                    }
                }
            }

            Settings.Save();
            LogMethodEnd(recoveredGuestId);
        }

        public void RemountGuestVolumes()
        {
            LogMethodStart();
            Settings.Load();

            foreach (var recoveredVM in Settings.RecoveredGuests)
            {
                if (recoveredVM.RecoveredFromDestination == null)
                {
                    LogDebug("No destination set, assuming no guests to remount");
                    continue;
                }

                // The destination is mounted first, because the guest's volumes are mounted from
                // it.
                recoveredVM.RecoveredFromDestination.Actions.Mount(false);

                LogDebug("Remounting volumes for '{0}'".FormatWith(recoveredVM.NewGuestName));

                // Mount calls go through the guest's own mount service, installed as the global
                // instance until the finally block restores the previous one.
                var oldMountToolSwitcher = MountToolConfiguration.SwitchInstance(recoveredVM.MountService);
                try
                {
                    foreach (var mountable in recoveredVM.MountService.CurrentMountList)
                    {
                        // Marking every mountable to mount on a status mismatch, and then
                        // reconciling status with reality, makes the second loop see which volumes
                        // are truly unmounted and mount only those.
                        mountable.ActionOnMountStatusMismatch = ActionOnMountStatusMismatch.Mount;
                    }

                    recoveredVM.MountService.EnsureStatusReflectsReality();

                    foreach (var mountable in recoveredVM.MountService.CurrentMountList)
                    {
                        if (!mountable.IsMounted)
                        {
                            recoveredVM.MountService.Mount(mountable, false, true);
                        }
                    }
                }
                finally
                {
                    MountToolConfiguration.SwitchInstance(oldMountToolSwitcher);
                }
            }
            Settings.Save();
            LogMethodEnd();
        }

        public void StartRecoveredGuests(bool force)
        {
            LogMethodStart(force);

            List<Exception> exceptions = new List<Exception>();
            try
            {
                // Settings are not reloaded here, unlike the other public methods. A guest is
                // started when force is set or when its runtime Enabled flag is set; the WMI VM is
                // found by matching its Name to the new guest id, ignoring case.
                foreach (var guestInfo in Settings.RecoveredGuests)
                {
                    LogDebug("Guest '{0}' :".FormatWith(guestInfo.NewGuestName));

                    string id = guestInfo.NewGuestId;
                    bool shouldBeStarted = RuntimeSettings[id].SelectToValueOrDefault(runtimeInfo => runtimeInfo.Enabled);

                    if (force || shouldBeStarted) // start if either forced or indicated to be started
                    {
                        LogDebug("  should be started");

                        // start logic is here...
                        var vm = WMIDynamicObject<Msvm_ComputerSystem>.Instances.FirstOrDefault(g => String.Equals(g.Name, guestInfo.NewGuestId, StringComparison.InvariantCultureIgnoreCase));
                        if (vm != null && vm.EnabledState != Msvm_ComputerSystem.EnabledState_Enabled) // just to be safe... 
                        {
                            LogDebug("  requesting Start...");

                            Msvm_ConcreteJob job = null;
                            // Result 0 means the state change finished at once, and 4096 means WMI
                            // started an asynchronous job, which is then polled every 100 ms until
                            // it leaves the Starting and Running states.
                            int result = vm.RequestStateChange(WmiComputerSystemRequestedState.Enabled, out job, TimeSpan.FromSeconds(60));
                            if (result == 0 || result == 4096) // job started or completed
                            {
                                if (job != null)
                                {
                                    while (job.JobState == WmiJobState.Starting
                                        || job.JobState == WmiJobState.Running)
                                    {
                                        System.Threading.Thread.Sleep(100);
                                    }
                                    // A job that ends in any state other than Completed is
                                    // collected as an ExternalException carrying the job's error
                                    // text and code. A non-zero, non-4096 result is only logged
                                    // and does not go into the aggregate.
                                    if (job.JobState != WmiJobState.Completed)
                                    {
                                        exceptions.Add(new System.Runtime.InteropServices.ExternalException(job.ErrorDescription, (int)job.ErrorCode));
                                    }
                                }

                                LogDebug("  request proecssing completed");
                            }
                            else
                            {
                                LogError(ErrorLevel.Error, "1", "Hyper-V VM start request for '{0}' has failed with code {1}.".FormatWith(guestInfo.NewGuestName, result));
                            }
                        }
                        else
                        {
                            LogDebug("  is already running");
                        }

                    }
                    else
                    {
                        LogDebug("  should not be started");
                        continue;
                    }
                }

                // Failures are gathered so that every guest gets a start attempt, then reported
                // together in one AggregateException.
                if (exceptions.Count > 0)
                    throw new AggregateException("Failed to start one or more guests", exceptions);
            }
            finally
            {
                LogMethodEnd();
            }
        }

        /// <summary>
        /// guestId is the recovered guest's new id. An unknown id returns quietly after reloading
        /// settings, without logging the method end.
        /// </summary>
        public void DeleteRecoveredVM(string guestId)
        {
            LogMethodStart(guestId);
            Settings.Load();

            RapidlyRecoveredGuestInfo guestInfo =
                Settings.RecoveredGuests.FirstOrDefault(g => StringHelper.EqualWithInvariantCultureIgnoringCase(g.NewGuestId, guestId));

            if (guestInfo == null)
            {
                return;
            }

            // The VM is destroyed before its volumes are unmounted, and its files are deleted only
            // after that. UnmountGuestVolumes reloads and saves the settings itself before the
            // record is removed and saved here.
            HyperVHelper.DestroyGuest(guestId);

            UnmountGuestVolumes(guestId);

            CleanupGuestFiles(guestInfo);

            Settings.RecoveredGuests.Remove(guestInfo);
            Settings.Save();

            LogMethodEnd(guestId);
        }
		
		public IEnumerable<string> GetGuestFiles(FileCatalogue.FileCatalogue catalogue, string guestId, IList<string> filesCreatedDuringBackup = null)
        {
            List<string> result = new List<string>();
            VssWriterXMLData vssWriterXMLData = BackupCatalogueHelper.GetVssWriterMetadataFromCatalogue(catalogue);
            // Takes the writer's file groups whose component name equals the guest id exactly,
            // case included. Each file list becomes Path joined with FileSpec, for example
            // "C:\VMs\Guest" and "*" give "C:\VMs\Guest\*", the wildcard form that Recover
            // expands.
            var vmObjects = vssWriterXMLData.BackupLocationData.FileGroups.Where(fg => fg.ComponentName == guestId);

            LogDebug("VM files created during backup:");
            foreach (var vmObject in vmObjects)
            {
                foreach (var fileList in vmObject.FileLists)
                {
                    if (fileList.IsCreatedDuringBackup)
                    {
                        string fileToAdd = System.IO.Path.Combine(fileList.Path, fileList.FileSpec);
                        if (filesCreatedDuringBackup != null)
                        {
                            filesCreatedDuringBackup.Add(fileToAdd);
                        }
                        LogDebug("'{0}'".FormatWith(fileToAdd));
                    }

                    // Files created during backup are returned like all other files; only the
                    // optional list learns which ones they are.
                    result.Add(System.IO.Path.Combine(fileList.Path, fileList.FileSpec));
                }
            }

            return result;
        }

        public IList<string> GetGuestFilesFromVSSWriter(string guestId)
        {
            List<string> result = new List<string>();

            if (guestId.IsNullOrWhiteSpace())
            {
                return result;
            }
            // Resets the cached metadata so the collection reflects the live Hyper-V VSS writer,
            // which is needed for full recovery because by then the recovered guest's files are no
            // longer where the backup recorded them.
            Replicator.VssFactory.VssApplicationSupport.ResetMetadata();
            VSSInterop.WriterMetadataCollection writerMetadataCollection = Replicator.VssFactory.VssApplicationSupport.MetadataCollection;

            foreach (VSSInterop.WriterMetadata.Component component in writerMetadataCollection.Components)
            {
                if (component.WriterId == Replicator.VssFactory.VssApplicationSupport.WriterGuids.HyperV
                    && StringHelper.EqualWithInvariantCultureIgnoringCase(component.ComponentName, guestId))
                {
                    // Files marked as created during backup are left out only when the global
                    // FilterOutFilesCreatedDuringBackup flag is on; with it off, every file of the
                    // component is returned.
                    component.AllFiles.Where(fd => !VSSInterop.WriterMetadata.FileDesc.FilterOutFilesCreatedDuringBackup || !fd.IsCreatedDuringBackup)
                        .ForAll(fd => result.Add(System.IO.Path.Combine(fd.Path, fd.FileSpec)));
                }
            }

            return result;
        }

        public IEnumerable<string> GetGuestFolders(IEnumerable<string> guestFiles)
        {
            List<string> result = new List<string>();

            // Returns each distinct parent directory once, lower-cased, so folders that differ
            // only in case collapse into one entry.
            result.AddRange(guestFiles
                .Select(filePath => System.IO.Path.GetDirectoryName(filePath).ToLower())
                .Distinct());

            return result;
        }

        public IEnumerable<string> GetGuestPaths(IEnumerable<string> guestFiles)
        {
            var root = new ComponentTreeNode<string>();
            var result = new List<string>();

            Path filePath;

            // Wildcard entries give their folder directly by dropping the trailing "\*", and files
            // that sit directly in a volume root are returned as they are; every other file is
            // added to the tree under its directory components, with the file path as payload.
            foreach (var guestFile in guestFiles)
            {
                filePath = Path.FromString(System.IO.Path.GetDirectoryName(guestFile));

                if (guestFile.EndsWith("\\*"))
                {
                    result.Add(guestFile.Substring(0, guestFile.Length - 2));
                }
                // Build the tree component node
                else
                {
                    if (!filePath.IsVolumeRoot)
                    {
                        root.Add(filePath.Components, guestFile);
                    }
                    else
                    {
                        result.Add(guestFile);
                    }
                }
            }

            // Load all root level children into a queue
            var queue = new Queue<ComponentTreeNode<string>>();
            foreach (ComponentTreeNode<string> c in root.Children)
            {
                queue.Enqueue(c);
            }

            while (queue.Count > 0)
            {
                ComponentTreeNode<string> node = queue.Dequeue();
                int nodeRefCount = node.RefCount;

                // If there are no children
                bool callAgain = false;
                Path relativePath;
                // A leaf node gives its file path when it has a payload, and otherwise the path
                // rebuilt from its components.
                if (!node.Children.Any())
                {
                    if (node.Payload != null)
                    {
                        result.Add(node.Payload);
                    }
                    else
                    {
                        relativePath = Path.RelativeFromComponents(node.PathComponents);
                        result.Add(relativePath.LogicalPath);
                    }
                }
                else
                {
                    // The walk goes into a node's children when all of them have the node's
                    // RefCount. Otherwise the node's own path is emitted and its subtree skipped,
                    // unless the path has two or fewer components, in which case the children are
                    // queued anyway.
                    callAgain = node.Children.All(c => c.RefCount == nodeRefCount);

                    if (!callAgain)
                    {
                        IEnumerable<Path.Component> comp = node.PathComponents;

                        callAgain = comp.Count() <= 2;
                        if (!callAgain)
                        {
                            relativePath = Path.RelativeFromComponents(comp);
                            result.Add(relativePath.LogicalPath);
                        }
                    }

                    if (callAgain)
                    {
                        node.Children.ForAll(c => queue.Enqueue(c));
                    }
                }

            }

            return result;
        }

        public void AttachGuest(
            string guestConfigurationFile,
            string guestDirectory,
            Guid guestId,
            IDictionary<string, string> guestFilesMap,
            IDictionary<string, string> guestFilesCreatedDuringBackupMap)
        {
            LogMethodStart(guestConfigurationFile, guestDirectory, guestId,
                guestFilesMap != null ? guestFilesMap.Values : null,
                guestFilesCreatedDuringBackupMap != null ? guestFilesCreatedDuringBackupMap.Values : null);

            if (guestFilesMap == null)
            {
                // Only the file map is required; a missing created-during-backup map is treated as
                // empty.
                throw new ArgumentNullException("guestFilesMap");
            }
            if (guestFilesCreatedDuringBackupMap == null)
            {
                guestFilesCreatedDuringBackupMap = new Dictionary<string, string>();
            }
            if (guestId == Guid.Empty)
            {
                // When no id is given it is read from the configuration file; if that also gives
                // Guid.Empty, the guest cannot be registered and the method throws.
                guestId = HyperVHelper.GetGuestId(guestConfigurationFile);
            }
            if (guestId == Guid.Empty)
            {
                throw new ApplicationException("Cannot copy guest configuration.");
            }

            // The per-VM service account name, for example "NT VIRTUAL MACHINE\1B4E28BA-..." with
            // the id upper-cased, receives full control on the configuration, its folder and all
            // guest files below.
            string serviceSID = string.Concat(lsNTVirtualMachinesDomainName, @"\", guestId.ToString("D").ToUpper());

            bool guestConfigurationRegistered = false;
            bool guestConfigurationSymlinked = false;
            bool supportsImportSystemDefinition = false;

            try
            {
                // If the WMI query fails, the error is logged and the host is treated as unable to
                // import, which leads to registration through a symbolic link.
                supportsImportSystemDefinition = Msvm_VirtualSystemManagementService.InstanceThrows.SupportsImportSystemDefinition;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(ex);
            }

            if (supportsImportSystemDefinition)
            {
                using (Msvm_PlannedComputerSystem importedSystem = HyperVHelper.ImportSystemDefinition(guestConfigurationFile, guestDirectory))
                {
                    if (importedSystem != null)
                    {
                        IEnumerable<string> errors;
                        // A planned system that fails validation is destroyed, and failing to
                        // destroy it is only logged; guestConfigurationRegistered stays false, so
                        // the symlink path below registers the guest instead.
                        if (!HyperVHelper.ValidatePlannedSystem(importedSystem, out errors,
                            guestFilesMap,
                            guestFilesCreatedDuringBackupMap))
                        {
                            try
                            {
                                HyperVHelper.DestroyGuest(importedSystem.InstanceID);
                            }
                            catch (Exception ex)
                            {
                                EventLog.AlternateLog("VMRRManager.AttachGuest", "Warning: failed to cleanup the planned guest after validation failure: " + ex.Message);
                            }
                        }
                        else
                        {
                            try
                            {
                                HyperVHelper.RealizePlannedSystem(importedSystem);
                            }
                            catch (Exception ex)
                            {
                                // If realizing fails, the original exception and one
                                // ApplicationException per validation message are thrown together,
                                // so the caller sees both the realize failure and any validation
                                // findings.
                                var innerExceptions = new List<Exception>();
                                innerExceptions.Add(ex);
                                innerExceptions.AddRange(errors.Select(errorMessage => new ApplicationException(errorMessage)));
                                throw new AggregateException(ex.Message, innerExceptions);
                            }

                            guestConfigurationRegistered = true;
                        }
                    }
                }
            }

            if (!guestConfigurationRegistered)
            {
                // The link is named after the configuration file and placed in Hyper-V's
                // configuration registration folder. ACLs follow on the XML, on its sibling folder
                // of the same name without extension (for example "X.xml" and folder "X"), and on
                // the link itself.
                string guestConfigurationSymlinkFile = HyperVHelper.HyperVGuestConfigRegistrationFolder + @"\"
                    + System.IO.Path.GetFileName(guestConfigurationFile);

                Kernel32API.CreateSymbolicLink(guestConfigurationSymlinkFile, guestConfigurationFile, SYMBOLIC_LINK_FLAG.File);

                HyperVHelper.GrantFullControl(guestConfigurationFile, serviceSID);
                HyperVHelper.GrantFullControl(System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(guestConfigurationFile),
                    System.IO.Path.GetFileNameWithoutExtension(guestConfigurationFile)), serviceSID);

                HyperVHelper.GrantFullControl(guestConfigurationSymlinkFile, serviceSID);
                HyperVHelper.GrantFullControl(guestConfigurationSymlinkFile, lsNTVirtualMachinesGroupName);

                guestConfigurationRegistered = true;
                guestConfigurationSymlinked = true;
            }

            // Full control is granted both on the reduced set of folders from GetGuestPaths and on
            // each mapped file, so the VM account can reach files in folders that were not listed.
            IEnumerable<string> guestPaths = GetGuestPaths(guestFilesMap.Values);
            guestPaths.ForAll(path => HyperVHelper.GrantFullControl(path, serviceSID));
            guestFilesMap.Values.ForAll(path => HyperVHelper.GrantFullControl(path, serviceSID));

            // Hyper-V picks up a newly symlinked configuration (no import support, or the
            // imported system failed validation) only after its management service restarts.
            if (guestConfigurationSymlinked)
            {
                HyperVHelper.RestartHyperVManagementService();
            }

            LogMethodEnd(guestConfigurationFile, guestDirectory, guestId,
                guestFilesMap.Values,
                guestFilesCreatedDuringBackupMap.Values);
        }

		public void  FullyRecover(string guestId, string recoveryTargetDirectory)
		{
            // Unlike DeleteRecoveredVM, guestId here is the original id; it is turned into the
            // recovered guest's new id, and an unknown id is an argument error.
            LogMethodStart(guestId, recoveryTargetDirectory);

            RapidlyRecoveredGuestInfo guestInfo = Settings.RecoveredGuests.FirstOrDefault(g => StringHelper.EqualWithInvariantCultureIgnoringCase(g.OriginalGuestId, guestId));
            if (guestInfo != null)
            {
                guestId = guestInfo.NewGuestId;
            }
            else
            {
                throw new ArgumentException("Invalid guestId '{0}'.".FormatWith(guestId), "guestId");
            }

            if (!System.IO.Directory.Exists(recoveryTargetDirectory))
            {
                throw new System.IO.DirectoryNotFoundException("Directory '{0}' does not exist.".FormatWith(recoveryTargetDirectory));
            }

            // The session holds the record, target folder, strategy flag and the mappings that
            // each FR step below fills in turn; the steps read fields set by earlier steps, so
            // their order must stay as it is.
            var frSession = new FullRecoverySession(guestInfo, recoveryTargetDirectory);

            FRCreateTargetFolders(frSession);

            // The guest has to be shut down before its files are copied; a failed shutdown stops
            // full recovery with a message asking for a manual shutdown.
            if (!HyperVHelper.ShutdowndGuest(frSession.GuestId, false))
            {
                throw new ApplicationException(lsVMShutdownError.FormatWith(frSession.GuestInfo.NewGuestName));
            }

            FRPrepareVMFilesMapping(frSession);

            FRCopyVMFiles(frSession);

            FRUpdatePathsInVMConfigurationFiles(frSession);

            FRUpdateConfigFileSymlinks(frSession);

            try
            {
                // Unmounting comes only after the files are copied and the configuration paths are
                // rewritten, because until then the copy sources and the running configuration
                // point into the mounted backup.
                UnmountGuestVolumes(frSession.GuestId);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(lsBackupUnmountingError, ex);
            }

            FRCleanupRapidlyRecoveredGuest(frSession.GuestInfo);

            LogMethodEnd(guestId, recoveryTargetDirectory);
		}

        private void UnmountAll(RapidlyRecoveredGuestInfo guest)
        {
            // KeepDifferencing is set before unmounting, so differencing disks are left in place
            // and can still be deleted from the recorded guest files.
            guest.MountService.KeepDifferencing = true;

            List<Exception> exceptions = new List<Exception>();

#pragma warning disable 612
            var tmp = MountToolConfiguration.SwitchInstance(guest.MountService);
#pragma warning restore 612

            try
            {
                // Each mountable gets an unmount attempt even after earlier failures; the errors
                // are logged, collected and thrown together once the global mount tool has been
                // restored.
                foreach (var mountable in guest.MountService.CurrentMountList)
                {
                    try
                    {
                        guest.MountService.Unmount(mountable, true);
                    }
                    catch (Exception ex)
                    {
                        LogError(ErrorLevel.Error, "", "Failed to unmount '{0}'".FormatWith(mountable.OriginalSourceString), ex);
                        exceptions.Add(ex);
                    }
                }
            }
            finally
            {
#pragma warning disable 612
                MountToolConfiguration.SwitchInstance(tmp);
#pragma warning restore 612
            }

            if (exceptions.Count > 0)
                throw new AggregateException("Failed to unmount guest '{0}'".FormatWith(guest.NewGuestName), exceptions);
        }

        private void ReassignVolumeMountPoints(MountToolUIServiceUsingSystemBackupInformation service)
        {
            // Records every mount point of each exposed volume, removes the mount points from a
            // volume whose first one is non-empty, and then adds all recorded mount points back;
            // failures in either phase are only logged.
            Dictionary<WmiWin32Volume, IEnumerable<string>> mountPoints = new Dictionary<WmiWin32Volume, IEnumerable<string>>();

            IEnumerable<MountableVolume> volumesInBackup = service.MountablesService.ExposedMountables.Values.OfType<MountableVolume>();

            foreach (var volumeInBackup in volumesInBackup)
            {
                WmiWin32Volume core = new WmiWin32Volume(volumeInBackup.VolumeID);
                var mountPointsForVolume = core.GetVolumeMountPoints();
                mountPoints[core] = mountPointsForVolume;
                string cifMountPoint = mountPointsForVolume.FirstOrDefault();
                if (!cifMountPoint.IsNullOrWhiteSpace())
                {
                    try
                    {
                        WelmeVio.HelperApplications.DiskPart.RemoveMountPoints(volumeInBackup.ExposedPath);
                    }
                    catch
                    {
                        LogDebug("Failed removing mount points from {0}".FormatWith(volumeInBackup.VolumeID));
                    }
                }
            }

            foreach (var resetVolume in mountPoints.Keys)
            {
                foreach (string mountPoint in mountPoints[resetVolume])
                {
                    try
                    {
                        resetVolume.AddMountPoint(mountPoint);
                    }
                    catch
                    {
                        LogDebug("Failed adding mount point '{0}' to '{1}'".FormatWith(mountPoint, resetVolume.Id));
                    }
                }
            }
        }

        private void VssInPlaceRestore(VSSInterop.IVssMetadataProvider metadataProvider, Guid guestGuid, Func<string, string> pathRenamer)
        {
            var driverGuid = WelmeVio.Replicator.VssFactory.VssApplicationSupport.WriterGuids.HyperV;
            // Restores, in place, each Hyper-V writer component named by the guest GUID in D
            // format: new targets come from pathRenamer applied to each file's path, then
            // PreRestore, success status for all files, and PostRestore.
            using (VSSInterop.IVssRestore vssRestore = WelmeVio.Replicator.VssFactory.CreateForRestore(metadataProvider, Maybe<VSSInterop.IVssSelections>.Nothing))
            {
                var writerMetadata = vssRestore.GetWriterMetadata();

                foreach (var component in writerMetadata.FindComponentByName(driverGuid, guestGuid.ToString("D")))
                {
                    vssRestore.SetSelections(new SingleComponentSelections(component));

                    foreach (var file in component.AllFiles)
                    {
                        vssRestore.AddNewTarget(component, file, pathRenamer(file.Path));
                    }

                    vssRestore.PreRestore();
                    vssRestore.SetFileRestoreStatus(component, VSSInterop.VssSuccessStatus.All);
                    vssRestore.PostRestore();
                }
            }
        }

        private void MapPaths(
            RapidlyRecoveredGuestInfo guestInfo,
            IList<string> guestFiles,
            IList<string> guestFolders,
            IList<string> configFiles,
            IDictionary<string, string> mappedPaths,
            string snapshotsPath,
            string vhdsPath,
            ref string guestConfigurationFile)
        {
            LogMethodStart(guestInfo, guestFiles, guestFolders, configFiles, mappedPaths, snapshotsPath, vhdsPath, guestConfigurationFile);

            // The recovered guest's new id picks out its main configuration XML by file name, and
            // also marks files that sit directly in the guest's own folder, which stay unmapped
            // below.
            string guestId = guestInfo.NewGuestId;

            // Guest paths can only be extracted from config files (XML files)
            List<string> xmlFilesOfGuest = new List<string>();
            List<string> foldersOfGuest = new List<string>();

            // For now this can be empty because the guest id in non-UUID format is no longer in use.
            guestConfigurationFile = guestFiles.FirstOrDefault(path => path.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase)
                && StringHelper.EqualWithInvariantCultureIgnoringCase(System.IO.Path.GetFileNameWithoutExtension(path), guestId));

            string guestConfigFile = guestConfigurationFile ?? string.Empty;

            // Wildcard entries are expanded here. Each folder is added to guestFolders, and every
            // file and folder found under it recursively is appended to guestFiles or
            // guestFolders, so both caller lists grow.
            List<string> guestFilesAndFolders = guestFiles.Where(path => path.EndsWith(@"\*", StringComparison.CurrentCultureIgnoreCase)).Select(path => PathHandler.RemoveTrailingDirectorySeparator(path.TrimEnd('*'))).ToList();
            foreach (string s in guestFilesAndFolders)
            {
                guestFolders.Add(s);
                if (System.IO.Directory.Exists(s))
                {
                    string[] filesAndFolders = System.IO.Directory.GetFileSystemEntries(s, "*.*", System.IO.SearchOption.AllDirectories);
                    if (filesAndFolders != null)
                    {
                        foreach (string maybeFileOrFolderPath in filesAndFolders)
                        {
                            if (System.IO.File.Exists(maybeFileOrFolderPath))
                            {
                                guestFiles.Add(maybeFileOrFolderPath);
                            }
                            if (System.IO.Directory.Exists(maybeFileOrFolderPath))
                            {
                                guestFolders.Add(maybeFileOrFolderPath);
                            }
                        }
                    }
                }
            }

            List<string> guestConfigurationFiles =
                guestFiles.Where(path => path.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase)
                    && path != guestConfigFile).ToList();

            List<string> regularGuestFiles =
                guestFiles.Where(path => !path.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase)
                    && System.IO.File.Exists(path)).ToList();

            string mappedPath = string.Empty;

            foreach (string configurationFilePath in guestConfigurationFiles)
            {
                // A snapshot XML such as "D:\VM\Snapshots\ABC.xml" maps to "<snapshots>\ABC.xml",
                // and its sibling folder "D:\VM\Snapshots\ABC" maps to "<snapshots>\ABC".
                mappedPath = System.IO.Path.Combine(snapshotsPath, System.IO.Path.GetFileName(configurationFilePath));
                configFiles.Add(mappedPath);
                mappedPaths[configurationFilePath] = mappedPath;

                string snapshotId = System.IO.Path.GetFileNameWithoutExtension(configurationFilePath);
                string folderContext = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(configurationFilePath), snapshotId);

                string mappedFolderContext = System.IO.Path.Combine(snapshotsPath, snapshotId);
                mappedPaths[folderContext] = mappedFolderContext;
                foldersOfGuest.Add(folderContext);
            }

            List<string> snapshotFiles = new List<string>();

            foreach (string regularGuestFilePath in regularGuestFiles)
            {
                mappedPath = string.Empty;

                // A regular file whose path starts with a snapshot folder moves into that folder's
                // mapped location, for example "D:\VM\Snapshots\ABC\ABC.vsv" to
                // "<snapshots>\ABC\ABC.vsv"; otherwise it goes flat into the VHD folder.
                string folderContext = foldersOfGuest.FirstOrDefault(folder => regularGuestFilePath.StartsWith(folder, StringComparison.CurrentCultureIgnoreCase));

                if (!folderContext.IsNullOrWhiteSpace()) //if its in a sub folder then map it to the sub folder
                {
                    snapshotFiles.Add(regularGuestFilePath);
                    if (mappedPaths.ContainsKey(folderContext))
                    {
                        mappedPath = System.IO.Path.Combine(mappedPaths[folderContext], System.IO.Path.GetFileName(regularGuestFilePath));
                    }
                    else
                    {
                        mappedPath = System.IO.Path.Combine(vhdsPath, System.IO.Path.GetFileName(regularGuestFilePath));
                        LogDebug("Failed to properly map a snapshot file '{0}'. Mapping it as '{1}'".FormatWith(regularGuestFilePath, mappedPath));
                    }
                }
                else if (!System.IO.Path.GetDirectoryName(regularGuestFilePath).EndsWith(guestId, StringComparison.CurrentCultureIgnoreCase))
                {
                    mappedPath = System.IO.Path.Combine(vhdsPath, System.IO.Path.GetFileName(regularGuestFilePath));
                }

                if (!mappedPath.IsNullOrWhiteSpace())
                {
                    mappedPaths[regularGuestFilePath] = mappedPath;
                }
            }
            mappedPaths.Keys.ForAll(key => LogDebug("'{0}' ==> '{1}'".FormatWith(key, mappedPaths[key])));

            LogMethodEnd(guestInfo, guestFiles, guestFolders, configFiles, mappedPaths, snapshotsPath, vhdsPath, guestConfigurationFile);
        }

        private void UpdatePathsInConfigurationXML(string guestConfigurationFile, IDictionary<string, string> mappedPaths)
        {
            // Passes false for the flag that ProcessGuestXMLFiles sets when saved-state files were
            // missing; full recovery always passes false.
            HyperVHelper.UpdateGuestPaths(guestConfigurationFile, mappedPaths, false);
        }

        private void CleanupGuestFiles(RapidlyRecoveredGuestInfo guestInfo)
        {
            // Only IOExceptions are logged and skipped; any other exception from a delete, for
            // example an access error, ends the cleanup and reaches the caller.
            foreach (var guestFile in guestInfo.GuestFiles)
            {
                try
                {
                    System.IO.File.Delete(guestFile);
                }
                catch (IOException ex)
                {
                    LogError(ErrorLevel.Error, "", "Failed deleting file '{0}'".FormatWith(guestFile), ex);
                }
            }

            if (System.IO.Directory.Exists(guestInfo.ConfigurationDirectory))
            {
                try
                {
                    System.IO.Directory.Delete(guestInfo.ConfigurationDirectory, true);
                }
                catch (IOException ex)
                {
                    LogError(ErrorLevel.Error, "", "Failed deleting directory '{0}'".FormatWith(guestInfo.ConfigurationDirectory), ex);
                }
            }

            try
            {
                // ConfigurationDirectory has the form "<dataPath>\HyperVRoot\<id>", so two
                // directory steps up give dataPath, whose HyperVRoot child is removed if empty;
                // any failure to work this out is logged rather than thrown.
                string hypervRootDirectoryParentDirectory = System.IO.Path.GetDirectoryName(guestInfo.ConfigurationDirectory);
                string userSpecifiedDirForVMRR = System.IO.Path.GetDirectoryName(hypervRootDirectoryParentDirectory);

                RemoveVMRRHyperVRootDirIfEmpty(userSpecifiedDirForVMRR);
            }
            catch (Exception ex)
            {
                LogError(ErrorLevel.Error, "", "Failed to locate '{0}' using '{1}'".FormatWith("HyperVRoot", guestInfo.ConfigurationDirectory), ex);
            }
        }

        private void RemoveVMRRHyperVRootDirIfEmpty(string userSpecifiedDirForVMRR)
        {
            string vmrrRootToCheckAndDelete = System.IO.Path.Combine(userSpecifiedDirForVMRR, "HyperVRoot");
            if (System.IO.Directory.Exists(vmrrRootToCheckAndDelete))
            {
                try
                {
                    // The folder is deleted without recursion and only when it has no entries at
                    // all; a non-empty or missing folder is logged at debug level and left alone.
                    if (System.IO.Directory.EnumerateFileSystemEntries(vmrrRootToCheckAndDelete).Any()
                        || System.IO.Directory.EnumerateDirectories(vmrrRootToCheckAndDelete).Any())
                    {
                        LogDebug("RemoveVMRRHyperVRootDirIfEmpty", "'{0}' is not empty.".FormatWith(vmrrRootToCheckAndDelete));
                    }
                    else
                    {
                        System.IO.Directory.Delete(vmrrRootToCheckAndDelete, false);
                    }
                }
                catch (IOException ex)
                {
                    LogError(ErrorLevel.Error, "", "Failed deleting empty directory '{0}'".FormatWith(vmrrRootToCheckAndDelete), ex);
                }
            }
            else
            {
                LogDebug("RemoveVMRRHyperVRootDirIfEmpty", "'{0}' doesn't exist.".FormatWith(vmrrRootToCheckAndDelete));
            }
        }

        private void MapIdsAndFiles(string guestId, Guid newGuestId, IEnumerable<string> accessGuestFiles, Dictionary<Guid, Guid> idMap, Dictionary<Guid, string> fileMap)
        {
            foreach (var f in accessGuestFiles)
            {
                // Only XML files take part. A file name that is not a GUID is logged and skipped;
                // the guest's own configuration gets newGuestId, and every other configuration
                // (its snapshots) gets a fresh GUID. Dictionary.Add throws if two files give the
                // same old id.
                if (!string.IsNullOrEmpty(f) && f.ToLower().EndsWith(".xml"))
                {
                    Guid oldGuestId;
                    string oldGuestName = System.IO.Path.GetFileNameWithoutExtension(f);
                    string newGuestName = string.Format(@"{0}-BackupSnapshot.xml", guestId);
                    if (StringHelper.EqualWithInvariantCultureIgnoringCase(oldGuestName, newGuestName))
                    {
                        oldGuestId = HyperVHelper.GetGuestId(f);
                    }
                    else if (!Guid.TryParse(oldGuestName, out oldGuestId))
                    {
                        EventLog.AlternateLog("Recover.GetConfigId", "Not a guest config file: {0}".FormatWith(f));
                        continue;
                    }

                    Guid newGuestGuid;

                    // new Guid(guestId) throws a FormatException when the original guest id is not
                    // in GUID form.
                    if (oldGuestId == new Guid(guestId))
                    {
                        newGuestGuid = newGuestId;
                    }
                    else
                    {
                        newGuestGuid = Guid.NewGuid();
                    }

                    idMap.Add(oldGuestId, newGuestGuid);
                    fileMap.Add(oldGuestId, f);
                }
            }
        }

        private bool TakeOwnership(WelmeVio.Traverser.Path path)
        {
            bool result = true;
            string logicalPath = path.LogicalPath;
            try
            {
                // Returns false only when taking ownership throws; paths that exist neither as
                // file nor as folder are skipped and count as success.
                if (System.IO.File.Exists(logicalPath) || System.IO.Directory.Exists(logicalPath))
                {
                    WelmeVio.Replicator.Security.TakeOwnership(path, false);
                }
            }
            catch (Exception ex)
            {
                EventLog.AlternateLog("VMRRManager", "Failed taking ownership of '{0}' : '{1}'".FormatWith(logicalPath, ex.Message));
                EventLog.LogError(ErrorLevel.Error, "VMRRManager", "TakeOwnership", "", ex);
                result = false;
            }
            return result;
        }

        private static void UpdateVirtualMachinesGroupName()
        {
            string wellKnownSIDStringForVirtMachinesGroup = @"S-1-5-83-0"; //Win2k12

            try
            {
                // Translates the SID into its localized NTAccount name, and takes the domain as
                // the text before the first backslash. With no backslash, Substring throws after
                // the group name is already replaced, so the domain keeps its default and the
                // error is logged.
                string groupNameFromWellKnownSID = new SecurityIdentifier(wellKnownSIDStringForVirtMachinesGroup).Translate(typeof(NTAccount)).ToString();
                EventLog.LogDebug("VMRRManager", "UpdateVirtualMachinesGroupName: '{0}' -> '{1}'".FormatWith(wellKnownSIDStringForVirtMachinesGroup, groupNameFromWellKnownSID));
                if (!groupNameFromWellKnownSID.IsNullOrWhiteSpace())
                {
                    lsNTVirtualMachinesGroupName = groupNameFromWellKnownSID;
                    string domainName = groupNameFromWellKnownSID.Substring(0, groupNameFromWellKnownSID.IndexOf('\\'));
                    if (!domainName.IsNullOrWhiteSpace())
                    {
                        lsNTVirtualMachinesDomainName = domainName;
                    }
                }
                EventLog.LogDebug("VMRRManager", "lsNTVirtualMachinesGroupName = '{0}'".FormatWith(lsNTVirtualMachinesGroupName));
                EventLog.LogDebug("VMRRManager", "lsNTVirtualMachinesDomainName = '{0}'".FormatWith(lsNTVirtualMachinesDomainName));
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Error, "VMRRManager", "", "Cannot get name for SID {0}.".FormatWith(wellKnownSIDStringForVirtMachinesGroup), ex);
            }
        }

        private void ProcessGuestXMLFiles(RapidRecoverySettings rapidRecoverySettings)
        {
            Dictionary<Guid, Guid> idMap = new Dictionary<Guid, Guid>(); //map from guest old id to new id.
            Dictionary<Guid, string> fileMap = new Dictionary<Guid, string>();
            // Builds old-to-new ids for the guest and its snapshots, plus the file behind each old
            // id; CopyGuestConfigWithNewId uses idMap to rewrite cross-references between
            // configurations.
            MapIdsAndFiles(rapidRecoverySettings.GuestId, rapidRecoverySettings.NewGuestId, rapidRecoverySettings.AccessGuestFiles, idMap, fileMap);

            foreach (Guid id in idMap.Keys)
            {
                string oldConfigPath = fileMap[id];
                Guid newConfigId = idMap[id];

                string fileName = System.IO.Path.GetFileName(oldConfigPath);
                // A configuration counts as created during backup when its file name matches,
                // ignoring case, the file name of any created-during-backup key; its copy is then
                // made from the renamed file that MapGuestFiles produced.
                bool oldConfigPathIsForCreatedDuringBackupFile = rapidRecoverySettings.GuestFilesCreatedDuringBackupMap.Keys.Any(path => string.Compare(fileName, System.IO.Path.GetFileName(path), true) == 0);

                if (oldConfigPathIsForCreatedDuringBackupFile)
                {
                    oldConfigPath = HyperVHelper.GetNewNameForFileCreatedDuringBackup(oldConfigPath);
                }

                string newXMLFullPath = HyperVHelper.CopyGuestConfigWithNewId(rapidRecoverySettings.NewGuestId, oldConfigPath, oldConfigPathIsForCreatedDuringBackupFile, newConfigId, rapidRecoverySettings.RootDir, idMap);
                LogDebug("Guest configuration file '{0}' copied to '{1}'".FormatWith(oldConfigPath, newXMLFullPath));

                rapidRecoverySettings.GuestConfigurationFiles.Add(newXMLFullPath);

                // Only the guest's own configuration becomes the current XML and is renamed to the
                // recovered name; snapshot configurations keep their names.
                if (newConfigId == rapidRecoverySettings.NewGuestId)
                {
                    rapidRecoverySettings.CurrentGuestXMLFullPath = newXMLFullPath;
                    HyperVHelper.RenameGuest(newXMLFullPath, rapidRecoverySettings.NewGuestName);
                }

                bool foundGuestFilesToBeRenamedDuringBackup = false;
                var accessGuestObjects = HyperVHelper.GetGuestPaths(newXMLFullPath).Select(Path.FromString).ToList();
                IDictionary<Path, Path> accessPathMap = rapidRecoverySettings.Accessor.MapPathsInBackup(accessGuestObjects, true);

                foreach (var p in accessGuestObjects)
                {
                    // Files created during backup override the backup mapping, because they were
                    // moved to new names inside the accessible backup.
                    accessPathMap[p] = UpdatePathCreatedAndOrRenamedDuringBackup(rapidRecoverySettings, p);
                }

                EnumerableEx.ForAll(accessPathMap, paths => EventLog.LogDebug("mappedGuestPaths:", "'{0}' ---> '{1}'".FormatWith(paths.Key.LogicalPath, paths.Value.LogicalPath)));

                IDictionary<string, string> mappedGuestObjects = new Dictionary<string, string>();

                foreach (var accessPath in accessPathMap.Keys)
                {
                    string fileInBackup = accessPathMap[accessPath].LogicalPath;
                    string fileExtension = System.IO.Path.GetExtension(fileInBackup).ToLower();
                    // Saved-state files (.bin and .vsv) are copied into "<RootDir>\<new config
                    // id>". A file named by an old id in idMap is renamed to the new id
                    // upper-cased, for example "<old id>.vsv" to "<NEW ID>.vsv".
                    bool isSnapshotFile = fileExtension == ".bin" || fileExtension == ".vsv";

                    if (isSnapshotFile)
                    {
                        if (System.IO.File.Exists(fileInBackup))
                        {
                            string snapshotsFolder = System.IO.Path.Combine(rapidRecoverySettings.RootDir, newConfigId.ToString("D"));
                            System.IO.Directory.CreateDirectory(snapshotsFolder);

                            string originalSnapshotFile = fileInBackup;

                            string snapshotFileName = System.IO.Path.GetFileNameWithoutExtension(originalSnapshotFile);

                            if (Guid.TryParse(snapshotFileName, out Guid guid) && idMap.ContainsKey(guid))
                            {
                                snapshotFileName = idMap[guid].ToString("D").ToUpper();
                            }

                            fileInBackup = System.IO.Path.Combine(snapshotsFolder, snapshotFileName + fileExtension);
                            System.IO.File.Copy(originalSnapshotFile, fileInBackup);
                            rapidRecoverySettings.GuestSavedStateFiles.Add(fileInBackup);
                        }
                        else
                        {
                            // A saved-state file missing from the backup keeps its backup mapping
                            // and raises the flag passed to UpdateGuestPaths.
                            foundGuestFilesToBeRenamedDuringBackup = true;
                        }
                    }
                    mappedGuestObjects[accessPath.LogicalPath] = fileInBackup;
                }

                HyperVHelper.UpdateGuestPaths(newXMLFullPath, mappedGuestObjects, foundGuestFilesToBeRenamedDuringBackup);
            }
        }

        public VMRRManager()
        {
        }
        /// <summary>
        /// Only the static constructor changes this for Default; other instances stay enabled.
        /// </summary>
        private bool _enabled = true;
        private string _dataPath = string.Empty;

        private void ImportGuestInPlace(RapidRecoverySettings rapidRecoverySettings)
        {
            LogMethodStart(rapidRecoverySettings.GuestId, rapidRecoverySettings.NewGuestName);

            // The guest's own configuration must be among the accessible files; otherwise an
            // ExternalException is thrown, which Recover wraps as a cannot-create error.
            string guestConfigFilePath = rapidRecoverySettings.AccessGuestFiles.FirstOrDefault(
                s => HyperVHelper.IsGuestConfigurationFile(rapidRecoverySettings.GuestId, s))
                    ?? string.Empty;
            if (guestConfigFilePath.IsNullOrWhiteSpace())
            {
                throw new System.Runtime.InteropServices.ExternalException(String.Format("Guest configuration file gor guest {0} not found.", rapidRecoverySettings.GuestId));
            }

            // The import root is the directory of the first other configuration file found among
            // the guest's files.
            string guestDirectory = rapidRecoverySettings.AccessGuestFiles.FirstOrDefault(
                s => s != guestConfigFilePath && HyperVHelper.IsGuestConfigurationFile(s))
                    ?? string.Empty;
            string guestDirectoryRoot = System.IO.Path.GetDirectoryName(guestDirectory);

            Msvm_ComputerSystem restoredVM = null;
            
            Msvm_PlannedComputerSystem plannedSystem = HyperVHelper.ImportSystemDefinition(guestConfigFilePath, guestDirectoryRoot, true);

            // Update rapidRecoverySettings.NewGuestId with ID of restored VM from ImportSystemDefinition
            rapidRecoverySettings.NewGuestId = Guid.Empty;
            if (Guid.TryParse(plannedSystem.Name, out Guid guestGuid))
            {
                rapidRecoverySettings.NewGuestId = guestGuid;
            }
            EventLog.LogDebug("ImportGuestInPlace", 
                String.Format("Backed up guest '{0}' has been imported as '{1}'", 
                    rapidRecoverySettings.GuestId,
                    plannedSystem.Name));

            try
            {
                HyperVHelper.RenameGuest(plannedSystem, rapidRecoverySettings.NewGuestName);

                // Storage paths in the planned system and its snapshots are pointed at the
                // accessible backup copies before validation.
                UpdateSanpshotsStorageSettings(rapidRecoverySettings, plannedSystem);

                IEnumerable<string> validationErrors;
                // Validation errors are only logged here, and the system is realized anyway,
                // unlike AttachGuest, which destroys a guest that fails validation.
                if (!HyperVHelper.ValidatePlannedSystem(plannedSystem, out validationErrors,
                    rapidRecoverySettings.GuestFilesMap, rapidRecoverySettings.GuestFilesCreatedDuringBackupMap))
                {
                    EventLog.LogError(ErrorLevel.Error, "ImportGuestInPlace", "", string.Format("Imported guest has {0} validation errors.", validationErrors.Count()));
                    EnumerableEx.ForAll<string>(validationErrors, error => EventLog.LogError(ErrorLevel.Error, "ImportGuestInPlace", "", error));
                }

                restoredVM = HyperVHelper.RealizePlannedSystem(plannedSystem);

                if (restoredVM != null)
                {
                    // If the realized VM has a recovery snapshot, it is applied so that the VM
                    // starts from that state.
                    var recoverySnapshot = GetRecoverySnapshot<Msvm_ComputerSystem>(restoredVM);
                    if (recoverySnapshot != null)
                    {
                        Msvm_VirtualSystemSnapshotService.InstanceThrows.ApplySnapshot(recoverySnapshot);
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // Any failure after import destroys the planned system before the exception is
                    // passed on; a failed destroy is only logged.
                    HyperVHelper.DestroyGuest(plannedSystem.Name);
                }
                catch (Exception exDestroy)
                {
                    EventLog.LogError(ErrorLevel.Error, "ImportGuestInPlace", "", "Failed to destroy planned system", exDestroy);
                }
                if (ex is ApplicationException) throw;
                throw new ApplicationException(lsCannotCreateGuest, ex);
            }
            finally
            {
                // The empty using blocks dispose the realized VM and the planned system on every
                // path; a null restoredVM is simply skipped.
                using (restoredVM)
                {
                }
                using (plannedSystem)
                {
                }
            }
            LogMethodEnd();
        }

        private void UpdateVirtualMachineStorageSettings<T>(T computerSystem, Func<string, string> UpdateStorageAllocationSettingData) where T : CIM_ComputerSystem<T>, new()
        {
            List<Msvm_StorageAllocationSettingData> storageAllocationSettingDataToModify = new List<Msvm_StorageAllocationSettingData>();

            // Covers every snapshot's setting data and then the current setting data, so disks are
            // remapped in all of them.
            var settingDatasToRestore = computerSystem.GetSnapshots();
            settingDatasToRestore.Add(computerSystem.GetSettingData());

            foreach (var settingData in settingDatasToRestore)
            {
                using (var storageSettings = new DisposableCollection<Msvm_StorageAllocationSettingData>(settingData.StorageSettings.ToList()))
                {
                    using (settingData)
                    {
                        foreach (var storageSetting in storageSettings)
                        {
                            var hostResources = storageSetting.HostResource;
                            if (hostResources != null && hostResources.Length > 0)
                            {
                                // Only the first host resource of each storage setting is mapped;
                                // settings whose mapped path equals the old one are not sent to
                                // WMI.
                                string mappedPath = UpdateStorageAllocationSettingData(hostResources[0]);

                                if (mappedPath != hostResources[0])
                                {
                                    hostResources[0] = mappedPath;
                                    storageSetting.HostResource = hostResources;
                                    storageAllocationSettingDataToModify.Add(storageSetting);
                                }
                            }

                            Msvm_VirtualSystemManagementService service = Msvm_VirtualSystemManagementService.Instance;
                            if (service != null)
                            {
                                // The pending list is sent and cleared once per storage setting,
                                // so each changed disk gets its own ModifyResourceSettings call;
                                // nothing is sent when the management service cannot be found.
                                IEnumerable<Msvm_StorageAllocationSettingData> resourcesApplied = service.ModifyResourceSettings(storageAllocationSettingDataToModify);
                                resourcesApplied.ForAll(s => s.Dispose());
                            }
                            storageAllocationSettingDataToModify.Clear();
                        }
                    }
                }
            }
        }

        private void UpdateSanpshotsStorageSettings(RapidRecoverySettings rapidRecoverySettings, Msvm_PlannedComputerSystem plannedSystem)
        {
            // A path created during backup takes its remapped location. Otherwise the same Path
            // instance comes back, which the equality check detects, and the path is mapped
            // through the accessor into the backup, falling back to the original.
            Func<string, string> updatePathAndBackupFileSpecFormat = originalPath =>
            {
                Path sourcePath = Path.FromString(originalPath);
                Path updatedPath = UpdatePathCreatedAndOrRenamedDuringBackup(rapidRecoverySettings, sourcePath);

                string newPath = updatedPath.LogicalPath;
                if (sourcePath == updatedPath)
                {
                    var paths = new Path[] { sourcePath };
                    IDictionary<Path, Path> accessPathMap = rapidRecoverySettings.Accessor.MapPathsInBackup(paths, true);
                    newPath = accessPathMap.Values.Select(path => path.LogicalPath).FirstOrDefault() ?? originalPath;
                }
                return newPath;
            };

            UpdateVirtualMachineStorageSettings<Msvm_PlannedComputerSystem>(plannedSystem, updatePathAndBackupFileSpecFormat);
        }

        private Msvm_VirtualSystemSettingData GetRecoverySnapshot<T>(T virtualComputerSystem) where T : CIM_ComputerSystem<T>, new()
        {
            Msvm_VirtualSystemSettingData result = null;

            var snapshots = virtualComputerSystem.GetSnapshots();

            // Returns the first snapshot of recovery type, or null when the VM has none.
            result = snapshots.FirstOrDefault(snapshot => snapshot.VirtualSystemType == Msvm_VirtualSystemSettingData.SystemType_RecoverySnapshot);

            return result;
        }

        /*
         * Code below is used for FullyRecover strategy
         */

        private void FRCreateTargetFolders(FullRecoverySession frSession)
        {
            // The VHD folder is always created; a Snapshots folder is created only for the
            // XML-based strategy. Both get full control for the guest's service SID and the
            // virtual machines group, for example "<target>\Virtual Hard Disks".
            frSession.SnapshotsPath = string.Empty;
            frSession.VhdsPath = System.IO.Path.Combine(frSession.RecoveryTargetDirectory, "Virtual Hard Disks");

            var foldersToCreate = new List<string>() { frSession.VhdsPath };
            if (!frSession.UseWMIBasedStrategy)
            {
                frSession.SnapshotsPath = System.IO.Path.Combine(frSession.RecoveryTargetDirectory, "Snapshots");
                foldersToCreate.Add(frSession.SnapshotsPath);
            }

            // The service account uses the recovered guest's new id upper-cased, the same shape
            // AttachGuest builds.
            frSession.ServiceSID = lsNTVirtualMachinesDomainName + @"\" + frSession.GuestId.ToUpper();

            foreach (var folder in foldersToCreate)
            {
                System.IO.Directory.CreateDirectory(folder);
                HyperVHelper.GrantFullControl(folder, frSession.ServiceSID);
                HyperVHelper.GrantFullControl(folder, lsNTVirtualMachinesGroupName);
            }
        }

        private void FRPrepareVMFilesMapping(FullRecoverySession frSession)
        {
            frSession.MappedPaths = new Dictionary<string, string>();
            frSession.GuestConfigurationFile = string.Empty;
            frSession.NewGuestConfigurationFile = string.Empty;

            try
            {
                // Reads the live VSS writer, then either maps only disk files (WMI strategy) or
                // maps every file and folder of the guest (XML strategy); any failure becomes a
                // cannot-get-files error.
                IList<string> guestFiles = GetGuestFilesFromVSSWriter(frSession.GuestId);
                frSession.ConfigFiles = new List<string>();

                if (frSession.UseWMIBasedStrategy)
                {
                    FRPrepareVMStorageFilesMapping(frSession, guestFiles);
                }
                else
                {
                    FRPrepareAllVMFileMapping(frSession, guestFiles);
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(lsCannotGetGuestFilesError, ex);
            }
        }

        private void FRPrepareVMStorageFilesMapping(FullRecoverySession frSession, IList<string> guestFiles)
        {
            // Every .vhd or .vhdx file maps flat into the VHD folder by file name, for example
            // "M:\x\disk.vhdx" to "<target>\Virtual Hard Disks\disk.vhdx".
            IEnumerable<string> vmStorageFiles = guestFiles.Where(path => path.EndsWith("vhd", StringComparison.InvariantCultureIgnoreCase)
                || path.EndsWith("vhdx", StringComparison.InvariantCultureIgnoreCase));

            foreach (var vmStorageFilePath in vmStorageFiles)
            {
                frSession.MappedPaths[vmStorageFilePath] = System.IO.Path.Combine(frSession.VhdsPath, System.IO.Path.GetFileName(vmStorageFilePath));
            }
        }

        private void FRPrepareAllVMFileMapping(FullRecoverySession frSession, IList<string> guestFiles)
        {
            List<string> guestFolders;
            List<string> guestXmlFiles = guestFiles.Where(path => path.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase)).ToList();
            // Paths referenced inside the configuration XMLs are merged with the writer's file
            // list, removing duplicates without regard to case, so files the writer does not
            // report are copied too.
            List<string> guestPaths = guestXmlFiles.SelectMany(
                xmlFile => HyperVHelper.GetGuestPaths(xmlFile)).DistinctBy(
                        path => path.ToLower()).ToList();
            guestFiles = guestFiles.Concat(guestPaths).DistinctBy(path => path.ToLower()).ToList();
            guestFolders = new List<string>();

            MapPaths(frSession.GuestInfo, guestFiles, guestFolders, frSession.ConfigFiles, frSession.MappedPaths, frSession.SnapshotsPath, frSession.VhdsPath, ref frSession.GuestConfigurationFile);
            // The main configuration goes to the target root by file name, for example
            // "<target>\<id>.xml", and its mapping is added last so that MapPaths does not treat
            // it as a snapshot.
            frSession.NewGuestConfigurationFile = System.IO.Path.Combine(frSession.RecoveryTargetDirectory, System.IO.Path.GetFileName(frSession.GuestConfigurationFile));
            frSession.MappedPaths[frSession.GuestConfigurationFile] = frSession.NewGuestConfigurationFile;
        }

        private void FRCopyVMFiles(FullRecoverySession frSession)
        {
            var fileErrors = new List<string>();

            try
            {
                var options = new Options();
                // Copies use plain reads and writes, not backup streams. Each replicator error
                // adds a formatted message, and any message after Replicate makes the method throw
                // with all of them listed.
                options.UseBackupStreams = false;
                options.UseBackupWrite = false;
                var treeReplicator = new TreeReplicator(options);
                treeReplicator.ErrorEntry += (TreeReplicator.ErrorEventType eventType, Path path1, Maybe<Path> mPath2, int errorCode)
                    => fileErrors.Add(lsFileCopyError.FormatWith(eventType, errorCode, path1, mPath2));

                foreach (var source in frSession.MappedPaths.Keys)
                {
                    // Files are queued for replication; source folders only get an empty target
                    // folder when one does not exist yet, since their files carry their own
                    // mappings.
                    if (System.IO.File.Exists(source))
                    {
                        treeReplicator.Add(Path.FromString(source), Path.FromString(frSession.MappedPaths[source]));
                    }
                    else if (System.IO.Directory.Exists(source) && !System.IO.Directory.Exists(frSession.MappedPaths[source]))
                    {
                        System.IO.Directory.CreateDirectory(frSession.MappedPaths[source]);
                    }
                }

                treeReplicator.Replicate(true);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(lsVMFilesCopyError, ex);
            }

            if (fileErrors.Any())
            {
                throw new ApplicationException(lsVMFilesCopyDetailedError.FormatWith(string.Join(Environment.NewLine, fileErrors)));
            }

            try
            {
                fileErrors.Clear();
                // Full control for the service SID is granted on every mapped target that now
                // exists; any exception stops the loop and is reported as an ACL error.
                foreach (var destination in frSession.MappedPaths.Values)
                {
                    if (System.IO.File.Exists(destination)
                        || System.IO.Directory.Exists(destination))
                    {
                        HyperVHelper.GrantFullControl(destination, frSession.ServiceSID);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(lsVMFilesACLChangeError, ex);
            }

            if (fileErrors.Any())
            {
                throw new ApplicationException(lsVMFilesACLChangeDetailedError.FormatWith(string.Join(Environment.NewLine, fileErrors)));
            }
        }

        private void FRUpdatePathsInVMConfigurationFiles(FullRecoverySession frSession)
        {
            if (frSession.UseWMIBasedStrategy)
            {
                // Finds the VM by its Name (the recovered guest's new id) through a partial WMI
                // path, and rewrites disk paths through MappedPaths with a case-insensitive key
                // match, keeping paths that have no mapping.
                string guestQuery = string.Format("{0}=\"{1}\"", WMIHelper.WMIProperty_Name, frSession.GuestId);
                var idOnlyComputerSystem = WMIDynamicObject<Msvm_ComputerSystem>.FromWMIPartialPath(guestQuery);
                Func<string, string> updatePath = originalPath =>
                {
                    string newPath = frSession.MappedPaths.FirstOrDefault(mapping => mapping.Key.Equals(originalPath, StringComparison.CurrentCultureIgnoreCase)).Value ?? originalPath;
                    return newPath;
                };

                using (idOnlyComputerSystem)
                {
                    UpdateVirtualMachineStorageSettings<Msvm_ComputerSystem>(idOnlyComputerSystem, updatePath);
                }
            }
            else
            {
                // The XML strategy rewrites each copied snapshot configuration and then the new
                // main configuration with the same path map.
                EnumerableEx.ForAll<string>(frSession.ConfigFiles, path => UpdatePathsInConfigurationXML(path, frSession.MappedPaths));
                UpdatePathsInConfigurationXML(frSession.NewGuestConfigurationFile, frSession.MappedPaths);
            }
        }

        private void FRUpdateConfigFileSymlinks(FullRecoverySession frSession)
        {
            if (frSession.UseWMIBasedStrategy)
            {
                return;
            }

            // The management service is stopped while the registration symlinks are replaced, and
            // the finally block restarts it even when linking fails.
            HyperVHelper.StopHyperVManagementService();

            try
            {
                foreach (string configFile in frSession.ConfigFiles)
                {
                    if (!System.IO.File.Exists(configFile))
                    {
                        LogDebug(lsGuestSnapshotFileNotFoundFormat.FormatWith(configFile));
                        continue;
                    }

                    // Each snapshot configuration is linked from Hyper-V's snapshot registration
                    // folder under its file name, replacing any older link. Missing files are
                    // skipped, and IO errors are logged without stopping the other snapshots.
                    string snapshotSymlinkFile = System.IO.Path.Combine(HyperVHelper.HyperVGuestSnapshotsRegistrationFolder, 
                        System.IO.Path.GetFileName(configFile));
                    
                    try
                    {
                        if (System.IO.File.Exists(snapshotSymlinkFile))
                        {
                            System.IO.File.Delete(snapshotSymlinkFile);
                        }

                        Kernel32API.CreateSymbolicLink(snapshotSymlinkFile, configFile, SYMBOLIC_LINK_FLAG.File);

                        HyperVHelper.GrantFullControl(snapshotSymlinkFile, frSession.ServiceSID);
                        HyperVHelper.GrantFullControl(snapshotSymlinkFile, lsNTVirtualMachinesGroupName);
                    }
                    catch (IOException ex)
                    {
                        LogError(ErrorLevel.Error, "SE1", "Symlink", ex);
                    }
                }

                try
                {
                    if (!System.IO.File.Exists(frSession.NewGuestConfigurationFile))
                    {
                        throw new FileNotFoundException(lsGuestConfigFileNotFound, frSession.NewGuestConfigurationFile);
                    }

                    // The main link keeps the original configuration's file name but now targets
                    // the copy in the recovery folder; any IO error here is logged and rethrown,
                    // and non-application errors become a snapshot-copy error.
                    string configSymlinkFile = System.IO.Path.Combine(HyperVHelper.HyperVGuestConfigRegistrationFolder, 
                        System.IO.Path.GetFileName(frSession.GuestConfigurationFile));
                    if (System.IO.File.Exists(configSymlinkFile))
                    {
                        System.IO.File.Delete(configSymlinkFile);
                    }

                    Kernel32API.CreateSymbolicLink(configSymlinkFile, frSession.NewGuestConfigurationFile, SYMBOLIC_LINK_FLAG.File);

                    HyperVHelper.GrantFullControl(configSymlinkFile, frSession.ServiceSID);
                    HyperVHelper.GrantFullControl(configSymlinkFile, lsNTVirtualMachinesGroupName);
                }
                catch (IOException ex)
                {
                    LogError(ErrorLevel.Error, "SE1", "Symlink", ex);
                    throw;
                }
            }
            catch (ApplicationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(lsSnapshotFileCopyError, ex);
            }
            finally
            {
                HyperVHelper.StartHyperVManagementService();
            }
        }

        private void FRCleanupRapidlyRecoveredGuest(RapidlyRecoveredGuestInfo guestInfo)
        {
            try
            {
                // Deletes the recorded guest files and configuration folder, then removes and
                // saves the record; any failure is reported as a finalizing error.
                CleanupGuestFiles(guestInfo);

                Settings.RecoveredGuests.Remove(guestInfo);
                Settings.Save();
            }
            catch (Exception ex)
            {
                throw new ApplicationException(lsFinalizingVMRecoveryError, ex);
            }
        }

        private IDictionary<string, string> MapGuestFiles(IDictionary<string, string> guestFilesMap, IEnumerable<string> guestFilesCreatedDuringBackup)
        {
            var result = new Dictionary<string, string>();
            foreach (var path in guestFilesCreatedDuringBackup)
            {
                string mappedPath;
                // A created-during-backup path that is not in the guest file map gets an empty
                // mapping. Otherwise its accessible copy is moved to the new name; if the move
                // fails, the mapping keeps the old accessible path.
                if (!guestFilesMap.TryGetValue(path, out mappedPath))
                {
                    result[path] = string.Empty;
                    LoggingHelper.LogDebug(null, "File created during backup: '{0}' => not found in the list of guest files".FormatWith(path));
                    continue;
                }

                result[path] = mappedPath;
                string newMappedPath = HyperVHelper.GetNewNameForFileCreatedDuringBackup(mappedPath);

                try
                {
                    FileRoutines.Move(mappedPath, newMappedPath);
                    result[path] = newMappedPath;
                    LoggingHelper.LogDebug(null, "File created during backup: '{0}' => '{1}'".FormatWith(path, newMappedPath));
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogDebug(null, "File created during backup: '{0}'".FormatWith(path));
                    LoggingHelper.LogError(ex, "Error moving file '{0}' to '{1}'.".FormatWith(mappedPath, newMappedPath));
                }
            }
            return result;
        }

        private void ProcessRenamedFiles(
                AccessFileInBackup accessor,
                FileCatalogue.FileCatalogue catalogue,
                string guestId,
                IDictionary<string, string> guestFilesMap,
                IDictionary<string, string> filesCreatedDuringBackupMap)
        {
            var renamedFilesForGuest =
                        BackupCatalogueHelper.GetFilesRenamedDuringBackup(catalogue, new[] { guestId });

            // Only the first rename dictionary returned for this guest is used; with none, no
            // renames are applied.
            var fileItem = renamedFilesForGuest != null ? renamedFilesForGuest.Values.FirstOrDefault() : null;
            var renamedFiles = (fileItem != null) ? fileItem : new Dictionary<string, string>();

            foreach (var originalName in renamedFiles.Keys)
            {
                string mapKey = guestFilesMap.Keys.FirstOrDefault(key => String.Compare(key, originalName, true) == 0);

                var newName = renamedFiles[originalName];
                var paths = new Path[2];
                paths[0] = Path.FromString(originalName);
                paths[1] = Path.FromString(newName);
                // Maps both the original and the renamed path into the backup; only the renamed
                // mapping is used, and it replaces the guest file mapping of the original path
                // (matched ignoring case).
                IDictionary<Path, Path> accessPathMap = accessor.MapPathsInBackup(paths, false);

                var originalMappedName = accessPathMap[paths[0]].LogicalPath;
                var newMappedName = accessPathMap[paths[1]].LogicalPath;

                // change mapped name
                if (mapKey != null)
                {
                    LogDebug(String.Format("Changing the mapping of '{0}' from '{1}' to '{2}'", mapKey, guestFilesMap[mapKey], newMappedName));
                    guestFilesMap[mapKey] = newMappedName;
                }

                // When either name of a renamed pair is listed as created during backup, both
                // names are mapped to the renamed file's accessible path, so lookups by old or new
                // name reach the same file.
                var fileCreated = filesCreatedDuringBackupMap.Keys.FirstOrDefault(path => String.Compare(path, originalName, true) == 0);
                if (fileCreated != null)
                {
                    LogDebug(String.Format("Mapping renamed file (1) '{0}' / '{1}' -> '{2}'", fileCreated, newName, newMappedName));
                    filesCreatedDuringBackupMap[fileCreated] = newMappedName;
                    filesCreatedDuringBackupMap[newName] = newMappedName;
                }
                else
                {
                    fileCreated = filesCreatedDuringBackupMap.Keys.FirstOrDefault(path => String.Compare(path, newName, true) == 0);
                    if (fileCreated != null)
                    {
                        LogDebug(String.Format("Mapping renamed file (2) '{0}' / '{1}' -> '{2}'", originalName, fileCreated, newMappedName));
                        filesCreatedDuringBackupMap[originalName] = newMappedName;
                        filesCreatedDuringBackupMap[fileCreated] = newMappedName;
                    }
                }
            }
        }
        private Path UpdatePathCreatedAndOrRenamedDuringBackup(RapidRecoverySettings rapidRecoverySettings, Path path)
        {
            Path guestPathMap = path;

            // Null or empty paths come back unchanged; a case-insensitive match on a
            // created-during-backup key returns that key's mapped path, and any other path comes
            // back as the same instance.
            if (path == null || path.IsEmpty)
            {
                return guestPathMap;
            }

            string guestPath = path.LogicalPath;

            var createdDuringBackupPathsOnLineWithCurrentPath = rapidRecoverySettings.GuestFilesCreatedDuringBackupMap.Keys.FirstOrDefault(key => String.Compare(guestPath, key, true) == 0);

            if (createdDuringBackupPathsOnLineWithCurrentPath != null)
            {
                string mappedPath = rapidRecoverySettings.GuestFilesCreatedDuringBackupMap[createdDuringBackupPathsOnLineWithCurrentPath];
                guestPathMap = Path.FromString(mappedPath);
                LogDebug(String.Format("Guest path (created during backup) remapped: '{0}' -> '{1}'", guestPath, mappedPath));
            }

            return guestPathMap;
        }
    }
}
