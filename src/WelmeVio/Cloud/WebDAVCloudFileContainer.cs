using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.Functional;

namespace WelmeVio.Cloud
{
	/// <summary>
	/// A container on a WebDAV server: one collection, each object a resource in it; the parts of
	/// a name with slashes are collections within it (servers take an escaped slash as a separator
	/// or refuse it), made as a PUT needs them.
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
			return _url + string.Join("/", objectName.Split('/').Select(Uri.EscapeDataString));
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
			async Task Put()
			{
				var request = new HttpRequestMessage(HttpMethod.Put, ObjectUrl(objectName)) { Content = new StreamContent(objectArgs.InputStream) };
				using (await _provider.Send(request, cancellationToken, $"PUT {objectName}"))
				{
				}
			}
			try
			{
				await Put();
			}
			catch (CloudException e) when (e.HttpStatusCode == HttpStatusCode.Conflict && objectName.Contains('/') && objectArgs.InputStream.CanSeek)
			{
				// The collection the object goes in is not there yet: make it, then put again.
				var parts = objectName.Split('/');
				for (var i = 1; i < parts.Length; i++)
				{
					await _provider.MakeCollection(ObjectUrl(string.Join("/", parts.Take(i))) + "/", cancellationToken);
				}
				objectArgs.InputStream.Position = start;
				await Put();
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

		/// <summary>One batch: every object whose name starts with the prefix, in the collections it names.</summary>
		public async Task ListObjectsAsync(string prefix, CancellationToken cancellationToken, ListObjectsAsyncKind listKind, IListObjectsAsyncToken token)
		{
			prefix = prefix ?? string.Empty;
			await ListObjects(prefix.Substring(0, prefix.LastIndexOf('/') + 1), prefix, cancellationToken, token);
			token.Marker = null;
		}

		private async Task ListObjects(string collection, string prefix, CancellationToken cancellationToken, IListObjectsAsyncToken token)
		{
			List<WebDAVCloudFileProvider.WebDAVEntry> entries;
			try
			{
				entries = await _provider.PropFind(ObjectUrl(collection), cancellationToken);
			}
			catch (CloudException e) when (e.HttpStatusCode == HttpStatusCode.NotFound && collection.Length > 0)
			{
				return;
			}
			foreach (var entry in entries)
			{
				var name = collection + entry.Name;
				if (entry.IsCollection && (prefix.StartsWith(name + "/", StringComparison.Ordinal) || name.StartsWith(prefix, StringComparison.Ordinal)))
				{
					await ListObjects(name + "/", prefix, cancellationToken, token);
				}
				else if (!entry.IsCollection && name.StartsWith(prefix, StringComparison.Ordinal))
				{
					token.Add(name, new CloudObjectMetadata(entry.Size));
				}
			}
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
