// Stands in for ServiceStack v3's self-hosting endpoint (ServiceStack.WebHost.Endpoints and its
// Support and Extensions namespaces; no package registry serves v3 here), written from the web
// service parts (050, 052): an app host that finds the services and the routes of their request
// DTOs in the given assemblies, serves them over .NET's HttpListener, runs the request filters
// (logins, roles) and writes each answer as JSON through Newtonsoft.Json (JSONP when allowed), or
// through a content type filter a plugin registered; files of the program's folder with an allowed
// extension are sent as they are.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Funq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceStack.CacheAccess;
using ServiceStack.CacheAccess.Providers;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.WebHost.Endpoints.Extensions;
using ServiceStack.WebHost.Endpoints.Support;

namespace ServiceStack.ServiceHost
{
	public delegate void StreamSerializerDelegate(IRequestContext requestContext, object dto, Stream outputStream);
	public delegate void ResponseSerializerDelegate(IRequestContext requestContext, object dto, IHttpResponse httpRes);
	public delegate object StreamDeserializerDelegate(Type type, Stream fromStream);

	/// <summary>Serializers and deserializers of content types other than JSON, by content type.</summary>
	public class ContentTypeFilters
	{
		internal readonly Dictionary<string, Delegate> Serializers = new Dictionary<string, Delegate>(StringComparer.OrdinalIgnoreCase);
		internal readonly Dictionary<string, StreamDeserializerDelegate> Deserializers = new Dictionary<string, StreamDeserializerDelegate>(StringComparer.OrdinalIgnoreCase);

		public void Register(string contentType, StreamSerializerDelegate streamSerializer, StreamDeserializerDelegate streamDeserializer)
		{
			Serializers[contentType] = streamSerializer;
			Deserializers[contentType] = streamDeserializer;
		}

		public void Register(string contentType, ResponseSerializerDelegate responseSerializer, StreamDeserializerDelegate streamDeserializer)
		{
			Serializers[contentType] = responseSerializer;
			Deserializers[contentType] = streamDeserializer;
		}

		public bool Has(string contentType)
		{
			return contentType != null && Serializers.ContainsKey(contentType);
		}
	}
}

namespace ServiceStack.WebHost.Endpoints
{
	public interface IPlugin
	{
		void Register(IAppHost appHost);
	}

	public interface IAppHost : IResolver
	{
		ContentTypeFilters ContentTypeFilters { get; }
		List<Action<IHttpRequest, IHttpResponse, object>> RequestFilters { get; }
		List<IPlugin> Plugins { get; }
		IServiceRoutes Routes { get; }
		EndpointHostConfig Config { get; }
		void RegisterService(Type serviceType, params string[] atRestPaths);
	}

	[Flags]
	public enum Feature
	{
		None = 0,
		Metadata = 1 << 0,
		Soap11 = 1 << 1,
		Soap12 = 1 << 2,
		Json = 1 << 3,
		Xml = 1 << 4,
		Jsv = 1 << 5,
		Csv = 1 << 6,
		Html = 1 << 7,
		CustomFormat = 1 << 8,
		Markdown = 1 << 9,
		Razor = 1 << 10,
		All = int.MaxValue,
	}

	public class EndpointHostConfig
	{
		public EndpointHostConfig()
		{
			GlobalResponseHeaders = new Dictionary<string, string>();
			CustomHttpHandlers = new Dictionary<HttpStatusCode, IServiceStackHttpHandler>();
			AllowFileExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "js", "css", "htm", "html", "txt", "xml", "jpg", "jpeg", "gif" };
			EnableFeatures = Feature.All;
			DefaultRedirectPath = "/";
		}

