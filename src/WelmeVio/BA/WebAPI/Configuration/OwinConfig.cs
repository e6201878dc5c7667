/*
 * Builds the OWIN pipeline of the self-hosted web API at startup. After optionally silencing host
 * tracing, it registers CORS, Windows and OAuth authentication, SignalR, the Web API routes
 * resolved through the Ninject kernel, and last the static file folders. OWIN runs middleware in
 * registration order, so each request meets them in that sequence.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using System.Diagnostics;
using System.IO;

using Microsoft.Owin;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.Security.OAuth;
using Owin;

using Ninject;
using Ninject.Web.WebApi.OwinHost;
using Ninject.Web.Common.OwinHost;

using WelmeVio.Config;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.DependencyInjection;
using WelmeVio.BA.WebAPI.MessageHandlers;
using WelmeVio.BA.WebAPI.Security;
using WelmeVio.BA.WebAPI.ErrorHandling;

namespace WelmeVio.BA.WebAPI.Configuration {
    public class OwinConfig {
        public void Configuration(IAppBuilder app) {
            DisableOwinTracing(app);

      app.UseCors(SignalRConfig.AnyOriginWithoutCredentials);
            ConfigureAuth(app);

        SignalRConfig.ConfigureSignalR(app);

        var config = WebApiConfig.Configuration();
            SwaggerConfig.Register(config);

            config.Services.Replace(typeof(IExceptionHandler), new UnhandledExceptionHander());
            // Request and response logging through MessageLoggingHandler stays on unless
            // LogWebApiUsingMessageHandler is set to false.
            if (ConfigHelper.Default.GetPropertyAsBool("", "LogWebApiUsingMessageHandler", true)) {
                config.MessageHandlers.Add(new MessageLoggingHandler());
            }
            // Initialization finalizes routes and services, so every handler and service
            // replacement must be in place before this call and before Ninject takes the
            // configuration.
            config.EnsureInitialized();

            app.UseNinjectMiddleware(() => NinjectKernel.Instance).UseNinjectWebApi(config);

            ConfigureStaticFilesAccess(app);
        }

        private void ConfigureAuth(IAppBuilder app) {
            // The HttpListener is the one the self-host exposes under this key; when present,
            // every request it accepts is asked for Integrated Windows authentication, since the
            // selector ignores the request.
            var listener = (HttpListener)app.Properties["System.Net.HttpListener"];

            if (listener != null) {
                listener.AuthenticationSchemeSelectorDelegate += AuthenticationSchemeSelector;
            }

            var OAuthServerOptions = new OAuthAuthorizationServerOptions {
                Provider = new AuthorizationServerProvider()

            };

            app.UseOAuthAuthorizationServer(OAuthServerOptions);
        }

    private void ConfigureStaticFilesAccess(IAppBuilder app) {
      // Folders map as: app base\www at the site root with default files, DataPath\reports at
      // /reports, app base\imgs at /imgs, app base\www\assets at /assets, and DataPath\i18n at
      // /i18n.
      string baseDataPath = BasicPreferences.GetInstance().DataPath;
      ConfigureStaticFolderAccess(app, "www", "", "", true);
      ConfigureStaticFolderAccess(app, "reports", @"/reports", baseDataPath);
      ConfigureStaticFolderAccess(app, "imgs", @"/imgs");
      ConfigureStaticFolderAccess(app, "www\\assets", @"/assets");
      // The i18n folder is served only when the preferences' I18nPath exists; otherwise the skip
      // is logged at debug level.
      if (Directory.Exists(BasicPreferences.GetInstance().I18nPath)) {
        ConfigureStaticFolderAccess(app, "i18n", @"/i18n", baseDataPath);
      } else {
        WelmeVio.Logging.EventLog.LogDebug("OwinConfig", "i18n folder not found in BA data folder.");
      }
    }


        private void ConfigureStaticFolderAccess(IAppBuilder app, string physicalPath, string virtualPath, string baseDirectory = "", bool enableDefaultFiles = false) {
            // A blank baseDirectory means the application base: physicalPath "imgs" with ""
            // resolves to BaseDirectory\imgs, served under /imgs. Directory listing is never
            // allowed.
            var pfsReceipts = new PhysicalFileSystem(Path.Combine(string.IsNullOrWhiteSpace(baseDirectory) ? AppDomain.CurrentDomain.BaseDirectory : baseDirectory, physicalPath));
            var filesServerOptions = new FileServerOptions {
                EnableDefaultFiles = enableDefaultFiles,
                EnableDirectoryBrowsing = false,
                RequestPath = new PathString(virtualPath),
                FileSystem = pfsReceipts
            };            
            filesServerOptions.StaticFileOptions.ContentTypeProvider = new OwinCustomContentTypeProvider();
            app.UseFileServer(filesServerOptions);    
        }

        private AuthenticationSchemes AuthenticationSchemeSelector(HttpListenerRequest httpRequest) {
            return AuthenticationSchemes.IntegratedWindowsAuthentication;
        }

        private void DisableOwinTracing(IAppBuilder app) {
            // Runs only when DisableOwinTracing is true, which is also the default.
            if (!ConfigHelper.Default.GetPropertyAsBool("", "DisableOwinTracing", true)) return;
            try {
                TraceSource traceSource = app.Properties["host.TraceSource"] as TraceSource;
                if(traceSource != null) traceSource.Switch.Level = SourceLevels.Off;             

                TraceListener hostTraceListener = Trace.Listeners["HostingTraceListener"];
                if (hostTraceListener != null) {
                    Trace.Listeners.Remove(hostTraceListener);
                    // The file name is read before Close, which releases the writer; each cast
                    // yields null for any other listener or stream type, leaving an empty name
                    // that File.Exists rejects, so nothing is deleted.
                    string logFileName = (((hostTraceListener as TextWriterTraceListener)?.Writer as StreamWriter)?.BaseStream as FileStream)?.Name ?? "";
                    hostTraceListener.Close();
                    if (File.Exists(logFileName)) {
                        try {
                            File.Delete(logFileName);
                            LoggingHelper.AlternateLog(this, $"Successfully deleted OWIN trace file '{logFileName}'");
                        } catch(Exception err) {
                            LoggingHelper.AlternateLog(this, $"Cannot delete OWIN trace file '{logFileName}'.\nError:\n{err}");
                        }
                    }
                } 
                Console.Error.Flush();

                LoggingHelper.AlternateLog(this, $"Disabling OWIN tracing - completed");
            } catch(Exception err) {
                LoggingHelper.AlternateLog(this, $"Disabling OWIN tracing", err);
            }
        }
    }
}
