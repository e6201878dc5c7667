namespace WelmeVio.WebServices
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Runtime.Remoting.Contexts;
    using System.Runtime.Serialization;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;

    using WelmeVio.Functional;
    using WelmeVio.Logging;
    using WelmeVio.Preferences;
    using WelmeVio.Settings;

    using HttpListenerBase = ServiceStack.WebHost.Endpoints.Support.HttpListenerBase;

    #endregion

    /// <summary>
    /// Base class for web services
    /// </summary>
    [Serializable]
    [Synchronization]
    [WelmeVio.Settings.ClassSetting(ClassSectionType.Registry)]
    public abstract class WebServiceBase : SettingsBase
    {
        [EncryptedSetting]
        private string username;

        [EncryptedHiddenSetting]
        private string password = string.Empty;

        [Setting]
        private bool useHttps;

        [Setting]
        private string hostnameInCertificate = string.Empty;

        [Setting]
        private string sslCertThumbprint = string.Empty;

        [Setting]
        private bool openPortsInWindowsFirewall;

        [Setting]
        private int internalHttpPort;

        [Setting]
        private bool isSiteController;

        [Setting]
        private TimeSpan sessionExpiryTimeSpan = TimeSpan.FromDays(1.0);

        [NonSetting]
        [NonSerialized]
        protected Maybe<TcpTunnelListener> tunnelListener;

        [NonSetting]
        protected static WebServiceBase StaticInstance;

        [NonSetting]
        [NonSerialized]
        private AppHostBase appHost;

        [NonSetting]
        [NonSerialized]
        private string userAgent;

        [NonSetting]
        [NonSerialized]
        private EventWaitHandle initialisedWait = new ManualResetEvent(false);

        [NonSetting]
        [NonSerialized]
        private AlternateLog requestLog;

        [NonSetting]
        [NonSerialized]
        public static string XSessionControlHeaderName = "X-BA-Session-Control";

        [NonSetting]
        [NonSerialized]
        public static string XSessionControlOn = "allow";

        [NonSetting]
        [NonSerialized]
        public static string XSessionControlOff = "no-session";

        #region Properties

        /// <summary>
        /// Webservice user
        /// </summary>
        public abstract string Username { get; set; }

        /// <summary>
        /// Web service password
        /// </summary>
        public abstract string Password { get; set; }

        /// <summary>
        /// Webservice email
        /// </summary>
        public abstract string Email { get; set; }

        /// <summary>
        /// Hostname for this web service
        /// </summary>
        public abstract string Hostname { get; set; }

        /// <summary>
        /// Port on which the BA.NET Terminal Server listens for incomming requests
        /// </summary>
        public abstract int Port { get; set; }

        /// <summary>
        /// Creates the AppHost used by this web service.
        /// </summary>
        /// <returns>the AppHost</returns>
        protected abstract AppHostBase CreateAppHost();

        /// <summary>
        /// Sets up the administrator account.
        /// </summary>
        /// <param name="username">administrator user</param>
        /// <param name="password">administrator password</param>
        public abstract void SetupAdminAccount(string username, string password);

        /// <summary>
        /// Whether the web service has been configured.
        /// </summary>
        public abstract bool IsConfigured { get; }

        /// <summary>
        /// Name of the generated language script file.
        /// </summary>
        /// <returns>file name</returns>
        protected abstract string GetLangJsName();

        /// <summary>
        /// Folder in which the language script file is generated.
        /// </summary>
        /// <returns>folder</returns>
        protected abstract string GetLibFolder();

        /// <summary>
        /// Name of the request log.
        /// </summary>
        protected abstract string LogName { get; }

        /// <summary>
        /// If https is set when connecting to the web service.
        /// </summary>
        public bool UseHttps
        {
            get
            {
                return this.useHttps;
            }
            set
            {
                this.useHttps = value;
            }
        }

        /// <summary>
        /// Hostname that the ssl certificate will use
        /// </summary>
        public string HostnameInCertificate
        {
            get
            {
                return this.hostnameInCertificate;
            }
            set
            {
                this.hostnameInCertificate = value;
            }
        }

        /// <summary>
        /// Thumbprint to use for the SSL certificate.
        /// </summary>
        public string SslCertThumbprint
        {
            get
            {
                return this.sslCertThumbprint;
            }
            set
            {
                this.sslCertThumbprint = value;
            }
        }

        /// <summary>
        /// How long sessions will last after last action
        /// </summary>
        public TimeSpan SessionExpiryTimeSpan
        {
            get
            {
                return this.sessionExpiryTimeSpan;
            }
            set
            {
                this.sessionExpiryTimeSpan = value;
            }
        }

        /// <summary>
        /// If BA.NET should open any ports for the web service in the Windows firewall.
        /// </summary>
        public bool OpenPortsInWindowsFirewall
        {
            get
            {
                return this.openPortsInWindowsFirewall;
            }
            set
            {
                this.openPortsInWindowsFirewall = value;
            }
        }

        /// <summary>
        /// Internally used, prot used by the web service. Only to be used if the service is not behind a
        /// proxy, such as when the service is standalone.
        /// </summary>
        public int InternalHttpPort
        {
            get
            {
                return this.internalHttpPort;
            }
            set
            {
                this.internalHttpPort = value;
            }
        }

        /// <summary>
        /// Legacy password field, unencrypted
        /// </summary>
        protected string UsernameLegacy { get { return this.username; } }

        /// <summary>
        /// Legacy password field, unencrypted
        /// </summary>
        protected string PasswordLegacy { get { return this.password; } }

        /// <summary>
        /// The internal interface where the webservice will bind. Defaults to
        /// the loopback address meaning only connections from the same computer will be
        /// accepted. Subclasses where this makes sense should probably override to Any.
        /// </summary>
        protected virtual IPAddress InternalInterface { get { return IPAddress.Loopback; } }

        #endregion Properties

        /// <summary>
        /// Blocks until the AppHost is initialised (so if required some settings are
        /// set to default). This will include starting listening for connections.
        /// </summary>
        public void WaitForInitialisation()
        {
            this.initialisedWait.WaitOne();
        }

        /// <summary>
        /// Starts the internal AppHost
        /// </summary>
        private void StartAppHost()
        {
            // Choose the interface
            Random r = new Random();

            // Set the internal port first
            if (this.InternalHttpPort == 0)
            {
                // A zero port means none has been chosen yet, so a random one is drawn from 49152
                // to 65534; Random.Next excludes the upper bound, so 65535 is never picked.
                this.InternalHttpPort = r.Next(49152, 65535);
            }

            // The retry deadline is measured from here, so the time spent in each failed Start
            // call counts against the one minute.
            DateTime startTime = DateTimeEx.UtcNow;

            // Try a few different internal ports if needed, keep going until 1 minute timeout.
            do
            {
                string hostName;
                // IPAddress.Any becomes the HttpListener wildcard "*", which makes the prefix
                // match every local address.
                if (this.InternalInterface == IPAddress.Any)
                {
                    hostName = "*";
                }
                else if (this.InternalInterface.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                {
                    hostName = string.Format("[{0}]", this.InternalInterface.ToString());
                }
                else
                {
                    hostName = this.InternalInterface.ToString();
                }

                string installPath = string.Format(
                    "http://{0}:{1}/",
                    hostName,
                    this.InternalHttpPort);

                EventLog.LogDebug("Web Service", "AppHost Starting", "Will listen on " + installPath);

                // Settings are saved only after a successful start, so the port that actually
                // bound is the one persisted and reused on the next start.
                try
                {
                    ((HttpListenerBase)this.appHost).Start(installPath);

                    EventLog.LogDebug("Web Service", "AppHost Started", "Listening on " + installPath);

                    // We successfully started, so we should save settings.
                    this.Save();

                    // Don't need to try further ports
                    return;
                }
                catch (HttpListenerException ex)
                {
                    // The logged port is the one that failed; the next line replaces it before the
                    // loop tries again.
                    EventLog.LogError(
                        ErrorLevel.Critical,
                        "Web Service",
                        ex.ErrorCode.ToString(),
                        "AppHost Starting",
                        ex,
                        string.Format("Failed to start on port {0}.", this.InternalHttpPort));

                    // Try another port
                    this.InternalHttpPort = r.Next(49152, 65535);
                }
            }      // keep on trying, until we've spent more than a minute trying...
            while (DateTimeEx.UtcNow - startTime < TimeSpan.FromMinutes(1));

            // We didn't succeed
            throw new ApplicationException("Could not start AppHost after trying for 1 minute");
        }

        /// <summary>
        /// True here; when true, Start writes the WebUI.bat launcher file.
        /// </summary>
        public virtual bool IsStandalone
        {
            get
            {
                return true;
            }
        }

        public Maybe<X509Certificate2> Certificate
        {
            get
            {
                // Empty when there is no tunnel listener or when the listener holds no
                // certificate.
                return this.tunnelListener.SelectMany(
                    tl => tl.Certificate,
                    (tl, cert) => cert);
            }
        }

        /// <summary>
        /// Lock object used for asynchronous saves
        /// </summary>
        [NonSerialized]
        [NonSetting]
        private object asyncSaveObj = new object();

        /// <summary>
        /// The last time something was saved - used to throttle saves to avoid a lot of saving all at once.
        /// </summary>
        [NonSerialized]
        [NonSetting]
        private DateTime lastSaveTime = DateTimeEx.Now;

        /// <summary>
        /// If there is a save to be done, make sure it happens at least this frequently.
        /// </summary>
        [NonSerialized]
        [NonSetting]
        private static readonly TimeSpan asyncSaveInterval = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Set while a save put off until the interval has passed waits to run.
        /// </summary>
        [NonSerialized]
        [NonSetting]
        private bool asyncSavePending;

        /// <summary>
        /// Vestigial object used to help lock this object
        /// </summary>
        private object wsSync = new object();

        /// <summary>
        /// Used by legacy web service logging
        /// </summary>
        [NonSerialized]
        [NonSetting]
        private readonly DateTime serviceCreateTime = DateTimeEx.UtcNow;

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        public WebServiceBase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.requestLog = new AlternateLog(this.LogName);
        }

        /// <summary>
        /// Set the static instance.
        /// </summary>
        /// <param name="webService">New web service to be the static instance.</param>
        protected static void SetStaticInstance(WebServiceBase webService)
        {
            WebServiceBase.StaticInstance = webService;
        }

        /// <summary>
        /// Returns the static instance
        /// </summary>
        public static WebServiceBase Instance
        {
            get
            {
                return StaticInstance;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        protected WebServiceBase()
            : base()
        {
            // LogName is an abstract member called from the base constructor, so a subclass
            // override runs before the subclass's own constructor body and must not depend on
            // fields that body sets.
            this.requestLog = new AlternateLog(this.LogName);
        }

        /// <summary>
        /// Settings should be saved.
        /// </summary>
        public void SaveAsync(bool force)
        {
            // The task runs in the background and its exceptions are ignored, so a failed save
            // here is never reported to the caller.
            Functional.Async.Async.IgnoreExceptions(Task.Factory.StartNew(
                () =>
                {
                    // Doing a forced save
                    if (force)
                    {
                        lock (this.asyncSaveObj)
                        {
                            this.Save();
                        }
                    }

                    // Else we only save if we can get the lock, at once if it's been too long since the last save time, else later
                    else
                    {
                        // A non-forced save is skipped when another save holds the lock, and put
                        // off until five minutes after the last save when that was five minutes
                        // or less ago (once for all calls meanwhile), which throttles bursts of
                        // saves to at most one per interval.
                        if (Monitor.TryEnter(this.asyncSaveObj))
                        {
                            try
                            {
                                TimeSpan sinceLastSave = DateTimeEx.Now - this.lastSaveTime;
                                if (sinceLastSave > WebServiceBase.asyncSaveInterval)
                                {
                                    this.Save();
                                }
                                else if (!this.asyncSavePending)
                                {
                                    this.asyncSavePending = true;
                                    Task.Delay(WebServiceBase.asyncSaveInterval - sinceLastSave).ContinueWith(t =>
                                    {
                                        this.asyncSavePending = false;
                                        this.SaveAsync(true);
                                    });
                                }
                            }
                            finally
                            {
                                Monitor.Exit(this.asyncSaveObj);
                            }
                        }
                    }
                }));
        }

        /// <summary>
        /// Save this Settings
        /// </summary>
        public virtual void Save()
        {
            // The wsSync lock serialises Save with itself and with the async path, because
            // SaveAsync calls Save while holding asyncSaveObj.
            lock (this.wsSync)
            {
                this.SaveSettings();
                // Recorded after SaveSettings returns, so a save that throws leaves the throttle
                // time unchanged.
                this.lastSaveTime = DateTimeEx.Now;
            }
        }

        /// <summary>
        /// Returns the URL for the web service endpoint.
        /// </summary>
        public string URL
        {
            get
            {
                string displayHostname = "";

                // Before configuration the URL always points at localhost.
                if (this.IsConfigured)
                {
                    // Attempt to use the Hostname, otherwise fall back to the local hostname
                    displayHostname = this.UseHttps && !string.IsNullOrWhiteSpace(this.HostnameInCertificate)
                        ? this.HostnameInCertificate
                        : string.IsNullOrWhiteSpace(this.Hostname)
                        ? Dns.GetHostName().Split('.')[0]
                        : this.Hostname;
                }
                else
                {
                    displayHostname = "localhost";
                }

                // NOTE: We have to connect to the public port here as we will be the outer reverse proxy.
                return string.Format(
                    "{0}{1}:{2}/",
                    this.UseHttps ? "https://" : "http://",
                    displayHostname,
                    this.Port);
            }
        }

        /// <summary>
        /// Returns the LangEnum Generator, specific to the type of WebService being instantiated.
        /// </summary>
        protected virtual Lang.LocalizedStringGenerator GetLangEnumGenerator()
        {
            return Lang.LocalizedStringGenerator.ForType<CommonLangEnum>();
        }

        /// <summary>
        /// Returns if the service has been started or not.
        /// </summary>
        public bool IsStarted()
        {
            return this.appHost != null;
        }

        /// <summary>
        /// Starts the web service, both the legacy and the AppHost.
        /// </summary>
        public virtual void Start()
        {
            try
            {
                Lang.GenerateCultureLangJSFile(this.GetLangEnumGenerator(), this.GetLangJsName(), this.GetLibFolder());
            }
            catch (Exception e)
            {
                EventLog.AlternateLog("WebService.ctor", e.ToString());
            }

            if (this.IsStandalone)
            {
                try
                {
                    /* Users would like to be able to better control multi-site connections.
                     * Generate a new batch file on startup to be opened by the user.
                     */
                    string fileContent = string.Format("start {0}", this.URL);
                    // The path is formed by plain concatenation, so InstallationPath must end with
                    // a separator.
                    using (var sw = new StreamWriter(BasicPreferences.GetInstance().InstallationPath + "WebUI.bat", false))
                    {
                        sw.Write(fileContent);
                    }
                }
                catch (Exception e)
                {
                    EventLog.AlternateLog("WebService.ctor", "Generating WebUI batch - " + e.ToString());
                }
            }

            EventLog.LogDebug("Web Service", "Starting AppHost");

            // Create the AppHost if required.
            if (this.appHost == null)
            {
                this.appHost = this.CreateAppHost();
            }

            ((HttpListenerBase)this.appHost).Init();
            // Init must run before StartAppHost, because that method only calls Start and retries
            // on ports.
            this.StartAppHost();

            // Set only after a successful start; if StartAppHost throws, WaitForInitialisation
            // callers keep blocking.
            this.initialisedWait.Set();
        }

        /// <summary>
        /// Stops the web service, both the legacy and the AppHost.
        /// </summary>
        public virtual void Stop()
        {
            EventLog.LogDebug("Web Service", "Stopping AppHost");

            // Stop the webserver.
            if (this.appHost != null)
            {
                ((HttpListenerBase)this.appHost).Stop();
                ((HttpListenerBase)this.appHost).Dispose();
                // Clearing the field makes IsStarted false and makes the next Start create a new
                // AppHost, because the disposed one cannot be reused.
                this.appHost = null;
            }

            EventLog.LogDebug("Web Service", "AppHost Stopped");
        }

        /// <summary>
        /// Convenience method, restaring the web service.
        /// </summary>
        public void Restart()
        {
            EventLog.LogDebug("Web Service", "Restarting AppHost");

            // Simple, right?
            this.Stop();
            this.Start();
        }

        /// <summary>
        /// Gets the webroutes for the AppHost.
        /// </summary>
        public WebRoutes WebRoutes
        {
            get
            {
                // Throws NullReferenceException when the service has not been started or has been
                // stopped.
                return this.appHost.WebRoutes;
            }
        }

        /// <summary>
        /// Format of User-Agent string to identify application to remote web server
        /// </summary>
        public string UserAgent
        {
            get
            {
                /* Removed HostInfo.Hostname.  The reason for removing this
                 * is that this value is captured when BA.NET is started and will not
                 * be updated if the web services hostname is updated.
                 */

                if (this.userAgent == null)
                {
                    this.userAgent = string.Format(
                        "{0}/{1} ({2})",
                        Software.Software.Instance.ProductName,
                        BasicPreferences.GetInstance().InternalVersion,
                        Environment.OSVersion.VersionString);
                }

                return this.userAgent;
            }
        }

        /// <summary>
        /// Returns the service create time.
        /// </summary>
        public DateTime ServiceCreateTime
        {
            get
            {
                return this.serviceCreateTime;
            }
        }

        /// <summary>
        /// Return the user from the HTTP request
        /// </summary>
        /// <param name="cookies">HTTP cookies</param>
        /// <returns>user</returns>
        private string GetUsername(IDictionary<string, Cookie> cookies)
        {
            Cookie cookie;
            // A missing user cookie gives an empty user rather than an error.
            if (cookies.TryGetValue("bacacuser", out cookie))
            {
                return cookie.Value;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Log the URI and details of the HTTP request.
        /// </summary>
        /// <param name="request">HTTP request</param>
        public void LogRequest(ServiceStack.ServiceHost.IHttpRequest request)
        {
            // The remote endpoint is only known for HttpListener-backed requests; other request
            // types log no source.
            string srcinfo = MaybeExtensions.SafeCast<ServiceStack.WebHost.Endpoints.Extensions.HttpListenerRequestWrapper>(request)
                .Select(wrapper => wrapper.Request.RemoteEndPoint)
                .Match(
                    string.Empty,
                    ep => string.Format("    Source: {0}", ep)
                );
            string usr = this.GetUsername(request.Cookies);
            this.Log(request.HttpMethod, string.Format("User: {3} URI: {0}    UserAgent: {1}{2}", request.AbsoluteUri, request.UserAgent, srcinfo, usr));
        }

        /// <summary>
        /// Logs a message for a specific category.  This is just a name of the category of logging.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="message">The message.</param>
        public void Log(string category, string message)
        {
            this.requestLog.Log(category, message);
        }

        public string LogFileName
        {
            get { return this.requestLog.LogFileName; }
        }
    }
}
