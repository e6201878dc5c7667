using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Cloud;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.CloudDirectories;
using WelmeVio.Config;
using WelmeVio.Tests.Cloud;
using WelmeVio.Traverser;
using Xunit;
using TPath = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.CloudDirectories
{
	/// <summary>
	/// A folder backed up through CloudBackupManager to moto's S3 server on 127.0.0.1 and restored
	/// through it, as CloudTest's init, backup and restore commands do.
	/// </summary>
	[Collection("Settings directory")]
	public class CloudBackupManagerTests : IClassFixture<MotoS3ServerOpen>, IDisposable
	{
		private readonly MotoS3Server m_s3;
		private readonly string m_root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "h-cloud2-" + Guid.NewGuid().ToString("N"));

		public CloudBackupManagerTests(MotoS3ServerOpen s3)
		{
			m_s3 = s3;
			Directory.CreateDirectory(m_root);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsUploadSpeedLimitEnabled", false);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsDownloadSpeedLimitEnabled", false);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsUploadSpeedLimit_BytesPerSecond", 0);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsDownloadSpeedLimit_BytesPerSecond", 0);
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		[Fact]
		public async Task FolderBackedUpInChunks_RestoresByteForByte()
		{
			var source = Directory.CreateDirectory(System.IO.Path.Combine(m_root, "source")).FullName;
			Directory.CreateDirectory(System.IO.Path.Combine(source, "sub"));
			var big = new byte[3 * 1024 * 1024 + 777];
			new Random(16).NextBytes(big);
			File.WriteAllBytes(System.IO.Path.Combine(source, "big.bin"), big);
			File.WriteAllText(System.IO.Path.Combine(source, "sub", "small.txt"), "a small file, one chunk");

			var provider = new AmazonCloudFileProvider("AKIATESTKEY000000000", "test-secret", m_s3.Url, null, false);
			var container = await provider.CreateContainerAsync("cbm-backup", CancellationToken.None);
			var options = new Options(OptionsContext.Backup, false, false);
			var id = BackupIdentifierFactory.Create("machine", "1", DateTime.UtcNow, 0);
			var factory = new CloudBackupManagerFactory();
			foreach (var manager in await factory.CreateBackupManager(container, "secret", options, null, true, CancellationToken.None, new CloudSettings(), null))
			{
				using (manager)
				{
					await manager.InitializeContainer(CancellationToken.None);
					await manager.SyncRootIdWithCloud(CancellationToken.None, false, false);
					await manager.CreateBackup(id, new[] { new FilesystemTraverser(TPath.FromString(source)) }, new Dictionary<string, IFileUpdateIdProvider>(),
						p => p, p => p, new Dictionary<string, string>(), CancellationToken.None);
					// The 3 MB file is stored as several chunk objects.
					Assert.True((await manager.ListChunkObjectNames(CancellationToken.None)).Count() > 2);
					// Its chunks are all uploaded; its chunk list is none of them.
					Assert.Equal(manager.Progress.Stats.TotalChunks, manager.Progress.Stats.TransferredChunks);
				}
			}
			Assert.True(await factory.IsContainerInitialized(new CloudRootObjectArgs(container, CancellationToken.None, null)));

			var target = Directory.CreateDirectory(System.IO.Path.Combine(m_root, "restored")).FullName;
			foreach (var manager in await factory.CreateBackupManager(container, "secret", options, null, false, CancellationToken.None, new CloudSettings(), null))
			{
				using (manager)
				{
					Assert.Contains(id, await manager.ListBackups(CancellationToken.None));
					await manager.RestoreFullBackup(id, TPath.FromString(target), CancellationToken.None);
				}
			}
			var restored = Directory.GetFiles(target, "*", SearchOption.AllDirectories);
			Assert.Equal(big, File.ReadAllBytes(restored.Single(f => f.EndsWith("big.bin"))));
			Assert.Equal("a small file, one chunk", File.ReadAllText(restored.Single(f => f.EndsWith("small.txt"))));
		}

		[Fact]
		public async Task ChunkCache_FailedDownload_LaterReadOfTheChunkFailsToo()
		{
			var hash = new WelmeVio.Chunking.ChunkHash(1u, 2u, 3u, 4u, 5u, 6u, 7u, 8u);
			using (var cache = new ChunkCache(TPath.FromString(System.IO.Path.Combine(m_root, "cache")), 4, true))
			{
				await Assert.ThrowsAsync<IOException>(() => cache.GetOrAdd(hash, Task.FromException<byte[]>(new IOException("download failed")), true));
				// A later read of the same chunk gets the failure instead of waiting forever.
				var later = cache.GetOrAdd(hash, Task.FromResult(new byte[] { 1 }), true);
				Assert.Same(later, await Task.WhenAny(later, Task.Delay(TimeSpan.FromSeconds(10))));
				await Assert.ThrowsAsync<IOException>(() => later);
			}
		}
	}

	public class CloudBackupManagerCredentialsTests : IClassFixture<MotoS3ServerCheckingCredentials>
	{
		private readonly MotoS3Server m_s3;

		public CloudBackupManagerCredentialsTests(MotoS3ServerCheckingCredentials s3)
		{
			m_s3 = s3;
		}

		[Fact]
		public async Task WrongCredentials_KeyFileNotLocated()
		{
			var provider = new AmazonCloudFileProvider("AKIAUNKNOWNKEY000000", "not-the-secret", m_s3.Url, "cbm-backup", false);
			var container = await provider.GetContainerAsync("cbm-backup", CancellationToken.None);
			var factory = new CloudBackupManagerFactory();
			var e = await Assert.ThrowsAsync<Exception>(() => factory.TestPassword(new CloudRootObjectArgs(container, CancellationToken.None, null), "secret"));
			var inner = Assert.IsAssignableFrom<CloudException>(e.InnerException);
			Assert.Equal(HttpStatusCode.Forbidden, inner.HttpStatusCode);
		}
	}
}
