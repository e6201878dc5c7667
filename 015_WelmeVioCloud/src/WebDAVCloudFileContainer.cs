using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Functional;

namespace WelmeVio.Cloud
{
	/// <summary>
	/// A container on a WebDAV server: one collection, each object a resource in it (its name
	/// escaped, so names with slashes stay one resource).
	/// </summary>
	internal class WebDAVCloudFileContainer : CloudFileContainerBase, ICloudFileContainerAsync
	{
		private readonly WebDAVCloudFileProvider _provider;
		private readonly string _url;

		public WebDAVCloudFileContainer(WebDAVCloudFileProvider provider, string url)
		{
			_provider = provider;
			_url = url;
		}

		private string ObjectUrl(string objectName)
		{
			return _url + Uri.EscapeDataString(objectName);
		}

		public async Task<Unit> GetObjectAsync(CloudObjectName objectName, Stream outputStream, CancellationToken cancellationToken)
		{
			using (var response = await _provider.Send(new HttpRequestMessage(HttpMethod.Get, ObjectUrl(objectName.Name)), cancellationToken, $"GET {objectName.Name}"))
			{
				await response.Content.CopyToAsync(outputStream);
			}
			return Unit.Instance;
		}

		public async Task<CloudObjectMetadata> CreateObjectAsync(string objectName, CreateObjectAsyncArgs objectArgs, CancellationToken cancellationToken)
		{
			var start = objectArgs.InputStream.CanSeek ? objectArgs.InputStream.Position : 0;
			var request = new HttpRequestMessage(HttpMethod.Put, ObjectUrl(objectName)) { Content = new StreamContent(objectArgs.InputStream) };
			using (await _provider.Send(request, cancellationToken, $"PUT {objectName}"))
			{
			}
			return new CloudObjectMetadata(objectArgs.InputStream.CanSeek ? objectArgs.InputStream.Length - start : 0);
		}

		public override async Task<CloudObjectMetadata> GetObjectMetadataAsync(CloudObjectName objectName, CancellationToken cancellationToken)
		{
			using (var response = await _provider.Send(new HttpRequestMessage(HttpMethod.Head, ObjectUrl(objectName.Name)), cancellationToken, $"HEAD {objectName.Name}"))
			{
				return new CloudObjectMetadata(response.Content.Headers.ContentLength ?? 0);
			}
		}

		public async Task<Unit> DeleteObjectAsync(CloudObjectName objectName, IDeleteObjectAsyncToken token, CancellationToken cancellationToken)
		{
			using (await _provider.Send(new HttpRequestMessage(HttpMethod.Delete, ObjectUrl(objectName.Name)), cancellationToken, $"DELETE {objectName.Name}"))
			{
			}
			return Unit.Instance;
		}

		/// <summary>One batch: every object whose name starts with the prefix.</summary>
		public async Task ListObjectsAsync(string prefix, CancellationToken cancellationToken, ListObjectsAsyncKind listKind, IListObjectsAsyncToken token)
		{
			foreach (var entry in (await _provider.PropFind(_url, cancellationToken)).Where(e => !e.IsCollection && e.Name.StartsWith(prefix ?? string.Empty, StringComparison.Ordinal)))
			{
				token.Add(entry.Name, new CloudObjectMetadata(entry.Size));
			}
			token.Marker = null;
		}

		public async Task DeleteContainerAsync(CancellationToken cancellationToken, IDeleteObjectsAsyncToken token)
		{
			using (await _provider.Send(new HttpRequestMessage(HttpMethod.Delete, _url), cancellationToken, $"DELETE {_url}"))
			{
			}
		}

		public override bool IsDeleteContainerAsyncSupportsNonEmptyContainer => true;

		public ICloudSettings ProviderSpecificSettings
		{
			get { return new WebDAVCloudSettings(); }
		}
	}
}
