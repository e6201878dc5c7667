using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Statistics;

namespace WelmeVio.Cloud
{
	/// <summary>
	/// What a container without versions or object lock answers (a local directory); the
	/// versioning and immutability containers override the lock members.
	/// </summary>
	internal abstract class CloudFileContainerBase
	{
		private readonly CloudErrorSimulator _getErrorSimulator = new CloudErrorSimulator();
		private readonly CloudErrorSimulator _putErrorSimulator = new CloudErrorSimulator();

		/// <summary>
		/// Fails or delays a read request when the CCSimulate* settings ask for it (testing); with
		/// canceledAsException a cancellation comes through as it is, not wrapped.
		/// </summary>
		protected Task SimulateExceptionsGet(string methodName, string objectName, CancellationToken cancellationToken, TimeSpan timeoutValue, bool canceledAsException = false)
		{
			var filter = canceledAsException ? CloudException.RethrowOperationCancellationIfCancelled(cancellationToken) : CloudException.DoNotRethrowOperationCancellation;
			return _getErrorSimulator.SimulateException($"{GetType().Name}.{methodName}({objectName})", filter, cancellationToken, timeoutValue);
		}

		/// <summary>
		/// Fails or delays a write request when the CCSimulate* settings ask for it (testing).
		/// </summary>
		protected Task SimulateExceptionsPut(string methodName, string objectName, CancellationToken cancellationToken, TimeSpan timeoutValue, bool canceledAsException = false)
		{
			var filter = canceledAsException ? CloudException.RethrowOperationCancellationIfCancelled(cancellationToken) : CloudException.DoNotRethrowOperationCancellation;
			return _putErrorSimulator.SimulateException($"{GetType().Name}.{methodName}({objectName})", filter, cancellationToken, timeoutValue);
		}

		public virtual bool IsObjectLockChecked => true;

		public virtual bool IsObjectLockEnabled => false;

		public virtual ObjectLockMode GetObjectLockMode()
		{
			return ObjectLockMode.Unknown;
		}

		public virtual DateTime GetRetainUntilDate()
		{
			return default(DateTime);
		}

		public virtual ICloudObjectLockStats ObjectLockStats => new CloudObjectLockStats { IsImmutabilityEnabled = false, ImmutabilityType = "" };

		public virtual Func<bool, ICloudLimiterRequestsStats> RequestsStatsFunc => null;

		public abstract Task<CloudObjectMetadata> GetObjectMetadataAsync(CloudObjectName objectName, CancellationToken cancellationToken);

		public virtual bool IsDeleteObjectsAsyncSupported => false;

		/// <summary>
		/// Without a batch delete, the objects are deleted one by one.
		/// </summary>
		public virtual async Task DeleteObjectsAsync(IEnumerable<CloudObjectName> objectNames, IDeleteObjectsAsyncToken token, CancellationToken cancellationToken)
		{
			foreach (var objectName in objectNames)
			{
				await ((ICloudFileContainerAsync)this).DeleteObjectAsync(objectName, token, cancellationToken);
			}
		}

		public virtual bool IsDeleteContainerAsyncSupportsNonEmptyContainer => false;

		public virtual bool IsListObjectsAsyncSupported => true;

		public virtual bool IsListObjectsAsyncRetainUntilDateSupported => false;

		public virtual void LogStatistics()
		{
			EventLog.LogDebug(nameof(LogStatistics), $"{GetType().Name}: no object lock, no request statistics");
		}

		public virtual Task<ObjectVersioningStatus> GetObjectVersioningStatus(CancellationToken cancellationToken)
		{
			return Task.FromResult(ObjectVersioningStatus.Off);
		}

		public virtual Task<ObjectLockConfiguration> GetLockConfigurationAsync(CloudObjectName objectName, CancellationToken cancellationToken)
		{
			return Task.FromResult(new ObjectLockConfiguration());
		}

		public virtual Task<Unit> ExtendLockAsync(CloudObjectName objectName, DateTime retainUntilDate, CancellationToken cancellationToken)
		{
			throw new InvalidOperationException($"{GetType().Name}: object lock is not supported, '{objectName}' can't be locked");
		}

		public virtual Task<ObjectLockCheckStatus> CheckObjectLockConfiguration(CancellationToken cancellationToken, uint? expectedRetentionDays, bool readOnly)
		{
			return Task.FromResult(ObjectLockCheckStatus.NotConfigured);
		}

		/// <summary>
		/// A store without lifecycle rules has none missing.
		/// </summary>
		public virtual Task<bool> CheckLifecycleConfiguration(CancellationToken cancellationToken)
		{
			return Task.FromResult(true);
		}

		/// <summary>
		/// Asks for the object's metadata; a not-found answer means it isn't there.
		/// </summary>
		public virtual async Task<bool> ObjectExistsAsync(CloudObjectName objectName, bool strongCheck, CancellationToken cancellationToken)
		{
			try
			{
				await GetObjectMetadataAsync(objectName, cancellationToken);
				return true;
			}
			catch (CloudException e) when (e.HttpStatusCode == HttpStatusCode.NotFound)
			{
				return false;
			}
		}
	}
}
