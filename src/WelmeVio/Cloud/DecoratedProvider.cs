/*
 * Wraps a cloud file provider so that every container it creates or looks up passes through
 * DecorateContainer. Subclasses can therefore return decorated containers, such as
 * DecoratedContainer subclasses.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Async;

namespace WelmeVio.Cloud;

public class DecoratedProvider : ICloudFileProviderAsync
{
	private readonly ICloudFileProviderAsync provider;

	protected DecoratedProvider(ICloudFileProviderAsync provider)
	{
		this.provider = provider;
	}

	public virtual Task<ICloudFileContainerAsync> CreateContainerAsync(string containerName, CancellationToken cancellationToken)
	{
		// Select maps the container from the completed task through DecorateContainer; the base
		// version returns it unchanged.
		return provider.CreateContainerAsync(containerName, cancellationToken).Select(DecorateContainer);
	}

	public virtual Task<ICloudFileContainerAsync> GetContainerAsync(string containerName, CancellationToken cancellationToken)
	{
		return provider.GetContainerAsync(containerName, cancellationToken).Select(DecorateContainer);
	}

	public virtual Task<IEnumerable<string>> ListContainersAsync(CancellationToken cancellationToken)
	{
		// Container names are plain strings, so listing needs no decoration.
		return provider.ListContainersAsync(cancellationToken);
	}

	protected virtual ICloudFileContainerAsync DecorateContainer(ICloudFileContainerAsync container)
	{
		return container;
	}
}
