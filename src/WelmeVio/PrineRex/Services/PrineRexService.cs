using System;
using System.Net;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using System.Threading;

using WelmeVio.BA.ServiceProcess;
using WelmeVio.Daemons;
using WelmeVio.Daemons.Settings;
using WelmeVio.Daemons.StandardLogging;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.ServiceProcess;
using WelmeVio.Settings;
using WelmeVio.Threading;

namespace WelmeVio.PrineRex.Services
{
    /// <summary>
    /// The background worker of the PrineRex service: it starts the daemons the other programs
    /// talk to (settings, standard logging and the BA daemon with its jobs and scheduler), offers
    /// them over the remoting channels, and ends the service when a daemon has died.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Instance)]
    public partial class PrineRexService : SettingsWorkerThread, ILoggable
    {
        /// <summary>
        /// Milliseconds to wait for each daemon to answer at startup, polled every 500 ms.
        /// </summary>
        [NonSetting] private static int ServiceStartTimeout = 30000;
        [NonSetting] private static PrineRexService StaticInstance = null;

        [NonSerialized]
        private StandardLoggingCommandDaemon standardLoggingCommandDaemon = null;

        [NonSerialized]
        private SettingsCommandDaemon settingsCommandDaemon = null;

        [NonSerialized]
        private IStoppableService stoppableService = null;

        /// <summary>
        /// Set when the worker ends the service itself because a daemon died, rather than being
        /// stopped from outside.
        /// </summary>
        [NonSetting]
        private bool internalShutDown = false;

        [LocalizedSetting]
        private static string lsErrorClosingServicePleaseRestart = "The 'PrineRex Service' is closing due to an internal error. Please try restarting the 'PrineRex Service' service, or contact support if this issue continues.";

        static PrineRexService()
        {
            StaticSettings.Load(typeof(PrineRexService));
        }

        private PrineRexService(IStoppableService stoppableService)
            : base("PrineRex Service Thread")
        {
            this.stoppableService = stoppableService;
        }

        public PrineRexService(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>Gets the current instance, or null if there is none.</summary>
        public static PrineRexService GetInstance()
        {
            return StaticInstance;
        }

        /// <summary>
        /// Creates and starts the one instance of the process; a later call returns the existing
        /// one. Kill ends it.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static PrineRexService CreateInstance(IStoppableService stoppableService)
        {
            if (StaticInstance == null)
            {
                StaticInstance = new PrineRexService(stoppableService);
                StaticInstance.Start();
            }
            return StaticInstance;
        }

        /// <summary>The Windows service name of this product's service.</summary>
        public string ServiceName
        {
            get
            {
                return ServiceEx.GetServiceName(Software.Software.Instance.IsKamino ? BAServiceType.PrineRexKamino : BAServiceType.PrineRex);
            }
        }

        /// <summary>True once the worker has ended the service because a daemon died.</summary>
        public bool InternalShutDown
        {
            get { return internalShutDown; }
        }

        public SettingsCommandDaemon SettingsCommandDaemon
        {
            get { return settingsCommandDaemon; }
        }

        /// <summary>
        /// Asks the job service to start the jobs whose time passed while the machine slept.
        /// </summary>
        public static void CheckForMissedJobs()
        {
            PrineRexService instance = StaticInstance;
            if (instance != null)
            {
                instance.CheckBADaemonForMissedJobs();
            }
        }

        // The BA daemon's part is in PrineRexService.BA.cs, which joins the build with 008's
        // BACommandDaemon; until then the service hosts the settings and logging daemons only.
        partial void StartBADaemon();
        partial void EndBADaemon();
        partial void CheckBADaemonForMissedJobs();

        protected override bool FinishAllRequestsBeforeEnd
        {
            get { return false; }
        }

        protected override int MainLoopWait
        {
            get { return 5000; }
        }

        protected override bool OnStart()
        {
            GCSettings.LatencyMode = GCLatencyMode.Batch;

            ExceptionCatchingProgram.DefaultPreInitialize();
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // if the host falls over, remoting errors go back to the callers as they are
            RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;

            WelmeVioDaemonRemotingConfiguration.SetupRemotingAsServer();

            settingsCommandDaemon = SettingsCommandDaemon.CreateInstanceAndStart();
            SettingsDaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(settingsCommandDaemon), false);
            standardLoggingCommandDaemon = StandardLoggingCommandDaemon.CreateInstanceAndStart();
            StandardLoggingDaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(standardLoggingCommandDaemon));

            WaitUntilAlive(() => SettingsDaemonProxy.Instance.CheckIsAlive());
            WaitUntilAlive(() => StandardLoggingDaemonProxy.GetInstance().CheckIsAlive());

            // the service is the one managing the configuration files
            SettingsBase.UseServer = true;
            StandardLoggingDaemonProxy.UseServer = true;

            BasicPreferences.GetInstance().LoadSettings();

            StartBADaemon();

            EventLog.LogEvent(EventLevel.Info, "PrineRex Server", "Run started");
            return true;
        }

        /// <summary>
        /// Waits until the daemon answers, or the start timeout has passed; a daemon that does
        /// not answer in time is left to the alive checks of the loop.
        /// </summary>
        private static void WaitUntilAlive(Func<bool> checkIsAlive)
        {
            int totalWait = ServiceStartTimeout;
            while (!checkIsAlive())
            {
                Thread.Sleep(500);

                totalWait -= 500;
                if (totalWait <= 0)
                    break;
            }
        }

        protected override void OnProcessLoop(out bool exitNow)
        {
            if (EndLoop)
            {
                exitNow = true;
                return;
            }

            exitNow = !AreDaemonsAlive();
            if (!exitNow)
            {
                CheckRequestQueue(out exitNow);
            }
            else
            {
                internalShutDown = true;
                LogError(ErrorLevel.Critical, LogCategory.ErrorInternalServiceIssue, lsErrorClosingServicePleaseRestart);
            }
        }

        private bool AreDaemonsAlive()
        {
            if (!settingsCommandDaemon.IsAlive)
            {
                EventLog.AlternateLog("PrineRexService", "The Settings Daemon has stopped.");
                return false;
            }
            if (!standardLoggingCommandDaemon.IsAlive)
            {
                EventLog.AlternateLog("PrineRexService", "The Logging Daemon has stopped.");
                return false;
            }
            return true;
        }

        protected override void ProcessRequest(object request)
        {
            ExceptionIfDisposed();
        }

        protected override void OnEnd()
        {
            EventLog.LogEvent(EventLevel.Info, "PrineRex Server", "Run completed");

            // the BA daemon may still call the others, so it ends first, settings last
            EndBADaemon();
            if (standardLoggingCommandDaemon != null)
                standardLoggingCommandDaemon.Kill();
            if (settingsCommandDaemon != null)
                settingsCommandDaemon.Kill();

            StaticInstance = null;

            // a worker that ended on its own takes the service with it
            if (internalShutDown && stoppableService != null)
                stoppableService.Stop();
        }

        protected override void Cleanup()
        {
            try
            {
                if (standardLoggingCommandDaemon != null)
                    standardLoggingCommandDaemon.Dispose();
                if (settingsCommandDaemon != null)
                    settingsCommandDaemon.Dispose();
            }
            finally
            {
                base.Cleanup();
            }
        }

        ILogCategory ILoggable.LogCategory
        {
            get { return LogCategory; }
        }

        public new WelmeVio.BA.ServicesLC LogCategory
        {
            get { return new WelmeVio.BA.ServicesLC(); }
        }
    }
}