		public Dictionary<string, string> GlobalResponseHeaders { get; set; }
		public Dictionary<HttpStatusCode, IServiceStackHttpHandler> CustomHttpHandlers { get; set; }
		public HashSet<string> AllowFileExtensions { get; set; }
		public Feature EnableFeatures { get; set; }
		public string DefaultRedirectPath { get; set; }
		public bool AllowJsonpRequests { get; set; }
		public ServiceStack.Logging.ILogFactory LogFactory { get; set; }
	}

	/// <summary>An app host served by HttpListener: Init finds the services, Start listens.</summary>
	public abstract class AppHostHttpListenerBase : HttpListenerBase
	{
		protected AppHostHttpListenerBase(string serviceName, params Assembly[] assembliesWithServices)
			: base(serviceName, assembliesWithServices)
		{
		}
	}

	/// <summary>Picks the handler of a request: its route's RestHandler, the default redirect, or the not-found handler.</summary>
	public static class ServiceStackHttpHandlerFactory
	{
		static string ApplicationBaseUrl;
		static IServiceStackHttpHandler DefaultHttpHandler;

		internal static void Init(EndpointHostConfig config)
		{
			ApplicationBaseUrl = null;
			DefaultHttpHandler = new RedirectHttpHandler { RelativeUrl = config.DefaultRedirectPath };
		}

		public static IServiceStackHttpHandler GetHandler(IHttpRequest httpReq)
		{
			var host = HttpListenerBase.Instance;
			var pathInfo = httpReq.PathInfo;
			if ((string.IsNullOrEmpty(pathInfo) || pathInfo == "/") && DefaultHttpHandler != null)
			{
				return DefaultHttpHandler;
			}

			var matches = ((ServiceRoutes)host.Routes).RestPaths
				.Select(restPath => { Dictionary<string, string> vars; return new { restPath, score = restPath.Match(pathInfo, out vars) }; })
				.Where(m => m.score >= 0)
				.ToList();
			var match = matches.Where(m => m.restPath.IsVerbAllowed(httpReq.HttpMethod)).OrderByDescending(m => m.score).FirstOrDefault();
			if (match != null)
			{
				return new RestHandler { RestPath = match.restPath };
			}
			if (matches.Any())
			{
				return new StatusCodeHttpHandler(HttpStatusCode.MethodNotAllowed);
			}
			var staticFile = StaticFileHandler.Find(host.Config, pathInfo);
			if (staticFile != null && httpReq.HttpMethod == "GET")
			{
				return staticFile;
			}
			IServiceStackHttpHandler notFound;
			return host.Config.CustomHttpHandlers != null && host.Config.CustomHttpHandlers.TryGetValue(HttpStatusCode.NotFound, out notFound) && notFound != null
				? notFound
				: new StatusCodeHttpHandler(HttpStatusCode.NotFound);
		}
	}

	/// <summary>Sends a file of the program's folder whose extension the configuration allows.</summary>
	public class StaticFileHandler : IServiceStackHttpHandler
	{
		readonly string path;

		StaticFileHandler(string path)
		{
			this.path = path;
		}

		public static StaticFileHandler Find(EndpointHostConfig config, string pathInfo)
		{
			var extension = Path.GetExtension(pathInfo ?? string.Empty).TrimStart('.');
			if (extension.Length == 0 || !config.AllowFileExtensions.Contains(extension) || pathInfo.Contains("..")) return null;
			var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Uri.UnescapeDataString(pathInfo).TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
			return File.Exists(file) ? new StaticFileHandler(file) : null;
		}

		public void ProcessRequest(IHttpRequest request, IHttpResponse response, string operationName)
		{
			response.ContentType = System.Web.MimeMapping.GetMimeMapping(path);
			using (var file = File.OpenRead(path))
			{
				file.CopyTo(response.OutputStream);
			}
			response.Close();
		}
	}

	/// <summary>Answers with a bare status code.</summary>
	public class StatusCodeHttpHandler : IServiceStackHttpHandler
	{
		readonly HttpStatusCode statusCode;

		public StatusCodeHttpHandler(HttpStatusCode statusCode)
		{
			this.statusCode = statusCode;
		}

		public void ProcessRequest(IHttpRequest request, IHttpResponse response, string operationName)
		{
			response.StatusCode = (int)statusCode;
			response.StatusDescription = statusCode.ToString();
			response.Close();
		}
	}

	/// <summary>Runs the service of a route: builds the request DTO, runs the filters, calls the verb method, writes the answer.</summary>
	public class RestHandler : IServiceStackHttpHandler
	{
		static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

		public RestPath RestPath { get; set; }

		public void ProcessRequest(IHttpRequest httpReq, IHttpResponse httpRes, string operationName)
		{
			var host = HttpListenerBase.Instance;
			object request = null;
			try
			{
				httpReq.ResponseContentType = ResolveResponseContentType(httpReq, host);
				foreach (var header in host.Config.GlobalResponseHeaders)
				{
					httpRes.AddHeader(header.Key, header.Value);
				}

				request = CreateRequest(httpReq, host);

				var verb = ApplyToUtils.VerbAsApplyTo(httpReq.HttpMethod);
				var attributes = RestPath.RequestType.GetCustomAttributes(typeof(RequestFilterAttribute), true)
					.Cast<RequestFilterAttribute>()
					.Where(a => (a.ApplyTo & verb) != 0)
					.OrderBy(a => a.Priority)
					.ToList();
				foreach (var filter in attributes.Where(a => a.Priority < 0))
				{
					filter.Execute(httpReq, httpRes, request);
					if (httpRes.IsClosed) return;
				}
				foreach (var filter in host.RequestFilters)
				{
					filter(httpReq, httpRes, request);
					if (httpRes.IsClosed) return;
				}
				foreach (var filter in attributes.Where(a => a.Priority >= 0))
				{
					filter.Execute(httpReq, httpRes, request);
					if (httpRes.IsClosed) return;
				}

				var result = host.Invoke(request, httpReq, httpRes);
				WriteResult(httpReq, httpRes, host, result);
			}
			catch (Exception exception)
			{
				WriteError(httpReq, httpRes, host, exception);
			}
		}

		static string ResolveResponseContentType(IHttpRequest httpReq, HttpListenerBase host)
		{
			var format = httpReq.QueryString["format"];
			if (!string.IsNullOrEmpty(format))
			{
				switch (format.ToLowerInvariant())
				{
					case "json": return "application/json";
					case "html": return "text/html";
				}
				var custom = host.ContentTypeFilters.Serializers.Keys.FirstOrDefault(k => k.EndsWith("/" + format, StringComparison.OrdinalIgnoreCase) || k.EndsWith("-" + format, StringComparison.OrdinalIgnoreCase));
				if (custom != null) return custom;
			}
			foreach (var accept in (httpReq.Headers["Accept"] ?? string.Empty).Split(','))
			{
				var type = accept.Split(';')[0].Trim();
				if (type == "application/json" || type == "*/*") return "application/json";
				if (host.ContentTypeFilters.Has(type)) return type;
			}
			return "application/json";
		}

		object CreateRequest(IHttpRequest httpReq, HttpListenerBase host)
		{
			var requestType = RestPath.RequestType;
			var contentType = (httpReq.ContentType ?? string.Empty).Split(';')[0].Trim();
			StreamDeserializerDelegate deserializer;
			if (host.ContentTypeFilters.Deserializers.TryGetValue(contentType, out deserializer) && deserializer != null)
			{
				return deserializer(requestType, httpReq.InputStream);
			}

			var values = new JObject();
			string body = null;
			if (httpReq.HttpMethod != "GET" && httpReq.InputStream != null)
			{
				using (var reader = new StreamReader(httpReq.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}
			}
			if (!string.IsNullOrWhiteSpace(body))
			{
				if (contentType == "application/x-www-form-urlencoded")
				{
					SetValues(values, requestType, ParseForm(body));
				}
				else
				{
					values = JObject.Parse(body);
				}
			}
			var queryValues = new List<KeyValuePair<string, string>>();
			foreach (string key in httpReq.QueryString)
			{
				if (key != null && key != "format") queryValues.Add(new KeyValuePair<string, string>(key, httpReq.QueryString[key]));
			}
			SetValues(values, requestType, queryValues);
			Dictionary<string, string> pathValues;
			RestPath.Match(httpReq.PathInfo, out pathValues);
			SetValues(values, requestType, pathValues);
			return values.ToObject(requestType, JsonSerializer.Create(JsonSettings));
		}

		static IEnumerable<KeyValuePair<string, string>> ParseForm(string body)
		{
			return body.Split('&').Where(p => p.Length > 0).Select(p =>
			{
				var eq = p.IndexOf('=');
				var key = eq < 0 ? p : p.Substring(0, eq);
				var value = eq < 0 ? string.Empty : p.Substring(eq + 1);
				return new KeyValuePair<string, string>(Uri.UnescapeDataString(key.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' ')));
			}).ToList();
		}

		static void SetValues(JObject values, Type requestType, IEnumerable<KeyValuePair<string, string>> pairs)
		{
			foreach (var pair in pairs)
			{
				var property = requestType.GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (property == null) continue;
				values[property.Name] = pair.Value;
			}
		}

		static void WriteResult(IHttpRequest httpReq, IHttpResponse httpRes, HttpListenerBase host, object result)
		{
			if (httpRes.IsClosed) return;
			var body = result;
			var httpResult = result as IHttpResult;
			if (httpResult != null)
			{
				foreach (var header in httpResult.Headers)
				{
					httpRes.AddHeader(header.Key, header.Value);
				}
				if (httpResult.LastModified.HasValue)
				{
					httpRes.AddHeader("Last-Modified", httpResult.LastModified.Value.ToUniversalTime().ToString("r"));
				}
				httpRes.StatusCode = (int)httpResult.StatusCode;
				body = httpResult.Response;
				if (httpResult.FileInfo != null)
				{
					httpRes.ContentType = "application/octet-stream";
					using (var file = httpResult.FileInfo.OpenRead())
					{
						file.CopyTo(httpRes.OutputStream);
					}
					httpRes.Close();
					return;
				}
			}
			if (body == null || httpRes.StatusCode == (int)HttpStatusCode.NoContent || httpRes.StatusCode == (int)HttpStatusCode.NotModified)
			{
				httpRes.Close();
				return;
			}
			WriteBody(httpReq, httpRes, host, body);
		}

		static void WriteBody(IHttpRequest httpReq, IHttpResponse httpRes, HttpListenerBase host, object body)
		{
			Delegate serializer;
			if (httpReq.ResponseContentType != "application/json" && host.ContentTypeFilters.Serializers.TryGetValue(httpReq.ResponseContentType, out serializer))
			{
				httpRes.ContentType = httpReq.ResponseContentType;
				var context = new HttpRequestContext(httpReq, httpRes);
				var toResponse = serializer as ResponseSerializerDelegate;
				if (toResponse != null)
				{
					toResponse(context, body, httpRes);
				}
				else
				{
					((StreamSerializerDelegate)serializer)(context, body, httpRes.OutputStream);
				}
			}
			else
			{
				var json = JsonConvert.SerializeObject(body, JsonSettings);
				var callback = httpReq.QueryString["callback"];
				if (host.Config.AllowJsonpRequests && !string.IsNullOrEmpty(callback))
				{
					json = callback + "(" + json + ")";
				}
				var bytes = Encoding.UTF8.GetBytes(json);
				httpRes.ContentType = "application/json; charset=utf-8";
				httpRes.OutputStream.Write(bytes, 0, bytes.Length);
			}
			httpRes.Close();
		}

		void WriteError(IHttpRequest httpReq, IHttpResponse httpRes, HttpListenerBase host, Exception exception)
		{
			while ((exception is TargetInvocationException || exception is AggregateException) && exception.InnerException != null)
			{
				exception = exception.InnerException;
			}
			if (httpRes.IsClosed) return;

			var httpError = exception as HttpError;
			var statusCode = httpError != null ? httpError.StatusCode
				: exception is ArgumentException || exception is JsonException ? HttpStatusCode.BadRequest
				: exception is UnauthorizedAccessException ? HttpStatusCode.Forbidden
				: exception is NotImplementedException ? HttpStatusCode.MethodNotAllowed
				: HttpStatusCode.InternalServerError;
			var status = new ResponseStatus(httpError != null ? httpError.ErrorCode : exception.GetType().Name, exception.Message);

			var responseType = RestPath.RequestType.GetInterfaces()
				.Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IReturn<>))
				.Select(i => i.GetGenericArguments()[0])
				.FirstOrDefault();
			object body;
			if (responseType != null && typeof(IHasResponseStatus).IsAssignableFrom(responseType) && responseType.GetConstructor(Type.EmptyTypes) != null)
			{
				var response = (IHasResponseStatus)Activator.CreateInstance(responseType);
				response.ResponseStatus = status;
				body = response;
			}
			else
			{
				body = new ErrorResponse { ResponseStatus = status };
			}
			httpRes.StatusCode = (int)statusCode;
			httpRes.StatusDescription = status.ErrorCode;
			if (httpReq.ResponseContentType == null) httpReq.ResponseContentType = "application/json";
			WriteBody(httpReq, httpRes, host, body);
		}
	}

	public class ErrorResponse : IHasResponseStatus
	{
		public ResponseStatus ResponseStatus { get; set; }
	}

	/// <summary>Redirects a request for the site root to the default path.</summary>
	public class RedirectHttpHandler : IServiceStackHttpHandler
	{
		public string RelativeUrl { get; set; }
		public string AbsoluteUrl { get; set; }

		public void ProcessRequest(IHttpRequest request, IHttpResponse response, string operationName)
		{
			response.Redirect(AbsoluteUrl ?? RelativeUrl);
			response.Close();
		}
	}

	public class HttpRequestContext : IRequestContext
	{
		public HttpRequestContext(IHttpRequest httpReq, IHttpResponse httpRes)
		{
			HttpRequest = httpReq;
			HttpResponse = httpRes;
		}

		public IHttpRequest HttpRequest { get; private set; }
		public IHttpResponse HttpResponse { get; private set; }
		public string ResponseContentType { get { return HttpRequest.ResponseContentType; } }

		public EndpointAttributes EndpointAttributes
		{
			get
			{
				var type = ResponseContentType ?? string.Empty;
				return type.StartsWith("text/html", StringComparison.OrdinalIgnoreCase) ? EndpointAttributes.Html : EndpointAttributes.None;
			}
		}

		private IHttpFile[] files;

		/// <summary>The files of a multipart/form-data body (read once, on first use).</summary>
		public IHttpFile[] Files
		{
			get
			{
				if (files == null)
				{
					files = MultipartFile.Read(HttpRequest.ContentType, HttpRequest.InputStream);
				}
				return files;
			}
		}

		public string GetHeader(string headerName)
		{
			return HttpRequest.Headers[headerName];
		}
	}
}

