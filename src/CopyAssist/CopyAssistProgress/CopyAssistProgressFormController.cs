/*
 * Runs a folder copy as a tree of progress activities: it checks or creates the destination
 * folder, then hands every source path to a TreeReplicator and records how each volume ends.
 * SetupParameters has to run first, because it builds the instructions that the UseVSS setter, the
 * Activities tree and StepCopy all read. DoActivities then runs the destination check and the copy
 * in that order, and a failed check turns the copy pass into one that only marks each volume
 * skipped. Replicator callbacks and caught exceptions feed two text buffers and the error and
 * warning counters, while every status is folded into one overall status that ends the root
 * activity.
 */
using CopyAssist.Properties;
using WelmeVio.Activities;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.VSSInterop;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using Path = WelmeVio.Traverser.Path;
using FileInfo = WelmeVio.Traverser.FileInfo;
using FileSelections = WelmeVio.BA.BackupSelections.FileSelections;

namespace CopyAssist.CopyAssistProgress
{
    public class CopyAssistProgressFormController
    {
        /// <summary>
        /// The number in each verification attribute matches the count of placeholders in the
        /// string below it, for example 1 here for {0} and 3 for the exception line further down.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsCopyDrive = "Copy {0}";

        [LocalizedSetting]
        private static string lsDestinationCheck = "Destination check";

        [LocalizedSetting]
        [LocalizedSettingVerification(3)]
        private static string lsLogException3 = "Activity {0} reported an error {1}. Details: {2}";

        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsLogError2 = "Error copying {0}. Details: {1}.";

        /// <summary>
        /// Prints the code as eight upper-case hex digits, so 5 becomes 0x00000005, followed by the
        /// system text for that code.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsLogError_SystemDetails2 = "Error: [0x{0:X08}] {1}";

        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsLogEvent2 = "{0} {1}";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsRootItemText1 = "Copy to {0}";

        /// <summary>
        /// Built into a warning when a shadow copy cannot be made; {1} is filled with the
        /// application name from Resources.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsVSSFailed2 = "(VSS code 0x{0:X08}) {1} will not be able to copy locked files.";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsSkippingReparsePoint1 = "Skipping reparse point: ({0})";

        static CopyAssistProgressFormController()
        {
            // Loads the localized settings for this type once, before any instance reads the
            // static strings above.
            LocalizedSettings.Load(typeof(CopyAssistProgressFormController));
        }

        /// <summary>
        /// Set only by the snapshot-failure handler in StepCopy, where it makes the do-while loop
        /// run the whole copy pass again with VSS turned off.
        /// </summary>
        private bool repeatFailedReplication;

        /// <summary>
        /// Passed to the replicator as its error limit, which is the largest int value.
        /// </summary>
        private readonly static int MaxError = Int32.MaxValue;

        /// <summary>
        /// Holds the last value given to the UseVSS setter, which the replicator Options read on
        /// each pass.
        /// </summary>
        private bool useVSS = false;
        /// <summary>
        /// With copyFullPath false, StepCopy queues one replicator task per source entry of a
        /// volume rather than one task for the whole volume.
        /// </summary>
        private bool copyFullPath = false;
        private bool overwrite = false;
        /// <summary>
        /// overwrite, updateOnly, alwaysCopy and deleteFiles are set together by SetupParameters
        /// from the chosen OverwritingOptions and go straight into the replicator Options.
        /// </summary>
        private bool updateOnly = false;
        private bool alwaysCopy = false;
        private bool deleteFiles = false;
        private bool takeOwnership = false;
        private bool warnAboutSkippingReparsePoints = true;
        private bool enableVSS = true;
        /// <summary>
        /// restoreNTFSStreams feeds UseBackupWrite, and restoreFileAttributes feeds both
        /// CopyAttributes and CopyTimeStamps.
        /// </summary>
        private bool restoreNTFSStreams = true;
        private bool restoreFileAttributes = true;

