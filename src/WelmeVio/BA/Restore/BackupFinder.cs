/*
 * Locates and mounts a restore's backup destination, retrying and prompting until it is reachable
 * or the caller gives up. AccessDestination loops: it mounts the catalogue's current destination,
 * asks the BackupDestinationSettingsUpdate handler for new settings and tries a BitLocker unlock
 * when the mount fails, and then tests the connection through the Restorer. On any access error it
 * raises BackupLocationCheckFailed and acts on the ResponseType the handler leaves in the event
 * args. OnBackupLocationCheckFailed is a ready-made handler for that event that asks the user
 * through message boxes or a tape form. AccessDestination stores the BackupAccessInfo in a field
 * that both handlers read, so it must run before they are raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Restore.Progress;
using IDesign.Helpers;

using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using System.Windows.Forms;
using WelmeVio.BA.Restore.Sources;
using WelmeVio.Software;
using WelmeVio.Functional;
using WelmeVio.BitLocker;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Restore;
using WelmeVio.BA.Restore.Sources.Controls;
using WelmeVio.Encryption;

namespace WelmeVio.BA.Restore
{
    public class BackupFinder
    {

        #region Localization Routines
        /// <summary>
        /// Localizable texts for the location-check dialog; the two format strings each take one
        /// argument, and the details text starts with its own line break.
        /// </summary>
        [LocalizedSetting]
        static string lsBackupDestinationCheckFailedMsg = "The backup could not be found at the location configured in the backup job.";

        [LocalizedSetting, LocalizedSettingVerification(LocalizedSettingVerifyAction.LocalizationSanityCheckString)]
        static string lsCheckDestinationBackupLocation = "Backup location: {0}";

        [LocalizedSetting, LocalizedSettingVerification(LocalizedSettingVerifyAction.LocalizationSanityCheckString)]
        static string lsCheckDestinationDetails = "\nDetails: {0}";

        [LocalizedSetting]
        static string lsClickButtonToAlternateMsg = "Click RETRY if you want to specify an alternate backup location.";

        [LocalizedSetting]
        static string lsAlternateBackupLocationNotSupported = "The backup cannot be located. If the backup has been moved, please move it back to the original location.";
        #endregion Localization Routines

        /// <summary>
        /// Set by AccessDestination and read by the prompt handler and the settings update, so
        /// those depend on an earlier AccessDestination call.
        /// </summary>
        BackupAccessInfo _backupAccessInfo;

        public BackupFinder()
        {
        }

        public bool AccessDestination(BackupAccessInfo backupAccessInfo)
        {
            IEnumerable<string> accessErrors;
            // Same as the two-argument overload, with the error messages discarded.
            return AccessDestination(backupAccessInfo, out accessErrors);
        }

        public bool AccessDestination(BackupAccessInfo backupAccessInfo, out IEnumerable<string> accessErrors)
        {
            // Errors default to empty; a null info returns false without storing anything.
            accessErrors = Enumerable.Empty<string>();
            if (backupAccessInfo == null)
                return false;

            Exception preExistingErrorException = null;

            _backupAccessInfo = backupAccessInfo;

            ResponseType response = ResponseType.None;
            Exception lastMountException = null;
            // Placeholder; every pass replaces it with the result of a mount attempt, or with an
            // errored result.
            MountResult mountResult = MountResult.GetErroredResult(null);

            do
            {
                // Re-read on each pass so that a destination put into the catalogue during the
                // previous pass is the one mounted.
                var destinationActions = backupAccessInfo.Destination.Actions;

                // BitLocker-style destinations get their encryption password cleared first; when a
                // Restorer exists, the next step supplies the restorer's password, or an empty
                // string if it has none, plus a delegate that yields the backup location path on
                // demand.
                if (IsBitlockerDestination(backupAccessInfo.Destination))
                {
                    backupAccessInfo.Destination.SetEncryptionPassword(string.Empty);
                }

                if (_backupAccessInfo.Restorer != null)
                {
                    backupAccessInfo.Destination.UpdateEncryptionPasswordAndBackupDirectory(
                        _backupAccessInfo.Restorer.Password.FromMaybe(string.Empty),
                        () => _backupAccessInfo.Restorer.BackupLocationTraverser.GetPath().NormalPath);
                }

                // Reset on each pass so that a Retry or an exception from the previous pass does
                // not carry over.
                response = ResponseType.None;
                lastMountException = null;

                try
                {
                    // A throwing mount is turned into an errored result, and the exception is kept
                    // so its message can be reported below.
                    mountResult = destinationActions.Mount(false);
                }
                catch (Exception ex)
                {
                    mountResult = MountResult.GetErroredResult(null);
                    lastMountException = ex;
                    EventLog.AlternateLog("BackupFinder", String.Format("Failed to mount destination {0} - {1}, {2}", backupAccessInfo.Destination.GetType(), mountResult.ErrorMessage, ex.ToString()));
                }

                if (!mountResult.Success)
                {
                    // When the mount fails, the settings handler first gets a chance to fix the
                    // destination; if it reports an update, the new destination's BitLocker volume
                    // is unlocked and the loop starts over.
                    bool destinationUpdated = BackupDestinationSettingsUpdate();
                    if (destinationUpdated)
                    {
                        // Must be set before continue: in a do-while, continue jumps to the
                        // condition, which would otherwise end the loop.
                        response = ResponseType.Retry;
                        TryUnlockBitlockedVolume(backupAccessInfo.Destination, ref preExistingErrorException);
                        continue;
                    }

                    // An unlock failure saved by an earlier pass is reported in place of the mount
                    // error.
                    if (preExistingErrorException != null)
                    {
                        lastMountException = preExistingErrorException;
                    }

                    // Abort here suppresses the location-check prompt below and ends the loop.
                    response = ResponseType.Abort;
                }

                IEnumerable<string> connectionTestErrors = Enumerable.Empty<string>();
                // Starts true, so a failed mount and a successful mount with no Restorer to test
                // both count as access errors; only a passing connection test clears it.
                bool accessError = true;

                if (mountResult.Success && _backupAccessInfo.Restorer != null)
                {
                    accessError = !_backupAccessInfo.Restorer.TestConnection(out connectionTestErrors);
                }

                if (accessError)
                {
                    if (mountResult.Success)
                    {
                        // Only a mount that succeeded is undone, for example when the connection
                        // test then failed.
                        destinationActions.Unmount();
                    }

                    // Message precedence: the mount or unlock exception, else the last recorded
                    // error, else the mount's own ErrorMessage when the mount failed, else the
                    // connection test errors, which stay empty when no test ran.
                    Exception error = lastMountException ?? _backupAccessInfo.Errors.LastOrDefault();

                    if (error == null && !mountResult.Success && !string.IsNullOrEmpty(mountResult.ErrorMessage))
                    {
                        accessErrors = new[] { mountResult.ErrorMessage };
                    }
                    else if (error != null)
                    {
                        accessErrors = new[] { error.Message };
                    }
                    else
                    {
                        accessErrors = connectionTestErrors;
                    }

                    // Messages are joined with a comma, e.g. two errors "a" and "b" give "a, b",
                    // which is logged and passed on to the prompt.
                    var erm = string.Join(", ", accessErrors);
                    EventLog.AlternateLog("BackupFinder.AccessDestination", $"Preexisting error = {erm}.");

                    /* When prompting the user, the user always has the option to abort or retry */
                    preExistingErrorException = null;

                    // The check-failed handler runs only when no abort has been decided and a
                    // handler is attached; without one the result is Abort.
                    if (response != ResponseType.Abort && _backupAccessInfo.BackupLocationCheckFailed != null)
                    {
                        _backupAccessInfo.Destination.DoNotSaveSettings = true;
                        /* the PreviousError and BackupDestination are useful context we hope */
                        var checkArgs = new BackupLocationCheckEventArgs(backupAccessInfo.Destination, erm, response);
                        EventsHelper.Fire(_backupAccessInfo.BackupLocationCheckFailed, this, checkArgs);
                        // The handler's Response decides the next step; any value other than Retry
                        // leaves the loop.
                        response = checkArgs.Response;

                        /* update the catalogue with the new backup destination path */
                        if (response == ResponseType.Retry)
                        {
                            // On Retry the destination from the args goes into the catalogue, and
                            // the settings handler must still confirm an update, otherwise the
                            // retry becomes Abort; with no settings handler attached this always
                            // aborts.
                            checkArgs.BackupDestination.DoNotSaveSettings = true;
                            _backupAccessInfo.Catalogue.SetBackupDestination(checkArgs.BackupDestination);

                            bool backupDestinationUpdated = BackupDestinationSettingsUpdate();
                            if (!backupDestinationUpdated)
                            {
                                response = ResponseType.Abort;
                            }
                        }
                    }
                    else
                    {
                        response = ResponseType.Abort;
                    }
                }

            } while (response == ResponseType.Retry);

            // Abort forces a false result even after a successful mount; other responses leave the
            // mount outcome as the result, e.g. when the mount and the connection test both
            // succeed, nothing is prompted and true is returned.
            if (response == ResponseType.Abort)
            {
                mountResult.Success = false;
            }

            return mountResult.Success;
        }

        /// <summary>
        /// Default handler for BackupLocationCheckFailed; it reports the user's choice through
        /// args.Response as Retry, Abort or IgnoreError.
        /// </summary>
        public void OnBackupLocationCheckFailed(object sender, BackupLocationCheckEventArgs args)
        {
            // A Response already set to Retry, e.g. by another subscriber, is kept and no prompt
            // is shown.
            if (args.Response == ResponseType.Retry)
            {
                return;
            }
            if (_backupAccessInfo.UIParentControl != null && _backupAccessInfo.UIParentControl.InvokeRequired)
            {
                // Control.Invoke runs this same handler on the UI thread and waits, so Response is
                // set before the event firing returns.
                _backupAccessInfo.UIParentControl.Invoke(new EventHandler<BackupLocationCheckEventArgs>(OnBackupLocationCheckFailed), sender, args);
                return;
            }
            if (_backupAccessInfo.UIParent == null)
            {
                // Without a window owner no dialog can be shown, so the answer is Abort.
                args.Response = ResponseType.Abort;
                return;
            }

            // This default survives only the Ignore answer of the Abort/Retry/Ignore dialog; every
            // other path overwrites it.
            args.Response = ResponseType.IgnoreError;

            DialogResult r = DialogResult.None;
            // The displayed location comes from the catalogue's current destination, not from
            // args.BackupDestination.
            string checkingLocation = _backupAccessInfo.Destination.UI_BackupLocation;
            
            if (this.IsAlternateLocationSupported(args.BackupDestination))
            {
                StringBuilder sb = new StringBuilder();
                
                sb.AppendLine(lsBackupDestinationCheckFailedMsg);
                sb.AppendLine();
                sb.AppendFormat(lsCheckDestinationBackupLocation, checkingLocation);
                
                if (!string.IsNullOrEmpty(args.PreexistingError))
                {
                    sb.AppendLine();
                    sb.AppendFormat(lsCheckDestinationDetails, args.PreexistingError);
                }

                sb.AppendLine();
                sb.AppendLine();
                sb.Append(lsClickButtonToAlternateMsg);
                
                // Destinations with an encryption backup directory, and container destinations,
                // get Retry/Cancel, where Cancel means Abort; all others get Abort/Retry/Ignore.
                bool showSwitchDestination =
                    !string.IsNullOrEmpty(args.BackupDestination.GetEncryptionBackupDirectory()) ||
                    args.BackupDestination is IContainerDestination;

                r = MessageBox.Show(this._backupAccessInfo.UIParent, sb.ToString(), Software.Software.Instance.ApplicationName,
                    showSwitchDestination ? MessageBoxButtons.RetryCancel : MessageBoxButtons.AbortRetryIgnore,
                    MessageBoxIcon.Exclamation);

                if (r == DialogResult.Retry)
                {
                    args.Response = ResponseType.Retry;

                    // The tape check uses the inner destination; for a tape drive, the insert-tape
                    // form's response replaces Retry.
                    var backupDestination = args.BackupDestination.InnerDestination;

                    // special case for a tape drive: ask for the tape to be inserted
                    if (backupDestination is DirectTapeDrive)
                    {
                        var currentTape = backupDestination as DirectTapeDrive;

                        using (var taoeRetrieverForm = new PleaseInsertTapeForm())
                        {
                            args.Response = LaunchFormAndSetNewBackupDestination(taoeRetrieverForm, currentTape);
                        }
                    }

                    return;
                }
                else if (showSwitchDestination || r == DialogResult.Abort)
                {
                    args.Response = ResponseType.Abort;
                    return;
                }
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine(lsBackupDestinationCheckFailedMsg);
                sb.AppendLine();
                sb.AppendFormat(lsCheckDestinationBackupLocation, checkingLocation);
                if (!string.IsNullOrEmpty(args.PreexistingError))
                {
                    sb.AppendLine();
                    sb.AppendFormat(lsCheckDestinationDetails, args.PreexistingError);
                }

                r = MessageBox.Show(this._backupAccessInfo.UIParent, sb.ToString(), Software.Software.Instance.ApplicationName,
                    MessageBoxButtons.RetryCancel, 
                    MessageBoxIcon.Exclamation);

                if (r == DialogResult.Retry)
                {
                    args.Response = ResponseType.Retry;
                    return;
                }

                args.Response = ResponseType.Abort;
            }
        }
        
        /// <summary>
        /// Tape drives, destinations with a destination path, and replaceable destinations get the
        /// prompt that offers an alternate location; others get the plain Retry/Cancel prompt.
        /// </summary>
        bool IsAlternateLocationSupported(IBackupDestinationForFileCatalogues backupDestination)
        {
            if (backupDestination is DirectTapeDrive)
                return true;
            if (backupDestination is IBackupDestinationWithDestinationPath || backupDestination is ICanBeReplaced )
                return true;
            return false;
        }

        /// <summary>
        /// Seeds the form with a SourceInfo built from the catalogue and shows it modally over
        /// UIParent; on Retry it fetches the form's source info for the given destination, and in
        /// every case the form's ResultResponse is returned.
        /// </summary>
        ResponseType LaunchFormAndSetNewBackupDestination(ISourceRetrieverForm form, IBackupDestinationForFileCatalogues backupDestination)
        {
            var sourceInfo = new SourceInfo(_backupAccessInfo.Catalogue);
            form.SetSourceInfo(sourceInfo);
            form.ShowDialog(this._backupAccessInfo.UIParent);

            if (form.ResultResponse == ResponseType.Retry)
            {
                sourceInfo = form.GetSourceInfo(backupDestination);
                backupDestination = sourceInfo.Location;
            }
            return form.ResultResponse;
        }
       
        /// <summary>
        /// Builds a fresh destination of a matching type, backed by a DummyEngine's capabilities,
        /// with DestinationPath set to the new path; the is-checks match subtypes too, so the first
        /// matching branch wins, and unlisted types throw NotSupportedException with the localized
        /// message.
        /// </summary>
        BackupDestination GetMatchingDestinationWithUpdatedPath(IBackupDestinationForFileCatalogues dest, string newDestinationPath)
        {
            DummyEngine execEngine = new DummyEngine();

            if (dest is LocalDirectoryForFile)
            {
                LocalDirectoryForFile newDest = new LocalDirectoryForFile(execEngine.EngineCapabilities, execEngine);
                newDest.DestinationPath = newDestinationPath;
                return newDest;
            }
            if (dest is LocalDriveForImaging)
            {
                LocalDriveForImaging newDest = new LocalDriveForImaging(execEngine.EngineCapabilities, execEngine);
                newDest.DestinationPath = newDestinationPath;
                return newDest;
            }
            if (dest is LocalDirectoryForDirectory)
            {
                LocalDirectoryForDirectory newDest = new LocalDirectoryForDirectory(execEngine.EngineCapabilities, execEngine);
                newDest.DestinationPath = newDestinationPath;
                return newDest;
            }
            if (dest is HardDrivePoolForDirectory)
            {
                HardDrivePoolForDirectory newDest = new HardDrivePoolForDirectory(execEngine.EngineCapabilities, execEngine);
                newDest.DestinationPath = newDestinationPath;
                return newDest;
            }
            if (dest is HardDrivePoolForFile)
            {
                HardDrivePoolForFile newDest = new HardDrivePoolForFile(execEngine.EngineCapabilities, execEngine);
                newDest.DestinationPath = newDestinationPath;
                return newDest;
            }
            if (dest is HardDrivePoolForImaging)
            {
                HardDrivePoolForImaging newDest = new HardDrivePoolForImaging(execEngine.EngineCapabilities, execEngine);
                newDest.DestinationPath = newDestinationPath;
                return newDest;
            }
            if (dest is QuikStorDriveForDirectory)
            {
                QuikStorDriveForDirectory newDest = new QuikStorDriveForDirectory(execEngine.EngineCapabilities, execEngine);
                newDest.DestinationPath = newDestinationPath;
                return newDest;
            }
            if (dest is QuikStorDriveForFile)
            {
                QuikStorDriveForFile newDest = new QuikStorDriveForFile(execEngine.EngineCapabilities, execEngine);
                newDest.DestinationPath = newDestinationPath;
                return newDest;
            }
            if (dest is QuikStorDriveForImaging)
            {
                QuikStorDriveForImaging newDest = new QuikStorDriveForImaging(execEngine.EngineCapabilities, execEngine);
                newDest.DestinationPath = newDestinationPath;
                return newDest;
            }
            if (dest is FlashDrivePoolForFile)
            {
                QuikStorDriveForImaging newDest = new QuikStorDriveForImaging(execEngine.EngineCapabilities, execEngine);
                newDest.DestinationPath = newDestinationPath;
                return newDest;
            }
            if (dest is NAS)
            {
                // Created by reflection from the exact runtime type, so each NAS subtype needs a
                // constructor that takes the engine capabilities and the engine.
                NAS newDest = (NAS)Activator.CreateInstance(dest.GetType(), execEngine.EngineCapabilities, execEngine);
                newDest.DestinationPath = newDestinationPath;
                return newDest;
            }
            throw new NotSupportedException(lsAlternateBackupLocationNotSupported);
        }

        /// <summary>
        /// Returns false when no handler is attached, when any handler fails, or when no handler
        /// sets Updated; after an update, the new destination is stored in the catalogue.
        /// </summary>
        private bool BackupDestinationSettingsUpdate()
        {
            bool updated = false;
            /* for most of the backup destinations in this restore module we do not
             * want to save the settings during this process. Restore jobs
             * do not need to inherit any backup destination setting that could inadvertently
             * be saved.
             */
            if (_backupAccessInfo.BackupDestinationSettingsUpdate != null)
            {
                _backupAccessInfo.Destination.DoNotSaveSettings = true;
                // The handler receives connection-test info keyed by the catalogue's machine name
                // and job ID, along with the current destination and the window owner.
                var ui = new BackupDestinaionSettingsUpdateEventArgs(new ConnectionTesterInfoImpl(new MachineNameJobKeyImpl(_backupAccessInfo.Catalogue.MachineName, _backupAccessInfo.Catalogue.JobID)), _backupAccessInfo.Destination, this._backupAccessInfo.UIParent);
                // Each failed handler comes back as an entry holding its exception; any entry
                // means no update is taken, and each one is logged.
                InvokedDelegateException[] errors = EventsHelper.Fire(this._backupAccessInfo.BackupDestinationSettingsUpdate, this, ui);
                if (errors.Length == 0)
                {
                    updated = ui.Updated;

                    if (updated)
                    {
                        ui.BackupDestination.DoNotSaveSettings = true;
                        /* also sets the _backupAccessInfo.backupDestination */
                        _backupAccessInfo.Catalogue.SetBackupDestination(ui.BackupDestination);
                    }
                }
                else
                {
                    foreach (var error in errors)
                    {
                        EventLog.LogUnhandledException("BackupFinder.BackupDestinationSettingsUpdate", "", error.Exception);
                    }
                }
            }
            return updated;
        }

        /// <summary>
        /// True only when the destination has a path, takes a password, and has actions that
        /// support a custom portable-medium ready check; a null destination gives false.
        /// </summary>
        bool IsBitlockerDestination(BackupDestination backupDestination)
        {
            /* must be backup to disk, but do not test it to be at DestinationPath because some of them map to more than one path */
            IHasCustomPortableMediumReadyCheckResult backupDest = (backupDestination?.Actions as IHasCustomPortableMediumReadyCheckResult);
            IBackupDestinationWithDestinationPath withPath = backupDestination as IBackupDestinationWithDestinationPath;
            IBackupDestinationWithPassword withPassword = backupDestination as IBackupDestinationWithPassword;

            return withPath != null && withPassword != null && backupDest != null;
        }

        /// <summary>
        /// Unlocks the volume holding the destination path with the destination's password, and
        /// only when that volume is locked; any exception is stored in unlockException instead of
        /// being thrown, so AccessDestination can report it on a later failed mount.
        /// </summary>
        void TryUnlockBitlockedVolume(BackupDestination backupDestination, ref Exception unlockException)
        {
            if (IsBitlockerDestination(backupDestination))
            {
                var backupDest = backupDestination as IBackupDestinationWithDestinationPath;
                var passwordDest = backupDestination as IBackupDestinationWithPassword;

                try
                {
                    var bitLocker = new BitLockerVolume(Path.FromString(backupDest.DestinationPath).VolumeRoot);

                    if (bitLocker.LockStatus == LockStatus.Locked)
                    {
                        bitLocker.UnlockWithPassphrase(passwordDest.Password);
                    }
                }
                catch (Exception ex)
                {
                    unlockException = ex;
                }
            }
        }
    }

}
