using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.Restore;
using WelmeVio.BA.Restore.Progress;
using WelmeVio.BA.Restore.Reporting;
using WelmeVio.BA.Restore.RestoreObjects;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.FileCatalogue.Searchable;
using WelmeVio.Preferences;
using WelmeVio.Replicator;
using WelmeVio.Restore;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Restore.Search;
using WelmeVio.Tests.SettingsTests;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using Xunit;
using BackupSelectionsBase = WelmeVio.BA.BackupSelections.BackupSelectionsBase;
using File = System.IO.File;
using Path = WelmeVio.Traverser.Path;
using SelectionsCollection = WelmeVio.BA.BackupSelections.SelectionsCollection;
using SelectionsCollectionFactory = WelmeVio.BA.BackupSelections.SelectionsCollectionFactory;

namespace WelmeVio.Tests.Restore
{
	/// <summary>
	/// A restore as the restore console runs it: a backup of the file copy engine is searched,
	/// the files found are picked into a restore object (RestoreSelections over the backup's
	/// catalogue), and the restorer the factory picks puts them back in place or in another folder;
	/// and a recovery as the web API runs it, through RestoreProgressController.
	/// </summary>
	[Collection("Settings directory")]
	public class RestoreTests : IDisposable
	{
		private readonly string m_root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "welmevio-restore-" + Guid.NewGuid().ToString("N"));
		private readonly string m_source;
		private readonly FileCopyStyleBackup m_backup;