        private WelmeVio.Traverser.Path destinationFolder = Path.Empty;
        private FileSelections fileSelections = new FileSelections();
        /// <summary>
        /// Built on first access to Activities and reused afterwards, so the volumes it lists are
        /// those of the instructions present at that first access.
        /// </summary>
        private ActivityCollection root;
        private CopyAssistInstructions instructions;
        private CopyAssistProgress progress = new CopyAssistProgress();
        /// <summary>
        /// Running worst status: each step replaces it only when its own status compares greater,
        /// and DoActivities ends the root activity with it.
        /// </summary>
        private ActivityStatus overallActivityStatus = ActivityStatus.NotStarted;
        /// <summary>
        /// exceptions receives the lines from LogException and logsb the replicator log and error
        /// lines; ReplicatorLog joins them with exceptions first.
        /// </summary>
        private StringBuilder exceptions = new StringBuilder();
        private StringBuilder logsb = new StringBuilder();

        private bool verboseOutput = false;
        /// <summary>
        /// StepCopy resets errorCount once, before its retry loop, so errors from a pass that
        /// failed on a snapshot still count after the retry; warningCount is changed here only by
        /// increments.
        /// </summary>
        private uint errorCount = 0;
        private uint warningCount = 0;

        public CopyAssistProgressFormController()
        {
        }

        public uint ErrorCount
        {
            get { return this.errorCount; }
            set { this.errorCount = value; }
        }

        public uint WarningCount
        {
            get { return this.warningCount; }
            set { this.warningCount = value; }
        }

        public bool UseVSS
        {
            get { return useVSS; }
            // Every set replaces the open-file settings, choosing the VSS manager or none from the
            // value and always a copy backup type; it writes into instructions, so it throws a
            // NullReferenceException if used before SetupParameters.
            set
            {
                useVSS = value;

                instructions.OpenFileSettings = new OpenFileSettings();
                instructions.OpenFileSettings.OFM = useVSS ? OpenFileManagerType.VSS : OpenFileManagerType.None;
                instructions.OpenFileSettings.VssBackupType = VssBackupType.VSS_BT_COPY;

                // Fresh VSS selections are attached only when turning VSS on; turning it off
                // leaves any earlier selections in place.
                if (useVSS)
                {
                    instructions.VssSelections = new VssSelections();
                }
            }
        }

        public CopyAssistProgress Progress
        {
            get { return progress; }
        }

        public ActivityCollection Activities
        {
            // The first read builds the destination check under the key "-1" and then one atomic
            // activity per source volume, keyed by its logical path; DoActivities and StepCopy
            // look activities up by these same keys, so a volume "D:" is found under "D:" and
            // titled "Copy D:".
            get
            {
                if (root == null)
                {
                    root = new ActivityCollection("root", string.Format(lsRootItemText1, destinationFolder.LogicalPath));

                    root.AddActivityAtomic("-1", lsDestinationCheck);

                    foreach (var kv in instructions.SourcePaths)
                    {
                        var path = kv.Key;
                        root.AddActivityAtomic(path.LogicalPath, string.Format(lsCopyDrive, path.LogicalPath));
                    }
                }

                return root;
            }
        }

        /// <summary>
        /// Error and warning lines raised as exceptions come first, followed by the replicator's
        /// own log and per-file error lines.
        /// </summary>
        public string ReplicatorLog { get { return string.Format("{0}{1}", exceptions, logsb); } }

        /// <summary>
        /// Children of a collection are skipped before the collection itself; an activity that has
        /// already ended keeps its status.
        /// </summary>
        private void SkipActivity(Activity act)
        {
            if (act is ActivityCollection)
            {
                var actc = (act as ActivityCollection);
                for (int i = 0; i < actc.NumSubActivities; i++)
                {
                    SkipActivity(actc[i]);
                }
            }
            if (!act.HasEnded)
                act.End(ActivityStatus.Skipped);
        }

