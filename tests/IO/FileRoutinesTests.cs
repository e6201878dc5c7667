using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.IO;
using Xunit;

namespace WelmeVio.Tests.IOTests
{
	public class FileRoutinesTests : IDisposable
	{
		private readonly string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "h-io-" + Guid.NewGuid().ToString("N"));

		public FileRoutinesTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private string Write(string name, int size)
		{
			string path = System.IO.Path.Combine(dir, name);
			File.WriteAllBytes(path, new byte[size]);
			return path;
		}

		[Fact]
		public void ExistsMoveAndDeleteCoverFilesDirectoriesAndReadOnlyFiles()
		{
			string file = Write("a.dat", 10);
			Assert.True(FileRoutines.Exists(file));
			Assert.True(FileRoutines.Exists(dir));

			string moved = System.IO.Path.Combine(dir, "b.dat");
			FileRoutines.Move(file, moved);
			Assert.False(FileRoutines.Exists(file));

			File.SetAttributes(moved, FileAttributes.ReadOnly);
			FileRoutines.Delete(moved);
			Assert.False(FileRoutines.Exists(moved));

			string key = Write("key.dat", 5);
			Assert.Equal(0, FileRoutines.MoveAndDelete(key));
			Assert.Empty(Directory.GetFiles(dir));
		}

		[Fact]
		public void CopyReportsProgressAndACancelStopsIt()
		{
			var source = new FileInfo(Write("big.dat", 3 * 1024 * 1024));
			var copy = new FileInfo(System.IO.Path.Combine(dir, "copy.dat"));
			var reported = new List<long>();
			FileRoutines.CopyFile(source, copy, CopyFileOptions.None, (s, d, state, total, done) => { reported.Add(done); return CopyFileCallbackAction.Continue; }, null);
			Assert.Equal(source.Length, new FileInfo(copy.FullName).Length);
			Assert.Equal(source.Length, reported[reported.Count - 1]);

			var cancelled = new FileInfo(System.IO.Path.Combine(dir, "cancelled.dat"));
			Assert.Throws<OperationCanceledException>(() =>
				FileRoutines.CopyFile(source, cancelled, CopyFileOptions.None, (s, d, state, total, done) => CopyFileCallbackAction.Cancel, null));
			Assert.Throws<IOException>(() => FileRoutines.CopyFile(source, copy, CopyFileOptions.FailIfDestinationExists, null, null));
		}

		[Fact]
		public void SizesAndAttributesOfFilesAndMissingPaths()
		{
			string file = Write("s.dat", 1234);
			Assert.Equal(1234UL, FileRoutines.GetCompressedFileSize(file));
			Assert.Null(FileRoutines.GetCompressedFileSizeNoThrow(System.IO.Path.Combine(dir, "missing.dat")));
			FileAttributes attributes;
			Assert.True(FileRoutines.GetFileAttributes(dir, out attributes));
			Assert.True((attributes & FileAttributes.Directory) != 0);
			Assert.False(FileRoutines.GetFileAttributes(System.IO.Path.Combine(dir, "missing"), out attributes));
			Assert.Throws<FileNotFoundException>(() => FileRoutines.CheckFilePermissions(System.IO.Path.Combine(dir, "missing.dat")));
		}

		[Fact]
		public void DiskStatisticsOfThePathsDriveAndNoneForAPathOnNoDrive()
		{
			ulong total, free, used;
			Assert.True(Drive.GetDiskStatistics(dir, out total, out free, out used));
			Assert.True(total > 0 && used <= total && free <= total);
			Assert.Equal(total, Drive.GetDiskTotalSpace(dir));
			// A destination keeps its folder with backslashes (its media usage report reads the capacity so).
			Assert.Equal(total, Drive.GetDiskTotalSpace(dir.Replace('/', '\\')));
			Assert.Equal(WelmeVio.IO.DriveType.Fixed, Drive.GetDriveType(dir));
			Assert.Equal(0UL, Drive.GetDiskTotalSpace("no-such-drive"));
		}
	}
}
