/*
 * Hosts the ServiceStack web services on an HttpListener. It sends ServiceStack's logging to the
 * program's EventLog and sets up CORS headers, output formats, JSONP, extra static file extensions
 * and a 404 handler that redirects to /index. Configure must run before WebRoutes is read, because
 * it builds that router from the registered routes. Every request passes through ProcessRequest,
 * which dispatches to ServiceStack's handler and, when the caller opts out through a header,
 * removes the session from the cache afterwards. Configure and Dispose both reapply the reflection
 * change to ServiceStack's handler factory.
 */
using System;
using System.Net;
using System.Reflection;
using System.Collections.Generic;

using WelmeVio.Logging;

using Funq;

using ServiceStack.CacheAccess;
using ServiceStack.Logging;
using ServiceStack.Logging.Support.Logging;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.WebHost.Endpoints.Extensions;
using ServiceStack.WebHost.Endpoints.Support;
using ServiceStack.WebHost.Endpoints;

using WelmeVio.Functional;

namespace WelmeVio.WebServices
{
	public abstract class AppHostBase : AppHostHttpListenerBase
	{
		/// <summary>
		/// Static, so every instance shares it; each constructor call reassigns it after installing
		/// the log factory.
		/// </summary>
		static ILog log;
		private WebRoutes webRoutes;

		/// <summary>
		/// Installs BALogFactory as the global ServiceStack log factory before fetching the logger,
		/// so this logger and any fetched later write through EventLog.
		/// </summary>
		protected AppHostBase(string serviceName, params Assembly[] assembliesWithServices)
			: base(serviceName, assembliesWithServices)
		{
			LogManager.LogFactory = new BALogFactory();
			log = LogManager.GetLogger(typeof(AppHostBase));			
		}

		public override void Configure(Container container)
		{
			var config = new EndpointHostConfig();
			// Cleared first so that only the two CORS headers below are sent by default; the
			// wildcard origin lets a page from any site call these services.
			config.GlobalResponseHeaders.Clear();
			config.GlobalResponseHeaders.Add("Access-Control-Allow-Origin", "*");
			config.GlobalResponseHeaders.Add("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS");
			config.EnableFeatures = Feature.Json | Feature.Xml | Feature.Csv | Feature.Html | Feature.CustomFormat;
			config.DefaultRedirectPath = "/index";  // Relative links not allowed here - must be absolute.
			config.AllowJsonpRequests = true;
			config.LogFactory = LogManager.LogFactory;
			{
				// I know you're not always meant to mutate the HttpHandlers dictionary, but it does not like it when we set it to Empty
				if (config.CustomHttpHandlers == null)
				{
					config.CustomHttpHandlers = new Dictionary<HttpStatusCode, IServiceStackHttpHandler>();
				}
				// Any unmatched route is answered by Custom404Handler, which redirects to /index
				// instead of returning a 404 body.
				config.CustomHttpHandlers[HttpStatusCode.NotFound] = new Custom404Handler();
			}
			// Allow semi-static content to be in the deployment locations (we always return index.html, but the browser can do some local-storage caching)
            foreach (var extension in new[] { "png", "woff", "ttf", "svg", "eot", "ico" })
            {
                config.AllowFileExtensions.Add( extension );
            }

			// SetConfig must come before the WebRoutes construction and the reflection step, which
			// read Routes and Config.DefaultRedirectPath.
			SetConfig(config);

			// Now that we have the WebRoutes available, construct our own strongly-typed routing framework
			webRoutes = new WebRoutes((ServiceRoutes)Routes);

			workAroundStupidServiceStackBug();
		}

		/// <summary>
		/// Uses reflection on private static fields of ServiceStackHttpHandlerFactory. If a field
		/// is missing, GetField returns null and the exception that follows is caught and only
		/// logged at debug level, so startup and disposal carry on.
		/// </summary>
		void workAroundStupidServiceStackBug()
		{
			try
			{
				var sshhfType = typeof(ServiceStackHttpHandlerFactory);

				// ServiceStack doesn't check that its cached value is relevant to the request, so set this to null.
				sshhfType.GetField( "ApplicationBaseUrl", BindingFlags.NonPublic | BindingFlags.Static ).SetValue( null, null );
				
				// Stop it from redirecting back to requested URL because Refresh is broken properly, and all we want is to be redirected to the index.html file (see above in Configure())
				// remember though, relative links not allowed
				foreach ( var redirectHandler in sshhfType
					.GetField( "DefaultHttpHandler", BindingFlags.NonPublic | BindingFlags.Static )
					.GetValue( null )
					.SafeCast<RedirectHttpHandler>() )
				{
					// Points the factory's default redirect at the same absolute path Configure
					// set, /index.
					redirectHandler.AbsoluteUrl = Config.DefaultRedirectPath;
				}
			} catch ( Exception exception )
			{
				EventLog.LogDebug( "Web Service", "workAroundStupidServiceStackBug failed: " + exception.Message );
			}
		}

