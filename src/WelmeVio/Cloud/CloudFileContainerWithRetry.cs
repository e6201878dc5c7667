using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Async;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.Functional;

namespace WelmeVio.Cloud;

/// <summary>
/// The container side of CloudFileProviderWithRetry: each request is made again while it fails
/// with a RetryableCloudException. A stream sent or received goes back to where it started
/// before each new try.
/// </summary>
public class CloudFileContainerWithRetry : DecoratedContainer
{
	private readonly Retrier<RetryableCloudException> _retrier;

	public CloudFileContainerWithRetry(ICloudFileContainerAsync container, Retrier<RetryableCloudException> retrier)
		: base(container)
	{
		_retrier = retrier;
	}

	public override Task<ObjectVersioningStatus> GetObjectVersioningStatus(CancellationToken cancellationToken)
	{
		return _retrier.Retry(ct => base.GetObjectVersioningStatus(ct), cancellationToken);
	}

	public override Task<ObjectLockConfiguration> GetLockConfigurationAsync(CloudObjectName objectName, CancellationToken cancellationToken)
	{
		return _retrier.Retry(ct => base.GetLockConfigurationAsync(objectName, ct), cancellationToken);
	}

	public override Task<Unit> ExtendLockAsync(CloudObjectName objectName, DateTime retainUntilDate, CancellationToken cancellationToken)
	{
		return _retrier.Retry(ct => base.ExtendLockAsync(objectName, retainUntilDate, ct), cancellationToken);
	}

	public override Task<CloudObjectMetadata> CreateObjectAsync(string objectName, CreateObjectAsyncArgs objectArgs, CancellationToken cancellationToken)
	{
		var input = objectArgs.InputStream;
		var start = input.CanSeek ? input.Position : 0;
		return _retrier.Retry(ct =>
		{
			if (input.CanSeek)
			{
				input.Position = start;
			}
			return base.CreateObjectAsync(objectName, objectArgs, ct);
		}, cancellationToken);
	}

	public override Task<Unit> GetObjectAsync(CloudObjectName objectName, Stream outputStream, CancellationToken cancellationToken)
	{
		var start = outputStream.CanSeek ? outputStream.Position : 0;
		return _retrier.Retry(ct =>
		{
			if (outputStream.CanSeek)
			{
				outputStream.SetLength(start);
				outputStream.Position = start;
			}
			return base.GetObjectAsync(objectName, outputStream, ct);
		}, cancellationToken);
	}

	public override Task DeleteContainerAsync(CancellationToken cancellationToken, IDeleteObjectsAsyncToken token)
	{
		return _retrier.Retry(ct => base.DeleteContainerAsync(ct, token), cancellationToken);
	}

	public override Task<Unit> DeleteObjectAsync(CloudObjectName objectName, IDeleteObjectAsyncToken token, CancellationToken cancellationToken)
	{
		return _retrier.Retry(ct => base.DeleteObjectAsync(objectName, token, ct), cancellationToken);
	}

	public override Task DeleteObjectsAsync(IEnumerable<CloudObjectName> objectNames, IDeleteObjectsAsyncToken token, CancellationToken cancellationToken)
	{
		return _retrier.Retry(ct => base.DeleteObjectsAsync(objectNames, token, ct), cancellationToken);
	}

	public override Task ListObjectsAsync(string prefix, CancellationToken cancellationToken, ListObjectsAsyncKind listKind, IListObjectsAsyncToken token)
	{
		return _retrier.Retry(ct => base.ListObjectsAsync(prefix, ct, listKind, token), cancellationToken);
	}

	public override Task<bool> ObjectExistsAsync(CloudObjectName objectName, bool strongCheck, CancellationToken cancellationToken)
	{
		return _retrier.Retry(ct => base.ObjectExistsAsync(objectName, strongCheck, ct), cancellationToken);
	}

	public override Task<CloudObjectMetadata> GetObjectMetadataAsync(CloudObjectName objectName, CancellationToken cancellationToken)
	{
		return _retrier.Retry(ct => base.GetObjectMetadataAsync(objectName, ct), cancellationToken);
	}

	public override Task<ObjectLockCheckStatus> CheckObjectLockConfiguration(CancellationToken cancellationToken, uint? expectedRetentionDays, bool readOnly)
	{
		return _retrier.Retry(ct => base.CheckObjectLockConfiguration(ct, expectedRetentionDays, readOnly), cancellationToken);
	}

	public override Task<bool> CheckLifecycleConfiguration(CancellationToken cancellationToken)
	{
		return _retrier.Retry(ct => base.CheckLifecycleConfiguration(ct), cancellationToken);
	}
}
