using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using WelmeVio.Chunking;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.Functional;
using WelmeVio.Logging;

namespace WelmeVio.Cloud;

/// <summary>
/// One bucket (or, with useContainerNameAsFolder, the bucket's top folder of that name) as a cloud
/// container: objects are S3 objects, versions and object lock are the bucket's.
/// </summary>
internal class AmazonCloudFileContainer : ImmutabilityCloudFileContainer, ICloudFileContainerAsync
{
	private readonly ICloudS3Client _client;
	private readonly string _bucketName;
	private readonly bool _useContainerNameAsFolder;
	private readonly Lazy<AmazonCloudSettings> _settings = new Lazy<AmazonCloudSettings>(() => new AmazonCloudSettings());

	public AmazonCloudFileContainer(ICloudS3Client client, string bucketName, bool useContainerNameAsFolder)
	{
		_client = client;
		_bucketName = bucketName;
		_useContainerNameAsFolder = useContainerNameAsFolder;
	}

	protected override string ContainerName => _bucketName;

	public ICloudSettings ProviderSpecificSettings => _settings.Value;

	private string Key(string objectName)
	{
		return _useContainerNameAsFolder ? $"{_bucketName}/{objectName}" : objectName;
	}

	private string ObjectNameOf(string key)
	{
		return _useContainerNameAsFolder && key.StartsWith(_bucketName + "/", StringComparison.Ordinal) ? key.Substring(_bucketName.Length + 1) : key;
	}

	/// <summary>
	/// The ETag of an object stored in one piece is the hex MD5 of its bytes; that of a multipart
	/// upload isn't, and gives no hash.
	/// </summary>
	private static HashMD5 HashOfETag(string eTag)
	{
		var hex = eTag?.Trim('"');
		if (hex == null || hex.Length != HashMD5.Length * 2 || !hex.All(Uri.IsHexDigit))
		{
			return HashMD5.Default;
		}
		return new HashMD5(hex);
	}

