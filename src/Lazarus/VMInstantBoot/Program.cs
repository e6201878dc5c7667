/*
 * Turns disk-image backups into bootable virtual disks by calling the LazarusHelper image
 * routines. Main parses options into a static field that every later step reads, then Run
 * dispatches to one of three modes: convert one VHDX given by path, list the backup indexes found
 * beside the executable's folder, or build a bootable disk plus differencing disks for one index.
 * The list mode and the index lookup number computers from the same name-sorted folder
 * enumeration, and both choose the boot volume through GetCriticalVolume. An index printed by the
 * list therefore names the same backup when it is passed back. In verbose mode, a background task
 * relays the library's log entries to the console while an image is being made.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Lazarus;
using LazarusBackupConfig;

namespace Lazarus.VMInstantBoot
{
    class Program
    {
        /// <summary>
        /// Set once in Main before any instance method runs. All modes and every verbose check read
        /// it, so Run depends on parsing having happened first.
        /// </summary>
        private static CommandLineOptions Options;

        static void Main(string[] args)
        {
            // If parsing fails, the process exits here with code 1 and Run is never reached.
            Options = ParseCommandLineOptions(args);

            var p = new Program();
            p.Run();
        }

        #region Log

        private void Log(string message)
        {
            Console.WriteLine(message); //log
        }

        /// <summary>
        /// Saves the current console color, writes in the given color, and restores the saved color
        /// in finally, so a failing write does not leave the console recolored.
        /// </summary>
        private void Log(string message, ConsoleColor color)
        {
            var originalColor = Console.ForegroundColor;
            Console.ForegroundColor = color;

            try
            {
                Log(message);
            }
            finally
            {
                Console.ForegroundColor = originalColor;
            }
        }

        private void LogError(string message)
        {
            Log(message, ConsoleColor.Red);
        }

        private void LogVerbose(string message)
        {
            Log(message, ConsoleColor.Green);
        }

        private void LogWarning(string message)
        {
            Log(message, ConsoleColor.Cyan);
        }

        /// <summary>
        /// Formats the whole exception, including its type and stack trace, not only its message.
        /// </summary>
        private void LogError(Exception e)
        {
            LogError(string.Format("ERROR:\n{0}", e));
        }

        #endregion

        private static CommandLineOptions ParseCommandLineOptions(string[] args)
        {
            CommandLineOptions options = new CommandLineOptions();
            // A false result from the parser ends the process with exit code 1 instead of
            // returning partly filled options.
            if (!CommandLine.Parser.Default.ParseArguments(args, options))
            {
                Environment.Exit(1);
            }

            return options;
        }

        private void PressEnterToContinue()
        {
            Console.Write("Press <Enter> to continue...");
            Console.ReadLine();
        }

        #region Run

        /// <summary>
        /// Modes are checked in a fixed order, so when several options are given only the first
        /// that applies runs. A VHDX path wins over listing, listing wins over an index, and with
        /// none of them the help text is printed.
        /// </summary>
        private void Run()
        {
            SubscribeToExceptionHandlingEvents();

            try
            {
                if (!string.IsNullOrEmpty(Options.MakeBootVHDX))
                {
                    MakeBootVHDX();
                }
                else if (Options.ToList)
                {
                    ListVHDXIndexes();
                }
                else if (!string.IsNullOrEmpty(Options.MakeBootIdx))
                {
                    MakeBootIdx();
                }
                else
                {
                    Console.WriteLine(Options.GetHelp());
                }
            }
            catch (InstantBootError e)
            {
                // InstantBootError carries text meant for the user, so only its message is shown.
                // Any other exception is logged in full through the overload that prints the stack
                // trace.
                LogError(e.Message);
            }
            catch (Exception e)
            {
                LogError(e);
            }
            finally
            {
                // The handlers are removed in finally, so they are detached whether the chosen
                // mode finished or threw.
                UnsubscribeFromExceptionHandlingEvents();
            }
        }

        #region MakeBootVHDX

        /// <summary>
        /// Converts a single image given by path and writes the result next to the input. Unlike
        /// MakeBootIdx, it makes no differencing disks.
        /// </summary>
        private void MakeBootVHDX()
        {
            var inputVHDX = Options.MakeBootVHDX;
            // A relative path is resolved against the current working directory, so the output
            // path below can be built from a full directory name.
            if (!Path.IsPathRooted(inputVHDX))
            {
                inputVHDX = Path.GetFullPath(inputVHDX);
            }

            if (!File.Exists(inputVHDX))
            {
                LogError($"The input VHDX: {inputVHDX} doesn't exist.");
                Environment.ExitCode = 1;
                return;
            }

            // Inserts "_bootable" before the extension in the same folder; for example, disk.vhdx
            // becomes disk_bootable.vhdx.
            var outputVHDX = Path.Combine(Path.GetDirectoryName(inputVHDX),
                $"{Path.GetFileNameWithoutExtension(inputVHDX)}_bootable{Path.GetExtension(inputVHDX)}");

            // An existing output file is never overwritten; the method stops before any image
            // work.
            if (File.Exists(outputVHDX))
            {
                LogError($"The output VHDX: {outputVHDX} already exist.");
                return;
            }

            Log($"The input VHDX:   {inputVHDX}");
            Log($"The output VHDX:  {outputVHDX}");

            // The same token source is handed to both subscribe and unsubscribe, so the cancel in
            // finally stops the polling task that was started here.
            var loggingCts = new CancellationTokenSource();
            try
            {
                SubscribeToLazarusLogging(loggingCts);

                // Only Success counts as a result; any other return value is reported by name.
                var ret = LazarusHelper.Instance.CreateBootableImage(inputVHDX, outputVHDX);
                if (ret != LazarusWrapper.LazarusReturnType.Success)
                {
                    LogError($"Lazarus.CreateBootableImage failed with error {ret}");
                }
            }
            finally
            {
                UnsubscribeFromLazarusLogging(loggingCts);
            }
        }

        #endregion

        #region ListVHDXIndexes

        /// <summary>
        /// Prints one line per usable backup as "X-Y-Z", a tab, then "computer-job-time". X is the
        /// 1-based position of the computer folder in name order, and Y and Z are the job id and
        /// revision taken from the catalogue file name.
        /// </summary>
        private void ListVHDXIndexes()
        {
            var exeFolder = GetExeFolder();
            // The executable's own folder sits in the same parent as the computer folders, so its
            // name is kept to recognize it during the loop.
            var exeFolderName = new DirectoryInfo(exeFolder).Name;

            // The parent of the executable's folder holds one folder per computer. Its own parent
            // is later the base for every volume RelativePath.
            var rootFolder = Directory.GetParent(exeFolder);

            // Sorting by name gives a stable numbering that MakeBootIdx repeats exactly. Changing
            // the order in only one place would make printed indexes point at other computers.
            var computers = rootFolder
                .EnumerateDirectories().OrderBy(d => d.Name).ToList();

            if (computers.Count == 0)
            {
                LogError($"No computers are found under {rootFolder.FullName} folder");
                return;
            }

            var output = new List<Tuple<string, string, DateTime, bool>>();

            int computerIndex = 0;
            foreach (var computerFolder in computers)
            {
                // Incremented before any skip, so every folder uses up a number. That includes
                // folders without catalogues and the executable's own folder, matching the plain
                // position lookup in MakeBootIdx.
                computerIndex++;

                // Case-insensitive comparison against the executable's folder name.
                bool isExclude = string.Compare(computerFolder.Name, exeFolderName, true) == 0;

                var cataloguesFolder = new DirectoryInfo(Path.Combine(computerFolder.FullName, ".catalogues"));
                if (!cataloguesFolder.Exists)
                {
                    if (Options.Verbose && !isExclude)
                        LogVerbose($".catalogues folder is not found for system: {computerFolder.Name}");

                    continue;
                }

                // Reached only when the executable's own folder has a .catalogues folder. Listing
                // stops at that point, but lines already collected are still printed below.
                if (isExclude)
                {
                    LogError("The InstantBoot is used as backup destination. Check if you've a computer with the same name.");
                    break;
                }

                // The pattern matches names with at least two dots ending in .xml; the split below
                // narrows that to exactly three parts.
                var backupArtefactsList = cataloguesFolder
                    .GetFiles("*.*.xml", SearchOption.TopDirectoryOnly).ToList();
                if (backupArtefactsList.Count == 0)
                {
                    if (Options.Verbose)
                        LogVerbose($"No backup artefacts are found for system: {computerFolder.Name}");

                    continue;
                }

                foreach (var backupArtefactsFileInfo in backupArtefactsList)
                {
                    var nameParts = backupArtefactsFileInfo.Name.Split('.');
                    // For example, "15.3.xml" splits into 15, 3 and xml and is kept, while
                    // "15.3.old.xml" gives four parts and is skipped.
                    if (nameParts.Length != 3)
                    {
                        if (Options.Verbose)
                            LogVerbose($"The name of backup artefacts is invalid: {backupArtefactsFileInfo.Name}");

                        continue;
                    }

                    BackupArtefacts backupArtefacts = null;
                    Exception ex = null;
                    var success = BackupArtefacts.LoadFromFile(backupArtefactsFileInfo.FullName, out backupArtefacts, out ex);
                    if (!success || backupArtefacts == null)
                    {
                        if (Options.Verbose)
                            LogVerbose($"Unable to load the backup artefacts: {backupArtefactsFileInfo.FullName}, Exception: {ex}");

                        continue;
                    }

                    // The file content must match its name as exact strings. So "015.3.xml" is
                    // rejected when the job id is "15", even though both parse to the same number.
                    if (backupArtefacts.BackupDetails.BackupJobId != nameParts[0] || backupArtefacts.BackupDetails.Revision != nameParts[1])
                    {
                        if (Options.Verbose)
                            LogVerbose($"Backup artefacts validation failed for IDs: {backupArtefactsFileInfo.Name}, JobId: {backupArtefacts.BackupDetails.BackupJobId}, Revision: {backupArtefacts.BackupDetails.Revision}");

                        continue;
                    }

                    int parsedJobId;
                    // The ids must also be integers, because the printed index is built from the
                    // parsed values.
                    if (!int.TryParse(nameParts[0], out parsedJobId))
                    {
                        if (Options.Verbose)
                            LogVerbose($"Unable to parse the IDs: {backupArtefactsFileInfo.Name}, ID: {nameParts[0]}");
                        continue;
                    }

                    int parsedRevision;
                    if (!int.TryParse(nameParts[1], out parsedRevision))
                    {
                        if (Options.Verbose)
                            LogVerbose($"Unable to parse the IDs: {backupArtefactsFileInfo.Name}, ID: {nameParts[1]}");
                        continue;
                    }

                    bool encrypted;
                    // The computer number is passed as text only for the warning message. The
                    // grandparent of the executable's folder is the base under which volume files
                    // are checked.
                    var criticalVolume = GetCriticalVolume(
                        rootFolder.Parent.FullName, 
                        backupArtefactsFileInfo.Name, 
                        backupArtefacts,
                        string.Format("{0}", computerIndex),
                        nameParts[0], 
                        nameParts[1],
                        out encrypted);
                    // Backups without a usable critical volume, or whose volume files are missing,
                    // are left out of the list.
                    if (criticalVolume == null)
                        continue;

                    var index =
                        $"{computerIndex}-{parsedJobId}-{parsedRevision}\t";
                    var diskImageInfo =
                        $"{computerFolder.Name}-{backupArtefacts.BackupDetails.JobName}";
                    var backupDateTime =
                        GetDateTime(backupArtefacts);

                    // Holds the index text, the computer-job description, the backup time and the
                    // encrypted flag.
                    output.Add(
                        Tuple.Create<string, string, DateTime, bool>(index, diskImageInfo, backupDateTime, encrypted)
                    );
                }
            }

            // Sorted by computer and job name, then newest backup first within the same name.
            foreach (var tuple in output
                .OrderBy(x => x.Item2)
                .ThenByDescending(x => x.Item3))
            {
                // Encrypted backups are still listed but marked, because MakeBootIdx refuses them.
                string encryptInfo = tuple.Item4 ? "(encrypted, not supported)" : "";
                Log($"{tuple.Item1}{tuple.Item2}-{GetDateTimeString(tuple.Item3)} {encryptInfo}");
            }
        }

        #endregion

        #region MakeBootIdx

        /// <summary>
        /// Builds a bootable disk from one X-Y-Z index as printed by the list mode. For example,
        /// "2-15-3" selects the second computer folder in name order and reads its .catalogues file
        /// 15.3.xml.
        /// </summary>
        private void MakeBootIdx()
        {
            // Only X is parsed as an integer. Y and Z are used as text, both for the file name and
            // for matching the hidden volume label.
            var parts = Options.MakeBootIdx.Split('-');
            if (parts.Length != 3)
            {
                LogError($"The input IDX is invalid: {Options.MakeBootIdx}. The valid form is X-Y-Z. Run the -l to get the indexes.");
                return;
            }

            int computerIndex;
            if (!int.TryParse(parts[0], out computerIndex))
            {
                LogError($"The input X is not an integer: {parts[0]}");
                return;
            }

            if (computerIndex < 1)
            {
                LogError($"X is not valid: {computerIndex} < 1");
                return;
            }

            var exeFolder = GetExeFolder();
            var rootFolder = Directory.GetParent(exeFolder);

            // Must enumerate and sort exactly as the list mode does, so that X resolves to the
            // same folder.
            var computers = rootFolder
                .EnumerateDirectories().OrderBy(d => d.Name).ToList();

            // With 5 computer folders, an X of 6 fails here, while an X of 5 maps to list position
            // 4 below.
            if (computers.Count < computerIndex)
            {
                LogError($"No computer is found with index {computerIndex}. The total number of computers is {computers.Count}");
                return;
            }

            var computerFolder = computers[computerIndex - 1];

            var backupArtefactsFileName = parts[1] + "." + parts[2] + ".xml";
            var backupArtefactsFilePath = Path.Combine(computerFolder.FullName, ".catalogues", backupArtefactsFileName);
            if (!File.Exists(backupArtefactsFilePath))
            {
                LogError($"File doesn't exist: {backupArtefactsFilePath}");
                return;
            }

            BackupArtefacts backupArtefacts = null;
            Exception ex = null;
            var success = BackupArtefacts.LoadFromFile(backupArtefactsFilePath, out backupArtefacts, out ex);
            if (!success || backupArtefacts == null)
            {
                LogError($"Unable to load the backup artefacts: {backupArtefactsFilePath}, Exception: {ex}");
                return;
            }

            // critical volume
            bool encrypted;
            // Passes the full XML path where the list mode passes only the file name; the value
            // appears only in verbose messages.
            var criticalVolume = GetCriticalVolume(
                rootFolder.Parent.FullName, 
                backupArtefactsFilePath, 
                backupArtefacts, 
                parts[0], parts[1], parts[2],
                out encrypted);

            if (criticalVolume == null)
            {
                LogError($"Critical volume is not found in: {backupArtefactsFilePath}");
                return;
            }

            // Checked before any folder or file is created, so an encrypted backup leaves nothing
            // behind.
            if (encrypted)
            {
                LogError($"{parts[0]}-{parts[1]}-{parts[2]}: VM Instant Boot does not yet support recovery from local encrypted backups");
                return;
            }

            // The output folder sits inside the executable's folder and is named from computer,
            // job and backup time, so each backup gets its own folder.
            var outputFolderName =
                $"Instantboot-{computerFolder.Name}-{backupArtefacts.BackupDetails.JobName}-{GetDateTimeString(backupArtefacts)}";
            var outputFolderPath = Path.Combine(exeFolder, outputFolderName);

            try
            {
                // An existing folder is reused; only an existing bootable file inside it stops a
                // rerun.
                if (!Directory.Exists(outputFolderPath))
                {
                    Directory.CreateDirectory(outputFolderPath);
                }
            }
            catch (Exception e)
            {
                LogError($"Unable to create/access the output folder: {outputFolderPath}, EXCEPTION: {e}");
                return;
            }

            Log($"Output folder: {outputFolderPath}");

            // critical volume - bootable image

            var diskIndex = 1;
            // The critical volume always becomes disk 1, named 1-bootable.vhdx; the other volumes
            // get 2, 3 and so on.
            var bootableVHDX = Path.Combine(outputFolderPath, string.Format("{0}-bootable.vhdx", diskIndex));

            if (File.Exists(bootableVHDX))
            {
                LogError($"File: {bootableVHDX} already exists.");
                return;
            }

            var loggingCts = new CancellationTokenSource();
            try
            {
                SubscribeToLazarusLogging(loggingCts);

                // RelativePath is resolved against the grandparent of the executable's folder, the
                // same base GetCriticalVolume used when it checked that the file exists.
                var criticalFileName = Path.Combine(rootFolder.Parent.FullName, criticalVolume.RelativePath);

                var ret = LazarusHelper.Instance.CreateBootableImage(criticalFileName, bootableVHDX);
                if (ret != LazarusWrapper.LazarusReturnType.Success)
                {
                    LogError($"Lazarus.CreateBootableImage failed with error {ret}");
                    // A failed bootable image ends the method before any differencing disks are
                    // made; the finally still stops log polling.
                    return;
                }

                Log($"Bootable file is created: {bootableVHDX}");

                // critical volume - differencing images

                foreach (var volume in backupArtefacts.Volumes)
                {
                    // Skips the volume already turned into the bootable disk and every hidden
                    // volume.
                    if (volume.Id == criticalVolume.Id)
                        continue;
                    if (volume.Hidden)
                        continue;

                    // Incremented before the existence check, so a missing volume file still uses
                    // up a number and leaves a gap in the disk numbering.
                    diskIndex++;

                    var volumeFileName = Path.Combine(rootFolder.Parent.FullName, volume.RelativePath);
                    if (!File.Exists(volumeFileName))
                    {
                        LogError($"File: {volumeFileName} is not found.");
                        continue;
                    }

                    var diffFileName = Path.Combine(outputFolderPath, string.Format("{0}-diff.vhdx", diskIndex));
                    if (Options.Verbose && File.Exists(diffFileName))
                    {
                        LogVerbose($"File: {diffFileName} already exists and will be deleted.");
                    }

                    // A failure here is logged and the loop moves on, so one bad volume does not
                    // stop the remaining differencing disks.
                    ret = LazarusHelper.Instance.CreateDifferencingImage(volumeFileName, diffFileName);
                    if (ret != LazarusWrapper.LazarusReturnType.Success)
                    {
                        LogError($"Lazarus.CreateDifferencingImage failed with error {ret}");
                        continue;
                    }

                    Log($"Diff file is created: {diffFileName}");
                }
            }
            finally
            {
                UnsubscribeFromLazarusLogging(loggingCts);
            }
        }

        #endregion

        #region Common

        /// <summary>
        /// Chooses the volume to boot from and checks that its files exist, returning null when
        /// none qualifies. The label of the first hidden volume is read as "Y.Z.guid". If Y and Z
        /// match the requested job and revision, the guid names the critical volume by Id.
        /// Otherwise the first volume flagged Critical is used after a warning. encrypted becomes
        /// true only when the chosen file exists beside a file of the same name plus ".meta".
        /// </summary>
        private Volume GetCriticalVolume(
            string backupsParent, 
            string xmlName,
            BackupArtefacts backupArtefacts, 
            string X, 
            string Y, 
            string Z,
            out bool encrypted)
        {
            encrypted = false;
            Volume criticalVolume = null;
            // Kept as a list because every hidden volume's file is checked below, not only the
            // first one.
            var hiddenVolumesList = backupArtefacts.Volumes
                .Where(v => v.Hidden).ToList();
            var hiddenVolume = hiddenVolumesList.FirstOrDefault();
            if (hiddenVolume != null)
            {
                var hiddenLabel = hiddenVolume.Label;
                var labelList = hiddenLabel.Split('.');
                // For example, a label "15.3.guid" with Y "15" and Z "3" passes. Any dot-separated
                // parts after the third are ignored.
                if (labelList.Length >= 3 && labelList[0] == Y && labelList[1] == Z)
                {
                    Guid criticalID;
                    if (Guid.TryParse(labelList[2], out criticalID))
                    {
                        // If no volume has the parsed Id, criticalVolume stays null and the
                        // fallback below applies.
                        criticalVolume = backupArtefacts.Volumes
                            .Where(v => v.Id == criticalID)
                            .FirstOrDefault();
                    }
                    else if(Options.Verbose)
                    {
                        LogVerbose($"Unable to parse the Hidden Label: {hiddenLabel}, ID: {labelList[2]}");
                    }
                }
                else if (Options.Verbose)
                {
                    LogVerbose($"Unable to parse the Hidden Label: {hiddenLabel}, Y: {Y}, Z : {Z}");
                }
            }
            else if (Options.Verbose)
            {
                LogVerbose($"Hidden volumes are not found for: {xmlName}");
            }

            // Runs after every failure above: no hidden volume, a label for another job or
            // revision, or a guid that does not parse or matches no volume.
            if (criticalVolume == null)
            {
                LogWarning($"Hidden volumes are not found for: {X}-{Y}-{Z}. It happens when the disk is MBR and System Reserved volume doesn't exist.");

                // If Hidden Label has wrong format or the volume doesn't found, we'll pick up the first critical volume
                criticalVolume = backupArtefacts.Volumes
                    .Where(v => v.Critical)
                    .FirstOrDefault();
            }

            if (criticalVolume == null)
            {
                if (Options.Verbose)
                    LogVerbose($"Critical volumes are not found for: {xmlName}");

                return null;
            }

            // Stays true when there are no hidden volumes. Any missing hidden volume file makes
            // the result null, even when the critical volume's own file exists.
            bool allHiddenVolumesExist = true;
            foreach (var hiddenVolumeItem in hiddenVolumesList)
            {
                var fileName = Path.Combine(backupsParent, hiddenVolumeItem.RelativePath);
                if (!File.Exists(fileName))
                {
                    if (Options.Verbose)
                        LogVerbose($"File doesn't exist for hidden volume: {fileName}");

                    allHiddenVolumesExist = false;
                }
            }

            if (allHiddenVolumesExist)
            {
                var fileName = Path.Combine(backupsParent, criticalVolume.RelativePath);
                if (!File.Exists(fileName))
                {
                    if (Options.Verbose)
                        LogVerbose($"File doesn't exist for critical volume: {fileName}");

                    criticalVolume = null;
                }
                else if (File.Exists(String.Format("{0}.meta", fileName)))
                {
                    // encrypted is set only when the critical file itself exists, so it is false
                    // whenever null is returned.
                    encrypted = true;
                }
            }
            else
            {
                criticalVolume = null;
            }

            return criticalVolume;
        }

        /// <summary>
        /// Adds only the time-of-day part of Time to Date, so any date carried by Time is ignored.
        /// </summary>
        private DateTime GetDateTime(BackupArtefacts artefacts)
        {
            var date = artefacts.BackupDetails.Date;
            return date.Add(artefacts.BackupDetails.Time.TimeOfDay);
        }

        private string GetDateTimeString(DateTime dateTime)
        {
            // The invariant culture keeps digits and separators the same on any machine locale.
            // Hyphens stand in for colons so the text can appear in the output folder name.
            return dateTime.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);
        }

        private string GetDateTimeString(BackupArtefacts artefacts)
        {
            return GetDateTimeString(GetDateTime(artefacts));
        }

        private string GetExeFolder()
        {
            // Uses the entry assembly's location, so the check below concerns where the executable
            // lives, not the working directory. A null location makes GetDirectoryName return
            // null.
            var folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly()?.Location);
            if (folder == null)
            {
                // Thrown as a plain Exception, so Run logs it with its stack trace rather than as
                // a user message.
                throw new Exception("Cannot determine location of backups");
            }

            // The folder must end with PrineRexBackups\InstantBoot (with the platform's separator),
            // because both listing and index lookup treat its parent as the folder of computers
            // and the grandparent as the base for each volume's RelativePath.
            if (!folder.EndsWith(Path.Combine("PrineRexBackups", "InstantBoot")))
            {
                // Thrown as InstantBootError so that Run shows only this message.
                throw new InstantBootError(
                    $"The location of this app has been detected as '{folder}', which is incorrect; please ensure it is beneath the '{Path.Combine("PrineRexBackups", "InstantBoot")}' folder"
                );
            }

            return folder;
        }

        #endregion

        #region LazarusLogging Subscribe/Unsubscribe

        /// <summary>
        /// Does nothing unless verbose is set. Starts a background task that prints every entry in
        /// LazarusHelper.Instance.LogEntries once per second, while the image call runs on the
        /// calling thread.
        /// </summary>
        private void SubscribeToLazarusLogging(CancellationTokenSource loggingCts)
        {
            if (!Options.Verbose)
                return;

            var cts = loggingCts.Token;

            // The token is also passed to Task.Run, so a source already cancelled before the task
            // starts keeps it from running at all.
            Task.Run(() =>
            {
                while (true)
                {

                    // Cancellation is checked only before each sleep. After Cancel, the task can
                    // still sleep up to a second and print one more pass before it ends.
                    if (cts.IsCancellationRequested)
                        return;

                    Thread.Sleep(1000);
                    foreach (var entry in LazarusHelper.Instance.LogEntries)
                    {
                        LogVerbose($"Level: {entry.level}, Msg: {entry.message}");
                    }
                }
            }, cts);
        }

        private void UnsubscribeFromLazarusLogging(CancellationTokenSource loggingCts)
        {
            if (!Options.Verbose)
                return;

            loggingCts.Cancel();

            // The two-second wait is longer than the poller's one-second sleep, giving its last
            // pass time to finish before this final pass prints the entries.
            Thread.Sleep(2000);
            foreach (var entry in LazarusHelper.Instance.LogEntries)
            {
                LogVerbose($"Level: {entry.level}, Msg: {entry.message}");
            }
        }

        #endregion

        #region ExceptionHandling

        /// <summary>
        /// Registered for the whole of Run, so exceptions outside Run's try are still printed.
        /// These include exceptions on other threads and from unobserved tasks such as the log
        /// poller.
        /// </summary>
        private void SubscribeToExceptionHandlingEvents()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        private void UnsubscribeFromExceptionHandlingEvents()
        {
            // Each removal is guarded on its own, so a failure in the first does not skip the
            // second.
            try { AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException; }
            catch { }
            try { TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException; }
            catch { }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs ex)
        {
            LogError(ex.ExceptionObject as Exception);
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Flatten merges nested AggregateExceptions into one level, so every inner exception
            // appears in the logged text.
            Exception ex = e.Exception?.Flatten();
            LogError(ex);
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Marks errors whose message is meant to be shown to the user as it stands. Run catches it
    /// separately and logs only Message.
    /// </summary>
    internal class InstantBootError : Exception
    {
        public InstantBootError(string msg) : base(msg) {}
    }
}
