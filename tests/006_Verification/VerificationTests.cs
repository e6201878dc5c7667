using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupVerification;
using WelmeVio.BA.IntegrityData;
using WelmeVio.Collections;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Preferences;
using WelmeVio.Replicator;
using WelmeVio.Tests.SettingsTests;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using Xunit;
using File = System.IO.File;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.BA.Verification
{
	/// <summary>
	/// A verification job's check of the latest backup of the job it verifies (its licence step
	/// passed): the verifier registered for the catalogue's kind of backup reads every file of a
	/// file copy backup and compares it with the integrity data the backup wrote beside it.
	/// </summary>
	[Collection("Settings directory")]
	public class VerificationTests : IDisposable
	{
		private readonly string m_root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "welmevio-verify-" + Guid.NewGuid().ToString("N"));
		private readonly string m_source;
		private readonly string m_target;
		private const string JobKey = "verifiedjob";
		private const string BackupName = "Backup 1";

		public VerificationTests(SettingsDirectory directory)
		{
			// As the executor starts: every part registers what it offers (the verifiers too).
			ExceptionCatchingProgram.DefaultPreInitialize();
			m_source = System.IO.Path.Combine(m_root, "data");
			m_target = System.IO.Path.Combine(m_root, "backups");
			foreach (var file in new[] { "report.txt", "notes.txt", "sub/plan.txt" })
			{
				string full = System.IO.Path.Combine(m_source, file);
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
				File.WriteAllText(full, "contents of " + file);
			}
			Directory.CreateDirectory(m_target);
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		/// <summary>
		/// Backs the source folder up as the file copy engine does with its integrity data kept
		/// (FileCopyEngine.DoTheBackupSub): the replicator hashes each file it copies, each hash goes
		/// to the integrity database worker, which writes each folder's database when the
		/// replication completes.
		/// Returns the catalogue's path.
		/// </summary>
		private Path BackUp()
		{
			var destination = new LocalDirectoryForDirectory(new EngineCapabilities(), new DummyEngine());
			destination.DestinationPath = m_target;
			Path source = Path.FromString(m_source);
			Path backupRoot = Path.FromString(m_target) / (Path.Component)BackupName;
			var bi = new FileCatalogueBuilder.Instructions();
			bi.CatalogueName = BackupName;
			bi.CatalogueDirectory = Path.FromString(BasicPreferences.GetInstance().CataloguesPath) / (Path.Component)JobKey;
			bi.Medium = WelmeVio.FileCatalogue.FileCatalogue.MediumType.Local;
			bi.BackupFileName = new Path.Component(BackupName);
			bi.BackupPath = Maybe<ICygwinPath>.Just(backupRoot);
			bi.BackupCatalogueDirectory = Maybe<ICygwinPath>.Just(Path.FromString(m_target) / (Path.Component)".catalogues");
			bi.IsDestinationCatalogueIgnored = Maybe<bool>.Just(true);
			bi.DestinationContainer = Maybe<DestinationContainer>.Just(new DestinationContainer(destination, new List<ReplaceableVariable>()));
			bi.JobId = Maybe<string>.Just(JobKey);
			bi.Label = Maybe<string>.Just(BackupName);
			bi.JobName = Maybe<string>.Just("Documents");
			bi.ComputerName = Maybe<string>.Just(Environment.MachineName);
			bi.MachineName = Maybe<string>.Just(Environment.MachineName);
			bi.JobRunTime = Maybe<DateTime>.Just(DateTime.UtcNow);
			bi.SelectedPaths = Maybe<IEnumerable<Path>>.Just(new[] { source });
			bi.ExecutionKey = "verifiedexecution";

			var selections = new FileSelections();
			selections.AddSelection(new FileSelection(m_source, true, true));
			var options = new Options();
			options.Selections = selections;
			options.UseVSS = false;
			options.AddSpecialFileNameExclusion("~$bkint.db");
			options.CalculateSourceFileHash = true;
			var replicator = new TreeReplicator(options);
			replicator.FileCatalogueBuilderInstructions = bi;
			// In line, as the engine does with FPAsyncUpdateFileIntegrityInfo off.
			replicator.FileCopied += (sender, args) => BackupIntegrityDbUpdateWorker.Instance.UpdateFileIntegrityInfo(false, args.DestinationPath, null, args.Hash);
			replicator.ReplicateCompleted += (sender, args) => BackupIntegrityDbUpdateWorker.Stop();
			Path volume = source.VolumeRoot;
			string relative = volume.LogicalPath.Replace(System.IO.Path.VolumeSeparatorChar.ToString(), string.Empty).Replace(@"?\", string.Empty).Replace(@"\\", string.Empty);
			replicator.Add(volume, backupRoot.ApplyRelative(Path.FromRelativePath(relative)));
			replicator.Replicate(false);
			return bi.CataloguePath;
		}

		/// <summary>
		/// The verification engine's verify step for the catalogue, in a verification job's
		/// activity tree; gives the step's report section.
		/// </summary>
		private static BackupVerificationSection Verify(Path cataloguePath)
		{
			var engine = new BackupVerificationEngine();
			engine.SetupEngine(null, null, null, engine.CreateSelections(), null, "2", "Verification", 1);
			var root = new ActivityCollection("Root", "Verification");
			engine.CreateActivityTree(root, "Engine", "Verification");
			Activity activity = ((ActivityCollection)root["Engine"])["BackupVerificationVerify"];
			activity.Start();
			var section = new BackupVerificationSection();
			engine.VerifyBackup(cataloguePath, "Documents", activity, section);
			return section;
		}

		private string BackupCopy(string file)
		{
			return Directory.GetFiles(System.IO.Path.Combine(m_target, BackupName), file, SearchOption.AllDirectories).Single();
		}

		[Fact]
		public void EveryFileOfAFileCopyBackupMatchesItsIntegrityData()
		{
			Path cataloguePath = BackUp();
			// The integrity database sits beside the copies it describes.
			Assert.True(File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(BackupCopy("plan.txt")), "~$bkint.db")));

			BackupVerificationSection section = Verify(cataloguePath);

			Assert.Equal(BackupReportStatus.Success, section.Status);
			Assert.Empty(section.Conditions);
			Assert.Equal(("contents of report.txt" + "contents of notes.txt" + "contents of sub/plan.txt").Length, section.DataSize);
		}

		[Fact]
		public void AChangedAndAMissingCopyFailTheVerification()
		{
			Path cataloguePath = BackUp();
			File.WriteAllText(BackupCopy("report.txt"), "altered after the backup");
			File.Delete(BackupCopy("plan.txt"));

			BackupVerificationSection section = Verify(cataloguePath);

			Assert.Equal(BackupReportStatus.Errors, section.Status);
			BackupCondition condition = section.Conditions.Single(c => c.Code == BackupConditionEnum.BIV_ONE_OR_MORE_ITEMS_FAILED_VERIFICATION);
			Assert.Equal(BackupConditionSeverity.Critical, condition.Severity);
			// The report's details name the two copies, and not the one that matched.
			Assert.Contains("report.txt", section.Log);
			Assert.Contains("plan.txt", section.Log);
			Assert.DoesNotContain("notes.txt", section.Log);
		}
	}
}
