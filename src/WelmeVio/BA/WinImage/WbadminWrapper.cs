using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.Helpers;
using WelmeVio.Core;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.SupportedApplications;
using WelmeVio.Text;
using WelmeVio.Text.CStyleExpressions;
using WelmeVio.Traverser;
using IDesign.Helpers;
using Microsoft.Win32;
using System.Security.Principal;
using Path = WelmeVio.Traverser.Path;
using EventLog = WelmeVio.Logging.EventLog;

namespace WelmeVio.BA.WinImage
{
    [Serializable]
    public class WbadminWrapper
    {
		#region Fields (7)

		protected OperatingSystem os;
		protected string culture;
		protected EventSink eventSink;
		protected StreamReader wbadminStandardOutput;
		protected StreamWriter wbadminStandardInput;
		protected bool justAnsweredAQuestion = false;
        protected string executionKey = null;
        int _StopJobIssued = 0;
        int numTimesFormatFailed = 0;

        public event EventHandler<BackupCompleteCheckRetryArgs> BackupCompleteCheckRetry;
        public event Action<int> PreRetry;

        /// <summary>
        /// Stores the names of the backups which have been deleted because of WinImage editions.
        /// </summary>
        protected string deletedBackups = string.Empty;

		#endregion Fields

		#region Constructors (1)

		public WbadminWrapper(OperatingSystem os, string culture, string executionKey)
		{
			this.os = os;
			this.culture = culture;
            this.executionKey = executionKey;
			eventSink = new EventSink();
			eventSink.QuestionAsked += new QuestionAskedHandler(eventSink_QuestionAsked);
		}

		#endregion Constructors

		#region Properties (2)

        public EventSink EventSink
		{
			get { return eventSink; }
		}

        private bool IsStopJobIssued
        {
            // Compare-exchanging 1 with 1 is an atomic read that never changes the flag. The
            // watchdog timer thread and the reading thread both see the same value.
            get { return 1 == Interlocked.CompareExchange(ref _StopJobIssued, 1, 1); }
            set
            {
                // Setting true only moves 0 to 1 and setting false only moves 1 to 0, so a
                // repeated set leaves the flag unchanged.
                if (value)
                    Interlocked.CompareExchange(ref _StopJobIssued, 1, 0);
                else
                    Interlocked.CompareExchange(ref _StopJobIssued, 0, 1);
            }
        }

        #endregion Properties

        #region Methods (18)

		#region Public Methods (6)


        public static bool IsInstalled()
        {
            bool isInstalled = WbadminHelper.IsInstalled();

            if (!isInstalled)
            {
                EventLog.LogEvent(
                  EventLevel.Warning,
                  "wbadmin",
                  "wbadmin is not installed");
            }
            return isInstalled;
        }

        public static bool InstallPossible()
        {
            return WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows8 || 
                        WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows7 || 
                        WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows2008r2 ||
                        WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows2012 || 
                        WindowsInfo.Instance.WindowsVersion == WindowsVersion.Windows8Point1;
        }

        public static void Install()
        {
            if (IsInstalled())
            {
                EventLog.LogEvent(EventLevel.Info, "wbadmin", "wbadmin is already installed");
                return;
            }

            if (!InstallPossible())
            {
                EventLog.LogEvent(EventLevel.Warning, "wbadmin", "wbamin cannot be installed on this O/S");
                return;
            }

            try
            {
                using (Process p = new Process())
                {
                    // Uses ocsetup where it is available, otherwise DISM. The method polls every
                    // second until the installer exits.
                    if (WindowsInfo.Instance.SupportsOCSetup)
                    {
                        p.StartInfo.Arguments = "WindowsServerBackup";
                        p.StartInfo.FileName = "ocsetup.exe";
                    }
                    else
                    {
                        p.StartInfo.Arguments = "/online /enable-feature /featurename:WindowsServerBackup";
                        p.StartInfo.FileName = "dism.exe";
                    }

                    p.StartInfo.RedirectStandardOutput = false;
                    p.StartInfo.UseShellExecute = false;

                    p.Start();
                    while (!p.HasExited)
                        Thread.Sleep(1000);
                }
                EventLog.LogEvent(EventLevel.Info, "wbadmin", "wbadmin installation complete");            
            }
            catch (Exception e)
            {
                EventLog.LogError(
                    ErrorLevel.Medium,
                    "Wbadminwrapper",
                    "Install",
                    "Error installing wbengine feature",
                    e);
            }
        }

		public bool IsJobRunning()
		{
		    return IsJobRunning(15);
		}

        /// <summary>
        /// Runs "wbadmin get status". If it is still running after timeout seconds (15 by default),
        /// a job is taken to be running and the status process is killed. An early exit, or any
        /// failure to start it, returns false.
        /// </summary>
        public bool IsJobRunning(int timeout)
		{
            bool jobRunning = false;

		    try
		    {
		        using (Process p = new Process())
		        {
		            p.StartInfo.FileName = System.IO.Path.Combine(Environment.SystemDirectory, "wbadmin.exe");
                    p.StartInfo.CreateNoWindow = true;
		            p.StartInfo.Verb = "runas";
		            p.StartInfo.Arguments = "get status";
		            p.StartInfo.RedirectStandardOutput = false;
		            p.StartInfo.UseShellExecute = false;

		            p.Start();

		            for (int i = 0; i < timeout; i++)
		            {
		                if (p.HasExited)
		                {
		                    return false;
		                }
                        Thread.Sleep(1000);	  
		            }

		            jobRunning = true;

		            try
		            {
		                p.Kill();
		            }
		            catch
		            {
		            }
		            
                    return jobRunning;
		        }
		    }
		    catch
		    {
		        return false;
		    }
		}

