/*
 * Runs the backup executor process: the first command-line argument picks an ExecutionAction, the
 * remaining arguments go into an ExecutorArgs object, and a Program instance built on
 * PrineRexExceptionCatchingProgram is started with it. The base class drives the run through the
 * overrides. LogCmdLine masks the encryption password, PostInitialize either writes culture
 * settings and sets the abort flag or connects the daemon proxies over IPC, CreateMainForm returns
 * a BAExecutor unless aborted, and PostFinalize removes the remoting channels. An exception that
 * reaches Main's catch prints the usage text and sets exit code 1.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using WelmeVio.PrineRex;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupEngines.Daemons.Core;
using WelmeVio.BA.Daemons;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.WebAPI;
using WelmeVio.BackupEncryption;
using WelmeVio.Commands.Remoting;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Diagnostics;
using WelmeVio.IO;
using WelmeVio.IO.Remoting;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Runtime.Remoting;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.VSSInterop;
using WelmeVio.Text;
using System.IO.IsolatedStorage;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Alphaleonis.Win32.Filesystem;

namespace BAExecutorWinApp
{
    public class Program : PrineRexExceptionCatchingProgram
    {
        /// <summary>
        /// Each key is compared against the lower-cased first argument, so a key only matches while
        /// it is itself all lower case.
        /// </summary>
        public static readonly string paramTestConnection = "dc";
        public static readonly string paramRemoteSetup = "rs";
        public static readonly string paramWebLogging = "wl";
        public static readonly string paramCultureSetting = "cs";
        public static readonly string paramConfigureEncryption = "ce";
        public static readonly string paramRunRecovery = "r";
        /// <summary>
        /// Static so the instance override LogCmdLine can mask it; it holds the raw Base64 text and
        /// stays empty unless "ce" is given with a third argument.
        /// </summary>
        static string encryptionPasswordAsInCmdLine = "";
        private ExecutorArgs ExecutorArgs;

        public enum ExecutionAction
        {
            RunJob,
            DestinationCheck,
            RemoteSetup,
            WebLogging,
            CultureSetting,
            ConfigureEncryption,
            RunRecovery
        }
        /// <summary>
        /// Set by PostInitialize for the culture-setting action and read by CreateMainForm; it only
        /// has an effect if the base class calls PostInitialize before CreateMainForm.
        /// </summary>
        bool abortMainFormCreation = false;
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                ComSecurity.InitializeSecurity();
            }
            catch (DllNotFoundException)
            {
                // COM (ole32) exists only on Windows; elsewhere the executor runs without it.
            }

            ExecutorArgs executorArgs = null;
            try
            {                
                try { WelmeVio.IO.Kernel32Native.AttachConsole(UInt32.MaxValue); } catch (EntryPointNotFoundException) { } // Attaches to the parent process's console (Windows only; elsewhere the output reaches it already)

                // An empty argument list throws here, so the catch below prints the usage text.
                if (args.Length == 0)
                    throw new ArgumentException("Not enough arguments.");

                string executionOrDestinationCheckKey = string.Empty;
                int numNetOnlyIDs = 0;
                string encryptionPassword = "";

                var action = ExecutionAction.RunJob;

                // Checks first arg for special value
                var arg0 = args[0].ToLower();

                if (arg0 == paramTestConnection)
                {
                    action = ExecutionAction.DestinationCheck;
                    // With only "dc" on the command line, args[1] throws IndexOutOfRangeException,
                    // which the catch also turns into the usage text.
                    executionOrDestinationCheckKey = args[1];
                }
                else if (arg0 == paramRemoteSetup)
                {
                    action = ExecutionAction.RemoteSetup;
                }
                else if (arg0 == paramWebLogging)
                {
                    action = ExecutionAction.WebLogging;
                }
                else if (arg0 == paramCultureSetting)
                {
                    action = ExecutionAction.CultureSetting;
                }
                else if (arg0 == paramConfigureEncryption)
                {
                    action = ExecutionAction.ConfigureEncryption;

                    if (args.Length > 1)
                        executionOrDestinationCheckKey = args[1];

                    if (args.Length > 2)
                    {
                        // The password is Base64 of UTF-16LE bytes: for "a" the bytes 61 00 arrive
                        // as "YQA=". Text that is not valid Base64 throws FormatException and ends
                        // in the usage text.
                        encryptionPasswordAsInCmdLine = args[2];
                        encryptionPassword = Encoding.Unicode.GetString(Convert.FromBase64String(encryptionPasswordAsInCmdLine));
                    }
                }
                else if (arg0 == paramRunRecovery)
                {
                    action = ExecutionAction.RunRecovery;

                    // Fewer than three arguments (action, id, file) fails before any recovery
                    // object is built.
                    if (args.Length < 3)
                    {
                        var message = "Recovery execution requires 3 arguments.";
                        Console.WriteLine(message);
                        throw new ArgumentException(message);
                    }

                    var recoveryExecutorArgs = new RecoveryExecutorArgs
                    {
                        Action = ExecutionAction.RunRecovery,
                        RecoveryId = args[1],             
                        RecoverySelectionsJsonPath = args[2],
                    };

                    // Assigning executorArgs here makes the null check below skip
                    // CommonExecutorArgs, so the recovery action keeps its own argument type.
                    executorArgs = recoveryExecutorArgs;

                    // Throws when the id is blank or the JSON file does not exist, which also ends
                    // in the usage text.
                    VerifyRecoveryArgs(recoveryExecutorArgs);
                }
                else
                {
                    // Any first argument that matches no key is taken as a job key; the usage text
                    // shows the form "1.2".
                    executionOrDestinationCheckKey = new ExecutionKey(args[0]).Key;

                    // A non-numeric second argument makes int.Parse throw; with no second argument
                    // the count stays 0.
                    if (args.Length > 1)
                        numNetOnlyIDs = int.Parse(args[1]);
                }
                // Still null for every action except RunRecovery.
                if (executorArgs == null)
                {
                    executorArgs = new CommonExecutorArgs
                    {
                        Action = action,
                        ExecutionOrDestinationCheckKey = executionOrDestinationCheckKey,
                        NumNetOnlyIDs = numNetOnlyIDs,
                        EncryptionPassword = encryptionPassword,
                    };
                }

                var prog = new Program(executorArgs);
                prog.Main();
            }
            catch (Exception e)
            {
                PrintUsage(e);
                Environment.ExitCode = 1;
            }
            finally
            {
                try { WelmeVio.IO.Kernel32Native.FreeConsole(); } catch (EntryPointNotFoundException) { }
            }
        }

        public Program(ExecutorArgs executorArgs)
        {
            ExecutorArgs = executorArgs;
        }

        protected override void LogCmdLine(string cmdLine)
        {
            // Replaces each occurrence of the Base64 password text with asterisks, so "ce 5 YQA="
            // is logged as "ce 5 **********"; when no password was given the line is logged
            // unchanged.
            string cmdLineForLog = StringHelper.IsNullOrWhiteSpace(encryptionPasswordAsInCmdLine) ? cmdLine : cmdLine.Replace(encryptionPasswordAsInCmdLine, "**********");
            base.LogCmdLine(cmdLineForLog);
        }

        protected override Form CreateMainForm()
        {
            // Returning null instead of a form is how the culture-setting run ends without
            // starting an executor.
            if (abortMainFormCreation)
            {
                Console.WriteLine("Abort main form creation...");
                return null;
            }
            LoggingHelper.LogDebug(this, "BAExecutor process started, hooked up, and ready to go");
            // Enables TLS 1.0, 1.1 and 1.2 for outgoing connections before BAExecutor is created,
            // then logs the resulting flags.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                                                          | System.Net.SecurityProtocolType.Tls11
                                                          | System.Net.SecurityProtocolType.Tls12;
            LoggingHelper.AlternateLog(this, "ServicePointManager.SecurityProtocol: {0}".FormatWith(System.Net.ServicePointManager.SecurityProtocol));
            return new BAExecutor(ExecutorArgs);
        }

        protected override void PostInitialize()
        {
            try
            {
                // The culture-setting action returns before any remoting is set up; it needs only
                // the local temp path.
                if (ExecutorArgs.Action == ExecutionAction.CultureSetting)
                {
                    Program.StoreCulturalSettingsInfoFile();
                    abortMainFormCreation = true;                    
                    return;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error in {0}", nameof(StoreCulturalSettingsInfoFile));
                Console.WriteLine(e.GetAllMessages());
            }

            // The channels have to exist before the proxies below are given invokers that connect
            // through them.
            WelmeVioDaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();

            BADaemonRemotingConfiguration.SetupRemotingAsClientWithChannels();

            // Each proxy gets its own IpcConnectionSpecification instance.
            StandardLoggingDaemonProxy.SetInstance(new StandardLoggingDaemonCommandInvoker(new IpcConnectionSpecification()));
            SettingsDaemonProxy.SetInstance(new SettingsDaemonCommandInvoker(new IpcConnectionSpecification()), false);

            FlexibleBADaemonProxy.SetInstance(new BADaemonCommandInvoker(new IpcConnectionSpecification()), false);
            BADaemonProxy.SetInstance(new BADaemonCommandInvoker(new IpcConnectionSpecification()));
            // The factory is called with a connection and wraps it in a volume command invoker.
            VolumeRemotingProxy.SetInstance(new RemoteCommandInvoker(new IpcConnectionSpecification(),  (connection) =>
            {               
                return VolumeRemotableCommandInvoker.CreateInstance(connection);
            }));
            CommandDaemonProxy.SetInstance(new BADaemonCommandInvoker(new IpcConnectionSpecification()));

            // Switched on only after every proxy has an instance, so settings and logging calls
            // from here on go to the daemons.
            SettingsBase.UseServer = true;
            StandardLoggingDaemonProxy.UseServer = true;
        }

        protected override void PostFinalize() 
        {
            // Undoes the channel setup made in PostInitialize; it also runs for the
            // culture-setting action, which created no channels.
            RemotingConfigurationEx.CleanupChannels();
        }

        private static void PrintUsage(Exception e = null)
        {
            if (e != null)
            {
                // GetAllMessages includes the inner exceptions' messages, so a failure inside
                // Program.Main shows every cause.
                Console.WriteLine(string.Format("\r\nError: {0}\r\n", e.GetAllMessages()));
            }

            // The name of the running module is used in the examples, so the text matches however
            // the executable was named.
            var exeName = Process.GetCurrentProcess().MainModule.ModuleName;

            var message = string.Format("Usage: {0} [<Command> [<CommandOptions>]]\r\n\r\n", exeName)
                        + "<Command> can be any of the following:\r\n\r\n<job key>.<job sequence>\t - Executes the backup job specified by <job key>.\r\n"
                        + string.Format("\t\t\t\t   Note: the <Command> is empty in this case. Example: \"{0} 1.2\"\r\n", exeName)
                        + string.Format("{0} <check key>\t\t\t - Tests connection to a backup destination using the settings specified by <check key>.\r\n", paramTestConnection)
                        + string.Format("{0}\t\t\t\t - Remote Setup.\r\n", paramRemoteSetup)
                        + string.Format("{0}\t\t\t\t - Executes Web logging.\r\n", paramWebLogging)
                        + string.Format("{0} <job key> <new password>\t - Changes Encryption Configuration for the backup job.\r\n", paramConfigureEncryption)
                        + string.Format("{0}\t\t\t\t - Collect current user's culture settings.\r\n", paramCultureSetting)
                        + string.Format("{0} <RecoveryId> <Settings file>\t - Runs recovery using setting in <Settings file> which is a full path to a JSON file.\r\n", paramRunRecovery)
                        ;

            Console.WriteLine(message);
        }

        internal static void StoreCulturalSettingsInfoFile()
        {
            string tempPath = BasicPreferences.GetInstance().TempPath;
            // Plain concatenation with no separator, so the file lands inside the temp folder only
            // if TempPath ends with a path separator.
            string filename = tempPath + @"CultureInfo.json";
            CultureInfoHelper.Serialize(CultureInfo.CurrentCulture, filename);
        }

        private static void VerifyRecoveryArgs(RecoveryExecutorArgs recoveryArgs)
        {
            // A whitespace-only id counts as missing.
            if (StringHelper.IsNullOrWhiteSpace(recoveryArgs.RecoveryId))
            {
                throw new ArgumentException("RecoveryId must be specified", nameof(recoveryArgs.RecoveryId));
            }
            // Only checks that the file exists; the JSON content is not read or parsed here.
            if (!System.IO.File.Exists(recoveryArgs.RecoverySelectionsJsonPath))
            {
                throw new ArgumentException(string.Format("File '{0}' not found.", recoveryArgs.RecoverySelectionsJsonPath), nameof(recoveryArgs.RecoverySelectionsJsonPath));
            }
        }
    }    
}
