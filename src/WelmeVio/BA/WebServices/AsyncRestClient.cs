using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceStack.Common.Web;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Licensing;
using WelmeVio.BA.WebServices.Api;
using WelmeVio.Functional;
using WelmeVio.WebServices;

namespace WelmeVio.BA.WebServices
{
	/// <summary>
	/// Calls the web services of another machine (directly or through its tunnel) with JSON bodies
	/// and HTTP Basic credentials; each answer is a task of an HttpResponse. After every call the
	/// client tells its RequestMachineStatus subscribers how the machine answered, with what the
	/// response DTO says about the machine.
	/// </summary>
	public class AsyncRestClient
	{
		public static readonly TimeSpan ShortTimeout = TimeSpan.FromSeconds(10);
		public static readonly TimeSpan NormalTimeout = TimeSpan.FromSeconds(30);
		public static readonly TimeSpan LongTimeout = TimeSpan.FromMinutes(2);
		public static readonly TimeSpan SuperLongTimeout = TimeSpan.FromMinutes(10);

		private readonly string baseUri;
		private readonly string userName;
		private readonly string password;
		private readonly bool unreachable;

		public AsyncRestClient(string baseUri, MachineId machineId, string userName, string password)
		{
			this.baseUri = baseUri == null ? null : baseUri.TrimEnd('/');
			MachineId = machineId;
			this.userName = userName;
			this.password = password;
			Timeout = NormalTimeout;
		}

		public AsyncRestClient(string baseUri, string userName, string password)
			: this(baseUri, default(MachineId), userName, password)
		{
		}

		private AsyncRestClient() : this(null, default(MachineId), null, null)
		{
			unreachable = true;
		}

		/// <summary>A client of a machine that can't be reached now: every call answers 503.</summary>
		public static AsyncRestClient Unreachable()
		{
			return new AsyncRestClient();
		}

		public MachineId MachineId { get; private set; }
		public TimeSpan Timeout { get; set; }

		public event Action<RequestMachineStatusEventArgs> RequestMachineStatus;

		public Task<HttpResponse<T>> Get<T>(string uri)
		{
			return Send<T>("GET", uri, null, Maybe<DateTime>.Nothing);
		}

		public Task<HttpResponse<T>> Get<T>(string uri, Maybe<DateTime> ifModifiedSince)
		{
			return Send<T>("GET", uri, null, ifModifiedSince);
		}

		/// <summary>GET with the request DTO's set properties as the query string.</summary>
		public Task<HttpResponse<T>> Get<T>(string uri, object request, Maybe<DateTime> ifModifiedSince)
		{
			return Send<T>("GET", AppendQuery(uri, request), null, ifModifiedSince);
		}

		public Task<HttpResponse<T>> Put<T>(string uri, object body)
		{
			return Send<T>("PUT", uri, body, Maybe<DateTime>.Nothing);
		}

		public Task<HttpResponse<T>> Post<T>(string uri, object body)
		{
			return Send<T>("POST", uri, body, Maybe<DateTime>.Nothing);
		}

		public Task<HttpResponse<T>> Delete<T>(string uri)
		{
			return Send<T>("DELETE", uri, null, Maybe<DateTime>.Nothing);
		}

		/// <summary>
		/// POSTs a file as multipart/form-data, the request DTO's set properties going along as form
		/// fields.
		/// </summary>
		public Task<HttpResponse<T>> PostFileWithRequest<T>(string uri, FileInfo file, string mimeType, object request)
		{
			var boundary = "----" + Guid.NewGuid().ToString("N");
			return Send<T>("POST", uri, new MultipartBody(boundary, file, mimeType, request), Maybe<DateTime>.Nothing);
		}

		private class MultipartBody
		{
			public MultipartBody(string boundary, FileInfo file, string mimeType, object request)
			{
				Boundary = boundary;
				File = file;
				MimeType = mimeType;
				Request = request;
			}

			public string Boundary { get; private set; }
			public FileInfo File { get; private set; }
			public string MimeType { get; private set; }
			public object Request { get; private set; }

			public void WriteTo(Stream stream)
			{
				var headerText = new StringBuilder();
				if (Request != null)
				{
					foreach (var p in JObject.FromObject(Request).Properties().Where(p => p.Value.Type != JTokenType.Null && p.Value.Type != JTokenType.Object && p.Value.Type != JTokenType.Array))
					{
						headerText.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", Boundary, p.Name, Convert.ToString(((JValue)p.Value).Value, System.Globalization.CultureInfo.InvariantCulture));
					}
				}
				headerText.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n", Boundary, File.Name, MimeType);
				var head = Encoding.UTF8.GetBytes(headerText.ToString());
				stream.Write(head, 0, head.Length);
				using (var content = File.OpenRead())
				{
					content.CopyTo(stream);
				}
				var tail = Encoding.UTF8.GetBytes("\r\n--" + Boundary + "--\r\n");
				stream.Write(tail, 0, tail.Length);
			}
		}

