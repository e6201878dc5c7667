#region Using Directives
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;

using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Notifications;
using WelmeVio.Config;
using WelmeVio.HelperApplications;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Security.UserRights;
#endregion // Using Directives

namespace WelmeVio.BA.BackupJobs
{
	/// <summary>
	/// A helper class that moves the job execution out of the current process with an impersonation token. 
	/// </summary>
	[Serializable]
	public class BAExecutorHelper
	{
		#region Serialised Fields
		private const string STR_BAExecutorWinAppexe	= "BAExecutorWinApp.exe";
		private string arguments;				
		private bool requireElevatedRights;		
		private bool hidden;					
		private bool isFullUserEnvironmentRequired;
		private NetworkCredential netOnlyCredentials;
		private int numPreviousNetOnlyCredentials;	// Counts how often NetOnly credentials have been used in BAExecutorWinApp before
		private Exception startException;		// private to allow serialisation
		#endregion // Serialised Fields

		#region Non-Serialised Fields
		// These only tell if the process fails TO START. They do not matter otherwise
		private bool? processFailedToStart;
		#endregion

		/// <summary>
		/// Returns the arguments passed to the executor
		/// </summary>
		private string Arguments
		{
			get
			{
				return this.arguments;
			}
		}

		/// <summary>
		/// A format of the command that is safe to log, with some sensitive substrings hidden
		/// </summary>
		public string ArgumentsForLogging
		{
			get
			{
				// Only the first six characters are ever shown, e.g. "/exec 1234" becomes "/exec
				// ...". This keeps any secrets later in the command out of logs.
				if (this.Arguments.Length <= 6)
				{
					return this.Arguments;
				}
				else
				{
					return this.Arguments.Substring(0, 6) + "...";
				}
			}
		}
		/// <summary>
		/// Configurable setting - wants elevated rights?
		/// </summary>
		public bool RequireElevatedRights { get { return this.requireElevatedRights; } }
		/// <summary>
		/// Configurable setting - hidden or not?
		/// </summary>
		public bool Hidden { get { return this.hidden; } }
		/// <summary>
		/// Configurable setting - loaded full user environment or not?
		/// </summary>
		public bool IsFullUserEnvironmentRequired { get { return this.isFullUserEnvironmentRequired; } }
		/// <summary>
		/// Credentials to use as we're running in netonly mode
		/// </summary>
		public NetworkCredential NetOnlyCredentials { get { return this.netOnlyCredentials; } }
		/// <summary>
		/// Count of the previous times we've run BAExecutorWinApp with a NetOnly execution mode. Passed on (incremented) to BAExecutorWinApp.exe
		/// </summary>
		public int NumPreviousNetOnlyCredentials { get { return this.numPreviousNetOnlyCredentials; } }
		/// <summary>
		/// When creating the process has failed, this will contain the exception that describes the failure. We can then query this exception 
		/// to update the backup report to tell uses what has gone wrong (eg. UAC enabled preventing elevation of rights)
		/// </summary>
		public Exception StartException { get { return this.startException; } }
		#region Private
		/// <summary>
		/// Empty by default; the credentialled path in Start is used only when all three are set by
		/// the seven-argument constructor.
		/// </summary>
		private string myUsername = string.Empty;
		private string myDomain = string.Empty; 
		private string myPassword = string.Empty;
		
		#endregion

        #region Constructors
        /// <summary>
        /// Constructor that provides for all the desired configurables.
        /// </summary>
        /// <param name="arguments"></param>
        /// <param name="requireElevatedRights"></param>
        /// <param name="hidden"></param>
        /// <param name="isFullUserEnvironmentRequired"></param>
        public BAExecutorHelper(string arguments, bool requireElevatedRights, bool hidden, bool isFullUserEnvironmentRequired)
		{
			this.arguments = arguments;
			this.requireElevatedRights = requireElevatedRights;
			this.hidden = hidden;
			this.isFullUserEnvironmentRequired = isFullUserEnvironmentRequired;
		}

