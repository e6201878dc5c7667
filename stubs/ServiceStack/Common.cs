// Stands in for ServiceStack v3 (ServiceStack.Common, ServiceStack.Common.Web, ServiceStack.Text; no
// package registry serves v3 here): the HTTP error and result types services return, URN cache keys
// and the string helpers, as the web service parts (050, 052) use them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ServiceStack.Common.Web
{
	/// <summary>Thrown by a service to answer with an HTTP error status and a message.</summary>
	public class HttpError : Exception
	{
		public HttpError(string message) : this(HttpStatusCode.InternalServerError, message) { }
		public HttpError(HttpStatusCode statusCode, string errorMessage) : this(statusCode, statusCode.ToString(), errorMessage) { }
		public HttpError(HttpStatusCode statusCode, string errorCode, string errorMessage) : base(errorMessage ?? errorCode)
		{
			StatusCode = statusCode;
			ErrorCode = errorCode;
		}
		public HttpError(HttpStatusCode statusCode, Exception innerException)
			: base(innerException.Message, innerException)
		{
			StatusCode = statusCode;
			ErrorCode = innerException.GetType().Name;
		}

		public HttpStatusCode StatusCode { get; set; }
		public string ErrorCode { get; set; }

		public static Exception NotFound(string message) { return new HttpError(HttpStatusCode.NotFound, message); }
		public static Exception Conflict(string message) { return new HttpError(HttpStatusCode.Conflict, message); }
		public static Exception Unauthorized(string message) { return new HttpError(HttpStatusCode.Unauthorized, message); }
	}

	public interface IHttpResult
	{
		HttpStatusCode StatusCode { get; set; }
		Dictionary<string, string> Headers { get; }
		object Response { get; set; }
		FileInfo FileInfo { get; }
		DateTime? LastModified { get; set; }
	}

	/// <summary>A service's answer with its status code, headers, a body DTO or a file to send.</summary>
	public class HttpResult : IHttpResult
	{
		public HttpResult() : this(null, HttpStatusCode.OK) { }

		public HttpResult(object response, HttpStatusCode statusCode)
		{
			Response = response;
			StatusCode = statusCode;
			Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		public HttpResult(FileInfo fileResponse, bool asAttachment) : this(null, HttpStatusCode.OK)
		{
			FileInfo = fileResponse;
			if (asAttachment)
			{
				Headers["Content-Disposition"] = string.Format("attachment; filename=\"{0}\"", fileResponse.Name);
			}
		}

		public HttpStatusCode StatusCode { get; set; }
		public Dictionary<string, string> Headers { get; private set; }
		/// <summary>Response headers (the same as Headers).</summary>
		public IDictionary<string, string> Options { get { return Headers; } }
		public object Response { get; set; }
		public FileInfo FileInfo { get; private set; }
		public DateTime? LastModified { get; set; }
	}
}

namespace ServiceStack.Common
{
	/// <summary>URN keys: "urn:{TypeName}:{part}:{part}...".</summary>
	public static class UrnId
	{
		public static string CreateWithParts<T>(params string[] keyParts)
		{
			return CreateWithParts(typeof(T).Name, keyParts);
		}

		public static string CreateWithParts(string objectTypeName, params string[] keyParts)
		{
			return "urn:" + objectTypeName + string.Concat(keyParts.Select(p => ":" + p));
		}
	}
}

namespace ServiceStack.Common.Web
{
	public static class MimeTypes
	{
		/// <summary>The content type of a file by its name's extension (application/octet-stream when unknown).</summary>
		public static string GetMimeType(string fileNameOrExt)
		{
			var name = fileNameOrExt.StartsWith(".") ? "file" + fileNameOrExt : fileNameOrExt;
			return System.Web.MimeMapping.GetMimeMapping(name);
		}
	}

	/// <summary>Names of the HTTP headers the services read.</summary>
	public static class HttpHeaders
	{
		public const string Host = "Host";
	}

	public static class ResponseStatusExtensions
	{
		/// <summary>True where the response carries an error the host or service set (an error code with its message).</summary>
		public static bool IsErrorResponse(this ServiceStack.ServiceInterface.ServiceModel.IHasResponseStatus response)
		{
			var status = response == null ? null : response.ResponseStatus;
			return status != null && status.ErrorCode != null && status.Message != null;
		}
	}
}

namespace ServiceStack.Text
{
	public static class StringExtensions
	{
		public static byte[] ToUtf8Bytes(this string value)
		{
			return Encoding.UTF8.GetBytes(value);
		}
	}
}

namespace ServiceStack.Text
{
	/// <summary>JSON text of a value (through Newtonsoft.Json).</summary>
	public static class JsonSerializer
	{
		public static string SerializeToString<T>(T value)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(value);
		}

		public static T DeserializeFromString<T>(string value)
		{
			return string.IsNullOrEmpty(value) ? default(T) : Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
		}

		public static object DeserializeFromStream(Type type, Stream stream)
		{
			using (var reader = new StreamReader(stream))
			{
				var text = reader.ReadToEnd();
				return string.IsNullOrEmpty(text) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject(text, type);
			}
		}
	}
}