		/// <summary>
		/// Pings the machine; its details changed since lastModified when the answer is the new
		/// modification time (Nothing when they did not, or when the machine did not answer).
		/// </summary>
		public Task<Maybe<DateTime>> Ping(DateTime lastModified)
		{
			var uri = string.Format("/machines/{0}/ping", Uri.EscapeDataString((string)MachineId ?? string.Empty));
			return Get<PingResponse>(uri, (Maybe<DateTime>)lastModified).ContinueWith(t =>
				t.Result.StatusCode == HttpStatusCode.OK ? t.Result.LastModified : Maybe<DateTime>.Nothing);
		}

		private static string AppendQuery(string uri, object request)
		{
			if (request == null)
			{
				return uri;
			}
			var pairs = JObject.FromObject(request).Properties()
				.Where(p => p.Value.Type != JTokenType.Null && p.Value.Type != JTokenType.Object && p.Value.Type != JTokenType.Array)
				.Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(Convert.ToString(((JValue)p.Value).Value, System.Globalization.CultureInfo.InvariantCulture)));
			var query = string.Join("&", pairs);
			return query.Length == 0 ? uri : uri + (uri.Contains("?") ? "&" : "?") + query;
		}

		private Task<HttpResponse<T>> Send<T>(string method, string uri, object body, Maybe<DateTime> ifModifiedSince)
		{
			if (unreachable)
			{
				OnStatus(new RequestMachineStatusEventArgs(MachineStatus.Unreachable));
				return Task.FromResult(new HttpResponse<T>(HttpStatusCode.ServiceUnavailable));
			}
			return Task.Run(() => Call<T>(method, uri, body, ifModifiedSince));
		}

		private HttpResponse<T> Call<T>(string method, string uri, object body, Maybe<DateTime> ifModifiedSince)
		{
			var args = new RequestMachineStatusEventArgs(MachineStatus.Ok);
			var request = (HttpWebRequest)WebRequest.Create(uri.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? uri : baseUri + (uri.StartsWith("/") ? uri : "/" + uri));
			request.Method = method;
			request.Accept = "application/json";
			request.Timeout = (int)Timeout.TotalMilliseconds;
			request.ReadWriteTimeout = (int)Timeout.TotalMilliseconds;
			request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
			{
				if (errors == SslPolicyErrors.None)
				{
					return true;
				}
				args.FailedCertificate = new X509Certificate2(certificate);
				return false;
			};
			if (userName != null)
			{
				request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
			}
			foreach (var since in ifModifiedSince)
			{
				request.IfModifiedSince = since;
			}
			HttpResponse<T> result;
			try
			{
				var multipart = body as MultipartBody;
				if (multipart != null)
				{
					request.ContentType = "multipart/form-data; boundary=" + multipart.Boundary;
					request.AllowWriteStreamBuffering = false;
					request.SendChunked = true;
					using (var stream = request.GetRequestStream())
					{
						multipart.WriteTo(stream);
					}
				}
				else if (body != null)
				{
					request.ContentType = "application/json";
					var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
					using (var stream = request.GetRequestStream())
					{
						stream.Write(bytes, 0, bytes.Length);
					}
				}
				using (var response = (HttpWebResponse)request.GetResponse())
				{
					result = Read<T>(response, args);
				}
			}
			catch (WebException e)
			{
				var response = e.Response as HttpWebResponse;
				if (response != null)
				{
					using (response)
					{
						result = Read<T>(response, args);
					}
					args.Status = response.StatusCode == HttpStatusCode.NotModified ? MachineStatus.Ok
						: response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden ? MachineStatus.Unauthorized
						: response.StatusCode == HttpStatusCode.NotFound ? MachineStatus.UnknownMachineId
						: MachineStatus.OtherServiceException;
				}
				else
				{
					// The WebExceptionStatus names the machine status where the enum shares the name.
					MachineStatus status;
					args.Status = Enum.TryParse(e.Status.ToString(), out status) ? status : MachineStatus.OtherWebException;
					result = new HttpResponse<T>(HttpStatusCode.ServiceUnavailable);
				}
			}
			catch (Exception)
			{
				args.Status = MachineStatus.OtherError;
				result = new HttpResponse<T>(HttpStatusCode.ServiceUnavailable);
			}
			OnStatus(args);
			return result;
		}

