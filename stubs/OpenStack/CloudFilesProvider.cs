// Stands in for openstack.net (net.openstack, the OpenStack/Rackspace SDK no registry serves): the
// Cloud Files (OpenStack Swift) object storage calls of its CloudFilesProvider that 015's Rackspace
// provider and container make, sent over HttpWebRequest. The provider signs in with the Swift token
// protocol (GET on the identity URL with X-Auth-User/X-Auth-Key, answered with X-Auth-Token and
// X-Storage-Url); the identity URL is the setting OPENSTACK_IDENTITY_URL (environment), read when the
// provider is made; there is no built-in address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using net.openstack.Core.Domain;
using net.openstack.Core.Exceptions;
using net.openstack.Core.Exceptions.Response;
using Newtonsoft.Json.Linq;

namespace net.openstack.Providers.Rackspace
{
	public class CloudFilesProvider
	{
		public const string IdentityUrlSetting = "OPENSTACK_IDENTITY_URL";

		private readonly CloudIdentity m_identity;
		private readonly Uri m_identityUrl;
		private readonly object m_lock = new object();
		private string m_token;
		private string m_storageUrl;
		private int m_connectionLimit = ServicePointManager.DefaultConnectionLimit;

		public CloudFilesProvider(CloudIdentity defaultIdentity)
		{
			if (defaultIdentity == null)
				throw new ArgumentNullException("defaultIdentity");
			string url = Environment.GetEnvironmentVariable(IdentityUrlSetting);
			if (string.IsNullOrEmpty(url))
				throw new InvalidOperationException("No identity URL: the setting " + IdentityUrlSetting + " is empty.");
			m_identity = defaultIdentity;
			m_identityUrl = new Uri(url);
		}

		/// <summary>
		/// How many connections run at once to the storage service.
		/// </summary>
		public int ConnectionLimit
		{
			get { return m_connectionLimit; }
			set
			{
				m_connectionLimit = value;
				lock (m_lock)
				{
					if (m_storageUrl != null)
						ServicePointManager.FindServicePoint(new Uri(m_storageUrl)).ConnectionLimit = value;
				}
			}
		}

		public void CreateContainer(string container)
		{
			Send("PUT", Path(container, null), null, null, r => 0);
		}

		public Dictionary<string, string> GetContainerMetaData(string container)
		{
			return Send("HEAD", Path(container, null), null, null, MetaData);
		}

		public IEnumerable<Container> ListContainers(string marker = null)
		{
			return Send("GET", Query("", null, marker), null, null, r => ReadJson(r))
				.Select(c => new Container { Name = (string)c["name"], Count = (long)c["count"], Bytes = (long)c["bytes"] })
				.ToList();
		}

		/// <summary>
		/// Deletes the container; with deleteObjects, the objects it holds first.
		/// </summary>
		public void DeleteContainer(string container, bool deleteObjects = false)
		{
			if (deleteObjects)
			{
				List<ContainerObject> objects;
				while ((objects = ListObjects(container).ToList()).Count > 0)
					DeleteObjects(container, objects.Select(o => o.Name));
			}
			try
			{
				Send("DELETE", Path(container, null), null, null, r => 0);
			}
			catch (ResponseException e) when (e.Response.StatusCode == HttpStatusCode.Conflict)
			{
				throw new ContainerNotEmptyException("The container " + container + " is not empty.");
			}
		}

		public IEnumerable<ContainerObject> ListObjects(string container, string marker = null, string prefix = null)
		{
			return Send("GET", Query(Path(container, null), prefix, marker), null, null, r => ReadJson(r))
				.Select(o => new ContainerObject { Name = (string)o["name"], Bytes = (long)o["bytes"], Hash = (string)o["hash"] })
				.ToList();
		}

		public void CreateObject(string container, Stream stream, string objectName)
		{
			Send("PUT", Path(container, objectName), null, stream, r => 0);
		}

		public void GetObject(string container, string objectName, Stream outputStream)
		{
			Send("GET", Path(container, objectName), null, null, r =>
			{
				using (Stream body = r.GetResponseStream())
					body.CopyTo(outputStream);
				return 0;
			});
		}

		public Dictionary<string, string> GetObjectMetaData(string container, string objectName)
		{
			return Send("HEAD", Path(container, objectName), null, null, MetaData);
		}