        /// <summary>
        /// Does not wait for the stop command to finish. True only means it was launched.
        /// </summary>
        public bool StopJob()
        {
            try
            {
                using (Process p = new Process())
                {
                    p.StartInfo.FileName = System.IO.Path.Combine(Environment.SystemDirectory, "wbadmin.exe");
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.Verb = "runas";
                    p.StartInfo.Arguments = "stop job -quiet";
                    p.StartInfo.RedirectStandardOutput = false;
                    p.StartInfo.UseShellExecute = false;

                    p.Start();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// wbadmin is run with "-backupTarget:*" and the parser reads the volumes it lists. A
        /// timeout gives an empty array.
        /// </summary>
        public string[] GetRequiredVolumes(bool allCritical, bool systemState)
        {
            string arguments = string.Format(
                "start backup -backupTarget:* -quiet {0} {1}",
                allCritical ? "-allCritical" : "",
                systemState ? "-systemState" : ""
                );
            string log;
            int returnValue;
            if (!RunWbadmin(arguments, "WbadminWrapper.GetRequiredVolumes", out log, out returnValue))
            {
                return new string[0];
            }

            GetVolumesParser parser = new GetVolumesParser(os, culture);
            return parser.ParseLog(log);
        }

        public string GetItems(BackupVersion backupVersion, out bool successful)
        {
            string arguments = string.Format("get items \"-version:{0}\"", backupVersion.VersionID);
            string log;
            int returnValue;
            if (!RunWbadmin(arguments, "WbadminWrapper.GetItems", out log, out returnValue))
            {
                successful = false;
                return string.Empty;	
            }

            string[] lines = log.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            StringBuilder builder = new StringBuilder();
            // The first three lines of wbadmin output are dropped and the rest is returned as
            // text.
            for (int i = 3; i < lines.Length; i++)
            {
                builder.AppendLine(lines[i]);
            }

            successful = returnValue == 0;
            return builder.ToString();
        }

        public BackupVersion[] GetVersions(string targetPath, string machineName)
        {
            bool timedOut;
            return GetVersions(targetPath, machineName, out timedOut);
        }

        public BackupVersion[] GetVersions(string targetPath, string machineName, out bool timedOut)
        {
            string wbadminOutput;
            return GetVersions(targetPath, machineName, out wbadminOutput, out timedOut);
        }

        /// <summary>
        /// timedOut is true only when wbadmin had to be killed. A completed run with no parsable
        /// versions returns an empty array with timedOut false, and the raw output is logged.
        /// </summary>
        public BackupVersion[] GetVersions(string targetPath, string machineName, out string wbadminOutput, out bool timedOut)
        {
            string arguments = string.Format("get versions \"-backupTarget:{0}\" \"-machine:{1}\"", targetPath, machineName);

            int returnValue;
            bool success = RunWbadmin(arguments, "WbadminWrapper.GetVersions", out wbadminOutput, out returnValue);
            timedOut = !success;

            if (timedOut)
            {
                return new BackupVersion[0];
            }

            GetVersionsParser getVersionsParser = new GetVersionsParser(os, culture);
            BackupVersion[] backupVersions = getVersionsParser.ParseLog(wbadminOutput);

            if (backupVersions.Length == 0)
            {
                EventLog.AlternateLog("GetVersions", wbadminOutput);
            }

            return backupVersions;
        }

        public VirtualMachine[] GetVirtualMachines(out string wbadminOutput)
        {
            string arguments = "get virtualmachines";

            int returnValue;
            if (!RunWbadmin(arguments, "WbadminWrapper.GetVirtualMachines", out wbadminOutput, out returnValue))
            {
                return new VirtualMachine[0];
            }

            GetVirtualMachinesParser parser = new GetVirtualMachinesParser(os, culture);
            VirtualMachine[] virtualMachines = parser.ParseLog(wbadminOutput);

            if (virtualMachines.Length == 0)
            {
                EventLog.AlternateLog("GetVirtualMachines", wbadminOutput);
            }

            return virtualMachines;
        }

        public void Backup(
            string targetPath, string[] sourcePaths, bool vssFull,
            BackupHistoryManagementSettings settings, string machineName,
            ulong capacity, ImageSection imageSection)
		{
			Backup(targetPath, sourcePaths, new string[0], new string[0], new string[0], new string[0], vssFull, false, false, 
                   settings, machineName, capacity, imageSection);
		}

		/// <summary>
		/// This deletes backup versions, starting from the oldest, leaving the most-recent n versions
		/// </summary>
		/// <param name="targetPath">Path to where backups will be stored.</param>
		/// <param name="machineName">Name of machine being backed up. Usually it is the name of the current machine.</param>
		/// <param name="numberOfBackupsToKeep">The number of backup versions to keep.</param>
		public bool DeleteBackups(string targetPath, string machineName, int numberOfBackupsToKeep)
		{
			// keepVersions keeps the newest n versions. Success requires both completion within
			// the delete timeout and exit code 0.
			string arguments = string.Format("delete backup \"-backupTarget:{0}\" \"-machine:{1}\" -keepVersions:{2} -quiet", targetPath, machineName, numberOfBackupsToKeep);
			string output;
			int exitCode;
            if (!RunWbadmin(arguments, "WbadminWrapper.DeleteBackups", VssFactory.WbadminDeleteBackupTimeoutMs,
                            out output, out exitCode))
			{
                return false;
			}

			if (exitCode != 0)
			{
				EventLog.LogError(ErrorLevel.Medium, "wbadmin", "",
				                  string.Format("Failed to delete old backups: exit code {0}", exitCode));
			}
            return exitCode == 0;
		}

        /// <summary>
        /// Deletes the full path specified 
        /// </summary>
        /// <param name="path">The path to be removed </param>
        /// <returns>True is successful</returns>
        private bool RemoveFolder(Path path)
        {
            bool isSuccess = false;
            try
            {
                DirectoryRemover.RemoveDirectory(path);
                isSuccess = true;

            }
            catch {
                

            }
            return isSuccess;
        }

		private void Backup(WinImageProgress progress, BackupParser parser, WbadminOutputLogger outputLogger, string targetPath,
			string[] sourcePaths, string[] excludePaths, string[] nonRecursiveIncludePaths, string[] nonRecursiveExcludePaths, string[] virtualMachines, 
			bool vssFull, bool allCritical, bool systemState)
		{
			using (Process process = new Process())
			{
				process.StartInfo.FileName = System.IO.Path.Combine(Environment.SystemDirectory, "wbadmin.exe");
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.Verb = "runas";
				process.StartInfo.Arguments = string.Format("start backup \"-backupTarget:{0}\" -quiet -noverify", targetPath);
				// virtual machines parameters, only on server post 2008 R2
                if (virtualMachines != null && virtualMachines.Length > 0 &&
					WindowsInfo.Instance.IsServerPost2008R2)
                {
                    process.StartInfo.Arguments += formatArgs(" -hyperv:{0}", virtualMachines);
                }

                // Volume roots among the sources are computed once so that include paths lying
                // under a whole included volume can be dropped.
                System.Collections.Generic.List<Path> fullVolumes = getFullVolumes(sourcePaths);
				if (vssFull)
				{ 
					process.StartInfo.Arguments += " -vssFull"; 
				}

				if (sourcePaths.Length > 0)
				{
                    // Include paths that sit under a volume already included whole are dropped.
                    // For example, with "C:" and "C:\Data", only "C:" is passed.
                    process.StartInfo.Arguments += formatArgs(" -include:{0}", sourcePaths, fullVolumes);
				}

                process.StartInfo.Arguments += formatArgs(" -nonRecurseInclude:{0}", nonRecursiveIncludePaths, fullVolumes);

				// With -allCritical, the exclude options are never passed.
				if (allCritical)
				{
					process.StartInfo.Arguments += " -allCritical";
				}
				else
				{
					// Excludes are deduplicated only by exact path, because they are formatted
					// with an empty volume list.
					process.StartInfo.Arguments += formatArgs(" -exclude:{0}", excludePaths);
					process.StartInfo.Arguments += formatArgs(" -nonRecurseExclude:{0}", nonRecursiveExcludePaths);
				}

				if (systemState) 
				{ 
					process.StartInfo.Arguments += " -systemState"; 
				}

                // When a wbadmin_mock.exe sits in the application's base directory, it replaces wbadmin and
                // all the arguments built above are discarded.
                string mockWbadmin = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wbadmin_mock.exe");
                if (File.Exists(mockWbadmin))
                {
                    process.StartInfo.FileName = mockWbadmin;
                    process.StartInfo.Arguments = string.Empty;
                }

				process.StartInfo.RedirectStandardOutput = true;
				process.StartInfo.RedirectStandardInput = true;
				process.StartInfo.UseShellExecute = false;
                // wbadmin writes console text in the DOS code page. Reading it with another
                // encoding would garble localized lines that the parser matches on.
                process.StartInfo.StandardOutputEncoding = EncodingEx.GetDosEncoding();
				
				outputLogger.LogProcessParameters(process);
				parser.OutputLogger = outputLogger;

				process.Start();

				// These fields are what eventSink_QuestionAsked writes answers to. They must be
				// set before output is pumped, or prompts would go unanswered.
				wbadminStandardOutput = process.StandardOutput;
				wbadminStandardInput = process.StandardInput;

                // Watchdog: track when wbadmin last produced output. If it stops for too
                // long the process is hung (e.g. a VSS writer timed out) and we kill it so
                // PrineRex can fail the job rather than blocking forever.
                long lastOutputTimestamp = Stopwatch.GetTimestamp();
                this.IsStopJobIssued = false;
                this.numTimesFormatFailed = 0;
                int killedByWatchdog = 0; // 1 = stall, 2 = cancel

                // Poll every 30 s to check for cancellation and stalls
                int stallTimeoutMs = VssFactory.WbadminBackupStallTimeoutMs;
                // Timer callbacks run on a thread-pool thread, concurrently with PumpBackupOutput.
                // Shared state therefore goes through Interlocked.
                Timer watchdog = new Timer(delegate(object state)
				{
					try
					{
                        if (process.HasExited)
                            return;

                        // Stall watchdog: no output for too long -> likely a hung VSS writer
                        double silenceMs = (Stopwatch.GetTimestamp() - Interlocked.Read(ref lastOutputTimestamp)) * 1000.0 / Stopwatch.Frequency;
                        // While wbadmin keeps writing within the last 30 s, nothing is checked
                        // here. Cancellation during normal output is handled by PumpBackupOutput,
                        // so this path only covers a silent process.
                        if (silenceMs < 30000)
                            return;

                        // Always honour a cancel (job, devkit, or queue job) even if wbadmin is busy/non-responsive
                        bool cancelRequested = this.IsStopJobIssued;
                        if (!cancelRequested)
                        {
                            try
                            {
                                cancelRequested = FlexibleBADaemonProxy.Instance.Jobs.IsJobExecutionCancelled(this.executionKey);
                            }
                            catch (Exception ex)
                            {
                                LoggingHelper.LogError(ex);
                            }
                        }

                        // A stallTimeoutMs of 0 or less disables the stall kill, but a requested
                        // cancel still kills a silent process.
                        if (cancelRequested || (stallTimeoutMs > 0 && silenceMs >= stallTimeoutMs))
                        {
                            int reason = cancelRequested ? 2 : 1;
                            string message = cancelRequested
                                ? "Cancel requested while wbadmin is not responding - killing process"
                                : string.Format("wbadmin backup produced no output for {0} s - killing process (unresponsive VSS writer?)", stallTimeoutMs / 1000);

                            // The reason is recorded before the kill, so once the pump loop ends
                            // the caller can tell a stall (1) from a cancel (2).
                            Interlocked.Exchange(ref killedByWatchdog, reason);
                            EventLog.LogEvent(EventLevel.Warning, "wbadmin", "", message);

                            try
                            {
                                process.Kill();
                            }
                            catch
                            {
                            }
                        }
					}
					catch (Exception e) { LoggingHelper.LogError(e); }
                }, null, 30000, 30000);

                int killedKind;

                try
                {
                    PumpBackupOutput(process, parser, outputLogger, delegate { Interlocked.Exchange(ref lastOutputTimestamp, Stopwatch.GetTimestamp()); });
                }
                finally
                {
                    // Disposing with a wait handle and waiting on it guarantees that no callback
                    // is still running. Without this, a late callback could kill the process or
                    // set killedByWatchdog after it has been read below.
                    using (ManualResetEvent watchdogDisposed = new ManualResetEvent(false))
                    {
                        watchdog.Dispose(watchdogDisposed);
                        watchdogDisposed.WaitOne();
                    }
                }

                // Compare-exchanging 0 with 0 is an atomic read of the value the watchdog set.
                killedKind = Interlocked.CompareExchange(ref killedByWatchdog, 0, 0);
                if (killedKind == 2) // cancel
                {
                    try
                    {
                        if (FlexibleBADaemonProxy.Instance.Jobs.IsJobExecutionCancelled(this.executionKey))
                        {
                            FlexibleBADaemonProxy.Instance.Jobs.AcknowledgeCancelJobExecution(this.executionKey);
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LogError(ex);
                    }
                    // On a cancel kill, the parser is marked cancelled so the report shows a
                    // cancellation rather than a failure from the killed process.
                    parser.SetCancelled();
                }
                else if (killedKind == 1) // stall
                {
                    outputLogger.Log(string.Format("PrineRex terminated wbadmin after {0} seconds without output.", stallTimeoutMs / 1000));
                }

                // The process has exited by now because the pump loop only leaves once HasExited
                // is true, so ExitCode is available.
                parser.SetReturnValue(process.ExitCode);
			}
		}

        private void PumpBackupOutput(Process process, BackupParser parser, WbadminOutputLogger outputLogger, Action outputReceived)
        {
            string line;
            int emptyReads = 0;
            bool cancellationReported = false; // so a faulty IsJobExecutionCancelled implementation doesn't flood the log
            Stopwatch cancellationRetryTimer = null; // last failed attempt to fetch the cancellation status (for periodic retries)
            // Retry a failed cancellation check at most every 10 s
            const int CANCELLATION_POLL_INTERVAL_MS = 10000;
            // The loop runs until wbadmin exits. Lines still buffered after that are drained by
            // the ReadLine loop below.
            while (!process.HasExited)
            {
                // periodically check if job was canceled
                if ((cancellationRetryTimer == null) || (cancellationRetryTimer.ElapsedMilliseconds >= CANCELLATION_POLL_INTERVAL_MS))
                {
                    try
                    {
                        if (!this.IsStopJobIssued)
                        {
                            // The job is marked stopped only if launching "stop job" succeeded.
                            // Otherwise the next pass asks again.
                            if (FlexibleBADaemonProxy.Instance.Jobs.IsJobExecutionCancelled(this.executionKey)
                                && StopJob())
                            {
                                this.IsStopJobIssued = true;
                                FlexibleBADaemonProxy.Instance.Jobs.AcknowledgeCancelJobExecution(this.executionKey);
                                parser.SetCancelled();
                            }
                        }

                        // Reset the retry timer
                        cancellationRetryTimer = null;
                        cancellationReported = false;
                    }
                    catch (Exception ex)
                    {
                        cancellationRetryTimer = Stopwatch.StartNew();
                        if (!cancellationReported)
                        {
                            cancellationReported = true;
                            LoggingHelper.LogError(ex);
                        }
                    }
                }

                // This can return a partial line that has no newline yet. That is how prompts
                // waiting for input reach the parser.
                line = ReadLine_CharByChar(wbadminStandardOutput);

                if (line == null)
                {
                    //------------------------------------------------------
                    // The wbadmin process hasn't given us a line to
                    // read yet, so there could be a question pending.
                    // Sleep momentarily to give the wbadmin process a
                    // chance to get and process its input - and then re-read.
                    emptyReads++;
                    Thread.Sleep(100);
                    // 120 empty reads at 100 ms each is about 12 s. After that a blocking ReadLine
                    // is tried.
                    if (emptyReads > 2 * 60)
                    {
                        //----------------------------------------------
                        // Can't read the whole line Character By
                        // Character as we could still be holding
                        // text which has no newlines.  Let us try a "normal"
                        // read (that will block) to see if we get any
                        // more text that way.
                        emptyReads = 0;
                        line = wbadminStandardOutput.ReadLine();
                    }
                }
                else
                {
                    // We got a new line of text to check - no need to sleep, and no
                    // need to flag that we got an empty read.
                    emptyReads = 0;
                    //------------------------------------------------------                
                }

                // Did we read a new line in this pass?
                if (line != null)
                {
                    // will trigger reset of the watchdog
                    outputReceived();

                    outputLogger.Log(line);
                    bool logParser = true;
                    // After an answer is written, wbadmin echoes a short line. A line under 2
                    // characters is skipped once and not given to the parser.
                    if (justAnsweredAQuestion == true)
                    {
                        // pass over the extraneous line that same instance of wbadmin writes to us
                        // after answering the question on its standard input.
                        if (line.Length < 2)
                        {
                            logParser = false;
                            justAnsweredAQuestion = false;
                        }
                    }
                    if (logParser)
                    {
                        parser.ProcessLogLine(line);
                    }
                }
            }

            // flush remaining lines in standard output
            while ((line = wbadminStandardOutput.ReadLine()) != null)
            {
                outputLogger.Log(line);
                parser.ProcessLogLine(line);
            }

            // release standard streams since wbadmin has exited
            wbadminStandardInput = null;
            wbadminStandardOutput = null;
        }

		private bool RunWbadmin(string arguments, string logContext, out string output, out int exitCode)
		{
			return RunWbadmin(arguments, logContext, VssFactory.WbadminQueryTimeoutMs, out output, out exitCode);
		}

		/// <summary>
		/// Returns false only when wbadmin timed out and was killed, with exitCode -1. A non-zero
		/// exit code still returns true, so callers must check exitCode themselves.
		/// </summary>
		private bool RunWbadmin(string arguments, string logContext, int timeoutMs, out string output, out int exitCode)
		{
			output = null;
			exitCode = 0;

			using (Process process = new Process())
			{
				process.StartInfo.FileName = System.IO.Path.Combine(Environment.SystemDirectory, "wbadmin.exe");
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.Verb = "runas";
				process.StartInfo.Arguments = arguments;
				process.StartInfo.RedirectStandardOutput = true;
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.StandardOutputEncoding = EncodingEx.GetDosEncoding();

                StringBuilder sb = new StringBuilder();
                object sbLock = new object();
                // Output is read asynchronously so that a full stdout pipe cannot block wbadmin
                // while this thread waits for it to exit.
                process.OutputDataReceived += (sender, e) =>
				{
					if (e.Data != null)
                    {
                        lock (sbLock)
                        {
                            sb.AppendLine(e.Data);
                        }
					}
				};

				EventLog.AlternateLog(logContext, string.Format("Running: {0} {1}", process.StartInfo.FileName, process.StartInfo.Arguments));

				process.Start();
				process.BeginOutputReadLine();

                if (!process.WaitForExit(timeoutMs))
                {
                    // wbadmin is hung (e.g. a VSS writer it queried has become unresponsive) - kill it so
                    // the caller isn't blocked forever
                    EventLog.LogEvent(
                        EventLevel.Warning,
                        "wbadmin",
                        "",
                        string.Format("{0} did not complete within {1} s - killing process", logContext, timeoutMs / 1000));

                    try
                    {
                        process.Kill();
                        // The parameterless WaitForExit waits until the async output events have
                        // been delivered. It is called only after the process is confirmed gone,
                        // so it cannot hang.
                        if (process.WaitForExit(5000))
                        {
                            // flush any remaining buffered async output
                            process.WaitForExit();
                        }   
                    }
                    catch
                    {
                    }

                    lock (sbLock)
                    {
                        output = sb.ToString();
                    }
                    exitCode = -1;
                    return false;
                }

				// The second, parameterless wait flushes the remaining OutputDataReceived
				// callbacks before sb is read.
				process.WaitForExit();
                lock (sbLock)
                {
                    output = sb.ToString();
                }
                exitCode = process.ExitCode;

				if (exitCode != 0)
				{
					EventLog.LogEvent(
						EventLevel.Warning,
						"wbadmin",
						"",
						string.Format("wbadmin exit code = {0}", exitCode));
				}

				return true;
			}
		}

		private List<Path> ExistingBackups(Path traverserPath)
		{
			List<Path> existingBackups = new List<Path>();
		    Traverser.Traverser rootExistingBackupTraverser =
		        new FilesystemTraverser(traverserPath);

			Traverser.Filter wbadminBackupsFilter = new WbadminBackupDirectoryFilter() & new IsDirectoryFilter();
            // Ascending order by name puts the oldest "Backup yyyy-mm-dd hhmmss" directory first,
            // because the timestamp in the name sorts chronologically.
            rootExistingBackupTraverser = new SortTraverser((comp1, comp2) => comp1.Key.CompareTo(comp2.Key), rootExistingBackupTraverser);

			foreach (Traverser.Traverser existingBackupsTraverser in rootExistingBackupTraverser)
			{
				foreach (Traverser.Traverser existingBackup in new FilterTraverser(wbadminBackupsFilter, existingBackupsTraverser))
				{
					existingBackups.Add(existingBackup.GetPath());	
				}	
			}

			return existingBackups;
		}

		private void WriteToLog(WbadminOutputLogger outputLogger, WinImageProgress progress, string message)
		{
			outputLogger.Log(message);
			progress.AppendLog(message);
		}

		
		/// <summary>
        /// Backup system under source path 
        /// </summary>
        /// <param name="targetPath">Path to save system image</param>
        /// <param name="sourcePaths">Source paths to include in backup.  Volumes are included recursively.</param>
        /// <param name="excludePaths">Paths to exclude.</param>
        /// <param name="nonRecursiveIncludePaths">
        /// Paths to include.
        /// The paths they are under will be backed up, but these paths will not be
        /// recursed into.  Wbadmin will include them, but excludes cannot be used below
        /// the nonRecursiveInclude path.
        /// </param>
        /// <param name="nonRecursiveExcludePaths">
        /// Like the non-recursive include, wbadmin cannot exclude under a 
        /// non-recursive exclude path.  It can only exclude or not exclude the path itself.
        /// </param>
        /// <param name="virtualMachines">A set of virtual machines (native or remote) to back up. Not used for Win7/2008 backups.</param>
        /// <param name="vssFull">perform a full VSS backup, which updates all log files.</param>
        /// <param name="allCritical">perform a backup on all drives, excluding paths which may cause errors.</param>
        /// <param name="systemState">Include system state in back up</param>
        /// <param name="backupHistoryManagementSettings">Settings controlling retries when the target runs out of space.</param>
        /// <param name="machineName">Name of machine being backed up. Usually it is the name of the current machine</param>
        /// <param name="capacity">Hard drive (target of backup) capacity which is necessary to find out the VSS space used.</param>
        /// <param name="imageSection">Backup report section.</param>
		public void Backup(
			string targetPath, string[] sourcePaths, string[] excludePaths,
			string[] nonRecursiveIncludePaths, string[] nonRecursiveExcludePaths,
			string[] virtualMachines,
			bool vssFull, bool allCritical, bool systemState,
			BackupHistoryManagementSettings backupHistoryManagementSettings,
			string machineName,
            ulong capacity,
            WelmeVio.BA.BackupReporting.ImageSection imageSection)
		{
		    // The start time bounds the retry window for space-related retries across all
		    // attempts.
		    DateTime startBackupTime = DateTimeEx.Now;
            //progress is where the current progress of the image backup is written
            WbadminOutputLogger outputLogger = new WbadminOutputLogger();
            WinImageProgress progress = new WinImageProgress(executionKey);
            bool retry;
            BackupParser parser;
            int numTimesWbadminWasExecuted = 0; // number of times wbadmin backup process was executed
            int numTimesRetryAttemptedDueNotEnoughSpace = 0; // number of times backup retry was attempted because there was not enough space in target
            int numTimesRetryAttemptedDueBackupComplete = 0; // number of times backup retry was attempted because backup could be complete

            string tempLog = outputLogger.AdditionalLogFile;

            // log initial state!
            ExecuteAndLogCommand(string.Format("@echo --- BEFORE BACKUP --- {0} {1} ---", System.DateTime.Now.ToShortDateString(), System.DateTime.Now.ToLongTimeString()), tempLog, false);
            string listShadows = string.Format("vssadmin List ShadowStorage /for={0}", EscapeForCmd(targetPath));
            ExecuteAndLogCommand(listShadows, tempLog, true);

            // The snapshot exclusion must be removed in the finally block even if a backup attempt
            // throws, or the registry value would outlive the job.
            string fntsValueName;
            SetupFilesNotToSnapshot(targetPath, out fntsValueName);
            try
            {
                do
                {
                    // PreRetry fires before every attempt after the first, with the number of
                    // attempts made so far.
                    if (numTimesWbadminWasExecuted > 0)
                    {
                        if (PreRetry != null)
                            PreRetry(numTimesWbadminWasExecuted);
                    }
                    retry = false;
                    // Each attempt gets a fresh parser. Only the last attempt's parser fills the
                    // report below.
                    parser = new BackupParser(eventSink, os, culture, progress);
                    Backup(progress, parser, outputLogger, targetPath, sourcePaths, excludePaths,
                                    nonRecursiveIncludePaths, nonRecursiveExcludePaths, virtualMachines, vssFull, allCritical, systemState);

                    // The three branches are exclusive. The format-set error retries without a
                    // limit for as long as an old backup folder can be deleted, because each retry
                    // removes one folder.
                    if (parser.MediaCannotBeFormattedPartOfSet)
                    {
                        // When wbadmin fails with the error "The disk cannot be formatted because it will no longer be part of
                        // the set.", we remove the oldest existing backup from the target and retry.
                        Path tempPartialBackupPath = Path.FromString(System.IO.Path.Combine(targetPath, lsWbadminBackupPath));
                        List<Path> existingPartialBackupPaths = ExistingBackups(tempPartialBackupPath);
                        if (existingPartialBackupPaths.Count > 0)
                        {
                            // delete the oldest backup so that backup may succeed
                            WriteToLog(outputLogger, progress, ListBackups(existingPartialBackupPaths));
                            WriteToLog(outputLogger, progress, string.Format(lsRemovingOldBackup, existingPartialBackupPaths[0].LogicalPath));
                            // existingPartialBackupPaths[0] is the oldest by the sort in
                            // ExistingBackups.
                            bool removedOK = RemoveFolder(existingPartialBackupPaths[0]);
                            if (removedOK)
                            {
                                WriteToLog(outputLogger, progress, lsRetryingBackup);
                                retry = true;
                            }
                            else
                            {
                                WriteToLog(outputLogger, progress, lsUnableToFreeSpace);
                            }
                        }
                        else
                        {
                            WriteToLog(outputLogger, progress, lsCheckCapacity);
                        }
                    }
                    // Retry only if we have not attempted "numTimesRetryAttempted" times and if:
                    // Part 1) If there is not enough space in target
                    // - and if the interval since first backup attempt is less than the user-defined
                    //   value "backupHistoryManagementSettings.MaximumBackupDurationInSecondForRetry"
                    else if (backupHistoryManagementSettings != null &&
                        parser.NotEnoughSpace &&
                        numTimesRetryAttemptedDueNotEnoughSpace < backupHistoryManagementSettings.MaximumRetryAttempts &&
                        DateTimeEx.Now.Subtract(startBackupTime) < new System.TimeSpan(0, 0, backupHistoryManagementSettings.MaximumBackupDurationInSecondForRetry))
                    {
                        string oldestDeletedVersion;
                        if (IsOldestBackupDeleted(backupHistoryManagementSettings, targetPath, machineName, capacity, out oldestDeletedVersion))
                        {
                            ++numTimesRetryAttemptedDueNotEnoughSpace;
                            // deletedBackups is a field and is never cleared, so it accumulates
                            // across calls on the same instance.
                            deletedBackups = deletedBackups + oldestDeletedVersion + " &nbsp; ";
                            retry = true;
                        }
                    }
                    // Part 2)
                    // There seems to be a bug, where wbadmin fails to record disk usage during backup. 
                    // The parser gets a 25% and then no more information.  The consequence is that wbadmin
                    // is run once even though the entire backup has been done.  Incremental backups after 
                    // this backup will not find any changes since the entire disk will be backed up. To
                    // prevent this we check if we get all the way to this point (e.g. the parser didn't get
                    // a complete backup) we will retry, but only once.
                    else
                    {
                        bool checkCompleteBackupRetry = false;
                        WelmeVio.BA.BackupReporting.ImageSection checkSection = new WelmeVio.BA.BackupReporting.ImageSection();
                        parser.FillReport(checkSection);
                        BackupReportStatus status = checkSection.Status;
                        // This relies on enum ordering: any status at or above
                        // MajorWarnings, except Cancelled, counts as incomplete. The
                        // event subscriber decides whether to retry, and this happens at most
                        // once.
                        if (numTimesRetryAttemptedDueBackupComplete < 1 && status >= BackupReportStatus.MajorWarnings && status != BackupReportStatus.Cancelled)
                        {
                            BackupCompleteCheckRetryArgs args = new BackupCompleteCheckRetryArgs();
                            EventsHelper.UnsafeFire(BackupCompleteCheckRetry, this, args);
                            checkCompleteBackupRetry = args.Retry;
                            if (checkCompleteBackupRetry)
                            {
                                ++numTimesRetryAttemptedDueBackupComplete;
                            }
                        }

                        if (checkCompleteBackupRetry)
                            retry = true;
                    }
                    ++numTimesWbadminWasExecuted;
                }
                while (retry);
            }
            finally
            {
                CleanupFilesNotToSnapshot(fntsValueName);
            }

            // log final state!
            outputLogger.Finished();
            ExecuteAndLogCommand(string.Format("@echo --- AFTER BACKUP --- {0} {1} ---", System.DateTime.Now.ToShortDateString(), System.DateTime.Now.ToLongTimeString()), tempLog, true);
            ExecuteAndLogCommand(listShadows, tempLog, true);

            parser.FillReport(imageSection);

            // The condition is added only when at least one snapshot was deleted to make room.
            if (!string.IsNullOrWhiteSpace(deletedBackups))
            {
                imageSection.AddCondition(new WelmeVio.BA.BackupReporting.BackupCondition(WelmeVio.BA.BackupReporting.BackupConditionSeverity.Information, WelmeVio.BA.BackupReporting.BackupConditionEnum.WINIMAGE_DELETE_OLDEST_BACKUP_AND_RETRY_BACKUP, deletedBackups, ""));
            }
        }

        public static void CleanupFilesNotToSnapshot(string fntsValueName)
        {
            if (fntsValueName != null)
            {
                RegistryKey bapConfigKey = BackupPathExclusionHelper.GetKeyForWriting(BackupPathExclusionRegistryKey.FilesNotToSnapshot);
                if (bapConfigKey != null)
                {
                    try
                    {
                        bapConfigKey.DeleteValue(fntsValueName, false);
                    }
                    catch (Exception e)
                    {
                        EventLog.LogError(
                            ErrorLevel.High, "WbadminWrapper", "FilesNotToSnapshot2",
                            string.Format("Couldn't remove {0} value from FilesNotToSnapshot registry", fntsValueName), e);
                    }
                }
            }
        }

        // https://docs.microsoft.com/en-us/previous-versions/windows/desktop/vsbkp/sesiregistry
        public static void SetupFilesNotToSnapshot(string targetPath, out string fntsValueName)
        {
            // The name is set before the early returns, so the caller always gets a name to clean
            // up. Deleting a value that does not exist does not throw, because throwOnMissingValue
            // is false.
            fntsValueName = "PrineRex";

            // Only drive-letter targets such as "E:\..." are handled. UNC paths and one-character
            // strings are skipped.
            if (targetPath == null || targetPath.Length <= 1 || targetPath[1] != ':')
            {
                return;
            }

            RegistryKey bapConfigKey = BackupPathExclusionHelper.GetKeyForWriting(BackupPathExclusionRegistryKey.FilesNotToSnapshot);
            if (bapConfigKey == null)
            {
                return;
            }

            // add drive letter to value name -> concurrent backups of different drives will not overwrite each other,
            // especially important since there's no global lock for FilesNotToBackup key updates
            fntsValueName += targetPath.ToUpper()[0].ToString();

            // there's nothing we can onto to avoid system volume information/writeimagebackup dir for win7/2k8
            // (OTOH warnings during VSS copy of it's content doesn't cause any harm)
            List<string> dontAvoidDirs = new List<string>(new string[] { "system volume information", "windowsimagebackup" });
            List<string> dontAvoidFiles = new List<string>();

            // try to retrieve the list of existing directories and files in the target root dir
            List<string> excludedPaths = new List<string>();
            // Every folder and file in the target root is listed, except the two names above.
            // These are the paths VSS is told not to snapshot.
            try
            {
                // Appending "\" makes "E:" enumerate the root of E rather than the current
                // directory on that drive.
                excludedPaths.AddRange(Directory.EnumerateDirectories(targetPath.TrimEnd('\\') + "\\")); // add trailing backslash to make sure EnumerateDirectories doesn't return an empty list
                excludedPaths.RemoveAll(p => { 
                    // ignore system volume information and the wbadmin backup dir
                    string dirName = System.IO.Path.GetFileName(p.TrimEnd('\\')).ToLower();
                    return dontAvoidDirs.Contains(dirName);
                });
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.High, "WbadminWrapper", "FilesNotToSnapshot3", "Couldn't determine directories to avoid", e);
            }
            try
            {
                excludedPaths.AddRange(Directory.EnumerateFiles(targetPath.TrimEnd('\\') + "\\"));
                excludedPaths.RemoveAll(p => {
                    string fileName = System.IO.Path.GetFileName(p).ToLower();
                    return dontAvoidFiles.Contains(fileName);
                });
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.High, "WbadminWrapper", "FilesNotToSnapshot4", "Couldn't determine files to avoid", e);
            }

            try
            {
                if (excludedPaths.Count > 0)
                {
                    bapConfigKey.SetValue(fntsValueName, excludedPaths.ToArray(), RegistryValueKind.MultiString);
                }
                else
                {
                    // Nothing to exclude means any value left by an earlier run is removed.
                    bapConfigKey.DeleteValue(fntsValueName, false);
                }
            }
            catch (Exception e)
            {
                EventLog.LogError(
                    ErrorLevel.High, "WbadminWrapper", "FilesNotToSnapshot2",
                    string.Format("Couldn't set/update {0} value in FilesNotToSnapshot registry", fntsValueName), e);
            }
        }

        private bool IsOldestBackupDeleted(BackupHistoryManagementSettings settings, string targetPath, string machineName, ulong capacity, out string oldestBackupVersion)
        {
            oldestBackupVersion = string.Empty;

            // check settings (retry for wbadmin enabled)
            if (!settings.BackupRetryEnabled)
            {
                return false;
            }

            // get backup versions - need at least one, to get access to oldest snapshot
            BackupVersion[] backupVersions = GetVersions(targetPath, machineName);
            int numBackups = backupVersions.Length;
            if (numBackups < 1)
            {
                return false;
            }

            // get this volume's VSS usage
            if (capacity > 0)
            {
                // For example, a capacity of 1,000,000,000 bytes with a threshold of 20 gives
                // 200,000,000. The retry goes ahead only if VSS already uses at least that much.
                ulong inBytes = (ulong)(capacity * settings.UsedSpaceThreshold / 100.0);
                if (inBytes > 0)
                {
                    ulong used, allocated, diffArea;
                    WelmeVio.BA.BackupReporting.WinImageMediaUsageSection.GetVSSStorageSpace(targetPath, capacity, out used, out allocated, out diffArea);
                    if (used < inBytes)
                    {
                        EventLog.LogEvent(EventLevel.Warning, "WbadminWrapper", string.Format("Won't retry backup because vssUsed {0} < threshold {1} bytes or {2}%", used, inBytes, settings.UsedSpaceThreshold));
                        return false;
                    }
                }
            }

            // ok now delete the oldest snapshot
            Guid snapshotID = backupVersions[0].SnapshotID;
            try
            {
                using (WelmeVio.VSSInterop.IVssQuery vssQuery = VssFactory.CreateForQuery())
                {
                    vssQuery.DeleteSnapshot(snapshotID);
                }
                oldestBackupVersion = backupVersions[0].VersionID;
                EventLog.LogEvent(EventLevel.Warning, "WbadminWrapper", string.Format("Successfully deleted the oldest snapshot {0} (backup version {1})_out of {2} backups", snapshotID, oldestBackupVersion, backupVersions.Length));
                // The pause gives VSS time to release the space before wbadmin runs again.
                Thread.Sleep(settings.DelayInSecondBeforeRetry * 1000);
                return true;
            }
            catch (Exception e)
            {
                EventLog.LogError(ErrorLevel.Medium, "WbadminWrapper", "20", string.Format("Error deleting the oldest VSS snapshot {0}, number of backups = {1}", snapshotID, numBackups), e);
            }
            return false;
        }

        /// <summary>
        /// Waits at most 5 s. A command still running after that is left running, and its output
        /// goes to outputfile through cmd redirection.
        /// </summary>
        private void ExecuteAndLogCommand(string cmdToExecute, string outputfile, bool appendToFile)
        {
            int iTimeOut = 5 * 1000;
            try
            {
                string fullFilePath = System.Environment.ExpandEnvironmentVariables("%windir%\\system32\\cmd.exe");
                string arguments = string.Format(" /c {0} {1} \"{2}\"", cmdToExecute, (appendToFile ? ">>" : ">"), outputfile);
                ProcessStartInfo processStartInfo = new ProcessStartInfo(fullFilePath, arguments);
                processStartInfo.CreateNoWindow = true;
                processStartInfo.UseShellExecute = false;
                processStartInfo.RedirectStandardError = false;
                processStartInfo.RedirectStandardOutput = false;
                processStartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);

                using (Process process = new Process())
                {
                    process.StartInfo = processStartInfo;
                    EventLog.LogDebug("Wbadmin additional logging", fullFilePath + arguments);

                    if (process.Start())
                    {
                        process.WaitForExit(iTimeOut);
                    }
                }
            }
            catch (Exception e)
            {
                EventLog.LogUnhandledException("Wbadmin additional logging", "1", e);
            }
        }

        // escapes characters that cmd.exe would otherwise interpret
        private static string EscapeForCmd(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                // A caret makes cmd.exe treat the next character literally, so a target path
                // cannot break the vssadmin command line.
                if ("&|<>^()\"%".IndexOf(c) >= 0)
                    sb.Append('^');
                sb.Append(c);
            }
            return sb.ToString();
        }