namespace ServiceStack.WebHost.Endpoints
{
	/// <summary>One part of a multipart/form-data body that carries a file name.</summary>
	public class MultipartFile : IHttpFile
	{
		private byte[] content;

		public string FileName { get; private set; }
		public string ContentType { get; private set; }
		public long ContentLength { get { return content.Length; } }
		public Stream InputStream { get { return new MemoryStream(content, false); } }

		public void SaveTo(string path)
		{
			File.WriteAllBytes(path, content);
		}

		public static IHttpFile[] Read(string contentType, Stream body)
		{
			var result = new List<IHttpFile>();
			var marker = "boundary=";
			var at = contentType == null ? -1 : contentType.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
			if (at < 0 || body == null)
			{
				return result.ToArray();
			}
			var boundary = contentType.Substring(at + marker.Length).Split(';')[0].Trim().Trim('"');
			byte[] data;
			using (var copy = new MemoryStream())
			{
				body.CopyTo(copy);
				data = copy.ToArray();
			}
			// Latin-1 keeps one char per byte, so offsets in the text are offsets in the data.
			var text = Encoding.GetEncoding(28591).GetString(data);
			var delimiter = "--" + boundary;
			var pos = text.IndexOf(delimiter, StringComparison.Ordinal);
			while (pos >= 0)
			{
				var partStart = pos + delimiter.Length;
				if (text.Length >= partStart + 2 && text.Substring(partStart, 2) == "--")
				{
					break;
				}
				var next = text.IndexOf("\r\n" + delimiter, partStart, StringComparison.Ordinal);
				if (next < 0)
				{
					break;
				}
				var headerEnd = text.IndexOf("\r\n\r\n", partStart, StringComparison.Ordinal);
				if (headerEnd > 0 && headerEnd < next)
				{
					var headers = text.Substring(partStart, headerEnd - partStart);
					var fileName = HeaderValue(headers, "filename=");
					if (fileName != null)
					{
						var bodyStart = headerEnd + 4;
						var part = new byte[next - bodyStart];
						Array.Copy(data, bodyStart, part, 0, part.Length);
						result.Add(new MultipartFile { FileName = Path.GetFileName(fileName), ContentType = HeaderValue(headers, "Content-Type:"), content = part });
					}
				}
				pos = next + 2;
			}
			return result.ToArray();
		}

