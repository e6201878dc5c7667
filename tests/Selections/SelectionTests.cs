using System;
using System.IO;
using System.Linq;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.DirectoryPicker;
using WelmeVio.BA.IO.DirectoryPicker.DPListView;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.BA.IO.VolumePicker;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using PathSelections = WelmeVio.Traverser.BackupSelections.PathSelections;
using Xunit;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.BA.Selections
{
	[Collection("Settings directory")]
	public class SelectionTests : IDisposable
	{
		private readonly string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sel-" + Guid.NewGuid().ToString("N"));

		public SelectionTests()
		{
			foreach (string file in new[] { "docs/report.doc", "docs/notes.log", "docs/cache/x.doc", "docs/old/y.doc", "docs/old/keep.doc", "photos/p.jpg", "photos/best.jpg" })
			{
				string full = Under(file);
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
		public void ASelectionSavedWithAJobLoadsBackAndTheTraverserWalksOnlyWhatItIncludes()
		{
			BackupJob job = new BackupJob();
			job.Name = "Selections " + Guid.NewGuid();
			job.BackupEngine = new SimpleEngine();
			FileSelections files = job.Selections.GetSelection<FileSelections>();
			files.AddSelection(new FileSelection(new PathInfo(Under("docs")), true, true));
			files.AddSelection(new FileSelection(new PathInfo(Under("docs/old")), false, true));
			files.AddSelection(new FileSelection(new PathInfo(Under("docs/old/keep.doc")), true, false));
			files.AddSelection(new FileSelection(new PathInfo(Under("photos/best.jpg")), true, false));
			// Including again what is already included adds nothing.
			files.AddSelection(new FileSelection(new PathInfo(Under("docs/report.doc")), true, false));
			FileExclusionSelections exclusions = job.Selections.GetSelection<FileExclusionSelections>();
			exclusions.AddSelection(new FileExclusionSelection("*.log", root, true, Applicability.Files));
			exclusions.AddSelection(new FileExclusionSelection("cache", root, true, Applicability.Folders));
			string key = JobService.Instance.AddJob(job);

			KeysAndRawSectionData saved = KeySettingAttribute.GetAllKeysAndDataForSavedSections(typeof(BackupJob));
			Assert.Contains(key, saved.Keys);
			BackupJob loaded = new BackupJob(key, saved.RawSectionData);
			Assert.Equal(job.Name, loaded.Name);
			FileSelections loadedFiles = loaded.Selections.GetSelection<FileSelections>();
			Assert.Equal(4, loadedFiles.NumSelections);
			Assert.True(loadedFiles.IsChecked(Under("docs/old/keep.doc")));
			Assert.False(loadedFiles.IsChecked(Under("docs/old/y.doc")));
			Assert.True(loadedFiles.IsChecked(Under("docs/report.doc")));
			Assert.False(loadedFiles.IsChecked(Under("photos/p.jpg")));
			FileExclusionSelection[] loadedExclusions = loaded.Selections.GetSelection<FileExclusionSelections>().Exclusions.ToArray();
			Assert.Equal(new[] { "Files", "Folders" }, loadedExclusions.Select(e => e.ApplicableTo.ToString()));

			// As the engine joins them: the selection, then each exclusion for what it applies to.
			SelectionInfo info = SelectionInfo.FromSelections(new PathSelections(loadedFiles));
			Path rootPath = Path.FromString(root);
			Filter filter = new SelectionFilter(info.LookupDirectory(rootPath))
				& (new IsDirectoryFilter() | !new WildcardSelection(loadedExclusions[0]).Filter)
				& (!new IsDirectoryFilter() | !new WildcardSelection(loadedExclusions[1]).Filter);
			FilterTraverser walked = new FilterTraverser(filter, new FilesystemTraverser(rootPath));

			Assert.Equal(
				new[] { "docs/old/keep.doc", "docs/report.doc", "photos/best.jpg" }.Select(Under),
				walked.GetAllFiles().Select(p => p.LogicalPath).OrderBy(p => p, StringComparer.Ordinal));
			JobService.Instance.RemoveJob(loaded);
		}

		[Fact]
		public void AJobMadeToBackUpAnotherJobKeepsItsSelectionsBesideTheJobSelection()
		{
			BackupJob job = new BackupJob();
			job.BackupEngine = new SimpleEngine();
			job.Selections.GetSelection<FileSelections>().AddSelection(new FileSelection(new PathInfo(Under("docs")), true, true));

			job.UseBackupJobSelectionsCollection();
			job.ParentJobKey = "parent";

			Assert.IsType<BackupJobSelectionsCollection>(job.Selections);
			Assert.Equal("parent", job.ParentJobKey);
			Assert.True(job.Selections.GetSelection<FileSelections>().IsChecked(Under("docs/report.doc")));
		}

		[Fact]
		public void AVolumeUnselectedWithRefreshedFiguresIsNoLongerCountedAndCanBeSelectedAgain()
		{
			VolumePickerController controller = new VolumePickerController(new VolumePickerDisplayProperties());
			controller.VolumeSelections = new VolumeSelections();
			VolumeDetails stored = new VolumeDetails { volume = @"\\?\Volume{1}\", mountPoint = @"D:\", usedSpace = 20 };
			controller.AddVolumeSelection(stored);

			// The list was refreshed in between, so the used space differs from the stored entry.
			VolumeDetails refreshed = stored;
			refreshed.usedSpace = 35;
			controller.RemoveSelection(refreshed);
			Assert.Equal(0UL, controller.GetSelectedVolumeSize());
			Assert.False(controller.IsVolumeSelected(refreshed));

			controller.AddVolumeSelection(refreshed);
			Assert.True(controller.IsVolumeSelected(refreshed));
			Assert.Equal(35UL, controller.GetSelectedVolumeSize());
		}

		[Fact]
		public void AFileTickedInTheListWhileTheNextFolderIsStillBeingListedIsSelected()
		{
			using (var form = new System.Windows.Forms.Form())
			{
				var tree = new CustomTreeView();
				var list = new DPListView();
				form.Controls.Add(tree);
				form.Controls.Add(list);
				form.Show();
				var controller = new DirectoryPickerController(new FilesystemTraverser(Path.FromString(root)), null);
				tree.Controller = controller;
				list.Controller = controller;
				var old = new DirectoryNode(controller, new FilesystemTraverser(Path.FromString(Under("docs/old"))), new PathInfo(Under("docs/old")));
				var photos = new DirectoryNode(controller, new FilesystemTraverser(Path.FromString(Under("photos"))), new PathInfo(Under("photos")));
				tree.Nodes.Add(old);
				tree.Nodes.Add(photos);
				tree.SelectedNode = old;
				for (int i = 0; i < 100 && list.Items.Count < 2; i++) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(50); }

				// The list still shows the old folder's files until the photos arrive (they come
				// through the message loop, which is not run here).
				tree.SelectedNode = photos;
				list.Items.Cast<System.Windows.Forms.ListViewItem>().Single(item => item.Text == "keep.doc").Checked = true;

				bool selected = controller.Selections.FileSelections.IsChecked(Under("docs/old/keep.doc"));
				for (int i = 0; i < 100 && !photos.FilePopulated; i++) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(50); }
				Assert.True(selected);
			}
		}
	}
}
