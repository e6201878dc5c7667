/*
 * Runs the instant-boot command-line tool's setup and teardown around a main action supplied by
 * the caller, and keeps the list of instant-boot data folders on a backup item up to date.
 * InitInstantBootProcess first connects to the settings, logging and BA daemons. If the settings
 * daemon answers over IPC it talks to them remotely; otherwise it starts logging and settings
 * daemons in-process. It then hooks global exception events, optionally polls Lazarus log entries,
 * and runs the action with an EncryptionHelper. Afterwards it undoes each step in reverse order.
 * The folder helpers rescan directories matching the item's prefix, measure their size and flag
 * those whose bootable disk cannot be opened exclusively.
 */
using CommandLine;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.FileCatalogue;
using WelmeVio.Lazarus;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Settings;
using WelmeVio.Text;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace VMInstantBoot
{
    internal static class InstantBootHelper
    {
        /// <summary>
        /// Carries only a message.
        /// </summary>
        internal class InstantBootError : Exception
        {
            public InstantBootError(string msg) : base(msg)
            {
            }
        }

        /// <summary>
        /// Set only when InitializeDaemons starts the daemons in-process, and left null when a
        /// running service was found; FinalizeDaemons kills whichever are non-null.
        /// </summary>
        static StandardLoggingCommandDaemon loggingDaemon;
        static SettingsCommandDaemon settingsDaemon;

        /// <summary>
        /// Marks the folder in use when its "1-bootable.vhdx" under FriendlyName is held open
        /// elsewhere, and returns true only when that flag changed value.
        /// </summary>
        public static bool RefreshInUse(this InstantBootDataFolder folder)
        {
            var oldInUse = folder.InUse;
            folder.InUse = IsFileLocked(Path.Combine(folder.FriendlyName, "1-bootable.vhdx"));
            return oldInUse != folder.InUse;
        }

        /// <summary>
        /// Replaces the item's folder list with one entry per directory that sits beside the prefix
        /// and whose name starts with it. For example, a prefix of C:\Data\B1 scans C:\Data with
        /// the pattern B1*. Any exception is logged, and the item keeps its old list.
        /// </summary>
        public static void RefreshInstantBootDataFolders(ListBackupsItem item)
        {
            if (item == null)
                return;
            var prefix = item.InstantBootDataFolderPrefix;
            if (string.IsNullOrEmpty(prefix))
                return;

            try
            {
                var parent = Directory.GetParent(prefix).FullName;
                if (string.IsNullOrEmpty(parent))
                    return;
                var name = Path.GetFileName(prefix);
                if (string.IsNullOrEmpty(name))
                    return;

                var res = new List<InstantBootDataFolder>();
                foreach (var dir in Directory.EnumerateDirectories(parent, $"{name}*", SearchOption.TopDirectoryOnly))
                {
                    // A mounted name recorded earlier for the same path (compared
                    // case-insensitively) is carried over, so a rescan does not forget which
                    // folders are mounted.
                    string foundMountedFolderForSomeReason = null;
                    if (item.IsInstantBootDataFoldersNonEmpty)
                    {
                        foreach (var instantBootDataFolder in item.InstantBootDataFolders)
                        {
                            if (string.Compare(instantBootDataFolder.Name, dir, true) == 0)
                            {
                                foundMountedFolderForSomeReason = instantBootDataFolder.MountedName;
                                break;
                            }
                        }
                    }
                    var folder = new InstantBootDataFolder
                    {
                        Name = dir,
                        MountedName = foundMountedFolderForSomeReason,
                        Usage = GetFolderUsageDesc(dir),
                    };
                    // Lock state is computed right away, so each new entry starts with a current
                    // InUse value.
                    folder.RefreshInUse();
                    res.Add(folder);
                }
                // Assigned only after the whole scan succeeds, so folders that no longer exist
                // drop out and a failed scan leaves the old list untouched.
                item.InstantBootDataFolders = res;
            }
            catch (Exception ex)
            {
                InstantBootLogger.LogError($"{nameof(RefreshInstantBootDataFolders)} {ex}");
            }
        }

        /// <summary>
        /// Only encrypted items with existing folder entries are touched. The first entry whose
        /// Name matches case-insensitively gets the new mounted name; with no match, nothing
        /// changes.
        /// </summary>
        public static void UpdateEncryptedInstantBootDataFolder(ListBackupsItem item, string instantBootFolder, string instantBootFolderMounted)
        {
            if (item.IsInstantBootDataFoldersNonEmpty && item.IsEncrypted)
            {
                foreach (var instantBootDataFolder in item.InstantBootDataFolders)
                    if (string.Compare(instantBootDataFolder.Name, instantBootFolder, true) == 0)
                    {
                        instantBootDataFolder.MountedName = instantBootFolderMounted;
                        break;
                    };
            }
        }

        public static string GetDateTimeString(DateTime dateTime)
        {
            // Time parts are joined with hyphens instead of colons, and the invariant culture
            // keeps digits and separators the same on every machine.
            return dateTime.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// On invalid arguments the process exits with code 1 instead of returning, so callers only
        /// ever see successfully parsed options.
        /// </summary>
        public static T ParseCommandLineOptions<T>(string[] args)
        {
            T options = default(T);
            Parser.Default.ParseArguments<T>(args)
                .WithParsed(o =>
                {
                    options = o;
                })
                .WithNotParsed(errors =>
                {
                    Environment.Exit(1);
                });
            return options;
        }


        /// <summary>
        /// The action runs between daemon setup and teardown. Exceptions thrown by it are logged as
        /// unhandled and not rethrown, so the caller always returns normally. An exception from
        /// InitializeDaemons, however, escapes without FinalizeDaemons running.
        /// </summary>
        public static void InitInstantBootProcess(bool verbose, Action<EncryptionHelper> funcMain)
        {
            if (funcMain == null)
                throw new ArgumentNullException(nameof(funcMain));
            InitializeDaemons();
            try
            {
                BasicPreferences.GetInstance().UseWindowsTempDirectory = true;

                SubscribeToExceptionHandlingEvents();
                var loggingCts = new CancellationTokenSource();
                try
                {
                    SubscribeToLazarusLogging(loggingCts, verbose);

                    using (var encryptionHelper = new EncryptionHelper(InstantBootLogger.LogError))
                    {
                        funcMain(encryptionHelper);
                    }
                }
                finally
                {
                    // The nested finally ensures the exception handlers are removed even if
                    // Lazarus cleanup throws.
                    try
                    {
                        UnsubscribeFromLazarusLoggingAndCleanup(loggingCts, verbose);
                    }
                    finally
                    {
                        UnsubscribeFromExceptionHandlingEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                InstantBootLogger.LogError($"{{UNHANDLED}} {ex}");
            }
            finally
            {
                FinalizeDaemons();
            }
        }

        private static void InitializeDaemons()
        {
            WelmeVioDaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();

            // Is BAService 2 running?
            var settingsProxy = new SettingsDaemonProxy(new SettingsDaemonCommandInvoker(new WelmeVio.Commands.Remoting.IpcConnectionSpecification()), false);
            // When the service answers, every proxy is pointed at it through IPC invokers;
            // otherwise the logging and settings daemons run in this process.
            if (settingsProxy.CheckIsAlive())
            {
                WelmeVio.BA.Daemons.BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();

                StandardLoggingDaemonProxy.SetInstance(new StandardLoggingDaemonCommandInvoker(new WelmeVio.Commands.Remoting.IpcConnectionSpecification()));
                SettingsDaemonProxy.SetInstance(new SettingsDaemonCommandInvoker(new WelmeVio.Commands.Remoting.IpcConnectionSpecification()), false);
                WelmeVio.BA.Daemons.Core.FlexibleBADaemonProxy.SetInstance(new WelmeVio.BA.Daemons.Core.BADaemonCommandInvoker(new WelmeVio.Commands.Remoting.IpcConnectionSpecification()), false);
            }
            else
            {
                loggingDaemon = StandardLoggingCommandDaemon.CreateInstanceAndStart();
                settingsDaemon = SettingsCommandDaemon.CreateInstanceAndStart();
                StandardLoggingDaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(loggingDaemon));
                SettingsDaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(settingsDaemon), false);

                // No BA daemon is available in-process, so calls through this proxy go to a no-op
                // invoker.
                WelmeVio.BA.Daemons.Core.FlexibleBADaemonProxy.SetInstance(new WelmeVio.Commands.Remoting.NoOpCommandInvoker(), false);

                WelmeVio.ExceptionCatchingProgram.IsBAService = true;
            }

            // Set on both paths so settings and logging go through the configured daemon proxies.
            SettingsBase.UseServer = true;
            StandardLoggingDaemonProxy.UseServer = true;
        }

        private static void FinalizeDaemons()
        {
            var globalTimeout = RemotingConfigurationEx.ServerChannelThreadCount;
            try
            {
                // Failures while killing are swallowed, so the second daemon is still killed and
                // the channels are still cleaned up.
                loggingDaemon?.Kill();
            }
            catch { }
            try
            {
                settingsDaemon?.Kill();
            }
            catch { }
            RemotingConfigurationEx.CleanupChannels();
        }

        public static string GetExeFolder()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
        }

        /// <summary>
        /// Sums file sizes under the directory with an explicit stack instead of recursion. The
        /// visited list skips any path already scanned. Unreadable directories or files are
        /// skipped, so the total can come out low but the method does not throw for them.
        /// </summary>
        public static string GetFolderUsageDesc(string dirToGetUsageFor)
        {
            ulong size = 0UL;
            var scannedDirs = new List<string>();

            Stack<string> dirsTodo = new Stack<string>();
            dirsTodo.Push(dirToGetUsageFor);

            while (dirsTodo.Count > 0)
            {
                var dir = dirsTodo.Pop();
                if (scannedDirs.Contains(dir))
                    continue;
                scannedDirs.Add(dir);

                try
                {
                    // Subdirectories are pushed before this directory's files are counted; the
                    // order does not affect the sum.
                    new List<string>(Directory.EnumerateDirectories(dir)).ForEach(subdir => {
                        dirsTodo.Push(Path.Combine(dir, subdir));
                    });
                }
                catch { }

                try
                {
                    new List<string>(Directory.EnumerateFiles(dir)).ForEach(file => {
                        try
                        {
                            size += (ulong)new FileInfo(Path.Combine(dir, file)).Length;
                        }
                        catch { }
                });
                }
                catch { }
            }

            // The byte total is returned as display text rather than a number.
            return SimpleByteSizeFormatter.FormatSize(size);
        }
        
        private static void SubscribeToExceptionHandlingEvents()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            TaskScheduler.UnobservedTaskException += new EventHandler<UnobservedTaskExceptionEventArgs>(TaskScheduler_UnobservedTaskException);
        }

        /// <summary>
        /// Removal matches by delegate equality, so new delegates for the same static methods
        /// detach the handlers added at subscribe time.
        /// </summary>
        private static void UnsubscribeFromExceptionHandlingEvents()
        {
            try
            {
                AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            }
            catch { }
            try
            {
                TaskScheduler.UnobservedTaskException -= new EventHandler<UnobservedTaskExceptionEventArgs>(TaskScheduler_UnobservedTaskException);
            }
            catch { }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs ex)
        {
            // ExceptionObject is not always an Exception; a non-Exception object becomes null
            // here.
            InstantBootLogger.LogError(ex.ExceptionObject as Exception);
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Flatten merges nested AggregateExceptions so every inner error appears in one log
            // entry.
            InstantBootLogger.LogError(e.Exception?.Flatten());
        }

        /// <summary>
        /// Does nothing unless verbose. Otherwise a background task, once a second, logs the
        /// Lazarus entries as verbose lines until the token is cancelled. Because the check comes
        /// before the one-second sleep, one more read can happen after cancellation.
        /// </summary>
        private static void SubscribeToLazarusLogging(CancellationTokenSource loggingCts, bool verbose)
        {
            if (!verbose)
                return;
            var loggingToken = loggingCts.Token;
            Task.Run(() => {
                while (true)
                {
                    if (loggingToken.IsCancellationRequested)
                        break;
                    Thread.Sleep(1000);
                    foreach (var logEntry in WelmeVio.Lazarus.LazarusHelper.Instance.LogEntries)
                    {
                        InstantBootLogger.LogVerbose($"Level: {logEntry.level}, Msg: {logEntry.message}");
                    }
                }
            }, loggingToken);
        }

        /// <summary>
        /// After cancelling, verbose mode waits two seconds and logs the entries once more to catch
        /// any written after the last poll. Lazarus Cleanup runs whether or not verbose was set.
        /// </summary>
        private static void UnsubscribeFromLazarusLoggingAndCleanup(CancellationTokenSource loggingCts, bool verbose)
        {
            loggingCts?.Cancel();
            if (verbose)
            {
                Thread.Sleep(2000);
                foreach (var logEntry in WelmeVio.Lazarus.LazarusHelper.Instance.LogEntries)
                {
                    InstantBootLogger.LogVerbose($"Level: {logEntry.level}, Msg: {logEntry.message}");
                }
            }

            WelmeVio.Lazarus.LazarusHelper.Instance.Cleanup();
        }

        /// <summary>
        /// Opens the file with FileShare.None; an IOException means another handle has it open, so
        /// it counts as locked. A missing file counts as unlocked. Other exception types are not
        /// caught and reach the caller.
        /// </summary>
        public static bool IsFileLocked(string file)
        {
            try
            {
                if (!File.Exists(file))
                    return false;
                using (var stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
                    stream.Close();
            }
            catch (IOException)
            {
                return true;
            }

            //file is not locked
            return false;
        }

    }

    /// <summary>
    /// Writes every message to the console and, under the "VMInstantBoot" source, to the event log;
    /// the overloads differ only in console colour.
    /// </summary>
    internal static class InstantBootLogger
    {
        public static void Log(string message)
        {
            Console.WriteLine(message);
            EventLog.LogDebug("VMInstantBoot", message);
        }

        public static void Log(string message, ConsoleColor color)
        {
            // The previous colour is restored in finally, so a failing write does not leave the
            // console recoloured.
            var prevColor = Console.ForegroundColor;
            Console.ForegroundColor = color;
            try
            {
                Log(message);
            }
            finally
            {
                Console.ForegroundColor = prevColor;
            }
        }

        /// <summary>
        /// Errors are red, verbose lines green and warnings cyan.
        /// </summary>
        public static void LogError(string message)
        {
            Log(message, ConsoleColor.Red);
        }

        public static void LogVerbose(string message)
        {
            Log(message, ConsoleColor.Green);
        }

        public static void LogWarning(string message)
        {
            Log(message, ConsoleColor.Cyan);
        }

        public static void LogError(Exception e)
        {
            // A null exception still produces the "ERROR:" header, followed by an empty body.
            LogError($"ERROR:\n{e}");
        }
    }

    /// <summary>
    /// Implemented by result types that carry error text.
    /// </summary>
    public interface IFailResult
    {
        string Error { get; }
    }
}