		#endregion Public Methods

		#region Private Methods (5)

        private string ListBackups(List<Path> existingBackups)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(lsReportExistingBackups, existingBackups.Count);
            foreach (Path p in existingBackups)
            {
                sb.AppendFormat("\r\n     *** {0} ***", p.LogicalPath);
            }
            return sb.ToString();
        }

		[LocalizedSetting]
        [LocalizedSettingVerification(1, new string[] { })]
		private static string lsRemovingOldBackup = 
			"\r\n***Insufficient space to complete backup. Removing oldest backup in {0} from media***";

        [LocalizedSetting]
		private static string lsRetryingBackup =
			"\r\n***Retrying backup***";

		[LocalizedSetting]
		private static string lsUnableToFreeSpace =
			"\r\n***Unable to free space. Try formatting the target and check capacity.***";

	    [LocalizedSetting]
        private static string lsCheckCapacity =
            "\r\n***There is insufficient space on the target to complete the backup. Try formatting the target and check capacity.***";

        [LocalizedSetting]
        private static string lsWbadminBackupPath = "WindowsImageBackup";

        [LocalizedSetting]
        [LocalizedSettingVerification(1, new string[] { })]
        private static string lsReportExistingBackups = "\r\n***Number of existing backups = {0} ***";

        public class BackupCompleteCheckRetryArgs : EventArgs
        {
            public BackupCompleteCheckRetryArgs()
            {
            }

