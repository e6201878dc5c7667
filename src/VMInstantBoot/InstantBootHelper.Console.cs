/*
 * Sets up and tears down the runtime around an instant-boot run, and supplies shared helpers.
 * InitInstantBootProcess reaches the logging and settings daemons over IPC or starts them
 * in-process. It installs process-wide exception handlers and optional verbose Lazarus log
 * polling, then hands an EncryptionHelper to the caller's action and undoes each step in reverse.
 * The static daemon fields link InitializeDaemons to FinalizeDaemons. The other helpers rebuild a
 * backup's instant-boot folder list from disk, measure folder sizes, detect locked files, parse
 * options and format timestamps.
 */
using CommandLine;
using WelmeVio;
using WelmeVio.Lazarus;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Runtime;
using WelmeVio.Daemons.Settings;
using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.Text;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Daemons;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Preferences;
using WelmeVio.Settings;
using WelmeVio.Logging;

namespace VMInstantBoot
{
    static class InstantBootHelper
    {
        internal class InstantBootError : Exception
        {
            public InstantBootError(string msg) : base(msg) {}
        }
        
        /// <summary>
        /// Set only when InitializeDaemons starts in-process daemons; otherwise null, so
        /// FinalizeDaemons has nothing to kill.
        /// </summary>
        static StandardLoggingCommandDaemon loggingDaemon;
        static SettingsCommandDaemon settingsDaemon;

        /// <summary>
        /// Re-probes whether 1-bootable.vhdx under FriendlyName is held open elsewhere, and returns
        /// whether InUse changed so callers can react only to transitions; a missing file counts as
        /// not in use.
        /// </summary>
        public static bool RefreshInUse(this InstantBootDataFolder folder)
        {
            var prev = folder.InUse;
            folder.InUse = InstantBootHelper.IsFileLocked(Path.Combine(folder.FriendlyName, "1-bootable.vhdx"));
            return prev != folder.InUse;
        }

        /// <summary>
        /// Replaces item.InstantBootDataFolders with the directories now on disk, beside the
        /// prefix, whose names start with the prefix's last segment. Example: prefix C:\IB\vm1
        /// searches C:\IB for vm1*, so C:\IB\vm1a and C:\IB\vm1b both match. The list is assigned
        /// only after every folder is built, so any exception is only logged and leaves the
        /// previous list intact.
        /// </summary>
        public static void RefreshInstantBootDataFolders(ListBackupsItem item)
        {
            if (item == null)
                return;

            var instantBootDataFolderPrefix = item.InstantBootDataFolderPrefix;
            if (string.IsNullOrEmpty(instantBootDataFolderPrefix))
                return;
            
            try
            {
                var parentDir = Directory.GetParent(instantBootDataFolderPrefix).FullName;
                if (string.IsNullOrEmpty(parentDir))
                    return;

                var searchPattern = Path.GetFileName(instantBootDataFolderPrefix);
                if (string.IsNullOrEmpty(searchPattern))
                    return;

                var folders = new List<InstantBootDataFolder>();
                foreach (var folder in Directory.EnumerateDirectories(parentDir, string.Concat(searchPattern, "*"), SearchOption.TopDirectoryOnly))
                {
                    string mountedName = null;
                    // A fresh scan cannot know mount points, so each folder takes the mounted name
                    // from the previous list by case-insensitive full-path match; new folders get
                    // null.
                    if (item.IsInstantBootDataFoldersNonEmpty)
                    {
                        foreach (var instantBootFolder in item.InstantBootDataFolders)
                        {
                            if (string.Compare(instantBootFolder.Name, folder, true) == 0)
                            {
                                mountedName = instantBootFolder.MountedName;
                                break;
                            }
                        }
                    }

                    var ibf = new InstantBootDataFolder { Name = folder, MountedName = mountedName, Usage = GetFolderUsageDesc(folder) };
                    ibf.RefreshInUse();
                    folders.Add(ibf);
                }

                item.InstantBootDataFolders = folders;
            }
            catch (Exception ex)
            {
                InstantBootLogger.LogError($"{nameof(RefreshInstantBootDataFolders)} {ex}");
            }
        }

