/*
 * Holds the API's path constants and builds the HttpConfiguration that OwinConfig hosts: JSON
 * output, a global AuthorizationFilter, a controller resolver tolerant of unloadable types,
 * attribute and convention routes, and XML documentation for Swagger. Configuration() also
 * refreshes the shared DocumentationProvider, so it must run before that property is read.
 */
using System.IO;
using System.Web.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using WelmeVio.BA.WebAPI.Middleware;
using WelmeVio.BA.WebAPI.ErrorHandling;
using System;
using System.Reflection;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;


namespace WelmeVio.BA.WebAPI.Configuration {
  public class WebApiConfig {

    public const string Version = "v1";
    /// <summary>
    /// These compose to "api/v1", "/api/v1", "/api/v1/rt/" and "/api/v1/rt/Notifications"; the
    /// folder paths below match the ones OwinConfig serves.
    /// </summary>
    public const string ApiPathPrefix = "api/" + Version;
    public const string AbsoluteApiPathPrefix = "/" + ApiPathPrefix;

    public const string WebSocketPathPrefix = AbsoluteApiPathPrefix + "/rt/";

    public const string WebRootDirectory = "www";
        public static string WebRootPath {
      get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, WebRootDirectory); }
    }

    public const string AppPath = "";
    public const string NotificationsPath = AbsoluteApiPathPrefix + "/rt/Notifications";
    public const string ReportsPath = @"/reports";
    public const string ImgsPath = @"/imgs";
    public const string AssetsPath = "/assets";
    public const string I18n = "/i18n";
        
        private static string _xmlCommentsFilePath= string.Empty;
        /// <summary>
        /// Computed once on first read as BaseDirectory plus this assembly's name and ".XML", then
        /// cached.
        /// </summary>
        public static string XmlCommentsFilePath {
            get {            
                if (string.IsNullOrWhiteSpace(_xmlCommentsFilePath)) {
                    var thisAssembly = typeof(SwaggerConfig).Assembly;
                    _xmlCommentsFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, thisAssembly.GetName().Name + ".XML");                 
                }
                return _xmlCommentsFilePath;
            }
        }

        private static XmlDocumentationProvider _xmlDocumentationProvider = null;
        public static XmlDocumentationProvider DocumentationProvider
        {
            get { return _xmlDocumentationProvider; }
        }

        public static HttpConfiguration Configuration()
        {
            var config = new HttpConfiguration();

            SignalRConfig.ConfigureSignalRDocumentation(config);

            // Accepting text/html lets a browser, whose Accept header lists it, receive JSON.
            config.Formatters.JsonFormatter.SupportedMediaTypes.Add(new MediaTypeHeaderValue("text/html"));
            config.Filters.Add(new AuthorizationFilter());            

            // Controllers are looked for among the types that load: where a library type's field is
            // a class the runtime lacks (Mono has no event log reader), that type is passed over.
            config.Services.Replace(typeof(IHttpControllerTypeResolver), new DefaultHttpControllerTypeResolver(IsControllerType));

            // Attribute routes are mapped before the convention route, so they are tried first;
            // the convention maps /api/v1/Orders/5 to OrdersController with id 5, and id may be
            // omitted.
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "BAWebApi",
                routeTemplate: ApiPathPrefix + "/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );


            try {
                // If the file is missing or unreadable, DocumentationProvider keeps its earlier
                // value, which is null on the first run.
                _xmlDocumentationProvider = new XmlDocumentationProvider(XmlCommentsFilePath);
            } catch {
                // Ignore missing Xml Documentation in order for webapi to continue to 
                // work in a deployed situation where the developers choose not to deploy 
                // the XML documentation.
            }

            return config;
        }

        private static bool IsControllerType(Type type)
        {
            try
            {
                // A controller is a visible, concrete class implementing IHttpController whose
                // name ends in "Controller", compared case-insensitively; a TypeLoadException
                // while inspecting the type counts as no.
                return type != null && type.IsClass && type.IsVisible && !type.IsAbstract && typeof(IHttpController).IsAssignableFrom(type)
                    && type.Name.EndsWith(DefaultHttpControllerSelector.ControllerSuffix, StringComparison.OrdinalIgnoreCase);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }
  }
}
