using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage;
using Azure.Storage.Blobs;
using WelmeVio.Cloud.Exceptions;

namespace WelmeVio.Cloud;

/// <summary>
/// Containers of an Azure storage account, reached with the account name and key or with a
/// connection string.
/// </summary>
internal class AzureCloudFileProvider : ICloudFileProviderAsync
{
	private readonly Func<BlobServiceClient> _createClient;

	public AzureCloudFileProvider(string accountName, string accountKey)
	{
		_createClient = () => new BlobServiceClient(new Uri($"https://{accountName}.blob.core.windows.net"),
			new StorageSharedKeyCredential(accountName, accountKey));
	}

	public AzureCloudFileProvider(string connectionString)
	{
		_createClient = () => new BlobServiceClient(connectionString);
	}

	public async Task<ICloudFileContainerAsync> CreateContainerAsync(string containerName, CancellationToken cancellationToken)
	{
		var container = _createClient().GetBlobContainerClient(containerName);
		try
		{
			await container.CreateIfNotExistsAsync(cancellationToken: cancellationToken);
		}
		catch (Exception e)
		{
			throw AzureCloudFileContainer.Wrap(e, $"AzureCloudFileProvider.{nameof(CreateContainerAsync)}({containerName})", CloudException.DoNotRethrowOperationCancellation);
		}
		return new AzureCloudFileContainer(container);
	}

	public async Task<ICloudFileContainerAsync> GetContainerAsync(string containerName, CancellationToken cancellationToken)
	{
		var container = _createClient().GetBlobContainerClient(containerName);
		try
		{
			if (!(await container.ExistsAsync(cancellationToken)).Value)
			{
				return null;
			}
		}
		catch (Exception e)
		{
			throw AzureCloudFileContainer.Wrap(e, $"AzureCloudFileProvider.{nameof(GetContainerAsync)}({containerName})", CloudException.DoNotRethrowOperationCancellation);
		}
		return new AzureCloudFileContainer(container);
	}

	public async Task<IEnumerable<string>> ListContainersAsync(CancellationToken cancellationToken)
	{
		var names = new List<string>();
		try
		{
			await foreach (var item in _createClient().GetBlobContainersAsync(cancellationToken: cancellationToken))
			{
				names.Add(item.Name);
			}
		}
		catch (Exception e)
		{
			throw AzureCloudFileContainer.Wrap(e, $"AzureCloudFileProvider.{nameof(ListContainersAsync)}", CloudException.DoNotRethrowOperationCancellation);
		}
		return names;
	}
}
