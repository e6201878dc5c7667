using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using WelmeVio.Chunking;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.ErrorHandling;
using WelmeVio.Functional;

namespace WelmeVio.Cloud;

/// <summary>
/// One Azure blob container: each object is a block blob named as the object.
/// </summary>
internal class AzureCloudFileContainer : CloudFileContainerBase, ICloudFileContainerAsync
{
	private readonly BlobContainerClient _container;

	public AzureCloudFileContainer(BlobContainerClient container)
	{
		_container = container;
	}

	/// <summary>
	/// Wraps a failure as a CloudException carrying the HTTP status Azure answered.
	/// </summary>
	internal static CloudException Wrap(Exception e, string message, ExceptionFilter exceptionFilter)
	{
		HttpStatusCode? status = e is RequestFailedException rfe && rfe.Status != 0 ? (HttpStatusCode)rfe.Status : (HttpStatusCode?)null;
		return CloudException.WrapException(e, status, message, exceptionFilter);
	}

	private BlobClient Blob(CloudObjectName objectName)
	{
		var blob = _container.GetBlobClient(objectName.Name);
		return objectName.IsVersionSet ? blob.WithVersion(objectName.VersionId) : blob;
	}

	private static HashMD5 ToHashMD5(byte[] bytes)
	{
		return bytes == null || bytes.Length != HashMD5.Length ? HashMD5.Default : new HashMD5(bytes);
	}

	public async Task<Unit> GetObjectAsync(CloudObjectName objectName, Stream outputStream, CancellationToken cancellationToken)
	{
		try
		{
			await Blob(objectName).DownloadToAsync(outputStream, cancellationToken);
			return Unit.Instance;
		}
		catch (Exception e)
		{
			throw Wrap(e, $"AzureCloudFileContainer.{nameof(GetObjectAsync)}({objectName})", CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));
		}
	}

	public async Task<CloudObjectMetadata> CreateObjectAsync(string objectName, CreateObjectAsyncArgs objectArgs, CancellationToken cancellationToken)
	{
		try
		{
			var stream = objectArgs.InputStream;
			var size = stream.CanSeek ? stream.Length - stream.Position : -1;
			var options = new BlobUploadOptions();
			if (!objectArgs.HashMD5.IsDefault())
			{
				// Azure checks the MD5 of what arrives against the one given.
				options.HttpHeaders = new BlobHttpHeaders { ContentHash = Convert.FromBase64String(objectArgs.HashMD5.ToBase64String()) };
			}
			var response = await _container.GetBlobClient(objectName).UploadAsync(stream, options, cancellationToken);
			var info = response.Value;
			return new CloudObjectMetadata(size, ToHashMD5(info.ContentHash), info.VersionId, default(DateTime), null);
		}
		catch (Exception e)
		{
			throw Wrap(e, $"AzureCloudFileContainer.{nameof(CreateObjectAsync)}({objectName})", CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));
		}
	}

	public override async Task<CloudObjectMetadata> GetObjectMetadataAsync(CloudObjectName objectName, CancellationToken cancellationToken)
	{
		try
		{
			var properties = (await Blob(objectName).GetPropertiesAsync(cancellationToken: cancellationToken)).Value;
			return new CloudObjectMetadata(properties.ContentLength, ToHashMD5(properties.ContentHash), properties.VersionId,
				properties.ImmutabilityPolicy?.ExpiresOn?.UtcDateTime ?? default(DateTime), null);
		}
		catch (Exception e)
		{
			throw Wrap(e, $"AzureCloudFileContainer.{nameof(GetObjectMetadataAsync)}({objectName})", CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));
		}
	}

	public async Task<Unit> DeleteObjectAsync(CloudObjectName objectName, IDeleteObjectAsyncToken token, CancellationToken cancellationToken)
	{
		try
		{
			await Blob(objectName).DeleteIfExistsAsync(cancellationToken: cancellationToken);
			return Unit.Instance;
		}
		catch (RequestFailedException e) when (e.Status == 409 && token != null)
		{
			// A blob under an immutability policy refuses deletion; it is counted as locked.
			token.AddLocked(objectName.Name, 1);
			return Unit.Instance;
		}
		catch (Exception e)
		{
			throw Wrap(e, $"AzureCloudFileContainer.{nameof(DeleteObjectAsync)}({objectName})", CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));
		}
	}

	/// <summary>
	/// Lists the blobs under prefix a page at a time; the token's Marker holds the continuation,
	/// so a single-batch caller resumes where the last page ended.
	/// </summary>
	public async Task ListObjectsAsync(string prefix, CancellationToken cancellationToken, ListObjectsAsyncKind listKind, IListObjectsAsyncToken token)
	{
		if (token == null)
		{
			throw new ArgumentNullException(nameof(token));
		}
		if (listKind == ListObjectsAsyncKind.ListNonLatestObjectsToBeDeleted || listKind == ListObjectsAsyncKind.ListSingleDeleteMarkers)
		{
			// Blob versions are not kept for this container.
			return;
		}
		try
		{
			var pages = _container.GetBlobsAsync(prefix: string.IsNullOrEmpty(prefix) ? null : prefix, cancellationToken: cancellationToken)
				.AsPages(token.Marker as string);
			await foreach (var page in pages)
			{
				foreach (var item in page.Values)
				{
					token.Add(item.Name, new CloudObjectMetadata(item.Properties.ContentLength ?? 0, ToHashMD5(item.Properties.ContentHash), item.VersionId, default(DateTime), null));
				}
				token.Marker = string.IsNullOrEmpty(page.ContinuationToken) ? null : page.ContinuationToken;
				if (token.Marker == null || token.IsSingleBatch)
				{
					break;
				}
			}
		}
		catch (Exception e)
		{
			throw Wrap(e, $"AzureCloudFileContainer.{nameof(ListObjectsAsync)}(prefix={prefix})", CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));
		}
	}

	public override bool IsDeleteContainerAsyncSupportsNonEmptyContainer => true;

	public async Task DeleteContainerAsync(CancellationToken cancellationToken, IDeleteObjectsAsyncToken token)
	{
		try
		{
			await _container.DeleteIfExistsAsync(cancellationToken: cancellationToken);
		}
		catch (Exception e)
		{
			throw Wrap(e, $"AzureCloudFileContainer.{nameof(DeleteContainerAsync)}({_container.Name})", CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));
		}
	}

	public ICloudSettings ProviderSpecificSettings => new AzureCloudSettings();
}
