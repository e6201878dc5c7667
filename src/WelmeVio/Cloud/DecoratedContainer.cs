/*
 * Forwards every ICloudFileContainerAsync member to a wrapped container and serves as a base for
 * decorators that override only the members they change. Its constructor is protected, so it is
 * used through subclasses. It rejects a null container, so each forwarding call can rely on one
 * being present. The forwarding methods return the inner task itself without awaiting it, so
 * results, exceptions and cancellation come straight from the wrapped container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Functional;
using WelmeVio.Statistics;

namespace WelmeVio.Cloud;

public class DecoratedContainer : ICloudFileContainerAsync
{
	/// <summary>
	/// The wrapped container. It is protected so that subclasses can call it directly from their
	/// overrides, for instance to add work before or after the inner call.
	/// </summary>
	protected readonly ICloudFileContainerAsync container;

	protected DecoratedContainer(ICloudFileContainerAsync container)
	{
		if (container == null)
		{
			throw new ArgumentNullException("container");
		}
		this.container = container;
	}

	public virtual Task<ObjectVersioningStatus> GetObjectVersioningStatus(CancellationToken cancellationToken)
	{
		return container.GetObjectVersioningStatus(cancellationToken);
	}

	public virtual Task<ObjectLockConfiguration> GetLockConfigurationAsync(CloudObjectName objectName, CancellationToken cancellationToken)
	{
		return container.GetLockConfigurationAsync(objectName, cancellationToken);
	}

	public virtual Task<Unit> ExtendLockAsync(CloudObjectName objectName, DateTime retainUntilDate, CancellationToken cancellationToken)
	{
		return container.ExtendLockAsync(objectName, retainUntilDate, cancellationToken);
	}

	/// <summary>
	/// The argument object is passed on unchanged, so any stream wrapping chosen in
	/// CreateObjectAsyncArgs reaches the inner container as it was built.
	/// </summary>
	public virtual Task<CloudObjectMetadata> CreateObjectAsync(string objectName, CreateObjectAsyncArgs objectArgs, CancellationToken cancellationToken)
	{
		return container.CreateObjectAsync(objectName, objectArgs, cancellationToken);
	}

	/// <summary>
	/// Capability flags like this one are forwarded as well. If a subclass overrides a method but
	/// not its flag, callers still see the inner container's answer for that flag.
	/// </summary>
	public virtual bool IsDeleteContainerAsyncSupportsNonEmptyContainer => container.IsDeleteContainerAsyncSupportsNonEmptyContainer;

	public virtual Task DeleteContainerAsync(CancellationToken cancellationToken, IDeleteObjectsAsyncToken token)
	{
		return container.DeleteContainerAsync(cancellationToken, token);
	}

	public virtual Task<Unit> DeleteObjectAsync(CloudObjectName objectName, IDeleteObjectAsyncToken token, CancellationToken cancellationToken)
	{
		return container.DeleteObjectAsync(objectName, token, cancellationToken);
	}

	public virtual bool IsDeleteObjectsAsyncSupported => container.IsDeleteObjectsAsyncSupported;

	public virtual Task DeleteObjectsAsync(IEnumerable<CloudObjectName> objectNames, IDeleteObjectsAsyncToken token, CancellationToken cancellationToken)
	{
		return container.DeleteObjectsAsync(objectNames, token, cancellationToken);
	}

	public virtual Task<Unit> GetObjectAsync(CloudObjectName objectName, Stream outputStream, CancellationToken cancellationToken)
	{
		return container.GetObjectAsync(objectName, outputStream, cancellationToken);
	}

	public virtual bool IsListObjectsAsyncRetainUntilDateSupported => container.IsListObjectsAsyncRetainUntilDateSupported;

	public virtual bool IsListObjectsAsyncSupported => container.IsListObjectsAsyncSupported;

	public virtual Task ListObjectsAsync(string prefix, CancellationToken cancellationToken, ListObjectsAsyncKind listKind, IListObjectsAsyncToken token)
	{
		return container.ListObjectsAsync(prefix, cancellationToken, listKind, token);
	}

	public virtual Task<bool> ObjectExistsAsync(CloudObjectName objectName, bool strongCheck, CancellationToken cancellationToken)
	{
		return container.ObjectExistsAsync(objectName, strongCheck, cancellationToken);
	}

	public virtual Task<CloudObjectMetadata> GetObjectMetadataAsync(CloudObjectName objectName, CancellationToken cancellationToken)
	{
		return container.GetObjectMetadataAsync(objectName, cancellationToken);
	}

	public virtual bool IsObjectLockChecked => container.IsObjectLockChecked;

	public virtual bool IsObjectLockEnabled => container.IsObjectLockEnabled;

	public virtual ObjectLockMode GetObjectLockMode()
	{
		return container.GetObjectLockMode();
	}

	public virtual DateTime GetRetainUntilDate()
	{
		return container.GetRetainUntilDate();
	}

	public virtual Task<ObjectLockCheckStatus> CheckObjectLockConfiguration(CancellationToken cancellationToken, uint? expectedRetentionDays, bool readOnly)
	{
		return container.CheckObjectLockConfiguration(cancellationToken, expectedRetentionDays, readOnly);
	}

	public virtual Task<bool> CheckLifecycleConfiguration(CancellationToken cancellationToken)
	{
		return container.CheckLifecycleConfiguration(cancellationToken);
	}

	/// <summary>
	/// Unlike the other members, this is not virtual, so subclasses cannot override it, and callers
	/// going through this class get the wrapped container's statistics object.
	/// </summary>
	public ICloudObjectLockStats ObjectLockStats => container?.ObjectLockStats;

	public virtual ICloudSettings ProviderSpecificSettings => container.ProviderSpecificSettings;

	public virtual Func<bool, ICloudLimiterRequestsStats> RequestsStatsFunc => container.RequestsStatsFunc;

	/// <summary>
	/// Forwards logging to the inner container. An override that keeps its own counters must log
	/// them in addition to calling the base method.
	/// </summary>
	public virtual void LogStatistics()
	{
		container.LogStatistics();
	}
}
