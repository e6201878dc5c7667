using System;
using System.Diagnostics;
using System.IO;
using WelmeVio.Traverser;
using Xunit;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.TraverserTests
{
	public class DiskUsageTests : IDisposable
	{
		private readonly string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "usage-" + Guid.NewGuid().ToString("N"));

		public DiskUsageTests()
		{
			Directory.CreateDirectory(System.IO.Path.Combine(root, "a", "sub"));
			File.WriteAllText(System.IO.Path.Combine(root, "a", "x.txt"), new string('x', 1000));
			File.WriteAllText(System.IO.Path.Combine(root, "a", "sub", "y.txt"), new string('y', 300));
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		[Fact]
		public void UsageCountsEveryFileAndFolderAndAHardLinkedFileOnlyOnceInTheActualSize()
		{
			using (var ln = Process.Start(new ProcessStartInfo("ln", "\"" + System.IO.Path.Combine(root, "a", "x.txt") + "\" \"" + System.IO.Path.Combine(root, "link.txt") + "\"") { UseShellExecute = false }))
			{
				ln.WaitForExit();
			}

			var usage = DiskUsage.GetUsage(Path.FromString(root));

			Assert.Equal(3UL, usage.NumFiles);
			Assert.Equal(3UL, usage.NumDirectories);
			Assert.Equal(1000UL, usage.Total - usage.Actual);
		}
	}
}
