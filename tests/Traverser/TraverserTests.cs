using System;
using System.IO;
using System.Linq;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using Xunit;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.TraverserTests
{
	public class TraverserTests : IDisposable
	{
		private readonly string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "trav-" + Guid.NewGuid().ToString("N"));

		public TraverserTests()
		{
			foreach (var file in new[] { "a/x.txt", "a/y.log", "a/sub/z.txt", "b/w.txt", "b/v.txt", "c.txt" })
			{
				var full = System.IO.Path.Combine(root, file);
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
				File.WriteAllText(full, file);
			}
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		private string Under(string relative)
		{
			return Path.FromString(root).ApplyRelative(Path.FromRelativePath(relative)).LogicalPath;
		}

		[Fact]
		public void WalkingATreeKeepsWhatTheSelectionsIncludeAndDropsTheExclusions()
		{
			var selections = new FileSelections();
			selections.AddSelection(new FileSelection(root, true, true));
			selections.AddSelection(new FileSelection(Under("a/sub"), false, true));
			selections.AddSelection(new FileSelection(Under("b"), false, true));
			selections.AddSelection(new FileSelection(Under("b/w.txt"), true, false));
			var info = SelectionInfo.FromSelections(new PathSelections(selections));
			var rootPath = Path.FromString(root);

			var walked = new FilterTraverser(
				new SelectionFilter(info.LookupDirectory(rootPath)) & (new IsDirectoryFilter() | !new FilePathFilterWildcard("*.LOG")),
				new FilesystemTraverser(rootPath));

			Assert.Equal(
				new[] { "a/x.txt", "b/w.txt", "c.txt" }.Select(Under).OrderBy(p => p),
				walked.GetAllFiles().Select(p => p.LogicalPath).OrderBy(p => p));
			Assert.Equal(Under("a/x.txt"), walked.LookupFile(Path.FromString(Under("a/x.txt"))).Select(f => Under("a/x.txt")).FromMaybe(null));
			Assert.False(walked.LookupDirectory(Path.FromString(Under("a/sub"))).HasValue);
		}

		[Fact]
		public void ComparingTwoTreesReportsFilesOnOneSideOrBoth()
		{
			var copy = root + "-copy";
			Directory.CreateDirectory(System.IO.Path.Combine(copy, "a"));
			File.WriteAllText(System.IO.Path.Combine(copy, "a", "x.txt"), "old");
			File.WriteAllText(System.IO.Path.Combine(copy, "gone.txt"), "gone");
			try
			{
				var dual = new DualTraverser(new FilesystemTraverser(Path.FromString(root)), new FilesystemTraverser(Path.FromString(copy)));
				var first = new System.Collections.Generic.List<string>();
				var both = new System.Collections.Generic.List<string>();
				var second = new System.Collections.Generic.List<string>();
				dual.FoundFirstFile += (s, e) => first.Add(e.Path.FileName.Name);
				dual.FoundBothFiles += (s, e) => both.Add(e.Path.FileName.Name);
				dual.FoundSecondFile += (s, e) => second.Add(e.Path.FileName.Name);

				dual.WalkWithEvents();

				Assert.Equal(new[] { "x.txt" }, both);
				Assert.Equal(new[] { "c.txt", "v.txt", "w.txt", "y.log", "z.txt" }, first.OrderBy(n => n));
				Assert.Equal(new[] { "gone.txt" }, second);
			}
			finally
			{
				Directory.Delete(copy, true);
			}
		}
	}
}
