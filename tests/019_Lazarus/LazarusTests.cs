using System;
using System.IO;
using System.Linq;
using System.Threading;
using VMInstantBoot;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Lazarus.LazarusEngine;
using WelmeVio.Lazarus.LazarusEngine.BackupDestinations;
using WelmeVio.Settings;
using WelmeVio.Tests.SettingsTests;
using Xunit;

namespace WelmeVio.Tests.Lazarus
{
	/// <summary>
	/// The Lazarus image engine as the program joins it (registered by its AssemblyInitializer at
	/// start), and VM Instant Boot's commands over a PrineRexBackups folder.
	/// </summary>
	[Collection("Settings directory")]
	public class LazarusTests : IDisposable
	{
		private readonly string m_backups = Path.Combine(Path.GetTempPath(), "welmevio-lazarus-" + Guid.NewGuid().ToString("N"), "PrineRexBackups");

		public LazarusTests(SettingsDirectory directory)
		{
			ExceptionCatchingProgram.DefaultPreInitialize();
			Directory.CreateDirectory(m_backups);
		}

		public void Dispose()
		{
			Directory.Delete(Path.GetDirectoryName(m_backups), true);
		}

		[Fact]
		public void EngineSettingsSavedWithTheJobLoadBack()
		{
			LazarusEngine engine = Assert.IsType<LazarusEngine>(BackupEngineFactory.Instance.CreateBackupEngine(BackupEngineType.LazarusEngine));
			engine.EnableAutoSave = false;
			engine.AutoSaveIntervalMB = 256;
			engine.DisableNTFSOptimization = true;
			LocalDriveForLazarus destination = engine.GetDestinations().OfType<LocalDriveForLazarus>().Single();
			destination.DestinationPath = m_backups;
			BackupJob job = new BackupJob();
			job.Name = "Images";
			job.BackupEngine = engine;
			job.Destination = destination;
			string key = JobService.Instance.AddJob(job);

			// As the job store reads its jobs back at the service's next start.
			BackupJob loaded = new BackupJob(key, KeySettingAttribute.GetAllKeysAndDataForSavedSections(typeof(BackupJob)).RawSectionData);
			LazarusEngine loadedEngine = Assert.IsType<LazarusEngine>(loaded.BackupEngine);
			Assert.False(loadedEngine.EnableAutoSave);
			Assert.Equal(256, loadedEngine.AutoSaveIntervalMB);
			Assert.True(loadedEngine.DisableNTFSOptimization);
			Assert.True(loadedEngine.EnableRetryOnCopyFileFail);
			Assert.Equal(m_backups, Assert.IsType<LocalDriveForLazarus>(loaded.Destination).DestinationPath);
		}

		private CommandResult RunInstantBoot(CommandLineOptions options)
		{
			using (EncryptionHelper encryption = new EncryptionHelper(null))
				return new InstantBooter(encryption, options, m_backups).Run(CancellationToken.None, null);
		}

		[Theory]
		[InlineData(true, false, null, null, null, "Please provide the ID.")]
		[InlineData(false, true, null, null, null, "Please provide non-empty password.")]
		[InlineData(true, false, "{0F8FAD5B-D9CB-469F-A165-70867728950E}", "ib", "secret", "InstantBoot folder can't be specified with the password.")]
		[InlineData(true, false, "nonsense", null, null, "The input ID is invalid: nonsense.")]
		public void CommandLineRulesRejectWhatACommandLacks(bool makeBoot, bool mount, string id, string folder, string password, string error)
		{
			CommandResult result = RunInstantBoot(new CommandLineOptions { ToMakeBoot = makeBoot, ToMount = mount, ListId = id, InstantBoot = folder, Password = password });

			Assert.False(result.Success);
			Assert.StartsWith(error, result.ErrorMsg);
		}

		[Fact]
		public void NoCommandIsLeftToTheProgram()
		{
			CommandResult result = RunInstantBoot(new CommandLineOptions { Verbose = true });

			Assert.True(result.Success);
			Assert.True(result.NotHandled);
		}

		[Fact]
		public void MakingBootDisksOfABackupNotInTheFolderFails()
		{
			CommandResult result = RunInstantBoot(new CommandLineOptions { ToMakeBoot = true, ListId = "{0F8FAD5B-D9CB-469F-A165-70867728950E}" });

			Assert.False(result.Success);
			Assert.Equal("Backup is not found. ID: {0F8FAD5B-D9CB-469F-A165-70867728950E}.", result.ErrorMsg);
		}
	}
}
