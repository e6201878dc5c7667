// Stands in for ServiceStack v3 (ServiceStack.ServiceHost; no package registry serves v3 here): the
// request DTO attributes and interfaces, the HTTP request/response abstractions and the route table
// that the web service parts (050, 052) use. Written from those callers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;

namespace ServiceStack.ServiceHost
{
	/// <summary>A request DTO whose answer is a TResponse.</summary>
	public interface IReturn { }
	public interface IReturn<T> : IReturn { }

	/// <summary>A service class; its Get/Put/Post/Delete/Patch/Any methods take the request DTO.</summary>
	public interface IService { }
	public interface IGet<T> { object Get(T request); }
	public interface IPut<T> { object Put(T request); }
	public interface IPost<T> { object Post(T request); }
	public interface IDelete<T> { object Delete(T request); }
	public interface IPatch<T> { object Patch(T request); }

	/// <summary>Route of a request DTO: a path template ("/machines/{MachineId}/ping") and the verbs it takes.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RouteAttribute : Attribute
	{
		public RouteAttribute(string path) : this(path, null) { }
		public RouteAttribute(string path, string verbs)
		{
			Path = path;
			Verbs = verbs;
		}
		public string Path { get; set; }
		public string Verbs { get; set; }
		public string Summary { get; set; }
		public string Notes { get; set; }
	}