		public RestoreTests(SettingsDirectory directory)
		{
			// As the console starts: every part registers what it offers (the restorer factories too).
			ExceptionCatchingProgram.DefaultPreInitialize();
			m_backup = new FileCopyStyleBackup(m_root, "restorejob", "restoreexecution");
			m_source = m_backup.Source;
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		/// <summary>
		/// Searches the backup's catalogue for the name as the console's search does (an index
		/// built beside the catalogue) and gives the path of each file found.
		/// </summary>
		private static Path[] Search(Path cataloguePath, string name)
		{
			BackupSummary summary = BackupSummary.FromFileCatalogue(cataloguePath).FromMaybe(null);
			Assert.NotNull(summary);
			var searcher = new SearchInBackupsViaIndexes(new SearchQuery(new List<BackupSummary> { summary }, name, 100));
			searcher.Run();
			for (int i = 0; i < 300 && !searcher.Completed; i++)
				Thread.Sleep(100);
			Assert.True(searcher.Completed);
			Assert.Null(searcher.Exception);
			var found = searcher.Results.Single();
			Assert.Null(found.Exception);
			return found.FoundObjects.Select(o => Path.FromString(o.Path) / (Path.Component)o.Name).ToArray();
		}

		[Fact]
		public void FilesFoundInAFileCopyBackupArePickedAndRestoredToAnotherFolderAndInPlace()
		{
Path cataloguePath = m_backup.BackUp(false);

			Path[] found = Search(cataloguePath, "report*");
			Assert.Equal(new[] { System.IO.Path.Combine(m_source, "report.txt") }, found.Select(p => p.LogicalPath));

			// To another folder: only the picked files, under their volume's folder and full path;
			// each picked file is a task that starts and ends, also two in one folder.
			string alternate = System.IO.Path.Combine(m_root, "elsewhere");
			RestoreObject restore = Pick(cataloguePath, found.Concat(new[] { Path.FromString(System.IO.Path.Combine(m_source, "notes.txt")) }).ToArray());
			restore.AlternateDestination = new SpecificPathRestoreDestination(Path.FromString(alternate));
			var restored = new List<string>();
			var ended = new List<string>();
			restore.fileRestored += (path, size) => restored.Add(path.LogicalPath);
			restore.endTask += (task, outcome) => ended.Add(task.Key + " " + outcome);
			restore.Restore();
			Assert.Equal(TreeReplicator.TaskOutcome.Succeeded, restore.Result);
			string copy = System.IO.Path.Combine(alternate, m_source.TrimStart('/'), "report.txt");
			string notes = System.IO.Path.Combine(alternate, m_source.TrimStart('/'), "notes.txt");
			Assert.Equal(new[] { notes, copy }, Directory.GetFiles(alternate, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal));
			Assert.Equal("contents of report.txt", File.ReadAllText(copy));
			Assert.Equal(new[] { notes, copy }, restored.OrderBy(f => f, StringComparer.Ordinal));
			Assert.Equal(2, ended.Count(e => e.EndsWith(" Succeeded")));

			// In place: the changed file gets the backed-up contents back, the others stay as they are.
			string original = System.IO.Path.Combine(m_source, "report.txt");
			File.WriteAllText(original, "changed");
			File.WriteAllText(System.IO.Path.Combine(m_source, "notes.txt"), "changed too");
			restore = Pick(cataloguePath, found);
			restore.Restore();
			Assert.Equal(TreeReplicator.TaskOutcome.Succeeded, restore.Result);
			Assert.Equal("contents of report.txt", File.ReadAllText(original));
			Assert.Equal("changed too", File.ReadAllText(System.IO.Path.Combine(m_source, "notes.txt")));
		}

		[Fact]
		public void FilesPickedInAZipBackupAreUnzippedToAnotherFolder()
		{
			var destination = new LocalDirectoryForFile(new EngineCapabilities(), new DummyEngine());
			destination.DestinationPath = m_backup.Target;
			Path cataloguePath = m_backup.ZipBackUp(destination);

			Path[] found = Search(cataloguePath, "*plan*");
			Assert.Equal(new[] { System.IO.Path.Combine(m_source, "sub", "plan.txt") }, found.Select(p => p.LogicalPath));

			string alternate = System.IO.Path.Combine(m_root, "elsewhere");
			RestoreObject restore = Pick(cataloguePath, found.Concat(new[] { Path.FromString(System.IO.Path.Combine(m_source, "report.txt")) }).ToArray());
			restore.AlternateDestination = new SpecificPathRestoreDestination(Path.FromString(alternate));
			var restoring = new List<string>();
			restore.fileRestoring += (path, size) => restoring.Add(path.LogicalPath);
			restore.Restore();
			Assert.Equal(TreeReplicator.TaskOutcome.Succeeded, restore.Result);
			string[] copies = { System.IO.Path.Combine(alternate, m_source.TrimStart('/'), "report.txt"), System.IO.Path.Combine(alternate, m_source.TrimStart('/'), "sub", "plan.txt") };
			Assert.Equal(copies, Directory.GetFiles(alternate, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal));
			// Each file is announced once, with the place it goes to.
			Assert.Equal(copies, restoring.OrderBy(f => f, StringComparer.Ordinal));
			Assert.Equal("contents of report.txt", File.ReadAllText(copies[0]));
			Assert.Equal("contents of sub/plan.txt", File.ReadAllText(copies[1]));
		}

		/// <summary>
		/// The restore console (061) over the same backup: its controller loads the backup of the
		/// execution key it was started with from the catalogues folder, the search tab's controller finds the file by a part of its
		/// name in them, and the row ticked in the search results gives the restore object the
		/// console restores (here to another folder, as its confirmation screen would).
		/// </summary>
		[Fact]
		public void TheRestoreConsoleFindsAFileInTheKnownBackupsAndRestoresTheTickedRow()
		{
m_backup.BackUp(false);

			// Started with the backup's execution key, as a backup's report opens it.
			PrineRexRestore.MainFormController console = PrineRexRestore.MainFormController.Instance;
			console.Args = new[] { "restoreexecution" };
			console.ClearCatalogues();
			console.CataloguesLoadKnown(int.MaxValue);
			Assert.Equal(1, console.RUIDP.NumberOfCatalogs);

			var search = new PrineRexRestore.Controls.SearchAllFilterController(console.RUIDP);
			using (var results = new PrineRexRestore.Controls.SearchAll.SearchResultsControl())
			{
				results.Controller = search;
				search.SearchResultData.Criteria.WildCard = "port";
				search.Progress = new ProgressState();
				search.NewSearch();
				Assert.Equal(1, search.FilesFound);

				// Only a ticked row may be restored.
				console.RestoreMode = RestoreModeType.Search;
				Assert.False(console.IsRestoreAllowed);
				System.Windows.Forms.ListView list = results.Controls.OfType<System.Windows.Forms.ListView>().Single();
				Assert.Equal("report.txt", list.Items.Cast<System.Windows.Forms.ListViewItem>().Single().Text);
				list.Items[0].Checked = true;
				Assert.True(console.IsRestoreAllowed);

				string alternate = System.IO.Path.Combine(m_root, "elsewhere");
				IRestoreObject restore = results.GetRestoreObject();
				restore.AlternateDestination = new SpecificPathRestoreDestination(Path.FromString(alternate));
				restore.Restore();
				string copy = System.IO.Path.Combine(alternate, m_source.TrimStart('/'), "report.txt");
				Assert.Equal(new[] { copy }, Directory.GetFiles(alternate, "*", SearchOption.AllDirectories));
				Assert.Equal("contents of report.txt", File.ReadAllText(copy));
			}
			console.ClearCatalogues();
			console.Args = new string[0];
		}

		[Fact]
		public void ARestoreIntoAFolderThatCannotBeMadeFails()
		{
Path cataloguePath = m_backup.BackUp(false);

			// Under a plain file no folder can be made (the tests run as root, who may write anywhere).
			string file = System.IO.Path.Combine(m_root, "file");
			File.WriteAllText(file, "x");
			RestoreObject restore = Pick(cataloguePath, Path.FromString(System.IO.Path.Combine(m_source, "sub", "plan.txt")));
			restore.AlternateDestination = new SpecificPathRestoreDestination(Path.FromString(System.IO.Path.Combine(file, "restored")));
			var failed = new List<string>();
			var report = new List<string>();
			restore.fileRestoreFailed += (path, error) => failed.Add(path.LogicalPath);
			restore.reportItem += (sender, e) => report.Add(e.String1);
			restore.Restore();

			// The replicator can't make the folder: the path is reported as failed and the
			// restore ends as failed with the exception in its report.
			Assert.Equal(TreeReplicator.TaskOutcome.Failed, restore.Result);
			Assert.Equal(new[] { file }, failed);
			Assert.Contains(report, line => line.StartsWith("Restore failed with exception"));
			Assert.Equal("x", File.ReadAllText(file));
		}

		/// <summary>
		/// A file stands where the backup's folder was, so the connection check fails, and the check
		/// gets no answer, as from the console's handler for a connection check: the error this
		/// throws in the background restore, before the copy starts, ends the restore as failed
		/// with the error in its report.
		/// </summary>
		[Fact]
		public void ABackgroundRestoreWhoseCheckThrowsEndsFailed()
		{
			Path cataloguePath = m_backup.BackUp(false);
			Directory.Delete(m_backup.Target, true);
			File.WriteAllText(m_backup.Target, "x");
			// Alone, and in the set of restores the console's search tab gives.
			var several = new RestoreObjects();
			several.AddRestoreObject(Pick(cataloguePath, Path.FromString(System.IO.Path.Combine(m_source, "notes.txt"))));
			foreach (IRestoreObject restore in new IRestoreObject[] { Pick(cataloguePath, Path.FromString(System.IO.Path.Combine(m_source, "notes.txt"))), several })
			{
				var report = new List<string>();
				restore.checkFailed += (sender, args) => { };
				restore.reportItem += (sender, e) => report.Add(e.String1);
				using (var completed = new ManualResetEvent(false))
				{
					restore.runWorkerCompleted += (sender, e) => completed.Set();
					restore.RestoreAsync();
					Assert.True(completed.WaitOne(60000));
				}
				Assert.Equal(TreeReplicator.TaskOutcome.Failed, restore.Result);
				Assert.Contains(report, line => line.StartsWith("Restore failed with exception"));
			}
		}

		/// <summary>
		/// The backup's folder was deleted after the backup: the check of the backup location
		/// passes, but the picked file can't be read, so its task ends failed, and so does the
		/// restore, as the restore report's last line shows.
		/// </summary>
		[Fact]
		public void ARestoreWhoseBackupFolderIsGoneEndsFailed()
		{
			Path cataloguePath = m_backup.BackUp(false);
			Directory.Delete(m_backup.Target, true);
			RestoreObject restore = Pick(cataloguePath, Path.FromString(System.IO.Path.Combine(m_source, "notes.txt")));
			var report = new List<ReportEventArgs>();
			restore.reportItem += (sender, e) => report.Add(e);
			restore.Restore();
			Assert.Equal(TreeReplicator.TaskOutcome.Failed, restore.Result);
			Assert.Equal(new Result(TreeReplicator.TaskOutcome.Failed).ResultType, report.Last().Result.ResultType);
		}

		/// <summary>
		/// A recovery as the web API starts it in the service (RecoveryController.StartRecovery and
		/// DoRecovery): a RestoreProgressController without a window, set up with the picked
		/// paths, run through its destination check, backup check and copy.
		/// </summary>
		private static RestoreProgressController Recover(Path cataloguePath, Path alternate, OverwriteFileType overwrite, params Path[] files)
		{
			bool wasService = ExceptionCatchingProgram.IsBAService;
			ExceptionCatchingProgram.IsBAService = true;
			try
			{
				var prompter = new ConstantPasswordPrompter<CatalogueID>(string.Empty);
				var traverser = new FileCatalogueTraverser(cataloguePath.FileName.Name.Replace(".bac", string.Empty), cataloguePath.Parent, prompter);
				var fileSelections = SelectionsCollectionFactory.Instance.CreateFileSelectionsFromPaths(files, new Path[0]);
				var controller = new RestoreProgressController(true, false);
				controller.Password = string.Empty;
				var options = new WelmeVio.Restore.RestoreOptions
				{
					RestoreToOriginalLocation = false,
					SpecificRestoreDestinationPath = alternate,
					OverwriteFileType = overwrite,
				};
				controller.SetupParameters(new SelectionsCollection(new BackupSelectionsBase[] { fileSelections }), options, traverser, prompter, new EmptyTraverser());
				controller.DoActivities(true);
				controller.Unmount();
				return controller;
			}
			finally
			{
				ExceptionCatchingProgram.IsBAService = wasService;
			}
		}

		[Fact]
		public void ARecoveryTheWebApiStartsChecksTheFolderThenCopiesThePickedFiles()
		{
Path cataloguePath = m_backup.BackUp(false);
			string plan = System.IO.Path.Combine(m_source, "sub", "plan.txt");

			string alternate = System.IO.Path.Combine(m_root, "recovered");
			RestoreProgressController done = Recover(cataloguePath, Path.FromString(alternate), OverwriteFileType.overwriteExisting, Path.FromString(plan));
			Assert.Equal(ActivityStatus.Success, done.Activities.Status);
			string copy = System.IO.Path.Combine(alternate, plan.TrimStart('/'));
			Assert.Equal(new[] { copy }, Directory.GetFiles(alternate, "*", SearchOption.AllDirectories));
			Assert.Equal(0u, done.ErrorCount);

			// The report it saved, as the web API lists it: the bytes restored are those of the file.
			var listed = WelmeVio.BA.WebAPI.MapperHelper.Map<WelmeVio.BA.WebAPI.Models.RestoreReport>(SavedReport(done.Progress.Key));
			Assert.Equal((ulong)new System.IO.FileInfo(plan).Length, listed.TotalRestoreSize);

			// A folder that can't be made fails the destination check, and nothing is copied.
			string file = System.IO.Path.Combine(m_root, "file");
			File.WriteAllText(file, "x");
			done = Recover(cataloguePath, Path.FromString(System.IO.Path.Combine(file, "recovered")), OverwriteFileType.overwriteExisting, Path.FromString(plan));
			Assert.Equal(ActivityStatus.Error, done.Activities.Status);
			Assert.Equal(ActivityStatus.Error, done.Activities[0].Status);
			Assert.Equal(ActivityStatus.Skipped, done.Activities[2].Status);
			Assert.Equal("x", File.ReadAllText(file));
		}

		/// <summary>The restore report saved under the key, as the web API reads it.</summary>
		internal static ReportSettings SavedReport(string key)
		{
			using (var stream = File.OpenRead(System.IO.Path.Combine(BasicPreferences.GetInstance().RestoreReportsPath, key + ".restorereport")))
				return (ReportSettings)new BinaryFormatter().Deserialize(stream);
		}

		/// <summary>
		/// A recovery from a zip backup that overwrites no file: a file already in the folder is
		/// kept and is not counted as restored in the report; the other picked file is.
		/// </summary>
		[Fact]
		public void AZipRecoveryThatOverwritesNothingCountsOnlyTheFilesItWrites()
		{
			var destination = new LocalDirectoryForFile(new EngineCapabilities(), new DummyEngine());
			destination.DestinationPath = m_backup.Target;
			Path cataloguePath = m_backup.ZipBackUp(destination);
			string report = System.IO.Path.Combine(m_source, "report.txt");
			string plan = System.IO.Path.Combine(m_source, "sub", "plan.txt");

			string alternate = System.IO.Path.Combine(m_root, "recovered");
			string kept = System.IO.Path.Combine(alternate, report.TrimStart('/'));
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(kept));
			File.WriteAllText(kept, "kept");
			RestoreProgressController done = Recover(cataloguePath, Path.FromString(alternate), OverwriteFileType.noOverwrite, Path.FromString(report), Path.FromString(plan));
			Assert.Equal("kept", File.ReadAllText(kept));
			Assert.Equal("contents of sub/plan.txt", File.ReadAllText(System.IO.Path.Combine(alternate, plan.TrimStart('/'))));
			Assert.Equal(1, SavedReport(done.Progress.Key).FilesRestoredCount);
		}

