using System;
using System.IO;
using System.Text;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using Xunit;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.TraverserTests
{
	public class SelectionTests
	{
		[Fact]
		public void ASelectionFileIncludesFoldersAndItsLaterExclusionsWin()
		{
			var file = System.IO.Path.GetTempFileName();
			try
			{
				File.WriteAllLines(file, new[] { @"C:\data\", @"C:\data\tmp\ /exclude", @"C:\data\tmp\keep.txt" }, Encoding.Unicode);

				var selections = (PathSelections)new BackupSelectionsParser(file).Parse();

				Assert.True(selections.Includes(Path.FromString(@"C:\data\report.doc")));
				Assert.False(selections.Includes(Path.FromString(@"C:\data\tmp\scratch.txt")));
				Assert.True(selections.Includes(Path.FromString(@"C:\data\tmp\keep.txt")));
				Assert.False(selections.Includes(Path.FromString(@"C:\database\x")));
				Assert.Throws<NotImplementedException>(() => BackupSelectionsParser.ParseLine("SystemState"));
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
