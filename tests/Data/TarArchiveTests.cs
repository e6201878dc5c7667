using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Tar;
using Xunit;

namespace WelmeVio.Tests.Data
{
	public class TarArchiveTests : IDisposable
	{
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "h-data-tar-" + Guid.NewGuid().ToString("N"));

		public TarArchiveTests()
		{
			Directory.CreateDirectory(Path.Combine(m_root, "data", "logs"));
			File.WriteAllText(Path.Combine(m_root, "data", "catalogue.db"), new string('c', 3000));
			File.WriteAllText(Path.Combine(m_root, "data", "logs", "run.log"), "started\nfinished\n");
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		[Fact]
		public void FolderTarsAndUntarsBackWithItsTree()
		{
			string tarPath = Path.Combine(m_root, "data.tar");
			new DiskFolder(Path.Combine(m_root, "data")).CopyFilesTo(new TarArchive(new DiskFile(tarPath)), true, true);

			// The system's tar reads what was written.
			Process list = Process.Start(new ProcessStartInfo("tar", "-tf \"" + tarPath + "\"") { RedirectStandardOutput = true, UseShellExecute = false });
			string[] names = list.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			list.WaitForExit();
			Assert.Equal(0, list.ExitCode);
			Assert.Contains(names, n => n.TrimStart('/') == "logs/run.log");
			Assert.Contains(names, n => n.TrimStart('/') == "catalogue.db");

			string restored = Path.Combine(m_root, "restored");
			new TarArchive(new DiskFile(tarPath)).CopyFilesTo(new DiskFolder(restored), true, true);

			Assert.Equal(new string('c', 3000), File.ReadAllText(Path.Combine(restored, "catalogue.db")));
			Assert.Equal("started\nfinished\n", File.ReadAllText(Path.Combine(restored, "logs", "run.log")));
		}

		[Fact]
		public void CompressedTarIsReadableByGzipAndTar()
		{
			// QuickTar with compression: a .tar.gz the system's tar lists, then untarred back.
			string tarPath = Path.Combine(m_root, "data.tar.gz");
			QuickTar.Tar(tarPath, true, true, true, true, Path.Combine(m_root, "data", "*"));

			Process list = Process.Start(new ProcessStartInfo("tar", "-tzf \"" + tarPath + "\"") { RedirectStandardOutput = true, UseShellExecute = false });
			string listing = list.StandardOutput.ReadToEnd();
			list.WaitForExit();
			Assert.Equal(0, list.ExitCode);
			Assert.Contains("run.log", listing);

			string restored = Path.Combine(m_root, "restored");
			QuickTar.Untar(tarPath, restored, true, true, true, true, "*");

			Assert.Equal(new string('c', 3000), File.ReadAllText(Path.Combine(restored, "catalogue.db")));
			Assert.Equal("started\nfinished\n", File.ReadAllText(Path.Combine(restored, "logs", "run.log")));
		}

		[Fact]
		public void DeletingAnItemRewritesTheTarWithoutIt()
		{
			// Removing an item that holds bytes rebuilds the archive through a commit file.
			string tarPath = Path.Combine(m_root, "data.tar");
			new DiskFolder(Path.Combine(m_root, "data")).CopyFilesTo(new TarArchive(new DiskFile(tarPath)), true, true);

			new TarArchive(new DiskFile(tarPath)).GetFile("catalogue.db").Delete();

			Process list = Process.Start(new ProcessStartInfo("tar", "-tf \"" + tarPath + "\"") { RedirectStandardOutput = true, UseShellExecute = false });
			string listing = list.StandardOutput.ReadToEnd();
			list.WaitForExit();
			Assert.Equal(0, list.ExitCode);
			Assert.DoesNotContain("catalogue.db", listing);
			Assert.Contains("run.log", listing);
			Assert.Equal(new[] { "data", "data.tar" }, Directory.GetFileSystemEntries(m_root).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray());
		}
	}
}
