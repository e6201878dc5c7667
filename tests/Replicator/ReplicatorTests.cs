using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.Functional;
using WelmeVio.Replicator;
using WelmeVio.Traverser.BackupSelections;
using Xunit;
using File = System.IO.File;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.ReplicatorTests
{
	/// <summary>
	/// A folder replicated to another as CopyAssist and the file copy engine run the replicator:
	/// the selections filter the walk, and a file that can't be read is reported and left out
	/// while the rest is copied.
	/// </summary>
	public class ReplicatorTests : IDisposable
	{
		private readonly string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "welmevio-replicator-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		[Fact]
		public void AFolderIsCopiedAndALockedFileIsReportedAndLeftOut()
		{
			string source = System.IO.Path.Combine(root, "source");
			string target = System.IO.Path.Combine(root, "target");
			Directory.CreateDirectory(System.IO.Path.Combine(source, "sub"));
			File.WriteAllText(System.IO.Path.Combine(source, "a.txt"), "first");
			File.WriteAllText(System.IO.Path.Combine(source, "sub", "b.txt"), "second");
			string locked = System.IO.Path.Combine(source, "locked.txt");
			File.WriteAllText(locked, "held by another program");

			var selections = new FileSelections();
			selections.AddSelection(new FileSelection(source, true, true));
			var options = new Options { Selections = selections, UseVSS = false, MaxErrors = int.MaxValue, CreateDestinationParents = true };
			var replicator = new TreeReplicator(options);
			var errors = new List<string>();
			replicator.ErrorEntry += (type, path, second, code) => errors.Add(path.FileName.ToString());
			TreeReplicator.TaskOutcome outcome = TreeReplicator.TaskOutcome.Succeeded;
			replicator.Add(Path.FromString(source), Path.FromString(target), Maybe<Path>.Nothing, path => { }, () => { }, end => outcome = end);

			using (new FileStream(locked, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				replicator.Replicate(false);

			Assert.Equal("first", File.ReadAllText(System.IO.Path.Combine(target, "a.txt")));
			Assert.Equal("second", File.ReadAllText(System.IO.Path.Combine(target, "sub", "b.txt")));
			Assert.False(File.Exists(System.IO.Path.Combine(target, "locked.txt")));
			Assert.Contains("locked.txt", errors);
			Assert.NotEqual(TreeReplicator.TaskOutcome.Succeeded, outcome);
		}
	}
}
