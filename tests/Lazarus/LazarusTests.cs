using System;
using System.IO;
using System.Linq;
using System.Threading;
using VMInstantBoot;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Activities;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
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

		[Fact]
		public void ABackupRunStopsAtTheLicenceCheckWithoutALicenceForImageBackups()
		{
			LazarusEngine engine = (LazarusEngine)BackupEngineFactory.Instance.CreateBackupEngine(BackupEngineType.LazarusEngine);
			LocalDriveForLazarus destination = engine.GetDestinations().OfType<LocalDriveForLazarus>().Single();
			destination.DestinationPath = Path.GetDirectoryName(m_backups);
			destination.BackupScheme = destination.GetBackupSchemes()[0];
			LazarusEngineSelectionsCollection selections = (LazarusEngineSelectionsCollection)engine.CreateSelections();
			selections.VolumeSelections.AddVolumeSelection(new VolumeSelection(@"C:\"));

			// As the executor runs a job's engine: set up, its activities made, its steps run.
			engine.SetupEngine(RuntimeInstance.CreateTestInstance(), destination, null, selections, null, "7", "Images", 1);
			ActivityCollection root = new ActivityCollection("Root", "Images");
			engine.CreateActivityTree(root, "7", "Images");
			engine.ExecuteWorkflow(false);

			// The licence check stays in force: no licence or trial covers image backups here.
			BackupReportSection[] sections = engine.BackupReportSections.Where(s => s != null).ToArray();
			LicenseSection licence = sections.OfType<LicenseSection>().Single();
			Assert.Contains(licence.Conditions.Cast<BackupCondition>(), c => c.Code == BackupConditionEnum.LICENSE_MISSING_NEWIMAGING_ENGINE && c.Severity == BackupConditionSeverity.UltraCritical);
			Assert.Empty(sections.OfType<ImageSection>());
			Assert.False(Directory.Exists(Path.Combine(m_backups, engine.MachineName)));
		}

		[Fact]
		public void SelectionsLoadedWithoutFileSelectionsKeepTheirVolumesWhenSavedAgain()
		{
			// As settings are loaded (the deserialization callback) and saved again (GetObjectData).
			LazarusEngineSelectionsCollection selections = new LazarusEngineSelectionsCollection();
			selections.VolumeSelections.AddVolumeSelection(new VolumeSelection(@"C:\"));
			selections.OnDeserialization(null);
			object[] data;
			selections.GetObjectData(new System.Reflection.FieldInfo[0], out data);

			Assert.Single(selections.VolumeSelections.Selections);
		}

		[Fact]
		public void ABackupChainSavedBesideTheImagesIsListedBackAndAnEmptyOneIsDropped()
		{
			// As the engine records a backup in its chain, in the job's folder, and reads the chains at the next backup.
			string job = Path.Combine(m_backups, "PC1", "7");
			Directory.CreateDirectory(job);
			BackupChainManager manager = new BackupChainManager("7");
			BackupChainInfo chain = manager.NewBackupChainInfo();
			chain.FirstBackupStartTime = new DateTime(2024, 1, 2, 3, 4, 5);
			chain.BackupRevisions.Add(1);
			chain.BackupRevisions.Add(2);
			chain.LastBackupStartTime = new DateTime(2024, 1, 3, 3, 4, 5);
			manager.SaveBackupChainInfo(chain, job);
			manager.SaveBackupChainInfo(manager.NewBackupChainInfo(), job);

			BackupChainInfo listed = Assert.Single(manager.GetBackupChains(job));

			Assert.Equal(chain.Id, listed.Id);
			Assert.Equal(new[] { 1, 2 }, listed.BackupRevisions.ToArray());
			Assert.Equal(new DateTime(2024, 1, 3, 3, 4, 5), listed.LastBackupStartTime);
			Assert.Equal(new[] { chain.Id + ".config" }, Directory.GetFiles(job).Select(Path.GetFileName).ToArray());
		}

		[Fact]
		public void TheImagingEngineReportsAVolumeItCannotOpen()
		{
			WelmeVio.Lazarus.LazarusHelper helper = WelmeVio.Lazarus.LazarusHelper.Instance;
			System.Collections.Generic.List<WelmeVio.Lazarus.LazarusErrorCode> errors = new System.Collections.Generic.List<WelmeVio.Lazarus.LazarusErrorCode>();
			EventHandler<WelmeVio.Lazarus.LazarusErrorCode> onError = (sender, error) => errors.Add(error);
			helper.BackupErrorEvent += onError;
			try
			{
				// What the engine's backup step hands the imaging engine for one selected volume.
				global::Lazarus.LazarusWrapper.LazarusReturnType ret = helper.BackupVolumes(new[] { new WelmeVio.Lazarus.VolumeBackupInfo { Volume = @"C:\", BaseDirectory = m_backups, VHD = Path.Combine(m_backups, "C_1.vhdx"), Options = new WelmeVio.Lazarus.BackupOptions() } });

				Assert.NotEqual(global::Lazarus.LazarusWrapper.LazarusReturnType.LBK_OK, ret);
				Assert.Contains(errors, e => e.VolumeName == @"C:\");
			}
			finally
			{
				helper.BackupErrorEvent -= onError;
			}
		}

		[Fact]
		public void InstantBootFoldersOfABackupAreTheFoldersNamedAfterItsPrefix()
		{
			string job = Path.Combine(m_backups, "PC1", "7");
			string prefix = Path.Combine(job, "InstantBoot-Images-2024-01-02 03-04-05");
			Directory.CreateDirectory(prefix);
			Directory.CreateDirectory(prefix + " (1)");
			Directory.CreateDirectory(Path.Combine(job, "InstantBoot-Other-2024-01-02 03-04-05"));
			File.WriteAllBytes(Path.Combine(prefix, "1-bootable.vhdx"), new byte[2048]);
			ListBackupsItem item = new ListBackupsItem { InstantBootDataFolderPrefix = prefix, IsEncrypted = true };
			item.InstantBootDataFolders = new System.Collections.Generic.List<InstantBootDataFolder> { new InstantBootDataFolder { Name = prefix.ToUpperInvariant(), MountedName = "/mnt/ib" } };

			VMInstantBoot.InstantBootHelper.RefreshInstantBootDataFolders(item);

			Assert.Equal(new[] { prefix, prefix + " (1)" }, item.InstantBootDataFolders.Select(f => f.Name).OrderBy(n => n).ToArray());
			InstantBootDataFolder booted = item.InstantBootDataFolders.Single(f => f.Name == prefix);
			Assert.Equal("/mnt/ib", booted.MountedName);
			Assert.Equal(VMInstantBoot.InstantBootHelper.GetFolderUsageDesc(prefix), booted.Usage);
			Assert.False(booted.InUse);
			Assert.True(InstantBooter.IsBackupsFolderValid(m_backups));
			Assert.False(InstantBooter.IsBackupsFolderValid(job));
		}
	}
}
