using System;
using System.IO;
using ZipFile = System.IO.Compression.ZipFile;
using System.Linq;
using WelmeVio.Data.Compression;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Zip;
using WelmeVio.Data.Zip.ReaderWriter;
using Xunit;

namespace WelmeVio.Tests.Data
{
	public class ZipArchiveTests : IDisposable
	{
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "h-data-zip-" + Guid.NewGuid().ToString("N"));

		public ZipArchiveTests()
		{
			Directory.CreateDirectory(Path.Combine(m_root, "settings", "jobs"));
			File.WriteAllText(Path.Combine(m_root, "settings", "prefs.xml"), "<prefs />");
			File.WriteAllText(Path.Combine(m_root, "settings", "jobs", "job1.xml"), string.Concat(Enumerable.Repeat("<job name=\"daily\" />", 500)));
			File.WriteAllBytes(Path.Combine(m_root, "settings", "jobs", "empty.bin"), new byte[0]);
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		[Fact]
		public void FolderZipsAndUnzipsBackWithItsTree()
		{
			// As the settings export zips its temp folder and the import unzips it.
			string zipPath = Path.Combine(m_root, "export.zip");
			AbstractFolder folder = new DiskFolder(Path.Combine(m_root, "settings"));
			ZipArchive zip = new ZipArchive(new DiskFile(zipPath));
			folder.CopyFilesTo(zip, true, true, "*.*");

			using (var check = ZipFile.OpenRead(zipPath))
			{
				Assert.Equal(new[] { "empty.bin", "job1.xml", "prefs.xml" },
					check.Entries.Where(e => e.Name.Length > 0).Select(e => e.Name).OrderBy(n => n).ToArray());
			}

			string restored = Path.Combine(m_root, "restored");
			QuickZip.Unzip(zipPath, restored, "*.*");

			Assert.Equal("<prefs />", File.ReadAllText(Path.Combine(restored, "prefs.xml")));
			Assert.Equal(File.ReadAllText(Path.Combine(m_root, "settings", "jobs", "job1.xml")), File.ReadAllText(Path.Combine(restored, "jobs", "job1.xml")));
			Assert.Equal(0, new FileInfo(Path.Combine(restored, "jobs", "empty.bin")).Length);
		}

		[Fact]
		public void DamagedArchiveIsRefused()
		{
			string zipPath = Path.Combine(m_root, "export.zip");
			new DiskFolder(Path.Combine(m_root, "settings")).CopyFilesTo(new ZipArchive(new DiskFile(zipPath)), true, true, "*.*");

			// A file that is not a zip at all, then a zip whose compressed data is altered.
			string notZip = Path.Combine(m_root, "not.zip");
			File.WriteAllText(notZip, "this is not a zip file");
			Assert.Throws<QuickZipException>(() => QuickZip.Unzip(notZip, Path.Combine(m_root, "out1"), "*.*"));

			byte[] bytes = File.ReadAllBytes(zipPath);
			int header = IndexOf(bytes, System.Text.Encoding.ASCII.GetBytes("jobs/job1.xml")) - 30;
			int data = header + 30 + BitConverter.ToUInt16(bytes, header + 26) + BitConverter.ToUInt16(bytes, header + 28);
			int compressedSize = BitConverter.ToInt32(bytes, header + 18);
			for (int i = data + compressedSize / 3; i < data + compressedSize / 2; i++)
				bytes[i] ^= 0x5A;
			File.WriteAllBytes(zipPath, bytes);

			Assert.Throws<CompressionException>(() => QuickZip.Unzip(zipPath, Path.Combine(m_root, "out2"), "*.*"));
		}

		[Fact]
		public void StreamedArchiveEndsRightAfterItsCentralDirectory()
		{
			// One item with the default header; the end record must follow the central directory,
			// or readers take the gap for data put before the archive.
			MemoryStream output = new MemoryStream();
			ZipWriter writer = new ZipWriter(output);
			writer.WriteItemLocalHeader(new ZipItemLocalHeader("prefs.xml"));
			byte[] data = System.Text.Encoding.ASCII.GetBytes("<prefs />");
			writer.WriteItemData(data, 0, data.Length);
			writer.CloseZipFile();

			byte[] bytes = output.ToArray();
			int end = bytes.Length - 22;
			Assert.Equal(end, BitConverter.ToInt32(bytes, end + 12) + BitConverter.ToInt32(bytes, end + 16));
			using (var check = new System.IO.Compression.ZipArchive(new MemoryStream(bytes)))
			using (var reader = new StreamReader(check.Entries.Single().Open()))
			{
				Assert.Equal("<prefs />", reader.ReadToEnd());
			}
		}

		private static int IndexOf(byte[] bytes, byte[] pattern)
		{
			for (int i = 0; i + pattern.Length <= bytes.Length; i++)
			{
				if (bytes.Skip(i).Take(pattern.Length).SequenceEqual(pattern))
					return i;
			}

			return -1;
		}
	}
}
