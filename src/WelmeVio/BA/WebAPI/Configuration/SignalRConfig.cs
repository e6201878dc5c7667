using WelmeVio.BA.WebAPI.SignalR;
using Microsoft.AspNet.SignalR;
using Microsoft.Owin.Cors;
using Owin;
using System.Web.Http;

namespace WelmeVio.BA.WebAPI.Configuration
{
    public static class SignalRConfig
    {
        /// <summary>
        /// CORS open to every origin, header and method, without credentials; the whole API and
        /// the SignalR path use it.
        /// </summary>
        internal static readonly CorsOptions AnyOriginWithoutCredentials = new CorsOptions { PolicyProvider = new CorsPolicyProvider { PolicyResolver = request => System.Threading.Tasks.Task.FromResult(
            new System.Web.Cors.CorsPolicy { AllowAnyOrigin = true, AllowAnyHeader = true, AllowAnyMethod = true, SupportsCredentials = false }) } };

        /// <summary>
        /// Maps the notifications persistent connection onto the OWIN pipeline.
        /// </summary>
        public static void ConfigureSignalR(this IAppBuilder app)
        {
            RegisterPersistentConnection<NotificationsConnection>(app, "/api/v1/rt/Notifications");
        }

        public static void ConfigureSignalRDocumentation(this System.Web.Http.HttpConfiguration httpConfiguration)
        {
            // Must run after the default explorer is registered, since that instance is wrapped
            // rather than rebuilt.
            var decoratedApiExplorer = new DecoratedApiExplorer(httpConfiguration.Services.GetApiExplorer(), httpConfiguration, "SignalR Endpoints");
            httpConfiguration.Services.Replace(typeof(System.Web.Http.Description.IApiExplorer), decoratedApiExplorer);
        }

        private static void RegisterPersistentConnection<T>(IAppBuilder app, string path) where T : PersistentConnection
        {
            var cc = new ConnectionConfiguration();
            app.Map(path, map =>
            {
                // CORS is opened to every origin under this path, without credentials, and must
                // come before RunSignalR to apply.
                map.UseCors(AnyOriginWithoutCredentials);
                map.RunSignalR<T>(cc);
            });
        }
    }
}