		private static string HeaderValue(string headers, string name)
		{
			var at = headers.IndexOf(name, StringComparison.OrdinalIgnoreCase);
			if (at < 0)
			{
				return null;
			}
			var rest = headers.Substring(at + name.Length);
			var end = rest.IndexOfAny(new[] { ';', '\r', '\n' });
			return (end < 0 ? rest : rest.Substring(0, end)).Trim().Trim('"');
		}
	}
}

namespace ServiceStack.WebHost.Endpoints.Support
{
	using ServiceStack.WebHost.Endpoints;

	/// <summary>
	/// The HttpListener host: Init registers the services of the assemblies (a service is a class with
	/// Get/Put/Post/Delete/Patch/Any methods taking a request DTO) and the [Route]s of their request
	/// DTOs, runs Configure and the plugins; Start listens on a URL prefix and hands each request to
	/// ProcessRequest on a pool thread.
	/// </summary>
	public abstract class HttpListenerBase : IAppHost, IDisposable
	{
		static readonly string[] Verbs = { "Get", "Put", "Post", "Delete", "Patch", "Any" };

		readonly Assembly[] assembliesWithServices;
		readonly Dictionary<Type, Type> serviceByRequestType = new Dictionary<Type, Type>();
		HttpListener listener;
		Thread listenThread;