		/// <summary>
		/// The restore test a job runs after its backup (005's BackupVerificationStep): each file
		/// of the backup restored into a temporary folder and counted; one that is not restored
		/// fails the test.
		/// </summary>
		[Fact]
		public void TheRestoreTestOfABackupFailsOnAFileNotRestored()
		{
			Path cataloguePath = m_backup.BackUp(false);
			File.Delete(m_backup.Target + "/" + FileCopyStyleBackup.BackupName + m_source + "/notes.txt");

			var options = new WelmeVio.BA.BackupJobs.RestoreTestOptions();
			options.IsFullRestoreTestEnabled = true;
			var activity = new ActivityCollection(RestoreTestManager.RestoreTestActivityKey, RestoreTestManager.lsTestRestore);
			var section = new RestoreTestManager(cataloguePath, options, string.Empty, "restoreexecution", Path.Empty)
				.RunBackupVerification(activity, new List<Path>(), false, false, false);
			Assert.Equal(WelmeVio.BA.BackupReporting.BackupReportStatus.Errors, section.Status);
			Assert.Equal(ActivityStatus.Error, activity.Status);
			Assert.Contains(System.IO.Path.Combine(m_source, "notes.txt") + "\n       - The file was not restored.", section.ToPlainText());
		}

		/// <summary>A restorer whose backup the password does not open, reported as the rsync restorer reports it.</summary>
		private class WrongPasswordRestorer : FileReplicationRestorer
		{
			public WrongPasswordRestorer(RestoreSelections selections) : base(selections, false) { }
			protected override void DoRestore(IVssRestoreManager vssRestoreManager) { OnError(new PasswordError()); }
		}

