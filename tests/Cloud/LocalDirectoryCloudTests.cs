using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Cloud;
using Xunit;
using TraverserPath = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.Cloud
{
	/// <summary>
	/// The "local" provider of CloudTest: a folder standing in for the cloud.
	/// </summary>
	public class LocalDirectoryCloudTests : IDisposable
	{
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "h-cloud-local-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(m_root))
			{
				Directory.Delete(m_root, true);
			}
		}

		[Fact]
		public async Task Objects_StoredReadListedAndDeleted_InAFolder()
		{
			Directory.CreateDirectory(m_root);
			var provider = new LocalDirectoryCloudFileProvider(new LocalDirectoryCloudConfig(TraverserPath.FromString(m_root), default(LocalDirectoryBackupMode), TimeSpan.FromMinutes(1)));
			var container = await provider.CreateContainerAsync("box", CancellationToken.None);
			var bytes = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();

			await container.CreateObjectAsync("chunk-1", new CreateObjectAsyncArgs(new MemoryStream(bytes)), CancellationToken.None);

			Assert.Contains("box", await provider.ListContainersAsync(CancellationToken.None));
			Assert.True(await container.ObjectExistsAsync("chunk-1", true, CancellationToken.None));
			Assert.Equal(1000, (await container.GetObjectMetadataAsync("chunk-1", CancellationToken.None)).Size);
			var read = new MemoryStream();
			await container.GetObjectAsync("chunk-1", read, CancellationToken.None);
			Assert.Equal(bytes, read.ToArray());
			Assert.Equal(new[] { "chunk-1" }, await CloudHelper.ListObjectsAsync(container, "", CancellationToken.None));

			await container.DeleteObjectAsync("chunk-1", null, CancellationToken.None);
			Assert.False(await container.ObjectExistsAsync("chunk-1", true, CancellationToken.None));
		}
	}
}
