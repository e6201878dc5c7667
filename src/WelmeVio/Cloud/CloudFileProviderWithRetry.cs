using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Async;
using WelmeVio.Cloud.Exceptions;

namespace WelmeVio.Cloud;

/// <summary>
/// Makes each call of the provider and of its containers again while it fails with a
/// RetryableCloudException, as the retrier says (tries, growing intervals, timeout).
/// </summary>
public class CloudFileProviderWithRetry : DecoratedProvider
{
	private readonly Retrier<RetryableCloudException> _retrier;

	public CloudFileProviderWithRetry(ICloudFileProviderAsync provider, Retrier<RetryableCloudException> retrier)
		: base(provider)
	{
		_retrier = retrier;
	}

	/// <summary>Each retry the retrier makes, as CloudTest logs them.</summary>
	public IObservable<RetryEventArgs> RetryObservable => _retrier.RetryObservable;

	public CloudFileProviderWithRetry(ICloudFileProviderAsync provider, int numTries, TimeSpan initialRetryInterval, double retryBackoffMultiplier, TimeSpan retryTimeout)
		: this(provider, new Retrier<RetryableCloudException>(numTries, initialRetryInterval, retryBackoffMultiplier, retryTimeout))
	{
	}

	public override Task<ICloudFileContainerAsync> CreateContainerAsync(string containerName, CancellationToken cancellationToken)
	{
		return _retrier.Retry(ct => base.CreateContainerAsync(containerName, ct), cancellationToken);
	}

	public override Task<ICloudFileContainerAsync> GetContainerAsync(string containerName, CancellationToken cancellationToken)
	{
		return _retrier.Retry(ct => base.GetContainerAsync(containerName, ct), cancellationToken);
	}

	public override Task<IEnumerable<string>> ListContainersAsync(CancellationToken cancellationToken)
	{
		return _retrier.Retry(ct => base.ListContainersAsync(ct), cancellationToken);
	}

	protected override ICloudFileContainerAsync DecorateContainer(ICloudFileContainerAsync container)
	{
		return container == null ? null : new CloudFileContainerWithRetry(container, _retrier);
	}
}