		/// <summary>
		/// Constructor for running the executor with network-only credentials
		/// </summary>
		/// <param name="arguments"></param>
		/// <param name="netOnlyCredentials">User name, password and domain/server name to use for network-only credentials. If this is null, uses current user.</param>
        /// <param name="numPreviousNetOnlyCredentials">Count of the previous NetOnly executions</param>
        public BAExecutorHelper(string arguments, int numPreviousNetOnlyCredentials, NetworkCredential netOnlyCredentials)
		{
			this.arguments = arguments;
            this.numPreviousNetOnlyCredentials = numPreviousNetOnlyCredentials;
            this.netOnlyCredentials = netOnlyCredentials;
		}

		/// <summary>
		/// Constructor that supplies the user credentials that the executor is to be run as.
		/// </summary>
		public BAExecutorHelper(string arguments, bool requireElevatedRights, bool hidden, bool isFullUserEnvironmentRequired, string username, string domain, string password)
			:this(arguments, requireElevatedRights, hidden, isFullUserEnvironmentRequired)
		{
			this.myUsername = username;
			this.myPassword = password;
			this.myDomain = domain;
		}
		#endregion // Constructors

		/// <summary>
		/// Once started, tells whether the process ended up failing to start.
		/// </summary>
		public bool ProcessFailedToStart
		{
			get
			{
				// Worked out once and cached. Reading it before Start has finished can lock in
				// false even if the start later fails.
				if (!this.processFailedToStart.HasValue)
				{
					this.processFailedToStart = this.DidProcessFailToStart();
				}
				return this.processFailedToStart.Value;
			}
		}
		#region Methods