		public static HttpListenerBase Instance { get; protected set; }

		protected HttpListenerBase(string serviceName, params Assembly[] assembliesWithServices)
		{
			ServiceName = serviceName;
			this.assembliesWithServices = assembliesWithServices;
			Config = new EndpointHostConfig();
			ContentTypeFilters = new ContentTypeFilters();
			RequestFilters = new List<Action<IHttpRequest, IHttpResponse, object>>();
			Plugins = new List<IPlugin>();
			Routes = new ServiceRoutes();
			Container = new Container();
		}

		public string ServiceName { get; private set; }
		public EndpointHostConfig Config { get; private set; }
		public ContentTypeFilters ContentTypeFilters { get; private set; }
		public List<Action<IHttpRequest, IHttpResponse, object>> RequestFilters { get; private set; }
		public List<IPlugin> Plugins { get; private set; }
		public IServiceRoutes Routes { get; private set; }
		public Container Container { get; private set; }
		public bool IsStarted { get { return listener != null && listener.IsListening; } }

		public abstract void Configure(Container container);

		public void SetConfig(EndpointHostConfig config)
		{
			Config = config;
			ServiceStackHttpHandlerFactory.Init(config);
		}

		public T TryResolve<T>()
		{
			return Container.TryResolve<T>();
		}