		/// <summary>
		/// The backup's password is wrong and the user answers Skip or Abort at the password prompt:
		/// the restore ends as cancelled, not as succeeded.
		/// </summary>
		[Fact]
		public void ARestoreWhosePasswordIsSkippedOrAbortedEndsCancelled()
		{
			Path cataloguePath = m_backup.BackUp(false);
			RestorerFactory.RestorerFactoryMethod wrongPassword = (s, p, e) =>
				s.Traverser.FileCatalogue.BACFilePath.LogicalPath == cataloguePath.LogicalPath ? new WrongPasswordRestorer(s) : null;
			RestorerFactory.Instance.RegisterRestorerFactoryMethod(wrongPassword);
			try
			{
				foreach (var answer in new[] { WelmeVio.BA.Restore.Sources.ResponseType.Skip, WelmeVio.BA.Restore.Sources.ResponseType.Abort })
				{
					RestoreObject restore = Pick(cataloguePath, Path.FromString(System.IO.Path.Combine(m_source, "notes.txt")));
					restore.checkFailed += (sender, args) => args.Response = answer;
					restore.reportItem += (sender, args) => { };
					restore.Restore();
					Assert.Equal(TreeReplicator.TaskOutcome.Cancelled, restore.Result);
				}
			}
			finally
			{
				RestorerFactory.Instance.UnregisterRestorerFactoryMethod(wrongPassword);
			}
		}

