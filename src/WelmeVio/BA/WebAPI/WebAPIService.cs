/*
 * Hosts the OWIN Web API on a configured port and starts and stops the proxies and notification
 * handler that feed it. Start returns at once: a background task starts the web app, the proxies
 * and MapperHelper setup, kicks off the backup summary cache load, and only then stores the web
 * app handle, which IsStarted and Stop test. A one-slot semaphore taken without waiting keeps
 * Start and Stop bodies from overlapping; a call that finds it taken returns doing nothing. Errors
 * in the start task are logged rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Contexts;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Http;
using Microsoft.Owin.Hosting;

using WelmeVio.Logging;
using WelmeVio.Config;

using WelmeVio.BA.Restore.Reporting;
using WelmeVio.BA.Poller;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Configuration;
using WelmeVio.BA.WebAPI.SignalR;
using WelmeVio.BA.CloudCity;
using WelmeVio.BA.BackupEngines.WinImage;

using WelmeVio.BA.IO;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Preferences;
using WelmeVio.Traverser;

namespace WelmeVio.BA.WebAPI
{
    [Synchronization]
    public class WebAPIService: IStartStoppableService, ILogCategory
    {
        private static WebAPIService _instance;
        private const UInt16 DefaultPort = 9999;
        private UInt16 _port;
        private IDisposable _webApplication;
        private static SemaphoreSlim _webApplicationSemaphore;

        static WebAPIService()
        {
            _webApplicationSemaphore = new SemaphoreSlim(1, 1);
            // The WebApiPort setting defaults to 9999; Convert.ToUInt16 throws OverflowException
            // for values outside 0 to 65535, such as 70000 or -1, so such a value fails type
            // initialization.
            _instance = new WebAPIService(Convert.ToUInt16(ConfigHelper.GetPropertyAsInt("", "WebApiPort", DefaultPort)));
        }

        public WebAPIService()
            :this(DefaultPort)
        {

        }

        public WebAPIService(UInt16 port)
        {
            _port = port;
        }

        public static WebAPIService Instance
        {
            get
            {
                return
                    _instance;
                    ;
            }
        }

        public int Port
        {
            get
            {
                return
                    _port;
            }
        }

        public void Start()
        {
            if (IsStarted)
            {
                return;
            }

            // The semaphore is held only while the task is created and scheduled; IsStarted turns
            // true later, when the task stores the web app.
            if (_webApplicationSemaphore.Wait(0))
            {
                try
                {
                    if (IsStarted)
                    {
                        return;
                    }

                    // run on background thread otherwise config predicate is not called
                    var start = new Task(() =>
                        {
                            var options = new StartOptions();
                            const string serviceUrl = "http://{0}:{1}";
                            options.Urls.Add(string.Format(serviceUrl, System.Environment.MachineName, Port));  // NOTE: we must listen on a non-loopback interface for the CLI app to be able to connect to us.
                            options.Urls.Add(string.Format(serviceUrl, "localhost", Port));

                            // Format "N" gives 32 hex digits without hyphens, so each start writes
                            // a new trace file under the expanded %Temp% folder.
                            var logFile = $"%Temp%\\Owin_{Guid.NewGuid().ToString("N")}.log";
                            logFile = Environment.ExpandEnvironmentVariables(logFile);
                            options.Settings["traceoutput"] = logFile;
                            LoggingHelper.AlternateLog(this, $"OWIN trace output redirected to '{logFile}'");


                            // The proxies start only after the web app is up; RestoreReportsProxy
                            // is only initialized here, and Stop has no matching call for it.
                            var webApplication = WebApp.Start<OwinConfig>(options);

                            ActivityMonitorProxy.Instance.Start();
                            RestoreReportsProxy.Instance.Init();
                            JobDetailsProxy.Instance.Start();
                            JobActivityProxy.Instance.Start();
                            BackupsForRecoveryProxy.Instance.Start();
                            RestoreReportMonitorProxy.Instance.Start();
                            RecoverAssistMonitorProxy.Instance.Start();
                            CryptoSafeGuardNotificationsProxy.Instance.Start();
                            ContactSupportProxy.Instance.Start();
                            LicensingNotificationsProxy.Instance.Start();

                            NotificationHandler.Instance.Start();
                            var driveInfoReader = new BareMetalVolumesInfoReader(WelmeVio.BA.IO.RecoveryType.BareMetalVolumesInfo.Instance);

                            LoggingHelper.LogDebug(this, $"Running on port {Port}.");

                            // MapperHelper.Setup runs on this task and requests a
                            // WaitForRefreshToComplete refresh of the history cache, so the handle
                            // below is stored only after warm-up finishes.
                            MapperHelper.Setup();
                            InitializeCaches();

                            // Assigned after everything else, so a failure earlier in the task
                            // leaves IsStarted false and Stop a no-op.
                            _webApplication = webApplication;

                            Diagnostics.MemoryDumpRequestor.Instance.Start();
                            LoggingHelper.LogDebug(this, $"MemoryDumpRequestor is running. To create a memory dump use SysInternals' procdump tool:");
                            LoggingHelper.LogDebug(this, $"procdump.exe -ma -n 1 -e 1 -f CreateDump -w {Process.GetCurrentProcess().ProcessName} C:\\Temp\\");
                        });

                    // OnlyOnFaulted: the continuation runs just when the task throws, and logs its
                    // AggregateException.
                    start.ContinueWith(t => LoggingHelper.LogError(this, "Error while starting the Web API service", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                    start.Start();
                }
                finally
                {
                    _webApplicationSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Runs only when started and the semaphore is free at that moment; the notification
        /// handler stops before the proxies, then the web app is disposed and cleared so a later
        /// Start can run again.
        /// </summary>
        public void Stop()
        {
            if ((_webApplication != null) && _webApplicationSemaphore.Wait(0))
            {
                try
                {
                    NotificationHandler.Instance.Stop();
                    ActivityMonitorProxy.Instance.Stop();
                    JobDetailsProxy.Instance.Stop();
                    JobActivityProxy.Instance.Stop();
                    BackupsForRecoveryProxy.Instance.Stop();
                    RestoreReportMonitorProxy.Instance.Stop();
                    RecoverAssistMonitorProxy.Instance.Stop();
                    CryptoSafeGuardNotificationsProxy.Instance.Stop();
                    ContactSupportProxy.Instance.Stop();
                    LicensingNotificationsProxy.Instance.Stop();

                    if (_webApplication != null)
                    {
                        _webApplication.Dispose();
                        _webApplication = null;
                    }
                }
                finally
                {
                    _webApplicationSemaphore.Release();
                }
            }
        }

        public string Category
        {
            get
            {
                return "WebAPIService";
            }
        }

        private bool IsStarted
        {
            get
            {
                return _webApplication != null;
            }
        }

        /// <summary>
        /// Fire-and-forget: the load runs on the thread pool and Start does not wait for it.
        /// </summary>
        private void InitializeCaches()
        {
            Task.Run(new Action(() => 
            {
                InitializeBackupSummaryCache();
            }));
        }

        /// <summary>
        /// Loads the local backup summaries and then those under the added catalogues path from
        /// BasicPreferences, logging each count; any exception is logged and swallowed so a cache
        /// failure does not stop the service.
        /// </summary>
        private void InitializeBackupSummaryCache()
        {
            LoggingHelper.LogDebug(this, "Begin");
            try
            {
                // NOTE: Implicitly loads from LocalRepositories 
                var localSummariesCount = BackupSummaryCache.LocalCataloguesCache.BackupSummaries.Count();
                LoggingHelper.LogDebug(this, $"Loaded {localSummariesCount} local Backup Summaries.");

                var addedSources = BackupSummaryCache.GetCacheForDirectory(Path.FromString(BasicPreferences.GetInstance().AddedCataloguesPath), false);
                LoggingHelper.LogDebug(this, $"Loaded {addedSources.BackupSummaries.Count()} added Backup Summaries.");
            }
            catch (Exception e)
            {
                LoggingHelper.LogError(this, "Error while initializing BackupSummaryCache", e);
            }
            LoggingHelper.LogDebug(this, "End");
        }
    }
}