            private bool retry;

            public bool Retry
            {
                get { return retry; }
                set { retry = value; }
            }
        }
		
        /// <summary>
        /// Arguments are joined with commas, so only whitespace forces quoting. For example, "C:\My
        /// Data" becomes "\"C:\My Data\"".
        /// </summary>
        private static string quote(string s)
        {
            if (s.Contains(" ") || s.Contains("\t"))
            {
                return "\"" + s + "\"";
            }
            return s;
        }

        private static string quoteAndConcat(IEnumerable<string> args)
        {
            List<string> argList = new List<string>();
            foreach (string arg in args)
            {
                argList.Add(quote(arg));
            }
            return string.Join(",", argList.ToArray());
        }

        private static Path mkPath(string s)
        {
            // "C:" becomes "C:\" so that it compares equal to the VolumeRoot of paths on that
            // drive.
            if (s.EndsWith(":"))
                s += "\\";
            return Path.FromString(s);
        }

        private static IEnumerable<string> removeDuplicates(IEnumerable<string> args, List<Path> fullVolumes)
        {
            List<Path> seen = new List<Path>();
            foreach (string s in args)
            {
                Path p = mkPath(s);
                if (seen.Contains(p))
                    continue;
                // A path that is not itself a full volume is dropped when its volume root is
                // already included whole.
                if (!fullVolumes.Contains(p) && fullVolumes.Contains(p.VolumeRoot))
                    continue;
                seen.Add(p);
                yield return s;
            }
        }
		
