using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Rsync;
using WelmeVio.Settings;
using WelmeVio.Tests.SettingsTests;
using Xunit;

namespace WelmeVio.Tests.Destinations
{
	/// <summary>
	/// The "dc" command of BAExecutorWinApp: the analyser the service saved is loaded by its key,
	/// PerformAnalysis checks the destination, and the result is saved back for the caller.
	/// </summary>
	[Collection("Settings directory")]
	public class DestinationCheckTests : IDisposable
	{
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "welmevio-dest-" + Guid.NewGuid().ToString("N"));

		public DestinationCheckTests(SettingsDirectory directory)
		{
			Directory.CreateDirectory(m_root);
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		private static DestinationAnalyser CheckOutOfProcess(BackupDestination destination)
		{
			DestinationAnalyser saved = new DestinationAnalyser(destination);
			saved.SaveToFile();
			// What BAExecutor does for "dc <key>".
			DestinationAnalyser loaded = DestinationAnalyser.CreateFromSettings(saved.Key);
			loaded.PerformAnalysis();
			return DestinationAnalyser.CreateFromSettings(saved.Key);
		}

		[Fact]
		public void AnExistingFolderPassesTheCheckAndAMissingOneIsMade()
		{
			LocalDirectoryForDirectory destination = new LocalDirectoryForDirectory(new EngineCapabilities(), new DummyEngine());
			destination.DestinationPath = m_root;

			DestinationAnalyser done = CheckOutOfProcess(destination);
			Assert.True(done.Completed);
			Assert.True(done.Succeeded, done.Details);
			Assert.Equal(BackupReportStatus.Success, done.Report.Status);
			Assert.Contains(m_root.Replace('/', '\\'), done.Details);

			string missing = Path.Combine(m_root, "nightly");
			destination.DestinationPath = missing;
			done = CheckOutOfProcess(destination);
			Assert.True(done.Succeeded, done.Details);
			Assert.True(Directory.Exists(missing));
		}

		[Fact]
		public void AFolderThatCannotBeMadeFailsTheCheck()
		{
			// Under a plain file no folder can be made (root may write in a read-only folder).
			string file = Path.Combine(m_root, "file");
			File.WriteAllText(file, "x");
			LocalDirectoryForDirectory destination = new LocalDirectoryForDirectory(new EngineCapabilities(), new DummyEngine());
			destination.DestinationPath = Path.Combine(file, "backups");

			DestinationAnalyser done = CheckOutOfProcess(destination);
			Assert.True(done.Completed);
			Assert.False(done.Succeeded);
			Assert.True(done.Report.Status >= BackupReportStatus.Errors);
			Assert.True(done.Report.ContainsCondition(BackupConditionEnum.LOCAL_DIR_DOES_NOT_EXIST));
		}

		/// <summary>
		/// The rsync server destination's test (what its test dialog runs: the destination path
		/// is made on the server) against an rsync daemon on 127.0.0.1, and the job that names
		/// it kept in the job store and read back.
		/// </summary>
		[Fact]
		public void AnRsyncDaemonDestinationIsTestedAndItsJobReadBackFromTheJobStore()
		{
			int port = LocalServerProcess.FreePort();
			string module = Path.Combine(m_root, "module");
			Directory.CreateDirectory(module);
			RsyncServer destination = new RsyncServer(new WelmeVio.BA.BackupEngines.Rsync.RsyncEngineCapabilities());
			destination.ServerType = RsyncServerTypeEnum.daemon;
			destination.HostName = "127.0.0.1";
			destination.Port = (uint)port;
			destination.UserName = string.Empty;
			Func<string, RsyncExitCode> test = path =>
			{
				destination.DestinationPath = path;
				Options options = new Options();
				options.SetupPackagePaths(RsyncPackage.AvailableVersions.MostRecentlyBuilt_RecommendedForBareMetalBackup_2018);
				destination.SetDestinationSpecificOptions(options);
				return new RsyncReplicator(options).TestConnection(destination.RemotePath);
			};
			using (WelmeVio.Tests.BA.Engines.RsyncTransferTests.StartDaemon(m_root, module, port))
			{
				Assert.Equal(RsyncExitCode.UnknownModule, test("nightly"));
				Assert.Equal(RsyncExitCode.Success, test("backups/nightly"));
			}
			Assert.True(Directory.Exists(Path.Combine(module, "nightly")));

			destination.BackupScheme = destination.GetBackupSchemes().Last();
			BackupJob job = new BackupJob();
			job.Name = "Rsync " + Guid.NewGuid();
			job.BackupEngine = new DummyEngine();
			job.Destination = destination;
			string key = JobService.Instance.AddJob(job);
			try
			{
				BackupJob loaded = new BackupJob(key, KeySettingAttribute.GetAllKeysAndDataForSavedSections(typeof(BackupJob)).RawSectionData);
				RsyncServer kept = Assert.IsType<RsyncServer>(loaded.Destination);
				Assert.Equal("rsync://127.0.0.1:" + port + "/backups/nightly", kept.RemotePath.NativePath);
				Assert.IsType<WelmeVio.BA.BackupEngines.Rsync.RsyncEngineCapabilities>(kept.EngineCapabilities);
			}
			finally
			{
				JobService.Instance.RemoveJob(job);
			}
		}

		/// <summary>
		/// Mono reads \\127.0.0.1\x as /127.0.0.1/x: a link from there to / stands in for the
		/// share of this machine's disk that Windows offers, so the share is connected (net use
		/// fails here: no mpr.dll) only if the folder cannot be reached as it is.
		/// </summary>
		[Fact]
		public void ANetworkPathToThisMachinePassesTheCheck()
		{
			const string share = "/127.0.0.1";
			bool made = !Directory.Exists(share);
			if (made)
				Process.Start("ln", "-s / " + share).WaitForExit();
			try
			{
				NASForDirectory destination = new NASForDirectory(new EngineCapabilities(), new DummyEngine());
				destination.DestinationPath = @"\\127.0.0.1" + m_root.Replace('/', '\\') + @"\nas";

				DestinationAnalyser done = CheckOutOfProcess(destination);
				Assert.True(done.Succeeded, done.Details);
				Assert.Contains(@"\\127.0.0.1", done.Details);
				Assert.True(Directory.Exists(Path.Combine(m_root, "nas")));
			}
			finally
			{
				if (made)
					File.Delete(share);
			}
		}

		/// <summary>
		/// The condition a disk destination's check adds for a medium it does not know: backed up
		/// to anyway, it warns as a wrong medium does, unless it is to be done silently.
		/// </summary>
		[Fact]
		public void AnUnrecognizedMediumBackedUpToAnywayWarnsUnlessSilently()
		{
			MediaCheckOptions options = new MediaCheckOptions();
			options.UnrecognizedMediaAction = MediaCheckAction.BackupAnyway;
			Assert.Equal(BackupConditionSeverity.MajorWarning, options.SeverityForUnrecognizedMedia);
			options.UnrecognizedMediaAction = MediaCheckAction.BackupAnywaySilently;
			Assert.Equal(BackupConditionSeverity.Information, options.SeverityForUnrecognizedMedia);
		}
	}
}