		protected override void Dispose( bool disposing )
		{
			// On explicit disposal the static factory fields, which outlive this instance, are
			// reset again, and every cache entry, sessions included, is flushed before the base
			// disposes.
			if ( disposing )
			{
				workAroundStupidServiceStackBug();
				this.GetCacheClient().FlushAll();
			}

			base.Dispose( disposing );
		}



		/// <summary>
		/// Ignores the request, status and operation and always redirects to /index.
		/// </summary>
		private class Custom404Handler : IServiceStackHttpHandler
		{
			public void ProcessRequest( IHttpRequest request, IHttpResponse response, string operationName )
			{
				response.Redirect( "/index" );
			}
		}

		/// <summary>
		/// Wraps the listener context, asks ServiceStack's factory for a handler, runs it and
		/// closes the response itself. An empty RawUrl returns without writing or closing anything.
		/// Only IServiceStackHttpHandler handlers are supported; anything else throws
		/// NotImplementedException.
		/// </summary>
		protected override void ProcessRequest( System.Net.HttpListenerContext context )
		{
			// this is an annoying health-checker that can't be turned off - ignore it
			if ( string.IsNullOrEmpty( context.Request.RawUrl ) ) return;


			var operationName = context.Request.GetOperationName();
			var httpReq = new HttpListenerRequestWrapper(operationName, context.Request);
			var httpRes = new HttpListenerResponseWrapper(context.Response);

			// This is the routing func - it is passed in by ServiceStack before hosting
			var handler = ServiceStackHttpHandlerFactory.GetHandler(httpReq);

			// Logged before the handler runs, so the status shown is the wrapper's initial value,
			// not the final one.
			log.InfoFormat("AppHost.ProcessRequest: {0} Response: {1}, Operation: {2}", httpReq.AbsoluteUri, httpRes.StatusCode, operationName);

			var serviceStackHandler = handler as IServiceStackHttpHandler;
			if (serviceStackHandler != null)
			{
				// Both httpReq and the local are updated so the handler below and anything reading
				// httpReq.OperationName see the same name.
				var restHandler = serviceStackHandler as RestHandler;
				if (restHandler != null)
				{
					// set the Operation name to be the request type being used
                    httpReq.OperationName = operationName = restHandler.RestPath.RequestType.Name;
				}

				// is this request to be associated with a session?
				var associateWithSession = string.Compare( httpReq.Headers.Get( WebServiceBase.XSessionControlHeaderName ), WebServiceBase.XSessionControlOff ) != 0;
				// The cache client is fetched before the handler runs. A request without the
				// session-control header compares unequal to the off value, because string.Compare
				// ranks null below any string, so its session is kept.
				var cache = httpReq.GetCacheClient();

                serviceStackHandler.ProcessRequest( httpReq, httpRes, operationName );

				// Only the cache entry keyed by this request's session id is removed; a null cache
				// skips the removal.
				if ( !associateWithSession )
				{
					// If we're connecting without current session (from web interface - tasks / baas?), discard the session ID to prevent it hanging around in cache
					// tasks / baas kill themselves after their work is done so they don't need to be authenticated
					var key = SessionFeature.GetSessionKey( httpReq.GetSessionId() );
					if ( cache != null )
						cache.Remove( key );
				}

				// Closed here rather than by the handler, on every ServiceStack-handled path.
				httpRes.Close();
				return;
			}

			// Reached only when the factory returns a handler that is not an
			// IServiceStackHttpHandler.
			throw new NotImplementedException("Cannot execute handler: " + handler + " at PathInfo: " + httpReq.PathInfo);
		}

		/// <summary>
		/// Null until Configure has run.
		/// </summary>
		public WebRoutes WebRoutes
		{
			get { return webRoutes; }
		}
	}
}
