using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using WelmeVio.Cloud.Exceptions;

namespace WelmeVio.Cloud
{
	/// <summary>
	/// Containers on a WebDAV server: each container is a collection beneath the configured URL,
	/// reached with the user and password of the config (PROPFIND, MKCOL, PUT, GET, DELETE).
	/// </summary>
	internal class WebDAVCloudFileProvider : ICloudFileProviderAsync
	{
		private readonly WebDAVCloudProviderConfig _config;
		private readonly HttpClient _client;

		public WebDAVCloudFileProvider(WebDAVCloudProviderConfig config)
		{
			_config = config;
			var handler = new HttpClientHandler { PreAuthenticate = true };
			if (!string.IsNullOrEmpty(config.User))
			{
				handler.Credentials = new NetworkCredential(config.User, config.Password);
			}
			if (config.IgnoreSSLWarnings)
			{
				handler.ServerCertificateCustomValidationCallback = (m, c, ch, e) => true;
			}
			_client = new HttpClient(handler);
			if (config.TimeoutValue > TimeSpan.Zero)
			{
				_client.Timeout = config.TimeoutValue;
			}
		}

		public async Task<ICloudFileContainerAsync> CreateContainerAsync(string containerName, CancellationToken cancellationToken)
		{
			var url = ContainerUrl(containerName);
			if (!await CollectionExists(url, cancellationToken))
			{
				await Send(new HttpRequestMessage(new HttpMethod("MKCOL"), url), cancellationToken, $"{nameof(CreateContainerAsync)}({containerName})");
			}
			return new WebDAVCloudFileContainer(this, url);
		}

		/// <summary>Makes the collection at url; one that is there already (405) is fine.</summary>
		internal async Task MakeCollection(string url, CancellationToken cancellationToken)
		{
			using (var response = await _client.SendAsync(new HttpRequestMessage(new HttpMethod("MKCOL"), url), cancellationToken))
			{
				if (response.StatusCode != HttpStatusCode.MethodNotAllowed)
				{
					Check(response, $"MKCOL {url}");
				}
			}
		}

		public async Task<ICloudFileContainerAsync> GetContainerAsync(string containerName, CancellationToken cancellationToken)
		{
			var url = ContainerUrl(containerName);
			if (!await CollectionExists(url, cancellationToken))
			{
				throw new CloudException($"WebDAVCloudFileProvider.{nameof(GetContainerAsync)}({containerName}): not found", null, HttpStatusCode.NotFound);
			}
			return new WebDAVCloudFileContainer(this, url);
		}

		public async Task<IEnumerable<string>> ListContainersAsync(CancellationToken cancellationToken)
		{
			return (await PropFind(_config.Url, cancellationToken)).Where(e => e.IsCollection).Select(e => e.Name).ToList();
		}

		private string ContainerUrl(string containerName)
		{
			return _config.Url + Uri.EscapeDataString(containerName ?? string.Empty) + "/";
		}

		private async Task<bool> CollectionExists(string url, CancellationToken cancellationToken)
		{
			var request = new HttpRequestMessage(new HttpMethod("PROPFIND"), url);
			request.Headers.Add("Depth", "0");
			using (var response = await _client.SendAsync(request, cancellationToken))
			{
				if (response.StatusCode == HttpStatusCode.NotFound)
				{
					return false;
				}
				Check(response, $"PROPFIND {url}");
				return true;
			}
		}

		/// <summary>The members of the collection at url (itself left out): name, size, collection or not.</summary>
		internal async Task<List<WebDAVEntry>> PropFind(string url, CancellationToken cancellationToken)
		{
			var request = new HttpRequestMessage(new HttpMethod("PROPFIND"), url);
			request.Headers.Add("Depth", "1");
			request.Content = new StringContent("<?xml version=\"1.0\"?><propfind xmlns=\"DAV:\"><prop><getcontentlength/><resourcetype/></prop></propfind>", Encoding.UTF8, "application/xml");
			string body;
			using (var response = await Send(request, cancellationToken, $"PROPFIND {url}"))
			{
				body = await response.Content.ReadAsStringAsync();
			}
			XNamespace dav = "DAV:";
			var self = new Uri(url).AbsolutePath.TrimEnd('/');
			var entries = new List<WebDAVEntry>();
			foreach (var r in XDocument.Parse(body).Descendants(dav + "response"))
			{
				var href = Uri.IsWellFormedUriString(r.Element(dav + "href").Value, UriKind.Absolute) ? new Uri(r.Element(dav + "href").Value).AbsolutePath : r.Element(dav + "href").Value;
				if (href.TrimEnd('/') == self)
				{
					continue;
				}
				long size;
				long.TryParse(r.Descendants(dav + "getcontentlength").Select(x => x.Value).FirstOrDefault(), out size);
				entries.Add(new WebDAVEntry
				{
					Name = Uri.UnescapeDataString(href.TrimEnd('/').Split('/').Last()),
					Size = size,
					IsCollection = r.Descendants(dav + "collection").Any()
				});
			}
			return entries;
		}

		/// <summary>Sends the request; an answer other than success is thrown as a CloudException with its status.</summary>
		internal async Task<HttpResponseMessage> Send(HttpRequestMessage request, CancellationToken cancellationToken, string what)
		{
			HttpResponseMessage response;
			try
			{
				response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
			}
			catch (Exception e)
			{
				throw CloudException.WrapException(e, null, $"WebDAVCloudFileProvider {what}", CloudException.Default, cancellationToken);
			}
			Check(response, what);
			return response;
		}

		private static void Check(HttpResponseMessage response, string what)
		{
			if (!response.IsSuccessStatusCode)
			{
				var status = response.StatusCode;
				response.Dispose();
				throw CloudException.WrapException(new HttpRequestException($"{(int)status} {status}"), status, $"WebDAVCloudFileProvider {what}", CloudException.Default);
			}
		}

		internal class WebDAVEntry
		{
			public string Name;
			public long Size;
			public bool IsCollection;
		}
	}
}
