/*
 * Turns the results of an exbackup run into backup report content. Update appends the run's raw
 * log, copies the totals and picks an overall severity from the counts and the exit code.
 * ExbackupErrorParser maps known error texts to specific conditions. Update then builds one result
 * for each completed mailbox, with its own severity taken from its completion code and error
 * texts. Completion codes are kept per mailbox DN across calls, so a later Update that lacks a
 * code reuses the earlier one. Every condition is recorded through base.AddCondition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Globalization;
using WelmeVio.SupportedApplications;
using WelmeVio.Text.CStyleExpressions;

namespace WelmeVio.BA.Exmerge.Exbackup
{
    /// <summary>
    /// Backup report section that holds the results of an exbackup run.
    /// </summary>
    [Serializable]
	[IgnoreLocalizedSettings]
	public class MyExbackupSection : ExbackupSection
    {
		/// <summary>
		/// Set as AdditionalInfo on the pending overall condition when mailbox conditions were also
		/// added and it had none.
		/// </summary>
		[LocalizedSetting]
		private static string lsDueToTheAboveProblemsNoMailboxesWereBackedUp = "Due to the above problems, no mailboxes were backed up";
		/// <summary>
		/// The {0} placeholder receives the parsed integer completion code of one mailbox.
		/// </summary>
		[LocalizedSetting,LocalizedSettingVerification(1)]
		private static string lsCompletionCodeErrorFormat = "Completion code: {0}";
		/// <summary>
		/// The {0} placeholder receives the raw process exit code, including negative values.
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerification(1)]
		private static string lsExitCodeErrorFormat = "Exit code: {0}";
		/// <summary>
		/// Written only in the branch that builds a general overall condition, so runs that take
		/// another branch keep the earlier value, or 0 on a new section.
		/// </summary>
		protected int exitCode;
		public int ExitCode { get { return exitCode; } }
		// key = mailboxDN; value = completionCode
		private Dictionary<string, string> allCompletionCodes = new Dictionary<string, string>();
		/// <summary>
		/// Each pattern uses C-style format tokens such as %s and %E, and it is matched against a
		/// single error line; Match returns null when the line does not fit.
		/// </summary>
		public class ExbackupErrorParser
		{
			protected static CStyleEx pstOutputTypeConflict1 = new CStyleEx(@"The type (ANSI) of the existing PST (""%s"") conflicts with the output type (Unicode PST)");
			protected static CStyleEx pstOutputTypeConflict2 = new CStyleEx(@"The type (Unicode) of the existing PST (""%s"") conflicts with the output type (ANSI PST)");
			protected static CStyleEx corruptPST1 = new CStyleEx(@"Unable to determine the type (ANSI or Unicode) of the existing PST (""%s"")");
			protected static CStyleEx corruptPST2 = new CStyleEx(@"The type (ANSI or Unicode) of the existing PST (""%s"") cannot be determined.  It may be corrupted.");
			protected static CStyleEx inaccessiblePST1 = new CStyleEx(@"%s:  ConfigureMsgService failed.  PST has been locked (probably by Outlook) and cannot be configured.");
			protected static CStyleEx inaccessiblePST3 = new CStyleEx(@"%s:  ConfigureMsgService failed.  PST may be password-protected.");
			protected static CStyleEx inaccessiblePST4 = new CStyleEx(@"%s:  ConfigureMsgService failed.  PST is read-only.");
			protected static CStyleEx inaccessiblePST5 = new CStyleEx(@"%s:  ConfigureMsgService failed.  The PST is not accessible or is read-only.");
			protected static CStyleEx inaccessiblePST6 = new CStyleEx(@"%s:  ConfigureMsgService failed.  The PST is in use by another program!");
			protected static CStyleEx inaccessiblePST7 = new CStyleEx(@"%s:  ConfigureMsgService failed.  The PST is inaccessible:  %lE");
			protected static CStyleEx inaccessibleFolder1 = new CStyleEx(@"No read access to folder ""%s""");
			protected static CStyleEx inaccessibleFolder2 = new CStyleEx(@"User has insufficient rights for access to folder ""%s""");
			protected static CStyleEx mapiFailure1 = new CStyleEx(@"%s:  Error %E loading MAPI DLL (""%s"")");
			protected static CStyleEx mapiFailure2 = new CStyleEx(@"%s:  Error %E loading MAPI DLL (""%S"")");
			protected static CStyleEx mapiFailure3 = new CStyleEx(@"%s:  MMAPI Initialization failed");
			protected static CStyleEx mapiFailure4 = new CStyleEx(@"%s:  Error %E loading the Exchange MAPI DLL (""%s"")");
			protected static CStyleEx insufficientPrivileges1 = new CStyleEx("Fail one provider.  (This can mean several different things.)");
			protected static CStyleEx insufficientPrivileges2 = new CStyleEx(@"Attempt to access an object for which the caller has insufficient permissions");
			protected static CStyleEx msemsFailure2 = new CStyleEx(@"%s:  Failure configuring MSEMS Service for Exchange server ""%s"":  Winsock connection-reset error%s");
			protected static CStyleEx msemsFailure3 = new CStyleEx(@"%s:  Failure configuring MSEMS Service for Exchange server ""%s"":  Network error%s");
			protected static CStyleEx msemsFailure4 = new CStyleEx(@"%s:  Failure configuring MSEMS Service for Exchange server ""%s"":  Either the Mailbox Alias or the Mailbox Display Name is ambiguous%s");
			protected static CStyleEx msemsFailure5 = new CStyleEx(@"%s:  Failure configuring MSEMS Service for Exchange server ""%s"":  This is known to occur on Exchange Servers when Outlook has been installed and then uninstalled%s");
			protected static CStyleEx msemsFailure1 = new CStyleEx(@"%s:  Failure configuring MSEMS Service for Exchange server ""%s"":  %s");
			protected static CStyleEx tempDirWriteFailure = new CStyleEx(@"%s:  CreateProfile() returned MAPI_E_NOT_FOUND.  This is most likely because the program does not have write access to the directory used to store temporary MAPI Profiles (""%S"").");
			protected static CStyleEx mapiInfFixAccessDeniedFailure2 = new CStyleEx(@"%s:  WritePrivateProfileString() error %lE");
			public static CStyleEx tableIsTooLarge = new CStyleEx(@"CopyMessageProperties:  SaveChanges() error -- Table is too large to handle");
			public static CStyleEx publicFolderSubfolderOperationNotSupported = new CStyleEx(@"_MMAPIOpenReceiveFolder:  GetReceiveFolder() error -- Object does not support the requested operation");
			/// <summary>
			/// Tests the patterns in a fixed order and returns true with the condition at the first
			/// match. Specific matches set stopLooking to true, so callers stop scanning further
			/// lines. The generic MAPI-load and MSEMS matches leave it false, so a later, more
			/// specific line can still add its own condition.
			/// </summary>
			public static bool ParseErrorStringForCondition(string error, out BackupConditionEnum? conditionEnum, out bool stopLooking)
			{
				stopLooking = false;
				conditionEnum = null;
				CStyleMatch match;
				// Set before any specific check, so every early return in this group tells the
				// caller to stop.
				stopLooking = true;
				if ((match = pstOutputTypeConflict1.Match(error)) != null ||
					(match = pstOutputTypeConflict2.Match(error)) != null)
				{
					conditionEnum = BackupConditionEnum.EXBACKUP_PST_OUTPUT_TYPE_CONFLICT;
					return true;
				}
				else if ((match = corruptPST1.Match(error)) != null ||
					(match = corruptPST2.Match(error)) != null)
				{
					conditionEnum = BackupConditionEnum.EXBACKUP_PST_CORRUPT;
					return true;
				}
				else if ((match = inaccessiblePST1.Match(error)) != null ||
					(match = inaccessiblePST3.Match(error)) != null ||
					(match = inaccessiblePST4.Match(error)) != null ||
					(match = inaccessiblePST5.Match(error)) != null ||
					(match = inaccessiblePST6.Match(error)) != null ||
					(match = inaccessiblePST7.Match(error)) != null)
				{
					conditionEnum = BackupConditionEnum.EXBACKUP_PST_INACCESSIBLE;
					return true;
				}
				else if ((match = insufficientPrivileges1.Match(error)) != null ||
					(match = insufficientPrivileges2.Match(error)) != null)
				{
					conditionEnum = BackupConditionEnum.EXBACKUP_INSUFFICIENT_EXCHANGE_PRIVILEGES;
					return true;
				}
				else if ((match = msemsFailure2.Match(error)) != null)
				{
					conditionEnum = BackupConditionEnum.EXBACKUP_FAILURE_CONFIGURING_EXCHANGE_MAPI_WINSOCK;
					return true;
				}
				else if ((match = msemsFailure3.Match(error)) != null)
				{
					conditionEnum = BackupConditionEnum.EXBACKUP_FAILURE_CONFIGURING_EXCHANGE_MAPI_NETWORK;
					return true;
				}
				else if ((match = msemsFailure4.Match(error)) != null)
				{
					conditionEnum = BackupConditionEnum.EXBACKUP_FAILURE_CONFIGURING_EXCHANGE_MAPI_AMBIGUOUS_USER;
					return true;
				}
				else if ((match = msemsFailure5.Match(error)) != null)
				{
					conditionEnum = BackupConditionEnum.EXBACKUP_FAILURE_CONFIGURING_EXCHANGE_MAPI_OUTLOOK;
					return true;
				}
				else if ((match = tempDirWriteFailure.Match(error)) != null)
				{
					conditionEnum = BackupConditionEnum.EXBACKUP_COULD_NOT_WRITE_TO_MESSAGING_TEMP_DIR;
					return true;
				}
				else if ((match = mapiInfFixAccessDeniedFailure2.Match(error)) != null)
				{
					conditionEnum = BackupConditionEnum.EXBACKUP_FAILURE_CONFIGURING_EXCHANGE_MAPI_SVC_INF;
					return true;
				}
				else if ((match = inaccessibleFolder1.Match(error)) != null ||
					(match = inaccessibleFolder2.Match(error)) != null)
				{
					conditionEnum = BackupConditionEnum.EXBACKUP_FOLDER_INACCESSIBLE;
					return true;
				}
				// Reached only when no specific pattern matched, so the generic groups below
				// report without ending the caller's scan.
				stopLooking = false;
				if ((match = mapiFailure1.Match(error)) != null ||
					(match = mapiFailure2.Match(error)) != null ||
					(match = mapiFailure3.Match(error)) != null ||
					(match = mapiFailure4.Match(error)) != null)
				{
					conditionEnum = BackupConditionEnum.EXBACKUP_MAPI_FAILURE;
					return true;
				}
				else if ((match = msemsFailure1.Match(error)) != null)
				{
					conditionEnum = BackupConditionEnum.EXBACKUP_FAILURE_CONFIGURING_EXCHANGE_MAPI;
					return true;
				}
				// No match returns false, with conditionEnum null and stopLooking false.
				return false;
			}
		}
		public MyExbackupSection()
		{
		}
		/// <summary>
		/// Serialization constructor; all stored state is restored by the base class.
		/// </summary>
		public MyExbackupSection(System.Runtime.Serialization.SerializationInfo info,
		   System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
		/// <summary>
		/// Can run more than once on the same section. The log and the per-DN completion codes
		/// build up across calls, while the counts, the error messages and mailboxResults are
		/// replaced. exchangeServerInfo may be null, which turns off the Exchange 2010 / Outlook
		/// 2003 check.
		/// </summary>
		public void Update(IExbackupStatistics statistics, ExbackupCompletion completion, ServerInfo exchangeServerInfo)
		{
			// A null completion is replaced by a placeholder built from nulls and 0, so later
			// reads need no null checks.
			if (completion == null) completion = new ExbackupCompletion(null, null, 0);
			
			uint numFoldersWithErrors = 0;
			// 128 * 1024 = 131072 characters; a longer log is cut to that length and ends with a
			// "...truncated..." marker.
			int MAX_ORIGINAL_LOG_CONTENT_CHARACTERS = 128 * 1024;
			string originalLogContent = completion.OriginalLogContent ?? "";
			if (originalLogContent.Length > MAX_ORIGINAL_LOG_CONTENT_CHARACTERS) originalLogContent = originalLogContent.Substring(0, MAX_ORIGINAL_LOG_CONTENT_CHARACTERS) + "\n\n...truncated...";
			// A log from an earlier call is kept, and the new content follows two lines of 40
			// asterisks.
			if (this.originalLog != null && this.originalLog.Length > 0)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder(this.originalLog);
				sb.AppendLine();
				sb.AppendLine("".PadRight(40, '*'));
				sb.AppendLine("".PadRight(40, '*'));
				sb.AppendLine();
				sb.Append(originalLogContent);
				this.originalLog = sb.ToString();
			}
			else
			{
				this.originalLog = originalLogContent;
			}

			this.numMailboxesProcessed = (uint)statistics.CompletedMailboxes.Length;
			this.numFolders = statistics.TotalFoldersProcessedCount;
			this.numItemsWritten = statistics.TotalItemsSuccessfulCount;
			this.numItemsFailed = statistics.TotalItemsFailedCount;
			this.errorMessages = statistics.ErrorMessages.FormattedMessages;
			this.mapiDllPath = statistics.MapiDllPath;
			this.mapiVersion = statistics.MapiVersion;
			this.versionString = statistics.VersionString;
			// The service INF text goes into the report; any read failure stores the exception
			// text instead, so Update carries on.
			if (!string.IsNullOrEmpty(statistics.MapiSvcInfPath))
			{
				this.mapiSvcInfPath = statistics.MapiSvcInfPath;
				try
				{
					using (StreamReader reader = new StreamReader(this.mapiSvcInfPath))
					{
						this.mapiSvcInfContent = reader.ReadToEnd();
					}
				}
				catch (Exception ex)
				{
					this.mapiSvcInfContent = ex.ToString();
				}
			}

			// For example, ["(E) a", "(W) b"] becomes "* (E) a\n* (W) b", which counts as failed
			// because of "(E)". The Trim then removes the leading "* " for the message.
			string concatenatedErrorMessages = "* " + string.Join("\n* ", this.errorMessages);
			Boolean overallFailure = concatenatedErrorMessages.Contains("(E)");
			string overallFailureMessage = concatenatedErrorMessages.Trim(new char[] { '*', ' ' });

			BackupCondition errorBackupCondition = null;
			BackupConditionSeverity backupConditionSeverity = BackupConditionSeverity.Information;
			// Ladder: no completed mailboxes gives UltraCritical; mailboxes with zero folders and
			// zero items written give Critical; any "(E)" message gives MajorWarning; otherwise
			// the severity stays Information.
			if (this.numMailboxesProcessed == 0) backupConditionSeverity = BackupConditionSeverity.UltraCritical;
			else if ((this.numFolders + this.numItemsWritten) == 0) backupConditionSeverity = BackupConditionSeverity.Critical;
			else if (overallFailure) backupConditionSeverity = BackupConditionSeverity.MajorWarning;

			bool overallError = completion.ExitCode != 0;
			// A nonzero exit is ignored only when the dummy session is incomplete and the code is
			// exactly this value.
			if (overallError && statistics.IsDummySessionIncomplete && completion.ExitCode == unchecked((int)0xC0000005)) overallError = false;
			// An exit error outranks every level of the ladder above.
			if (overallError) backupConditionSeverity = BackupConditionSeverity.UltraCritical;

			// issues 4462  use bcSeverity != 0 so that MSEMS error doesn't show that an error occured when we are carrying on as normal.
			if (backupConditionSeverity != BackupConditionSeverity.Information || overallError)
			{
				// Set only when exchangeServerInfo is non-null, so the Version read below cannot
				// hit a null.
				bool using2003Outlook = false;
				if(exchangeServerInfo != null)
				{
					using2003Outlook = exchangeServerInfo.IsExchange2010;
				}
				
				if (using2003Outlook && OutlookDetector.IsOutlook2003OrEarlier())
				{
					errorBackupCondition = new BackupCondition(backupConditionSeverity, BackupConditionEnum.EXBACKUP_CANNOT_BACKUP_EXCHANGE2010_USING_OUTLOO2003, string.Format("Exchange Server {0}", exchangeServerInfo.Version) , "ExbackupWrapper");
				}
				else
				{
					// Used when the exit code is 0 or cannot be mapped to a value.
					BackupConditionEnum backupConditionEnum = BackupConditionEnum.EXBACKUP_GENERAL_SETUP_ERROR;
					this.exitCode = completion.ExitCode;
					if (completion.ExitCode != 0)
					{
						int exitCodeForOffset = completion.ExitCode;
						// Exit code -1 maps as if it were 1, giving enum value 4401; exit code 7
						// gives 4407.
						if (completion.ExitCode == -1) exitCodeForOffset = 1;
						int enumValue = exitCodeForOffset + 4400;	// the enum is set up to agree with exitcode so that exitcode = exitcodebase + enumvalue

						try
						{
							// -1073741819 is the same value as 0xC0000005 tested above; both
							// listed codes go to EXBACKUP_FATAL_ERROR instead of the offset.
							if (completion.ExitCode == -1073741819) backupConditionEnum = BackupConditionEnum.EXBACKUP_FATAL_ERROR;
							else if (completion.ExitCode == -1073740940) backupConditionEnum = BackupConditionEnum.EXBACKUP_FATAL_ERROR;
							else
								backupConditionEnum = (BackupConditionEnum)Enum.ToObject(typeof(BackupConditionEnum), enumValue);
						}
						catch
						{
						}
						string exitCodeMessage = string.Format(lsExitCodeErrorFormat, completion.ExitCode);
						// The exit-code text is appended directly after a "* " separator.
						overallFailureMessage = overallFailureMessage + "* " + exitCodeMessage;
					}
					// Held rather than added here; it is added at the end only if it carries
					// AdditionalInfo.
					errorBackupCondition = new BackupCondition(backupConditionSeverity, backupConditionEnum, overallFailureMessage, "ExbackupWrapper");
				}
			}

			// Each matching message adds a Critical condition. With exit code 0, a match also
			// drops the pending overall condition, because the specific one replaces it.
			if (overallFailure)
			{
				BackupConditionEnum? backupConditionEnum;
				foreach (string fe in errorMessages)
				{
					bool stopLooking;
					bool stopping = ExbackupErrorParser.ParseErrorStringForCondition(fe, out backupConditionEnum, out stopLooking);
					// Here "stopping" is the parser's match result; stopLooking is what ends the
					// loop.
					if (!stopping) continue;
					if (backupConditionEnum == null) continue;
					base.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, backupConditionEnum.Value, overallFailureMessage, "Exbackup"));
					if (completion.ExitCode == 0 && errorBackupCondition != null) errorBackupCondition = null;
					if (stopLooking) break;
				}
			}
			// Becomes true once any mailbox condition is added; it decides the AdditionalInfo of
			// the overall condition.
			bool showBackupError = false;
			List<WelmeVio.BA.BackupReporting.ExbackupMailboxResult> perMailboxResults = new List<WelmeVio.BA.BackupReporting.ExbackupMailboxResult>();
			foreach (var iems in statistics.CompletedMailboxes)
			{
				if (iems.IsUnknown) continue;
				bool mailboxError = false;

				WelmeVio.BA.BackupReporting.ExbackupMailboxResult emr = new ExbackupMailboxResult();
				emr.ErrorMessages = iems.ErrorMessages.FormattedMessages;
				emr.Folders = iems.FoldersProcessedCount;
				emr.ItemsFailed = iems.ItemsFailedCount;
				emr.ItemsWritten = iems.ItemsSuccessfulCount;
				emr.Name = iems.MailboxName;
				if (iems.Overflowed)
				{
					emr.Name = string.Format("{0} (multiple files)", iems.MailboxName);
					// Despite its name, this counts mailboxes that overflowed into several files.
					numFoldersWithErrors++;
				}

				string concatenatedMailboxErrorMessages = "* " + string.Join("\n* ", emr.ErrorMessages);
				Boolean thisMailboxFailure = concatenatedMailboxErrorMessages.Contains("(E)");

				BackupConditionEnum conditionEnum = BackupConditionEnum.EXBACKUP_GENERAL_MAILBOX_ERROR;
				// The completion is looked up by legacy DN. An empty code falls back to one stored
				// by an earlier Update and stays null if none exists; a non-empty code is stored
				// or replaces the old entry.
				string completionCode = completion[iems.MailboxLegacyDSN];
				if (string.IsNullOrEmpty(completionCode))
					allCompletionCodes.TryGetValue(iems.MailboxLegacyDSN, out completionCode);
				else if (allCompletionCodes.ContainsKey(iems.MailboxLegacyDSN))
				{
					allCompletionCodes[iems.MailboxLegacyDSN] = completionCode;
				}
				else
				{
					allCompletionCodes.Add(iems.MailboxLegacyDSN, completionCode);
				}
				emr.CompletionCode = completionCode;
				int compCodeInt = 0;
				// A positive numeric code maps through an offset of 4300, so code 5 becomes 4305.
				// A non-numeric or non-positive code leaves the general mailbox error, and
				// compCodeInt stays 0.
				if (!string.IsNullOrEmpty(completionCode) && int.TryParse(completionCode, out compCodeInt))
				{
					if (compCodeInt > 0)
					{
						int enumValue = compCodeInt + 4300;	// enum is set up to agree with comp codes
						try
						{
							conditionEnum = (BackupConditionEnum)Enum.ToObject(typeof(BackupConditionEnum), enumValue);
						}
						catch
						{
						}
					}
				}
				// A condition is raised for a positive code or any "(E)" message. The exception is
				// code 21 with no error messages: for example, code 21 with an empty list raises
				// nothing.
				if ((compCodeInt > 0 && (compCodeInt != 21 || emr.ErrorMessages.Length != 0)) || thisMailboxFailure)
				{
					// Severity is Critical for a positive code; otherwise MajorWarning when no
					// folders or no items were written, and MinorWarning when both are nonzero.
					backupConditionSeverity = BackupConditionSeverity.Information;
					if (compCodeInt > 0) backupConditionSeverity = BackupConditionSeverity.Critical;
					else if (emr.Folders == 0 || emr.ItemsWritten == 0) backupConditionSeverity = BackupConditionSeverity.MajorWarning;
					else backupConditionSeverity = BackupConditionSeverity.MinorWarning;

					string singleMailboxFailureMessage = concatenatedMailboxErrorMessages.Trim(new char[] { '*', ' ' });
					if (compCodeInt > 0)
					{
						string completionCodeMessage = string.Format(lsCompletionCodeErrorFormat, compCodeInt);
						singleMailboxFailureMessage = singleMailboxFailureMessage + "* " + completionCodeMessage;
					}
					BackupCondition mailboxBackupCondition = new BackupCondition(backupConditionSeverity, conditionEnum, singleMailboxFailureMessage, "ExbackupWrapper");

					// Same parser pass as for the overall messages. With no completion code, a
					// specific match replaces the general mailbox condition.
					if (thisMailboxFailure)
					{
						BackupConditionEnum? backupConditionEnum;
						foreach (string me in emr.ErrorMessages)
						{
							bool stopLooking;
							bool stopping = ExbackupErrorParser.ParseErrorStringForCondition(me, out backupConditionEnum, out stopLooking);
							if (!stopping) continue;
							if (backupConditionEnum == null) continue;
							base.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, backupConditionEnum.Value, singleMailboxFailureMessage, "Exbackup"));
							showBackupError = true;
							mailboxError = true;
							if (compCodeInt == 0 && mailboxBackupCondition != null) mailboxBackupCondition = null;
							if (stopLooking) break;
						}
					}

					if (mailboxBackupCondition != null)
					{
						base.AddCondition(mailboxBackupCondition);
						showBackupError = true;
						mailboxError = true;
					}
				}
				// A missing completion code always shows the user-port cross, even when conditions
				// were added; otherwise the backup cross appears only when this mailbox added a
				// condition.
				if (string.IsNullOrEmpty(completionCode))
				{
					// show user port cross
					emr.ShowImageAgainstMailbox = WelmeVio.BA.BackupReporting.ExbackupMailboxResult.BackupSelectionResultImage.UserportFailureError;
				}
				else if (mailboxError)
				{
					// show backup cross
					emr.ShowImageAgainstMailbox = WelmeVio.BA.BackupReporting.ExbackupMailboxResult.BackupSelectionResultImage.BackupError;
				}
				perMailboxResults.Add(emr);
			}
			// Replaces any results from an earlier call.
			mailboxResults = perMailboxResults.ToArray();
			// The overall condition is added only when it has AdditionalInfo. If it has none, it
			// gets the localized note when mailbox conditions were shown; otherwise it is dropped.
			if (errorBackupCondition != null)
			{
				if (string.IsNullOrEmpty(errorBackupCondition.AdditionalInfo))
				{
					if (showBackupError)
					{
						errorBackupCondition.AdditionalInfo = lsDueToTheAboveProblemsNoMailboxesWereBackedUp;
					}
				}
				if (!string.IsNullOrEmpty(errorBackupCondition.AdditionalInfo))
				{
					base.AddCondition(errorBackupCondition);
				}
			}
			// An Information condition reports how many mailboxes were split across several PST
			// files.
			if (numFoldersWithErrors > 0)
			{
				base.AddCondition(new BackupCondition(BackupConditionSeverity.Information, BackupConditionEnum.MAILBOX_PST_SIZE_LIMIT_EXCEEDED, string.Format("{0} mailbox(es) overflowed into multiple files due to pst format limits", numFoldersWithErrors), "exbackup"));
			}
		}
    }
}