		/// <summary>
		/// A server-side copy (PUT with X-Copy-From), then the source is deleted.
		/// </summary>
		public void MoveObject(string sourceContainerName, string sourceObjectName, string destinationContainerName, string destinationObjectName)
		{
			Send("PUT", Path(destinationContainerName, destinationObjectName),
				new Dictionary<string, string> { { "X-Copy-From", "/" + Path(sourceContainerName, sourceObjectName) } },
				Stream.Null, r => 0);
			DeleteObject(sourceContainerName, sourceObjectName);
		}

		public void DeleteObject(string container, string objectName)
		{
			Send("DELETE", Path(container, objectName), null, null, r => 0);
		}

		public void DeleteObjects(string container, IEnumerable<string> objectNames)
		{
			foreach (string objectName in objectNames)
				DeleteObject(container, objectName);
		}

		private static string Path(string container, string objectName)
		{
			string path = Uri.EscapeDataString(container);
			if (objectName != null)
				path += "/" + string.Join("/", objectName.Split('/').Select(Uri.EscapeDataString));
			return path;
		}

		private static string Query(string path, string prefix, string marker)
		{
			string query = path + "?format=json";
			if (!string.IsNullOrEmpty(prefix))
				query += "&prefix=" + Uri.EscapeDataString(prefix);
			if (!string.IsNullOrEmpty(marker))
				query += "&marker=" + Uri.EscapeDataString(marker);
			return query;
		}

		private static JArray ReadJson(HttpWebResponse response)
		{
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				string text = reader.ReadToEnd();
				return text.Length == 0 ? new JArray() : JArray.Parse(text);
			}
		}

		private static Dictionary<string, string> MetaData(HttpWebResponse response)
		{
			return response.Headers.AllKeys.ToDictionary(k => k, k => response.Headers[k], StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Signs in once, keeping the token and storage URL the identity service hands out.
		/// </summary>
		private void Authenticate(out string token, out string storageUrl)
		{
			lock (m_lock)
			{
				if (m_token == null)
				{
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_identityUrl);
					request.Method = "GET";
					request.Headers["X-Auth-User"] = m_identity.Username;
					request.Headers["X-Auth-Key"] = m_identity.APIKey;
					using (HttpWebResponse response = GetResponse(request))
					{
						m_token = response.Headers["X-Auth-Token"];
						m_storageUrl = response.Headers["X-Storage-Url"].TrimEnd('/') + "/";
					}
					ServicePointManager.FindServicePoint(new Uri(m_storageUrl)).ConnectionLimit = m_connectionLimit;
				}
				token = m_token;
				storageUrl = m_storageUrl;
			}
		}

		private T Send<T>(string method, string path, Dictionary<string, string> headers, Stream content, Func<HttpWebResponse, T> read)
		{
			string token, storageUrl;
			Authenticate(out token, out storageUrl);
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(storageUrl + path);
			request.Method = method;
			request.Headers["X-Auth-Token"] = token;
			if (headers != null)
				foreach (KeyValuePair<string, string> header in headers)
					request.Headers[header.Key] = header.Value;
			if (method == "PUT")
			{
				Stream body = content ?? Stream.Null;
				if (body.CanSeek)
					request.ContentLength = body.Length - body.Position;
				else
					request.SendChunked = true;
				request.AllowWriteStreamBuffering = false;
				using (Stream requestStream = request.GetRequestStream())
					body.CopyTo(requestStream);
			}
			using (HttpWebResponse response = GetResponse(request))
				return read(response);
		}

		/// <summary>
		/// The answer, or the error its status stands for.
		/// </summary>
		private static HttpWebResponse GetResponse(HttpWebRequest request)
		{
			try
			{
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e) when (e.Response is HttpWebResponse)
			{
				using (HttpWebResponse response = (HttpWebResponse)e.Response)
				{
					string text;
					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
						text = reader.ReadToEnd();
					RestResponse answer = new RestResponse(response.StatusCode, text);
					switch (response.StatusCode)
					{
						case HttpStatusCode.NotFound:
							throw new ItemNotFoundException(answer);
						case HttpStatusCode.Unauthorized:
							throw new UserNotAuthorizedException(answer);
						default:
							throw new ResponseException(string.Format("{0} {1}: {2} {3}", request.Method, request.RequestUri, (int)response.StatusCode, text), answer);
					}
				}
			}
		}
	}
}
