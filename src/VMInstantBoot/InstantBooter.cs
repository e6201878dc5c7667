/*
 * Lists Lazarus-engine backups and, for one chosen backup, builds instant-boot VHDX images, lists
 * or reconnects the parents of those images, or mounts an encrypted backup. Run validates the
 * options and stores the cancellation token and extra logger in fields. It then sends control to
 * at most one operation, picked by the first flag that is set. Every operation except listing
 * looks the backup up by ID in the backup summary cache and loads the artefacts XML beside its
 * catalogue. Job, revision and instant-boot folder paths are built from the machine name, job ID,
 * revision and backup time, and file paths pass through EncryptionHelper.GetPath with the
 * password. Failures come back as CommandResult values with a localized message, which Run logs
 * once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BackupEncryption.ErrorHandling;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Lazarus;
using WelmeVio.Text;
using WelmeVio.Traverser;
using Lazarus.LazarusWrapper;
using Path = System.IO.Path;

namespace VMInstantBoot
{
	/// <summary>
	/// Holds the options and encryption helper for one run; the ls* fields are message templates,
	/// and the remaining members carry out the commands that Run dispatches.
	/// </summary>
	public class InstantBooter
	{
		[LocalizedSetting]
		private static string lsUnableDetermineLocation = "Unable to determine location of executable";
		/// <summary>
		/// In this class each LocalizedSettingVerification argument equals the number of format
		/// placeholders in its string, e.g. 2 for the two slots of lsIncorectIBExeLocation.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(2)]
		private static string lsIncorectIBExeLocation = "The location of this app has been detected as '{0}', which is incorrect; please ensure it is beneath the '{1}' folder";

		[LocalizedSetting]
		private static string lsIBFolderCantBeSpecified = "InstantBoot folder can't be specified with the password.";
		[LocalizedSetting]
		private static string lsPleaseProvidePassword = "Please provide non-empty password.";
		[LocalizedSetting]
		private static string lsPleaseProvideID = "Please provide the ID.";
		[LocalizedSetting]
		[LocalizedSettingVerification(1)]
		private static string lsNoBackupsAreFound = "No VM Instant Boot capable backups are found under {0}";
		[LocalizedSetting]
		private static string lsNoBackupsWereFound = "No backups were found";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsIBFolderAlreadyExists = "InstantBoot data folder already exists: {0}";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        internal static string lsUnableToCreateOutputFolder = "Unable to create/access the output folder: {0}. Please disable CSG and try again.";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsCreateBootableImagesFailed = "CreateBootableImages failed with error {0}";
        [LocalizedSetting]
        private static string lsOutputPath = "Output path";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsInstantBootDataFolder = "The InstantBoot data folder is: {0}";
        [LocalizedSetting]
        private static string lsFile = "File";
        [LocalizedSetting]
        private static string lsUnresolved = "Unresolved";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsNoParentFor = "No parent for {0}.";
        [LocalizedSetting]
        private static string lsParent = "Parent";
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsGetParentPathFailed = "GetParentPath failed for {0} with error {1}";
        [LocalizedSetting]
        private static string lsEndOfList = "End of list";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsParentBackupFolder = "The parent (backup) folder: {0}";
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsParentFoundFor = "Parent found for {0} -> {1}";
        [LocalizedSetting]
        [LocalizedSettingVerification(3)]
        private static string lsParentIsNotFoundFor = "Parent {0} is not found for {1} in {2}.";
        [LocalizedSetting]
        [LocalizedSettingVerification(3)]
        private static string lsReconnectParentFailed = "ReconnectParent failed with error {0} for {1} and {2}";
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsReconnectParentSucceeded = "ReconnectParent succeeded for {0}; Parent: {1}";

		#region Encrypted Backup
        [LocalizedSetting]
        private static string lsBackupIsNotEncrypted = "The backup is not encrypted and can't be mounted.";
        [LocalizedSetting]
        private static string lsPathToUse = "Path to use";
		#endregion 

		#region FilesScan
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsFolderNotExists = "The {0} folder doesn't exist.";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsNoVHDXFilesFound = "No VHDX files are found in {0}.";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsUnableToAccessTheFolder = "Unable to access the folder: {0}. Please disable CSG and try again.";
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsUnableToLoadArtefacts = "Unable to load the backup artefacts: {0}, Exception: {1}";

        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        private static string lsFilePathsNotEqual = "File paths are not equal: {0} <> {1}.";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsFileNotFound = "File: {0} is not found.";
		#endregion

		#region GetSummary
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsIDIsInvalid = "The input ID is invalid: {0}. The valid form is {{00000000-0000-0000-0000-000000000000}}.";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsBackupNotFound = "Backup is not found. ID: {0}.";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsBackupNotValid = "Backup is not valid. ID: {0}.";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsBackupNotBMR = "Backup is not BMR. ID: {0}.";
        [LocalizedSetting]
        private static string lsBackupIsNotEncryptedPsw = "Backup is not encrypted. Do not provide the password.";
		#endregion

		#region CreateBootableImagesCallback
		#region CreateBootableImagesStage
        [LocalizedSetting]
        private static string lsCheckingInputArgs = "Checking input arguments...";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsStartProcessingVolumes = "Start processing of {0} volume(s)";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsProcessingImage = "Processing image: {0}";
        [LocalizedSetting]
        private static string lsProcessingImagesDone = "Processing of images - done";
        [LocalizedSetting]
        private static string lsStartRegistryChanges = "Start registry changes...";
        [LocalizedSetting]
        private static string lsRegistryChangesDone = "Registry changes - done";
        [LocalizedSetting]
        private static string lsPatchOSDiskLayouts = "Patching OS disk layouts...";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string lsPatchOSDiskLayout = "Processing OS image: {0}";
        [LocalizedSetting]
        private static string lsPatchOSDiskLayoutsDone = "Patching OS disk layouts - done";
        [LocalizedSetting]
        private static string lsDone = "DONE!";
		#endregion
		#endregion

		/// <summary>
		/// Every operation routes backup paths through this helper: GetPath gives the path an
		/// operation opens, GetBackingPath maps a path back for display, and ReleaseHandler frees
		/// what was taken for a job folder.
		/// </summary>
		private readonly EncryptionHelper _encryptionHelper;
        /// <summary>
        /// Passed as the last GetPath argument only for the volume images in MakeBoot;
        /// ListVHDParents and ReparentVHDs pass true in that position.
        /// </summary>
        private readonly bool _encryptionIgnoreCounter;
        /// <summary>
        /// When true, ValidateOptions accepts an InstantBoot folder and a password together.
        /// </summary>
        private readonly bool _encryptionIgnoreIBFolderValidation;

		/// <summary>
		/// Set once by the constructor, but ValidateOptions turns KeepRunning on for mount, and the
		/// operations read it afterwards.
		/// </summary>
		public CommandLineOptions Options { get; private set; }
        /// <summary>
        /// When non-empty it replaces the folder derived from the executable's location, so the
        /// location check in GetIBBackupsFolder does not run.
        /// </summary>
        public string UserSpecifiedBABFolder { get; private set; }

		/// <summary>
		/// Runs before the type is first used, so LocalizedSettings.Load receives the type before
		/// any ls* string is formatted.
		/// </summary>
		static InstantBooter()
		{
			LocalizedSettings.Load(typeof (InstantBooter));
		}

		public InstantBooter(EncryptionHelper encryptionHelper, CommandLineOptions options,
            string userSpecifiedBABFolder = null, bool encryptionIgnoreCounter = false, bool encryptionIgnoreIBFolderValidation = false)
		{
			_encryptionHelper = encryptionHelper;
			Options = options;
            UserSpecifiedBABFolder = userSpecifiedBABFolder;
            _encryptionIgnoreCounter = encryptionIgnoreCounter;
            _encryptionIgnoreIBFolderValidation = encryptionIgnoreIBFolderValidation;
		}

		/// <summary>
		/// Run sets these fields, and CreateBootableImagesCallback reads them while MakeBoot runs.
		/// Before Run sets them, the token never reports cancellation and LogExtraLogger does
		/// nothing.
		/// </summary>
		private CancellationToken _cancellationToken = CancellationToken.None;
        private Action<string> _extraLogger;
		/// <summary>
		/// Returns a CommandResult whose ErrorMsg, if set, has already been logged;
		/// ListBackupsResult and MakeBootResult carry the extra data of those two commands.
		/// </summary>
		public CommandResult Run(CancellationToken cancellationToken, Action<string> extraLogger)
		{
			_cancellationToken = cancellationToken;
            _extraLogger = extraLogger;
			// When validation fails no operation runs, and the error goes straight to the log step
			// at the end.
			CommandResult commandResult = ValidateOptions();
            if (commandResult.Success)
            {
                try
                {
                    // Flags are tested in this order, so when several are set only the first one
                    // runs; with none set the result is Success with NotHandled.
                    if (Options.ToList)
                    {
                        commandResult = ListBackups(Options.BMROnly);
                    }
                    else if (Options.ToMakeBoot)
                    {
                        commandResult = MakeBoot(cancellationToken);
                    }
                    else if (Options.ToListParents)
                    {
                        commandResult = ListVHDParents();
                    }
                    else if (Options.ToReparent)
                    {
                        commandResult = ReparentVHDs();
                    }
                    else if (Options.ToMount)
                    {
                        commandResult = MountEncrypted();
                    }
                    else
                    {
                        commandResult = new CommandResult {Success = true, NotHandled = true};
                    }
                }
                catch (InstantBootHelper.InstantBootError e)
                {
                    commandResult = new CommandResult {ErrorMsg = e.Message};
                }
                catch (UnauthorizedAccessException e)
                {
                    commandResult = new CommandResult {ErrorMsg = e.Message};
                }
                catch (EncryptionAesInvalidPasswordException e)
                {
                    // A wrong-password error with no password given means the backup needed one,
                    // so the user is asked for a password instead of seeing the decryption
                    // message.
                    if (string.IsNullOrEmpty(Options.Password))
                    {
                        commandResult = new CommandResult {ErrorMsg = lsPleaseProvidePassword};
                    }
                    else
                    {
                        commandResult = new CommandResult { ErrorMsg = e.Message };
                    }
                }
            }

			// Logged in one place, so the operations return their final error instead of logging
			// it.
			if (!string.IsNullOrEmpty(commandResult.ErrorMsg))
			{
				InstantBootLogger.LogError(commandResult.ErrorMsg);
			}

			return commandResult;
		}

		private CommandResult ValidateOptions()
		{
		    // An InstantBoot folder together with a password is rejected, unless the constructor
		    // switched this rule off.
		    if (!_encryptionIgnoreIBFolderValidation && 
                !string.IsNullOrEmpty(Options.InstantBoot) && !string.IsNullOrEmpty(Options.Password))
		    {
		        return new CommandResult {ErrorMsg = lsIBFolderCantBeSpecified};
		    }

			if (Options.ToMount)
			{
				// With -M in mind,
				// We Do Not Check for an IB folder being specified,
				// as we're not actually printing out anything

				if (string.IsNullOrEmpty(Options.Password))
				{
					return new CommandResult {ErrorMsg = lsPleaseProvidePassword};
				}

				// Forcing KeepRunning means MountEncrypted asks GetPath with keepRunning true and
				// the mount is not released.
				Options.KeepRunning = true;
			}

			if (string.IsNullOrEmpty(Options.ListId))
			{
				// && binds tighter than ||. An ID is always required for make-boot, mount and
				// reparent, but for listing parents only when no InstantBoot folder is given,
				// because ListVHDParents can then scan that folder without looking the backup up.
				if (Options.ToMakeBoot || Options.ToMount || Options.ToReparent || Options.ToListParents && string.IsNullOrEmpty(Options.InstantBoot))
				{
					return new CommandResult {ErrorMsg = lsPleaseProvideID};
				}
			}

			return new CommandResult {Success = true};
		}

		/// <summary>
		/// Builds one row per Lazarus backup in the cache, or per bare-metal backup when BMROnly is
		/// set. Rows whose artefacts fail to load are dropped, while rows whose files fail
		/// validation are kept and sorted into BadBackups.
		/// </summary>
		private CommandResult ListBackups(bool BMROnly = false)
		{
			string backupsFolder = GetPrineRexBackupsFolder();

		    var items = new List<ListBackupsItem>();
			// The cache is disposed when the using block ends, so every row is built inside it.
			using (IBackupSummaryCache cacheForDirectory = BackupSummaryCache.GetCacheForDirectory(WelmeVio.Traverser.Path.FromString(backupsFolder), false))
			{
			    List<BackupSummary> backupSummaries =
			        cacheForDirectory.BackupSummaries.Where(
			            s => IsSupportedEngineType(s.BackupEngineType) && (s.HasBareMetalBackup || !BMROnly)).ToList();
			    // An empty filtered list is an error, unlike the later case where no items remain,
			    // which still succeeds.
			    if (backupSummaries.Count == 0)
			    {
			        return new CommandResult
			        {
                        ErrorMsg = lsNoBackupsAreFound.FormatWith(backupsFolder)
                    };
			    }

			    foreach (BackupSummary backupSummary in backupSummaries)
			    {
                    LazarusBackupConfig.BackupArtefacts backupArtefacts;
			        CommandResult commandResult = GetBackupArtefactsForSummary(backupSummary, out backupArtefacts);
                    if (!commandResult.Success)
                    {
                        if (Options.Verbose)
                        {
                            InstantBootLogger.LogVerbose(commandResult.ErrorMsg);
                        }
                        // Without artefacts the job name, folders and date can't be built, so the
                        // backup appears in neither list.
                        continue;
                    }

                    // A failed check does not skip the backup; its result becomes IsValid below,
                    // and the message is logged only in verbose mode.
                    commandResult = ValidateBackupFiles(backupsFolder, backupSummary.MachineName, backupArtefacts);
                    if (!commandResult.Success)
                    {
                        if (Options.Verbose)
                        {
                            InstantBootLogger.LogError(commandResult.ErrorMsg);
                        }
                    }

			        // Uses the same naming rule as MakeBoot, so the prefix matches folders that
			        // MakeBoot creates.
			        string instantBootDataFolder = GetInstantBootDataFolder(backupsFolder, backupSummary.MachineName,
			            backupArtefacts);

			        // For example, machine PC1 and job Daily give MachineJobName PC1-Daily. The
			        // "B" format writes the GUID in braces, a form that Guid.TryParse in
			        // GetAndValidateIdOption accepts back. ShowBMR is true only for a bare-metal
			        // backup in an unfiltered list.
			        var item = new ListBackupsItem
			        {
			            CatalogueId = backupSummary.CatalogueUId.ToString("B"),
                        MachineJobName = string.Format("{0}-{1}", backupSummary.MachineName, backupArtefacts.BackupDetails.JobName),
						JobFolder = GetJobFolder(backupsFolder, backupSummary.MachineName, backupArtefacts.BackupDetails.BackupJobId),
                        DateTime = GetDateTime(backupArtefacts),
			            IsEncrypted = backupSummary.IsEncryptedDestination,
                        InstantBootDataFolderPrefix = instantBootDataFolder,
                        IsBMR = backupSummary.HasBareMetalBackup,
                        ShowBMR = !BMROnly && backupSummary.HasBareMetalBackup,
                        IsValid = commandResult.Success,
                    };
                    // Called once the item, including InstantBootDataFolderPrefix, is filled in.
                    InstantBootHelper.RefreshInstantBootDataFolders(item);

			        items.Add(item);
			    }
			}

		    // Reached when every filtered backup lacked loadable artefacts; the result is then an
		    // empty success with only this log line.
		    if (items.Count == 0)
		    {
                InstantBootLogger.Log(lsNoBackupsWereFound);
		    }

            // Both lists sort by MachineJobName and then newest first, so the latest backup of
            // each machine-job pair comes first.
            return new ListBackupsResult
            {
                Success = true,
                GoodBackups = new List<ListBackupsItem>(items.Where(x => x.IsValid).OrderBy(x => x.MachineJobName).ThenByDescending(x => x.DateTime)),
                BadBackups = new List<ListBackupsItem>(items.Where(x => !x.IsValid).OrderBy(x => x.MachineJobName).ThenByDescending(x => x.DateTime)),
            };
		}

        /// <summary>
        /// Builds instant-boot images for one bare-metal backup. It checks the ID, password and
        /// files, then picks an output folder that must not exist yet. It gets paths for that
        /// folder and every volume through the encryption helper, creates the folder, and calls
        /// CreateBootableImages with the progress callback.
        /// </summary>
        private CommandResult MakeBoot(CancellationToken cancellationToken)
		{
			string backupsFolder = GetPrineRexBackupsFolder();
		    bool keepRunning = Options.KeepRunning;

            BackupInfo backupInfo;
			// validateBMR true rejects any backup without a bare-metal backup.
			CommandResult commandResult = GetBackupInfoByOptionId(backupsFolder, true, out backupInfo);	// validate psw option
            if (!commandResult.Success)
            {
                return commandResult;
            }

			// A missing or misplaced volume file stops the command before any GetPath call or
			// folder creation.
			commandResult = ValidateBackupFiles(backupsFolder, backupInfo.Summary.MachineName, backupInfo.Artefacts);
			if (!commandResult.Success)
			{
				return commandResult;
			}

			// A user-given InstantBoot folder takes precedence; otherwise the name is derived from
			// the job name and backup time under the job folder.
			string ibFolder = Options.InstantBoot;
		    if (string.IsNullOrEmpty(ibFolder))
		    {
                ibFolder = GetInstantBootDataFolder(backupsFolder, backupInfo);
		    }
			// An existing folder is refused, so images are never written into a folder left by an
			// earlier run.
			if (Directory.Exists(ibFolder))
			{
				return new CommandResult {ErrorMsg = lsIBFolderAlreadyExists.FormatWith(ibFolder)};
			}

			// Volume relative paths are rooted at the parent of the backups folder, the same root
			// ValidateBackupFiles uses.
			string parentFolder = Directory.GetParent(backupsFolder).FullName;
			string jobFolder = GetJobFolder(backupsFolder, backupInfo);

			// From here the job folder may hold a handler in the encryption helper, so every exit
			// below passes through the finally block.
			string mountedPath = _encryptionHelper.GetPath(Options.Password, jobFolder, ibFolder, false, keepRunning);
		    // By default the handler is freed at the end. With KeepRunning it is kept after
		    // success so MountedPath stays usable, and every failure path sets releaseHandler to
		    // free it anyway.
		    bool releaseHandler = !Options.KeepRunning;
		    try
		    {
		        var enbl = new List<LbkBootableImageArg>();
		        foreach (LazarusBackupConfig.Volume volume in backupInfo.Artefacts.Volumes)
		        {
		            string filePath = System.IO.Path.Combine(parentFolder, volume.RelativePath);

		            var enb = new LbkBootableImageArg
		            {
		                ImagePath = _encryptionHelper.GetPath(Options.Password, jobFolder, filePath, true, keepRunning, _encryptionIgnoreCounter),
		                IsCritical = volume.Critical,
		                IsHidden = volume.Hidden
		            };

		            enbl.Add(enb);
		        }

		        try
		        {
		            // Created only after every image path has been obtained.
		            Directory.CreateDirectory(ibFolder);
		        }
		        catch (Exception e)
		        {
		            if (Options.Verbose)
		            {
		                InstantBootLogger.LogError(e);
		            }
		            // Freed because this return skips the success path.
		            releaseHandler = true;
		            return new CommandResult {ErrorMsg = lsUnableToCreateOutputFolder.FormatWith(ibFolder)};
		        }

		        // The library writes into mountedPath, the path GetPath returned for the output
		        // folder, and reports each stage through CreateBootableImagesCallback.
		        LazarusReturnType result = LazarusHelper.Instance.CreateBootableImages(enbl.ToArray(),
		                                                                                              mountedPath,
		                                                                                              CreateBootableImagesCallback);
		        if (result != LazarusReturnType.LBK_OK)
		        {
		            // Only a folder named by this tool is deleted on failure; a user-given
		            // InstantBoot folder stays in place.
		            if (string.IsNullOrEmpty(Options.InstantBoot))
		            {
		                Directory.Delete(ibFolder, true);
		            }

		            releaseHandler = true;
		            return new CommandResult {ErrorMsg = lsCreateBootableImagesFailed.FormatWith(result)};
		        }

		        // With KeepRunning, the callback prints the output path at the Done stage instead.
		        if (!Options.KeepRunning)
		        {
		            InstantBootLogger.Log(string.Format("\n\r{0}: {1}", lsOutputPath, ibFolder),
		                                  ConsoleColor.Yellow);
		        }
		    }
		    catch
		    {
		        // Any exception also frees the handler before it is rethrown to Run.
		        releaseHandler = true;
                throw;
		    }
		    finally
		    {
		        if (releaseHandler)
		        {
		            _encryptionHelper.ReleaseHandler(jobFolder);
		        }
            }

		    // MountedPath gives the caller the path for the output folder, which stays reachable
		    // when KeepRunning kept the handler.
		    return new MakeBootResult
		    {
		        Success = true,
		        MountedPath = mountedPath,
		    };
		}

		/// <summary>
		/// Logs the parent entry of every top-level VHDX in the instant-boot data folder. When an
		/// InstantBoot folder is given the backup is not looked up and jobFolder keeps its initial
		/// value; otherwise both folders come from the backup found by ID.
		/// </summary>
		private CommandResult ListVHDParents()
		{
			string backupsFolder = GetPrineRexBackupsFolder();
            bool keepRunning = Options.KeepRunning;

			string instantBootDataFolder = Options.InstantBoot;
			string jobFolder = string.Empty;
			if (string.IsNullOrEmpty(instantBootDataFolder))
			{
                BackupInfo backupInfo;
                // validateBMR false lets parents be listed for any Lazarus backup.
                CommandResult cResult = GetBackupInfoByOptionId(backupsFolder, false, out backupInfo);	// validate psw option
                if (!cResult.Success)
                {
                    return cResult;
                }

                instantBootDataFolder = GetInstantBootDataFolder(backupsFolder, backupInfo);
                jobFolder = GetJobFolder(backupsFolder, backupInfo);
			}

		    InstantBootLogger.Log(lsInstantBootDataFolder.FormatWith(instantBootDataFolder));

            string[] allVHDXFiles;
            // A missing folder, or one without VHDX files, ends the command before any GetPath
            // call.
            CommandResult commandResult = GetVHDXFiles(instantBootDataFolder, out allVHDXFiles);
            if (!commandResult.Success)
            {
                return commandResult;
            }

			try
			{
			foreach (string vhdFile in allVHDXFiles)
			{
			    string parentPath = string.Empty;
			    // The last argument is false here and true in ReparentVHDs. Every result code is
			    // reported and the loop goes on, so one file's error does not stop the listing.
			    LazarusReturnType result = LazarusHelper.Instance.GetParentPath(
                    _encryptionHelper.GetPath(Options.Password, jobFolder, vhdFile, true, keepRunning, true), out parentPath, false);
				if (result == LazarusReturnType.LBK_VHD_PARENT_IS_NOT_RESOLVED_WARNING)
				{
                    // The parent string can hold several paths joined by '|', and each one is
                    // mapped back to its backing path for display.
                    InstantBootLogger.LogWarning(string.Format("{0}: {1}; {2}: {3}", lsFile, vhdFile, lsUnresolved, GetBackingPathForMultiString(_encryptionHelper, parentPath)));
				}
				else if (result == LazarusReturnType.LBK_VHD_NO_PARENT)
				{
					// No parent, parent path is empty
					InstantBootLogger.LogWarning(lsNoParentFor.FormatWith(vhdFile));
				}
				else if (result == LazarusReturnType.LBK_OK)
				{
                    InstantBootLogger.Log(string.Format("{0}: {1}; {2}: {3}", lsFile, vhdFile, lsParent, GetBackingPathForMultiString(_encryptionHelper, parentPath)));
				}
				else
				{
                    InstantBootLogger.LogError(lsGetParentPathFailed.FormatWith(vhdFile, result));
				}
			}
			}
			finally
			{
				// The loop's paths are not counted, so this one release frees the job folder's mount.
				if (!keepRunning)
				{
					_encryptionHelper.ReleaseHandler(jobFolder);
				}
			}
            InstantBootLogger.Log(lsEndOfList);

		    return new CommandResult { Success = true };
		}

		/// <summary>
		/// Points each VHDX in the instant-boot data folder at the file of the same name in the
		/// backup's revision folder. Images with no parent or no match are skipped with a warning.
		/// Any other library error returns at once, leaving earlier images already reconnected.
		/// </summary>
		private CommandResult ReparentVHDs()
		{
			string backupsFolder = GetPrineRexBackupsFolder();
			bool keepRunning = Options.KeepRunning;

            BackupInfo backupInfo;
            CommandResult result = GetBackupInfoByOptionId(backupsFolder, false, out backupInfo);	// validate psw option
			if (!result.Success)
			{
				return result;
			}

		    string instantBootDataFolder = Options.InstantBoot;
			if (string.IsNullOrEmpty(instantBootDataFolder))
			{
				instantBootDataFolder = GetInstantBootDataFolder(backupsFolder, backupInfo);
			}
            InstantBootLogger.Log(lsInstantBootDataFolder.FormatWith(instantBootDataFolder));

		    string[] allVHDXFiles;
		    result = GetVHDXFiles(instantBootDataFolder, out allVHDXFiles);
		    if (!result.Success)
		    {
		        return result;
		    }

			string jobFolder = GetJobFolder(backupsFolder, backupInfo);
		    // For example, job folder X:\Store\Bk\PC1\J1 and revision R3 give
		    // X:\Store\Bk\PC1\J1\R3, whose top-level VHDX files are the candidate parents.
		    string backupRevisionFolder = System.IO.Path.Combine(jobFolder, backupInfo.Artefacts.BackupDetails.Revision);
			InstantBootLogger.Log(lsParentBackupFolder.FormatWith(backupRevisionFolder));
		    string[] allVHDXParents;
		    result = GetVHDXFiles(backupRevisionFolder, out allVHDXParents);
		    if (!result.Success)
		    {
		        return result;
		    }

			try
			{
			foreach (string vhdFile in allVHDXFiles)
			{
			    string fileName = Path.GetFileName(vhdFile);

                string parentPath = string.Empty;
                LazarusReturnType lResult = LazarusHelper.Instance.GetParentPath(
                    _encryptionHelper.GetPath(Options.Password, jobFolder, vhdFile, true, keepRunning, true), out parentPath, true);
                // Both codes continue to matching, since only the file name of parentPath is used
                // below.
                if (lResult == LazarusReturnType.LBK_VHD_PARENT_IS_NOT_RESOLVED_WARNING
                    || lResult == LazarusReturnType.LBK_OK)
                {
                    InstantBootLogger.LogWarning(lsParentFoundFor.FormatWith(fileName, parentPath));
                }
                else if (lResult == LazarusReturnType.LBK_VHD_NO_PARENT)
                {
                    InstantBootLogger.LogWarning(lsNoParentFor.FormatWith(fileName));
                    continue;
                }
                else
                {
                    return new CommandResult {ErrorMsg = lsGetParentPathFailed.FormatWith(vhdFile, lResult)};
                }

				// Only file names are compared, ignoring case, so the parent's old directory does
				// not matter; e.g. parent E:\old\disk0.vhdx matches R3\DISK0.VHDX.
				string enb = allVHDXParents.Where(p => string.Compare(Path.GetFileName(p), Path.GetFileName(parentPath), ignoreCase: true) == 0).FirstOrDefault();
				if (enb == null)
				{
                    InstantBootLogger.LogWarning(lsParentIsNotFoundFor.FormatWith(Path.GetFileName(parentPath), vhdFile, backupRevisionFolder));
				    continue;
				}

				// The child image gets GetPath's fourth argument false and the parent gets true,
				// the same pairing MakeBoot uses for its output folder and its source volumes.
				lResult = LazarusHelper.Instance.ReconnectParent(
                    _encryptionHelper.GetPath(Options.Password, jobFolder, vhdFile, false, keepRunning, true), 
                    _encryptionHelper.GetPath(Options.Password, jobFolder, enb, true, keepRunning, true));
				if (lResult != LazarusReturnType.LBK_OK)
				{
                    return new CommandResult { ErrorMsg = lsReconnectParentFailed.FormatWith(lResult, vhdFile, enb) };
				}
				else
				{
                    InstantBootLogger.Log(lsReconnectParentSucceeded.FormatWith(vhdFile, enb));
				}
			}
			}
			finally
			{
				// The loop's paths are not counted, so this one release frees the job folder's mount.
				if (!keepRunning)
				{
					_encryptionHelper.ReleaseHandler(jobFolder);
				}
			}

		    return new CommandResult { Success = true };
		}

		/// <summary>
		/// Makes the job folder of an encrypted backup reachable and prints the path to use. The
		/// handler is never released here, and ValidateOptions has already forced KeepRunning for
		/// this command.
		/// </summary>
		private CommandResult MountEncrypted()
		{
			string backupsFolder = GetPrineRexBackupsFolder();
            bool keepRunning = Options.KeepRunning;
			
			BackupInfo backupInfo;
			// The password rule is skipped during lookup, so an unencrypted backup first gets the
			// specific not-encrypted message; ValidatePswOption(true) then only demands a
			// password.
			CommandResult result = GetBackupInfoByOptionId(backupsFolder, false, out backupInfo, false);
            if (!result.Success)
            {
                return result;
            }

            if (!backupInfo.Summary.IsEncryptedDestination)
            {
                return new CommandResult { ErrorMsg = lsBackupIsNotEncrypted };
            }

            result = ValidatePswOption(true);
            if (!result.Success)
            {
                return result;
            }

			string jobFolder = GetJobFolder(backupsFolder, backupInfo);

			// Passes the job folder both as the handler key and as the path to map.
			string mountedPath = _encryptionHelper.GetPath(Options.Password, jobFolder, jobFolder, false, keepRunning);
            InstantBootLogger.Log(string.Format("\n\r{0}: {1}", lsPathToUse, mountedPath), ConsoleColor.Yellow);

            return new CommandResult { Success = true };
		}

        /// <summary>
        /// Returns the top-level *.vhdx files of folder; subfolders are not searched. On any
        /// failure the out array is null and the message names the folder.
        /// </summary>
        private CommandResult GetVHDXFiles(string folder, out string[] allVHDXFiles)
        {
            allVHDXFiles = null;
            
            try
			{
                if (!Directory.Exists(folder))
			    {
			        return new CommandResult { ErrorMsg = lsFolderNotExists.FormatWith(folder) };
			    }

			    string[] allVHDFiles = Directory.GetFiles(folder, "*.vhdx", SearchOption.TopDirectoryOnly);
			    if (allVHDFiles.Length == 0)
			    {
			        return new CommandResult {ErrorMsg = lsNoVHDXFilesFound.FormatWith(folder)};
			    }

                allVHDXFiles = allVHDFiles;
			}
			catch (Exception e)
			{
				if (Options.Verbose)
				{
					InstantBootLogger.LogError(e);
				}

				return new CommandResult {ErrorMsg = lsUnableToAccessTheFolder.FormatWith(folder)};
			}

		    return new CommandResult {Success = true};
        }

        /// <summary>
        /// Splits path on '|', maps each entry through GetBackingPath with the password, and joins
        /// the results with '|'; e.g. "a|b" becomes backing(a)|backing(b). path must not be null,
        /// since Split is called on it.
        /// </summary>
        private string GetBackingPathForMultiString(EncryptionHelper encryptionHelper, string path)
        {
            var result = string.Empty;
            foreach (string entry in path.Split('|'))
            {
                // The separator goes before every entry except the first, so no leading or
                // trailing '|' appears.
                if (result.Length != 0)
                {
                    result += "|";
                }

                result += encryptionHelper.GetBackingPath(Options.Password, entry);
            }

            return result;
        }

        /// <summary>
        /// A user-given folder is returned without checks; otherwise the folder comes from the
        /// executable's location.
        /// </summary>
        private string GetPrineRexBackupsFolder()
        {
            if (!string.IsNullOrEmpty(UserSpecifiedBABFolder))
            {
                return UserSpecifiedBABFolder;
            }

			return GetIBBackupsFolder();
		}

        /// <summary>
        /// The folder name that backups live under, taken from the destination code so both agree.
        /// </summary>
        private static string BackupsFolder 
        { 
            get { return BackupDestination.BackupSubFolder; } 
        }
        /// <summary>
        /// Returns false for null or empty input, and otherwise whether the path ends with
        /// BackupsFolder, ignoring case.
        /// </summary>
        public static bool IsBackupsFolderValid(string backupsFolder)
        {
            if (string.IsNullOrEmpty(backupsFolder))
            {
                return false;
            }
            return (backupsFolder.EndsWith(BackupsFolder, true, null));         // no CultureInfo
        }
		/// <summary>
		/// Expects the executable to sit in an InstantBoot subfolder of the backups folder and
		/// returns that subfolder's parent. For example, an exe folder ending in
		/// BackupsFolder\InstantBoot passes, and the backups folder is returned. With
		/// validateExeFolder false, the parent of any exe folder is returned.
		/// </summary>
		public static string GetIBBackupsFolder(bool validateExeFolder = true)
		{
			string exeFolder = InstantBootHelper.GetExeFolder();
			if (exeFolder == null)
			{
				// This is a plain Exception, which Run's catch clauses do not handle.
				throw new Exception(lsUnableDetermineLocation);
			}
			if (validateExeFolder)
			{
				string expectedExeFolder = Path.Combine(BackupsFolder, "InstantBoot");
				if (!exeFolder.EndsWith(expectedExeFolder, ignoreCase: true, culture: null))
				{
					// the InstantBooter must be in an Instant Boot folder beneath the Backups folder
                    throw new InstantBootHelper.InstantBootError(lsIncorectIBExeLocation.FormatWith(exeFolder, expectedExeFolder));
				}
			}

			return Directory.GetParent(exeFolder).FullName;
		}

		/// <summary>
		/// Only Lazarus-engine backups are listed or accepted by ID.
		/// </summary>
		private bool IsSupportedEngineType(BackupEngineType type)
		{
			return type == BackupEngineType.Lazarus;
		}

		/// <summary>
		/// The artefacts XML sits beside the catalogue with the same name and an .xml extension,
		/// e.g. name.ext gives name.xml. A failed load and a null result both produce an error
		/// naming the path and the last exception.
		/// </summary>
		private CommandResult GetBackupArtefactsForSummary(BackupSummary summary, out LazarusBackupConfig.BackupArtefacts backupArtefacts)
		{
			backupArtefacts = null;

			string artefactsPath = Path.ChangeExtension(summary.CataloguePath.NormalPath, "xml");
			Exception lastErr = null;
			if (!LazarusBackupConfig.Xsd2CodeGenerated<LazarusBackupConfig.BackupArtefacts>.LoadFromFile(artefactsPath,
			                                                                                            out backupArtefacts,
			                                                                                            out lastErr)
			    || backupArtefacts == null)
			{
			    return new CommandResult {ErrorMsg = lsUnableToLoadArtefacts.FormatWith(artefactsPath, lastErr)};
			}

			return new CommandResult { Success = true };
		}

		/// <summary>
		/// Requires each volume file to lie directly in the revision folder built from the machine,
		/// job ID and revision, and to exist; it stops at the first failing volume and succeeds
		/// when there are no volumes. For example, backups folder X:\Store\Bk has parent X:\Store,
		/// so RelativePath Bk\PC1\J1\R3\d0.vhdx gives X:\Store\Bk\PC1\J1\R3\d0.vhdx, the expected
		/// path.
		/// </summary>
		private CommandResult ValidateBackupFiles(string backupsFolder, string machineName, LazarusBackupConfig.BackupArtefacts backupArtefacts)
		{
			string parentFolder = Directory.GetParent(backupsFolder).FullName;
			string backupFolder = GetBackupFolder(backupsFolder, machineName, backupArtefacts);

			foreach (LazarusBackupConfig.Volume volume in backupArtefacts.Volumes)
			{
				string filePath = Path.Combine(parentFolder, volume.RelativePath);

				string expectedRelativePath = Path.Combine(backupFolder, Path.GetFileName(filePath));
				// The two paths must match as text, ignoring case only.
				if (string.Compare(filePath, expectedRelativePath, ignoreCase: true) != 0)
				{
					return new CommandResult {ErrorMsg = lsFilePathsNotEqual.FormatWith(filePath, expectedRelativePath)};
				}

				if (!File.Exists(filePath))
				{
					return new CommandResult {ErrorMsg = lsFileNotFound.FormatWith(filePath)};
				}
			}

			return new CommandResult {Success = true};
		}

		/// <summary>
		/// Revision folder: backupsFolder\machineName\jobId\revision.
		/// </summary>
		private string GetBackupFolder(string backupsFolder, string machineName, LazarusBackupConfig.BackupArtefacts backupArtefacts)
		{
			return Path.Combine(GetJobFolder(backupsFolder, machineName, backupArtefacts.BackupDetails.BackupJobId),
			                    backupArtefacts.BackupDetails.Revision);
		}

        private string GetJobFolder(string backupsFolder, BackupInfo backupInfo)
        {
            return GetJobFolder(backupsFolder, backupInfo.Summary.MachineName,
                                                 backupInfo.Artefacts.BackupDetails.BackupJobId);
        }
        /// <summary>
        /// Job folder: backupsFolder\machineName\jobId, e.g. X:\Store\Bk\PC1\J1.
        /// </summary>
        private string GetJobFolder(string backupsFolder, string machineName, string jobId)
        {
            return Path.Combine(backupsFolder, machineName, jobId);
        }

        private string GetInstantBootDataFolder(string backupsFolder, BackupInfo backupInfo)
		{
            return GetInstantBootDataFolder(backupsFolder, backupInfo.Summary.MachineName, backupInfo.Artefacts);
		}
        /// <summary>
        /// Names the folder InstantBoot-&lt;job name&gt;-&lt;backup time&gt; under the job folder.
        /// The job name passes through PathHandler.RemoveInvalidChars with both separator handlings
        /// set to RemoveAll and "-" as the last argument. The time comes from
        /// InstantBootHelper.GetDateTimeString. ListBackups, MakeBoot, ListVHDParents and
        /// ReparentVHDs all derive the name this way, so a folder made by MakeBoot is found by the
        /// others.
        /// </summary>
        private string GetInstantBootDataFolder(string backupsFolder, string machineName, LazarusBackupConfig.BackupArtefacts backupArtefacts)
        {
            string jobFolder = GetJobFolder(backupsFolder, machineName, backupArtefacts.BackupDetails.BackupJobId);
            string jobName = PathHandler.RemoveInvalidChars(backupArtefacts.BackupDetails.JobName,
                PathHandler.VolumeSeparatorCharHandling.RemoveAll,
                PathHandler.DirectorySeparatorCharHandling.RemoveAll, "-");
            string folderName = string.Format("InstantBoot-{0}-{1}", jobName,
                                              GetDateTimeString(backupArtefacts));

            return Path.Combine(jobFolder, folderName);
        }

        /// <summary>
        /// Adds the time-of-day of Time to Date; e.g. a Date at midnight and a Time of 14:30 give
        /// that day at 14:30. The value feeds both the folder name and the sort order in
        /// ListBackups.
        /// </summary>
        private DateTime GetDateTime(LazarusBackupConfig.BackupArtefacts artefacts)
        {
            return artefacts.BackupDetails.Date.Add(artefacts.BackupDetails.Time.TimeOfDay);
        }
        private string GetDateTimeString(LazarusBackupConfig.BackupArtefacts artefacts)
        {
            return InstantBootHelper.GetDateTimeString(GetDateTime(artefacts));
        }

        /// <summary>
        /// Resolves Options.ListId in three steps, returning the first failure: parse, cache lookup
        /// with engine, BMR and password checks, then artefact load. backupInfo stays null unless
        /// all three pass.
        /// </summary>
        private CommandResult GetBackupInfoByOptionId(string backupsFolder, bool validateBMR, out BackupInfo backupInfo, bool validatePswOption=true)
		{
			backupInfo = null;

		    Guid id;
		    CommandResult result = GetAndValidateIdOption(out id);
			if (!result.Success)
			{
				return result;
			}

            BackupSummary summary;
            result = GetSummary(backupsFolder, id, validateBMR, validatePswOption, out summary);
            if (!result.Success)
            {
                return result;
            }
		    LazarusBackupConfig.BackupArtefacts artefacts;
            result = GetBackupArtefactsForSummary(summary, out artefacts);
            if (!result.Success)
			{
				return result;
			}

            backupInfo = new BackupInfo { Summary = summary, Artefacts = artefacts };
			return new CommandResult { Success = true };
		}

		/// <summary>
		/// Requires ListId to be present and to parse as a GUID; Guid.TryParse also accepts the
		/// braced form that ListBackups prints.
		/// </summary>
		private CommandResult GetAndValidateIdOption(out Guid id)
		{
		    id = Guid.Empty;
			if (string.IsNullOrEmpty(Options.ListId))
			{
			    return new CommandResult {ErrorMsg = lsPleaseProvideID};
			}
			if (!Guid.TryParse(Options.ListId, out id))
			{
			    return new CommandResult {ErrorMsg = lsIDIsInvalid.FormatWith(Options.ListId)};
			}

			return new CommandResult { Success = true };
		}

        private CommandResult GetSummary(string backupsFolder, Guid id, bool validateBMR, bool validatePswOption, out BackupSummary summary)
		{
			summary = null;

			using (IBackupSummaryCache cacheForDirectory = BackupSummaryCache.GetCacheForDirectory(WelmeVio.Traverser.Path.FromString(backupsFolder), false))
			{
			    // The lookup uses the GUID's default hyphenated form, whatever form ListId was
			    // typed in, while the messages below quote ListId as typed.
			    BackupSummary backupSummary = cacheForDirectory.GetBackupSummary(id.ToString());
			    if (backupSummary == null)
			    {
                    return new CommandResult { ErrorMsg = lsBackupNotFound.FormatWith(Options.ListId) };
			    }
			    if (!IsSupportedEngineType(backupSummary.BackupEngineType))
			    {
					return new CommandResult {ErrorMsg = lsBackupNotValid.FormatWith(Options.ListId)};
			    }
			    if (validateBMR && !backupSummary.HasBareMetalBackup)
			    {
                    return new CommandResult { ErrorMsg = lsBackupNotBMR.FormatWith(Options.ListId) };
			    }
                if (validatePswOption)
                {
                    CommandResult result = ValidatePswOption(backupSummary.IsEncryptedDestination);	// validate psw option
                    if (!result.Success)
                    {
                        return result;
                    }
                }

			    summary = backupSummary;
			}
			return new CommandResult { Success = true };
		}

        /// <summary>
        /// An encrypted backup needs a non-empty password and an unencrypted one must have none;
        /// the other two combinations pass.
        /// </summary>
        private CommandResult ValidatePswOption(bool encrypted)
        {
            if (encrypted)
            {
                if (string.IsNullOrEmpty(Options.Password))
                {
                    return new CommandResult { ErrorMsg = lsPleaseProvidePassword };
                }
            }
            else if (!string.IsNullOrEmpty(Options.Password))
            {
                return new CommandResult { ErrorMsg = lsBackupIsNotEncryptedPsw };
            }

            return new CommandResult { Success = true };
        }

        /// <summary>
        /// Progress callback for CreateBootableImages. It logs each stage to the console and to the
        /// extra logger. It returns false when info is null or cancellation was requested through
        /// the token Run stored, and true otherwise. Stages not listed log nothing but still return
        /// true.
        /// </summary>
        private bool CreateBootableImagesCallback(LbkCreateBootableImagesCallbackInfo info)
		{
			if (info == null || _cancellationToken.IsCancellationRequested)
			{
                return false;
			}

			switch (info.Stage)
			{
				case CreateBootableImagesStage.CheckInputArgs:
                    string msg = lsCheckingInputArgs;
					InstantBootLogger.Log(msg);
                    LogExtraLogger(msg);
					break;

				case CreateBootableImagesStage.Processing:
                    // For this stage StageInfo is shown as the number of volumes.
                    msg = lsStartProcessingVolumes.FormatWith(info.StageInfo);
                    InstantBootLogger.Log(msg);
                    LogExtraLogger(msg);
					break;

				case CreateBootableImagesStage.ProcessImage:
					msg = lsProcessingImage.FormatWith(info.StageInfo);
					InstantBootLogger.Log(msg);
                    LogExtraLogger(msg);
					break;

				case CreateBootableImagesStage.ProcessingDone:
					msg = lsProcessingImagesDone;
					InstantBootLogger.Log(msg);
                    LogExtraLogger(msg);
					break;

				case CreateBootableImagesStage.RegistryChanges:
					msg = lsStartRegistryChanges;
					InstantBootLogger.Log(msg);
                    LogExtraLogger(msg);
					break;

				case CreateBootableImagesStage.RegistryChangesForImage:
                    // Per-image registry changes reuse the processing-image message.
                    msg = lsProcessingImage.FormatWith(info.StageInfo);
					InstantBootLogger.Log(msg);
                    LogExtraLogger(msg);
					break;

				case CreateBootableImagesStage.RegistryChangesDone:
					msg = lsRegistryChangesDone;
					InstantBootLogger.Log(msg);
                    LogExtraLogger(msg);
					break;

				case CreateBootableImagesStage.PatchOSDiskLayouts:
					msg = lsPatchOSDiskLayouts;
					InstantBootLogger.Log(msg);
                    LogExtraLogger(msg);
					break;

				case CreateBootableImagesStage.PatchOSDiskLayout:
					msg = lsPatchOSDiskLayout.FormatWith(info.StageInfo);
					InstantBootLogger.Log(msg);
                    LogExtraLogger(msg);
					break;

				case CreateBootableImagesStage.PatchOSDiskLayoutsDone:
					msg = lsPatchOSDiskLayoutsDone;
					InstantBootLogger.Log(msg);
                    LogExtraLogger(msg);
					break;

				case CreateBootableImagesStage.Done:
					msg = lsDone;
					InstantBootLogger.Log(msg);
                    LogExtraLogger(msg);
					// With KeepRunning, MakeBoot skips its own output-path line, so the path is
					// printed here from StageInfo.
					if (Options.KeepRunning)
					{
						InstantBootLogger.Log(string.Format("\n\r{0}: {1}", lsOutputPath, info.StageInfo),
								  ConsoleColor.Yellow);
					}
					break;
			}

			return true;
		}

        /// <summary>
        /// Forwards to the optional extra logger and swallows any exception it throws, so the
        /// callback still logs and returns its value.
        /// </summary>
        private void LogExtraLogger(string message)
        {
            try
            {
                _extraLogger?.Invoke(message);
            }
            catch
            {
            }
        }
    }
}