		public virtual void Init()
		{
			Instance = this;
			ServiceStackHttpHandlerFactory.Init(Config);
			var types = assembliesWithServices.Distinct().SelectMany(LoadableTypes).ToList();
			foreach (var type in types.Where(t => Loads(() => !t.IsAbstract && !t.IsInterface && t.GetInterfaces().Contains(typeof(IService)))))
			{
				RegisterService(type);
			}
			foreach (var type in types.Where(t => Loads(() => t.IsDefined(typeof(RouteAttribute), false))))
			{
				foreach (RouteAttribute route in type.GetCustomAttributes(typeof(RouteAttribute), false))
				{
					Routes.Add(type, route.Path, route.Verbs);
				}
			}

			Configure(Container);
			if (Container.TryResolve<ICacheClient>() == null)
			{
				Container.Register<ICacheClient>(new MemoryCacheClient());
			}
			foreach (var plugin in Plugins.ToList())
			{
				plugin.Register(this);
			}
		}

		/// <summary>
		/// A check on a type whose bases name assemblies this platform lacks counts as false. (The
		/// checks read interfaces and attributes only: loading a type's fields would make Mono fail
		/// every later GetTypes of the assembly once one field type is missing.)
		/// </summary>
		static bool Loads(Func<bool> check)
		{
			try
			{
				return check();
			}
			catch (Exception e) when (e is TypeLoadException || e is FileNotFoundException || e is BadImageFormatException)
			{
				return false;
			}
		}

