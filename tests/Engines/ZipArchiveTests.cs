using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using WelmeVio.Traverser;
using WelmeVio.Zip;
using Xunit;
using Path = System.IO.Path;

namespace WelmeVio.Tests.BA.Engines
{
	/// <summary>
	/// The zip the zip engine writes, made as the engine makes it: the zip library's pipeline
	/// (input streamer, compressor threads deflating through zlibr, output streamer) over a
	/// traverser of the folder, into the backup file.
	/// </summary>
	public class ZipArchiveTests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "welmevio-zip-" + Guid.NewGuid().ToString("N"));

		public ZipArchiveTests()
		{
			Directory.CreateDirectory(Path.Combine(root, "documents", "letters"));
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		private string Write(string relative, string text)
		{
			string path = Path.Combine(root, "documents", relative);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// A file another program holds open without sharing can't be read: its compressor gives
		/// it up and reports it, the others are zipped whole, and the archive opens in any zip
		/// reader.
		/// </summary>
		[Fact]
		public void AFolderIsZippedAndAFileThatCantBeOpenedIsReportedAndLeftOut()
		{
			string letter = string.Join("\n", Enumerable.Repeat("a letter line that repeats", 4000));
			Write("notes.txt", "notes to keep");
			Write(Path.Combine("letters", "a.txt"), letter);
			string locked = Write("locked.txt", "held open");
			string zipPath = Path.Combine(root, "backup.zip");

			string[] abandoned;
			Zip.Zip zip = new Zip.Zip(2, zipPath);
			using (new FileStream(locked, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			{
				zip.DestStream = new FileStream(zipPath, FileMode.Create, FileAccess.Write);
				zip.DefaultCompressionLevel = ZLibCompressionLevel.Z_DEFAULT_COMPRESSION;
				zip.UpdateLocalFileHeaderAfterCompression = true;
				System.Collections.Generic.List<string> heard = new System.Collections.Generic.List<string>();
				zip.ReportCompressorAbortionEvent += (sender, e) => heard.Add(e.Filename.LogicalPath);
				zip.AddTraverser(new FilesystemTraverser(Traverser.Path.FromString(Path.Combine(root, "documents"))));
				zip.Start();
				abandoned = heard.ToArray();
			}

			Assert.Equal(1UL, zip.TotalNumberOfSkippedFiles);
			Assert.Equal(new[] { "locked.txt" }, abandoned.Select(Path.GetFileName));
			using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zipPath))
			{
				ZipArchiveEntry[] files = archive.Entries.Where(e => e.Name.Length > 0).ToArray();
				Assert.Equal(new[] { "a.txt", "notes.txt" }, files.Select(e => e.Name).OrderBy(n => n));
				// The progress the engine reports the compressed size from (a tape target has no file to measure).
				Assert.Equal((ulong)files.Sum(e => e.CompressedLength), zip.ZipProgress.CompressedBytes);
				ZipArchiveEntry a = files.Single(e => e.Name == "a.txt");
				Assert.True(a.CompressedLength < a.Length / 10);
				using (StreamReader reader = new StreamReader(a.Open()))
					Assert.Equal(letter, reader.ReadToEnd());
			}
		}

		/// <summary>
		/// A file whose length is a whole number of the compressor's 16 KB blocks ends with a full
		/// read, and is zipped whole all the same.
		/// </summary>
		[Fact]
		public void AFileOfWholeBlocksIsZippedWhole()
		{
			string text = new string('x', 16 * 1024 - 5) + "end\r\n";
			Write("blocks.txt", text);
			string zipPath = Path.Combine(root, "backup.zip");

			Zip.Zip zip = new Zip.Zip(2, zipPath);
			zip.DestStream = new FileStream(zipPath, FileMode.Create, FileAccess.Write);
			zip.DefaultCompressionLevel = ZLibCompressionLevel.Z_DEFAULT_COMPRESSION;
			zip.UpdateLocalFileHeaderAfterCompression = true;
			zip.AddTraverser(new FilesystemTraverser(Traverser.Path.FromString(Path.Combine(root, "documents"))));
			zip.Start();

			using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zipPath))
			using (StreamReader reader = new StreamReader(archive.Entries.Single(e => e.Name == "blocks.txt").Open()))
				Assert.Equal(text, reader.ReadToEnd());
		}
	}
}