		private static HttpResponse<T> Read<T>(HttpWebResponse response, RequestMachineStatusEventArgs args)
		{
			string responseBody;
			using (var reader = new StreamReader(response.GetResponseStream()))
			{
				responseBody = reader.ReadToEnd();
			}
			var result = new HttpResponse<T>(response.StatusCode);
			if (!string.IsNullOrWhiteSpace(responseBody) && response.StatusCode != HttpStatusCode.NotModified)
			{
				try
				{
					var dto = JsonConvert.DeserializeObject<T>(responseBody);
					result.Response = dto;
					args.ReadFrom(dto);
				}
				catch (JsonException)
				{
					// A body that is not the DTO (an HTML error page) leaves the response empty.
				}
			}
			DateTime lastModified;
			if (DateTime.TryParse(response.Headers[HttpResponseHeader.LastModified], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out lastModified))
			{
				result.LastModified = lastModified;
			}
			return result;
		}

		private void OnStatus(RequestMachineStatusEventArgs args)
		{
			var handler = RequestMachineStatus;
			if (handler != null)
			{
				handler(args);
			}
		}

		/// <summary>How the machine answered a call, and what the answer's DTO says about the machine.</summary>
		public class RequestMachineStatusEventArgs : EventArgs
		{
			public RequestMachineStatusEventArgs(MachineStatus status)
			{
				Status = status;
			}

			public MachineStatus Status { get; set; }
			public Maybe<IHasRemoteConsoleStatus> RcStatus { get; private set; }
			public Maybe<string> MachineName { get; private set; }
			public Maybe<TimeSpan> MachineOffset { get; private set; }
			public Maybe<int?> NumEnabledJobs { get; private set; }
			public Maybe<IDictionary<BackupReportStatus, int>> JobsStatusSummary { get; private set; }
			public Maybe<string> PrineRexVersion { get; private set; }
			public Maybe<string> PrineRexInternalVersion { get; private set; }
			public Maybe<bool> IsBetaVersion { get; private set; }
			public Maybe<bool> IsBlocked { get; private set; }
			public Maybe<string> CSGEnabled { get; private set; }
			public Maybe<string> SoftwareEdition { get; private set; }
			public Maybe<int> BackupCareRemaining { get; private set; }
			public Maybe<BackupCareLicenseType> BackupCareRemainingType { get; private set; }
			public Maybe<bool> IsMSP { get; private set; }
			public Maybe<DateTime> LastCheckDateMSP { get; private set; }
			public Maybe<bool> LastCheckSuccessfulMSP { get; private set; }
			public Maybe<X509Certificate2> FailedCertificate { get; internal set; }
			/// <summary>Credentials the machine gave back in place of the ones the client holds (none in these answers).</summary>
			public Maybe<string> CorrectedUserName { get; internal set; }
			public Maybe<string> CorrectedPassword { get; internal set; }

			internal void ReadFrom(object dto)
			{
				var rc = dto as IHasRemoteConsoleStatus;
				if (rc != null) RcStatus = Maybe<IHasRemoteConsoleStatus>.Just(rc);
				var name = dto as IHasMachineName;
				if (name != null && name.MachineName != null) MachineName = name.MachineName;
				var now = dto as IHasDateTimeNow;
				if (now != null && now.DateTimeNow.HasValue) MachineOffset = now.DateTimeNow.Value - DateTime.UtcNow;
				var jobs = dto as IHasNumEnabledJobs;
				if (jobs != null) NumEnabledJobs = Maybe<int?>.Just(jobs.NumEnabledJobs);
				var summary = dto as IHasJobsStatusSummary;
				if (summary != null && summary.JobsStatusSummary != null) JobsStatusSummary = Maybe<IDictionary<BackupReportStatus, int>>.Just(MachineInfo.ParseJobsStatusSummary(summary.JobsStatusSummary));
				var version = dto as IHasPrineRexVersion;
				if (version != null)
				{
					if (version.PrineRexVersion != null) PrineRexVersion = version.PrineRexVersion;
					if (version.PrineRexInternalVersion != null) PrineRexInternalVersion = version.PrineRexInternalVersion;
					IsBetaVersion = version.IsBetaVersion;
					if (version.SoftwareEdition != null) SoftwareEdition = version.SoftwareEdition;
				}
				var csg = dto as IHasCryptoSafeGuardStatus;
				if (csg != null)
				{
					IsBlocked = csg.IsBlocked;
					if (csg.CSGEnabled != null) CSGEnabled = csg.CSGEnabled;
				}
				var license = dto as IHasLicenseInfo;
				if (license != null)
				{
					BackupCareRemaining = license.BackupCareRemaining;
					BackupCareRemainingType = license.BackupCareRemainingType;
					IsMSP = license.IsMSP;
					LastCheckDateMSP = license.LastCheckDateMSP;
					LastCheckSuccessfulMSP = license.LastCheckSuccessfulMSP;
				}
			}
		}
	}

	public static class HttpResponseExtensions
	{
		/// <summary>The DTO of a response; an answer without one becomes the HttpError of its status.</summary>
		public static T ToResponseDto<T>(this HttpResponse<T> response)
		{
			foreach (var dto in response.Response)
			{
				return dto;
			}
			throw new HttpError(response.StatusCode, response.StatusCode.ToString());
		}
	}
}
