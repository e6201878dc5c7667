using System;
using System.IO;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Synchronization;
using Xunit;

namespace WelmeVio.Tests.Data
{
	public class SynchronizerTests : IDisposable
	{
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "h-data-sync-" + Guid.NewGuid().ToString("N"));

		public SynchronizerTests()
		{
			Directory.CreateDirectory(Path.Combine(m_root, "master", "docs"));
			Directory.CreateDirectory(Path.Combine(m_root, "copy"));
			File.WriteAllText(Path.Combine(m_root, "master", "report.txt"), "first version");
			File.WriteAllText(Path.Combine(m_root, "master", "docs", "notes.txt"), "notes");
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		[Fact]
		public void ChangedFileIsCopiedAgainToTheOtherFolder()
		{
			// The rsync-style job: a second run copies only what changed since the first.
			DiskFolder master = new DiskFolder(Path.Combine(m_root, "master"));
			DiskFolder copy = new DiskFolder(Path.Combine(m_root, "copy"));

			Synchronizer.Synchronize(new Filter[0], 0, master, copy);
			Assert.Equal("first version", File.ReadAllText(Path.Combine(m_root, "copy", "report.txt")));
			Assert.Equal("notes", File.ReadAllText(Path.Combine(m_root, "copy", "docs", "notes.txt")));

			File.WriteAllText(Path.Combine(m_root, "master", "report.txt"), "second, longer version");
			File.SetLastWriteTime(Path.Combine(m_root, "master", "report.txt"), DateTime.Now.AddMinutes(1));

			SynchronizationResult result = Synchronizer.Synchronize(new Filter[0], 0, master, copy);

			Assert.Equal("second, longer version", File.ReadAllText(Path.Combine(m_root, "copy", "report.txt")));
			Assert.True((result & SynchronizationResult.ItemsSynchronized) != 0, result.ToString());
		}
	}
}