        /// <summary>
        /// Returns true when the destination folder exists after the attempt: a creation failure is
        /// logged as an error, but the final status depends only on the existence check at the end.
        /// </summary>
        private bool StepDestinationCheck(Activity activity)
        {
            ActivityStatus state = ActivityStatus.NotStarted;

            activity.Start();

            try
            {
                // When the folder already exists nothing is created and state stays NotStarted
                // until the check below.
                if (!Directory.Exists(destinationFolder.LogicalPath))
                {
                    Directory.CreateDirectory(destinationFolder.LogicalPath);
                    state = ActivityStatus.Success;
                }
            }
            catch (Exception e)
            {
                LogException(ErrorLevel.Error, BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE, e, lsDestinationCheck);
                state = ActivityStatus.Error;
            }

            // This re-check overrides whatever the try block set, so a logged exception still ends
            // as Success if the folder is present afterwards.
            if (!Directory.Exists(destinationFolder.LogicalPath))
            {
                state = ActivityStatus.Error;
            }
            else
            {
                state = ActivityStatus.Success;
            }

            activity.End(state);
            // Raises the overall status only when this step is worse than everything before it.
            if (state > overallActivityStatus) { overallActivityStatus = state; }

            // True when state compares no greater than Success; DoActivities negates this to
            // decide whether StepCopy skips.
            return (state <= ActivityStatus.Success);
        }

        /// <summary>
        /// Must run before Activities, DoActivities or UseVSS are used, because it creates the
        /// instructions all of them read.
        /// </summary>
        public void SetupParameters(FileSelections selections, WelmeVio.Traverser.Path destinationFolder, bool verbose, OverwritingOptions overwritingOptions, bool takeOwnership, bool warnAboutSkippingReparsePoints, bool enableVSS)
        {
            // AddNewFilesOnly clears all four flags, AddNewCopyUpdatedFilesOnly sets only
            // overwrite and updateOnly, and Mirror sets all but updateOnly; any other value leaves
            // the flags as they were.
            switch (overwritingOptions)
            {
                case OverwritingOptions.AddNewFilesOnly:
                    this.overwrite = false;
                    this.updateOnly = false;
                    this.alwaysCopy = false;
                    this.deleteFiles = false;
                    break;

                case OverwritingOptions.AddNewCopyUpdatedFilesOnly:
                    this.overwrite = true;
                    this.updateOnly = true;
                    this.alwaysCopy = false;
                    this.deleteFiles = false;
                    break;

                case OverwritingOptions.Mirror:
                    this.overwrite = true;
                    this.updateOnly = false;
                    this.alwaysCopy = true;
                    this.deleteFiles = true;
                    break;
            }

            this.warnAboutSkippingReparsePoints = warnAboutSkippingReparsePoints;

            this.fileSelections = selections;
            this.destinationFolder = destinationFolder;
            this.takeOwnership = takeOwnership;

            // Has to come before the UseVSS assignment below, because the setter writes open-file
            // settings into these instructions.
            this.instructions = new CopyAssistInstructions(this.destinationFolder, this.fileSelections, this.copyFullPath);

            this.verboseOutput = verbose;

            this.enableVSS = enableVSS;
            // Set through the property so the open-file settings and VSS selections are rebuilt
            // for the new instructions.
            UseVSS = enableVSS;
        }

        public void DoActivities()
        {
            // Only the overall status is reset; activities built by an earlier run are reused as
            // they are.
            this.overallActivityStatus = ActivityStatus.NotStarted;
            this.Activities.Start();

            // StepDestinationCheck returns true on success, so the negation passed below asks
            // StepCopy to skip only when the check failed.
            var skipCopy = StepDestinationCheck(Activities["-1"]);

            StepCopy(Activities, !skipCopy);

            Activities.End(overallActivityStatus);
        }

