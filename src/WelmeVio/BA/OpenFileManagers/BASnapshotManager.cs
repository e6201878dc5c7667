/*
 * Takes and releases a volume snapshot of the selected local drives through a native library, and
 * records the outcome in a SnapshotSection report. TakeSnapshot joins the drive list and creates a
 * fresh report. It then checks the licence and that the snapshot driver file exists, and passes
 * any non-empty drive list to TrySnapshot, which retries the native call with changed arguments.
 * The snapped and driveLetters fields are shared with EndSnapshot, so EndSnapshot must follow
 * TakeSnapshot on the same instance, and it does nothing while no snapshot is held.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using WelmeVio.Core;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Licensing;
using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Globalization;

namespace WelmeVio.BA.OpenFileManagers
{
    [SettingContext("Dynamic text used by the Advanced Open Files addon, eg. error messages", "")]
    [Serializable]
    public class BASnapshotManager
    {
        [LocalizedSetting]
        private static String lsNoSnapshotRequired = "No local drives were selected to back up - no snapshot required.";
        [LocalizedSetting]
        private static String lsNotInstalled = "The PrineRex Snapshot Manager is not installed.";
        /// <summary>
        /// Expects exactly two placeholders, which TrySnapshot fills with the native result code
        /// and BSMErrorLocation; for example, result 5 at location 2 gives "Error 5 at location
        /// 2.".
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(2, new String[] { })]
        private static String lsErrorInfo = "Error {0} at location {1}.";

        /// <summary>
        /// Takes an argv-style array whose first element is the program name; TrySnapshot and
        /// EndSnapshot treat 0 as success and compare any other result against SNAPMAN_ERROR
        /// values.
        /// </summary>
        [DllImport("BALib")]
        private static extern int BSM(int argc, String[] arguments);
        [DllImport("BALib")]
        private static extern string BSMLog();
        [DllImport("BALib")]
        private static extern int BSMErrorNumber();
        [DllImport("BALib")]
        private static extern int BSMErrorLocation();


        /// <summary>
        /// Resolved against Environment.SystemDirectory; whether this file exists is the only test
        /// IsInstalled makes.
        /// </summary>
        private const String snapDriverFile = @"drivers\VSNAP.sys";
        private BackupReporting.SnapshotSection report;
        /// <summary>
        /// True while a snapshot taken by this instance has not been released; only a successful
        /// release in EndSnapshot clears it.
        /// </summary>
        private bool snapped;
        /// <summary>
        /// All requested drive strings joined with no separator, for example {"C","D"} becomes
        /// "CD", which is appended after /S: or /U: in each native argument string.
        /// </summary>
        private String driveLetters;

        public BASnapshotManager()
        {
            report = null;
        }

        public BackupReporting.SnapshotSection Report
        {
            get
            {
                return report;
            }
        }

        /// <summary>
        /// Runs once before any static member is used, so the attributed ls* fields go through
        /// LocalizedSettings.Load before any message is built from them.
        /// </summary>
        static BASnapshotManager()
        {
            LocalizedSettings.Load(typeof(BASnapshotManager));
        }

        public static bool IsInstalled()
        {
            return System.IO.File.Exists(Path.Combine(Environment.SystemDirectory, snapDriverFile));
        }

        /// <summary>
        /// Calls the native command at most three times. A result of 0 ends with success, and a
        /// reboot-required result ends the loop at once with a condition. Other failures switch to
        /// the /T 0 0 0 argument set, and only the third failure adds a timeout, access-denied or
        /// general condition. report must already be set, which TakeSnapshot does before calling
        /// this.
        /// </summary>
        private bool TrySnapshot(ref String log)
        {
            int snapshotAttemptNumber = 0;

            // we have to go in a loop as we could be trying two different methods of snapshotting
            bool loop = true;
            // this is our main variable used to determine if the backup worked
            bool success = false;

            String argumentString = "snapcmd.exe ysnrtpi /T 3000 20000 0 /S:" + driveLetters;

            while (loop)
            {
                snapshotAttemptNumber++;

                System.Console.WriteLine("Starting snapshot with arguments: " + argumentString);
                // Split on single spaces to build argv, so drive strings must contain no spaces.
                String[] arguments = argumentString.Split(' ');
                int result = BASnapshotManager.BSM(arguments.Length, arguments);
                if (result == 0)
                {
                    loop = false;
                    success = true;
                }
                else
                {
                    int bsmErrorLocation = BSMErrorLocation();
                    String conditionDescription = String.Format(lsErrorInfo, result, bsmErrorLocation);

                    if (result == (int)SNAPMAN_ERROR.ERROR_SNAP_REBOOT_REQUIRED)
                    {
                        report.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, WelmeVio.BA.BackupReporting.BackupConditionEnum.BSM_REBOOT_REQUIRED, conditionDescription, GetType().ToString()));

                        loop = false;
                        success = false;
                    }

                    // An in-progress result on the first attempt means a snapshot already exists.
                    // snapped is forced true so that EndSnapshot really releases it, and the loop
                    // then retries with unchanged arguments.
                    if (result == (int)SNAPMAN_ERROR.ERROR_SNAP_BACKUP_IN_PROGRESS && snapshotAttemptNumber == 1)
                    {
                        snapped = true;
                        this.EndSnapshot();
                    }
                    else
                    {
                        // Reached on failed attempts; for example, a failed attempt 1 sets the /T
                        // 0 0 0 arguments for attempt 2, while a failed attempt 3 takes the else
                        // branch and stops.
                        if (snapshotAttemptNumber < 3)
                        {
                            // just in case, we turn off all persistent snapshots that might be blocked from deleting
                            argumentString = "snapcmd.exe ysnrtpi /T 0 0 0 /S:" + driveLetters;
                        }
                        else
                        {
                            if ((bsmErrorLocation == (int)SNAPMAN_LOCATION.LOCATION_WAIT_FOR_SNAPSHOT_APPLICATION
                                    || bsmErrorLocation == (int)SNAPMAN_LOCATION.LOCATION_WAIT_FOR_SNAPSHOT_CREATION)
                                    && result == (int)SNAPMAN_ERROR.ERROR_SNAP_BACKUP_IN_PROGRESS)
                            {
                                report.AddCondition( new BackupCondition(BackupConditionSeverity.MajorWarning, WelmeVio.BA.BackupReporting.BackupConditionEnum.BSM_TIMEOUT, conditionDescription, GetType().ToString()));
                            }
                            else if (result == (int)SNAPMAN_ERROR.ERROR_SNAP_ACCESS_DENIED)
                            {
                                report.AddCondition( new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.BSM_ACCESS_DENIED, conditionDescription, GetType().ToString()));
                            }
                            else
                            {
                                report.AddCondition( new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.BSM_GENERAL_ERROR, conditionDescription, GetType().ToString()));
                            }


                            loop = false;
                            success = false;
                        }
                    }
                }
            }

            // Fetched once after the loop whatever the outcome, so the caller's report gets the
            // native log even on failure.
            log = BASnapshotManager.BSMLog();

            return success;
        }

        /// <summary>
        /// Replaces report on every call, so Report reflects only the latest attempt. The licence
        /// and installation checks run first and return false with MajorWarnings without touching
        /// snapped. An empty drive array counts as success with status Skipped and also leaves
        /// snapped unchanged.
        /// </summary>
        public bool TakeSnapshot(String[] drives)
        {
            driveLetters = String.Join("", drives);

            report = new SnapshotSection();

            if( !BALicenseManager.GetInstance().HasCapability(true, BACapabilities.OpenFiles) )
            {
                BackupConditionEnum mainCondition = BackupEngine.AdjustConditionForAlternateEdition(BackupConditionEnum.LICENSE_MISSING_OPEN_FILES, BackupConditionEnum.LICENSE_NOT_AVAILABLE_OPEN_FILES, BACapabilities.OpenFiles);
                report.Log = BackupConditionData.GetDescription(mainCondition, String.Empty);
                report.Status = BackupReportStatus.MajorWarnings;

                report.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, mainCondition,
                    String.Empty, GetType().ToString()));

                return false;
            }

            if (!IsInstalled())
            {
                report.Log = lsNotInstalled;
                report.Status = BackupReportStatus.MajorWarnings;

                report.AddCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.BSM_NOT_INSTALLED,
                    String.Empty, GetType().ToString()));

                return false;
            }

            bool success;
            if (drives.Length == 0)
            {
                report.Log = lsNoSnapshotRequired;
                success = true;
                report.Status = BackupReportStatus.Skipped;
            }
            else
            {
                String log = String.Empty;
                success = TrySnapshot(ref log);
                report.Log = log;
                if (success)
                {
                    report.Status = BackupReportStatus.Success;
                }
                else
                {
                    report.Status = BackupReportStatus.MajorWarnings;
                }
                // EndSnapshot releases only when this is true.
                snapped = success;
            }

            return success;
        }

        /// <summary>
        /// Returns true without a native call when nothing is held. Otherwise it sends the /U:
        /// release for the same driveLetters up to three times and clears snapped only on a 0
        /// result, so a failed release leaves snapped true for a later call.
        /// </summary>
        public bool EndSnapshot()
        {
            if ( !snapped )
                return true;

            String argumentString = "snapcmd.exe ysnrtpi /U:" + driveLetters;
            int snapshotAttemptNumber = 0;
            bool loop = true;
            bool success = false;
            while (loop)
            {
                snapshotAttemptNumber++;

                System.Console.WriteLine("Starting snapshot with arguments: " + argumentString);
                String[] arguments = argumentString.Split(' ');
                int result = BASnapshotManager.BSM(arguments.Length, arguments);

                if (result == 0)
                {
                    loop = false;
                    success = true;
                    snapped = false;
                }
                else if (snapshotAttemptNumber > 2)
                {
                    loop = false;
                    success = false;
                }
            }

            return success;
        }
    }
}