        /// <summary>
        /// Records where an encrypted item's instant-boot folder is mounted, matching by
        /// case-insensitive name. Unencrypted items, empty lists and names with no match change
        /// nothing, and only the first match is updated.
        /// </summary>
        public static void UpdateEncryptedInstantBootDataFolder(ListBackupsItem item, string instantBootFolder, string instantBootFolderMounted)
        {
            if (!item.IsInstantBootDataFoldersNonEmpty || !item.IsEncrypted)
                return;
            foreach (var instantBootDataFolder in item.InstantBootDataFolders)
            {
                if (string.Compare(instantBootDataFolder.Name, instantBootFolder, true) == 0)
                {
                    instantBootDataFolder.MountedName = instantBootFolderMounted;
                    break;
                }
            }
        }

        /// <summary>
        /// Invariant culture keeps digits and calendar independent of the machine locale; the time
        /// part uses hyphens instead of colons.
        /// </summary>
        public static string GetDateTimeString(DateTime dateTime) =>
            dateTime.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);

        /// <summary>
        /// On any parse error the process exits with code 1, so callers never receive the default
        /// value from a failed parse.
        /// </summary>
        public static T ParseCommandLineOptions<T>(string[] args)
        {
            var options = default(T);
            Parser.Default.ParseArguments<T>(args)
                  .WithParsed(o => { options = o; })
                  .WithNotParsed(errors => { Environment.Exit(1); });

            return options;
        }

