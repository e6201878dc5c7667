using WelmeVio.Traverser;
using Xunit;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.TraverserTests
{
	public class PathTests
	{
		[Fact]
		public void PathsSplitJoinAndCompareByWholeNames()
		{
			var path = Path.FromString(@"C:\data\reports\q1.xlsx");
			Assert.Equal(@"C:\data\reports", path.Parent.LogicalPath);
			Assert.Equal("q1.xlsx", path.FileName.Name);
			Assert.Equal(@"C:\", path.VolumeRoot.LogicalPath);
			Assert.Equal(@"\\?\C:\data\reports\q1.xlsx", path.FullPath);
			Assert.Equal("/cygdrive/c/data/reports/q1.xlsx", path.CygwinPath);
			Assert.Equal(path, Path.FromCygwinPath("/cygdrive/c/data/reports/q1.xlsx"));
			Assert.Equal(@"\\server\share\x", Path.FromString(@"\\?\UNC\server\share\x").LogicalPath);
			Assert.Equal("share", Path.FromString(@"\\server\share\x").IsUncPath.Select(u => u.ShareName.Name).FromMaybe(null));

			Assert.True(path.IsSubPath(Path.FromString(@"C:\data")));
			Assert.False(Path.FromString(@"C:\database").IsSubPath(Path.FromString(@"C:\data")));
			Assert.False(Path.FromString(@"D:\data\reports").IsSubPath(Path.FromString(@"C:\data")));

			Assert.Equal(@"E:\copy\reports\q1.xlsx", path.Reparent(Path.FromString(@"C:\data"), Path.FromString(@"E:\copy")).LogicalPath);
			Assert.Equal(Path.FromRelativePath(@"reports\q1.xlsx"), path.RelativeTo(Path.FromString(@"C:\data")));
			Assert.Equal(Path.FromString(@"C:\data"), Path.LeastUpperBound(new[] { path, Path.FromString(@"C:\data\other") }));
			Assert.Equal(Path.Empty, Path.LeastUpperBound(new[] { path, Path.FromString(@"D:\data") }));
		}
	}
}
