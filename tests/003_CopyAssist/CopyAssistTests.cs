using System;
using System.IO;
using CopyAssist;
using CopyAssist.CopyAssistProgress;
using WelmeVio.Activities;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using Xunit;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.CopyAssistTests
{
	public class CopyAssistTests : IDisposable
	{
		private readonly string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "welmevio-copyassist-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(root))
				Directory.Delete(root, true);
		}

		private string Write(string relative, string text)
		{
			string file = System.IO.Path.Combine(root, relative);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
			return file;
		}

		/// <summary>
		/// Started from PrineRex (-ba), CopyAssist copies the chosen folder into the destination,
		/// which its destination check creates, and its progress screen counts the files; a second
		/// copy that only adds new files leaves a changed destination file as it is.
		/// </summary>
		[Fact]
		public void CopiesTheChosenFolderWithItsProgressScreen()
		{
			Write("source/docs/a.txt", "first");
			Write("source/docs/sub/b.txt", "second");
			string source = System.IO.Path.Combine(root, "source", "docs");
			string destination = System.IO.Path.Combine(root, "copy");

			CopyAssistMainFormController controller = new CopyAssistMainFormController(new[] { "CopyAssist", "-ba" });
			Assert.True(controller.PrineRexMode);
			controller.DirectoryPickerController.Selections.FileSelections.AddSelection(new FileSelection(new PathInfo(source), true, true));
			controller.DestinationPath = Path.FromString(destination);

			CopyAssistProgressFormController progress = new CopyAssistProgressFormController();
			controller.SetupProgressController(progress);
			progress.DoActivities();

			string[] copied = Directory.GetFiles(destination, "*.txt", SearchOption.AllDirectories);
			Assert.Equal(2, copied.Length);
			string copiedA = Array.Find(copied, f => f.EndsWith("a.txt"));
			Assert.Equal("first", File.ReadAllText(copiedA));
			Assert.Equal(2, progress.Progress.FilesCopied);
			Assert.Equal(ActivityStatus.Success, progress.Activities["-1"].Status);
			Assert.Equal(0u, progress.ErrorCount);

			File.WriteAllText(copiedA, "changed at the destination");
			Write("source/docs/c.txt", "third");
			CopyAssistProgressFormController again = new CopyAssistProgressFormController();
			controller.SetupProgressController(again);
			again.DoActivities();

			Assert.Equal("changed at the destination", File.ReadAllText(copiedA));
			Assert.Equal(3, Directory.GetFiles(destination, "*.txt", SearchOption.AllDirectories).Length);
		}
	}
}