        /// <summary>
        /// Either marks every volume skipped, or builds one replicator, queues every source with
        /// its callbacks, runs it, maps fatal exceptions to logged conditions and detaches
        /// everything; the loop repeats only when a snapshot failure switched VSS off.
        /// </summary>
        private void StepCopy(ActivityCollection activities, bool skip)
        {
            ErrorCount = 0; // reset max errors

            do
            {
                repeatFailedReplication = false;

                // Overwritten for each queued volume, so the catch blocks below label any
                // exception with the text of the last volume queued.
                string activityText = string.Empty;

                if (skip)
                {
                    foreach (var kv in instructions.SourcePaths)
                    {
                        var volume = kv.Key;

                        var act = activities[volume.LogicalPath];
                        SkipActivity(act);
                    }
                }
                else
                {
                    // Options are rebuilt on each pass and read UseVSS through the property, so
                    // the pass after a snapshot failure copies without VSS.
                    var options = new Options
                    {
                        Selections = fileSelections,
                        UseVSS = UseVSS,
                        OverWrite = overwrite,
                        UpdateOnly = updateOnly,
                        AlwaysCopy = alwaysCopy,
                        DeleteFiles = deleteFiles,
                        Verbose = verboseOutput,
                        MaxErrors = MaxError,
                        CreateDestinationParents = true,
                        UseBackupStreams = true,
                        CopyAttributes = restoreFileAttributes,
                        CopyTimeStamps = restoreFileAttributes,
                        UseBackupWrite = this.restoreNTFSStreams,
                        TakeOwnership = takeOwnership
                    };

                    var replicator = new TreeReplicator(options);
                    // The progress object can cancel the replicator only while this pass runs;
                    // registration, CancelEnabled and all event handlers are undone after
                    // Replicate.
                    replicator.RegisterCanceller(progress);
                    progress.CancelEnabled = true;

                    replicator.FileCopied += progress.UpdateFileCopied;
                    replicator.FileNotCopied += progress.UpdateFileNotCopied;
                    replicator.BytesCopiedCurrentFile += progress.UpdateBytesCopiedCurrentFile;

                    replicator.ErrorEntry += LogErrorMessage;
                    replicator.LogEntry += LogReplicatorMessage;

                    foreach (var kv in instructions.SourcePaths)
                    {
                        var volume = kv.Key;
                        // Local to one volume and captured by its delegates, so it gathers the
                        // worst outcome across all sources of that volume.
                        var activityStatus = ActivityStatus.NotStarted;

                        activityText = string.Format(lsCopyDrive, volume.LogicalPath);

                        var activity = activities[volume.LogicalPath];

                        TreeReplicator.TaskStartHandler taskStart = delegate ()
                        {
                            progress.StartVolume(activity, volume.LogicalPath);
                        };

                        TreeReplicator.FileHandler fileHandler = delegate (Path path)
                        {
                            // Reports each file path and, once the user has cancelled, marks this
                            // volume's activity as cancelled.
                            progress.Progress(activity, path.LogicalPath);
                            if (progress.Cancelled)
                                progress.Cancel(activity);
                        };

                        TreeReplicator.TaskEndHandler taskEnd = delegate (TreeReplicator.TaskOutcome outcome)
                        {
                            // Ends the activity on every source outcome with the worst status so
                            // far, raises the overall status, and finishes the volume's progress
                            // only when the user has not cancelled.
                            ActivityStatus outcomeStatus = taskOutcome2ActivityStatus(outcome);
                            if (outcomeStatus > activityStatus) { activityStatus = outcomeStatus; }
                            activity.End(activityStatus);
                            if (activityStatus > overallActivityStatus) { overallActivityStatus = activityStatus; }
                            if (!progress.Cancelled)
                            {
                                progress.Finish(activity);
                            }
                        };

                        TreeReplicator.TaskEndHandler taskEndProxy = delegate (TreeReplicator.TaskOutcome outcome)
                        {
                            // Runs the plain end handler first, then ends the activity again with
                            // the status that handler left.
                            taskEnd.Invoke(outcome);

                            // ensure activity end time is set.
                            activity.End(activityStatus);
                        };

                        if (this.copyFullPath)
                        {
                            Path destinationPath = instructions.GetDestinationPath(volume);
                            Maybe<Path> mlinkDestPath = instructions.GetLinkDestPath(volume);

                            replicator.Add(volume, destinationPath, mlinkDestPath, fileHandler, taskStart, taskEndProxy);
                        }
                        else
                        {
                            // Counting down: with three sources the counter reaches 2, 1 and then
                            // 0, so only the third source gets taskEndProxy.
                            int numSubActivities = kv.Value.Count;

                            foreach (var src in kv.Value)
                            {
                                Path destinationPath = instructions.GetDestinationPath(src);
                                Maybe<Path> mlinkDestPath = instructions.GetLinkDestPath(src);

                                // only the last source uses the proxy, all the rest use the plain end handler.
                                numSubActivities--;
                                TreeReplicator.TaskEndHandler endHandlerToUse = numSubActivities == 0 ? taskEndProxy : taskEnd;

                                replicator.Add(src, destinationPath, mlinkDestPath, fileHandler, taskStart, endHandlerToUse);
                            }
                        }
                    }

                    try
                    {
                        // Runs every queued task; the exceptions caught below each map one
                        // replicator failure to a backup condition and are logged as errors under
                        // activityText before the pass continues to the cleanup.
                        replicator.Replicate(true);
                    }
                    catch (TreeReplicator.TouchDestinationException e)
                    {
                        BackupConditionEnum backupCondition = BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE;
                        LogException(ErrorLevel.Error, backupCondition, e, activityText);
                    }
                    catch (TreeReplicator.DiskFullException e)
                    {
                        BackupConditionEnum backupCondition = BackupConditionEnum.BACKUP_INSUFFICIENT_SPACE;
                        LogException(ErrorLevel.Error, backupCondition, e, activityText);
                    }
                    catch (TreeReplicator.DeviceNotExistException e)
                    {
                        BackupConditionEnum backupCondition = BackupConditionEnum.BACKUP_LOCATION_UNAVAILABLE;
                        LogException(ErrorLevel.Error, backupCondition, e, activityText);
                    }
                    catch (TreeReplicator.PrivilegeNotHeldException e)
                    {
                        BackupConditionEnum backupCondition = BackupConditionEnum.BACKUP_FILE_ACCESS_DENIED;
                        LogException(ErrorLevel.Error, backupCondition, e, activityText);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        BackupConditionEnum backupCondition = BackupConditionEnum.BACKUP_FILE_ACCESS_DENIED;
                        LogException(ErrorLevel.Error, backupCondition, e, activityText);
                    }
                    catch (TreeReplicator.InvalidHandleException e)
                    {
                        BackupConditionEnum backupCondition = BackupConditionEnum.INVALID_HANDLE;
                        LogException(ErrorLevel.Error, backupCondition, e, activityText);
                    }
                    catch (TreeReplicator.BadNetpathException e)
                    {
                        BackupConditionEnum backupCondition = BackupConditionEnum.BAD_NETPATH;
                        LogException(ErrorLevel.Error, backupCondition, e, activityText);
                    }
                    catch (TreeReplicator.NetnameDeletedException e)
                    {
                        BackupConditionEnum backupCondition = BackupConditionEnum.NETNAME_DELETED;
                        LogException(ErrorLevel.Error, backupCondition, e, activityText);
                    }
                    catch (TreeReplicator.NetworkAccessDeniedException e)
                    {
                        BackupConditionEnum backupCondition = BackupConditionEnum.NETWORK_ACCESS_DENIED;
                        LogException(ErrorLevel.Error, backupCondition, e, activityText);
                    }
                    catch (TreeReplicator.TooManyErrorsException e)
                    {
                        BackupConditionEnum backupCondition = BackupConditionEnum.TOO_MANY_ERRORS;
                        LogException(ErrorLevel.Error, backupCondition, e, activityText);
                    }
                    catch (TreeReplicator.CrcException e)
                    {
                        BackupConditionEnum backupCondition = BackupConditionEnum.BACKUP_CRC_ERROR;
                        LogException(ErrorLevel.Error, backupCondition, e, activityText);
                    }
                    catch (WelmeVio.VSSInterop.SnapshotException e)
                    {
                        BackupConditionEnum backupCondition = BackupConditionEnum.VSS_MISSING_SNAPSHOT;
                        // A snapshot failure is logged as a warning instead, with the VSS code in
                        // hex and the application name in the message.
                        var ne = new Exception(string.Format(lsVSSFailed2, e.ErrorCode, Resources.AppName));
                        LogException(ErrorLevel.Warning, backupCondition, ne, activityText);

                        // Turning VSS off through the setter switches the open-file manager to
                        // none, and the repeat flag makes the loop run the copy again with a new
                        // replicator.
                        this.UseVSS = false;
                        this.repeatFailedReplication = true;
                    }

                    // A fatal error above stops the replicator before the volume it was copying
                    // and those after it end; they end here as errors, so the copy does not end
                    // as a success. A cancel or a retry without shadow copies leaves them as they are.
                    if (!progress.Cancelled && !this.repeatFailedReplication)
                    {
                        foreach (var kv in instructions.SourcePaths)
                        {
                            var act = activities[kv.Key.LogicalPath];
                            if (act.HasEnded) { continue; }
                            act.End(ActivityStatus.Error);
                            if (ActivityStatus.Error > overallActivityStatus) { overallActivityStatus = ActivityStatus.Error; }
                        }
                    }

                    // This cleanup also runs before a retry, so the next pass's replicator starts
                    // with the progress object free and no handlers left on the old one.
                    progress.CancelEnabled = false;
                    replicator.UnregisterCanceller(progress);

                    replicator.FileCopied -= progress.UpdateFileCopied;
                    replicator.FileNotCopied -= progress.UpdateFileNotCopied;
                    replicator.BytesCopiedCurrentFile -= progress.UpdateBytesCopiedCurrentFile;

                    replicator.ErrorEntry -= LogErrorMessage;
                    replicator.LogEntry -= LogReplicatorMessage;
                }
            } while (this.repeatFailedReplication);

        }

