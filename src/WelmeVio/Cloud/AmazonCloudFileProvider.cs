using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using WelmeVio.Cloud.Exceptions;

namespace WelmeVio.Cloud;

/// <summary>
/// Amazon S3, or an S3-compatible service at a URL, through the AWS SDK. Each bucket is a
/// container; with a fixed container name (S3-compatible services that give one bucket) that
/// bucket is the only container and its name is the top folder of every key.
/// </summary>
internal class AmazonCloudFileProvider : ICloudFileProviderAsync
{
	private readonly string _awsAccessKeyId;
	private readonly string _awsSecretAccessKey;
	private readonly AmazonS3Config _config;
	private readonly string _fixedContainerName;

	public AmazonCloudFileProvider(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
	{
		_awsAccessKeyId = awsAccessKeyId;
		_awsSecretAccessKey = awsSecretAccessKey;
		_config = new AmazonS3Config { RegionEndpoint = region };
	}

	public AmazonCloudFileProvider(string awsAccessKeyId, string awsSecretAccessKey, string url, string containerName, bool ignoreSslWarnings)
	{
		_awsAccessKeyId = awsAccessKeyId;
		_awsSecretAccessKey = awsSecretAccessKey;
		_config = new AmazonS3Config { ServiceURL = url, ForcePathStyle = true };
		_fixedContainerName = string.IsNullOrEmpty(containerName) ? null : containerName;

		if (ignoreSslWarnings)
		{
			// Only certificates of this service's host are let through.
			var host = new Uri(url).Host;
			ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, errors) =>
				errors == SslPolicyErrors.None || (sender as HttpWebRequest)?.RequestUri.Host == host;
		}
	}

	private ICloudS3Client CreateClient()
	{
		return new AmazonCloudS3Client(_awsAccessKeyId, _awsSecretAccessKey, _config);
	}

	public async Task<ICloudFileContainerAsync> CreateContainerAsync(string containerName, CancellationToken cancellationToken)
	{
		var client = CreateClient();
		try
		{
			if (_fixedContainerName == null && !await AmazonS3Util.DoesS3BucketExistV2Async(client, containerName))
			{
				await client.PutBucketAsync(new PutBucketRequest { BucketName = containerName, UseClientRegion = true }, cancellationToken);
			}
		}
		catch (Exception e)
		{
			throw CloudException.WrapException(e, null, $"AmazonCloudFileProvider.{nameof(CreateContainerAsync)}({containerName})", CloudException.DoNotRethrowOperationCancellation);
		}

		return CreateContainer(client, containerName);
	}

	/// <summary>
	/// Returns null when there is no such container.
	/// </summary>
	public async Task<ICloudFileContainerAsync> GetContainerAsync(string containerName, CancellationToken cancellationToken)
	{
		var client = CreateClient();
		try
		{
			if (_fixedContainerName != null)
			{
				return containerName == _fixedContainerName ? CreateContainer(client, containerName) : null;
			}

			if (!await AmazonS3Util.DoesS3BucketExistV2Async(client, containerName))
			{
				return null;
			}
		}
		catch (Exception e)
		{
			throw CloudException.WrapException(e, null, $"AmazonCloudFileProvider.{nameof(GetContainerAsync)}({containerName})", CloudException.DoNotRethrowOperationCancellation);
		}

		return CreateContainer(client, containerName);
	}

	public async Task<IEnumerable<string>> ListContainersAsync(CancellationToken cancellationToken)
	{
		if (_fixedContainerName != null)
		{
			return new[] { _fixedContainerName };
		}

		try
		{
			var response = await CreateClient().ListBucketsAsync(new ListBucketsRequest(), cancellationToken);
			return (response.Buckets ?? new List<S3Bucket>()).Select(b => b.BucketName).ToList();
		}
		catch (Exception e)
		{
			throw CloudException.WrapException(e, null, $"AmazonCloudFileProvider.{nameof(ListContainersAsync)}", CloudException.DoNotRethrowOperationCancellation);
		}
	}

	private ICloudFileContainerAsync CreateContainer(ICloudS3Client client, string containerName)
	{
		return new AmazonCloudFileContainer(client, containerName, _fixedContainerName != null);
	}
}