        // generates a "-exclude:..." or similar argument
        private static string formatArgs(string formatString, IEnumerable<string> args)
        {
            return formatArgs(formatString, args, new List<Path>());
        }

        private static string formatArgs(string formatString, IEnumerable<string> args, List<Path> fullVolumes)
        {
            string argString = quoteAndConcat(removeDuplicates(args, fullVolumes));
            if (string.IsNullOrEmpty(argString))
            {
                return string.Empty;
            }
            else
            {
                return string.Format(formatString, argString);
            }
        }

        private static List<Path> getFullVolumes(IEnumerable<string> args)
        {
            List<Path> fullVolumes = new List<Path>();
            foreach (string s in args)
            {
                Path p = mkPath(s);
                if ((p.IsVolumeRoot) && (!fullVolumes.Contains(p)))
                    fullVolumes.Add(p);
            }
            return fullVolumes;
        }

        /// <summary>
        /// Unlike ReadLine, this returns whatever text is available once Peek reports no more data,
        /// so a prompt without a trailing newline is not held back. It returns null only at end of
        /// stream.
        /// </summary>
        protected string ReadLine_CharByChar(StreamReader reader)
        {
            //-------------------------------------------------
            // Get one character - this read will block.
            int i = reader.Read();
            if (i == -1)
            {
                //We are at the end of stream - nothing more to read.
                return null;
            }

            char c = (char)i;
            StringBuilder line = new StringBuilder();
            line.Append(c);

            // Got the first character?  If so, we need to loop
            // until we read a newline or reach the end of the
            // currently available data.  If we get a newline, abort
            // the loop (but first move the read pointer to after that newline).
            while (true)
            {
                if (reader.Peek() == -1)
                {
                    break;
                }
                // 10 is '\n'. A preceding '\r' is removed after the loop, so both CRLF and LF
                // endings give the same text.
                if (reader.Peek() == 10)
                {
                    // newline char - eat the newline
                    reader.Read();
                    break;
                }
                else
                {
                    line.Append((char)reader.Read());
                    continue;
                }
            }

            string lineString = line.ToString();
            if (lineString.EndsWith("\r"))
            {
                lineString = lineString.Substring(0, lineString.Length - 1); 
            }
            return lineString;
        }

