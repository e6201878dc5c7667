/*
 * Turns the line-by-line console output of a Windows image backup into progress events and, at the
 * end, into conditions on a backup report. ProcessLogLine adds each line to a buffer and tests an
 * ordered chain of localized patterns against it. The first pattern that matches moves a phase
 * state machine forward, notifies the EventSink about preparation, VSS, drives, virtual machines,
 * system state and prompts, and publishes the buffer to the WinImageProgress log as either
 * replaceable transient text or permanent text. Once the summary header is seen, later lines are
 * collected into a summary string instead. SetReturnValue must follow the last line: it closes the
 * open phase, flushes the buffer and summary, and marks progress complete, after which FillReport
 * reads the log, states, flags and summary to fill an ImageSection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Text.CStyleExpressions;

namespace WelmeVio.BA.WinImage
{
    [Serializable]

    public class BackupParser : AbstractParser{

		#region Private variables 
		#region State enumeration

		/// <summary>
		/// Member order carries meaning: ProcessLogLine, StartBackupState and FillReport compare
		/// states with &lt;, &lt;= and &gt;=, so a new phase must sit at its place in the run's
		/// sequence or the guards will admit or reject the wrong lines.
		/// </summary>
		private enum StateEnum
		{
			notStarted = 0,
			copyright,
			obtainVolumeInformation,
			backupPrestarting,
            backupStarting,
            vss,
            appConsistencyCheck,
            formattingMedia,
			backup,
            backupSystemState,
            mediaCannotBeFormattedPartOfSet,
            verify,
			ended
		}

        #endregion
        /// <summary>
        /// Set by ProcessLogLine when the media-cannot-be-formatted prompt matches; nothing in this
        /// class clears it again.
        /// </summary>
        [NonSetting]
		private bool _mediaCannotBeFormattedPartOfSet = false;
		public bool MediaCannotBeFormattedPartOfSet
		{
			get { return this._mediaCannotBeFormattedPartOfSet; }
			set { this._mediaCannotBeFormattedPartOfSet = value; }
		}

		#region State enumeration

		#region localized strings

		/// <summary>
		/// Copied by FillReport into the AdditionalInfo of every report condition whose
		/// AdditionalInfo is still empty.
		/// </summary>
		[LocalizedSetting]
		private static string lsReferToLog = "Refer to the log for more details";

		/// <summary>
		/// Written to the log in place of the buffered prompt text when the
		/// media-cannot-be-formatted prompt matches; the leading line break keeps it apart from
		/// earlier log text.
		/// </summary>
		[LocalizedSetting]
		private static string lsInsufficientSpaceToCompleteBackup = "\r\n***Insufficient space to complete the backup***";

		#endregion
		#endregion

		#region Settings variables

		/// <summary>
		/// Receives every phase, drive, virtual machine, prompt and progress notification raised
		/// while lines are parsed.
		/// </summary>
		[NonSetting]
		private EventSink eventSink;

		/// <summary>
		/// Because SetState ignores repeats, previousState always holds the last distinct state
		/// before currentState; FillReport uses it to name the phase a failed run stopped in.
		/// </summary>
		[NonSetting]
		private BackupParser.StateEnum currentState;

		[NonSetting]
		private BackupParser.StateEnum previousState;

		/// <summary>
		/// Log and completion target: matched text goes here as transient or permanent log, and
		/// SetReturnValue marks it completed.
		/// </summary>
		[NonSetting]
		WinImageProgress progress;

		/// <summary>
		/// Volume that has been started on the sink but not yet completed; null means none is open,
		/// which the volume-switching branches rely on so they never complete a volume that was
		/// never started.
		/// </summary>
		[NonSetting]
		string currentVolume;

		/// <summary>
		/// Exit code given to SetReturnValue; FillReport treats any non-zero value as a failure or
		/// warning.
		/// </summary>
		[NonSetting]
		int returnValue;
		
		/// <summary>
		/// Lines not yet consumed by a pattern, joined with "\r\n" so a message spread over several
		/// lines can match as one block; it is null after a match publishes it, and an empty string
		/// after a branch clears it.
		/// </summary>
		[NonSetting]
		private string bufferedInput;
		
		/// <summary>
		/// Once true, ProcessLogLine sends every further line to ProcessSummaryLine and tests no
		/// patterns.
		/// </summary>
		[NonSetting]
		bool inSummary;

		/// <summary>
		/// Stays null until the first summary line; each line added is terminated with "\n".
		/// </summary>
		[NonSetting]
		string summary;

		/// <summary>
		/// Set when the language file is missing; from then on lines only pile up in bufferedInput,
		/// which SetReturnValue appends to the log in one piece.
		/// </summary>
		[NonSetting]
		bool ignoreAll;
		
		[NonSetting]
		bool isMissingLanguageFile;

		[NonSetting]
		bool isUserCancelled;

		/// <summary>
		/// Text of the last volume failure; a space-related failure sets it back to null, so
		/// FillReport reports volume failures only for other causes.
		/// </summary>
		[NonSetting]
		string errorMessageBackingUpVolume;

		/// <summary>
		/// Set when the stopped-before-completion message appears; FillReport then reports the
		/// phase held in previousState.
		/// </summary>
		[NonSetting]
		bool backupStoppedBeforeCompletion;

        /// <summary>
        /// Set by the success message, or later by FillReport when the summary matches the
        /// completed-with-errors pattern; it lowers VSS findings and a non-zero exit code to
        /// warnings.
        /// </summary>
        [NonSetting]
        bool backupCompleted;

        /// <summary>
        /// Last consistency-check line shown, so an identical repeat can be hidden as transient
        /// text instead of piling up in the log.
        /// </summary>
        [NonSetting]
        string lastApplicationConsistencyCheckMessage;

        /// <summary>
        /// Virtual machine whose progress is being reported; a different name in a progress line
        /// completes this one first.
        /// </summary>
        [NonSetting]
        string currentVirtualMachine;

		#endregion

		#region Output variables

		/// <summary>
		/// These flags are set when a matching error line appears and are read only by FillReport,
		/// where just the first flag set, in its order, produces a condition.
		/// </summary>
		[NonSetting]
		private bool notEnoughSpace;

		[NonSetting]
		private bool errorVolumeLargerThan;

		[NonSetting]
		private bool errorSpecifiedLocationFormatted;

		[NonSetting]
		private bool errorVolumeInaccessible;

		[NonSetting]
		private bool errorFailureInPreparing;

		[NonSetting]
		private bool errorSparseFiles;

		[NonSetting]
		private bool errorCannotFindSector;

		#endregion

		#region Output Logger

		/// <summary>
		/// Optional debugging sink; when null, WriteToOutputLogger does nothing.
		/// </summary>
		[NonSetting]
		private WbadminOutputLogger outputLogger = null;

        #endregion
        #endregion
        #region Constructor and Init

        /// <summary>
        /// Runs once for the type, before any instance is created, so the localized fields above
        /// are loaded before a parser uses them.
        /// </summary>
        static BackupParser()
        {
            LocalizedSettings.Load(typeof(BackupParser));
        }

        /// <summary>
        /// Passes a null culture to the full constructor.
        /// </summary>
        public BackupParser(EventSink eventSink, OperatingSystem os, WinImageProgress progress)
            : this(eventSink, os, null, progress)
        {
        }

        public BackupParser(EventSink eventSink, OperatingSystem os, string culture, WinImageProgress progress)
            : base(os, culture)
		{
			this.eventSink = eventSink;
			this.progress = progress;
        }
        #endregion

		#region Private methods

		/// <summary>
		/// Both overloads match against the whole buffered input, not just the newest line, which
		/// lets multi-line messages match once all their lines have arrived.
		/// </summary>
		private CStyleMatch Match(string pattern)
		{
			return Match(pattern, bufferedInput);
		}

		private CStyleMatch Match(string[] patterns)
		{
			return Match(patterns, bufferedInput);
		}

		#endregion

		#region Output properties

		public bool NotEnoughSpace
		{
			get { return this.notEnoughSpace; }
		}

		#endregion

		#region Output Logger

		/// <summary>
		/// An output utility to write the output to a Log for debugging purpose
		/// </summary>
        public WbadminOutputLogger OutputLogger
        {
            get { return this.outputLogger; }
            set { this.outputLogger = value; }
        }

        /// <summary>
        /// Messages are dropped when no OutputLogger is set.
        /// </summary>
        public void WriteToOutputLogger(string msg)
        {
            if (this.OutputLogger != null) this.OutputLogger.Log(msg);
        }

        #endregion

        #region State management
        /// <summary>
        /// A repeated state is a no-op, so previousState is not overwritten: going backup, vss, vss
        /// leaves previousState as backup.
        /// </summary>
        private void SetState(StateEnum state)
		{
			if (state == this.currentState) return;
			this.previousState = this.currentState;
			this.currentState = state;
        }
		#endregion
		#region Report integration

		/// <summary>
		/// Builds the report from the progress log, the parser flags and the summary, and should
		/// run after SetReturnValue so the final states and exit code are set. Known error texts
		/// give critical conditions first; then, while the status still reads Success, at most one
		/// specific failure is added; then highlighted errors are gathered, VSS codes are checked,
		/// and a non-zero exit code adds a general condition if the status is still Success.
		/// </summary>
		public void FillReport(WelmeVio.BA.BackupReporting.ImageSection image)
		{
			// Carriage returns are removed, so the patterns below see lines separated by "\n"
			// alone.
			image.Log = progress.Log().Replace("\r", "");
			image.Status = BackupReportStatus.Success;
			ArrayList errorsFound = new ArrayList();
			if (isMissingLanguageFile)
			{
				image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_NO_WBADMIN_LANGUAGE_FILES, String.Empty, String.Empty));
			}
			if (isUserCancelled)
			{
				image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.USER_CANCELLED_BACKUP, String.Empty, String.Empty));
			}
			// If no language strings were picked up during parsing, English strings are loaded so
			// that the pattern lists below can still be read.
			if (strings == null)
			{
				strings = WbadminStrings.Get(os, "en-US", this.DosEncoding);
			}
			// The condition number rises by one for each known message, so the order of
			// knownErrorMessages must match the order of the enum members that start here; message
			// three, for example, maps to this member plus two.
			BackupConditionEnum condition = BackupConditionEnum.WINIMAGE_UNABLE_BACKUP_TO_4KB_SECTOR_DISK;
			foreach (String s in strings.knownErrorMessages)
			{
				CStyleMatch matched = new CStyleEx(TrimPattern(s), CStyleExOptions.IgnoreCase | CStyleExOptions.StringCanIncludeNewlines | CStyleExOptions.FormatMessageStyle).Match(image.Log);
				if (matched != null)
				{
					image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, condition, matched.Value, String.Empty));
				}
				condition++;
			}
			// The branches below are tried in order and at most one adds a condition, so a
			// volume-too-large error hides a later not-enough-space error from the same run.
			if (image.Status == BackupReportStatus.Success)
			{
				if (errorVolumeLargerThan)
				{
					image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_VOLUME_TOO_BIG, String.Empty, String.Empty));
				}
				else if (errorSpecifiedLocationFormatted)
				{
					image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_BACKUP_LOCATION_FAT, String.Empty, String.Empty));
				}
				else if (errorVolumeInaccessible)
				{
					image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_VOLUME_INACCESSIBLE, String.Empty, String.Empty));
				}
				else if (errorFailureInPreparing)
				{
					image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_FAILURE_IN_PREPARING, String.Empty, String.Empty));
				}
                else if (errorCannotFindSector)
                {
                    image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_CANNOT_FIND_SECTOR, String.Empty, String.Empty));
                }
                else if (notEnoughSpace)
				{
					image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_NOT_ENOUGH_SPACE, String.Empty, String.Empty));
				}
				else if (errorMessageBackingUpVolume != null)
				{
					// A volume failure counts as the sparse-file case when its text starts with
					// this English phrase or when a sparse-file error line was seen; otherwise it
					// is reported as a general volume failure.
					if (errorMessageBackingUpVolume.StartsWith("The version does not support this version of the file format") || this.errorSparseFiles)
					{
						image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_UNABLE_BACKUP_VOLUME_TO_SPARSE_FS, errorMessageBackingUpVolume, String.Empty));
					}
					else
					{
						image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_UNABLE_BACKUP_VOLUME, errorMessageBackingUpVolume, String.Empty));
					}
				}
				else if (this.backupStoppedBeforeCompletion || returnValue != 0 || previousState == StateEnum.notStarted)
				{
					switch (previousState)
					{
						case StateEnum.notStarted:
							image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_UNABLE_START_BACKUP, String.Empty, String.Empty));
							break;
						case StateEnum.obtainVolumeInformation:
							image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_UNABLE_VOLUME_INFORMATION, String.Empty, String.Empty));
							break;
						case StateEnum.backupPrestarting:
							image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_UNABLE_START_BACKUP, String.Empty, String.Empty));
							break;
						case StateEnum.backupStarting:
							image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_UNABLE_START_BACKUP, String.Empty, String.Empty));
							break;
                        case StateEnum.vss:
                            image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_UNABLE_VSS, String.Empty, String.Empty));
                            break;
                        case StateEnum.appConsistencyCheck:
                            image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_UNABLE_APP_CONSISTENCY_CHECK, String.Empty, String.Empty));
                            break;
                        case StateEnum.formattingMedia:
                            image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_UNABLE_FORMAT_MEDIA, String.Empty, String.Empty));
                            break;
                        case StateEnum.mediaCannotBeFormattedPartOfSet:
							image.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_GENERAL_FAILURE, String.Empty, String.Empty));
							break;
					}
				}
            }
            // Applies to every condition on the image, including any that were there before this
            // call, not only those added above.
            foreach (BackupCondition c in image.Conditions)
            {
                if (c.AdditionalInfo == String.Empty)
                    c.AdditionalInfo = lsReferToLog;
            }
            // Each of the three lists is matched against the whole log, and every text found is
            // collected, so one run can yield several highlighted errors.
            String[][] highlightedErrors = new String[][] { strings.errors1, strings.errors2, strings.errors3 };
            foreach (String[] patterns in highlightedErrors)
            {
                foreach (String s in patterns)
                {
                    CStyleMatch matched = new CStyleEx(TrimPattern(s), CStyleExOptions.IgnoreCase | CStyleExOptions.StringCanIncludeNewlines | CStyleExOptions.FormatMessageStyle).Match(image.Log);
                    if (matched != null)
                    {
                        errorsFound.Add(matched.Value);
                    }
                }
            }
            // HighlightedErrors is assigned only when something matched, and is otherwise left as
            // it was.
            if (errorsFound.Count > 0)
            {
                image.HighlightedErrors = (String[]) errorsFound.ToArray(typeof(String));
            }

            // A run that reached the backup phase but never printed the success message still
            // counts as completed when its summary matches the completed-with-errors pattern.
            if (currentState >= StateEnum.backup && !this.backupCompleted)
            {
                if (!String.IsNullOrEmpty(this.summary))
                {
                    CStyleMatch matched = Match(strings.backupCompletedWithErrors, this.summary);
                    if(matched != null)
                    {
                        this.backupCompleted = true;
                    }
                }
            }

            // VSS codes found in the summary are critical, unless the backup completed and the
            // status still ranks below Errors, in which case they are major warnings.
            BackupConditionSeverity severityOfErrorIfDetected = BackupConditionSeverity.Critical;
            if(this.backupCompleted && image.Status < BackupReportStatus.Errors)
            {
                severityOfErrorIfDetected = BackupConditionSeverity.MajorWarning;
            }
            DetectVssErrors(image, severityOfErrorIfDetected);

            // A non-zero exit code adds a condition only when nothing above has changed the status
            // from Success: critical if the backup did not complete, a warning if it did.
            if (returnValue != 0 && image.Status == BackupReportStatus.Success)
            {
                image.AddCondition(
                    !this.backupCompleted ? 
                      new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.WINIMAGE_GENERAL_FAILURE, String.Empty, String.Empty) :
                      new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.WINIMAGE_GENERAL_WARNING, String.Empty, String.Empty)
                );
            }
        }

        #endregion
        #region Processing logic

        /// <summary>
        /// Null starts a new block: null plus "a" gives "a", and adding "b" then gives "a\r\nb".
        /// </summary>
        private void AppendToBufferedInput(string s)
		{
			if (bufferedInput != null)
			{
				bufferedInput = bufferedInput + "\r\n" + s;
			}
			else
			{
				bufferedInput = s;
			}
		}

		/// <summary>
		/// Sets an empty string rather than null, so the branch's publish step at the end of
		/// ProcessLogLine writes empty transient text, which hides the matched line.
		/// </summary>
		private void ClearBufferedInput()
		{
			bufferedInput = String.Empty;
		}

		/// <summary>
		/// Throws away the buffered lines, sends the replacement to the output logger, and leaves
		/// it in the buffer so ProcessLogLine publishes it as permanent log text.
		/// </summary>
		private void ReplaceLogMessage(string newMessage)
		{
			WriteToOutputLogger(newMessage);

			bufferedInput = newMessage;
		}

        /// <summary>
        /// Called once per output line. The else-if chain is tried in order and only the first
        /// matching branch runs, so earlier, more specific patterns take precedence over later
        /// ones. A branch marked transient publishes its text as replaceable status, others append
        /// it permanently, and lines that match nothing stay buffered to be matched together with
        /// the next line.
        /// </summary>
        public void ProcessLogLine(string s)
		{
			// After a missing language file, lines are only gathered for SetReturnValue and the
			// sink gets no progress notification.
			if (ignoreAll)
			{
				AppendToBufferedInput(s);
				return;
			}
			// Summary lines bypass the buffer and the patterns, and produce no progress
			// notification.
			if (inSummary)
			{
				ProcessSummaryLine(s);
				return;
			}
			bool transient = false;
			AppendToBufferedInput(s);
			CStyleMatch matched = null;
			// The first two branches separate a parser that already has strings from one that does
			// not; every later branch reads strings and is reached only once currentState is past
			// notStarted.
			if (currentState < StateEnum.copyright && strings != null && (matched = Match(strings.copyright)) != null)
			{
				SetState(StateEnum.copyright);
				transient = true;
				ClearBufferedInput();

				eventSink.NotifyStartPrepareForBackup();
			}
			else if (currentState < StateEnum.copyright && strings == null)
			{
				try
				{
					if (TryToMatchStringsAgainstCopyrightMessage(bufferedInput))
					{
						SetState(StateEnum.copyright);
						transient = true;
						ClearBufferedInput();

						eventSink.NotifyStartPrepareForBackup();
					}
				}
				catch (MissingWbadminLanguageFileException)
				{
					// The missing language file is recorded for FillReport, and every later line
					// is ignored.
					isMissingLanguageFile = true;
					ignoreAll = true;
					return;
				}
			}
			else if ((matched = Match(strings.promptDriveEmpty)) != null)
			{
				// Prompts pass the matched text to the sink and are shown only as transient text.
				eventSink.NotifyQuestionAsked(QuestionAskedEnum.PromptDriveEmpty, matched.Value);
				transient = true;
				ClearBufferedInput();
			}
			else if ((matched = Match(strings.promptEndBackup)) != null)
			{
				eventSink.NotifyQuestionAsked(QuestionAskedEnum.PromptEndBackup, matched.Value);
				transient = true;
				ClearBufferedInput();
			}
			else if ((matched = Match(strings.promptFormat)) != null)
			{
				SetState(StateEnum.formattingMedia);
				eventSink.NotifyQuestionAsked(QuestionAskedEnum.PromptFormat, matched.Value);
				transient = true;
				ClearBufferedInput();
			}
			else if ((matched = Match(strings.promptFormatFailed)) != null)
			{
				eventSink.NotifyQuestionAsked(QuestionAskedEnum.PromptFormatFailed, matched.Value);
				transient = true;
				ClearBufferedInput();
			}
			else if ((matched = Match(strings.promptInsertMedia)) != null)
			{
				eventSink.NotifyQuestionAsked(QuestionAskedEnum.PromptInsertMedia, matched.Value);
				transient = true;
				ClearBufferedInput();
			}
			else if ((matched = Match(strings.promptMediaCannotBeFormattedPartOfSet)) != null)
			{
				// Unlike the other prompts, this one leaves a permanent note in the log, replacing
				// the prompt text with the insufficient-space message.
				SetState(StateEnum.mediaCannotBeFormattedPartOfSet);
				eventSink.NotifyQuestionAsked(QuestionAskedEnum.PromptMediaCannotBeFormattedPartOfSet, matched.Value);
				transient = false;
				ReplaceLogMessage(lsInsufficientSpaceToCompleteBackup);
				MediaCannotBeFormattedPartOfSet = true;
			}
			else if (currentState == StateEnum.mediaCannotBeFormattedPartOfSet && (matched = Match(strings.backupStopped)) != null)
			{
				// In this state the stopped message is hidden instead of reaching the stopped
				// branch further down, so the phase is not closed as an error and the run is not
				// marked as stopped.
				transient = true;
				ClearBufferedInput();
			}
			else if (currentState <= StateEnum.obtainVolumeInformation && (matched = Match(strings.volumeInformationStarting)) != null)
			{
				// The <= guards in this and the following branches only let the state move
				// forward, so a late preparatory message cannot send a run back to an earlier
				// phase.
				SetState(StateEnum.obtainVolumeInformation);
			}
			else if (currentState <= StateEnum.backupPrestarting && (matched = Match(strings.thisWouldBackup)) != null)
			{
				SetState(StateEnum.backupPrestarting);
			}
			else if (currentState <= StateEnum.backupStarting && (matched = Match(strings.backupStarting)) != null)
			{
                // One line takes the run through two phases, so previousState ends up as
                // backupStarting while currentState is vss.
                SetState(StateEnum.backupStarting);
                eventSink.NotifyCompletePrepareForBackup(CompletedStatusEnum.Success);

                SetState(StateEnum.vss);
                eventSink.NotifyStartVSS();
			}
			else if (currentState <= StateEnum.vss && (matched = Match(strings.vss)) != null)
			{
                // Only the first VSS line starts the phase on the sink; repeats are hidden as
                // transient text.
                if (currentState != StateEnum.vss)
                {
                    SetState(StateEnum.vss);
                    eventSink.NotifyStartVSS();
                }
                else
                {
                    transient = true;
                    ClearBufferedInput();
                }
            }

            else if (currentState <= StateEnum.appConsistencyCheck && (matched = Match(strings.consistencyCheck)) != null)
            {
                if (currentState != StateEnum.appConsistencyCheck)
                {
                    SetState(StateEnum.appConsistencyCheck);
                    lastApplicationConsistencyCheckMessage = s;
                }
                else
                {
                    // The raw line s is compared, not the buffer, so only an exact repeat of the
                    // previous message is hidden; a new message stays in the log and becomes the
                    // new reference.
                    if (lastApplicationConsistencyCheckMessage == s)
                    {
                        transient = true;
                        ClearBufferedInput();
                    }
                    else
                    {
                        lastApplicationConsistencyCheckMessage = s;
                    }
                }
            }
            else if (currentState <= StateEnum.formattingMedia && (matched = Match(strings.formattingMedia)) != null)
            {
                // Repeated formatting lines are hidden as transient text after the first one.
                if (currentState != StateEnum.formattingMedia)
                {
                    SetState(StateEnum.formattingMedia);
                }
                else
                {
                    transient = true;
                    ClearBufferedInput();
                }
            }
			else if ((matched = Match(strings.volumeIdentifyFiles)) != null)
			{
				// StartBackupState closes VSS the first time any backup-phase line appears, even
				// when no VSS line was seen.
				StartBackupState();

				// Parameters[0] is the volume; moving to a different volume completes the previous
				// one as a success before the new one starts at 0 percent.
				if (currentVolume != null && currentVolume != matched.Parameters[0])
				{
					eventSink.NotifyCompleteDrive(currentVolume, CompletedStatusEnum.Success);
				}
				if (currentVolume != matched.Parameters[0])
				{
					eventSink.NotifyStartDrive(matched.Parameters[0]);
					eventSink.NotifyProgressDrive(matched.Parameters[0], 0);
					currentVolume = matched.Parameters[0];
				}
				transient = true;
			}
			else if ((matched = Match(strings.deletedItems)) != null)
			{
				StartBackupState();
				if (currentVolume != null)
				{
					eventSink.NotifyStartDeletedItems(currentVolume);
				}
				transient = true;
			}
			else if ((matched = Match(strings.volumeProgress)) != null)
			{
				StartBackupState();

				if (currentVolume != null && currentVolume != matched.Parameters[0])
				{
					eventSink.NotifyCompleteDrive(currentVolume, CompletedStatusEnum.Success);
				}
				if (currentVolume != matched.Parameters[0])
				{
					eventSink.NotifyStartDrive(matched.Parameters[0]);
				}
				// int.Parse throws a FormatException if the captured percentage is not a plain
				// integer, and the exception leaves this method uncaught.
				eventSink.NotifyProgressDrive(matched.Parameters[0], int.Parse(matched.Parameters[1]));
				currentVolume = matched.Parameters[0];
                transient = true;
            }
            else if ((matched = Match(strings.copyingFilesProgress)) != null)
            {
                StartBackupState();

                // Progress is reported per virtual machine name with any trailing parenthesized
                // part removed, so one machine keeps a single name across its lines.
                string vmName = this.ExtractVirtualMachineName(matched.Parameters[0]);

                if (!String.IsNullOrWhiteSpace(currentVirtualMachine) && currentVirtualMachine != vmName)
                {
                    //Just completed a VM, and we're switching to a new one
                    eventSink.NotifyCompleteVirtualMachine(this.currentVirtualMachine, CompletedStatusEnum.Success);
                }

                if (currentVirtualMachine != vmName)
                {
                    eventSink.NotifyStartVirtualMachine(vmName);
                }

                // This local hides the progress field only inside this branch; the publish step
                // after the chain still uses the field.
                int progress = int.Parse(matched.Parameters[1]);

                eventSink.NotifyProgressVirtualMachine(vmName, progress);

                currentVirtualMachine = vmName;

                transient = true;
            }
            else if ((matched = Match(strings.backupOfSucceeded)) != null)
            {
                StartBackupState();
                string vmName = this.ExtractVirtualMachineName(matched.Parameters[0]);
                // Success and failure lines complete the named machine but leave
                // currentVirtualMachine as it is.
                eventSink.NotifyCompleteVirtualMachine(vmName, CompletedStatusEnum.Success);
            }
            else if ((matched = Match(strings.backupOfFailed)) != null)
            {
                StartBackupState();
                string vmName = this.ExtractVirtualMachineName(matched.Parameters[0]);
                eventSink.NotifyCompleteVirtualMachine(vmName, CompletedStatusEnum.Error);
            }
            else if ((matched = Match(strings.applicationBackupStarted)) != null)
            {
                StartBackupState();
            }
            else if ((matched = Match(strings.enumeratingFilesFor)) != null)
            {
                // Starts the machine on the sink without changing the phase or the current
                // machine.
                string vmName = this.ExtractVirtualMachineName(matched.Parameters[0]);
                eventSink.NotifyStartVirtualMachine(vmName);
            }
            else if ((matched = Match(strings.compacting)) != null)
			{
				StartBackupState();

				if (currentVolume != null && currentVolume != matched.Parameters[0])
				{
					eventSink.NotifyCompleteDrive(currentVolume, CompletedStatusEnum.Success);
				}
				// A volume first seen during compaction is started and reported as fully copied;
				// once past the backup phase, compaction is reported against whichever volume is
				// still open.
				if (currentState <= StateEnum.backup)
				{
					if (currentVolume != matched.Parameters[0])
					{
						eventSink.NotifyStartDrive(matched.Parameters[0]);
						eventSink.NotifyProgressDrive(matched.Parameters[0], 100);
						currentVolume = matched.Parameters[0];
					}
				}
				eventSink.NotifyProgressCompacting(currentVolume, int.Parse(matched.Parameters[1]));
				transient = true;
			}
			else if (currentState >= StateEnum.vss && (matched = Match(strings.volumeSuccessful)) != null)
			{
                // The first volume success seen while in the vss phase closes VSS and enters the
                // backup phase before the volume is completed.
                if (currentState == StateEnum.vss)
                {
                    eventSink.NotifyCompleteVSS(CompletedStatusEnum.Success);
                    SetState(StateEnum.backup);
                }
				eventSink.NotifyCompleteDrive(matched.Parameters[0], CompletedStatusEnum.Success);
				currentVolume = null;
            }
			else if (currentState >= StateEnum.vss && (matched = Match(strings.volumeFailed)) != null)
			{
				// Parameters[1] is the failure text; cancellation takes precedence over the space
				// check below.
				errorMessageBackingUpVolume = matched.Parameters[1];
                if (isUserCancelled)
                {
                    eventSink.NotifyCompleteDrive(matched.Parameters[0], CompletedStatusEnum.Cancelled);   
                }
                else if (strings.notEnoughSpace.Concat(strings.couldNotBeCreated).Any(x => errorMessageBackingUpVolume.Contains(x)))
                {
                    //It's quite likely this will have occured because the external drive is full. 
                    //The recommended action in this instance is to remove the full disk, and insert a different one
                    //For most users, in this instance, the task will be deemed to be successful, and not escalated
                    eventSink.NotifyCompleteDrive(matched.Parameters[0], CompletedStatusEnum.Success);
                    //It also mess up Rolling, as Rolling sees the Failed path and will not make a copy
                    errorMessageBackingUpVolume = null;
                }
                else
                {
                    // Any other failure is reported as an error, and the text is kept for
                    // FillReport.
                    eventSink.NotifyCompleteDrive(matched.Parameters[0], CompletedStatusEnum.Error);
				}
			}
			else if ((matched = Match(strings.systemStateScanStart)) != null)
			{
				// The open volume or the VSS phase is closed as a success before the system-state
				// phase begins.
				if (currentState == StateEnum.backup && currentVolume != null)
				{
					eventSink.NotifyCompleteDrive(currentVolume, CompletedStatusEnum.Success);
				}
                else if (currentState == StateEnum.vss)
                {
                    eventSink.NotifyCompleteVSS(CompletedStatusEnum.Success);
                }
				SetState(StateEnum.backupSystemState);
				eventSink.NotifyStartSystemState();
				transient = true;
			}
			else if (currentState >= StateEnum.vss && (matched = Match(strings.systemStateScanProgress)) != null)
			{
				// A scan progress line is only hidden; when it arrives in the vss phase it also
				// closes VSS, without changing the state.
				if (currentState == StateEnum.vss)
				{
					eventSink.NotifyCompleteVSS(CompletedStatusEnum.Success);
				}
				transient = true;
			}
			else if (currentState >= StateEnum.vss && (matched = Match(strings.systemStateScanComplete)) != null)
			{
				// Outside the vss phase a scan-complete line changes nothing and stays in the log.
				if (currentState == StateEnum.vss)
				{
					eventSink.NotifyCompleteVSS(CompletedStatusEnum.Success);
					SetState(StateEnum.backupSystemState);
					eventSink.NotifyStartSystemState();
				}
			}
			else if (currentState >= StateEnum.vss && (matched = Match(strings.systemStateBackupStart)) != null)
			{
				if (currentState == StateEnum.backup && currentVolume != null)
				{
					eventSink.NotifyCompleteDrive(currentVolume, CompletedStatusEnum.Success);
				}
                else if (currentState == StateEnum.vss)
                {
                    eventSink.NotifyCompleteVSS(CompletedStatusEnum.Success);
                }
                // The phase is started only once, even when a scan-start line has already entered
                // it.
                if (currentState != StateEnum.backupSystemState)
				{
					SetState(StateEnum.backupSystemState);
					eventSink.NotifyStartSystemState();
				}
			}
			else if ((matched = Match(strings.systemStateBackupProgress)) != null)
			{
				// Parameters[0] is the percentage and is parsed the same way as volume progress.
				eventSink.NotifyProgressSystemState(int.Parse(matched.Parameters[0]));
				transient = true;
			}
			else if ((matched = Match(strings.systemStateBackupSuccessful)) != null)
			{
				eventSink.NotifyCompleteSystemState(CompletedStatusEnum.Success);
			}
			else if ((matched = Match(strings.systemStateBackupFailed)) != null)
			{
                if (isUserCancelled)
                {
                    eventSink.NotifyCompleteSystemState(CompletedStatusEnum.Cancelled);   
                }
                else
                {
                    eventSink.NotifyCompleteSystemState(CompletedStatusEnum.Error);
                }
			}
			else if ((matched = Match(strings.verificationProgress)) != null)
			{
				// Verification closes whatever is open, in order: VSS moves to backup first, so
				// the next check also completes the open volume in the same call.
				if (currentState != StateEnum.verify)
				{
					if (currentState == StateEnum.vss)
					{
						eventSink.NotifyCompleteVSS(CompletedStatusEnum.Success);
						SetState(StateEnum.backup);
					}
					if (currentState == StateEnum.backup && currentVolume != null)
					{
						eventSink.NotifyCompleteDrive(currentVolume, CompletedStatusEnum.Success);
					}
					if (currentState == StateEnum.backupSystemState)
					{
						eventSink.NotifyCompleteSystemState(CompletedStatusEnum.Success);
					}
					SetState(StateEnum.verify);
				}
				transient = true;
			}
			else if ((matched = Match(strings.backupSuccessful)) != null)
			{
                // Completion is recorded before any open volume or system state is closed as a
                // success.
                this.backupCompleted = true;
                
                if (currentState == StateEnum.backup && currentVolume != null)
				{
					eventSink.NotifyCompleteDrive(currentVolume, CompletedStatusEnum.Success);
				}
				if (currentState == StateEnum.backupSystemState)
				{
					eventSink.NotifyCompleteSystemState(CompletedStatusEnum.Success);
				}
			}
			else if ((matched = Match(strings.backupStopped)) != null)
			{
				// The open phase is closed as an error, or as cancelled when SetCancelled was
				// called.
				CloseCurrentState(false);
				backupStoppedBeforeCompletion = true;
			}
			else if ((matched = Match(strings.summaryOfBackup)) != null)
			{
				// The header line is kept in the log, and every later line is collected by
				// ProcessSummaryLine.
				if (currentState == StateEnum.backup && currentVolume != null)
				{
					eventSink.NotifyCompleteDrive(currentVolume, CompletedStatusEnum.Success);
					currentVolume = null;
				}
				else if (currentState == StateEnum.backupSystemState)
				{
                    if (isUserCancelled)
                    {
                        eventSink.NotifyCompleteSystemState(CompletedStatusEnum.Cancelled);
                    }
                    else
                    {
                        eventSink.NotifyCompleteSystemState(CompletedStatusEnum.Success);
                    }
				}
				SetState(StateEnum.ended);
				inSummary = true;
			}
			else if ((matched = Match(strings.notEnoughSpace)) != null)
			{
				// The error lines below stay in the permanent log and set flags that FillReport
				// reads.
				transient = false;
				notEnoughSpace = true;
				inSummary = false;
			}
			else if ((matched = Match(strings.volumeLargerThan)) != null)
			{
				transient = false;
				errorVolumeLargerThan = true;
				inSummary = false;
			}
			else if ((matched = Match(strings.specifiedLocationFormatted)) != null)
			{
				transient = false;
				errorSpecifiedLocationFormatted = true;
				inSummary = false;
			}
			else if ((matched = Match(strings.volumeInaccessible)) != null)
			{
				transient = false;
				errorVolumeInaccessible = true;
				inSummary = false;
			}
			else if ((matched = Match(strings.failureInPreparing)) != null)
			{
				transient = false;
				errorFailureInPreparing = true;
				inSummary = false;
			}
			else if ((matched = Match(strings.sparseFileError)) != null)
			{
				transient = false;
				errorSparseFiles = true;
				inSummary = false;
			}
			else if ((matched = Match(strings.cannotFindSector)) != null)
			{
                transient = false;
				errorCannotFindSector = true;
				inSummary = false;
			}
			else if ((matched = Match(strings.stringsToHide)) != null)
			{
				// Matching lines are hidden: the buffer is cleared and published as empty
				// transient text.
				transient = true;
				ClearBufferedInput();
				inSummary = false;
			}
			// Only a match publishes and resets the buffer; unmatched text waits and is joined
			// with the next line.
			if (matched != null)
			{
				if (transient)
				{
					progress.SetTransientLog(bufferedInput);
				}
				else
				{
					progress.AppendLog(bufferedInput);
				}
				bufferedInput = null;
			}
			// The sink is notified for every line that gets past the ignore and summary checks,
			// whether or not it matched.
			eventSink.NotifyProgressAvailable(progress);
		}

		private void StartBackupState()
		{
			if (currentState < StateEnum.backup)
			{
                eventSink.NotifyCompleteVSS(CompletedStatusEnum.Success);
                SetState(StateEnum.backup);
			}
		}

		/// <summary>
		/// Cancellation overrides the requested status. Only the vss phase or an open volume in
		/// backup is notified; other phases just move to ended.
		/// </summary>
		private void CloseCurrentState(bool success)
		{
			CompletedStatusEnum status = success ? CompletedStatusEnum.Success : CompletedStatusEnum.Error;
			if (this.isUserCancelled)
			{
				status = CompletedStatusEnum.Cancelled;
            }
            if (currentState == StateEnum.vss)
            {
                eventSink.NotifyCompleteVSS(status);
            }
            else if (currentState == StateEnum.backup && currentVolume != null)
			{
				eventSink.NotifyCompleteDrive(currentVolume, status);
			}
			SetState(StateEnum.ended);
		}

		private void ProcessSummaryLine(string s)
		{
			// On the first call summary is null, and concatenation treats null as empty, so "x"
			// gives "x\n".
			summary += s + "\n";
		}

		public void SetCancelled()
		{
			// Only sets the flag; later failure and stop lines report Cancelled instead of Error.
			this.isUserCancelled = true;
		}

		/// <summary>
		/// Must come after the last log line. CloseCurrentState sees the last working state before
		/// ended, so previousState keeps that phase for FillReport; the later SetState(ended) is a
		/// no-op when the state is already ended.
		/// </summary>
		public void SetReturnValue(int returnValue)
		{
            CloseCurrentState(returnValue == 0);
            this.returnValue = returnValue;
            this.SetState(StateEnum.ended);
            // Buffered lines that never matched are kept as permanent log, followed by the trimmed
            // summary.
            if (bufferedInput != null)
            {
                progress.AppendLog(bufferedInput);
            }
            if (summary != null)
            {
                progress.AppendLog(summary.Trim());
            }

            progress.SetCompleted();
            eventSink.NotifyProgressAvailable(progress);
		}

        /// <summary>
        /// Searches the summary case-insensitively for the code's hex form,
        /// "0x" and eight hex digits.
        /// </summary>
        private bool SummaryContainsErrorCode(int code)
        {
            // summary must not be null here; DetectVssErrors checks this before any call. A
            // negative code formats with "x8" as its 32-bit two's-complement pattern.
            return summary.IndexOf("0x" + code.ToString("x8"), StringComparison.InvariantCultureIgnoreCase) >= 0; 
        }

        private void DetectVssErrors(ImageSection report, BackupConditionSeverity severityOfErrorIfDetected)
        {
            // Without a summary no VSS conditions are added.
            if (String.IsNullOrWhiteSpace(this.summary))
            {
                return;
            }

            // Each code is checked on its own, so one summary can add several conditions, all with
            // the same severity.
            if (SummaryContainsErrorCode(-2147212519))
            {
                report.AddCondition(new BackupCondition(severityOfErrorIfDetected, BackupConditionEnum.VSS_0x80042319, String.Empty, String.Empty));
            }
            if (SummaryContainsErrorCode(-2147212513))
            {
                report.AddCondition(new BackupCondition(severityOfErrorIfDetected, BackupConditionEnum.VSS_0x8004231f, String.Empty, String.Empty));
            }
            if (SummaryContainsErrorCode(-2147212292))
            {
                report.AddCondition(new BackupCondition(severityOfErrorIfDetected, BackupConditionEnum.WINIMAGE_UNABLE_VSS, String.Empty, String.Empty));
            }
            if (SummaryContainsErrorCode(-2147212543))
            {
                report.AddCondition(new BackupCondition(severityOfErrorIfDetected, BackupConditionEnum.VSS_0x80042301, String.Empty, String.Empty));
            }
            if (SummaryContainsErrorCode(-2147212538))
            {
                report.AddCondition(new BackupCondition(severityOfErrorIfDetected, BackupConditionEnum.VSS_0x80042306, String.Empty, String.Empty));
            }
            if (SummaryContainsErrorCode(-2147212523))
            {
                report.AddCondition(new BackupCondition(severityOfErrorIfDetected, BackupConditionEnum.VSS_0x80042315, String.Empty, String.Empty));
            }
            if (SummaryContainsErrorCode(-2147212522))
            {
                report.AddCondition(new BackupCondition(severityOfErrorIfDetected, BackupConditionEnum.VSS_0x80042316, String.Empty, String.Empty));
            }
            if (SummaryContainsErrorCode(-2147212284))
            {
                report.AddCondition(new BackupCondition(severityOfErrorIfDetected, BackupConditionEnum.VSS_0x80042404L, String.Empty, String.Empty));
            }
            if (SummaryContainsErrorCode(-2147212300))
            {
                report.AddCondition(new BackupCondition(severityOfErrorIfDetected, BackupConditionEnum.VSS_0x800423f4L, String.Empty, String.Empty));
            }
            if (SummaryContainsErrorCode(-2147212490))
            {
                report.AddCondition(new BackupCondition(severityOfErrorIfDetected, BackupConditionEnum.VSS_0x80042336L, String.Empty, String.Empty));
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Cuts from the last '(' to the end, so "Web01 (Online)" becomes "Web01 ", keeping the
        /// space; a name without '(' is returned unchanged.
        /// </summary>
        private String ExtractVirtualMachineName(String vm)
        {
            int pos = vm.LastIndexOf('(');
            if (pos < 0) return vm;
            return vm.Remove(pos);
        }

        #endregion
    }
}
