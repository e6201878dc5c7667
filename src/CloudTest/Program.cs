/*
 * Parses a command line into one of the commands listed by PrintUsage and runs it asynchronously
 * against a storage account described in CloudTest.xml. Run installs process-wide exception
 * handlers and blocks on MainAsync. MainAsync strips the -p: and -v options, matches the first
 * argument against each command name and argument count, then calls the matching method with the
 * positional arguments. Most commands first obtain a backup manager from getCloudBackupManager,
 * which builds a retrying provider from the config file and retries manager creation with other
 * passwords; the container commands use the retrying provider directly. Verbosity, the current
 * command name, throttled progress output and buffered warnings are held in instance fields shared
 * by all these steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio;
using WelmeVio.Async;
using WelmeVio.BA;
using WelmeVio.BA.Core;
using WelmeVio.BA.Helpers;
using WelmeVio.Chunking;
using WelmeVio.CloudDirectories;
using WelmeVio.Cloud;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.Diagnostics;
using WelmeVio.Functional;
using WelmeVio.Replicator;
using WelmeVio.Text;
using WelmeVio.Traverser;
using System.Security.AccessControl;
using WelmeVio.VSSInterop;
using System.Collections.Concurrent;
using System.Xml.Linq;
using System.Reflection;
using Path = WelmeVio.Traverser.Path;
using Options = WelmeVio.CloudDirectories.Options;

namespace CloudTest
{
    internal class Program
    {
        /// <summary>
        /// One indentation unit for ListCloudDirectory; a nesting level of n prints this string n
        /// times before the entry name.
        /// </summary>
        private readonly string IndentationString = "  ";

        /// <summary>
        /// Starts as the local default but getProvider overwrites it when the config file has a
        /// MachineName or ComputerName element, which happens before getBackupIdentifier reads it
        /// in every command.
        /// </summary>
        private string MachineName = MachineNameHelper.GetDefaultMachineName();
        /// <summary>
        /// Set by CheckVerboseFlag when -v or -verbose appears; it switches error output to full
        /// exception text and adds stack traces to warnings.
        /// </summary>
        private bool Verbose;

        /// <summary>
        /// Name of the command that IsCommand last matched; LogWarning compares it with
        /// ForensicsCommand to print warnings as errors.
        /// </summary>
        private string _currentCommand = "";

        /// <summary>
        /// Minimum gap between two progress lines, in ticks (five seconds).
        /// </summary>
        private long _lastProgressUpdateIntervalTicks = TimeSpan.FromSeconds(5).Ticks;
        /// <summary>
        /// Lets only one progress event at a time read and update _lastProgressUpdateTicks, since
        /// progress events may arrive from several threads.
        /// </summary>
        private SemaphoreSlim _progressSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Zero at start, so the first progress event always passes the interval check.
        /// </summary>
        private long _lastProgressUpdateTicks;

        /// <summary>
        /// When true, backup manager warnings print as they arrive; DownloadFile sets it to false
        /// so they collect in _warnings instead.
        /// </summary>
        private bool _logWarnings = true;
        /// <summary>
        /// Warnings buffered while _logWarnings is false, printed by DownloadFile after the
        /// download in place of the success message.
        /// </summary>
        private List<Timestamped<WarningException>> _warnings = new List<Timestamped<WarningException>>();

        /// <summary>
        /// Shared timeout passed to the retrier and to the WebDAV and local directory provider
        /// configurations.
        /// </summary>
        private readonly TimeSpan _timeoutValue = TimeSpan.FromMinutes(4);

        private void Log(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Saves the console foreground colour and restores it in the finally block, so a failing
        /// write cannot leave later output in the warning or error colour.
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

        private void LogVerbose(string message)
        {
            if (Verbose)
                Log(message);
        }

        private void LogWarning(string message)
        {
            Log(message, ConsoleColor.Yellow);
        }

        private void LogError(string message)
        {
            Log(message, ConsoleColor.Red);
        }

        /// <summary>
        /// In verbose mode prints the full exception text, inner exceptions and stack traces
        /// included; otherwise only the exception type name and message on one line.
        /// </summary>
        private void LogError(Exception e)
        {
            if (Verbose)
                LogError("ERROR:\n" + e);
            else
                LogError("ERROR: " + e.GetType().Name + " - " + e.Message);
        }

        private void PressEnterToContinue()
        {
            Console.Write("Press <Enter> to continue...");
            Console.ReadLine();
        }

        /// <summary>
        /// Runs everything through an instance, because the logging, verbosity and progress state
        /// live in instance fields.
        /// </summary>
        static void Main(string[] args)
        {
            var program = new Program();
            program.Run(args);
        }

        /// <summary>
        /// With no arguments only the usage text is printed and no handlers are installed.
        /// </summary>
        private void Run(string[] args)
        {
            if (args.Length == 0)
            {
                PrintUsage();
                return;
            }

            // This source links the process-wide exception handlers to the blocking wait below:
            // either handler can cancel it, which makes Wait(token) throw instead of waiting on a
            // task that may never finish.
            using (var cts = new CancellationTokenSource())
            {
                AppDomain.CurrentDomain.UnhandledException += (_, e) =>
                    {
                        Console.WriteLine("UNHANDLED EXCEPTION");
                        // Walks the inner exception chain so the root cause is printed after each
                        // wrapping exception.
                        for (var exception = e.ExceptionObject as Exception; exception != null;
                            exception = exception.InnerException)
                        {
                            Console.WriteLine("Unhandled exception: {0}\r\n{1}\r\n{2}", 
                                exception.GetType().FullName,
                                exception.Message, 
                                exception.StackTrace);
                        }

                        cts.Cancel();
                    };

                TaskScheduler.UnobservedTaskException += (_, e) =>
                {
                    Console.WriteLine("UNOBSERVED TASK EXCEPTION");
                    // An unobserved task exception cancels the run unless some exception in its
                    // chain is a WebException with status RequestCanceled; those are printed but
                    // the wait goes on.
                    var cancel = true;
                    for (Exception exception = e.Exception; exception != null;
                        exception = exception.InnerException)
                    {
                        if (exception is WebException && (exception as WebException).Status == WebExceptionStatus.RequestCanceled)
                        {
                            cancel = false;
                        }
                        Console.WriteLine("Unhandled exception: {0}\r\n{1}\r\n{2}", 
                            exception.GetType().FullName,
                            exception.Message, 
                            exception.StackTrace);
                    }
                    if (cancel)
                    {
                        cts.Cancel();
                    }
                };

                var token = cts.Token;
                // Blocks the synchronous Main until MainAsync completes or one of the handlers
                // above cancels the token.
                MainAsync(args, token)
                    .Wait(token);
            }
        }

        /// <summary>
        /// Each IsCommand call sees the original arguments, so a later test is not affected by
        /// options an earlier test removed; password and args end up holding the values from the
        /// test that matched, because the || chains stop at the first match.
        /// </summary>
        private async Task MainAsync(string[] args, CancellationToken ct)
        {
            var startTime = DateTime.UtcNow;
            var password = "";
            try
            {
                // A copy of the arguments is kept because args is overwritten by the out parameter
                // of every IsCommand call.
                var commandArgs = args.ToArray();
                if (IsCommand(commandArgs, "init", 3, out password, out args))
                {
                    await Init(args[1], args[2], password, ct);
                }
                else if (IsCommand(commandArgs, "backup", 5, out password, out args))
                {
                    await Backup(args[1], args[2], args[3], Path.FromString(args[4]), password, ct);
                }
                else if (IsCommand(commandArgs, "restore", 5, out password, out args))
                {
                    await Restore(args[1], args[2], args[3], Path.FromString(args[4]), password, ct);
                }
                else if (IsCommand(commandArgs, "delete", 4, out password, out args))
                {
                    await Delete(args[1], args[2], args[3], password, ct);
                }
                else if (IsCommand(commandArgs, "listbackups", 3, out password, out args))
                {
                    await ListBackups(args[1], args[2], password, ct);
                }
                else if (IsCommand(commandArgs, "list", 4, out password, out args))
                {
                    await List(args[1], args[2], args[3], password, ct);
                }
                else if (IsCommand(commandArgs, "toplevel", 3, out password, out args) || IsCommand(commandArgs, "tl", 3, out password, out args))
                {
                    await TopLevel(args[1], args[2], password, ct);
                }
                else if (IsCommand(commandArgs, "tlchunks", 3, out password, out args))
                {
                    await TopLevelChunks(args[1], args[2], password, ct);
                }
                else if (IsCommand(commandArgs, "tlfiles", 2, out password, out args, strictExpectedArgCount: false))
                {
                    var backupName = "";
                    // The option search runs on the original arguments; TryGetBackupName and
                    // TryGetDepth match by prefix, so -p: and -v left in the list are ignored.
                    var argsList = commandArgs.ToList();
                    TryGetBackupName(argsList, out backupName);

                    // If depth is not specified, use 2 levels.
                    int depth;
                    // TryGetDepth also returns false for a non-numeric value such as -d:x, so a
                    // bad depth falls back to 2 as well.
                    if (!TryGetDepth(argsList, out depth))
                    {
                        depth = 2;
                    }

                    await TopLevelFiles(args[1], args[2], backupName, password, depth, ct);
                }
                else if (IsCommand(commandArgs, "listchunks", 3, out password, out args))
                {
                    await ListChunks(args[1], args[2], password, ct);
                }
                else if (IsCommand(commandArgs, "gc", 3, out password, out args))
                {
                    await GarbageCollect(args[1], args[2], password, ct);
                }
                else if (IsCommand(commandArgs, "integrity", 3, out password, out args))
                {
                    await IntegrityTest(args[1], args[2], password, ct);
                }

                else if (IsCommand(commandArgs, "deletecontainer", 3, out password, out args))
                {
                    await DeleteContainer(args[1], args[2], password, ct);
                }
                else if (IsCommand(commandArgs, "listcontainers", 2, out password, out args) || IsCommand(commandArgs, "lc", 2, out password, out args))
                {
                    await ListContainers(args[1], password, ct);
                }
                else if (IsCommand(commandArgs, "listcontainerproperties", 2, out password, out args) || IsCommand(commandArgs, "lcp", 2, out password, out args))
                {
                    await ListContainerProperties(args[1], password, ct);
                }
                else if (IsCommand(commandArgs, "listproperties", 4, out password, out args) || IsCommand(commandArgs, "lp", 4, out password, out args))
                {
                    await ListBackupProperties(args[1], args[2], args[3], password, ct);
                }
                else if (IsCommand(commandArgs, "sanity", 4, out password, out args))
                {
                    await SanityTest(args[1], args[2], args[3], password);
                }
                else if (IsCommand(commandArgs, DownloadFileCommand, 6, out password, out args) || IsCommand(commandArgs, DownloadFileCommandShortcut, 6, out password, out args))
                {
                    await DownloadFile(args[1], args[2], args[3], args[4], args[5], password);
                }
                else if (IsCommand(commandArgs, ForensicsCommand, 5, out password, out args))
                {
                    await DownloadFile(args[1], args[2], args[3], "Forensics.zip", args[4], password);
                }
                else
                {
                    PrintUsage();
                }
            }
            catch (Exception x)
            {
                for (var xx = x; xx != null; xx = xx.InnerException)
                {
                    Console.WriteLine("Exception type: {0}", xx.GetType().FullName);
                    Console.WriteLine(xx.Message);
                    Console.WriteLine(xx.StackTrace);
                }
            }

            var endTime = DateTime.UtcNow;
            Console.WriteLine("Time taken: {0}", endTime - startTime);
        }

        /// <summary>
        /// Works on a copy of the arguments: removes the first -p: option (returning its value
        /// through password) and any -v flag, then requires the first remaining argument to equal
        /// command and the remaining count to equal expectedArgCount (or be at least that when
        /// strictExpectedArgCount is false). For example "backup acct cont daily C:\src -p:x"
        /// becomes five arguments and matches backup with password "x". On a match it records the
        /// command name and returns the cleaned list.
        /// </summary>
        private bool IsCommand(string[] args, string command, int expectedArgCount, out string password, out string[] commandArgs, bool strictExpectedArgCount = true)
        {
            password = "";
            commandArgs = new string[]{};
            var argsList = args.ToList();
            TryGetPassword(argsList, out password);
            // Verbose is set as a side effect even when this command does not match, because every
            // test strips the same flag.
            CheckVerboseFlag(argsList);
            if (argsList[0] == command && 
                ((strictExpectedArgCount && argsList.Count == expectedArgCount) ||
                (!strictExpectedArgCount && argsList.Count >= expectedArgCount)))
            {
                _currentCommand = command;
                commandArgs = argsList.ToArray();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches the first argument that starts with -p: in any case, e.g. "-P:abc" gives "abc",
        /// and removes it from the list so it does not count as a positional argument. A bare "-p:"
        /// gives an empty password.
        /// </summary>
        private bool TryGetPassword(IList<string> args, out string password)
        {
            var passwordOption = "-p:";
            var passwordArg = args.FirstOrDefault(
                arg => arg.StartsWith(passwordOption, StringComparison.CurrentCultureIgnoreCase));
            var found = !string.IsNullOrWhiteSpace(passwordArg);
            if (found)
            {
                password = passwordArg.Substring(passwordOption.Length);
                args.Remove(passwordArg);
                return found;
            }
            else
            {
                password = "";
                return found;
            }
        }

        /// <summary>
        /// Same prefix rule as TryGetPassword for -b:; the value is compared later with each
        /// backup's string form.
        /// </summary>
        private bool TryGetBackupName(IList<string> args, out string backupName)
        {
            var backupNameOption = "-b:";
            var backupNameArg = args.FirstOrDefault(
                arg => arg.StartsWith(backupNameOption, StringComparison.CurrentCultureIgnoreCase));
            var found = !backupNameArg.IsNullOrWhiteSpace();
            if (found)
            {
                backupName = backupNameArg.Substring(backupNameOption.Length);
                args.Remove(backupNameArg);
                return found;
            }
            else
            {
                backupName = "";
                return found;
            }
        }

        /// <summary>
        /// Only removes the -d: argument when its value parses as an integer; on a parse failure
        /// the argument stays in the list and depth is 0 with a false result.
        /// </summary>
        private bool TryGetDepth(IList<string> args, out int depth)
        {
            var depthOption = "-d:";
            var depthArg = args.FirstOrDefault(
                arg => arg.StartsWith(depthOption, StringComparison.CurrentCultureIgnoreCase));
            var found = !depthArg.IsNullOrWhiteSpace();
            if (found)
            {
                if (!int.TryParse(depthArg.Substring(depthOption.Length), out depth))
                {
                    found = false;
                    depth = 0;
                }
                else
                {
                    args.Remove(depthArg);
                }
                return found;
            }
            else
            {
                depth = 0;
                return found;
            }
        }

        /// <summary>
        /// Exact, case-insensitive match on -v or -verbose; only the first occurrence is removed.
        /// </summary>
        private void CheckVerboseFlag(IList<string> args)
        {
            var verboseArg = args.FirstOrDefault(arg => arg.Equals("-v", StringComparison.OrdinalIgnoreCase) || arg.Equals("-verbose", StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrWhiteSpace(verboseArg))
            {
                Verbose = true;
                args.Remove(verboseArg);
            }
        }

        private void PrintUsage()
        {
            // {0} is filled with the entry assembly's name so the usage lines show the executable
            // actually run.
            Console.WriteLine(
    "Usage:\r\n" +
    "{0} init <account> <container> [-p:<password>]\r\n" +
    "{0} backup <account> <container> <backupName> <sourceDir> [-p:<password>]\r\n" +
    "{0} restore <account> <container> <backupName> <targetDir> [-p:<password>]\r\n" +
    "{0} delete <account> <container> <backupName> [-p:<password>]\r\n" +
    "{0} listbackups <account> <container> [-p:<password>]\r\n" +
    "{0} list <account> <container> <backupName> [-p:<password>]\r\n" +
    "{0} toplevel|tl <account> <container> [-p:<password>]\r\n" +
    "{0} tlchunks <account> <container> [-p:<password>]\r\n" +
    "{0} tlfiles <account> <container> [-b:<backupName>] [-d:<list depth>] [-p:<password>]\r\n" +
    "{0} gc <account> <container> [-p:<password>]\r\n" +
    "{0} integrity <account> <container> [-p:<password>]\r\n" +
    "{0} deletecontainer <account> <container> [-p:<password>]\r\n" +
    "{0} listcontainers|lc <account> [-p:<password>]\r\n" +
    "{0} listcontainerproperties|lcp <account> [-p:<password>]\r\n" +
    "{0} listproperties|lp <account> <container> <backupName> [-p:<password>]\r\n" +
    "{0} sanity <account> <container> <backupName> [-p:<password>]\r\n" +
    "{0} downloadfile|df <account> <container> <backupName> <relativeFileName> <downloadLocation> [-p:<password>]\r\n" +
    "{0} forensics <account> <container> <backupName> <downloadLocation> [-p:<password>]\r\n" +
    "\r\n" +
    "\r\n" +
    "where <account> is a provider account from CloudTest.xml which must be present\r\n" +
    "in the local directory or in the same directory as the {0} executable.",
            Assembly.GetEntryAssembly().GetName().Name);
        }

        /// <summary>
        /// Initialises the container through the manager and then synchronises the root id with the
        /// two flags passed as false.
        /// </summary>
        private async System.Threading.Tasks.Task Init(string provider, string containerName, string password, CancellationToken cancellationToken)
        {
            using (var manager = await getCloudBackupManager(provider, containerName, password, cancellationToken))
            {
                await manager.InitializeContainer(cancellationToken);
                await manager.SyncRootIdWithCloud(cancellationToken, false, false);
            }
        }

        /// <summary>
        /// Streams per-file and per-folder start and finish lines while the backup runs, then
        /// prints the totals from the manager's progress statistics.
        /// </summary>
        private async System.Threading.Tasks.Task Backup(string provider, string containerName, string backupName, Path sourceDir, string password,
            CancellationToken cancellationToken)
        {
            using (var manager = await getCloudBackupManager(provider, containerName, password, cancellationToken))
            {
                manager.Progress.Changed += ProgressStatsChanged;
                manager.Progress.FileStatsAdded += (sender, e) => Console.WriteLine("Starting file {0}, {1}", e.TransferStats.Path, SimpleByteSizeFormatter.FormatSize(e.TransferStats.FileInfo.Size));
                // A removed file entry that counted one file but transferred none is reported as
                // an unchanged file that was skipped; every other removal is reported as finished.
                manager.Progress.FileStatsRemoved += (sender, e) => 
                {
                    if(e.TransferStats.TotalFiles == 1 && e.TransferStats.TransferredFiles == 0)
                    {
                        Console.WriteLine("Skipping unchanged file {0}: {1}", e.TransferStats.Path, SimpleByteSizeFormatter.FormatSize(e.TransferStats.TotalSize));
                    }
                    else
                    {
                        Console.WriteLine("Finished file {0}", e.TransferStats.Path);
                    }
                };
                manager.Progress.FolderStatsAdded += (sender, e) => 
                {
                    Console.WriteLine("Starting directory {0}", e.TransferStats.Path);
                };
                manager.Progress.FolderStatsRemoved += (sender, e) => Console.WriteLine("Finished directory {0}", e.TransferStats.Path);
                // The backup reads a single FilesystemTraverser rooted at sourceDir, with no file
                // update id providers, two identity path functions and an empty string dictionary.
                await manager.CreateBackup(getBackupIdentifier(backupName), new[] { new FilesystemTraverser(sourceDir) }, new Dictionary<string, IFileUpdateIdProvider>(),
                    p => p, p => p, new Dictionary<string, string>(), cancellationToken);
                var stats = manager.Progress.Stats;
                Console.WriteLine("Total files: {0}", stats.TotalFiles);
                Console.WriteLine("Total chunks: {0}", stats.TotalChunks);
                Console.WriteLine("Total size: {0}", SimpleByteSizeFormatter.FormatSize(stats.TotalSize));
                Console.WriteLine("Uploaded files: {0}", stats.TransferredFiles);
                Console.WriteLine("Uploaded chunks: {0}", stats.TransferredChunks);
                Console.WriteLine("Uploaded size: {0}", SimpleByteSizeFormatter.FormatSize(stats.TransferredSize));
            }
        }

        /// <summary>
        /// Restores the whole named backup into restoreDir with the same progress output as Backup
        /// and prints the final statistics.
        /// </summary>
        private async System.Threading.Tasks.Task Restore(string provider, string containerName, string backupName, Path restoreDir, string password, CancellationToken cancellationToken)
        {
            // This local source is cancelled in the finally block whether the restore succeeds or
            // throws.
            using (var cts = new CancellationTokenSource())
            {
                var token = cts.Token;
                try
                {
                    using (var manager = await getCloudBackupManager(provider, containerName, password, cancellationToken))
                    {
                        manager.Progress.Changed += ProgressStatsChanged;
                        manager.Progress.FileStatsAdded += (sender, e) => Console.WriteLine("Starting file {0}, {1}", e.TransferStats.Path, SimpleByteSizeFormatter.FormatSize(e.TransferStats.FileInfo.Size));
                        manager.Progress.FileStatsRemoved += (sender, e) => Console.WriteLine("Finished file {0}", e.TransferStats.Path);
                        manager.Progress.FolderStatsAdded += (sender, e) => Console.WriteLine("Starting directory {0}", e.TransferStats.Path);
                        manager.Progress.FolderStatsRemoved += (sender, e) => Console.WriteLine("Finished directory {0}", e.TransferStats.Path);
                        await manager.RestoreFullBackup(getBackupIdentifier(backupName), restoreDir, cancellationToken);
                        var stats = manager.Progress.Stats;
                        Console.WriteLine("Total files: {0}", stats.TotalFiles);
                        Console.WriteLine("Total chunks: {0}", stats.TotalChunks);
                        Console.WriteLine("Total size: {0}", SimpleByteSizeFormatter.FormatSize(stats.TotalSize));
                        Console.WriteLine("Uploaded files: {0}", stats.TransferredFiles);
                        Console.WriteLine("Uploaded chunks: {0}", stats.TransferredChunks);
                        Console.WriteLine("Uploaded size: {0}", SimpleByteSizeFormatter.FormatSize(stats.TransferredSize));
                    }
                }
                finally
                {
                    cts.Cancel();
                }
            }
        }

        /// <summary>
        /// After removing the backup the root id is synchronised with the cloud before garbage
        /// collection runs with a zero time span.
        /// </summary>
        private async Task Delete(string provider, string containerName, string backupName, string password, CancellationToken cancellationToken)
        {
            using (var manager = await getCloudBackupManager(provider, containerName, password, cancellationToken))
            {
                await manager.DeleteBackup(getBackupIdentifier(backupName), cancellationToken);
                await manager.SyncRootIdWithCloud(cancellationToken);
                await manager.GarbageCollect(cancellationToken, TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Prints each backup's start time in local time, a tab, then the backup's string form,
        /// which is also the form that tlfiles matches with -b:.
        /// </summary>
        private async Task ListBackups(string provider, string containerName, string password, CancellationToken cancellationToken)
        {
            using (var manager = await getCloudBackupManager(provider, containerName, password, cancellationToken))
            {
                var backups = await manager.ListBackups(cancellationToken);
                backups.ForAll(
                    b =>
                        {
                            Console.WriteLine("{0}\t{1}", b.StartTime.ToLocalTime(), b);
                        });
            }
        }

        /// <summary>
        /// List files at the top-level and within subdirectories up to a specified depth.
        /// </summary>
        private async Task TopLevelFiles(string provider, string containerName, string backupName, string password, int depth, CancellationToken cancellationToken)
        {
            // When no -b: value is given every backup in the container is listed; otherwise only
            // backups whose string form equals it exactly.
            using (var manager = await getCloudBackupManager(provider, containerName, password, cancellationToken))
            {
                var allBackups = await manager.ListBackups(cancellationToken);
                var backups = allBackups.ToList();

                if (!backupName.IsNullOrWhiteSpace())
                {
                    backups = backups.Where(backupInfo => backupInfo.ToString() == backupName).ToList();
                }

                foreach (var backup in backups)
                {
                    // A backup without a traverser root gives null through FromMaybe(null) and is
                    // skipped.
                    var cloudTraverser = (CloudTraverser)(await manager.GetBackupTraverserRoot(backup, cancellationToken)).FromMaybe(null);
                    if (cloudTraverser != null)
                    {
                        await ListCloudDirectory(manager, cloudTraverser, cancellationToken, depth);
                    }
                }
            }
        }

        /// <summary>
        /// Prints one directory line, then, while depth is above zero, recurses into each
        /// subdirectory with depth one lower and one more indent, followed by the directory's files
        /// and each non-compact file's chunk list. With the default depth of 2 from tlfiles, the
        /// root and its children are shown with file counts and contents, while grandchildren print
        /// one line each with no file count.
        /// </summary>
        private async Task ListCloudDirectory(ICloudBackupManager manager, CloudTraverser cloudTraverser, CancellationToken cancellationToken, int depth = 1, int indentationLevel = 0)
        {
            CloudDirectoryRecord directoryRecord = null;
            Exception directoryException = null;
            IEnumerable<CloudTraverser> directories;
            IEnumerable<CloudFileRecord> files;
            // Any failure while reading the directory, its files or its record is kept and
            // reported on the directory's own line; the listing then continues with the next
            // sibling instead of stopping.
            try
            {
                directories = await cloudTraverser.GetCloudDirectories();
                files = await cloudTraverser.GetCloudFiles();
                directoryRecord = await cloudTraverser.CloudDirectoryRecord;
            }
            catch (Exception x)
            {
                directoryException = x;
                directories = Enumerable.Empty<CloudTraverser>();
                files = Enumerable.Empty<CloudFileRecord>();
                // The error branch lists no children, so a failed directory is never descended
                // into.
                depth = 0;
            }
            var attributes = GetCloudDirectoryAttributes(directoryRecord);
            var hash = await cloudTraverser.DirectoryHash;
            var indentation = "";
            if (indentationLevel > 0)
            {
                // StringBuilder.Insert with a count repeats the unit, so indentation level 2 gives
                // four spaces.
                indentation = new StringBuilder(IndentationString.Length * indentationLevel).Insert(0, IndentationString, indentationLevel).ToString();
            }
            // The root line shows the full logical path; nested lines show only the directory
            // name, since the indent already shows where they sit.
            var directoryName = indentationLevel == 0 ? cloudTraverser.GetPath().LogicalPath : cloudTraverser.GetName().ToString();
            if (directoryException != null)
            {
                // Columns are the directory hash, the attribute code right-aligned in four
                // characters, the indent and the name in brackets.
                Console.WriteLine(
                    string.Format("{0}  {1,4}  {2}[{3}]\tERROR!",
                        hash,
                        attributes,
                        indentation,
                        directoryName));
                if (Verbose)
                {
                    Console.WriteLine(string.Format("  '{0}'", directoryException.ToStringEx()));
                }
                else
                {
                    Console.WriteLine(string.Format("  '{0}'", directoryException.GetAllMessages()));
                }
            }
            else
            {
                var showFiles = depth > 0;
                var fileCount = showFiles ? string.Format(" ({0} files)", files.Count()) : "";
                Console.WriteLine(
                    string.Format("{0}  {1,4}  {2}[{3}]{4}",
                        hash,
                        attributes,
                        indentation,
                        directoryName,
                        fileCount));
                // The NTFS streams hash is printed on its own line only when the record includes
                // security information and has that hash, the same test that gives the S
                // attribute.
                if (directoryRecord.IncludesSecurityInfo && directoryRecord.NtfsStreamsHash.HasValue())
                {
                    Console.WriteLine(string.Format("{0}", directoryRecord.NtfsStreamsHash));
                }
                if (showFiles)
                {
                    foreach (var directory in directories)
                    {
                        await ListCloudDirectory(manager, directory, cancellationToken, depth - 1, indentationLevel + 1);
                    }
                    // One statistics object is shared by every chunk list read for this
                    // directory's files.
                    var transferStats = new TransferStats2();
                    foreach (var fileRecord in files)
                    {
                        attributes = GetCloudFileAttributes(fileRecord);
                        Console.WriteLine(string.Format("{0}  {1,4}  {2}{3}", fileRecord.FileHash, attributes, indentation, fileRecord.FileName));

                        // Compact files have no separate chunk list; for the rest the chunk list
                        // is read through the concrete manager's coordinator and each chunk is
                        // printed as number, hash, offset and size.
                        if(!fileRecord.IsCompact)
                        {
                            var chunkList = await ((CloudBackupManager)manager).coordinator.ReadChunkList(fileRecord.FileHash, cancellationToken, transferStats, null);
                            foreach (var chunkInfo in chunkList.ChunkHashesAndInfo)
                            {
                                Console.WriteLine(string.Format("#{0,4} {1} {2,9} {3,9}", 
                                    chunkInfo.ChunkInfo.ChunkNumber,
                                    chunkInfo.Hash,
                                    chunkInfo.ChunkInfo.Offset,
                                    chunkInfo.ChunkInfo.ChunkSize));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns S when the record has security info and an NTFS streams hash, a single space
        /// when not, and an empty string when no record was read because of an error, so the
        /// fixed-width column still lines up.
        /// </summary>
        private string GetCloudDirectoryAttributes(CloudDirectoryRecord directoryRecord)
        {
            if (directoryRecord == null)
            {
                return "";
            }
            return directoryRecord.IncludesSecurityInfo && directoryRecord.NtfsStreamsHash.HasValue() ? "S" : " ";
        }

        private string GetCloudFileAttributes(CloudFileRecord fileRecord)
        {
            // For now we only need to identify compact and reparse point files.
            if (fileRecord == null)
            {
                return "";
            }
            // Examples: a compact reparse point gives "CP", a non-compact regular file gives "L".
            return (fileRecord.IsCompact ? "C" : "L") + (fileRecord.IsReparsePoint ? "P" : "");
        }

        private async Task List(string provider, string containerName, string backupName, string password, CancellationToken cancellationToken)
        {
            using (var manager = await getCloudBackupManager(provider, containerName, password, cancellationToken))
            {
                // A backup without a root prints an empty string rather than failing.
                var root = await manager.GetBackupTraverserRoot(getBackupIdentifier(backupName), cancellationToken);
                Console.Write(root.Select(t => t.PrettyPrint().ToString()).FromMaybe(string.Empty));
            }
        }

        private async Task TopLevel(string provider, string containerName, string password, CancellationToken cancellationToken)
        {
            using (var manager = await getCloudBackupManager(provider, containerName, password, cancellationToken))
            {
                var topLevel = await manager.TopLevel(cancellationToken);
                Console.Write(topLevel.PrettyPrint().ToString());
            }
        }

        private async Task TopLevelChunks(string provider, string containerName, string password, CancellationToken cancellationToken)
        {
            using (var manager = await getCloudBackupManager(provider, containerName, password, cancellationToken))
            {
                var topLevelHashes = await manager.ListTopLevelHashes(cancellationToken);
                topLevelHashes.ForAll(p => Console.WriteLine(p));
            }
        }

        private async Task ListChunks(string provider, string containerName, string password, CancellationToken cancellationToken)
        {
            using (var manager = await getCloudBackupManager(provider, containerName, password, cancellationToken))
            {
                var chunks = await manager.ListChunkObjectNames(cancellationToken);
                foreach (var chunk in chunks)
                {
                    Console.WriteLine(chunk);
                }
            }
        }

        private async Task GarbageCollect(string provider, string containerName, string password, CancellationToken cancellationToken)
        {
            using (var manager = await getCloudBackupManager(provider, containerName, password, cancellationToken))
            {
                await manager.GarbageCollect(cancellationToken, TimeSpan.Zero);
            }
        }

        private async Task IntegrityTest(string provider, string containerName, string password, CancellationToken cancellationToken)
        {
            using (var manager = await getCloudBackupManager(provider, containerName, password, cancellationToken))
            {
                await manager.IntegrityTest(cancellationToken);
            }
        }

        /// <summary>
        /// Works on the retrying provider directly, without a backup manager, and does nothing when
        /// GetContainerAsync returns null.
        /// </summary>
        private async Task DeleteContainer(string providerName, string containerName, string password, CancellationToken cancellationToken)
        {
            var provider = getRetryProvider(providerName) as ICloudFileProviderAsync;

            var container = await provider.GetContainerAsync(containerName, cancellationToken);
            if (container != null)
            {
                await CloudHelper.DeleteContainerAsync(container, cancellationToken);
            }
        }

        /// <summary>
        /// Lists every container for the account as a line each, again without a backup manager.
        /// </summary>
        private async Task ListContainers(string providerName, string password, CancellationToken cancellationToken)
        {
            var provider = getRetryProvider(providerName) as ICloudFileProviderAsync;

            var containers = await provider.ListContainersAsync(cancellationToken);
            foreach (var container in containers)
            {
                Console.WriteLine(container);
            }
        }

        private async Task ListContainerProperties(string providerName, string password, CancellationToken cancellationToken)
        {
            var provider = getRetryProvider(providerName) as ICloudFileProviderAsync;
            // A negative count from the provider is printed as "Unknown"; sizes go through
            // SimpleByteSizeFormatter.
            await CloudHelper.ListContainerPropertiesAsync(provider, cancellationToken, p => Console.WriteLine("{0}\t{1}\t{2}", p.Count >= 0 ? p.Count.ToString() : "Unknown", SimpleByteSizeFormatter.FormatSize(p.Size), p.Name));
        }

        /// <summary>
        /// Prints the properties version, the number of properties and each name=value pair
        /// numbered from 1.
        /// </summary>
        private async Task ListBackupProperties(string provider, string containerName, string backupName, string password, CancellationToken cancellationToken)
        {
            using (var manager = await getCloudBackupManager(provider, containerName, password, cancellationToken))
            {
                var properties = await manager.GetBackupProperties(getBackupIdentifier(backupName), cancellationToken);
                Console.WriteLine($"Properties version: {properties.Version}");
                var propertyNames = properties.PropertyNames;
                Console.WriteLine($"Found {propertyNames.Count()} properties:");
                var count = 1;
                foreach (var propertyName in propertyNames)
                {
                    Console.WriteLine($"{count++}\t{propertyName}={properties[propertyName]}");
                }
            }
        }

        /// <summary>
        /// Uses CancellationToken.None, so this command ignores the process-wide cancellation that
        /// the other manager commands receive.
        /// </summary>
        private async Task SanityTest(string provider, string containerName, string backupName, string password)
        {
            using (var manager = await getCloudBackupManager(provider, containerName, password, CancellationToken.None))
            {
                await manager.SanityTest(getBackupIdentifier(backupName));
            }
        }

        /// <summary>
        /// The target directory is checked before any connection is made, so a bad location fails
        /// fast with an error line.
        /// </summary>
        private async Task DownloadFile(string provider, string containerName, string backupName, string relativeFileName, string downloadLocation, string password)
        {
            if (!Directory.Exists(downloadLocation))
            {
                LogError(string.Format("'{0}' not found.", downloadLocation));
                return;
            }

            try
            {
                using (var manager = await getCloudBackupManager(provider, containerName, password, CancellationToken.None))
                {
                    // Warnings raised during the download are buffered instead of printed so that
                    // the result can be either the success message or the list of warnings, not
                    // both.
                    _logWarnings = false;
                    var backupIdentifier = getBackupIdentifier(backupName);
                    var relativeFilePath = Path.FromRelativePath(relativeFileName);
                    var downloadLocationPath = Path.FromString(downloadLocation);
                    await manager.DownloadFile(backupIdentifier, relativeFilePath, downloadLocationPath, CancellationToken.None);

                    // The success message is printed only when no warning arrived; otherwise the
                    // buffered warnings are printed, as errors when the command was forensics.
                    if (_warnings.Count == 0)
                    {
                        Log(string.Format("'{0}' sucessfully saved in '{1}'.", relativeFilePath.FileName, downloadLocationPath.NormalPath));
                    }
                    else
                    {
                        _warnings.ForEach(twarning =>
                        {
                            LogWarning(twarning);
                        });
                    }
                }
            }
            catch(Exception x)
            {
                LogError(x);
            }
        }

        /// <summary>
        /// Wraps the configured provider in CloudFileProviderWithRetry using a retrier built from
        /// the name, 24, half a second, √2 and the shared timeout, and attaches Retrier_OnRetry
        /// both as an OnRetry event handler and as a RetryObservable subscriber.
        /// </summary>
        private CloudFileProviderWithRetry getRetryProvider(string accountName)
        {
            var cloudFileProviderAsync = getProvider(accountName);
            var retrier = Retrier<RetryableCloudException>.GetRetrier("CCFileProviderRetrier", 24, TimeSpan.FromSeconds(.5), Math.Sqrt(2), _timeoutValue);
            retrier.OnRetry += Retrier_OnRetry;
            retrier.RetryObservable.Subscribe(args => Retrier_OnRetry(null, args));

            return new CloudFileProviderWithRetry(cloudFileProviderAsync, retrier);
        }

        /// <summary>
        /// A timeout retry prints the timeout length; any other retry prints the message, the HTTP
        /// status (0 when the exception is not a RetryableCloudException), the inner exception's
        /// type and message, the retries remaining and the delay.
        /// </summary>
        void Retrier_OnRetry(object sender, RetryEventArgs args)
        {
            if (args.Exception is RetryTimeoutException)
            {
                Console.WriteLine("Logging retry after timeout of {0}.\r\n\tRetries remaining {1}. Will retry in {2}.", 
                    (args.Exception as RetryTimeoutException)?.Timeout, 
                    args.RetriesRemaining, 
                    args.IntervalUntilNextRetry);
            }
            else
            {
                Console.WriteLine("Logging retry: {0}. HttpStatusCode={1}.\r\n\t{2}: {3}\r\n\tRetries remaining {4}. Will retry in {5}.",
                    args.Exception.Message, 
                    (args.Exception as RetryableCloudException)?.HttpStatusCode ?? (HttpStatusCode)0,
                    args.Exception.InnerException?.GetType().Name ?? string.Empty, 
                    args.Exception.InnerException?.Message ?? string.Empty, 
                    args.RetriesRemaining,
                    args.IntervalUntilNextRetry);
            }
        }

        /// <summary>
        /// Reads CloudTest.xml from the current directory when it exists there, otherwise from the
        /// entry assembly's directory; XElement.Load throws if neither place has it. Besides
        /// building the provider it may replace MachineName, preferring a MachineName element over
        /// a ComputerName element.
        /// </summary>
        private ICloudFileProviderAsync getProvider(string accountName)
        {
            var configFileName = "CloudTest.xml";
            XElement root;
            if (File.Exists(configFileName))
            {
                Console.WriteLine($"Trying to load config file {configFileName}");
                root = XElement.Load(configFileName);
            }
            else
            {
                configFileName = System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location),
                    configFileName);
                Console.WriteLine($"Trying to load config file {configFileName}");
                root = XElement.Load(configFileName);
            }
            var machineName = root.Element("MachineName")?.Value;
            if (!string.IsNullOrEmpty(machineName))
            {
                this.MachineName = machineName;
            }
            else
            {
                var computerName = root.Element("ComputerName")?.Value;
                if (!string.IsNullOrEmpty(computerName))
                {
                    this.MachineName = computerName;
                }
            }
            // The first Account element whose name attribute equals the account argument exactly
            // (case-sensitive) is used; a missing account throws with the config path in the
            // message.
            var accountElement = root
                .Elements("Account")
                .Where(acc => acc.Attribute("name").Value == accountName)
                .FirstOrDefault();
            if (accountElement == null)
            {
                throw new ApplicationException(string.Format("Account name {0} not found in {1}", accountName, configFileName));
            }
            var provider = accountElement.Attribute("provider").Value;
            var id = accountElement.Element("Id")?.Value ?? string.Empty;
            var key = accountElement.Element("Key")?.Value ?? string.Empty;
            // Absent elements become empty strings so the factory calls always receive non-null
            // values; only the region has a non-empty default.
            var region = accountElement.Attribute("region")?.Value ?? "ap-southeast-2";
            var url = accountElement.Element("Url")?.Value ?? string.Empty;
            var path = accountElement.Element("Path")?.Value ?? string.Empty;
            var user = accountElement.Element("User")?.Value ?? string.Empty;
            var password = accountElement.Element("Password")?.Value ?? string.Empty;
            bool ignoreSSLWarnings = false;
            // A missing or unparsable IgnoreSSLWarnings value leaves the flag false.
            bool.TryParse(accountElement.Element("IgnoreSSLWarnings")?.Value ?? string.Empty, out ignoreSSLWarnings);
            
            // Provider names are compared case-sensitively; several names map to the same factory
            // call, and an unknown name throws.
            if (provider == "s3" || provider == "amazon" || provider == "aws")
            {
                return CloudFileProviderFactory.CreateAmazonProviderAsync(id, key, region);
            }
            else if (provider == "s3compatible")
            {
                return CloudFileProviderFactory.CreateAmazonS3CompatibleProviderAsync(id, key, url, null, ignoreSSLWarnings);
            }
            else if (provider == "webdav")
            {
                return CloudFileProviderFactory.CreateWebDAVProviderAsync(new WebDAVCloudProviderConfig(path, user, password, ignoreSSLWarnings, _timeoutValue));
            }
            else if (provider == "azure" || provider == "microsoft" || provider == "ms")
            {
                return CloudFileProviderFactory.CreateAzureProviderAsync(id, key);
            }
            else if (provider == "azure-cs")
            {
                // azure-cs passes only the Key value to the factory, while azure, microsoft and ms
                // pass both Id and Key.
                return CloudFileProviderFactory.CreateAzureProviderAsync(key);
            }
            else if (provider == "local")
            {
                // The local provider roots at the Path value and uses the default
                // LocalDirectoryBackupMode.
                return CloudFileProviderFactory.CreateLocalDirectoryProviderAsync(new LocalDirectoryCloudConfig(Path.FromString(path), default(LocalDirectoryBackupMode), _timeoutValue));
            }
            else
            {
                throw new ApplicationException(string.Format("Could not find provider in {0}", configFileName));
            }
        }

        /// <summary>
        /// Builds the retrying provider, obtains the container, then calls CreateBackupManager at
        /// most four times, returning the first manager produced. After a failed attempt an empty
        /// password is replaced by a fixed fallback the first time; every other failure prompts on
        /// the console for a new password. If no attempt yields a manager it throws.
        /// </summary>
        private async Task<ICloudBackupManager> getCloudBackupManager(string provider, string containerName, string password, CancellationToken cancellationToken)
        {
            var cloudFileProviderAsync = getRetryProvider(provider);
            // This subscription adds a timestamped retry line; it ends when cancellationToken is
            // cancelled.
            cloudFileProviderAsync
                .RetryObservable
                .Timestamp()
                .Subscribe(
                targs =>
                {
                    var args = targs.Value;
                    if (args.Exception is RetryTimeoutException)
                    {
                        Console.WriteLine("{0}\tLogging retry after timeout of {1}.\r\n\tRetries remaining {2}. Will retry in {3}.", 
                            targs.Timestamp, 
                            (args.Exception as RetryTimeoutException)?.Timeout, 
                            args.RetriesRemaining, 
                            args.IntervalUntilNextRetry);
                    }
                    else
                    {
                        Console.WriteLine("{0}\tLogging retry: {1}. HttpStatusCode={2}.\r\n\t{3}: {4}\r\n\tRetries remaining {5}. Will retry in {6}.",
                            targs.Timestamp,
                            args.Exception.Message, 
                            (args.Exception as RetryableCloudException)?.HttpStatusCode ?? (HttpStatusCode)0,
                            args.Exception.InnerException?.GetType().Name ?? string.Empty, 
                            args.Exception.InnerException?.Message ?? string.Empty, 
                            args.RetriesRemaining,
                            args.IntervalUntilNextRetry);
                    }
                }, cancellationToken);

            // The container is obtained through CreateContainerAsync for every command, reads
            // included.
            var container = await cloudFileProviderAsync.CreateContainerAsync(containerName, cancellationToken);
            var options = new Options(
                OptionsContext.Backup,
                false,
                false);

            var factory = new CloudBackupManagerFactory();
            // Each factory event log message is printed with a UTC timestamp.
            var eventLogObserver = Observer.Create<string>(s => Console.WriteLine(DateTimeEx.UtcNow + "\t" + s));
            factory.EventLog.Subscribe(eventLogObserver, cancellationToken);
            var attempt = 0;
            while (attempt < 4)
            {
                var cloudBackupManagerMaybe = await factory.CreateBackupManager(
                    container,
                    password,
                    options,
                    null,
                    true,
                    cancellationToken,
                    new CloudSettings(),
                    null);

                // The result is an optional value; the loop body runs only when a manager was
                // produced, and a wrong password leaves it empty so the retry path below runs.
                foreach (var manager in cloudBackupManagerMaybe)
                {
                    // Warnings are timestamped and routed through HandleWarningException, which
                    // prints or buffers them depending on _logWarnings.
                    manager.Warnings
                        .Timestamp()
                        .Subscribe(HandleWarningException, cancellationToken);
                    return manager;
                }

                if (attempt == 0 && string.IsNullOrEmpty(password))
                {
                    password = "foo";
                }
                else
                {
                    Console.WriteLine("Enter password: ");
                    password = Console.ReadLine();
                }
                attempt++;
            }
            throw new ApplicationException("Could not access backup container: password incorrect");
        }

        /// <summary>
        /// A label of the form "machine/name/seq" is split into its three parts; any other shape,
        /// including a label with one or two slashes, is the name itself, under the configured
        /// machine name with sequence 0.
        /// </summary>
        private BackupIdentifier getBackupIdentifier(string backupLabel)
        {
            var split = backupLabel.Split('/');
            var seq = 0;
            if (split.Length == 3)
            {
                // A non-numeric third part leaves seq at 0, so "host/daily/3" gives sequence 3 and
                // "host/daily/x" gives sequence 0, both under machine "host" and name "daily".
                int.TryParse(split[2], out seq);
                return BackupIdentifierFactory.Create(split[0], split[1], DateTimeEx.UtcNow, seq);
            }
            return BackupIdentifierFactory.Create(MachineName, backupLabel, DateTimeEx.UtcNow, seq);
        }

        /// <summary>
        /// Prints at most one progress line per interval: an event more than five seconds after the
        /// last printed one updates the timestamp and prints transferred against total files,
        /// chunks and bytes. The timestamp is updated even when TotalFiles is 0 and nothing is
        /// printed.
        /// </summary>
        private void ProgressStatsChanged(object sender, EventArgs args)
        {
            var now = DateTime.Now;
            var ticksNow = now.Ticks;
            _progressSemaphore.Wait();
            try
            {
                if (ticksNow - _lastProgressUpdateTicks > _lastProgressUpdateIntervalTicks)
                {
                    _lastProgressUpdateTicks = ticksNow;
                    // The sender is the progress object, which the handler reads as IProgressInfo2
                    // to get the current statistics.
                    var stats = (sender as IProgressInfo2).Stats;
                    if (stats.TotalFiles > 0)
                    {
                        Console.WriteLine(
                            "{0}\tFiles {1}/{2}; Chunks {3}/{4}; Bytes {5}/{6}", 
                            now, 
                            stats.TransferredFiles,
                            stats.TotalFiles,
                            stats.TransferredChunks,
                            stats.TotalChunks,
                            SimpleByteSizeFormatter.FormatSize(stats.TransferredSize), 
                            SimpleByteSizeFormatter.FormatSize(stats.TotalSize));
                    }
                }
            }
            finally
            {
                _progressSemaphore.Release();
            }
        }

        /// <summary>
        /// Prints each warning at once unless DownloadFile has turned buffering on, in which case
        /// it is kept for DownloadFile to print after the download.
        /// </summary>
        private void HandleWarningException(Timestamped<WarningException> twarning)
        {
            if (_logWarnings)
            {
                LogWarning(twarning);
            }
            else
            {
                _warnings.Add(twarning);
            }
        }

        /// <summary>
        /// Formats a warning as timestamp, label, message and its inner exception's type (or n/a)
        /// and message; the label and colour become ERROR and red when the current command is
        /// forensics, and verbose mode adds the inner stack trace on a further line.
        /// </summary>
        private void LogWarning(Timestamped<WarningException> twarning)
        {
            var warning = twarning.Value;
            Action<string> logger = LogWarning;
            var warningLabel = "WARNING";
            if (_currentCommand == ForensicsCommand)
            {
                warningLabel = "ERROR";
                logger = LogError;
            }
            logger(string.Format("{0}\t{4}: {1}\r\n\t{2}: {3}",
                twarning.Timestamp,
                warning.Message,
                warning.InnerException?.GetType().Name ?? "n/a",
                warning.InnerException?.Message ?? string.Empty,
                warningLabel));
            if (Verbose && warning.InnerException?.StackTrace != null)
            {
                logger(string.Format("\t{0}", warning.InnerException?.StackTrace));
            }
        }

        /// <summary>
        /// Used both to match the command in MainAsync and to decide in LogWarning whether warnings
        /// are printed as errors.
        /// </summary>
        const string ForensicsCommand = "forensics";
        const string DownloadFileCommand = "downloadfile";
        const string DownloadFileCommandShortcut = "df";
    }
}