		/// <summary>
		/// Handlers run on the thread that feeds lines to the parser. Answers are written only
		/// while a backup process is attached.
		/// </summary>
		void eventSink_QuestionAsked(QuestionAskedEnum questionType, string question)
		{
            if (wbadminStandardInput != null)
            {
                try
                {
                    // For most questions, we can simply reply just once with ChoiceForConfirmationPrompt.
                    // But for questions like media cannot be formatted (retry by repeating SameChoice)
                    if (questionType == QuestionAskedEnum.PromptInsertMedia)
                    {
                        wbadminStandardInput.WriteLine(GetAffirmativeResponse(question, 'C'));
                    }
                    if (questionType == QuestionAskedEnum.PromptFormat)
                    {
                        wbadminStandardInput.WriteLine(GetAffirmativeResponse(question, 'Y'));
                    }
                    if (questionType == QuestionAskedEnum.PromptFormatFailed)
                    {
                        wbadminStandardInput.WriteLine(GetAffirmativeResponse(question, 'C'));
                        // The check uses the count before the increment, so the job is stopped on
                        // the sixth format-failed prompt.
                        if (numTimesFormatFailed++ >= 5)
                        {
                            this.StopJob();
                        }
                    }
                    if (questionType == QuestionAskedEnum.PromptMediaCannotBeFormattedPartOfSet)
                    {
                        wbadminStandardInput.WriteLine(GetSecondaryResponse(question, 'E'));
                    }
                    // An unrecognised prompt is answered so that wbadmin does not wait for input,
                    // and the job is then stopped.
                    if (questionType == QuestionAskedEnum.Unknown)
                    {
                        // Unrecognised question: answer affirmatively and stop the job.
                        wbadminStandardInput.WriteLine(GetAffirmativeResponse(question, 'Y'));
                        this.StopJob();
                    }

                    Console.Out.WriteLine("Question asked " + question);

                    wbadminStandardInput.Flush();
                    // This is set for any question with stdin attached, so the next short echo
                    // line is skipped.
                    justAnsweredAQuestion = true;
                }
                catch (IOException e)
                {
                    LoggingHelper.LogError(e);
                }
            }
		}
        private char GetAffirmativeResponse(string question, char fallback)
        {
            return GetResponseIdx(question, 0, fallback);
        }