        /// <summary>
        /// Starts a BAExecutorWinApp instance and returns its process ID, or -1 on failure.
        /// </summary>
        public int Start()
        {
            // Don't launch executors in support mode
            if (WelmeVio.Preferences.BasicPreferences.SupportMode)
            {
                WelmeVio.Logging.EventLog.LogDebug("Executor", string.Format("NOT running Executor for execution {0} as we are in support mode", this.ArgumentsForLogging));
                return -1;
            }

            // Long-path support is switched on for the launch (unless configuration disables
            // auto-enable), and the prior setting is kept so the finally block can restore it
            // whatever path is taken.
            bool normalSetting = ConfigHelper.Default.GetPropertyAsBool("", "AutoEnableLongPathsSupport", true) ? PathHandler.SetLongPathsSupportEnabled(true) : PathHandler.IsLongPathsSupportEnabled();

            try
            {
                string executable = BAExecutorHelper.STR_BAExecutorWinAppexe;
                Process process = null;
                if (this.NetOnlyCredentials != null)
                {
                    // Run using CreateProcessWithLogonW and 'NETWORK_ONLY' flag. This allows a non-privileged user to specify
                    // login credentials that can validate them against servers on the domain to access UNC paths, yet not allow
                    // local elevation, etc.
                    string commandLine = string.Format("{0} {1} {2}", executable, this.Arguments, this.numPreviousNetOnlyCredentials + 1);
                    // Only the shortened form of the arguments is logged; the password is never
                    // written out.
                    WelmeVio.Logging.EventLog.LogDebug("Executor", string.Format("Running Executor via NetOnly, passing userDomain '{0}', userName '{1}', userPassword '***', command-line '{2} {3} {4}'", this.NetOnlyCredentials.Domain, this.NetOnlyCredentials.UserName, executable, this.ArgumentsForLogging, this.numPreviousNetOnlyCredentials + 1));

                    int processID = WelmeVio.HelperApplications.StartProcess.CreateProcessWithNetOnly(commandLine, this.NetOnlyCredentials.Domain, this.NetOnlyCredentials.UserName, this.NetOnlyCredentials.Password);
                    // GetProcessById throws if the new process has already exited; the catch below
                    // then records this as a start failure.
                    process = Process.GetProcessById(processID);
                }
                else if (!string.IsNullOrEmpty(this.myUsername) && !string.IsNullOrEmpty(this.myDomain) && !string.IsNullOrEmpty(this.myPassword))
                {
                    // Run as the user whose credentials were passed in directly
                    WelmeVio.Logging.EventLog.LogDebug("Executor", string.Format("Running Executor via direct CPAU, passing userDomain '{0}', userName '{1}', userPassword '***', executable '{2}' and arguments '{3}'", this.myDomain, this.myUsername, executable, this.ArgumentsForLogging));
                    // The account needs the log-on-as-batch right before CreateProcessAsUser can
                    // log it on, so the grant must come first.
                    WelmeVio.Security.UserRights.GrantUserRights.AddRightsToAccount(this.myDomain + "\\" + this.myUsername, SERights.LogonAsBatch);
                    // Passed with the elevation flag so the new process can be given the built-in
                    // Administrators group when elevated rights are requested.
                    WelmeVio.HelperApplications.StartProcess.WELL_KNOWN_SID_TYPE[] WELL_KNOWN_SID_TYPES = new WelmeVio.HelperApplications.StartProcess.WELL_KNOWN_SID_TYPE[]
                    {
                        WelmeVio.HelperApplications.StartProcess.WELL_KNOWN_SID_TYPE.WinBuiltinAdministratorsSid
                    };

                    int processID = WelmeVio.HelperApplications.StartProcess.CreateProcessAsUser(executable, this.Arguments, this.myUsername, this.myPassword, this.myDomain, this.RequireElevatedRights, this.IsFullUserEnvironmentRequired, WELL_KNOWN_SID_TYPES);
                    process = Process.GetProcessById(processID);
                }
                else
                {
                    string userDomain;
                    string userName;
                    string userPassword;
                    // Asks whether a run-as user is configured; only then are the out values
                    // filled with that user's credentials.
                    bool performedOk = WelmeVio.HelperApplications.StartProcess.PerformRunViaCPAU(out userDomain, out userName, out userPassword);
                    if (performedOk)
                    {
                        WelmeVio.Logging.EventLog.LogDebug("Executor", string.Format("Running Executor via CPAU, passing userDomain '{0}', userName '{1}', userPassword '***', executable '{2}' and arguments '{3}'", userDomain, userName, executable, this.ArgumentsForLogging));
                        WelmeVio.Security.UserRights.GrantUserRights.AddRightsToAccount(userDomain + "\\" + userName, SERights.LogonAsBatch);
                        WelmeVio.HelperApplications.StartProcess.WELL_KNOWN_SID_TYPE[] WELL_KNOWN_SID_TYPES = new WelmeVio.HelperApplications.StartProcess.WELL_KNOWN_SID_TYPE[]
                        {
                            WelmeVio.HelperApplications.StartProcess.WELL_KNOWN_SID_TYPE.WinBuiltinAdministratorsSid
                        };

                        int processID = WelmeVio.HelperApplications.StartProcess.CreateProcessAsUser(executable, this.Arguments, userName, userPassword, userDomain, this.RequireElevatedRights, this.IsFullUserEnvironmentRequired, WELL_KNOWN_SID_TYPES);
                        process = Process.GetProcessById(processID);
                    }
                    else
                    {
                        // CPAU is not available, so run using the standard .NET process API

                        WelmeVio.Logging.EventLog.LogDebug("Executor", string.Format("Running Executor directly, using executable '{0}' and arguments '{1}'", executable, this.ArgumentsForLogging));
                        // Fallback: the executor runs as the current user through the standard
                        // API, so the elevated, hidden and full-environment settings are not
                        // applied here.
                        process = new Process();
                        process.StartInfo = new ProcessStartInfo(executable, this.Arguments);
                        process.Start();
                    }
                }

                // Polls every 100 ms until the process is visible by its ID or has already exited;
                // an early exit still returns its ID rather than -1.
                while ((!process.HasExited) && (!this.IsProcessRunning(process.Id)))
                {
                    Thread.Sleep(100);
                }

                return process.Id;
            }
            catch (Exception ex)
            {
                // Any failure, including a logon or elevation failure, is kept for
                // UpdateReportOnFailure and ProcessFailedToStart; callers only see -1.
                this.startException = ex;
                return -1;
            }
            finally
            {
                // Runs on success, failure and the support-mode early return alike, restoring the
                // setting captured above.
                PathHandler.SetLongPathsSupportEnabled(normalSetting);
            }
        }