        /// <summary>
        /// Runs funcMain between setup and teardown. Each cleanup sits in its own finally, so
        /// Lazarus cleanup, handler removal and daemon shutdown still run when an earlier step
        /// throws. Exceptions from setup or funcMain are logged as {UNHANDLED} and swallowed. The
        /// EncryptionHelper is disposed before logging stops.
        /// </summary>
        public static void InitInstantBootProcess(bool verbose, Action<EncryptionHelper> funcMain)
        {
            if (funcMain == null)
                throw new ArgumentNullException(nameof(funcMain));

            // This call is outside the try, so an exception here skips FinalizeDaemons and reaches
            // the caller.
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
                        funcMain.Invoke(encryptionHelper);
                    }
                }
                finally
                {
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

        /// <summary>
        /// Probes for a running settings daemon over IPC. If it answers, the logging, settings and
        /// BA proxies all talk to the remote daemons. Otherwise logging and settings daemons start
        /// in this process, the BA proxy gets a no-op invoker and the process marks itself as the
        /// BA service. Either way, settings and event logging then switch to server mode.
        /// </summary>
        static void InitializeDaemons()
        {
            WelmeVioDaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();

            var settingsDaemonProxy = new SettingsDaemonProxy(
                commandInvoker: new SettingsDaemonCommandInvoker(
                    remoteConnectionSpecification: new IpcConnectionSpecification()),
                notifySystemTray: false);

            if (settingsDaemonProxy.CheckIsAlive())
            {
                BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();

                StandardLoggingDaemonProxy.SetInstance(new StandardLoggingDaemonCommandInvoker(remoteConnectionSpecification: new IpcConnectionSpecification()));
                SettingsDaemonProxy.SetInstance(new SettingsDaemonCommandInvoker(remoteConnectionSpecification: new IpcConnectionSpecification()), notifySystemTray: false);
                FlexibleBADaemonProxy.SetInstance(new BADaemonCommandInvoker(remoteConnectionSpecification: new IpcConnectionSpecification()), raiseStatusChanged: false);
            }
            else
            {
                loggingDaemon = StandardLoggingCommandDaemon.CreateInstanceAndStart();
                settingsDaemon = SettingsCommandDaemon.CreateInstanceAndStart();

                StandardLoggingDaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(commandDaemon: loggingDaemon));
                SettingsDaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(commandDaemon: settingsDaemon), notifySystemTray: false);
                FlexibleBADaemonProxy.SetInstance(new NoOpCommandInvoker(), raiseStatusChanged: false);

                ExceptionCatchingProgram.IsBAService = true;
            }


            SettingsBase.UseServer = true;
            StandardEventLogEngine.UseServer = true;
        }

        /// <summary>
        /// Kills only daemons this process started. Each Kill failure is swallowed so the other
        /// daemon and the channel cleanup still run.
        /// </summary>
        static void FinalizeDaemons()
        {
            var value = RemotingConfigurationEx.ServerChannelThreadCount;

            try
            {
                loggingDaemon?.Kill();
            }
            catch
            {}

            try
            {
                settingsDaemon?.Kill();
            }
            catch
            {}

            RemotingConfigurationEx.CleanupChannels();
        }
        
        /// <summary>
        /// Null when there is no entry assembly, since Path.GetDirectoryName returns null for null
        /// input.
        /// </summary>
        public static string GetExeFolder()
        {
            var exeFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
            return exeFolder;
        }

        /// <summary>
        /// Sums file sizes under the folder using an explicit stack instead of recursion, and skips
        /// paths already visited. Unreadable directories or files count as zero. Example: files of
        /// 1024 and 2048 bytes plus a subfolder holding one 3072-byte file give 6144 bytes, which
        /// are then formatted as text.
        /// </summary>
        public static string GetFolderUsageDesc(string dirToGetUsageFor)
        {
            ulong size = 0;

            List<string> processed = new List<string>();
            var dirsTodo = new Stack<string>();
            dirsTodo.Push(dirToGetUsageFor);

            while (dirsTodo.Count > 0)
            {
                var dir = dirsTodo.Pop();

                if (!processed.Contains(dir))
                {
                    processed.Add(dir);

                    try
                    {
                        new List<string>(Directory.EnumerateDirectories(dir)).ForEach(subdir => { dirsTodo.Push(Path.Combine(dir, subdir)); });
                    }
                    catch
                    {
                    }

                    try
                    {
                        new List<string>(Directory.EnumerateFiles(dir)).ForEach(file => {
                            try
                            {
                                size += (ulong)new FileInfo(Path.Combine(dir, file)).Length;
                            }
                            catch
                            {
                            }
                        });
                    }
                    catch
                    {
                    }
                }
            }

            return SimpleByteSizeFormatter.FormatSize(size);
        }
        
        static void SubscribeToExceptionHandlingEvents()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }


        static void UnsubscribeFromExceptionHandlingEvents()
        {
            try
            {
                AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            }
            catch
            {
            }

            try
            {
                TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
            }
            catch
            {
            }
        }

        /// <summary>
        /// ExceptionObject need not be an Exception; in that case null is passed on and only the
        /// ERROR prefix is logged.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs ex)
        {
            InstantBootLogger.LogError(ex.ExceptionObject as Exception);
        }

        static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            InstantBootLogger.LogError(e.Exception?.Flatten());
        }


        /// <summary>
        /// In verbose mode only, starts a background loop that copies Lazarus log entries to the
        /// console as verbose lines once a second. Cancellation is checked before each sleep, so
        /// the loop ends about one poll after the token is cancelled.
        /// </summary>
        static void SubscribeToLazarusLogging(CancellationTokenSource loggingCts, bool verbose)
        {
            if (!verbose)
                return;
            
            var cancellationToken = loggingCts.Token;
            Task.Run(() =>
            {
                while (true)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    Thread.Sleep(1000);

                    foreach (var logEntry in LazarusHelper.Instance.LogEntries)
                    {
                        InstantBootLogger.LogVerbose($"Level: {logEntry.level}, Msg: {logEntry.message}");
                    }
                }
            }, cancellationToken);

        }

        /// <summary>
        /// Cancels the poller and waits two seconds, longer than the one-second poll, which gives
        /// the loop time to see cancellation; then it logs any remaining entries itself. Lazarus
        /// cleanup runs whether or not verbose mode was on.
        /// </summary>
        static void UnsubscribeFromLazarusLoggingAndCleanup(CancellationTokenSource loggingCts, bool verbose)
        {
            loggingCts?.Cancel();
            if (verbose)
            {
                Thread.Sleep(2000);
                foreach (var logEntry in LazarusHelper.Instance.LogEntries)
                {
                    InstantBootLogger.LogVerbose($"Level: {logEntry.level}, Msg: {logEntry.message}");
                }
            }

            LazarusHelper.Instance.Cleanup();
        }
        
        /// <summary>
        /// Treats the file as locked when it cannot be opened for reading with no sharing. Any
        /// IOException counts as locked and a missing file as unlocked, while other exceptions,
        /// such as access denial, propagate.
        /// </summary>
        public static bool IsFileLocked(string file)
        {
            try
            {
                if (!File.Exists(file))
                    return false;

                using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                return true;
            }

            //file is not locked
            return false;
        }

    }
}
