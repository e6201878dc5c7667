using System;
using System.IO;
using WelmeVio.Data.FileSystem;
using Xunit;

namespace WelmeVio.Tests.Data
{
	public class DiskFolderCopyTests : IDisposable
	{
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "h-data-" + Guid.NewGuid().ToString("N"));

		public DiskFolderCopyTests()
		{
			Directory.CreateDirectory(Path.Combine(m_root, "src", "sub", "deeper"));
			File.WriteAllText(Path.Combine(m_root, "src", "a.txt"), "alpha");
			File.WriteAllText(Path.Combine(m_root, "src", "b.log"), "bravo");
			File.WriteAllText(Path.Combine(m_root, "src", "sub", "c.txt"), "charlie");
			File.WriteAllText(Path.Combine(m_root, "src", "sub", "deeper", "d.txt"), "delta");
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		[Fact]
		public void FolderCopiesWithItsTreeIntoTheDestination()
		{
			// As the multisite manager copies a setup subfolder into the data path.
			DiskFolder source = new DiskFolder(Path.Combine(m_root, "src"));
			DiskFolder data = new DiskFolder(Path.Combine(m_root, "data"));

			source.CopyTo(data, true);

			Assert.Equal("alpha", File.ReadAllText(Path.Combine(m_root, "data", "src", "a.txt")));
			Assert.Equal("delta", File.ReadAllText(Path.Combine(m_root, "data", "src", "sub", "deeper", "d.txt")));
			DateTime written = new DateTime(2020, 5, 17, 8, 30, 0);
			File.SetLastWriteTime(Path.Combine(m_root, "src", "b.log"), written);
			source.CopyTo(data, true);
			Assert.Equal(written, File.GetLastWriteTime(Path.Combine(m_root, "data", "src", "b.log")));
		}

		[Fact]
		public void MaskSelectsFilesAndAnExistingFileIsKeptUnlessReplaced()
		{
			DiskFolder source = new DiskFolder(Path.Combine(m_root, "src"));
			DiskFolder target = new DiskFolder(Path.Combine(m_root, "out"));

			source.CopyFilesTo(target, true, false, "*.txt");

			Assert.True(File.Exists(Path.Combine(m_root, "out", "sub", "deeper", "d.txt")));
			Assert.False(File.Exists(Path.Combine(m_root, "out", "b.log")));
			Assert.Equal(3, target.GetFiles(true).Length);

			File.WriteAllText(Path.Combine(m_root, "src", "a.txt"), "changed");
			Assert.Throws<ItemAlreadyExistsException>(() => source.CopyFilesTo(target, false, false, "a.txt"));
			Assert.Equal("alpha", File.ReadAllText(Path.Combine(m_root, "out", "a.txt")));

			source.CopyFilesTo(target, false, true, "a.txt");
			Assert.Equal("changed", File.ReadAllText(Path.Combine(m_root, "out", "a.txt")));
		}

		[Fact]
		public void ItemsDeletedThenCreatedAgainReadTheNewTimes()
		{
			// The same file and folder items, deleted and then created again.
			DiskFile file = new DiskFile(Path.Combine(m_root, "src", "a.txt"));
			file.Delete();
			file.Create();
			DiskFolder folder = new DiskFolder(Path.Combine(m_root, "made"));
			folder.Create();
			folder.Delete();
			folder.Create();

			Assert.Equal(File.GetLastWriteTime(file.FullName), file.LastWriteDateTime);
			Assert.Equal(Directory.GetCreationTime(folder.FullName), folder.CreationDateTime);
		}
	}
}
