using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Async;
using WelmeVio.Chunking;
using WelmeVio.Cloud;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.Config;
using Xunit;

namespace WelmeVio.Tests.Cloud
{
	/// <summary>
	/// moto's S3 server on 127.0.0.1 (the machine's python3 holds moto). Its IAM checks are off
	/// unless asked for: with them on, every request needs a key of a user moto knows (moto can't
	/// check the signatures of the .NET SDK, which signs its User-Agent; so the tests sign with
	/// keys it doesn't know only).
	/// </summary>
	public abstract class MotoS3Server : IDisposable
	{
		private readonly LocalServerProcess m_server;

		public string Url { get; }

		protected MotoS3Server(bool checkCredentials)
		{
			int port = LocalServerProcess.FreePort();
			Url = "http://127.0.0.1:" + port;

			ProcessStartInfo start = new ProcessStartInfo("python3", "-m moto.server -H 127.0.0.1 -p " + port);
			if (checkCredentials)
			{
				start.EnvironmentVariables["INITIAL_NO_AUTH_ACTION_COUNT"] = "0";
			}
			m_server = new LocalServerProcess(start, port, "moto's S3 server", 200);
		}

		public void Dispose()
		{
			m_server.Dispose();
		}
	}

	public sealed class MotoS3ServerOpen : MotoS3Server
	{
		public MotoS3ServerOpen() : base(false) { }
	}

	public sealed class MotoS3ServerCheckingCredentials : MotoS3Server
	{
		public MotoS3ServerCheckingCredentials() : base(true) { }
	}

	public class S3CredentialsTests : IClassFixture<MotoS3ServerCheckingCredentials>
	{
		private readonly MotoS3Server m_s3;

		public S3CredentialsTests(MotoS3ServerCheckingCredentials s3)
		{
			m_s3 = s3;
		}

		[Fact]
		public async Task WrongCredentials_FailWithForbidden_NotRetryable()
		{
			var retries = 0;
			var retrier = Retrier<RetryableCloudException>.GetRetrier("CCFileProviderRetrier", 5, TimeSpan.FromMilliseconds(10), 1, TimeSpan.FromMinutes(1));
			retrier.OnRetry += (sender, args) => retries++;
			var provider = new CloudFileProviderWithRetry(new AmazonCloudFileProvider("AKIAUNKNOWNKEY000000", "not-the-secret", m_s3.Url, null, false), retrier);
			var e = await Assert.ThrowsAnyAsync<CloudException>(() => provider.ListContainersAsync(CancellationToken.None));
			Assert.Equal(0, retries);
			Assert.Equal(HttpStatusCode.Forbidden, e.HttpStatusCode);
			Assert.IsNotType<RetryableCloudException>(e);
			Assert.Equal(AWSErrorCodes.InvalidAccessKeyId, CloudException.GetAmazonS3ExceptionErrorCode(e.InnerException));
		}
	}

	public class S3CloudTests : IClassFixture<MotoS3ServerOpen>, IDisposable
	{
		private readonly MotoS3Server m_s3;
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "h-cloud-" + Guid.NewGuid().ToString("N"));

