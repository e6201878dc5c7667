/*
 * Migrates an older PrineRex installation into the current one, driven by PerformUpgrade. It finds
 * the previous installation's details lazily through the data finder and saves them as a user
 * setting. It then zips the current data folder, copies data directories and a fixed set of
 * registry values, and, depending on the product, either merges older registry trees or copies the
 * TrueCrypt folder and enables the welcome screen; it finally reactivates legacy license keys. The
 * copy and activation callbacks pump the Windows message loop and measure elapsed time against the
 * start time PerformUpgrade records, throwing the nested TimeoutException after five minutes, so
 * PerformUpgrade must set that time before any callback fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using WelmeVio.Preferences;
using WelmeVio.Licensing;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Zip;
using WelmeVio.Settings;
using WelmeVio.BA.Core;
using System.Reflection;
using WelmeVio.Win32;
using System.Runtime.Serialization;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.WebServices;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using Replicator = WelmeVio.Replicator;
using EventLog = WelmeVio.Logging.EventLog;
using ErrorLevel = WelmeVio.Logging.ErrorLevel;

namespace WelmeVio.PrineRex.Setup
{
    [Serializable]
    [ClassSetting(ClassSectionType.User)]
    public class PrineRexV4Migrator : PrineRexMigrator
    {
        /// <summary>
        /// Private type that shadows System.TimeoutException inside this class, so every catch
        /// (TimeoutException) here catches only what checkForTimeout throws.
        /// </summary>
        private class TimeoutException : Exception
        {
            public TimeoutException(): base()
            {
            }
        }

        [NonSetting]
        protected PrineRexRegistry prineRexRegistry;

        [NonSetting]
        protected V4DataFinder v4DataFinder;
        
        /// <summary>
        /// Details of the previous installation and the only field here marked [Setting];
        /// HasSettingsAvailable saves it through SaveSettings after looking it up, and the
        /// constructor's LoadSettings call can restore it.
        /// </summary>
        [Setting]
        protected V4Details v4Details;

        /// <summary>
        /// The completion flag lives in the registry helper, not in this object's settings, so it
        /// is read and written independently of v4Details.
        /// </summary>
        public override bool HasMigrated
        {
            get
            {
                return prineRexRegistry.GetMigrationWizardV4Completed(false);
            }

            set
            {
                prineRexRegistry.MigrationWizardV4Completed = value;
            }
        }
        /// <summary>
        /// Looks up the previous installation on first use and saves the result. While the finder
        /// returns null, each access repeats both the search and the save. PerformUpgrade relies on
        /// this to fill v4Details before using it.
        /// </summary>
        public override bool HasSettingsAvailable
        {
            get
            {
                if (v4Details == null)
                {
                    v4Details = v4DataFinder.FindV4Details();
                    SaveSettings();
                }

                return v4Details != null;
            }
        }

        [NonSetting]
        private DateTime startDateTime;

        [NonSetting]
        private string currentProductType = string.Empty;

        /// <summary>
        /// The collaborators are stored before LoadSettings, so a persisted v4Details is restored
        /// and HasSettingsAvailable can skip the search.
        /// </summary>
        public PrineRexV4Migrator(PrineRexRegistry prineRexRegistry, V4DataFinder v4DataFinder)
        {
            this.prineRexRegistry = prineRexRegistry;
            this.v4DataFinder = v4DataFinder;

            LoadSettings();
        }

        /// <summary>
        /// Only the base is initialised on this path, so prineRexRegistry and v4DataFinder stay
        /// null for instances built this way.
        /// </summary>
        public PrineRexV4Migrator(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected override RunMigratorUIEventArgs GetMigratorUIEventArgs()
        {
            // v4Details is passed as is; it is null unless HasSettingsAvailable or LoadSettings
            // has filled it.
            return new RunV4ToV5MigratorUIEventArgs(v4Details);
        }

        protected override void StartMigrator()
        {
            // Launches the upgrader from the installation folder and returns without waiting for
            // it to finish.
            Process.Start(System.IO.Path.Combine(BasicPreferences.GetInstance().InstallationPath, "UpgraderV4.exe"));
        }

        /// <summary>
        /// Copies the previous installation's TrueCrypt folder to the configured TrueCrypt path,
        /// but only when that destination does not exist yet, so an existing copy is never
        /// overwritten. Any exception, the timeout included, is logged here and not rethrown.
        /// </summary>
        protected void MigrateTrueCrypt()
        {
            try
            {
                // Choose TrueCrypt dir from older installation
                List<string> programDirs = new List<string>();

                // Candidates are tried in order: first the install directory recorded in the
                // registry, then the finder's guesses.
                if (v4Details.Registry != null)
                {
                    programDirs.Add(v4Details.Registry.InstallDirectory);
                }

                if (v4DataFinder != null)
                {
                    programDirs.AddRange(v4DataFinder.PotentialBAProgramFolders);
                }

                string srcTrueCryptDir = "";

                // Stops at the first existing folder that has a TrueCrypt subfolder. If none
                // matches, srcTrueCryptDir keeps the last path tried, or stays empty when no
                // folder exists, and the Directory.Exists check below then skips the copy.
                foreach (string programDir in programDirs)
                {
                    if (Directory.Exists(programDir))
                    {
                        srcTrueCryptDir = System.IO.Path.Combine(programDir, "TrueCrypt");
                        if (Directory.Exists(srcTrueCryptDir))
                        {
                            EventLog.AlternateLog("V4Migrator", String.Format("TrueCrypt for the previous PrineRex installation found in '{0}'.", srcTrueCryptDir));
                            break;
                        }
                        else
                        {
                            EventLog.AlternateLog("V4Migrator", String.Format("TrueCrypt for the previous PrineRex installation not found in '{0}'.", srcTrueCryptDir));
                        }
                    }
                }

                if (Directory.Exists(srcTrueCryptDir) && !Directory.Exists(BasicPreferences.GetInstance().TrueCryptInstallPath))
                {
                    // The destination is created before copying. The handlers attached below skip
                    // failing files and enforce the five-minute limit.
                    Directory.CreateDirectory(BasicPreferences.GetInstance().TrueCryptInstallPath);

                    DiskFolder src = new DiskFolder(srcTrueCryptDir);
                    DiskFolder dest = new DiskFolder(BasicPreferences.GetInstance().TrueCryptInstallPath);

                    FileSystemEvents events = new FileSystemEvents();

                    events.ItemException += new ItemExceptionEventHandler(events_ItemException);
                    events.ItemProgression += new ItemProgressionEventHandler(events_ItemProgression);

                    src.CopyFilesTo(events, null, dest, true, true);                       
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.High, "V4Migrator", "MTC01", "MigrateTrueCrypt", ex);
            }
        }

        /// <summary>
        /// Builds one TreeReplicator for the given options and maps each named subfolder of the
        /// source to the same name under the destination, e.g. DataDirectory\jobs to DataPath\jobs.
        /// Exceptions from the run are logged and swallowed, including a timeout raised by the
        /// handlers if it propagates out of Replicate, so the caller continues with its next step.
        /// </summary>
        private void Replicate(Path sourceDataDir,
                               Path destDataDir,
                               Replicator.Options options,
                               params string[] subdirs)
        {
            Replicator.TreeReplicator replicator = new Replicator.TreeReplicator(options);

            replicator.ErrorEntryText += replicator_ErrorEntryText;
            replicator.FileCopied += replicator_FileCopied;
            replicator.FileNotCopied += replicator_FileNotCopied;

            foreach (string subdir in subdirs)
            {
                replicator.Add(sourceDataDir / (Path.Component)subdir, destDataDir / (Path.Component)subdir);
            }

            try
            {
                replicator.Replicate(false);
            }
            catch (Exception ex)
            {
                EventLog.AlternateLog(nameof(PrineRexV4Migrator),
                                      $"Replicator failed: {ex.Message}");
            }
        }

        private void CopyProgramData()
        {
            // The same options object serves both batches, so the changes made after the first
            // Replicate call affect only the second.
            var options = new Replicator.Options
            {
                OverWrite = true,             // Overwrite colliding files.
                AlwaysCopy = true,            // Replace older copies with same modification date and time.
                UseBackupStreams = false,     // Don't use backup streams.
                UseBackupWrite = false,       // Don't handle ACLs.
            };

            EventLog.AlternateLog("CopyProgramData",
                                  $"Copying from {v4Details.DataDirectory} to {BasicPreferences.GetInstance().DataPath}");

            var sourceDataDir = Path.FromString(v4Details.DataDirectory);
            // The small directories are copied before HardLink can be switched on, so they always
            // get real copies in the new data folder.
            var destDataDir = Path.FromString(BasicPreferences.GetInstance().DataPath);

            // Copy small indispensable directories.
            Replicate(sourceDataDir, destDataDir, options,
                      "configuration",
                      "jobs",
                      "webservices",
                      "fscache",
                      "obf",
                      "keys",
                      ".ssh");

            // VolumeRoot equality chooses between hard links and a copy. For example, C:\Old\Data
            // and C:\New\Data share C:\ and get hard links, while D:\Old\Data to C:\New\Data is
            // copied with CreatedRecent set to 14 days.
            if (sourceDataDir.VolumeRoot == destDataDir.VolumeRoot)
            {
                // If both folders are on the same file system, we get a
                // massive speed benefit hard-linking the files.
                options.HardLink = true;
            }
            else
            {
                // badly behaved antiviruses constantly sniff at the files
                // this slows things down quite a bit
                options.CreatedRecent = TimeSpan.FromDays(14);
            }

            // Copy larger directories.
            Replicate(sourceDataDir, destDataDir, options,
                      "history",
                      "summaries",
                      "reports",
                      "restoreReports",
                      "catalogues",
                      "old_catalogues",
                      "CryptoSafeGuardResults",
                      "VMRR",
                      "webservices");
        }

        /// <summary>
        /// Copy specific registry values from the previous release this upgrade path supports
        /// </summary>
        private void CopyRegistryValues()
        {
            // Only names in this list are considered; every other value in the old key is left
            // behind.
            string[] valuesToCopy = new[]
            {
                // BA/CSG
                "AzureCloudSettingsBoostUploadSpeedLimitInPercents",
                "CloudSettingsUploadSpeedLimitEnabled",
                "CloudSettingsDownloadSpeedLimitEnabled",
                "CloudSettingsUploadSpeedLimit_BytesPerSecond",
                "CloudSettingsDownloadSpeedLimit_BytesPerSecond",
                "CloudSettingsPerformPostBackupChunkValidation",
                "CloudSettingsPerformRealTimeChunkValidation",
                "CloudSettingsPostBackupChunkValidationDelayMs",
                "WebDAVSessionTimeoutSeconds",
                "WebDAVCloudSettingsPerformPostBackupChunkValidation",
                "WebDAVCloudSettingsPerformRealTimeChunkValidation",
                "WebDAVCloudSettingsPostBackupChunkValidationDelayMs",
                "WebDAVCloudSettingsTcpConnectionLimitForBackup",
                "CCAlternateEventFiring",
                "EnableWelcomeScreen",
                "GuestCheckpointCleanup",
                "CryptoSafeGuardJobStatus",
                "CryptoSafeGuardGuestCheckpointTimeoutSeconds",
                "CCEnableGarbageCollection",
                "CryptoSafeGuardConfirmedRansomwareInfection",
                "CryptoSafeGuardDefaultEnableStatusSet",
                "CryptoSafeGuardDefaultEnableStatus",
                "CryptoSafeGuardUiNotificationStatusSet",
                "CryptoSafeGuardUiNotificationStatus",
                "CryptoSafeGuardGracePeriodNumberOfConsecutiveSafeScans",
                "CryptoSafeGuardEnableGracePeriod",
                "VhdmpHangWasObserved",
                "LastObservedVhdmpHangEventXml",
                "SQLTimeoutInSeconds"
            };

            // The old key path comes from the detected previous installation. Without it there is
            // nothing to read, so the method logs and returns.
            var oldKeyPath = v4Details.Registry?.RegistryKey;
            if (oldKeyPath == null)
            {
                EventLog.AlternateLog(nameof(PrineRexV4Migrator),
                                      "Skipping migration of registry values from pre-v10 version due to missing registry key");
                return;
            }
            var newKeyPath = prineRexRegistry.RegistryKey;

            EventLog.AlternateLog(nameof(PrineRexV4Migrator),
                                  $"Migrating registry values from '{oldKeyPath}' to '{newKeyPath}'");

            // Opens the old key read-only and the new key for writing under HKLM. OpenSubKey
            // returns null for a missing key; a null oldReg makes GetValueNames throw outside the
            // per-value try, so that exception reaches PerformUpgrade, which logs it.
            using (var oldReg = Registry.LocalMachine.OpenSubKey(oldKeyPath))
            {
                using (var newReg = Registry.LocalMachine.OpenSubKey(newKeyPath, writable: true))
                {
                    // Each listed value present in the old key is handled in its own try, so one
                    // failure does not stop the rest.
                    foreach (var value in oldReg.GetValueNames().Where(value => valuesToCopy.Contains(value)))
                    {
                        try
                        {
                            // Values already set in the new key win. For example, if
                            // SQLTimeoutInSeconds already exists there, the old value is not
                            // copied.
                            if (newReg.GetValue(value) != null)
                            {
                                // Avoid any and all interface-breaking changes
                                EventLog.AlternateLog(nameof(PrineRexV4Migrator),
                                                      $"Skipping migration of registry value '{value}' as it already exists");
                                continue;
                            }

                            // Only string-typed values are copied. A value stored as a DWORD or
                            // any other non-string kind fails the pattern test and is skipped
                            // without a log entry.
                            if (oldReg.GetValue(value) is string existingValue)
                            {
                                EventLog.AlternateLog(nameof(PrineRexV4Migrator),
                                                      $"Migrating registry value '{value}' ({existingValue})");
                                newReg.SetValue(value, existingValue);
                            }
                        }
                        catch (Exception ex)
                        {
                            EventLog.LogError(ErrorLevel.High,
                                              nameof(PrineRexV4Migrator),
                                              string.Empty,
                                              $"Error copying registry value '{value}' from '{oldKeyPath}' to '{newKeyPath}'",
                                              ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the migration in a fixed order: start time, argument checks, snapshot zip, data
        /// copy, registry values, product-specific steps, then license reactivation. The argument
        /// checks throw before anything is changed, and most later steps log their failures and
        /// continue.
        /// </summary>
        public virtual void PerformUpgrade()
        {
            // This must be set first, because every progress handler measures the five-minute
            // limit from this value.
            startDateTime = DateTimeEx.UtcNow;

            if (!HasSettingsAvailable)
            {
                throw new ArgumentException("Settings not available");
            }
            if (v4Details == null)
            {
                throw new ArgumentException("v4Details null");
            }
            // test for downgrade situation - no going back
            var assembly = this.GetType().Assembly;
            var versionNumber = assembly.GetName().Version.Major;
            // Refuses downgrades by major version only. For example, a previous major of 11
            // against this assembly's 10 throws, while 10 against 10 or 9 against 10 proceeds.
            if (v4Details.VersionNumber.Major > versionNumber)
            {
                throw new ArgumentException($"version: {v4Details.VersionNumber.Major} > {versionNumber}");
            }

            // Captured before any data is copied, so ReloadBasicPreferences can restore it after
            // the preferences are reloaded.
            currentProductType = BasicPreferences.GetInstance().ProductType;

            try
            {
                string dataPath = BasicPreferences.GetInstance().DataPath;
                Application.DoEvents();
                // Zips the current data folder's subdirectories into a file inside that folder
                // before anything is overwritten. The DoEvents calls around it keep the UI
                // responsive, and a failure is only logged.
                QuickZip.Zip(System.IO.Path.Combine(dataPath, "v9BeforeMigrate.zip"), true, true, true, Directory.GetDirectories(dataPath));
                Application.DoEvents();
            }
            catch (Exception ex)
            {
                EventLog.AlternateLog("V4Migrator", "PerformUpgrade-prezip: " + ex.ToString());
            }

            // Only the nested TimeoutException is caught here. Any other exception from
            // CopyProgramData leaves PerformUpgrade before the registry and license steps.
            try
            {
                CopyProgramData();
            }
            catch (TimeoutException)
            {
                EventLog.AlternateLog("V4Migrator", "Timeout during CopyProgramData");
            }

            try
            {
                CopyRegistryValues();
            }
            catch (Exception ex)
            {
                EventLog.AlternateLog("V4Migrator", "Error during CopyRegistryValues" + ex);
            }

            // Kamino products merge the older registry trees; all others copy TrueCrypt and enable
            // the welcome dialog instead.
            if (WelmeVio.Software.Software.Instance.IsKamino)
            {
                TransferRegistry();
            }
            else
            {
                try
                {
                    MigrateTrueCrypt();
                }
                catch (TimeoutException)
                {
                    EventLog.AlternateLog("V4Migrator", "Timeout during MigrateTrueCrypt");
                }
                EnableWelcomeDialog();
            }

            // Runs last, after the data copy, and reloads the preferences before activating.
            ReactivateLicenseKeys();
        }

        /// <summary>
        ///     Transfer BA beta 6.1 registry to Kamino registry
        /// </summary>
        private void TransferRegistry()
        {
            // Without the registry helper there is no destination key, so nothing is moved.
            if (prineRexRegistry == null)
            {
                EventLog.AlternateLog("V4Migrator", "BA registry is null - not transferring registry values");
                return;
            }
            try
            {
                // beta release
                string regSource = @"SOFTWARE\Cortex I.T\PrineRexNextGenBeta";
                string regNGBrel = @"SOFTWARE\Cortex I.T\PrineRexNextGen";
                LogDebug("Migrator", $"Transferring any beta 6.1 registry values to {prineRexRegistry.BaseRegistryKey}");

                // Opens the destination for writing; both source trees are merged into this one
                // key, the beta tree first.
                using (var BA_REG = Registry.LocalMachine.OpenSubKey(prineRexRegistry.BaseRegistryKey, true))
                {
                    TransferRegistryKey(regSource, BA_REG);
                    TransferRegistryKey(regNGBrel, BA_REG);
                }
            }
            catch (Exception ex)
            {
                LogError(WelmeVio.Logging.ErrorLevel.High, "", $"V4Migrator - Error accessing registry {prineRexRegistry.BaseRegistryKey} - registry migration skipped", ex);
            }
        }

        /// <summary>
        /// Merges srcKey recursively into destReg and then deletes the whole source tree. The
        /// delete runs only if the copy returned without an exception, so a failed copy keeps the
        /// source. DeleteSubKeyTree throws for a missing key, and any exception here is logged, not
        /// rethrown.
        /// </summary>
        private void TransferRegistryKey(string srcKey, RegistryKey destReg)
        {
            if (destReg == null)
            {
                LogError(WelmeVio.Logging.ErrorLevel.Medium, "", $"TransferRegistryKey - destination registry is null (src = {srcKey})");
                return;
            }

            try
            {
                using (RegistryKey regSB = Registry.LocalMachine.OpenSubKey(srcKey))
                {
                    LogDebug("Migrator", $"Transferring {regSB} to {destReg}");

                    // RecurseCopyKey() merges recursively - but its very slow for large registy tree
                    RegistryKeyEx.RecurseCopyKey(regSB, destReg);
                }

                LogDebug("Migrator", $"Deleting source registry key {srcKey}");
                Registry.LocalMachine.DeleteSubKeyTree(srcKey);
            }
            catch (Exception ex)
            {
                LogError(WelmeVio.Logging.ErrorLevel.High, "", $"V4Migrator error copying {srcKey} to {destReg.Name}", ex);
            }
        }

        /// <summary>
        /// Reloads preferences from storage after the data copy, stamps the running version and
        /// restores the product type captured at the start of PerformUpgrade. It saves only when
        /// one of the two actually changed, e.g. when the reloaded version differs from
        /// GlobalVersion.VERSION_NUMBER.
        /// </summary>
        private void ReloadBasicPreferences()
        {
            var basicPreferences = BasicPreferences.GetInstance();
            basicPreferences.LoadSettings();

            bool storeBasicPreferences = false;

            if (basicPreferences.VersionNumber != GlobalVersion.VERSION_NUMBER)
            {
                basicPreferences.VersionNumber = GlobalVersion.VERSION_NUMBER;

                storeBasicPreferences = true;
            }

            // An empty captured product type leaves nothing to restore, so the reloaded value is
            // kept.
            if (!currentProductType.IsNullOrEmpty() && basicPreferences.ProductType != currentProductType)
            {
                basicPreferences.ProductType = currentProductType;

                storeBasicPreferences = true;
            }

            if (storeBasicPreferences)
            {
                basicPreferences.SaveSettings();
            }
        }

        /// <summary>
        /// Collects the product keys of legacy products, adds each to one activation process and
        /// activates them together. The outcome is only logged, and an empty list skips activation
        /// entirely.
        /// </summary>
        private void ReactivateLicenseKeys()
        {
            ReloadBasicPreferences();

            var controller = new LicenceControlController();

            var existingLicenseKeys = controller.LegacyProducts;

            if (existingLicenseKeys.Length > 0)
            {
                var legacyKeysList = existingLicenseKeys.Select(p => p.ProductKey).ToArray();
                EventLog.AlternateLog(nameof(ReactivateLicenseKeys), $"Legacy keys found: {legacyKeysList.Length}");

                var ap = new ActivationProcess(BALicenseManager.CurrentBAProductSuite);
                ap.SetAdditionalAttributes();

                // Progress events keep the UI responsive and apply the same five-minute limit,
                // measured from PerformUpgrade's start.
                ap.ActivationProgressed += ap_ActivationProgressed;

                legacyKeysList.ForAll(ap.AddProduct);

                try
                {
                    if (ap.Activate())
                    {
                        EventLog.AlternateLog(nameof(ReactivateLicenseKeys), $"Legacy keys successfully reactivated");
                    }
                    else
                    {
                        EventLog.AlternateLog(nameof(ReactivateLicenseKeys), $"Legacy keys not successfully reactivated");
                    }
                }
                catch (Exception ex)
                {
                    EventLog.AlternateLog(nameof(ReactivateLicenseKeys), "Exception: " + ex.Message);
                }
            }
            else
            {
                EventLog.AlternateLog(nameof(ReactivateLicenseKeys), "No legacy keys found");
            }
        }

        void ap_ActivationProgressed(object sender, ActivationProgressEventArgs e)
        {
            System.Windows.Forms.Application.DoEvents();
            checkForTimeout();
        }

        /// <summary>
        /// We need to enable Welcome dialog for user to start their first subscription (trail) signup
        /// </summary>
        private void EnableWelcomeDialog()
        {
            try
            {
                // Assembly.LoadFrom resolves this relative file name against the current
                // directory. If the settings type is missing or does not implement the interface,
                // the as-cast gives null and the call below throws; that and any load failure are
                // only logged.
                Assembly assembly = Assembly.LoadFrom("PrineRex.exe");

                IShowWelcomeAtStartup baV4Settings = assembly.CreateInstance("PrineRex.UI.UISettings") as IShowWelcomeAtStartup;
                baV4Settings.SetShowWelcomeAtStartUp();
            }
            catch (Exception ex)
            {
                EventLog.AlternateLog(nameof(EnableWelcomeDialog), ex.Message);
            }
        }

        /// <summary>
        /// Throws the nested TimeoutException when more than five minutes have passed since
        /// startDateTime. The test is strict, so 300 seconds elapsed passes and 301 throws. Every
        /// progress, error and copy handler calls it, so the timeout surfaces inside whatever copy
        /// or activation is running.
        /// </summary>
        private void checkForTimeout()
        {
            if ((DateTimeEx.UtcNow - startDateTime) > TimeSpan.FromMinutes(5))
            {
                throw new TimeoutException();
            }
        }
        void events_ItemProgression(object sender, ItemProgressionEventArgs e)
        {
            Application.DoEvents();

            checkForTimeout();
        }

        void events_ItemException(object sender, ItemExceptionEventArgs e)
        {
            // Tells the copy to ignore the failing item and continue. The log uses placeholders
            // when the item or the exception is null.
            e.Action = ItemExceptionAction.Ignore;

            EventLog.AlternateLog(nameof(PrineRexV4Migrator),
                                  $"An error occurred while migrating file '{((e.CurrentItem == null) ? ("NO FILE") : (e.CurrentItem.FullName))}': {((e.Exception == null) ? ("NO EXCEPTION") : (e.Exception.ToString()))}");

            checkForTimeout();
        }

        private void replicator_FileCopied(object sender, Replicator.FileEventArgs args)
        {
            // Called for each copied file: pumps pending messages and checks the time limit.
            Application.DoEvents();

            checkForTimeout();
        }

        private void replicator_FileNotCopied(object sender, Replicator.FileNotCopiedEventArgs args)
        {
            Application.DoEvents();

            checkForTimeout();
        }
        
        private void replicator_ErrorEntryText(string message)
        {
            // Replicator errors are only logged; the run goes on unless the time limit has passed.
            EventLog.AlternateLog(nameof(PrineRexV4Migrator),
                                  $"Replicator error: {message}");

            checkForTimeout();
        }
    }
}
