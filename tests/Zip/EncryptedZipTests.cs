using System;
using System.IO;
using System.Linq;
using WelmeVio.Traverser;
using WelmeVio.Zip;
using Xunit;
using Path = System.IO.Path;
using SharpZip = ICSharpCode.SharpZipLib.Zip;

namespace WelmeVio.Tests.ZipLibrary
{
	/// <summary>
	/// A zip backup to a destination that keeps an encryption password, made as the zip engine
	/// makes it (the zip library's pipeline with IsEncrypted and the password set): each file is
	/// stored AES-256 encrypted (WinZip AE), so another zip reader opens it with the password and
	/// not without.
	/// </summary>
	public class EncryptedZipTests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "welmevio-zipaes-" + Guid.NewGuid().ToString("N"));

		public EncryptedZipTests()
		{
			Directory.CreateDirectory(Path.Combine(root, "documents"));
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		[Fact]
		public void AnEncryptedBackupOpensWithItsPasswordOnly()
		{
			string letter = string.Join("\n", Enumerable.Repeat("a letter line that repeats", 4000));
			File.WriteAllText(Path.Combine(root, "documents", "letter.txt"), letter);
			string zipPath = Path.Combine(root, "backup.zip");

			var zip = new WelmeVio.Zip.Zip(2, zipPath);
			using (var stream = new FileStream(zipPath, FileMode.Create, FileAccess.Write))
			{
				zip.DestStream = stream;
				zip.IsEncrypted = true;
				zip.Password = "s3cret";
				zip.DefaultCompressionLevel = ZLibCompressionLevel.Z_DEFAULT_COMPRESSION;
				zip.UpdateLocalFileHeaderAfterCompression = true;
				zip.AddTraverser(new FilesystemTraverser(WelmeVio.Traverser.Path.FromString(Path.Combine(root, "documents"))));
				zip.Start();
			}

			using (var archive = new SharpZip.ZipFile(zipPath))
			{
				SharpZip.ZipEntry entry = archive.Cast<SharpZip.ZipEntry>().Single(e => e.IsFile);
				Assert.Equal("letter.txt", Path.GetFileName(entry.Name));
				Assert.True(entry.IsCrypted);
				Assert.Equal(256, entry.AESKeySize);
				Assert.ThrowsAny<Exception>(() => new StreamReader(archive.GetInputStream(entry)).ReadToEnd());

				archive.Password = "s3cret";
				using (var reader = new StreamReader(archive.GetInputStream(entry)))
					Assert.Equal(letter, reader.ReadToEnd());
			}
		}
	}
}
