/*
 * Loads, merges and saves the sets of wbadmin message texts, where each field holds the known
 * wordings of one kind of message for a given Windows release and culture. Get resolves the OS and
 * DOS code page, and the static Read then opens the archive at ParentZipFilename. It opens that
 * archive's 2.dat entry as an inner archive, reads the entry named by MakeFilename and fills the
 * fields through the instance Read. Write stores one set in the archive at ZipFilename using the
 * same count-then-lines layout. Both directions rely on one fixed field order, so the instance
 * Read and Write lists must always change together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using WelmeVio.Text;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Zip;
using WelmeVio.SupportedApplications;
using WelmeVio.Data.Compression;
using WelmeVio.Preferences;

namespace WelmeVio.BA.WinImage
{
	/// <summary>
	/// Instances are plain data: every field is a public array that callers read directly and that
	/// Join, Read and Write replace as whole arrays.
	/// </summary>
	[Serializable()]
	public class WbadminStrings
	{
        /// <summary>
        /// Runs once, before the first instance or static member of the class is used, so the copy
        /// is attempted before ZipFilename or any other static member is touched.
        /// </summary>
        static WbadminStrings()
        {
            // in development the files aren't copied to bin so we do it from the parent folder
            WelmeVio.IO.FileRoutines.CopyFileFromParentIfDoesntExist("wbadmin.dat");
        }

		/// <summary>
		/// Builds a set filled from the archive for os and culture. A null dosEncoding falls back
		/// to EncodingEx.GetDosEncoding(), and os may be Autodetect, which GetRealOS resolves
		/// later. When the archive is absent, the constructor call throws
		/// MissingWbadminLanguageFileException.
		/// </summary>
		public static WbadminStrings Get(
			OperatingSystem os,
			string culture,
			Encoding dosEncoding)
		{
			return new WbadminStrings(
				os,
				culture,
				dosEncoding ?? EncodingEx.GetDosEncoding());
		}

		/// <summary>
		/// Every field starts as an empty array rather than null, so a set made with the
		/// parameterless constructor can go straight into join or WriteStringArray.
		/// </summary>
		public string[] copyright = new string[]{};
		public string[] commandsSupported = new string[]{};
		public string[] summaryOfBackup = new string[]{};
		public string[] volumeInformationStarting = new string[]{};
		public string[] thisWouldBackup = new string[]{};
		public string[] consistencyCheck = new string[]{};
		public string[] consistencyCheckFailed = new string[]{};
		public string[] consistencyApplicationsNotBackedUp = new string[]{};
		public string[] formattingMedia = new string[]{};
		public string[] volumeIdentifyFiles = new string[]{};
		public string[] volumeSuccessful = new string[]{};
		public string[] volumeFailed = new string[]{};
		public string[] volumeProgress = new string[]{};
		public string[] deletedItems = new string[]{};
		public string[] compacting = new string[]{};
		public string[] backupStarting = new string[]{};
		public string[] backupSuccessful = new string[]{};
		public string[] backupCompletedWithErrors = new string[]{};
		public string[] backupStopped = new string[]{};
		public string[] verificationProgress = new string[]{};
		public string[] vss = new string[]{};
		public string[] systemStateScanStart = new string[]{};
		public string[] systemStateScanComplete = new string[]{};
		public string[] systemStateScanProgress = new string[]{};
		public string[] systemStateBackupStart = new string[]{};
		public string[] systemStateBackupProgress = new string[]{};
		public string[] systemStateBackupSuccessful = new string[]{};
		public string[] systemStateBackupFailed = new string[]{};
		public string[] knownErrorMessages = new string[]{};
		public string[] errors1 = new string[]{};
		public string[] errors2 = new string[]{};
		public string[] errors3 = new string[]{};
		public string[] warnings = new string[]{};
		public string[] userPrompts = new string[]{};
		public string[] promptEndBackup = new string[]{};
		public string[] promptDriveEmpty = new string[]{};
		public string[] promptInsertMedia = new string[]{};
		public string[] promptFormat = new string[]{};
		public string[] promptFormatFailed = new string[]{};
		public string[] promptMediaCannotBeFormattedPartOfSet = new string[]{};
		public string[] versions = new string[]{};
		public string[] application = new string[]{};
		public string[] component = new string[]{};
		public string[] volume = new string[]{};
		public string[] volume2 = new string[]{};
		public string[] volume3 = new string[]{};
		public string[] stringsToHide = new string[]{};
		public string[] applicationBackupStarted = new string[]{};
		public string[] applicationBackupCanceled = new string[]{};
		public string[] applicationBackupSucceeded = new string[]{};
		public string[] applicationBackupSucceededWithError = new string[]{};
		public string[] applicationBackupFailed = new string[]{};
		public string[] enumeratingFilesFor = new string[]{};
		public string[] copyingFilesProgress = new string[]{};
		public string[] backupOfSucceeded = new string[]{};
		public string[] backupOfFailed = new string[]{};
		public string[] componentSkippedDuringShadowCopy = new string[]{};
		public string[] vmPutInSavedState = new string[]{};
		public string[] virtualMachine = new string[]{};
		public string[] notEnoughSpace = new string[]{};
		public string[] couldNotBeCreated = new string[]{};
		public string[] volumeLargerThan = new string[]{};
		public string[] specifiedLocationFormatted = new string[]{};
		public string[] volumeInaccessible = new string[]{};
		public string[] failureInPreparing = new string[]{};
		/// <summary>
		/// This field and cannotFindSector carry English defaults and appear in neither the
		/// instance Read list nor the Write list, so a set loaded from the archive keeps these
		/// texts, while Join merges them like any other field.
		/// </summary>
		public string[] sparseFileError = new string[]{"The version does not support this version of the file format"};
		public string[] cannotFindSector = new string[]{"The drive cannot find the sector requested"};

		/// <summary>
		/// Fills the new instance through the static Read; any exception from opening the archive
		/// escapes the constructor, so Get never hands back a partly loaded set.
		/// </summary>
		private WbadminStrings(OperatingSystem os, string culture, Encoding dosEncoding)
		{
			Read(this, os, culture, dosEncoding);
		}

		/// <summary>
		/// Leaves every field at its declared default; Join builds its result through this
		/// constructor plus an object initializer.
		/// </summary>
		public WbadminStrings()
		{
		}

		/// <summary>
		/// Merges two arrays into a new one: all of a in its order, then each element of b not
		/// already present, compared with case-sensitive string equality. Example: a = {"x", "y"}
		/// and b = {"y", "z"} give {"x", "y", "z"}. Duplicates already inside a are kept, and a
		/// null a makes the List constructor throw.
		/// </summary>
		private static string[] join(string[] a, string[] b)
		{
			var joined = new List<string>(a);

			foreach (var s in b)
			{
				if (!joined.Contains(s))
				{
					joined.Add(s);
				}
			}

			return joined.ToArray();
		}

		/// <summary>
		/// Returns a new set whose fields are each the join of the matching fields of a and b, with
		/// a's entries first; neither input is changed. A field added to the class has to be listed
		/// here too, or the merged set holds only that field's declared default.
		/// </summary>
		public static WbadminStrings Join(WbadminStrings a, WbadminStrings b)
		{
			return new WbadminStrings
			{
				copyright =												join(a.copyright, b.copyright),
				commandsSupported =										join(a.commandsSupported, b.commandsSupported),
				summaryOfBackup =										join(a.summaryOfBackup, b.summaryOfBackup),
				volumeInformationStarting =								join(a.volumeInformationStarting, b.volumeInformationStarting),
				thisWouldBackup =										join(a.thisWouldBackup, b.thisWouldBackup),
				consistencyCheck =										join(a.consistencyCheck, b.consistencyCheck),
				consistencyCheckFailed =								join(a.consistencyCheckFailed, b.consistencyCheckFailed),
				consistencyApplicationsNotBackedUp =					join(a.consistencyApplicationsNotBackedUp, b.consistencyApplicationsNotBackedUp),
				formattingMedia =										join(a.formattingMedia, b.formattingMedia),
				volumeIdentifyFiles =									join(a.volumeIdentifyFiles, b.volumeIdentifyFiles),
				volumeSuccessful =										join(a.volumeSuccessful, b.volumeSuccessful),
				volumeFailed =											join(a.volumeFailed, b.volumeFailed),
				volumeProgress =										join(a.volumeProgress, b.volumeProgress),
				deletedItems =											join(a.deletedItems, b.deletedItems),
				compacting =											join(a.compacting, b.compacting),
				backupStarting =										join(a.backupStarting, b.backupStarting),
				backupSuccessful =										join(a.backupSuccessful, b.backupSuccessful),
				backupCompletedWithErrors =								join(a.backupCompletedWithErrors, b.backupCompletedWithErrors),
				backupStopped =											join(a.backupStopped, b.backupStopped),
				verificationProgress =									join(a.verificationProgress, b.verificationProgress),
				vss =													join(a.vss, b.vss),
				systemStateScanStart =									join(a.systemStateScanStart, b.systemStateScanStart),
				systemStateScanComplete =								join(a.systemStateScanComplete, b.systemStateScanComplete),
				systemStateScanProgress =								join(a.systemStateScanProgress, b.systemStateScanProgress),
				systemStateBackupStart =								join(a.systemStateBackupStart, b.systemStateBackupStart),
				systemStateBackupProgress =								join(a.systemStateBackupProgress, b.systemStateBackupProgress),
				systemStateBackupSuccessful =							join(a.systemStateBackupSuccessful, b.systemStateBackupSuccessful),
				systemStateBackupFailed =								join(a.systemStateBackupFailed, b.systemStateBackupFailed),
				knownErrorMessages =									join(a.knownErrorMessages, b.knownErrorMessages),
				errors1 =												join(a.errors1, b.errors1),
				errors2 =												join(a.errors2, b.errors2),
				errors3 =												join(a.errors3, b.errors3),
				warnings =												join(a.warnings, b.warnings),
				userPrompts =											join(a.userPrompts, b.userPrompts),
				promptEndBackup =										join(a.promptEndBackup, b.promptEndBackup),
				promptDriveEmpty =										join(a.promptDriveEmpty, b.promptDriveEmpty),
				promptInsertMedia =										join(a.promptInsertMedia, b.promptInsertMedia),
				promptFormat =											join(a.promptFormat, b.promptFormat),
				promptFormatFailed =									join(a.promptFormatFailed, b.promptFormatFailed),
				promptMediaCannotBeFormattedPartOfSet =					join(a.promptMediaCannotBeFormattedPartOfSet, b.promptMediaCannotBeFormattedPartOfSet),
				versions =												join(a.versions, b.versions),
				application =											join(a.application, b.application),
				component =												join(a.component, b.component),
				volume =												join(a.volume, b.volume),
				volume2 =												join(a.volume2, b.volume2),
				volume3 =												join(a.volume3, b.volume3),
				stringsToHide =											join(a.stringsToHide, b.stringsToHide),
				applicationBackupStarted =								join(a.applicationBackupStarted, b.applicationBackupStarted),
				applicationBackupCanceled =								join(a.applicationBackupCanceled, b.applicationBackupCanceled),
				applicationBackupSucceeded =							join(a.applicationBackupSucceeded, b.applicationBackupSucceeded),
				applicationBackupSucceededWithError =					join(a.applicationBackupSucceededWithError, b.applicationBackupSucceededWithError),
				applicationBackupFailed =								join(a.applicationBackupFailed, b.applicationBackupFailed),
				enumeratingFilesFor =									join(a.enumeratingFilesFor, b.enumeratingFilesFor),
				copyingFilesProgress =									join(a.copyingFilesProgress, b.copyingFilesProgress),
				backupOfSucceeded =										join(a.backupOfSucceeded, b.backupOfSucceeded),
				backupOfFailed =										join(a.backupOfFailed, b.backupOfFailed),
				componentSkippedDuringShadowCopy =						join(a.componentSkippedDuringShadowCopy, b.componentSkippedDuringShadowCopy),
				vmPutInSavedState =										join(a.vmPutInSavedState, b.vmPutInSavedState),
				virtualMachine =										join(a.virtualMachine, b.virtualMachine),
				notEnoughSpace =										join(a.notEnoughSpace, b.notEnoughSpace),
				couldNotBeCreated =										join(a.couldNotBeCreated, b.couldNotBeCreated),
				volumeLargerThan =										join(a.volumeLargerThan, b.volumeLargerThan),
				specifiedLocationFormatted =							join(a.specifiedLocationFormatted, b.specifiedLocationFormatted),
				volumeInaccessible =									join(a.volumeInaccessible, b.volumeInaccessible),
				failureInPreparing =									join(a.failureInPreparing, b.failureInPreparing),
				sparseFileError =										join(a.sparseFileError, b.sparseFileError),
				cannotFindSector =										join(a.cannotFindSector, b.cannotFindSector)
			};
		}

		/// <summary>
		/// Packs its arguments into an array through params, so arr(x, y) yields a two-element
		/// array and arr(x) a one-element one.
		/// </summary>
		static T[] arr<T>(params T[] a)
		{
			return a;
		}

		/// <summary>
		/// Assigns English texts to a subset of the fields, while fields it does not touch keep
		/// their current values. Most assignments are single-element arrays, but vss and
		/// systemStateScanStart each get two alternative wordings.
		/// </summary>
		private void SetupEnglishDefaults()
		{
			//wbadmin 1.0 - Backup command-line tool[CR][CR]
			//(C) Copyright 2004 Microsoft Corp.[CR][CR]
			copyright = arr("wbadmin 1.0 - Backup command-line tool\\r\\n" +
				"(C) Copyright 2004 Microsoft Corp.\\r\\n\\r\\n");

			//=---- Commands Supported ----[CR][CR]
			commandsSupported = arr("=---- Commands Supported ----\\r\\n\\r\\n");

			//[CR]Summary of backup:[CR]
			//------------------[CR][CR]
			summaryOfBackup = arr("\\r\\nSummary of backup:\\r\\n" +
				"------------------\\r\\n\\r\\n");

			//Retrieving volume information...[CR][CR]
			volumeInformationStarting = arr("Retrieving volume information...\\r\\n\\r\\n");

			//This would backup volume %1 to %2.[CR][CR]
			thisWouldBackup = arr("This would backup volume %1 to %2.\\r\\n\\r\\n");

			//@Please wait while files to backup for volume %1 are identified.
			volumeIdentifyFiles = arr("@Please wait while files to backup for volume %1 are identified.");

			//Backup of volume %1 completed successfully.[CR]
			volumeSuccessful = arr("Backup of volume %1 completed successfully.\\r\\n");

			//Backup of volume %1 could not be completed. Error: %2
            volumeFailed = arr("Backup of volume %1 could not be completed. Error: %2\\r\\n\\r\\n");

			//Running backup of volume %1, copied (%2!lu!%%).[CR]
			volumeProgress = arr("Running backup of volume %1, copied (%2!lu!%%).\\r\\n");

			//Windows Server Backup is updating the backup for deleted items. [CR]
			//This might take a few minutes.[CR]
			deletedItems = arr("Windows Server Backup is updating the backup for deleted items. \\r\\n" +
				"This might take a few minutes.\\r\\n");

			//Compacting the virtual hard disk for volume %1, completed (%2!lu!%%).
			compacting = arr("Compacting the virtual hard disk for volume %1, completed (%2!lu!%%).");

			//Backup to %1 is starting.[CR][CR]
			backupStarting = arr("Backup to %1 is starting.\\r\\n\\r\\n");

			//Backup completed successfully.[CR]
			backupSuccessful = arr("Backup completed successfully.\\r\\n");

			//The backup operation completed with errors.[CR]
			backupCompletedWithErrors = arr("The backup operation completed with errors.\\r\\n");

			//[CR]Backup stopped before completing.[CR]
			backupStopped = arr("\\r\\nBackup stopped before completing.\\r\\n");

			//Running shadow copy of volumes requested for backup.[CR]
			vss = new string[]{
                                  "Running shadow copy of volumes requested for backup.\\r\\n",
				//Creating the shadow copy of volumes requested for backup.[CR]
				"Creating the shadow copy of volumes requested for backup.\\r\\n"};

			//Identifying system state files to backup (This may take a few minutes)...[CR]
			systemStateScanStart = arr("Identifying system state files to backup (This may take a few minutes)...\\r\\n",
				//Starting to back up the system state
				"Starting to back up the system state");

			//Search for system state files complete[CR]
			//Starting backup of files[CR]
			systemStateScanComplete = arr("Search for system state files complete\\r\\n" +
				"Starting backup of files\\r\\n");

			//Found (%1!lu!) files[CR]
			systemStateScanProgress = arr("Found (%1!lu!) files\\r\\n");

			//Starting to back up the system state [%1]...[CR]
			systemStateBackupStart = arr("Starting to back up the system state [%1]...\\r\\n");

			//Overall progress: %1!lu!%%.
			systemStateBackupProgress = arr("Overall progress: %1!lu!%%.");

			//The backup of the system state successfully completed
			systemStateBackupSuccessful = arr("The backup of the system state successfully completed");

			//The backup of the system state failed
			systemStateBackupFailed = arr("The backup of the system state failed");

			//Verification %1!lu!%% complete...[CR]
			verificationProgress = arr("Verification %1!lu!%% complete...\\r\\n");

			//Are you sure you want to end the current backup before it is finished?[CR]
			//[Y] Yes [N] No %0[CR]
			promptEndBackup = new string[]{"Are you sure you want to end the current backup before it is finished?\\r\\n" +
				"[Y] Yes [N] No %0\\r\\n"};

			//The drive is empty. To continue, insert media and then press [C]. To exit, [CR]
			//press [E].[CR]
			//[C] Continue [E] Exit %0[CR]
			promptDriveEmpty = new string[]{"The drive is empty. To continue, insert media and then press [C]. To exit, \\r\\n" +
				"press [E].\\r\\n" +
				"[C] Continue [E] Exit %0\\r\\n"};

			//Insert the new media into drive %1. To continue, press [C] after inserting new [CR]
			//media. To exit, press [E].[CR]
			//[C] Continue [E] Exit %0[CR]
			promptInsertMedia = new string[]{"Insert the new media into drive %1. To continue, press [C] after inserting new \\r\\n" +
				"media. To exit, press [E].\\r\\n" +
				"[C] Continue [E] Exit %0\\r\\n"};

			//WARNING:[CR][CR]
			//Media in drive %1 labeled %2 will be formatted. Any data on the media will be [CR]
			//lost. Are you sure you want to use the current media? Press [Y] to use current [CR]
			//media, [N] to replace with different media. [CR]
			//[Y] Yes [N] No %0[CR][CR]
			promptFormat = new string[]{"WARNING:\\r\\n\\r\\n" +
				"Media in drive %1 labeled %2 will be formatted. Any data on the media will be \\r\\n" +
				"lost. Are you sure you want to use the current media? Press [Y] to use current \\r\\n" +
				"media, [N] to replace with different media. \\r\\n" +
				"[Y] Yes [N] No %0\\r\\n\\r\\n"};
		}

		private string ReadString(TextReader reader)
		{
			return reader.ReadLine();
		}

		/// <summary>
		/// Reads one field of the file, stored as a line holding a count followed by that many
		/// lines. A first line that is not an integer becomes the field's only element instead.
		/// Example: lines "2", "A", "B" give {"A", "B"}, while a line "Backup done" gives {"Backup
		/// done"}, and the next field starts on the following line.
		/// </summary>
		private string[] ReadStringArray(TextReader reader)
		{
			var countString = reader.ReadLine();
			int count;

			try
			{
				// int.Parse throws on a non-numeric line and also on the null that ReadLine
				// returns at end of input; both land in the catch, so reading past the end yields
				// {null}.
				count = int.Parse(countString);
			}
			catch
			{
				return new[] { countString };
			}

			// A negative count passes the parse but makes this allocation throw outside the try,
			// so that error reaches the caller.
			var result = new string[count];

			for (var i = 0; i < count; ++i)
			{
				// If the input ends early, ReadLine returns null and the remaining elements stay
				// null without any error.
				result[i] = reader.ReadLine();
			}

			return result;
		}

		private void WriteString(StreamWriter writer, string s)
		{
			writer.WriteLine(s);
		}

		/// <summary>
		/// Writes the layout ReadStringArray expects: the count line, then one line per element. An
		/// element containing a line break would be read back as several elements and shift every
		/// later field. A null element is written as an empty line and reads back as an empty
		/// string.
		/// </summary>
		private void WriteStringArray(StreamWriter writer, string[] array)
		{
			writer.WriteLine(array.Length.ToString());

			for (var i = 0; i < array.Length; ++i)
			{
				writer.WriteLine(array[i]);
			}
		}

		/// <summary>
		/// Fills the fields in the fixed file order, which differs from the declaration order. Each
		/// call consumes the lines of exactly one field, so this list must match Write entry for
		/// entry; reordering either list assigns texts to the wrong fields.
		/// </summary>
		private void Read(TextReader reader)
		{
			copyright = ReadStringArray(reader);
			commandsSupported = ReadStringArray(reader);
			summaryOfBackup = ReadStringArray(reader);
			volumeInformationStarting = ReadStringArray(reader);
			thisWouldBackup = ReadStringArray(reader);
			consistencyCheck = ReadStringArray(reader);
			consistencyCheckFailed = ReadStringArray(reader);
			consistencyApplicationsNotBackedUp = ReadStringArray(reader);
			formattingMedia = ReadStringArray(reader);
			volumeSuccessful = ReadStringArray(reader);
			volumeFailed = ReadStringArray(reader);
			volumeProgress = ReadStringArray(reader);
			backupStarting = ReadStringArray(reader);
			backupSuccessful = ReadStringArray(reader);
			backupCompletedWithErrors = ReadStringArray(reader);
			backupStopped = ReadStringArray(reader);
			vss = ReadStringArray(reader);
			systemStateScanStart = ReadStringArray(reader);
			systemStateScanComplete = ReadStringArray(reader);
			systemStateScanProgress = ReadStringArray(reader);
			verificationProgress = ReadStringArray(reader);
			knownErrorMessages = ReadStringArray(reader);
			errors1 = ReadStringArray(reader);
			errors2 = ReadStringArray(reader);
			errors3 = ReadStringArray(reader);
			warnings = ReadStringArray(reader);
			userPrompts = ReadStringArray(reader);
			promptEndBackup = ReadStringArray(reader);
			promptDriveEmpty = ReadStringArray(reader);
			promptInsertMedia = ReadStringArray(reader);
			promptFormat = ReadStringArray(reader);
			promptFormatFailed = ReadStringArray(reader);
			promptMediaCannotBeFormattedPartOfSet = ReadStringArray(reader);
			versions = ReadStringArray(reader);
			application = ReadStringArray(reader);
			component = ReadStringArray(reader);
			volume = ReadStringArray(reader);
			volume2 = ReadStringArray(reader);
			volume3 = ReadStringArray(reader);
			deletedItems = ReadStringArray(reader);
			volumeIdentifyFiles = ReadStringArray(reader);
			compacting = ReadStringArray(reader);
			systemStateBackupProgress = ReadStringArray(reader);
			systemStateBackupSuccessful = ReadStringArray(reader);
			systemStateBackupFailed = ReadStringArray(reader);
			systemStateBackupStart = ReadStringArray(reader);
			stringsToHide = ReadStringArray(reader);
			applicationBackupStarted = ReadStringArray(reader);
			applicationBackupCanceled = ReadStringArray(reader);
			applicationBackupSucceeded = ReadStringArray(reader);
			applicationBackupSucceededWithError = ReadStringArray(reader);
			applicationBackupFailed = ReadStringArray(reader);
			enumeratingFilesFor = ReadStringArray(reader);
			copyingFilesProgress = ReadStringArray(reader);
			backupOfSucceeded = ReadStringArray(reader);
			backupOfFailed = ReadStringArray(reader);
			componentSkippedDuringShadowCopy = ReadStringArray(reader);
			vmPutInSavedState = ReadStringArray(reader);
			virtualMachine = ReadStringArray(reader);
			notEnoughSpace = ReadStringArray(reader);
			volumeLargerThan = ReadStringArray(reader);
			specifiedLocationFormatted = ReadStringArray(reader);
			volumeInaccessible = ReadStringArray(reader);
			failureInPreparing = ReadStringArray(reader);
			couldNotBeCreated = ReadStringArray(reader);
		}

		/// <summary>
		/// Mirror of the instance Read: emits the same fields in the same order, each with its
		/// count line, so the file always uses the counted form.
		/// </summary>
		private void Write(StreamWriter writer)
		{
			WriteStringArray(writer, copyright);
			WriteStringArray(writer, commandsSupported);
			WriteStringArray(writer, summaryOfBackup);
			WriteStringArray(writer, volumeInformationStarting);
			WriteStringArray(writer, thisWouldBackup);
			WriteStringArray(writer, consistencyCheck);
			WriteStringArray(writer, consistencyCheckFailed);
			WriteStringArray(writer, consistencyApplicationsNotBackedUp);
			WriteStringArray(writer, formattingMedia);
			WriteStringArray(writer, volumeSuccessful);
			WriteStringArray(writer, volumeFailed);
			WriteStringArray(writer, volumeProgress);
			WriteStringArray(writer, backupStarting);
			WriteStringArray(writer, backupSuccessful);
			WriteStringArray(writer, backupCompletedWithErrors);
			WriteStringArray(writer, backupStopped);
			WriteStringArray(writer, vss);
			WriteStringArray(writer, systemStateScanStart);
			WriteStringArray(writer, systemStateScanComplete);
			WriteStringArray(writer, systemStateScanProgress);
			WriteStringArray(writer, verificationProgress);
			WriteStringArray(writer, knownErrorMessages);
			WriteStringArray(writer, errors1);
			WriteStringArray(writer, errors2);
			WriteStringArray(writer, errors3);
			WriteStringArray(writer, warnings);
			WriteStringArray(writer, userPrompts);
			WriteStringArray(writer, promptEndBackup);
			WriteStringArray(writer, promptDriveEmpty);
			WriteStringArray(writer, promptInsertMedia);
			WriteStringArray(writer, promptFormat);
			WriteStringArray(writer, promptFormatFailed);
			WriteStringArray(writer, promptMediaCannotBeFormattedPartOfSet);
			WriteStringArray(writer, versions);
			WriteStringArray(writer, application);
			WriteStringArray(writer, component);
			WriteStringArray(writer, volume);
			WriteStringArray(writer, volume2);
			WriteStringArray(writer, volume3);
			WriteStringArray(writer, deletedItems);
			WriteStringArray(writer, volumeIdentifyFiles);
			WriteStringArray(writer, compacting);
			WriteStringArray(writer, systemStateBackupProgress);
			WriteStringArray(writer, systemStateBackupSuccessful);
			WriteStringArray(writer, systemStateBackupFailed);
			WriteStringArray(writer, systemStateBackupStart);
			WriteStringArray(writer, stringsToHide);
			WriteStringArray(writer, applicationBackupStarted);
			WriteStringArray(writer, applicationBackupCanceled);
			WriteStringArray(writer, applicationBackupSucceeded);
			WriteStringArray(writer, applicationBackupSucceededWithError);
			WriteStringArray(writer, applicationBackupFailed);
			WriteStringArray(writer, enumeratingFilesFor);
			WriteStringArray(writer, copyingFilesProgress);
			WriteStringArray(writer, backupOfSucceeded);
			WriteStringArray(writer, backupOfFailed);
			WriteStringArray(writer, componentSkippedDuringShadowCopy);
			WriteStringArray(writer, vmPutInSavedState);
			WriteStringArray(writer, virtualMachine);
			WriteStringArray(writer, notEnoughSpace);
			WriteStringArray(writer, volumeLargerThan);
			WriteStringArray(writer, specifiedLocationFormatted);
			WriteStringArray(writer, volumeInaccessible);
			WriteStringArray(writer, failureInPreparing);
			WriteStringArray(writer, couldNotBeCreated);
		}

		/// <summary>
		/// Path of the outer language archive in the installation folder. When the file is missing
		/// there and the folder itself is named tests (any case, trailing backslash ignored), the
		/// same file name in the parent folder is used if it exists. Example: C:\App\Tests\ with no
		/// file tries C:\App\PrineRex.dat. The path is returned whether or not the file exists, and
		/// callers check.
		/// </summary>
		internal static string ParentZipFilename
		{
			get
			{
				var installationPath = BasicPreferences.GetInstance().InstallationPath;
				var result = Path.Combine(installationPath, "PrineRex.dat");

				if (!File.Exists(result) && Path.GetFileName(installationPath.TrimEnd('\\')).ToLower() == "tests")
				{
					var aboveResult = Path.Combine(new DirectoryInfo(installationPath).Parent.FullName, "PrineRex.dat");
					if (File.Exists(aboveResult))
						return aboveResult;
				}

				return result;
			}
		}

		/// <summary>
		/// Archive path that Write updates in the installation folder; unlike ParentZipFilename, it
		/// has no tests-folder fallback.
		/// </summary>
		internal static string ZipFilename
		{
			get
			{
				return Path.Combine(BasicPreferences.GetInstance().InstallationPath, "wbadmin.dat");
			}
		}

		/// <summary>
		/// Maps the detected Windows version to an OperatingSystem value, and splits the Windows 10
		/// family and later server releases further by ReleaseId.
		/// </summary>
		public static OperatingSystem AutodetectOS()
		{
			switch (WindowsInfo.Instance.WindowsVersion)
			{
				case WindowsVersion.WindowsVista:
					return OperatingSystem.Vista;
				case WindowsVersion.Windows2008:
					return OperatingSystem.Server2008;
				case WindowsVersion.Windows7:
					return OperatingSystem.Windows7;
				case WindowsVersion.Windows2008r2:
					return OperatingSystem.Server2008r2;
				case WindowsVersion.Windows8:
					return OperatingSystem.Windows8;
				case WindowsVersion.Windows2012:
					return OperatingSystem.Server2012;
				case WindowsVersion.Windows8Point1:
					return OperatingSystem.Windows8Point1;
				case WindowsVersion.Windows2012r2:
					return OperatingSystem.Server2012r2;
				case WindowsVersion.WindowsTen:
                case WindowsVersion.Windows2016:
                case WindowsVersion.Windows2019:
                case WindowsVersion.Windows2022:
                case WindowsVersion.Windows11:
                    {
                        // With no ReleaseId, Windows2016 maps to Windows1607, Windows2019 to
                        // Windows1809, and every other version in this group to Windows2004.
                        if (string.IsNullOrWhiteSpace(WindowsInfo.Instance.ReleaseId))
                        {
                            if (WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows2016)
                                return OperatingSystem.Windows1607;
                            if (WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows2019)
                                return OperatingSystem.Windows1809;
                            if (WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows2022)
                                return OperatingSystem.Windows2004;

                            return OperatingSystem.Windows2004;
                        }

                        // The checks run from newest to oldest and compare ReleaseId as text, not
                        // as a number, so the first threshold it reaches or passes wins. Example:
                        // "1909" is below "2004" but not below "1903", giving Windows1903, and
                        // "1803" falls through to Windows1703. Anything below "1511" gives
                        // Windows1507.
                        if (0 <= string.Compare(WindowsInfo.Instance.ReleaseId, "2004", StringComparison.InvariantCultureIgnoreCase))
                            return OperatingSystem.Windows2004;
                        if (0 <= string.Compare(WindowsInfo.Instance.ReleaseId, "1903", StringComparison.InvariantCultureIgnoreCase))
                            return OperatingSystem.Windows1903;
                        if (0 <= string.Compare(WindowsInfo.Instance.ReleaseId, "1809", StringComparison.InvariantCultureIgnoreCase))
                            return OperatingSystem.Windows1809;
                        if (0 <= string.Compare(WindowsInfo.Instance.ReleaseId, "1703", StringComparison.InvariantCultureIgnoreCase))
                            return OperatingSystem.Windows1703;
                        if (0 <= string.Compare(WindowsInfo.Instance.ReleaseId, "1607", StringComparison.InvariantCultureIgnoreCase))
                            return OperatingSystem.Windows1607;
                        if (0 <= string.Compare(WindowsInfo.Instance.ReleaseId, "1511", StringComparison.InvariantCultureIgnoreCase))
                            return OperatingSystem.Windows1511;

                        return OperatingSystem.Windows1507;
                    }

				// Any other WindowsVersion value is treated as Windows2004.
				default:
					return OperatingSystem.Windows2004;
			}
		}

        /// <summary>
        /// Resolves Autodetect to the running system and folds Vista into Server2008, so both share
        /// the server2008 texts. Read, Write, GetCulturesForOs and GetPrefixForOs each call this
        /// before choosing a file.
        /// </summary>
        static OperatingSystem GetRealOS(OperatingSystem os)
        {
            if (os == OperatingSystem.Autodetect)
                os = AutodetectOS();

            return os == OperatingSystem.Vista ? OperatingSystem.Server2008 : os;
		}

		/// <summary>
		/// Gets list of cultures for the given operating system
		/// </summary>
		public static string[] GetCulturesForOs(OperatingSystem os)
		{
			os = GetRealOS(os);

			var languagesZipFile = new DiskFile(ParentZipFilename);

			// A missing archive surfaces as MissingWbadminLanguageFileException rather than as a
			// file-system error from the archive code.
			if (!languagesZipFile.Exists)
				throw new MissingWbadminLanguageFileException();

            // Opens the outer archive with its password, takes its 2.dat entry and opens that as a
            // second archive. Only file names are read from it here, and this path sets no inner
            // password.
            AbstractFile[] files = ((AbstractFolder)new ZipArchive(
                new ZipArchive(languagesZipFile) { DefaultDecryptionPassword = "<OUTER_ARCHIVE_PASSWORD>" }.GetFile("2.dat"))
                ).GetFiles(false);

			var retVal = new ArrayList();
			string osPrefix = GetPrefixForOs(os);

			foreach (AbstractFile file in files)
			{
                // The trailing hyphen in each prefix keeps families apart, so "server2008-" does
                // not match "server2008r2-de-DE.txt".
                if (!file.Name.StartsWith(osPrefix))
                    continue;

				// The culture is the rest of the name up to its first dot. Example:
				// "server2012-de-DE.txt" with prefix "server2012-" gives "de-DE".
				retVal.Add(file.Name.Substring(osPrefix.Length).Split('.')[0]);
			}

			return (string[])retVal.ToArray(typeof(string));
		}

		/// <summary>
		/// Loads one set from the nested archive: the outer archive with one password, its 2.dat
		/// entry as an inner archive with a second password, then the entry named by MakeFilename
		/// for the resolved OS and culture.
		/// </summary>
		internal static void Read(
			WbadminStrings strings,
			OperatingSystem os,
			string culture,
			Encoding dosEncoding)
		{
			os = GetRealOS(os);
			
			var languagesZipFile = new DiskFile(ParentZipFilename);
			if (!languagesZipFile.Exists)
				throw new MissingWbadminLanguageFileException();

            var languagesZipFileZip = new ZipArchive(((AbstractFolder)new ZipArchive(languagesZipFile) { DefaultDecryptionPassword = "<OUTER_ARCHIVE_PASSWORD>" }).GetFile("2.dat"));
            languagesZipFileZip.DefaultDecryptionPassword = "<INNER_ARCHIVE_PASSWORD>";
			Stream stream = ((AbstractFolder)languagesZipFileZip).GetFile(MakeFilename(os, culture)).OpenRead();

			// The entry is decoded as UTF-8, then the whole text is encoded into dosEncoding and
			// decoded back. Characters that code page cannot hold are changed by that encoding's
			// fallback, so the loaded texts only contain what the DOS code page can represent.
			TextReader reader = new StreamReader(stream, Encoding.UTF8);
			reader = new StringReader(dosEncoding.GetString(dosEncoding.GetBytes(reader.ReadToEnd())));

			// The whole text already sits in the StringReader, so the instance Read parses from
			// memory, and closing the entry stream afterwards releases the archive entry.
			strings.Read(reader);

			reader.Close();
			stream.Close();
		}

		/// <summary>
		/// Stores one set as a text entry in the archive at ZipFilename, named by the same scheme
		/// Read uses. The entry gets the highest compression level and WinZipAes encryption under
		/// the inner password.
		/// </summary>
		public static void Write(
			WbadminStrings strings,
			OperatingSystem os,
			string culture)
		{
			os = GetRealOS(os);
			
			var zipFile = new ZipArchive(new DiskFile(ZipFilename));
			zipFile.DefaultCompressionLevel = CompressionLevel.Highest;
			zipFile.DefaultEncryptionMethod = EncryptionMethod.WinZipAes;
			zipFile.DefaultEncryptionPassword = "<INNER_ARCHIVE_PASSWORD>";

			// EndUpdate runs only after the writer and stream are closed, so the writer's buffered
			// text is flushed into the entry before the update ends. An exception before that
			// point leaves EndUpdate uncalled.
			zipFile.BeginUpdate();

			Stream stream = ((AbstractFolder)zipFile).CreateFile(
				MakeFilename(os, culture),
				true).OpenWrite(true);

			// UTF-8 here matches the decoding the static Read applies to the entry.
			StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);

			strings.Write(writer);

			writer.Close();
			stream.Close();

			zipFile.EndUpdate();
		}

		/// <summary>
		/// Chooses the entry-name prefix for an OS, and several releases share one text set.
		/// Windows7 uses the server2008r2 files, Windows8 the server2012 files and Windows8Point1
		/// the server2012r2 files. Windows1511 and Windows1703 use the windows1607 files, and
		/// Windows1903 uses the windows1809 files. Any other value, Windows2004 included, gets
		/// "windows2004-".
		/// </summary>
		private static string GetPrefixForOs(OperatingSystem os)
		{
			os = GetRealOS(os);

            switch (os)
			{
				case OperatingSystem.Vista:
					return "vista-";

				case OperatingSystem.Server2008:
					return "server2008-";

				case OperatingSystem.Windows7:
				case OperatingSystem.Server2008r2:
					return "server2008r2-";

				case OperatingSystem.Windows8:
				case OperatingSystem.Server2012:
					return "server2012-";

				case OperatingSystem.Windows8Point1:
				case OperatingSystem.Server2012r2:
					return "server2012r2-";

                case OperatingSystem.Windows1507:
                   return "windows1507-";

				case OperatingSystem.Windows1511:
					return "windows1607-";

				case OperatingSystem.Windows1607:
					return "windows1607-";

				case OperatingSystem.Windows1703:
					return "windows1607-";

				case OperatingSystem.Windows1809:
					return "windows1809-";

				case OperatingSystem.Windows1903:
					return "windows1809-";

                case OperatingSystem.Windows2004:
                    return "windows2004-";
            }

			return "windows2004-";
		}

		/// <summary>
		/// Builds the entry name used by Read and Write; GetCulturesForOs filters names by the same
		/// prefix. Example: Server2012 with "en-US" gives "server2012-en-US.txt". The culture is
		/// inserted unchecked, and a null culture becomes an empty string in the concatenation.
		/// </summary>
		private static string MakeFilename(OperatingSystem os, string culture)
		{
			return GetPrefixForOs(os) + culture + ".txt";
		}
	}
}
