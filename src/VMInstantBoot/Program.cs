/*
 * Entry point of the console tool. Main sets COM security and runs the work on a
 * single-threaded-apartment thread. That thread parses the command line, toggles console logging
 * in the core library's config file around the run, and passes Run into InitInstantBootProcess.
 * Run executes an InstantBooter with the parsed options, prints backup listings or prompts for a
 * key, and can stay open until Q is pressed. Options is a static shared by ThreadMain and Run, so
 * parsing must come first.
 */
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Text;
using WelmeVio.VSSInterop;
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace VMInstantBoot
{
    static class Program
    {
        [LocalizedSetting] static string lsPressAnyKey = "Press any key to continue...";
        [LocalizedSetting] static string lsEncrypted = "Encrypted";
        [LocalizedSetting] static string lsBMR = "BMR";
        [LocalizedSetting] static string lsInstantBoot = "InstantBoot";
        [LocalizedSetting] static string lsSize = "Size";
        [LocalizedSetting] static string lsPressToExit = "Press Q to exit...";
        [LocalizedSetting, LocalizedSettingVerification(1)] static string lsConfigNotFound = "The {0} is not found";
        [LocalizedSetting, LocalizedSettingVerification(1)] static string lsUnableToConfigure = "Unable to configure console logging for BackupEncryption assembly. Error: {0}";

        /// <summary>
        /// Field initializers run before this body, so the English texts above are set before Load
        /// runs.
        /// </summary>
        static Program() => LocalizedSettings.Load(typeof(Program));

        static CommandLineOptions Options;
        static string[] _args;

        internal static void Main(string[] args)
        {
            try
            {
                ComSecurity.InitializeSecurity();
            }
            catch (DllNotFoundException)
            {
                // COM (ole32) exists only on Windows; elsewhere the program runs without it.
            }
            _args = args;

            var thread = new Thread(ThreadMain);
            thread.SetApartmentState(ApartmentState.STA);  // This is required for VSS
            thread.Start();
            // Join keeps Main alive until the STA thread finishes, so the process exits only after
            // the work is done.
            thread.Join();
        }

        static void ThreadMain()
        {
            // A parse error exits the process here, before any daemon is touched.
            Options = InstantBootHelper.ParseCommandLineOptions<CommandLineOptions>(_args);

            ConfigureConsoleLoggingForBackupEncryptionAssembly(Options.Verbose);

            try
            {
                // Even if setup throws, the logging config is reset in finally.
                InstantBootHelper.InitInstantBootProcess(Options.Verbose, Run);
            }
            finally
            {
                ConfigureConsoleLoggingForBackupEncryptionAssembly(enable: false);
            }
        }

        /// <summary>
        /// Receives the EncryptionHelper owned by InitInstantBootProcess, which disposes it after
        /// this returns. A failed result returns at once and skips both the key prompt and the
        /// KeepRunning wait. A not-handled result pauses for a key unless KeepRunning will wait for
        /// Q anyway.
        /// </summary>
        static void Run(EncryptionHelper encryptionHelper)
        {
            var instantBooter = new InstantBooter(
                encryptionHelper: encryptionHelper, options: Options);

            var result = instantBooter.Run(CancellationToken.None, extraLogger: null);

            if (!result.Success)
                return;

            if (result.NotHandled)
            {
                if (!Options.KeepRunning)
                {
                    Console.WriteLine(lsPressAnyKey);
                    Console.ReadKey();
                }
            }
            else
            {
                PrintResult(result);
            }

            if (Options.KeepRunning)
            {
                Wait();
            }
        }

        /// <summary>
        /// Only ListBackupsResult is printed; other result types produce no output.
        /// </summary>
        static void PrintResult(CommandResult result)
        {
            if (result is ListBackupsResult)
            {
                PrintListBackups(result as ListBackupsResult);
                return;
            }
        }

        /// <summary>
        /// Prints one line per backup: catalogue id, tab, job name, timestamp and tags, in red when
        /// the backup is invalid. Each instant-boot folder then gets one indented line with its
        /// size. Example: encrypted with BMR gives (Encrypted, BMR), BMR only gives (BMR), and
        /// neither gives no tag.
        /// </summary>
        static void PrintListBackups(ListBackupsResult result)
        {
            if (result == null)
                throw new ArgumentNullException(nameof(result));

            foreach (var backup in result.AllBackups)
            {
                var tags = string.Empty;
                if (backup.IsEncrypted || backup.ShowBMR)
                {
                    if (backup.IsEncrypted)
                    {
                        tags += lsEncrypted;
                    }
                    if (backup.ShowBMR)
                    {
                        if (tags.Length != 0)
                            tags += ", ";
                        tags += lsBMR;
                    }
                }

                tags = tags.Length != 0 ? $"({tags})" : string.Empty;
                var displaylbackup =
                    $"{backup.CatalogueId}\t{backup.MachineJobName}-{InstantBootHelper.GetDateTimeString(backup.DateTime)} {tags}";

                if (backup.IsValid)
                {
                    InstantBootLogger.Log(displaylbackup);
                }
                else
                {
                    InstantBootLogger.LogError(displaylbackup);
                }

                if (backup.IsInstantBootDataFoldersNonEmpty)
                {
                    foreach (var instantBootFolder in backup.InstantBootDataFolders)
                    {
                        InstantBootLogger.Log($"\t{lsInstantBoot}: {instantBootFolder.Name}; {lsSize}: {instantBootFolder.Usage}");
                    }
                }
            }
        }

        /// <summary>
        /// ConsoleKey ignores case, so q and Q both exit; any other key is echoed and ignored.
        /// </summary>
        static void Wait()
        {
            InstantBootLogger.Log($"\n\r{lsPressToExit}", ConsoleColor.Yellow);
            ConsoleKeyInfo inputKey;
            do
            {
                inputKey = Console.ReadKey();
            }
            while (inputKey.Key != ConsoleKey.Q);
        }

        /// <summary>
        /// Rewrites the appSettings of WelmeVio.Core.dll.config next to the exe. Levels are set only
        /// when enabling. Failures are logged, not thrown.
        /// </summary>
        private static void ConfigureConsoleLoggingForBackupEncryptionAssembly(bool enable)
        {
            // Log to console

            try
            {
                var exeFolder = InstantBootHelper.GetExeFolder();
                if (exeFolder == null)
                    throw new InvalidOperationException($"Unexpected - {nameof(exeFolder)}");

                var coreAssemblyName = "WelmeVio.Core.dll";

                var configFile = Path.Combine(exeFolder, $"{coreAssemblyName}.config");
                if (!System.IO.File.Exists(configFile))
                    throw new InstantBootHelper.InstantBootError(lsConfigNotFound.FormatWith(configFile));

                // OpenExeConfiguration takes the assembly path and appends .config itself,
                // matching the file checked above.
                var config = ConfigurationManager.OpenExeConfiguration(Path.Combine(exeFolder, coreAssemblyName));

                // The indexer yields null for a missing key, and the resulting exception is logged
                // by the catch below like any other failure.
                config.AppSettings.Settings["ConsoleLog.IsLogEnabled"].Value = enable ? bool.TrueString : bool.FalseString;

                if (enable)
                {
                    config.AppSettings.Settings["ConsoleLog.EventLevel"].Value = (EventLevelView.DebugVerbose | EventLevelView.Warning).ToString();
                    config.AppSettings.Settings["ConsoleLog.ErrorLevel"].Value = ErrorLevelView.All.ToString();
                }

                config.Save(ConfigurationSaveMode.Modified);
                // The refresh makes this process reread appSettings from disk instead of its
                // cached copy.
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (Exception err)
            {
                InstantBootLogger.LogError(lsUnableToConfigure.FormatWith(err.Message));
            }
        }
    }
}