        private static ActivityStatus taskOutcome2ActivityStatus(TreeReplicator.TaskOutcome outcome)
        {
            // Both warning levels become Warning; an outcome not listed yields the zero value of
            // ActivityStatus.
            switch (outcome)
            {
                case TreeReplicator.TaskOutcome.Succeeded:
                    return ActivityStatus.Success;
                case TreeReplicator.TaskOutcome.Failed:
                    return ActivityStatus.Error;
                case TreeReplicator.TaskOutcome.MinorWarnings:
                    return ActivityStatus.Warning;
                case TreeReplicator.TaskOutcome.MajorWarnings:
                    return ActivityStatus.Warning;
                case TreeReplicator.TaskOutcome.Cancelled:
                    return ActivityStatus.Cancelled;
                default:
                    return default(ActivityStatus);
            }
        }

        private void LogReplicatorMessage(TreeReplicator.LogEventType eventType, Path path, FileInfo fileInfo, string logMessage)
        {
            // One line per replicator log event: the event type name, a space, then the message;
            // the path and file details are not written.
            logsb.AppendLine(string.Format(lsLogEvent2, eventType.ToString(), logMessage));
        }

        private void LogErrorMessage(TreeReplicator.ErrorEventType eventType, Path path1, Maybe<Path> mPath2, int errorCode)
        {
            // Reparse-point skips count as warnings and are dropped entirely, neither counted nor
            // logged, when warnAboutSkippingReparsePoints is false; every other event counts as an
            // error.
            if (TreeReplicator.ErrorEventType.SkippingReparsePoint == eventType)
            {
                if (!this.warnAboutSkippingReparsePoints)
                    return;

                ++WarningCount;
                logsb.Append(String.Format(lsSkippingReparsePoint1, path1.LogicalPath));
            }
            else
            {
                ++ErrorCount;
                logsb.Append(string.Format(lsLogError2, path1.LogicalPath, eventType.ToString()));

                // A code of 0 adds no detail; otherwise the Win32 system text is appended directly
                // after the error sentence, so code 5 adds "Error: [0x00000005]" followed by that
                // text.
                if (errorCode != 0)
                {
                    string desc = new Win32Exception(errorCode).Message;
                    logsb.Append(string.Format(lsLogError_SystemDetails2, errorCode, desc));
                }
            }
            // Closes the line for both the warning and the error case; the early return above
            // writes nothing at all.
            logsb.AppendLine();
        }

        private void LogException(ErrorLevel errorLevel, BackupConditionEnum code, Exception e, string activityText)
        {
            // Only Error and Warning levels change a counter; any other level is logged without
            // counting.
            if (ErrorLevel.Error == errorLevel)
            {
                ++ErrorCount;
            }
            else if (ErrorLevel.Warning == errorLevel)
            {
                ++WarningCount;
            }

            // The line goes to the exceptions buffer, which ReplicatorLog places ahead of the
            // replicator's own log lines.
            this.exceptions.AppendLine(string.Format(lsLogException3, activityText, code.ToString(), e.Message));
        }
    }
}