        private char GetSecondaryResponse(string question, char fallback)
        {
            return GetResponseIdx(question, 1, fallback);
        }

        private char GetResponseIdx(string question, int zeroBasedIdx, char fallback)
        {
            try
            {
                char affirmativeChar = fallback;
                var cstyleExpr = new CStyleEx("[%s]");
                CStyleMatch[] lastOptionalWildcardInLine = cstyleExpr.Matches(question);
                // With more than two bracketed options, the choice is taken from the second half
                // of the matches. For example, 4 matches with zeroBasedIdx 1 picks index 4/2+1 =
                // 3. With two or fewer, the index is used directly. Too few matches throws, and
                // the catch then returns the fallback.
                CStyleMatch lastInstanceOfWildcard =
                    lastOptionalWildcardInLine.Length > 2
                    ? lastOptionalWildcardInLine[lastOptionalWildcardInLine.Length / 2 + zeroBasedIdx]
                    : lastOptionalWildcardInLine[zeroBasedIdx];
                // Value[1] is the character just after the opening '[', which is the key wbadmin
                // expects as the answer.
                affirmativeChar = lastInstanceOfWildcard.Value[1];
                return affirmativeChar;
            }
            catch
            {
                // Return the fallback answer.
                return fallback;
            }
        }

        private class WbadminBackupDirectoryFilter : Filter
        {
            /// <summary>
            /// Matches only folders named like "Backup 2000-01-31 235959". Other folders under
            /// WindowsImageBackup are never removed.
            /// </summary>
            private Regex wildcard = new Regex("Backup [0-9][0-9][0-9][0-9]-[0-9][0-9]-[0-9][0-9] [0-9][0-9][0-9][0-9][0-9][0-9]");

            protected override bool FilterDirectory(Path.Component component)
            {
                return wildcard.IsMatch(component.Name);
            }
        }

		#endregion Private Methods

		#endregion Methods
	}
}
