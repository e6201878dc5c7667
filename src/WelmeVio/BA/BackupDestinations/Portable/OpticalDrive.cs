/*
 * Models an optical-disc backup destination whose persisted settings (drive letter, write speed,
 * verify, eject, description, burn component) are stored through the Setting attributes, alongside
 * localized text for the UI, reminders and reports. The nested CActions class does the runtime
 * work, sharing one lazily created UDFBurner configured from those settings. Prepare burns a fresh
 * medium id file, an autorun.inf and an icon onto a rewritable disc. PortableMediumReadyCheck
 * probes the drive to see whether a disc is present, prepared and the expected one, and
 * DestinationCheck turns that answer into report conditions and keeps the inserted id and label on
 * the actions object. Eject and Dismount also go through the burner, and Dismount polls until a
 * given file is visible on the disc.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Burner;
using WelmeVio.Preferences;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.Notifications;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Images;
using WelmeVio.BA.BackupReporting;

using WelmeVio.Functional;
using WelmeVio.FileCatalogue;
using System.Linq;

namespace WelmeVio.BA.BackupDestinations.Portable
{
    /// <summary>
    /// Abstract base for optical destinations. Every path-related member (DestinationPath,
    /// DisplayPath, ConcurrencyPath) is derived from the single stored drive letter.
    /// </summary>
    [ClassSetting(ClassSectionType.NoClassSectionGroup)]
    [Serializable]
    public abstract class OpticalDrive : PortableDestination, IBackupDestinationWithDestinationPath, IBackupDestinationForFileCatalogues
    {
        #region group Descriptions

        /// <summary>
        /// Formatted by ToString with, in order, drive letter, write speed, eject flag, verify flag
        /// and description, so the verification argument matches its five placeholders.
        /// </summary>
        [LocalizedSettingVerificationAttribute(5), IgnoreLocalizedSetting, SettingContext("do not translate", "")]
        private static string dsToString = "OpticalDrive: drive letter {0}, write speed {1}, eject {2}, verify {3}, description {4}";

        [LocalizedSetting]
        private static string lsName = "Optical drive";
        [LocalizedSetting]
        private static string lsDescriptionLong = "DVD, CD, HD and Blu Ray discs";
        [LocalizedSetting]
        private static string lsDescriptionShort = "Optical disc";
        /// <summary>
        /// Filled by DestinationCheck with the inserted disc's label and the drive root, e.g. label
        /// "BACKUP1" and "F:\" give "Disc BACKUP1 in drive F:\"; the label is empty when no disc
        /// was read.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(2)]
        private static string lsDestinationCheckDescription = "Disc {0} in drive {1}";
        /// <summary>
        /// ReminderTextDefault fills both placeholders with percent-delimited variable names rather
        /// than current values.
        /// </summary>
        [LocalizedSetting, LocalizedSettingVerification(2)]
        private static string lsReminderDefaultText = "Please insert the disc for {0} into the optical drive on {1} so your scheduled backup can be performed.";

        /// <summary>
        /// These five captions are the keys that DisplayDestinationDetails pairs with the current
        /// setting values.
        /// </summary>
        [OptionallyLocalizedSetting]
        private static string dsDriveLetter = "Drive Letter";
        [OptionallyLocalizedSetting]
        private static string dsWriteSpeed = "Write Speed";
        [OptionallyLocalizedSetting]
        private static string dsEjectAfterBackup = "Eject After Backup";
        [OptionallyLocalizedSetting]
        private static string dsVerify = "Verify";
        [OptionallyLocalizedSetting]
        private static string dsDriveDescription = "Drive Description";

        #endregion

        /// <summary>
        /// Always stored upper-case through the DriveLetter setter; SetupBurner hands it to the
        /// burner and the path properties append ":\" to it.
        /// </summary>
        [Setting]
        private char driveLetter;
        [Setting]
        public int WriteSpeed;
        [Setting]
        public bool Verify;
        [Setting]
        public string DriveDescription;
        [Setting]
        public string WriteSpeedDescription;

        /// <summary>
        /// Copied into each new UDFBurner by SetupBurner; a change only takes effect once the
        /// burner is recreated.
        /// </summary>
        [Setting]
        private BurnComponentType burnComponent;

        /// <summary>
        /// Defaults for a newly configured destination: verify and eject enabled, and WriteSpeed
        /// 5540, which SetupBurner passes to the burner as MaxBurnSpeedKB.
        /// </summary>
        public OpticalDrive(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions)
            : base(engineCapabilities, howToTestOptions)
        {
            Verify = true;
            EjectAfterBackup = true;
            WriteSpeed = 5540;
        }

        /// <summary>
        /// Deserialization path: values come from the base class restore, and the defaults set by
        /// the other constructor are not applied here.
        /// </summary>
        public OpticalDrive(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Runs once before the type is first used, so the ls and ds strings are loaded through
        /// LocalizedSettings before any member formats them.
        /// </summary>
        static OpticalDrive()
        {
            LocalizedSettings.Load(typeof(OpticalDrive));
        }

        public BurnComponentType BurnComponent
        {
            get { return burnComponent; }
            set { burnComponent = value; }
        }

        #region IBackupDestinationWithDestinationPath Members

        public char DriveLetter
        {
            get { return driveLetter; }
            // Upper-casing makes 'f' and 'F' the same setting, so DestinationPath and the burner
            // always see one form.
            set { driveLetter = char.ToUpper(value); }
        }

        /// <summary>
        /// E.g. F:\
        /// </summary>
        public string DestinationPath
        {
            // Drive letter 'F' yields "F:\".
            get { return DriveLetter + @":\"; }
            // Only the first character is kept, so "F:\Backups" sets drive F and drops the rest;
            // an empty string throws IndexOutOfRangeException.
            set { DriveLetter = value[0]; }
        }

        /// <summary>
        /// E.g. F:\
        /// </summary>
        public string DisplayPath
        {
            get
            {
                return DestinationPath;
            }
        }

        public override string ConcurrencyPath
        {
            get
            {
                // Parses DestinationPath with Traverser.Path and returns the logical path of its
                // volume root.
                return Traverser.Path.FromString(DestinationPath).VolumeRoot.LogicalPath;
            }
        }

        #endregion

        #region BackupDestination Members

        public sealed override DestinationType DestinationType
        {
            get { return DestinationType.OpticalDrive; }
        }

        public override NotificationDefault ReminderTextDefault
        {
            get
            {
                // The medium-label and computer-name variable names are wrapped in percent signs
                // and inserted as tokens, e.g. the first placeholder becomes "%" + nMediaLabel +
                // "%".
                return new NotificationDefault(NotificationDefault.DefaultReminderSubject, String.Format(lsReminderDefaultText, "%" + PortableMedium.nMediaLabel + "%", "%" + BackupJob.nComputerName + "%"));
            }
        }

        #endregion

        public override string ToString()
        {
            // Arguments follow the order of the dsToString placeholders.
            return String.Format(dsToString, DriveLetter, WriteSpeed, EjectAfterBackup, Verify, DriveDescription);
        }

        public override IEnumerable<KeyValuePair<string, string>> DisplayDestinationDetails()
        {
            // Pairs are yielded lazily in a fixed order; the last value is DriveDescription as
            // stored and can be null.
            yield return KeyValuePair.Create(dsDriveLetter, DriveLetter.ToString());
            yield return KeyValuePair.Create(dsWriteSpeed, WriteSpeed.ToString());
            yield return KeyValuePair.Create(dsEjectAfterBackup, EjectAfterBackup.ToString());
            yield return KeyValuePair.Create(dsVerify, Verify.ToString());
            yield return KeyValuePair.Create(dsDriveDescription, DriveDescription);
        }

        #region UI

        public override string UI_Name
        {
            get { return lsName; }
        }

        public override string UI_DescriptionLong
        {
            get { return lsDescriptionLong; }
        }

        public override string UI_DescriptionShort
        {
            get { return lsDescriptionShort; }
        }

        #endregion

        /// <summary>
        /// Test medium labelled "TEST" and marked rewritable and offsite; because IsWriteOnce is
        /// false, Prepare would accept it instead of returning false.
        /// </summary>
        public override GenericMedium CreateTestGenericMedium()
        {
            var om = new OpticalDisc("TEST");
            om.IsArchive = false;
            om.IsOffsite = true;
            om.IsOnsite = false;
            om.IsWriteOnce = false;
            return om;
        }

        /// <summary>
        /// Runtime operations for one OpticalDrive; "new" hides the base class's CActions. Every
        /// operation calls SetupBurner first, so the burner field is valid after that call.
        /// </summary>
        [Serializable]
        public new class CActions : DestinationActions
        {
            /// <summary>
            /// autorun.inf content naming BADisc.ico as the disc icon; CreateDiscIdFiles writes the
            /// icon under exactly that name so both land together on the disc.
            /// </summary>
            const string STR_Autorun = "[AutoRun]\r\nicon=BADisc.ico\r\n\r\n";
            private OpticalDrive dest;

            /// <summary>
            /// Null until SetupBurner runs; Prepare clears it after a successful burn, so the next
            /// operation builds a new burner from the current settings.
            /// </summary>
            protected UDFBurner burner;
            protected StringBuilder burnLog;

            /// <summary>
            /// Set at the end of DestinationCheck. That method declares locals with the same names,
            /// which is why it assigns these fields through "this.".
            /// </summary>
            protected MediumId insertedMediumId = MediumId.EmptyId();
            protected string insertedMediumLabel = String.Empty;

            internal CActions(OpticalDrive dest)
                : base(dest)
            {
                this.dest = dest;
            }

            #region Utility

            /// <summary>
            /// Creates the burner only when none exists, so settings changed afterwards are not
            /// seen until the field is cleared. Before handing over the debug log path, a log in
            /// TempPath larger than 500000 bytes is deleted; a failed delete is ignored and the
            /// same path is still used.
            /// </summary>
            protected void SetupBurner()
            {
                if (burner == null)
                {
                    burner = new UDFBurner();

                    burner.DriveLetter = dest.DriveLetter;
                    burner.MaxBurnSpeedKB = dest.WriteSpeed;
                    burner.BurnComponent = dest.burnComponent;

                    string primoLog = Path.Combine(BasicPreferences.GetInstance().TempPath, "primo.log");
                    {
                        FileInfo fi = new FileInfo(primoLog);
                        if ((fi.Exists) && (fi.Length > 500000))
                        {
                            try
                            {
                                fi.Delete();
                            }
                            catch
                            {
                            }
                        }
                    }
                    burner.DebugLogFile = primoLog;
                }
            }

            #endregion

            #region Prepare
            public override bool SupportsPrepare
            {
                get { return true; }
            }

            /// <summary>
            /// Creates 2 temporary files that must be added to the burn
            /// 1. An autorun.inf file that sets the icon of the disc
            /// 2. An icon of the disc. Although this property is still part of autorun.inf, it must have a file icon associated with it, as it will grab attributes from that file.
            /// </summary>
            /// <returns></returns>
            protected string[] CreateDiscIdFiles()
            {
                // An existing autorun.inf is removed first, because FileMode.OpenOrCreate does not
                // truncate and a longer leftover file would keep trailing bytes after the new
                // content.
                string ipath = Path.Combine(BasicPreferences.GetInstance().TemporaryWorkDirectory, "autorun.inf");
                if (File.Exists(ipath))
                    File.Delete(ipath);

                FileStream fs = new FileStream(ipath, FileMode.OpenOrCreate, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fs);
                sw.Write(STR_Autorun);
                // Closing the writer flushes the text before the stream is closed.
                sw.Close();
                fs.Close();

                string iconPath = Path.Combine(BasicPreferences.GetInstance().TemporaryWorkDirectory, "BADisc.ico");
                MediumIcons.SaveIcoFile(iconPath, MediumIcons.MediumIconType.Disc);

                // Returns the autorun path first and the icon path second; Prepare appends the
                // medium id file after them.
                return new string[] { ipath, iconPath };
            }

            /// <summary>
            /// Write-once discs are refused with false before anything is burned. The medium gets
            /// its new MediumId before the burn, so the object keeps that id even if the burn
            /// throws.
            /// </summary>
            public override bool Prepare(GenericMedium medium)
            {
                string[] lpFiles = { };
                var omedium = (OpticalDisc)medium;
                if (omedium.IsWriteOnce)
                    return false;

                SetupBurner();
                omedium.MediumId = MediumId.NewId();
                var lpTempfileMediumId = omedium.MediumId.SaveToTempFile();
                var discIdFiles = CreateDiscIdFiles();

                burner.VolumeLabel = omedium.Label;
                // Burn list layout: the two disc id files, then the medium id temp file last, e.g.
                // three entries in total.
                lpFiles = new string[discIdFiles.Length + 1];
                Array.Copy(discIdFiles, lpFiles, discIdFiles.Length);
                lpFiles[discIdFiles.Length] = lpTempfileMediumId;

                burner.BurnFileList = lpFiles;
                burner.Mode = BurnMode.Burn;

                try
                {
                    burner.Burn();
                }
                catch (Exception ex)
                {
                    // The failure is logged and then rethrown with its original stack, so callers
                    // still see the burner's exception.
                    LogError(WelmeVio.Logging.ErrorLevel.Error, BackupConditionEnum.SUCCESSFUL, ex);
                    throw;
                }
                finally
                {
                    // Runs on success and on failure: the burner contents are reset and all
                    // temporary files are deleted, ignoring any delete errors.
                    burner.ResetBurnContents();
                    foreach (string pathToDelete in lpFiles)
                        try { File.Delete(pathToDelete); }
                        catch { }
                }

                // Reached only when Burn did not throw; after a failure the existing burner is
                // kept.
                this.burner = null;
                return true;
            }
            #endregion

            #region Destination check
            public override bool SupportsDestinationCheck
            {
                get { return true; }
            }

            /// <summary>
            /// Progress is reported at 20 before probing and at 100 at the end. Conditions are
            /// tested in order: a missing drive or an empty drive each give an UltraCritical
            /// condition. Otherwise, medium checks run only when media management is on and the
            /// scheme is not manual. A prepared but different disc gives OPTICAL_WRONG_DISC, and a
            /// disc without an id file gives OPTICAL_UNRECOGNIZED_DISC, each at the severity set in
            /// MediaCheckOptions.
            /// </summary>
            public override DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
            {
                GenericMedium medium = checkArgs.Medium;
                DestinationCheckMode destinationCheckMode = checkArgs.CheckMode;
                UpdateProgressForPAN(20, lsCheckingDestination, destinationCheckMode);
                bool destinationExists, isMediumInserted, isMediumPrepared, isMediumCorrect;
                MediumId insertedMediumId;
                string insertedMediumLabel;
                bool destinationIsReady = PortableMediumReadyCheck(medium, out destinationExists, out isMediumInserted, out isMediumPrepared, out isMediumCorrect, out insertedMediumId, out insertedMediumLabel);
                DestinationCheckSection dcs = new DestinationCheckSection();
                dcs.Status = BackupReportStatus.Success;
                if (!destinationExists)
                {
                    dcs.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.OPTICAL_CANNOT_FIND_DRIVE_OR_ACCESS_DENIED, string.Empty, GetType().Name));
                }
                else if (!isMediumInserted)
                {
                    dcs.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.OPTICAL_NO_DISK_IN_DRIVE, string.Empty, GetType().Name));
                }
                else if ((dest.MediaCheckOptions.ManageMedia) && (!(dest.BackupScheme is ManualBackupScheme)))
                {
                    if (isMediumPrepared)
                    {
                        if (!isMediumCorrect)
                        {
                            dcs.AddCondition(new BackupCondition(dest.MediaCheckOptions.SeverityForWrongMedia, BackupConditionEnum.OPTICAL_WRONG_DISC, string.Empty, Category, true));
                        }
                    }
                    else
                    {
                        dcs.AddCondition(new BackupCondition(dest.MediaCheckOptions.SeverityForUnrecognizedMedia, BackupConditionEnum.OPTICAL_UNRECOGNIZED_DISC, string.Empty, Category));
                    }
                }
                // Path.GetPathRoot of "F:\" is "F:\", so the description names the drive root.
                string desc = string.Format(lsDestinationCheckDescription, insertedMediumLabel, Path.GetPathRoot(dest.DestinationPath));
                // The description is filed as unsuccessful once the added conditions have lowered
                // the status to minor warnings or worse.
                if (dcs.Status >= BackupReportStatus.MinorWarnings)
                {
                    dcs.AddUnsuccessful(desc);
                }
                else
                {
                    dcs.AddSuccessful(desc);
                }
                // The probed id and label are kept on the actions object for later steps.
                this.insertedMediumId = insertedMediumId;
                this.insertedMediumLabel = insertedMediumLabel;
                UpdateProgressForPAN(100, lsCompleted, destinationCheckMode);
                return dcs;
            }
            #endregion

            #region Eject

            public override bool SupportsEject
            {
                get { return true; }
            }
            /// <summary>
            /// Ejects the medium in the drive.
            /// </summary>
            public override bool Eject(GenericMedium medium)
            {
                SetupBurner();
                burner.Eject();
                return true;
            }

            #endregion

            #region Remote Check
            public override bool SupportsPortableMediumReadyCheck
            {
                get { return true; }
            }

            /// <summary>
            /// Checks if the medium is inserted and if we don't have a wrong medium inserted (all this if medium management is ON)
            /// Here we also obtain the insertedMediumId.
            /// </summary>
            public override bool PortableMediumReadyCheck(GenericMedium medium, out bool destinationExists, out bool isMediumInserted, out bool isMediumPrepared, out bool isMediumCorrect, out MediumId insertedMediumId, out string insertedMediumLabel)
            {
                SetupBurner();
                destinationExists = isMediumInserted = isMediumPrepared = isMediumCorrect = false;
                insertedMediumId = MediumId.EmptyId();
                insertedMediumLabel = String.Empty;
                var omedium = (OpticalDisc)medium;
                try
                {
                    destinationExists = true;
                    insertedMediumId = MediumId.EmptyId();
                    insertedMediumLabel = String.Empty;

                    if (!burner.IsDiscInserted()) // if the drive is empty, refresh the cache once
                    {
                        try
                        {
                            burner.Refresh();
                            Thread.Sleep(3000);
                        }
                        catch
                        {
                        }
                    }

                    if (burner.IsDiscInserted())
                    {
                        isMediumInserted = true;

                        // A disc counts as prepared only when it carries a medium id file at the
                        // drive root.
                        if (MediumId.ContainsMediumIdFile(dest.DestinationPath))
                        {
                            isMediumPrepared = true;
                            insertedMediumId = MediumId.LoadFromDirectory(dest.DestinationPath);
                            // An expected medium with an empty id accepts any prepared disc, e.g.
                            // a medium record that has never been assigned an id.
                            if ((insertedMediumId.Equals(omedium.MediumId)) || (omedium.MediumId.IsEmpty()))
                            {
                                isMediumCorrect = true;
                            }
                            else
                            {
                                isMediumCorrect = false;
                            }
                        }
                        else
                        {
                            isMediumPrepared = false;
                        }

                        try
                        {
                            // A failure to read the volume label leaves the label empty instead of
                            // failing the whole check.
                            insertedMediumLabel = Drive.GetDriveLabel(dest.DriveLetter);
                        }
                        catch
                        {
                            insertedMediumLabel = String.Empty;
                        }
                    }
                }
                catch (WelmeVio.Burner.NoDriveException)
                {
                    destinationExists = false;
                }
                // With ManageMedia off, a drive holding any disc is ready; with it on, the disc
                // must also have matched, e.g. an unprepared disc then returns false.
                return ((destinationExists) && (isMediumInserted) && (!dest.MediaCheckOptions.ManageMedia || isMediumCorrect));
            }
            #endregion

            /// <summary>
            /// Dismounts the optical drive and waits for the volume be actually dismounted
            /// </summary>
            public bool Dismount(string filenameToTest)
            {
                SetupBurner();

                burner.Dismount();
                Thread.Sleep(500);
                burner.Refresh();
                Thread.Sleep(500);
                for (int i = 0; i < 15; i++)
                {
                    var fi = new FileInfo(filenameToTest);
                    if (fi.Exists)
                        return true;
                    Thread.Sleep(166);
                    burner.Dismount();
                    Thread.Sleep(166);
                    burner.Refresh();
                }

                burner.Eject();
                burner.Inject();

                // Refresh errors are ignored while waiting for the reinserted disc to be detected.
                for (int i = 0; i < 20; i++)
                {
                    if (burner.IsDiscInserted())
                        break;

                    Thread.Sleep(1000);
                    try
                    {
                        burner.Refresh();
                    }
                    catch
                    {
                    }
                }

                for (int i = 0; i < 60; i++)
                {
                    var fi = new FileInfo(filenameToTest);
                    if (fi.Exists)
                        return true;
                    Thread.Sleep(500);
                }

                return false;
            }
        }
    }
}