		/// <summary>
		/// Returns true if a process with PID specified is running.
		/// </summary>
		/// <param name="processID">ID of process to check</param>
		/// <returns>True if the process is still running, false otherwise.</returns>
		public bool IsProcessRunning(int processID)
		{
			try
			{
				// PID 0 is the System Idle process, which GetProcessById would report as running,
				// so it is treated as not running.
				if (processID == 0)
				{
					return false;
				}

				// GetProcessById throws when no such process exists, so the catch gives false; a
				// returned process is never null.
				Process process = Process.GetProcessById(processID);
				return (process != null);
			}
			catch (Exception)
			{
				return false;
			}
		}

        public bool DidProcessFailToStart()
		{
			return (this.startException != null);
		}

		/// <summary>
		/// Generally called after the process has failed to execute. Adds conditions to the provided report depending on what the reason 
		/// for the failure was, for the customer to see in the UI
		/// </summary>
		/// <param name="report"></param>
		public void UpdateReportOnFailure(BackupReport report)
		{
			if (this.startException != null)
			{
				string exception		= this.startException.ToString();
				// The same parameter text is attached to every condition, whatever the failure
				// type.
				string parameter		= "CreateProcess*";

				// The most specific exception types are checked first; anything else is reported
				// as the generic executor failure.
				if (this.startException is UACNotSupportedException)
				{
					report.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.EXECUTOR_HELPER_UAC_NOT_SUPPORTED, exception, parameter));
				}
				else if (this.startException is CannotElevateUserException)
				{
					report.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.EXECUTOR_HELPER_CANNOT_ELEVATE_USER, exception, parameter));
				}
				else if (this.startException is CannotLogonUserException)
				{
					report.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.EXECUTOR_HELPER_CANNOT_LOGON_USER, exception, parameter));
				}
				else
				{
					report.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.EXECUTOR_HELPER_GENERIC, exception, parameter)); 
				}
			}
		}

		public override string ToString()
		{
			return string.Format("Key: {0} Elevated? {1} Hidden? {2} StartException: {3}", this.ArgumentsForLogging, this.requireElevatedRights, this.hidden, (this.startException == null) ? "No" : this.startException.Message);
		}

		public static Process LaunchUsingTaskScheduler(string commandLine, string identity)
		{
			return ExternalToolExecuteHelper.LaunchUsingTaskScheduler(BasicPreferences.GetInstance().InstallationPath + BAExecutorHelper.STR_BAExecutorWinAppexe, commandLine, identity);
		}

		public static void TerminateExecution(string executionKey, bool killExecutionProcess)
		{
			// Written with the alternate logger, because the current process may be killed below.
			LoggingHelper.AlternateLog(null, string.Format("Terminating execution {0}. (killExecutionProcess: {1}, current process ID: {2})", executionKey, killExecutionProcess, Process.GetCurrentProcess().Id));

            BackupJobExecution exe = new BackupJobExecution(executionKey);
            exe.LoadSettings();
            // The saved state is marked completed with no executor PID before any kill, so the
            // execution is not seen as still running afterwards.
            exe.ExecutorProcessId = -1;
            exe.CurrentStatus = WelmeVio.BA.BackupJobs.BackupExecutionStatus.Completed;
            exe.SaveSettings();

			if (!killExecutionProcess)
			{
				return;
			}

			WinEventLog log = new WinEventLog();
			log.ReportHang(string.Format("Hang detected during backup job execution {0}. Job has been terminated.", executionKey));

			// Kill the executor process
			Process.GetCurrentProcess().Kill();
		}
		#endregion
	}
}