	/// <summary>Describes a DTO member for the API documentation.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
	public class ApiMemberAttribute : Attribute
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public string ParameterType { get; set; }
		public string DataType { get; set; }
		public bool IsRequired { get; set; }
		public string Verb { get; set; }
		public bool AllowMultiple { get; set; }
	}

	/// <summary>Documents an error answer of a request.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
	public class ApiResponseAttribute : Attribute
	{
		public ApiResponseAttribute(HttpStatusCode statusCode, string description)
		{
			StatusCode = (int)statusCode;
			Description = description;
		}
		public int StatusCode { get; set; }
		public string Description { get; set; }
	}

	/// <summary>Which verbs a request filter applies to.</summary>
	[Flags]
	public enum ApplyTo
	{
		None = 0,
		All = int.MaxValue,
		Get = 1 << 0,
		Post = 1 << 1,
		Put = 1 << 2,
		Delete = 1 << 3,
		Patch = 1 << 4,
		Options = 1 << 5,
		Head = 1 << 6,
	}

	public static class ApplyToUtils
	{
		public static ApplyTo VerbAsApplyTo(string httpMethod)
		{
			ApplyTo applyTo;
			return Enum.TryParse(httpMethod, true, out applyTo) ? applyTo : ApplyTo.None;
		}
	}

	/// <summary>Something that hands out registered dependencies.</summary>
	public interface IResolver
	{
		T TryResolve<T>();
	}

	public interface IHttpRequest : IResolver
	{
		object OriginalRequest { get; }
		string OperationName { get; set; }
		string HttpMethod { get; }
		string ContentType { get; }
		string UserAgent { get; }
		string RawUrl { get; }
		string AbsoluteUri { get; }
		string PathInfo { get; }
		string UserHostAddress { get; }
		string ResponseContentType { get; set; }
		NameValueCollection Headers { get; }
		NameValueCollection QueryString { get; }
		IDictionary<string, Cookie> Cookies { get; }
		Dictionary<string, object> Items { get; }
		Stream InputStream { get; }
	}

	public interface IHttpResponse
	{
		object OriginalResponse { get; }
		int StatusCode { get; set; }
		string StatusDescription { get; set; }
		string ContentType { get; set; }
		Stream OutputStream { get; }
		bool IsClosed { get; }
		void AddHeader(string name, string value);
		void Redirect(string url);
		void Close();
	}

	/// <summary>What the endpoint of a request is (as far as the services ask: an HTML page request).</summary>
	[Flags]
	public enum EndpointAttributes
	{
		None = 0,
		Html = 1 << 0,
	}

	/// <summary>A file uploaded with a multipart/form-data request.</summary>
	public interface IHttpFile
	{
		string FileName { get; }
		string ContentType { get; }
		long ContentLength { get; }
		Stream InputStream { get; }
		void SaveTo(string path);
	}

	public interface IRequestContext
	{
		EndpointAttributes EndpointAttributes { get; }
		IHttpFile[] Files { get; }
		string ResponseContentType { get; }
		string GetHeader(string headerName);
		IHttpRequest HttpRequest { get; }
		IHttpResponse HttpResponse { get; }
	}

	/// <summary>Handles one request with the request's operation name.</summary>
	public interface IServiceStackHttpHandler
	{
		void ProcessRequest(IHttpRequest request, IHttpResponse response, string operationName);
	}

	/// <summary>Registers the routes of request DTOs.</summary>
	public interface IServiceRoutes
	{
		IServiceRoutes Add(Type requestType, string restPath, string verbs);
	}

	public class ServiceRoutes : IServiceRoutes
	{
		public readonly List<RestPath> RestPaths = new List<RestPath>();

		public IServiceRoutes Add(Type requestType, string restPath, string verbs)
		{
			RestPaths.Add(new RestPath(requestType, restPath, verbs));
			return this;
		}
	}

	/// <summary>One route: a request type, its path template and allowed verbs.</summary>
	public class RestPath
	{
		readonly string[] segments;

		public RestPath(Type requestType, string path, string verbs)
		{
			RequestType = requestType;
			Path = path;
			AllowsAllVerbs = string.IsNullOrWhiteSpace(verbs) || verbs.Trim() == "*";
			AllowedVerbs = AllowsAllVerbs ? "*" : verbs.ToUpperInvariant();
			segments = SplitPath(path);
		}

		public Type RequestType { get; private set; }
		public string Path { get; private set; }
		public bool AllowsAllVerbs { get; private set; }
		public string AllowedVerbs { get; private set; }

		static string[] SplitPath(string path)
		{
			return (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public bool IsVerbAllowed(string httpMethod)
		{
			return AllowsAllVerbs || AllowedVerbs.Split(',', ' ').Any(v => string.Equals(v.Trim(), httpMethod, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Matches a request path: literal segments compare without case, {Name} takes one segment,
		/// {Name*} takes the rest. Returns the number of literal segments matched (the better match
		/// the higher), or -1, and the variables taken.
		/// </summary>
		public int Match(string pathInfo, out Dictionary<string, string> variables)
		{
			variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			var parts = SplitPath(pathInfo);
			var literals = 0;
			for (var i = 0; i < segments.Length; i++)
			{
				var segment = segments[i];
				if (segment.StartsWith("{") && segment.EndsWith("}"))
				{
					var name = segment.Substring(1, segment.Length - 2);
					if (name.EndsWith("*"))
					{
						variables[name.TrimEnd('*')] = string.Join("/", parts.Skip(i).Select(Uri.UnescapeDataString));
						return literals;
					}
					if (i >= parts.Length) return -1;
					variables[name] = Uri.UnescapeDataString(parts[i]);
				}
				else
				{
					if (i >= parts.Length || !string.Equals(segment, parts[i], StringComparison.OrdinalIgnoreCase)) return -1;
					literals++;
				}
			}
			return parts.Length == segments.Length ? literals : -1;
		}
	}

	public static class HttpRequestExtensions
	{
		/// <summary>
		/// True when the client sent If-Modified-Since and the resource has not changed since then
		/// (compared to the second, as the header carries no finer time).
		/// </summary>
		public static bool HasNotModifiedSince(this IHttpRequest request, DateTime? lastModified)
		{
			if (!lastModified.HasValue) return false;
			var header = request.Headers["If-Modified-Since"];
			DateTime since;
			if (header == null || !DateTime.TryParse(header, System.Globalization.CultureInfo.InvariantCulture,
				System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out since))
			{
				return false;
			}
			var modified = lastModified.Value.ToUniversalTime();
			modified = modified.AddTicks(-(modified.Ticks % TimeSpan.TicksPerSecond));
			return modified <= since;
		}
	}
}

namespace ServiceStack.ServiceHost
{
	public static class HttpResponseExtensions
	{
		/// <summary>Ends the request here: what the response holds so far is sent and nothing more runs.</summary>
		/// <param name="skipResponse">True leaves the response open for the host to close after its own writing.</param>
		public static void EndServiceStackRequest(this IHttpResponse res, bool skipResponse = false)
		{
			if (!skipResponse)
			{
				res.Close();
			}
		}
	}
}
