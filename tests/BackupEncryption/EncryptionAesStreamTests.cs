using System;
using System.IO;
using System.Linq;
using Ninject;
using WelmeVio.BackupEncryption.CBFS;
using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.ErrorHandling;
using WelmeVio.BackupEncryption.StreamManagement;
using WelmeVio.DependencyInjection;
using Xunit;

namespace WelmeVio.Tests.BackupEncryption
{
	[Collection("Settings directory")]
	public class EncryptionAesStreamTests : IDisposable
	{
		readonly string directory = Path.Combine(Path.GetTempPath(), "enc-" + Guid.NewGuid().ToString("N"));
		readonly IBackupEncryptionStreamFactory factory = NinjectKernel.Instance.Get<IBackupEncryptionStreamFactory>();

		public EncryptionAesStreamTests()
		{
			Directory.CreateDirectory(directory);
		}

		public void Dispose()
		{
			Directory.Delete(directory, true);
		}

		[Fact]
		public void BackupStreamReadsBackWithItsKeyOnly()
		{
			string file = Path.Combine(directory, "backup.dat");
			// not a multiple of the encryption block, and long enough to span several blocks
			byte[] data = Enumerable.Range(0, 10000).Select(i => (byte)(i * 7 + i / 256)).ToArray();

			using (var stream = factory.CreateEncryptionStream(file, "right key", FileMode.Create, FileAccess.ReadWrite))
				stream.Write(data, 0, data.Length);

			byte[] onDisk = File.ReadAllBytes(file);
			Assert.False(onDisk.Take(data.Length).SequenceEqual(data));

			using (var stream = factory.CreateEncryptionStream(file, "right key", FileMode.Open, FileAccess.Read))
			{
				Assert.Equal(data.Length, stream.Length);
				var read = new byte[data.Length];
				int total = 0, n;
				while (total < read.Length && (n = stream.Read(read, total, read.Length - total)) > 0)
					total += n;
				Assert.Equal(data.Length, total);
				Assert.Equal(data, read);
			}

			Assert.Throws<EncryptionAesInvalidPasswordException>(() => factory.CreateEncryptionStream(file, "wrong key", FileMode.Open, FileAccess.Read));
		}

		[Fact]
		public void BackupStreamFlushedMidWayGoesOnWhereItWas()
		{
			string file = Path.Combine(directory, "flushed.dat");
			byte[] data = Enumerable.Range(0, 10000).Select(i => (byte)(i * 3 + i / 256)).ToArray();

			using (var stream = factory.CreateEncryptionStream(file, "right key", FileMode.Create, FileAccess.ReadWrite))
			{
				stream.Write(data, 0, 6000);
				stream.Flush();
				Assert.Equal(6000, stream.Position);
				stream.Write(data, 6000, data.Length - 6000);
			}

			using (var stream = factory.CreateEncryptionStream(file, "right key", FileMode.Open, FileAccess.Read))
			using (var read = new MemoryStream())
			{
				stream.CopyTo(read);
				Assert.Equal(data, read.ToArray());
			}
		}

		/// <summary>
		/// A destination's encrypted backup folder as the engines open it: written through the
		/// mount, kept encrypted, shown again only with its password, and re-keyed by a password
		/// change.
		/// </summary>
		[Fact]
		public void EncryptedBackupFolderOpensWithItsPasswordOnly()
		{
			var manager = NinjectKernel.Instance.Get<IBackupEncryptionManager>();
			NinjectKernel.Instance.Get<IEncryptionAesConfigurationProvider>().EncryptionKind = EncryptionKind.EncryptedWithCBFS;
			string folder = Path.Combine(directory, "job");
			byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i % 251)).ToArray();

			ICBFSConnectHandler handler = manager.AcquireHandler(folder, "right key", false, true, false);
			Directory.CreateDirectory(Path.Combine(handler.VirtualDirectory, "vol"));
			File.WriteAllBytes(Path.Combine(handler.VirtualDirectory, "vol", "image.vhdx"), data);
			manager.ReleaseHandler(handler);

			string stored = Path.Combine(folder, "vol", "image.vhdx");
			Assert.False(File.ReadAllBytes(stored).Take(data.Length).SequenceEqual(data));
			Assert.Throws<EncryptionAesInvalidPasswordException>(() => manager.AcquireHandler(folder, "wrong key", true, false, false));
			Assert.Throws<EncryptionAesInvalidPasswordException>(() => manager.ChangeEncryptionPassword(null, folder, "wrong key", "new key"));

			manager.ChangeEncryptionPassword(null, folder, "right key", "new key");
			Assert.Throws<EncryptionAesInvalidPasswordException>(() => manager.AcquireHandler(folder, "right key", true, false, false));
			manager.CleanUpAfterEncryptionPasswordChanged(folder);
			Assert.False(Directory.Exists(folder + ".oldmeta"));

			// a file stored clear beside them (the catalogue) is shown as it is, and left as it was
			File.WriteAllText(Path.Combine(folder, "job.xml"), "<clear/>");
			handler = manager.AcquireHandler(folder, "new key", true, false, false);
			Assert.Equal(data, File.ReadAllBytes(Path.Combine(handler.VirtualDirectory, "vol", "image.vhdx")));
			Assert.Equal("<clear/>", File.ReadAllText(Path.Combine(handler.VirtualDirectory, "job.xml")));
			manager.ReleaseHandler(handler);
			Assert.False(File.Exists(Path.Combine(folder, "job.xml.meta")));
		}
	}
}