		public S3CloudTests(MotoS3ServerOpen s3)
		{
			m_s3 = s3;
			Directory.CreateDirectory(m_root);
			// What the installer saves: no upload or download speed limit.
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsUploadSpeedLimitEnabled", false);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsDownloadSpeedLimitEnabled", false);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsUploadSpeedLimit_BytesPerSecond", 0);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsDownloadSpeedLimit_BytesPerSecond", 0);
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		private ICloudFileProviderAsync Provider()
		{
			return new AmazonCloudFileProvider("AKIATESTKEY000000000", "test-secret", m_s3.Url, null, false);
		}

		/// <summary>
		/// Deletes the container as CloudHelper does. Mono's HttpWebRequest can fail writing the
		/// headers of a DELETE that the server has already answered with its empty 204; the SDK then
		/// sends it again, and the second answer is NoSuchBucket, the first having deleted it.
		/// </summary>
		private static async Task DeleteContainer(ICloudFileContainerAsync container)
		{
			try
			{
				await CloudHelper.DeleteContainerAsync(container, CancellationToken.None);
			}
			catch (CloudException e) when (CloudException.GetAmazonS3ExceptionErrorCode(e.InnerException) == AWSErrorCodes.NoSuchBucket)
			{
			}
		}

		/// <summary>
		/// Cuts the file into chunks, uploads each chunk not yet in the container (named by its
		/// keyed hash, compressed then encrypted) and returns the file's chunk hashes in order.
		/// </summary>
		private static async Task<List<ChunkHash>> BackupFile(string path, FileStreamer streamer, ICloudFileContainerAsync container)
		{
			var hashes = new List<ChunkHash>();
			var window = new byte[Chunker.WindowSize];
			var minChunk = new byte[Chunker.MinChunkSize];
			using (var file = File.OpenRead(path))
			{
				for (int number = 0; ; number++)
				{
					var next = await Chunker.GetChunk(file, number, CancellationToken.None, window, minChunk);
					foreach (var chunk in next.Item1)
					{
						Assert.Equal(file.Position - chunk.ChunkInfo.ChunkSize, chunk.ChunkInfo.Offset);
						var hash = streamer.ComputeHash(chunk.ChunkStream);
						hashes.Add(hash);
						var name = new CloudObjectName(hash);
						if (await container.ObjectExistsAsync(name, true, CancellationToken.None))
						{
							continue;
						}
						var compressed = await streamer.CompressChunkAsync(hash, chunk.ChunkStream, CancellationToken.None);
						var encrypted = await streamer.EncryptChunkAsync(hash, compressed, CancellationToken.None);
						encrypted.Position = 0;
						var metadata = await container.CreateObjectAsync(name.Name, new CreateObjectAsyncArgs(encrypted), CancellationToken.None);
						Assert.Equal(encrypted.Length, metadata.Size);
					}
					if (next.Item2)
					{
						return hashes;
					}
				}
			}
		}

		private static async Task RestoreFile(string path, IEnumerable<ChunkHash> hashes, FileStreamer streamer, ICloudFileContainerAsync container)
		{
			using (var file = File.Create(path))
			{
				foreach (var hash in hashes)
				{
					var stored = new MemoryStream();
					await container.GetObjectAsync(new CloudObjectName(hash), stored, CancellationToken.None);
					var compressed = await streamer.DecryptChunkAsync(hash, stored, CancellationToken.None, false);
					var plain = await streamer.DecompressChunkAsync(hash, compressed, CancellationToken.None, false);
					plain.Position = 0;
					plain.CopyTo(file);
				}
			}
		}

		[Fact]
		public async Task FolderBackedUpInChunksToS3_RestoresByteForByte()
		{
			var source = Directory.CreateDirectory(Path.Combine(m_root, "source")).FullName;
			Directory.CreateDirectory(Path.Combine(source, "sub"));
			var random = new Random(16);
			var big = new byte[6 * 1024 * 1024 + 12345];
			random.NextBytes(big);
			File.WriteAllBytes(Path.Combine(source, "big.bin"), big);
			File.WriteAllBytes(Path.Combine(source, "sub", "copy.bin"), big);
			File.WriteAllText(Path.Combine(source, "small.txt"), "a small file, one chunk");
			File.WriteAllBytes(Path.Combine(source, "sub", "empty.dat"), new byte[0]);

			var streamer = new FileStreamer(KeyManager.GenerateNewKey());
			// As CloudTest wraps its provider.
			var provider = new CloudFileProviderWithRetry(Provider(), Retrier<RetryableCloudException>.GetRetrier("CCFileProviderRetrier", 24, TimeSpan.FromSeconds(.5), Math.Sqrt(2), TimeSpan.FromMinutes(4)));
			var container = await provider.CreateContainerAsync("cloudtest-backup", CancellationToken.None);

			var manifest = new Dictionary<string, List<ChunkHash>>();
			foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				manifest[file.Substring(source.Length + 1)] = await BackupFile(file, streamer, container);
			}
			Assert.True(manifest["big.bin"].Count > 1);
			Assert.Empty(manifest[Path.Combine("sub", "empty.dat")]);

			// The copy's chunks are stored once.
			var stored = (await CloudHelper.ListObjectsAsync(container, "", CancellationToken.None)).ToList();
			var distinct = manifest.Values.SelectMany(h => h).Distinct().ToList();
			Assert.Equal(distinct.Count, stored.Count);
			Assert.Equal(distinct.Select(h => new CloudObjectName(h).Name).OrderBy(n => n), stored.OrderBy(n => n));

			var target = Directory.CreateDirectory(Path.Combine(m_root, "restored")).FullName;
			foreach (var entry in manifest)
			{
				var path = Path.Combine(target, entry.Key);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				await RestoreFile(path, entry.Value, streamer, container);
				Assert.Equal(File.ReadAllBytes(Path.Combine(source, entry.Key)), File.ReadAllBytes(path));
			}

			// A restore with another key can't read the chunks.
			var otherStreamer = new FileStreamer(KeyManager.GenerateNewKey());
			await Assert.ThrowsAnyAsync<Exception>(() => RestoreFile(Path.Combine(m_root, "wrong.bin"), manifest["big.bin"], otherStreamer, container));
		}

		[Fact]
		public async Task ContainerProperties_CountTheObjects_AndDeleteContainerRemovesIt()
		{
			var provider = Provider();
			var container = await provider.CreateContainerAsync("cloudtest-properties", CancellationToken.None);
			await container.CreateObjectAsync("a", new CreateObjectAsyncArgs(new MemoryStream(new byte[10])), CancellationToken.None);
			await container.CreateObjectAsync("b/c", new CreateObjectAsyncArgs(new MemoryStream(new byte[5])), CancellationToken.None);

			var properties = new List<CloudContainerProperties>();
			await CloudHelper.ListContainerPropertiesAsync(provider, CancellationToken.None, properties.Add);
			var mine = properties.Single(p => p.Name == "cloudtest-properties");
			Assert.Equal(2, mine.Count);
			Assert.Equal(15, mine.Size);

			Assert.True(await container.ObjectExistsAsync("a", true, CancellationToken.None));
			Assert.False(await container.ObjectExistsAsync("missing", true, CancellationToken.None));

			await DeleteContainer(container);
			Assert.DoesNotContain("cloudtest-properties", await provider.ListContainersAsync(CancellationToken.None));
			Assert.Null(await provider.GetContainerAsync("cloudtest-properties", CancellationToken.None));
		}

		[Fact]
		public async Task VersionedContainer_DeleteRemovesEveryVersionFirst()
		{
			var provider = Provider();
			var container = await provider.CreateContainerAsync("cloudtest-versions", CancellationToken.None);
			using (var s3 = new Amazon.S3.AmazonS3Client("AKIATESTKEY000000000", "test-secret", new Amazon.S3.AmazonS3Config { ServiceURL = m_s3.Url, ForcePathStyle = true }))
			{
				await s3.PutBucketVersioningAsync(new Amazon.S3.Model.PutBucketVersioningRequest
				{
					BucketName = "cloudtest-versions",
					VersioningConfig = new Amazon.S3.Model.S3BucketVersioningConfig { Status = Amazon.S3.VersionStatus.Enabled }
				});
			}
			container = await provider.GetContainerAsync("cloudtest-versions", CancellationToken.None);
			Assert.Equal(ObjectVersioningStatus.Enabled, await container.GetObjectVersioningStatus(CancellationToken.None));

			var first = await container.CreateObjectAsync("root", new CreateObjectAsyncArgs(new MemoryStream(new byte[] { 1 })), CancellationToken.None);
			var second = await container.CreateObjectAsync("root", new CreateObjectAsyncArgs(new MemoryStream(new byte[] { 2, 2 })), CancellationToken.None);
			Assert.NotEqual(first.VersionId, second.VersionId);

			// The older version is still there to read.
			var old = new MemoryStream();
			await container.GetObjectAsync(new CloudObjectName("root", first.VersionId), old, CancellationToken.None);
			Assert.Equal(new byte[] { 1 }, old.ToArray());
			var versions = (await CloudHelper.ListAllObjectsAsync(container, "", CancellationToken.None, false)).ToList();
			Assert.Equal(2, versions.Count);

			await DeleteContainer(container);
			Assert.Null(await provider.GetContainerAsync("cloudtest-versions", CancellationToken.None));
		}

		[Fact]
		public async Task ObjectSentWithItsMD5_ComesBackWithTheSameHash()
		{
			var container = await Provider().CreateContainerAsync("cloudtest-md5", CancellationToken.None);
			var data = new MemoryStream(Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());
			var md5 = HashMD5.Compute(data);

			var created = await container.CreateObjectAsync("object", new CreateObjectAsyncArgs(data, true, md5, default(DateTime)), CancellationToken.None);
			Assert.Equal(md5, created.HashMD5);
			Assert.Equal(md5, (await container.GetObjectMetadataAsync("object", CancellationToken.None)).HashMD5);
		}

		[Fact]
		public void ChunkKey_OnlyTheRightPasswordOpensIt()
		{
			var key = KeyManager.GenerateNewKey();
			var info = KeyManager.EncryptKey("right password", key);

			var stream = new MemoryStream();
			info.WriteToBinary(new BinaryWriter(stream));
			stream.Position = 0;
			var read = EncryptedKeyInfo.ReadFromBinary(new BinaryReader(stream));

			Assert.False(KeyManager.DecryptKey("wrong password", read).HasValue);
			Assert.Equal(key, KeyManager.DecryptKey("right password", read).Single());
		}
	}
}
