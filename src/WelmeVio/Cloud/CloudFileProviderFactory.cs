/*
 * Builds the cloud file providers behind the shared ICloudFileProviderAsync interface, one method
 * per backend, so callers pick a backend once and then work only through the interface. Every
 * method constructs its provider directly and returns it without awaiting anything.
 */
using Amazon;

namespace WelmeVio.Cloud;

public static class CloudFileProviderFactory
{
	public static ICloudFileProviderAsync CreateLocalDirectoryProviderAsync(LocalDirectoryCloudConfig config)
	{
		return new LocalDirectoryCloudFileProvider(config);
	}

	public static ICloudFileProviderAsync CreateAmazonProviderAsync(string awsAccessKeyId, string awsSecretAccessKey, string region)
	{
		// The AWS SDK resolves the region's system name, such as "us-east-1", into the endpoint
		// the provider is built with.
		return new AmazonCloudFileProvider(awsAccessKeyId, awsSecretAccessKey, RegionEndpoint.GetBySystemName(region));
	}

	public static ICloudFileProviderAsync CreateAmazonS3CompatibleProviderAsync(string awsAccessKeyId, string awsSecretAccessKey, string url, string containerName, bool ignoreSslWarnings)
	{
		return new AmazonCloudFileProvider(awsAccessKeyId, awsSecretAccessKey, url, containerName, ignoreSslWarnings);
	}

	public static ICloudFileProviderAsync CreateRackspaceProviderAsync(string username, string apiKey)
	{
		return new RackspaceCloudFileProvider(username, apiKey);
	}

	public static ICloudFileProviderAsync CreateAzureProviderAsync(string accountName, string accountKey)
	{
		return new AzureCloudFileProvider(accountName, accountKey);
	}

	public static ICloudFileProviderAsync CreateAzureProviderAsync(string connectionString)
	{
		return new AzureCloudFileProvider(connectionString);
	}

	public static ICloudFileProviderAsync CreateWebDAVProviderAsync(WebDAVCloudProviderConfig config)
	{
		return new WebDAVCloudFileProvider(config);
	}
}