		/// <summary>
		/// A virtual machine rapidly recovered (VMRRManager.Recover) from an encrypted backup whose
		/// password is not given: the backup can't be read, and the recovery fails with an error
		/// instead of ending with an empty name and none.
		/// </summary>
		[Fact]
		public void ARapidRecoveryFromABackupWhosePasswordIsNotGivenFails()
		{
			var info = m_backup.Instructions(WelmeVio.FileCatalogue.FileCatalogue.MediumType.Local, FileCopyStyleBackup.BackupName, new LocalDirectoryForDirectory(new EngineCapabilities(), new DummyEngine()));
			info.BackupIsEncrypted = WelmeVio.Functional.Maybe<bool>.Just(true);
			info.EncryptionPassword = "secret";
			using (new FileCatalogueBuilderForSnapshot(info)) { }
			string newGuestName;
			Assert.Throws<ApplicationException>(() => WelmeVio.Restore.HyperV.VMRRManager.Default.Recover(new WelmeVio.FileCatalogue.FileCatalogue(info.CatalogueName, info.CatalogueDirectory),
				Guid.NewGuid().ToString(), "Guest", null, System.IO.Path.Combine(m_root, "vmrr"), out newGuestName));
		}

		private static RestoreObject Pick(Path cataloguePath, params Path[] paths)
		{
			var prompter = new CachingPasswordPrompter<CatalogueID>(new WelmeVio.Restore.Passwords.CataloguePasswordPrompter());
			var traverser = new FileCatalogueTraverser(cataloguePath.FileName.Name.Replace(".bac", string.Empty), cataloguePath.Parent, prompter);
			var selections = new FileSelections();
			foreach (Path path in paths)
				selections.AddSelection(new FileSelection(path.LogicalPath, true, false));
			return new RestoreObject(new RestoreSelections(traverser, selections), prompter);
		}
	}
}
