/*
 * Runs an external program and reports its lifecycle through events. Execute drives the whole run:
 * it picks a working directory, then SetupPaths and FindExecutable resolve the executable through
 * the shell's file association. It then starts the process with optional UTF-8 capture of standard
 * output and error, and polls every millisecond until the process exits or a kill request arrives.
 * Kill may be called from another thread; it only sets forceExitProcess, and the polling loop
 * reads and clears that flag, with both sides holding objectLock. Busy, consoleOutput and the kill
 * flag are shared between these threads and are accessed under that lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using WelmeVio.Globalization;
using WelmeVio.Logging;


namespace WelmeVio.ServiceProcess
{
    [Serializable]
    public class AdvShell : LoggingBase, ILoggable
    {
        #region Setting verification
        /// <summary>
        /// Format string for the wrapped exception; {0} receives the section code that Execute
        /// updates as it advances, so a message reading "Error during execution at 00503" means the
        /// failure happened while creating or starting the process.
        /// </summary>
        [OptionallyLocalizedSetting]
        [LocalizedSettingVerification(1)]
        static private string
            STR_ErrorDuringShellAt0 = "Error during execution at {0}";
        #endregion

        bool captureConsole = false;
        string consoleOutput = string.Empty;

        bool busy = false;
        bool forceExitProcess = false;
        string workingDirectory;

        ProcessStartInfo startInfo = new ProcessStartInfo();

        private string appTitle = string.Empty;
        private string appDirectory = string.Empty;
        private string commandLineArguments = string.Empty;

        private object objectLock = new object();

        Process process = new Process();

        public event EventHandler ProgramLoaded = null;
        public event ExitCodeEventHandler ProgramReturned = null;
        public event ExitCodeEventHandler ExecutionError = null;

        /// <summary>
        /// Raised after the process has started and the input-idle wait has finished, even when
        /// that wait threw and was only logged.
        /// </summary>
        protected virtual void OnProgramLoaded()
        {
            if (ProgramLoaded != null)
                ProgramLoaded(this, new EventArgs());
        }

        /// <summary>
        /// Handlers receive the ExitCode through ExitCodeEventArgs.
        /// </summary>
        protected virtual void OnProgramReturned(ExitCode exitCode)
        {
            if (ProgramReturned != null)
                ProgramReturned(this, new ExitCodeEventArgs(exitCode));
        }

        protected virtual void OnExecutionError(ExitCode exitCode)
        {
            if (ExecutionError != null)
                ExecutionError(this, new ExitCodeEventArgs(exitCode));
        }

        #region Kill and execute code

        /// <summary>
        /// Execute clears this at the start and end of each run, so a request left over from an
        /// earlier run cannot kill a new process.
        /// </summary>
        protected bool ForceExitProcess
        {
            get
            {
                lock (objectLock)
                {
                    return forceExitProcess;
                }
            }
            set
            {
                lock (objectLock)
                {
                    forceExitProcess = value;
                }
            }
        }

        public bool Busy
        {
            get
            {
                lock (objectLock)
                {
                    return busy;
                }
            }
            set
            {
                lock (objectLock)
                {
                    busy = value;
                }
            }
        }

        public Process Process
        {
            get
            {
                return process;
            }
        }
        /// <summary>
        /// Returns 0 once a finished run has set process to null.
        /// </summary>
        public int ProcessID
        {
            get
            {
                if (process == null)
                    return 0;

                return process.Id;
            }
        }

        public string ConsoleOutput
        {
            get
            {
                lock (objectLock)
                {
                    return consoleOutput;
                }
            }
        }

        public string AppDirectory
        {
            get
            {
                return appDirectory;
            }
        }

        public string AppTitle
        {
            get
            {
                return appTitle;
            }
        }

        /// <summary>
        /// Trim removes the trailing space when there are no arguments, so an AppTitle of "run.exe"
        /// with empty arguments yields "run.exe".
        /// </summary>
        public string CommandLine
        {
            get
            {
                return (AppTitle + " " + commandLineArguments).Trim();
            }
        }

        public string WorkingDirectory
        {
            get
            {
                return workingDirectory;
            }
        }

        public ExitCode Execute(string exePath, string exeParams, string workingDirectory, ProcessWindowStyle winStyle, bool executeAsynch, bool captureConsole)
        {
            string section = "00500";
            try
            {
                this.captureConsole = captureConsole;

                lock (objectLock)
                {
                    consoleOutput = string.Empty;
                }

                // A null, blank or non-existent directory falls back to the application's base
                // directory; SetupPaths reads this field, so it must be set before that call.
                if (workingDirectory == null || workingDirectory.Trim() == String.Empty || !System.IO.Directory.Exists(workingDirectory))
                {
                    this.workingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                }
                else
                    this.workingDirectory = workingDirectory;

                section = "00501";
                if (!SetupPaths(exePath, exeParams))
                {
                    OnExecutionError(ExitCode.NotStarted);
                    return ExitCode.NotStarted;
                }

                section = "00502";
                this.Busy = true;

                // Clears any request from an earlier run before the new process exists.
                this.ForceExitProcess = false;

                startInfo = new ProcessStartInfo();

                startInfo.WindowStyle = winStyle;

                if (captureConsole)
                {
                    // Redirection requires UseShellExecute to be false, which is set below.
                    startInfo.RedirectStandardError = true;

                    startInfo.RedirectStandardOutput = true;

                    startInfo.StandardErrorEncoding = System.Text.Encoding.UTF8;
                    startInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
                }

                startInfo.WorkingDirectory = this.workingDirectory;
                // appDirectory already ends in a backslash, so plain concatenation forms the full
                // path.
                startInfo.FileName = appDirectory + appTitle;
                startInfo.Arguments = commandLineArguments;

                startInfo.UseShellExecute = false;

                section = "00503";
                process = new Process();
                process.StartInfo = startInfo;
                bool result = process.Start();

                section = "00504";
                if (!result)
                {
                    OnExecutionError(ExitCode.NotStarted);
                    this.Busy = false;
                    return ExitCode.NotStarted;
                }

                bool gotIdle = true;

                try
                {
                    // Waits at most 3 ms; for a process without a message loop this throws and is
                    // only logged as a warning, leaving gotIdle true so the run continues.
                    gotIdle = process.WaitForInputIdle(3);
                    foreach (System.Threading.Thread thread in process.Threads)
                    {
                    }
                }
                catch (Exception excWaitForInputIdle)
                {
                    LogError(ErrorLevel.Warning, LogCategory.ErrorWaitingForProcess, "WaitForInputIdle failed for process", excWaitForInputIdle);
                }

                OnProgramLoaded();

                section = "00505";
                // If the process did not reach idle within the wait, the run ends here with Failed
                // without waiting for the process, after collecting whatever console output is
                // available.
                if (!gotIdle)
                {
                    if (captureConsole)
                        ReadConsoleOutput();

                    OnExecutionError(ExitCode.Failed);
                    this.Busy = false;
                    return ExitCode.Failed;
                }

                while (true)
                {
                    // A 1 ms wait keeps the loop responsive to Kill; each pass checks for exit
                    // first, then for a kill request.
                    bool processExited = process.WaitForExit(1);

                    if (processExited)
                        break;

                    bool mustForce;
                    // The flag is read and cleared in one locked step so a single Kill call is
                    // acted on exactly once.
                    lock (objectLock)
                    {
                        mustForce = forceExitProcess;
                        forceExitProcess = false;
                    }

                    if (mustForce)
                    {
                        process.Kill();
                        break;
                    }
                }
                ForceExitProcess = false;

                int exitCode = process.ExitCode;

                if (captureConsole)
                    ReadConsoleOutput();

                // After Close the field is set to null, so ProcessID reports 0 and
                // ReadConsoleOutput must not be called until the next run.
                process.Close();

                process = null;

                OnProgramReturned(ExitCode.OK);

                this.Busy = false;
            }
            catch (Exception exc)
            {
                string msg = string.Format(STR_ErrorDuringShellAt0, section);

                LogError(ErrorLevel.Error, LogCategory.ErrorDuringShell, msg, exc);

                // The original exception is kept as the inner exception beneath the section-coded
                // message.
                throw new Exception(msg, exc);
            }

            return ExitCode.OK;
        }
        /// <summary>
        /// Reads everything available through ConsoleOutputStream and stores it under the lock,
        /// replacing the value that Execute cleared at the start.
        /// </summary>
        private void ReadConsoleOutput()
        {
            System.IO.TextReader consoleSource = ConsoleOutputStream.Read(process);

            lock (objectLock)
            {
                consoleOutput = consoleSource.ReadToEnd();
            }
        }

        /// <summary>
        /// Only flags the request; the polling loop in Execute performs the actual kill. A call
        /// made while no run is busy is ignored.
        /// </summary>
        public void Kill()
        {
            lock (objectLock)
            {
                if (busy)
                    forceExitProcess = true;
            }
        }

        #endregion

        #region App imports

        [DllImport("shell32.dll", EntryPoint = "FindExecutable")]
        static extern long FindExecutableA(string lpFile, string lpDirectory, System.Text.StringBuilder lpResult);

        [DllImport("user32.dll", EntryPoint = "WaitForInputIdle")]
        static extern uint WaitForInputIdle(IntPtr hProcess, uint dwMilliseconds);

        #endregion

        #region Process Management

        /// <summary>
        /// Extracts the application directory and application title of given application executable.
        /// </summary>
        /// <param name="exePath">Path of the application.</param>
        private bool SetupPaths(string exePath, string exeParams)
        {
            // Logs the raw arguments and the current working directory, writing NULL for null
            // values so they can be told apart from empty strings.
            Logging.EventLog.LogEvent(EventLevel.Infrastructure, thisLogCategory.Category, "AdvShell", "SetupPaths(" + (exePath == null ? "NULL" : "\"" + exePath + "\"") + "," + (exeParams == null ? "NULL" : "\"" + exeParams + "\"") + ") [wd=" + (workingDirectory == null ? "NULL" : "\"" + workingDirectory + "\"") + "]");

            string program;

            // Resolves exePath relative to the working directory; a document path yields its
            // associated program.
            if (!FindExecutable(exePath, workingDirectory, out program))
                return false;

            if (program == null || program == string.Empty)
                return false;

            // If exePath's file name exists in the resolved program's folder, that name is kept as
            // the title; otherwise the program's own name is used. For example "report.txt"
            // resolving to an editor elsewhere gives the editor's file name.
            string fileTitle = System.IO.Path.GetFileName(exePath);
            if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(program), fileTitle)))
                this.appTitle = fileTitle;
            else
                this.appTitle = System.IO.Path.GetFileName(program);

            this.appDirectory = System.IO.Path.GetDirectoryName(program) + "\\";

            // Blank or whitespace-only parameters become an empty argument string.
            if (exeParams == null || exeParams.Trim() == string.Empty)
                commandLineArguments = string.Empty;
            else
                commandLineArguments = exeParams;

            return true;
        }

        /// <summary>
        /// Get the associated program name for the given file name and directory. 
        /// </summary>
        /// <param name="file">Source file name.</param>
        /// <param name="directory">Source directory.</param>
        /// <param name="program">Associated program file name.</param>
        /// <returns>True if the search for associated program was successful. Otherwise false.</returns>
        static bool FindExecutable(string file, string directory, out string program)
        {
            program = null;
            // The shell writes the resolved path into this 1024-character buffer.
            StringBuilder Result = new StringBuilder(1024);

            long returnvalue = FindExecutableA(file, directory, Result);

            // Values below 32 are the shell's error codes and make the method return false with
            // program left null.
            if (returnvalue < 32)
                return false;

            char[] charArray = new char[Result.Length];
            Result.CopyTo(0, charArray, 0, Result.Length);
            program = APIHelper.StringFromCharArray(charArray);

            return true;
        }

        /// <summary>
        /// Escapes double quotes with a backslash, so say "hi" becomes say \"hi\"; existing
        /// backslashes pass through unchanged because they are parked as NUL characters and then
        /// restored. Any NUL already in the input also comes out as a backslash, and a null param
        /// throws.
        /// </summary>
        public static string SafeCommandLineParam(string param)
        {
            return param.Replace(@"\", "\0")
                .Replace("\"", "\\\"")
                .Replace("\0", @"\");
        }

        #endregion


        #region ILoggable Members

        Logging.ILogCategory ILoggable.LogCategory
        {
            get { return LogCategory; }
        }

        public ServicesLC LogCategory
        {
            get { return thisLogCategory; }
        }
        /// <summary>
        /// Builds a new ServicesLC on every access.
        /// </summary>
        static ServicesLC thisLogCategory
        {
            get { return new ServicesLC(); }
        }

        #endregion
    }


    /// <summary>
    /// Carries the ExitCode passed to ProgramReturned and ExecutionError handlers.
    /// </summary>
    [Serializable]
    public class ExitCodeEventArgs : EventArgs
    {
        public readonly ExitCode ExitCode;

        public ExitCodeEventArgs(ExitCode exitCode)
        {
            this.ExitCode = exitCode;
        }
    }
}
