using System;
using System.IO;
using System.Linq;
using WelmeVio.Activities;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupVerification;
using WelmeVio.Tests.SettingsTests;
using WelmeVio.Traverser;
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
		private readonly FileCopyStyleBackup m_backup;

		public VerificationTests(SettingsDirectory directory)
		{
			// As the executor starts: every part registers what it offers (the verifiers too).
			ExceptionCatchingProgram.DefaultPreInitialize();
			m_backup = new FileCopyStyleBackup(m_root, "7", "7.1");
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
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
			return Directory.GetFiles(System.IO.Path.Combine(m_backup.Target, FileCopyStyleBackup.BackupName), file, SearchOption.AllDirectories).Single();
		}

		[Fact]
		public void EveryFileOfAFileCopyBackupMatchesItsIntegrityData()
		{
			// With its integrity data kept (FileCopyEngine.DoTheBackupSub).
			Path cataloguePath = m_backup.BackUp(true);
			// The integrity database sits beside the copies it describes.
			Assert.True(File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(BackupCopy("plan.txt")), "~$bkint.db")));

			// The verification step looks the job's latest run up in the history and finds its catalogue.
			var execution = new WelmeVio.BA.BackupJobs.BackupJobExecution("7", 1, "Documents", "", null, WelmeVio.BA.BackupSchemes.RuntimeInstance.CreateTestInstance(), new WelmeVio.BA.BackupEngines.FileCopy.FileCopyEngine(), null, null, null, null, null, null);
			execution.BackupReport = new BackupReport(execution.Key);
			execution.BackupReport.Start(DateTime.Now);
			WelmeVio.BA.BackupJobs.BackupHistory.GetInstance().RegisterNewHistoricalExecution(execution);
			Assert.Equal(cataloguePath, BackupVerificationEngine.LatestCataloguePath("7").FromMaybe(Path.Empty));

			BackupVerificationSection section = Verify(cataloguePath);

			Assert.Equal(BackupReportStatus.Success, section.Status);
			Assert.Empty(section.Conditions);
			Assert.Equal(("contents of report.txt" + "contents of notes.txt" + "contents of sub/plan.txt").Length, section.DataSize);
		}

		/// <summary>
		/// A zip backup's verifier reads every entry back (a dry run of the zip restorer) and
		/// checks each one's name and data against the catalogue.
		/// </summary>
		[Fact]
		public void EveryFileOfAZipBackupReadsBackWhole()
		{
			var destination = new WelmeVio.BA.BackupDestinations.Fixed.LocalDirectoryForFile(new WelmeVio.BA.BackupEngines.EngineCapabilities(), new WelmeVio.BA.BackupEngines.DummyEngine());
			destination.DestinationPath = m_backup.Target;
			BackupVerificationSection section = Verify(m_backup.ZipBackUp(destination));

			Assert.Equal(BackupReportStatus.Success, section.Status);
			Assert.Contains("Total files tested</b></td><td><b>3</b>", section.Log);
		}

		[Fact]
		public void AChangedAndAMissingCopyFailTheVerification()
		{
			Path cataloguePath = m_backup.BackUp(true);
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
			// The three files were tested: one passed, two failed.
			Assert.Contains("Files passed reading &amp; integrity test</b><img src=\"../ imgs / s.gif\" width=\"10\" height=\"1\"/></td><td><b>1</b>", section.Log);
			Assert.Contains("Total files tested</b></td><td><b>3</b>", section.Log);
		}
	}
}