		static IEnumerable<Type> LoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null);
			}
		}

		void RegisterService(Type serviceType)
		{
			foreach (var method in serviceType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!Verbs.Contains(method.Name) || method.GetParameters().Length != 1) continue;
				var requestType = method.GetParameters()[0].ParameterType;
				if (requestType == typeof(object) || requestType.IsGenericParameter) continue;
				serviceByRequestType[requestType] = serviceType;
			}
		}

		/// <summary>Registers a service and routes its request DTOs at the paths given.</summary>
		public void RegisterService(Type serviceType, params string[] atRestPaths)
		{
			RegisterService(serviceType);
			foreach (var requestType in serviceByRequestType.Where(e => e.Value == serviceType).Select(e => e.Key).ToList())
			{
				foreach (var path in atRestPaths)
				{
					Routes.Add(requestType, path, null);
				}
			}
		}

		/// <summary>Calls the service method of the request's verb (or its Any method).</summary>
		internal object Invoke(object request, IHttpRequest httpReq, IHttpResponse httpRes)
		{
			Type serviceType;
			if (!serviceByRequestType.TryGetValue(request.GetType(), out serviceType))
			{
				throw new NotImplementedException("No service for " + request.GetType().Name);
			}
			var verb = httpReq.HttpMethod.Substring(0, 1).ToUpperInvariant() + httpReq.HttpMethod.Substring(1).ToLowerInvariant();
			var method = new[] { verb, "Any" }
				.Select(name => serviceType.GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, new[] { request.GetType() }, null))
				.FirstOrDefault(m => m != null);
			if (method == null)
			{
				throw new NotImplementedException(string.Format("{0} does not handle {1} {2}", serviceType.Name, httpReq.HttpMethod, request.GetType().Name));
			}
			var service = Activator.CreateInstance(serviceType);
			var withContext = service as Service;
			if (withContext != null)
			{
				withContext.RequestContext = new HttpRequestContext(httpReq, httpRes);
			}
			try
			{
				return method.Invoke(service, new[] { request });
			}
			finally
			{
				var disposable = service as IDisposable;
				if (disposable != null) disposable.Dispose();
			}
		}

		/// <summary>Listens on the URL prefix (e.g. "http://127.0.0.1:8080/"); throws HttpListenerException when it can't.</summary>
		public virtual void Start(string urlBase)
		{
			if (Instance == null) Instance = this;
			var newListener = new HttpListener();
			newListener.Prefixes.Add(urlBase);
			newListener.Start();
			listener = newListener;
			listenThread = new Thread(() => Listen(newListener)) { IsBackground = true, Name = ServiceName };
			listenThread.Start();
		}

		void Listen(HttpListener httpListener)
		{
			while (httpListener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = httpListener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Serve(context));
			}
		}

		void Serve(HttpListenerContext context)
		{
			try
			{
				ProcessRequest(context);
			}
			catch (Exception exception)
			{
				try
				{
					context.Response.StatusCode = 500;
					var bytes = Encoding.UTF8.GetBytes(exception.Message);
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		protected virtual void ProcessRequest(HttpListenerContext context)
		{
			var operationName = context.Request.GetOperationName();
			var httpReq = new HttpListenerRequestWrapper(operationName, context.Request);
			var httpRes = new HttpListenerResponseWrapper(context.Response);
			ServiceStackHttpHandlerFactory.GetHandler(httpReq).ProcessRequest(httpReq, httpRes, operationName);
			httpRes.Close();
		}

		public virtual void Stop()
		{
			var stopping = listener;
			listener = null;
			if (stopping != null)
			{
				stopping.Stop();
				stopping.Close();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Stop();
				if (Instance == this) Instance = null;
			}
		}
	}
}

namespace ServiceStack.WebHost.Endpoints.Extensions
{
	public static class HttpListenerRequestExtensions
	{
		/// <summary>The last segment of the request's path.</summary>
		public static string GetOperationName(this HttpListenerRequest request)
		{
			var path = request.Url.AbsolutePath.TrimEnd('/');
			return path.Substring(path.LastIndexOf('/') + 1);
		}
	}

	public class HttpListenerRequestWrapper : IHttpRequest
	{
		readonly Dictionary<string, object> items = new Dictionary<string, object>();
		Dictionary<string, Cookie> cookies;

		public HttpListenerRequestWrapper(string operationName, HttpListenerRequest request)
		{
			OperationName = operationName;
			Request = request;
		}

		public HttpListenerRequest Request { get; private set; }
		public object OriginalRequest { get { return Request; } }
		public string OperationName { get; set; }
		public string HttpMethod { get { return Request.HttpMethod; } }
		public string ContentType { get { return Request.ContentType; } }
		public string UserAgent { get { return Request.UserAgent; } }
		public string RawUrl { get { return Request.RawUrl; } }
		public string AbsoluteUri { get { return Request.Url.AbsoluteUri; } }
		public string PathInfo { get { return Request.Url.AbsolutePath; } }
		public string UserHostAddress { get { return Request.RemoteEndPoint == null ? null : Request.RemoteEndPoint.Address.ToString(); } }
		public string ResponseContentType { get; set; }
		public NameValueCollection Headers { get { return Request.Headers; } }
		public NameValueCollection QueryString { get { return Request.QueryString; } }
		public Dictionary<string, object> Items { get { return items; } }
		public Stream InputStream { get { return Request.HasEntityBody ? Request.InputStream : null; } }

		public IDictionary<string, Cookie> Cookies
		{
			get
			{
				if (cookies == null)
				{
					cookies = new Dictionary<string, Cookie>();
					foreach (Cookie cookie in Request.Cookies)
					{
						cookies[cookie.Name] = cookie;
					}
				}
				return cookies;
			}
		}

		public T TryResolve<T>()
		{
			return HttpListenerBase.Instance.TryResolve<T>();
		}
	}

	public class HttpListenerResponseWrapper : IHttpResponse
	{
		public HttpListenerResponseWrapper(HttpListenerResponse response)
		{
			Response = response;
		}

		public HttpListenerResponse Response { get; private set; }
		public object OriginalResponse { get { return Response; } }
		public bool IsClosed { get; private set; }

		public int StatusCode
		{
			get { return Response.StatusCode; }
			set { Response.StatusCode = value; }
		}

		public string StatusDescription
		{
			get { return Response.StatusDescription; }
			set { Response.StatusDescription = value; }
		}

		public string ContentType
		{
			get { return Response.ContentType; }
			set { Response.ContentType = value; }
		}

		public Stream OutputStream { get { return Response.OutputStream; } }

		public void AddHeader(string name, string value)
		{
			Response.AppendHeader(name, value);
		}

		public void Redirect(string url)
		{
			Response.StatusCode = (int)HttpStatusCode.Found;
			Response.AppendHeader("Location", url);
		}

		public void Close()
		{
			if (IsClosed) return;
			IsClosed = true;
			try
			{
				Response.Close();
			}
			catch (ObjectDisposedException)
			{
			}
		}
	}
}