	private CloudException Wrap(Exception e, string method, string what, CancellationToken cancellationToken)
	{
		return CloudException.WrapException(e, null, $"AmazonCloudFileContainer.{method}({_bucketName}, {what})", CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));
	}

	private ObjectLockMode LockModeForRequests => IsObjectLockChecked && IsObjectLockEnabled ? GetObjectLockMode() : ObjectLockMode.Unknown;

	public override async Task<ObjectVersioningStatus> GetObjectVersioningStatus(CancellationToken cancellationToken)
	{
		var status = GetVersioningStatus();
		if (status != ObjectVersioningStatus.Uninitialized)
		{
			return status;
		}

		try
		{
			var response = await _client.GetBucketVersioningAsync(new GetBucketVersioningRequest { BucketName = _bucketName }, cancellationToken);
			var s3Status = response.VersioningConfig?.Status;
			status = s3Status == VersionStatus.Enabled ? ObjectVersioningStatus.Enabled
				: s3Status == VersionStatus.Suspended ? ObjectVersioningStatus.Suspended
				: ObjectVersioningStatus.Off;
		}
		catch (AmazonS3Exception e) when (e.StatusCode == HttpStatusCode.NotImplemented || e.IsAccessDenied())
		{
			status = ObjectVersioningStatus.Unknown;
		}
		catch (Exception e)
		{
			throw Wrap(e, nameof(GetObjectVersioningStatus), "", cancellationToken);
		}

		SetVersioningStatus(status);
		return status;
	}

	public override async Task<ObjectLockConfiguration> GetLockConfigurationAsync(CloudObjectName objectName, CancellationToken cancellationToken)
	{
		try
		{
			return await _client.GetObjectLockAsync(false, GetObjectLockMode(), _bucketName, objectName, _useContainerNameAsFolder, cancellationToken)
				?? new ObjectLockConfiguration();
		}
		catch (Exception e)
		{
			throw Wrap(e, nameof(GetLockConfigurationAsync), objectName.ToString(), cancellationToken);
		}
	}

	public override async Task<Unit> ExtendLockAsync(CloudObjectName objectName, DateTime retainUntilDate, CancellationToken cancellationToken)
	{
		_extendLockStats.AddTotal();
		try
		{
			return await _client.PutObjectLockInfo(false, GetObjectLockMode(), _bucketName, objectName, _useContainerNameAsFolder, false, retainUntilDate, cancellationToken);
		}
		catch (Exception e)
		{
			_extendLockStats.AddError();
			throw Wrap(e, nameof(ExtendLockAsync), objectName.ToString(), cancellationToken);
		}
	}

	public async Task<Unit> GetObjectAsync(CloudObjectName objectName, Stream outputStream, CancellationToken cancellationToken)
	{
		try
		{
			var request = new GetObjectRequest { BucketName = _bucketName, Key = Key(objectName.Name), VersionId = objectName.VersionId };
			using (var response = await _client.GetObjectAsync(request, cancellationToken))
			{
				await response.ResponseStream.CopyToAsync(outputStream, 81920, cancellationToken);
			}
			return Unit.Instance;
		}
		catch (Exception e)
		{
			throw Wrap(e, nameof(GetObjectAsync), objectName.ToString(), cancellationToken);
		}
	}

	public async Task<CloudObjectMetadata> CreateObjectAsync(string objectName, CreateObjectAsyncArgs objectArgs, CancellationToken cancellationToken)
	{
		try
		{
			var request = new PutObjectRequest
			{
				BucketName = _bucketName,
				Key = Key(objectName),
				InputStream = objectArgs.InputStream,
				AutoCloseStream = false,
				AutoResetStreamPosition = false,
			};
			if (objectArgs.HashMD5.HasValue())
			{
				request.MD5Digest = objectArgs.HashMD5.ToBase64String();
			}
			var retainUntilDate = default(DateTime);
			if (objectArgs.RetainUntilDate != default(DateTime) && LockModeForRequests != ObjectLockMode.Unknown && LockModeForRequests != ObjectLockMode.NoDefault)
			{
				retainUntilDate = objectArgs.RetainUntilDate;
				request.ObjectLockMode = LockModeForRequests == ObjectLockMode.Governance ? Amazon.S3.ObjectLockMode.Governance : Amazon.S3.ObjectLockMode.Compliance;
				request.ObjectLockRetainUntilDate = retainUntilDate;
			}

			var size = objectArgs.InputStream.CanSeek ? objectArgs.InputStream.Length - objectArgs.InputStream.Position : -1;
			var response = await _client.PutObjectAsync(request, cancellationToken);
			if (size < 0)
			{
				return await GetObjectMetadataAsync(new CloudObjectName(objectName, response.VersionId), cancellationToken);
			}
			return new CloudObjectMetadata(size, HashOfETag(response.ETag), response.VersionId, retainUntilDate, null);
		}
		catch (Exception e)
		{
			throw Wrap(e, nameof(CreateObjectAsync), objectName, cancellationToken);
		}
	}

	public override async Task<CloudObjectMetadata> GetObjectMetadataAsync(CloudObjectName objectName, CancellationToken cancellationToken)
	{
		try
		{
			var lockMode = LockModeForRequests;
			var response = await _client.GetObjectMetadataAsync(false, lockMode, _bucketName, objectName, _useContainerNameAsFolder, cancellationToken);
			var retainUntilDate = lockMode == ObjectLockMode.Unknown ? default(DateTime) : _client.GetObjectLockRetainUntilDate(lockMode, response);
			return new CloudObjectMetadata(response.ContentLength, HashOfETag(response.ETag), response.VersionId, retainUntilDate, null);
		}
		catch (Exception e)
		{
			throw Wrap(e, nameof(GetObjectMetadataAsync), objectName.ToString(), cancellationToken);
		}
	}

	public async Task<Unit> DeleteObjectAsync(CloudObjectName objectName, IDeleteObjectAsyncToken token, CancellationToken cancellationToken)
	{
		try
		{
			await _client.DeleteObjectAsync(new DeleteObjectRequest { BucketName = _bucketName, Key = Key(objectName.Name), VersionId = objectName.VersionId }, cancellationToken);
			return Unit.Instance;
		}
		catch (AmazonS3Exception e) when (token != null && e.IsAccessDenied() && IsObjectLockChecked && IsObjectLockEnabled)
		{
			// A version under lock can't be deleted yet: counted, not an error.
			token.AddLocked(objectName.Name, 1);
			return Unit.Instance;
		}
		catch (Exception e)
		{
			throw Wrap(e, nameof(DeleteObjectAsync), objectName.ToString(), cancellationToken);
		}
	}

	public override bool IsDeleteObjectsAsyncSupported => true;

	public override async Task DeleteObjectsAsync(IEnumerable<CloudObjectName> objectNames, IDeleteObjectsAsyncToken token, CancellationToken cancellationToken)
	{
		var names = objectNames.ToList();
		if (names.Count == 0)
		{
			return;
		}

		var first = names[0].Name;
		token?.AddTotal(first, names.Count);
		var context = token?.BeforeDelete(first);
		try
		{
			var request = new DeleteObjectsRequest { BucketName = _bucketName, Quiet = false };
			foreach (var name in names)
			{
				request.AddKey(Key(name.Name), name.VersionId);
			}

			DeleteObjectsResponse response;
			try
			{
				response = await _client.DeleteObjectsAsync(request, cancellationToken);
			}
			catch (DeleteObjectsException e)
			{
				response = e.Response;
			}

			var errors = response.DeleteErrors ?? new List<DeleteError>();
			var locked = errors.Count(err => err.Code == AWSErrorCodes.AccessDenied);
			if (locked > 0)
			{
				token?.AddLocked(first, locked);
			}
			if (errors.Count > locked)
			{
				token?.AddErrors(first, errors.Count - locked);
				if (token == null)
				{
					throw new IOException($"{errors.Count - locked} of {names.Count} objects were not deleted: {errors.First().Code} {errors.First().Message}");
				}
			}
			token?.AfterDelete(context, response.DeletedObjects?.Count ?? 0);
		}
		catch (Exception e)
		{
			throw Wrap(e, nameof(DeleteObjectsAsync), $"{first} (+{names.Count - 1})", cancellationToken);
		}
	}

	/// <summary>
	/// Lists the objects whose names start with prefix into the token, a page at a time; with a
	/// single-batch token one page, the place to go on from kept in token.Marker (null at the end).
	/// </summary>
	public async Task ListObjectsAsync(string prefix, CancellationToken cancellationToken, ListObjectsAsyncKind listKind, IListObjectsAsyncToken token)
	{
		try
		{
			if (listKind == ListObjectsAsyncKind.Default ||
				(listKind == ListObjectsAsyncKind.ListVersionsIfPresent && await GetObjectVersioningStatus(cancellationToken) == ObjectVersioningStatus.Off))
			{
				await ListLatestObjects(prefix, cancellationToken, token);
			}
			else
			{
				await ListVersions(prefix, cancellationToken, listKind, token);
			}
		}
		catch (Exception e)
		{
			throw Wrap(e, nameof(ListObjectsAsync), prefix, cancellationToken);
		}
	}

	private async Task ListLatestObjects(string prefix, CancellationToken cancellationToken, IListObjectsAsyncToken token)
	{
		var request = new ListObjectsV2Request { BucketName = _bucketName, Prefix = Key(prefix ?? ""), ContinuationToken = token.Marker as string };
		while (true)
		{
			cancellationToken.ThrowIfCancellationRequested();
			var response = await _client.ListObjectsV2Async(request, cancellationToken);
			foreach (var s3Object in response.S3Objects ?? new List<S3Object>())
			{
				token.Add(ObjectNameOf(s3Object.Key), new CloudObjectMetadata(s3Object.Size, HashOfETag(s3Object.ETag), null, default(DateTime), null));
			}

			var more = response.IsTruncated == true;
			request.ContinuationToken = more ? response.NextContinuationToken : null;
			if (token.IsSingleBatch)
			{
				token.Marker = request.ContinuationToken;
				return;
			}
			if (!more)
			{
				return;
			}
		}
	}

	private async Task ListVersions(string prefix, CancellationToken cancellationToken, ListObjectsAsyncKind listKind, IListObjectsAsyncToken token)
	{
		var marker = token.Marker as Tuple<string, string>;
		var request = new ListVersionsRequest { BucketName = _bucketName, Prefix = Key(prefix ?? ""), KeyMarker = marker?.Item1, VersionIdMarker = marker?.Item2 };
		var versionsByKey = new Dictionary<string, List<S3ObjectVersion>>();
		while (true)
		{
			cancellationToken.ThrowIfCancellationRequested();
			var response = await _client.ListVersionsAsync(request, cancellationToken);
			foreach (var v in response.Versions ?? new List<S3ObjectVersion>())
			{
				if (listKind == ListObjectsAsyncKind.ListSingleDeleteMarkers)
				{
					if (!versionsByKey.TryGetValue(v.Key, out var list))
					{
						versionsByKey[v.Key] = list = new List<S3ObjectVersion>();
					}
					list.Add(v);
					continue;
				}

				if (v.IsDeleteMarker == true)
				{
					if (listKind == ListObjectsAsyncKind.ListNonLatestObjectsToBeDeleted && v.IsLatest != true)
					{
						token.Add(ObjectNameOf(v.Key), new CloudObjectMetadata(0, HashMD5.Default, v.VersionId, default(DateTime), null));
					}
					continue;
				}

				if (listKind == ListObjectsAsyncKind.ListNonLatestObjectsToBeDeleted && v.IsLatest == true)
				{
					continue;
				}
				token.Add(ObjectNameOf(v.Key), new CloudObjectMetadata(v.Size, HashOfETag(v.ETag), v.VersionId, default(DateTime), null));
			}

			var more = response.IsTruncated == true;
			request.KeyMarker = more ? response.NextKeyMarker : null;
			request.VersionIdMarker = more ? response.NextVersionIdMarker : null;
			if (token.IsSingleBatch || !more)
			{
				if (token.IsSingleBatch)
				{
					token.Marker = more ? Tuple.Create(request.KeyMarker, request.VersionIdMarker) : null;
				}
				break;
			}
		}

		// A delete marker that is all that is left of its object.
		foreach (var versions in versionsByKey.Values.Where(l => l.Count == 1 && l[0].IsDeleteMarker == true))
		{
			token.Add(ObjectNameOf(versions[0].Key), new CloudObjectMetadata(0, HashMD5.Default, versions[0].VersionId, default(DateTime), null));
		}
	}

	public override bool IsDeleteContainerAsyncSupportsNonEmptyContainer => false;

	/// <summary>
	/// Deletes the (emptied) bucket; a folder container goes away with its last object.
	/// </summary>
	public async Task DeleteContainerAsync(CancellationToken cancellationToken, IDeleteObjectsAsyncToken token)
	{
		if (_useContainerNameAsFolder)
		{
			return;
		}

		try
		{
			await _client.DeleteBucketAsync(new DeleteBucketRequest { BucketName = _bucketName }, cancellationToken);
		}
		catch (Exception e)
		{
			throw Wrap(e, nameof(DeleteContainerAsync), "", cancellationToken);
		}
	}

	/// <summary>
	/// Reads the bucket's object lock configuration and keeps the mode and retention it gives (or
	/// the expected retention) for the objects written from now on. When the bucket's default
	/// differs from the expected retention and readOnly is false, the default is set to it.
	/// </summary>
	public override async Task<ObjectLockCheckStatus> CheckObjectLockConfiguration(CancellationToken cancellationToken, uint? expectedRetentionDays, bool readOnly)
	{
		(ObjectLockMode lockMode, int retentionDays) configuration;
		try
		{
			configuration = await _client.GetObjectLockConfiguration(false, _bucketName, cancellationToken);
		}
		catch (AmazonS3Exception e) when (e.IsAccessDenied())
		{
			SetObjectLockRetentionDays(0);
			return ObjectLockCheckStatus.NotConfiguredAccessDenied;
		}
		catch (Exception e)
		{
			throw Wrap(e, nameof(CheckObjectLockConfiguration), "", cancellationToken);
		}

		EventLog.LogDebug(nameof(AmazonCloudFileContainer), $"{_bucketName}: object lock {configuration.lockMode}, {configuration.retentionDays} days, expected {expectedRetentionDays}");
		if (configuration.lockMode == ObjectLockMode.Unknown)
		{
			SetObjectLockRetentionDays(0);
			return ObjectLockCheckStatus.NotConfigured;
		}

		SetVersioningEnabled();
		if (configuration.lockMode == ObjectLockMode.NoDefault)
		{
			SetObjectLockDefaultRetentionConfigured(false);
			if (!expectedRetentionDays.HasValue || expectedRetentionDays.Value == 0)
			{
				SetObjectLockRetentionDays(0);
				return ObjectLockCheckStatus.ConfiguredWithoutRetention;
			}
			SetObjectLockMode(ObjectLockMode.Compliance);
			SetObjectLockRetentionDays((int)expectedRetentionDays.Value);
			return ObjectLockCheckStatus.ConfiguredWithExpectedNoDefault;
		}

		SetObjectLockMode(configuration.lockMode);
		SetObjectLockDefaultRetentionConfigured(true);
		if (!expectedRetentionDays.HasValue)
		{
			SetObjectLockRetentionDays(configuration.retentionDays);
			return configuration.lockMode == ObjectLockMode.Governance ? ObjectLockCheckStatus.ConfiguredGovernance : ObjectLockCheckStatus.ConfiguredWithDefault;
		}

		SetObjectLockRetentionDays((int)expectedRetentionDays.Value);
		if (configuration.retentionDays == expectedRetentionDays.Value || readOnly)
		{
			return ObjectLockCheckStatus.ConfiguredWithExpectedWithDefault;
		}

		try
		{
			await _client.PutObjectLockConfiguration(false, _bucketName, configuration.lockMode, (int)expectedRetentionDays.Value, cancellationToken);
		}
		catch (Exception e)
		{
			throw Wrap(e, nameof(CheckObjectLockConfiguration), "PutObjectLockConfiguration", cancellationToken);
		}
		return ObjectLockCheckStatus.ConfiguredWithExpectedWithDefaultUpdated;
	}

	/// <summary>
	/// True when the bucket has an enabled lifecycle rule.
	/// </summary>
	public override async Task<bool> CheckLifecycleConfiguration(CancellationToken cancellationToken)
	{
		try
		{
			var response = await _client.GetLifecycleConfigurationAsync(new GetLifecycleConfigurationRequest { BucketName = _bucketName }, cancellationToken);
			return response.Configuration?.Rules?.Any(r => r.Status == LifecycleRuleStatus.Enabled) == true;
		}
		catch (AmazonS3Exception e) when (e.StatusCode == HttpStatusCode.NotFound)
		{
			return false;
		}
		catch (Exception e)
		{
			throw Wrap(e, nameof(CheckLifecycleConfiguration), "", cancellationToken);
		}
	}
}
