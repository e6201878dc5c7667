/*
 * A singleton command daemon that, on every pass of its queue loop, checks a set of periodic job
 * service commands, queues each one whose interval has elapsed, and drains the queue. The file
 * also holds the base command types, whose default daemon is that singleton, and a remoting
 * invoker that hands incoming commands to the same singleton. Notification commands run their work
 * on a background worker and requeue themselves on failure.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;

using WelmeVio.Settings;
using WelmeVio.Daemons;
using WelmeVio.Activities;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.Logging;
using WelmeVio.Globalization;
using WelmeVio.Security.UserRights;
using WelmeVio.Win32;
using System.Security.Principal;
using WelmeVio.Config;
using WelmeVio.HelperApplications;
using WelmeVio.Net;
using WelmeVio.Licensing;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.SupportedApplications;
using WelmeVio.BA.Notifications;
using WelmeVio.BA.IO;
using WelmeVio.BA.Restore;
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.Ransomware.Common;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.Licensing.MOP;
using WelmeVio.BA.GlobalSelections.NetSend;
using WelmeVio.BA.GlobalSelections.Printer;
using WelmeVio.BA.GlobalSelections.Email;
using WelmeVio.BA.SupportedApplications.CentralMonitoring;
using WelmeVio.DependencyInjection;
using Ninject;



namespace WelmeVio.BA.Daemons.Core
{
	[Serializable]
    public class BACommandDaemon : CommandDaemon
    {
        /// <summary>
        /// NoRegularCommands stops ProcessQueue from queuing any periodic command, so only requests
        /// submitted from outside are processed.
        /// </summary>
        public enum RunMode
        {
            Normal,
            NoRegularCommands
        }



        /// <summary>
        /// Set once by CreateInstanceAndStart and cleared by Kill. Until it is set, and after it is
        /// cleared, GetInstance and every DefaultDaemon getter return null.
        /// </summary>
        private static BACommandDaemon StaticInstance = null;
        private IJobService jobService;
        private ActivityService activityService;
        private NotificationService notificationService;
        private BackupHistory backupHistory;
        private readonly IMSPManager mspManager;
        private readonly IMopManager mopManager;
        private RunMode runMode;

        public IJobService JobService
        {
            get { return jobService; }
        }

        public ActivityService ActivityService
        {
            get { return activityService; }
        }

        public NotificationService NotificationService
        {
            get { return notificationService; }
        }

        public BackupHistory BackupHistory
        {
            get { return backupHistory; }
        }

        public IMSPManager MSPManager
        {
            get { return mspManager; }
        }

        public IMopManager MopManager
        {
            get { return mopManager; }
        }

        #region Timing mechanism

        private DateTime CheckCommandLastCalledTime = DateTime.MinValue;
        /// <summary>
        /// Each field holds the time its periodic command was last queued. Starting at MinValue
        /// makes every command due on the first ProcessQueue pass.
        /// </summary>
        private DateTime checkJobExecutionsLastRun = DateTime.MinValue;
        private DateTime checkJobNotificationsLastRun = DateTime.MinValue;
        private DateTime checkRunningExecutionsLastRun = DateTime.MinValue;
        private DateTime checkLicensingLastRun = DateTime.MinValue;
        private DateTime cleanupHistoryLastRun = DateTime.MinValue;
        private DateTime checkNextBackupTaskForSBSLastRun = DateTime.MinValue;

        /// <summary>
        /// Defaults to 1440 minutes. The constructor passes this value to the
        /// CleanupHistoryCheckPeriodMinutes config lookup as its default.
        /// </summary>
        private int cleanupHistoryCheckPeriodMinutes = 1440; // once a day

        private TimeSpan CleanupHistoryCheckPeriodMinutes
        {
            get
            {
                return TimeSpan.FromMinutes(cleanupHistoryCheckPeriodMinutes);
            }
        }

        #endregion



        /// <summary>
        /// Takes the shared job, activity, notification and history instances. It then wires one
        /// activation process to both the MSP manager, as its MSPProxy and owner, and the MOP
        /// manager, as its MBCProxy. Both casts throw InvalidCastException if the bound
        /// implementations do not implement those proxy interfaces.
        /// </summary>
        private BACommandDaemon(RunMode runMode)
            : base("BA Command Daemon")
        {
            this.runMode = runMode;

            jobService = WelmeVio.BA.BackupJobs.JobService.Instance;
            activityService = ActivityService.GetInstance();
            notificationService = NotificationService.GetInstance();
            backupHistory = BackupHistory.GetInstance();

            var msp = NinjectKernel.Instance.Get<IMSPManagerApi>();
            var apa = new WelmeVio.Licensing.ActivationProcess(BALicenseManager.CurrentBAProductSuite);
            apa.MSPProxy = (WelmeVio.MSPProxy.IMSPProxy)msp;
            msp.ActivationProcess = apa;
            mspManager = msp;

            mopManager = NinjectKernel.Instance.Get<IMopManagerApi>();
            apa.MBCProxy = (WelmeVio.MSPProxy.IMBCProxy)mopManager;

            cleanupHistoryCheckPeriodMinutes = ConfigHelper.Default.GetPropertyAsInt("", "CleanupHistoryCheckPeriodMinutes", cleanupHistoryCheckPeriodMinutes);
        }

        public static BACommandDaemon CreateInstanceAndStart()
        {
            return CreateInstanceAndStart(RunMode.Normal);
        }

        /// <summary>
        /// The Synchronized attribute on a static method locks on the type, so concurrent first
        /// calls create and start only one daemon. Later calls return the existing daemon and
        /// ignore runMode.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static BACommandDaemon CreateInstanceAndStart(RunMode runMode)
        {
            if (StaticInstance == null)
            {
                StaticInstance = new BACommandDaemon(runMode);
                StaticInstance.Start();
            }

            return StaticInstance;
        }

        public static BACommandDaemon GetInstance()
        {
            return StaticInstance;
        }



        /// <summary>
        /// Returns true and queues the command when at least delay has passed since lastRuntime.
        /// The time is stamped when the command is queued, not when it finishes. For example, with
        /// a 5 s delay and a last run at 10:00:00, a check at 10:00:04 returns false and one at
        /// 10:00:05 returns true.
        /// </summary>
        private bool CheckRegularJobServiceCommand(string commandName, TimeSpan delay, ref DateTime lastRuntime, params CommandParameter[] parameters)
        {
            if (DateTimeEx.SafeSubtractFromNow(delay) >= lastRuntime)
            {
                lastRuntime = DateTimeEx.Now;

                ProcessRequest(new Parameterized_JobServiceCommand(commandName, parameters));

                return true;
            }
            return false;
        }


        /// <summary>
        /// Each due command is followed at once by a base.ProcessQueue call, so it is processed
        /// before the next one is checked. A request to exit returns immediately and skips the
        /// remaining checks.
        /// </summary>
        protected override void ProcessQueue(out bool exitNow)
        {
            if (runMode != RunMode.NoRegularCommands)
            {
                if (CheckRegularJobServiceCommand("CheckJobExecutions", TimeSpan.FromSeconds(5), ref checkJobExecutionsLastRun))
                {
                    base.ProcessQueue(out exitNow);
                    if (exitNow) { return; }
                }

                if (CheckRegularJobServiceCommand("CheckJobNotifications", TimeSpan.FromSeconds(20), ref checkJobNotificationsLastRun))
                {
                    base.ProcessQueue(out exitNow);
                    if (exitNow) { return; }
                }

                if (CheckRegularJobServiceCommand("CheckRunningExecutions", TimeSpan.FromSeconds(5), ref checkRunningExecutionsLastRun))
                {
                    base.ProcessQueue(out exitNow);
                    if (exitNow) { return; }
                }

                if (CheckRegularJobServiceCommand("CheckLicensing", TimeSpan.FromHours(1), ref checkLicensingLastRun))
                {
                    base.ProcessQueue(out exitNow);
                    if (exitNow) { return; }
                }

                if (CheckRegularJobServiceCommand("CleanupHistory", CleanupHistoryCheckPeriodMinutes, ref cleanupHistoryLastRun))
                {
                    base.ProcessQueue(out exitNow);
                    if (exitNow) { return; }
                }

                // No drain follows this check; the final base.ProcessQueue call handles this
                // command along with any other requests.
                CheckRegularJobServiceCommand("CheckNextBackupTaskForSBS", TimeSpan.FromMinutes(1), ref checkNextBackupTaskForSBSLastRun);
            }

            base.ProcessQueue(out exitNow);
        }

        public override void Kill()
        {
            // call base ...
            base.Kill();

            // kill static instance ... (only when it is this one: a daemon killed earlier and
            // finalized later must not take a newer daemon's place away)
            if (StaticInstance == this)
                StaticInstance = null;
        }
    }


    /// <summary>
    /// The base for commands that run on the BA daemon. Its DefaultDaemon is null until
    /// CreateInstanceAndStart has run.
    /// </summary>
    [Serializable]
    public abstract class BADaemonCommand : DaemonCommand
    {
        public BADaemonCommand()
            : base()
        { }

        protected override CommandDaemon DefaultDaemon
        {
            get
            {
                return BACommandDaemon.GetInstance();
            }
        }

        /// <summary>
        /// Builds a default-constructed command, sends it through the proxy and returns the copy
        /// that comes back. Exceptions propagate, and a null result must be handled by the caller,
        /// as GetQueueLength does.
        /// </summary>
        protected static TCommand Run<TCommand>()
            where TCommand : BADaemonCommand, new()
        {
            TCommand command = new TCommand();

            TCommand result = FlexibleBADaemonProxy.Instance.Invoke(command);

            // No exception handling, this way it's obvious
            // the caller had better handle that

            return result;
        }
    }


    [Serializable]
    public class BADaemonConnectionErrorEventArgs : EventArgs
    {
        public BADaemonConnectionErrorEventArgs()
            : base()
        { }
    }


    [Serializable]
    public class BADaemonCommandInvoker : RemoteCommandInvoker
    {
        public BADaemonCommandInvoker(IRemoteConnectionSpecification connection)
            : base(connection, GetDaemonRemotableCommandInvoker)
        { }

        /// <summary>
        /// The base class calls this factory to get a remote BADaemonInvoker for the connection.
        /// </summary>
        protected static IRemotableCommandInvoker GetDaemonRemotableCommandInvoker(IRemoteConnectionSpecification connection)
        {
            return BADaemonInvoker.CreateInstance(connection);
        }
    }


    [Serializable]
    public class BADaemonInvoker : DaemonRemotableCommandInvoker
    {
        [StaticSetting]
        public static string ServiceUri;

        /// <summary>
        /// The default URI is assigned before StaticSettings.Load, so a value loaded from settings
        /// replaces it.
        /// </summary>
        static BADaemonInvoker()
        {
            ServiceUri = "badaemoninvoker";
            StaticSettings.Load(typeof(BADaemonInvoker));
        }

        public static void RegisterRemotingService()
        {
            // SingleCall creates a new object for each call, so the invoker keeps no state between
            // calls and always reaches the daemon through the static singleton.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(BADaemonInvoker), ServiceUri, WellKnownObjectMode.SingleCall);
        }

        public static void RegisterRemotingClient(string baseUrl)
        {
            // Skips registration when a client mapping already exists, so repeated calls keep the
            // first base URL.
            if (RemotingConfiguration.IsWellKnownClientType(typeof(BADaemonInvoker)) == null)
            {
                RemotingConfiguration.RegisterWellKnownClientType(typeof(BADaemonInvoker), baseUrl + ServiceUri);
            }
        }

        public static BADaemonInvoker CreateInstance(IRemoteConnectionSpecification connection)
        {
            return (BADaemonInvoker)connection.CreateRemoteInstance(typeof(BADaemonInvoker), ServiceUri);
        }

        #region IRemote_CommandDaemonInvoker Members

        public override CommandDaemon CommandDaemon
        {
            get 
            { 
                return BACommandDaemon.GetInstance();
            }
        }

        #endregion
    }


    /// <summary>
    /// Execute returns as soon as the background worker is started, and DoExecute runs on that
    /// worker. The retries field is serialized with the command. Failures 1 to 4 requeue the
    /// command on its daemon, and the fifth failure throws.
    /// </summary>
    [Serializable]
    public abstract class Base_NotificationServiceCommand : BADaemonCommand, System.ComponentModel.ISynchronizeInvoke
    {
        static Base_NotificationServiceCommand()
        {
            StaticSettings.Load(typeof(Base_NotificationServiceCommand));
        }

        public Base_NotificationServiceCommand()
            : base()
        { }

        /// <summary>
        /// Not serialized, so it is resolved again from the executing daemon on first use. The cast
        /// throws if that daemon is not a BACommandDaemon.
        /// </summary>
        [NonSerialized]
        protected NotificationService notificationService;
        public NotificationService NotificationService
        {
            get
            {
                if (notificationService == null)
                {
                    notificationService = ((BACommandDaemon)this.CommandDaemon).NotificationService;
                }
                return notificationService;
            }
        }

        private int retries = 0;

        protected override void Execute()
        {
            IDesign.Threading.BackgroundWorker bgw = new IDesign.Threading.BackgroundWorker();

            bgw.DoWork += new IDesign.Threading.DoWorkEventHandler(DoExecute);
            bgw.RunWorkerCompleted += new IDesign.Threading.RunWorkerCompletedEventHandler(DoExecuteCompleted);

            bgw.RunWorkerAsync();
        }

        protected abstract void DoExecute(object sender, IDesign.Threading.DoWorkEventArgs args);

        protected virtual void DoExecuteCompleted(object sender, IDesign.Threading.RunWorkerCompletedEventArgs e) 
        {
            if (e.Error != null)
            {
                EventLog.LogUnhandledException("Server", GetType().Name, e.Error);

                retries++;
                if (retries < 5)
                {
                    CommandDaemon.Request(this);
                }
                else
                {
                    throw new System.Exception("DoExecuteCompleted", e.Error);
                }
            }
        }

        #region ISynchronizeInvoke Members

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public object EndInvoke(IAsyncResult result)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public object Invoke(Delegate method, object[] args)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public bool InvokeRequired
        {
            get { return false; }
        }

        #endregion
    }


    [Serializable]
    public class ContentUpdatedEventArgs
    {
        /// <summary>
        /// Keeps the caller's list reference, not a copy.
        /// </summary>
        private DateTime timeStamp;
        private ArrayList content;

        public ArrayList Content
        {
            get { return content; }
        }

        public DateTime TimeStamp
        {
            get { return timeStamp; }
        }

        public ContentUpdatedEventArgs(ArrayList content, DateTime timeStamp)
        {
            this.content = content;
            this.timeStamp = timeStamp;
        }
    }

    /// <summary>
    /// Carries a service command name and its parameters, and defaults to the BA daemon.
    /// </summary>
    [Serializable]
    public abstract class ParameterizedBADaemonCommand : ParameterizedDaemonCommand
    {
        public ParameterizedBADaemonCommand(string serviceCommandName, params CommandParameter[] parameters)
            : base(serviceCommandName, parameters)
        { }

        protected override CommandDaemon DefaultDaemon
        {
            get
            {
                return BACommandDaemon.GetInstance();
            }
        }
    }


    [Serializable]
    public class Parameterized_JobServiceCommand : ParameterizedBADaemonCommand
    {
        public Parameterized_JobServiceCommand(string serviceCommandName, params CommandParameter[] parameters)
            : base(serviceCommandName, parameters)
        { }

        public override object GetService()
        {
            // Outside a BACommandDaemon it falls back to the global JobService.Instance. The
            // daemon's own JobService was also taken from that singleton when the daemon was
            // built.
            return !(CommandDaemon is BACommandDaemon) ? (object)(JobService.Instance) : (object)(((BACommandDaemon)CommandDaemon).JobService);
        }
    }

}
