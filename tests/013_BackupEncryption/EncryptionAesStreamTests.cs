using System;
using System.IO;
using System.Linq;
using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.ErrorHandling;
using WelmeVio.BackupEncryption.StreamManagement;
using Xunit;

namespace WelmeVio.Tests.BackupEncryption
{
	public class EncryptionAesStreamTests : IDisposable
	{
		readonly string directory = Path.Combine(Path.GetTempPath(), "enc-" + Guid.NewGuid().ToString("N"));
		readonly IBackupEncryptionStreamFactory factory = new EncryptionAesStreamFactory(new EncryptionAesConfigurationProvider());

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
	}
}
