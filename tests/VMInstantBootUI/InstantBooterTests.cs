using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LazarusBackupConfig;
using Ninject;
using VMInstantBoot;
using VMInstantBootUI;
using WelmeVio.BackupEncryption.CBFS;
using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.ErrorHandling;
using WelmeVio.DependencyInjection;
using WelmeVio.BA.BackupEngines;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Lazarus.LazarusEngine;
using WelmeVio.Lazarus.LazarusEngine.BackupDestinations;
using WelmeVio.Tests.SettingsTests;
using Xunit;
using BackupEngineType = WelmeVio.FileCatalogue.BackupManagement.BackupEngineType;
using Volume = LazarusBackupConfig.Volume;
using Application = System.Windows.Forms.Application;
using Button = System.Windows.Forms.Button;
using Form = System.Windows.Forms.Form;
using Timer = System.Windows.Forms.Timer;

namespace WelmeVio.Tests.VMInstantBootTests
{
	/// <summary>
	/// VM Instant Boot's commands (vm-instant-boot -l, -m, -M; the window's list) over a
	/// PrineRexBackups folder holding image backups as the imaging engine leaves them: the
	/// catalogue with its summary, the artefacts beside it, the volume images in the revision folder.
	/// </summary>
	[Collection("Settings directory")]
	public class InstantBooterTests : IDisposable
	{
		private readonly string m_backups = Path.Combine(Path.GetTempPath(), "welmevio-instantboot-" + Guid.NewGuid().ToString("N"), "PrineRexBackups");

		public InstantBooterTests(SettingsDirectory directory)
		{
			ExceptionCatchingProgram.DefaultPreInitialize();
			Directory.CreateDirectory(m_backups);
		}

		public void Dispose()
		{
			Directory.Delete(Path.GetDirectoryName(m_backups), true);
		}

		private string ImageBackup(string jobId, string jobName, DateTime time, bool bareMetal, bool imageKept)
		{
			string revisionFolder = Path.Combine(m_backups, "PC1", jobId, "1");
			Directory.CreateDirectory(revisionFolder);
			if (imageKept)
				File.WriteAllText(Path.Combine(revisionFolder, "C_1.vhdx"), "image");

			BackupArtefacts artefacts = new BackupArtefacts();
			artefacts.BackupDetails.BackupJobId = jobId;
			artefacts.BackupDetails.JobName = jobName;
			artefacts.BackupDetails.Revision = "1";
			artefacts.BackupDetails.Date = time.Date;
			artefacts.BackupDetails.Time = time;
			artefacts.Volumes.Add(new Volume { Id = Guid.NewGuid(), Label = "System", RelativePath = Path.Combine("PrineRexBackups", "PC1", jobId, "1", "C_1.vhdx"), Critical = true });
			string catalogue = Path.Combine(m_backups, "PC1", jobId, jobName + ".bac");
			artefacts.SaveToFile(Path.ChangeExtension(catalogue, "xml"));

			// An empty zip: the catalogue's summary is its comment.
			File.WriteAllBytes(catalogue, new byte[] { 0x50, 0x4B, 0x05, 0x06, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
			LazarusEngine engine = (LazarusEngine)BackupEngineFactory.Instance.CreateBackupEngine(WelmeVio.BA.BackupEngines.BackupEngineType.LazarusEngine);
			LocalDriveForLazarus destination = engine.GetDestinations().OfType<LocalDriveForLazarus>().Single();
			destination.DestinationPath = Path.GetDirectoryName(m_backups);
			BackupSummary summary = BackupSummary.Empty;
			summary.CatalogueUId = Guid.NewGuid();
			summary.MachineName = "PC1";
			summary.BackupEngineType = BackupEngineType.Lazarus;
			summary.HasBareMetalBackup = bareMetal;
			summary.SetBackupDestination(destination);
			BackupSummary.SaveToCatalogue(summary, WelmeVio.Traverser.Path.FromString(catalogue), false);
			return summary.CatalogueUId.ToString("B");
		}

		private CommandResult Run(CommandLineOptions options)
		{
			using (EncryptionHelper encryption = new EncryptionHelper(null))
				return new InstantBooter(encryption, options, m_backups).Run(CancellationToken.None, null);
		}

		[Fact]
		public void ListingGivesTheBackupsWithTheirImagesApartFromThoseMissingOne()
		{
			string good = ImageBackup("7", "Images", new DateTime(2024, 1, 2, 3, 4, 5), true, true);
			string bad = ImageBackup("8", "Server", new DateTime(2024, 1, 3, 3, 4, 5), false, false);

			ListBackupsResult result = Assert.IsType<ListBackupsResult>(Run(new CommandLineOptions { ToList = true }));

			Assert.True(result.Success);
			ListBackupsItem item = Assert.Single(result.GoodBackups);
			Assert.Equal(good, item.CatalogueId);
			Assert.Equal("PC1-Images", item.MachineJobName);
			Assert.Equal(Path.Combine(m_backups, "PC1", "7"), item.JobFolder);
			Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), item.DateTime);
			Assert.True(item.IsBMR);
			Assert.StartsWith(Path.Combine(m_backups, "PC1", "7", "InstantBoot-Images-"), item.InstantBootDataFolderPrefix);
			Assert.Equal(bad, Assert.Single(result.BadBackups).CatalogueId);
			// The window's list shows its image for a feature the backup has (Success16) apart from
			// the one for a feature it lacks (s).
			Assert.NotEqual(VMInstantBootUI.Properties.Resource1.s.GetPixel(8, 8), VMInstantBootUI.Properties.Resource1.Success16.GetPixel(8, 8));

			// Only backups with a bare-metal image are listed where one is asked for.
			Assert.Equal(new[] { good }, ((ListBackupsResult)Run(new CommandLineOptions { ToList = true, BMROnly = true })).AllBackups.Select(b => b.CatalogueId));
		}

		[Fact]
		public void MakingTheDisksReachesTheImagingEngineAndLeavesNoFolderWhenItFails()
		{
			string id = ImageBackup("7", "Images", new DateTime(2024, 1, 2, 3, 4, 5), true, true);

			CommandResult result = Run(new CommandLineOptions { ToMakeBoot = true, ListId = id });

			Assert.False(result.Success);
			Assert.StartsWith("CreateBootableImages failed with error ", result.ErrorMsg);
			Assert.Empty(Directory.GetDirectories(Path.Combine(m_backups, "PC1", "7"), "InstantBoot-*"));
		}

		/// <summary>
		/// The window's Instant Boot button on a backup that has its boot folder and all five numbered
		/// ones already: the run fails, and the folders that were there before are all kept.
		/// </summary>
		[Fact]
		public void AFailedBootRunInTheWindowKeepsTheBootFoldersThatWereThere()
		{
			ImageBackup("7", "Images", new DateTime(2024, 1, 2, 3, 4, 5), true, true);
			string prefix = ((ListBackupsResult)Run(new CommandLineOptions { ToList = true })).GoodBackups.Single().InstantBootDataFolderPrefix;
			string[] folders = new[] { prefix }.Concat(Enumerable.Range(1, 5).Select(n => string.Format("{0} ({1})", prefix, n))).ToArray();
			foreach (string folder in folders)
				Directory.CreateDirectory(folder);

			using (EncryptionHelper encryption = new EncryptionHelper(null))
			using (MainForm window = new MainForm(encryption, m_backups))
			using (Timer watcher = new Timer { Interval = 100 })
			{
				// each message box is answered with its default button
				watcher.Tick += delegate
				{
					foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic) != null).ToArray())
						box.AcceptButton.PerformClick();
				};
				window.Shown += delegate
				{
					((Button)typeof(MainForm).GetField("btnInstantBoot", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window)).PerformClick();
					window.Close();
				};
				watcher.Start();
				Application.Run(window);
			}

			Assert.All(folders, folder => Assert.True(Directory.Exists(folder), folder));
		}

		[Theory]
		[InlineData(true, false, null, "Backup is not BMR. ID: {0}.")]
		[InlineData(false, true, "secret", "The backup is not encrypted and can't be mounted.")]
		public void ACommandRefusesABackupItDoesNotFit(bool makeBoot, bool mount, string password, string error)
		{
			string id = ImageBackup("8", "Server", new DateTime(2024, 1, 3, 3, 4, 5), false, true);

			CommandResult result = Run(new CommandLineOptions { ToMakeBoot = makeBoot, ToMount = mount, ListId = id, Password = password });

			Assert.False(result.Success);
			Assert.Equal(string.Format(error, id), result.ErrorMsg);
		}
	
		/// <summary>
		/// -M's mount of an encrypted job folder (MountEncrypted hands it to the encryption helper),
		/// in a process where nothing has opened an encrypted destination before.
		/// </summary>
		[Fact]
		public void MountingAnEncryptedJobFolderShowsItsFilesClearWithItsPasswordOnly()
		{
			string jobFolder = Path.Combine(m_backups, "PC1", "7");
			Directory.CreateDirectory(jobFolder);
			IBackupEncryptionManager manager = NinjectKernel.Instance.Get<IBackupEncryptionManager>();
			IEncryptionAesConfigurationProvider configuration = NinjectKernel.Instance.Get<IEncryptionAesConfigurationProvider>();
			configuration.EncryptionKind = EncryptionKind.EncryptedWithCBFS;
			ICBFSConnectHandler handler = manager.AcquireHandler(jobFolder, "secret", false, false, false);
			File.WriteAllText(Path.Combine(handler.VirtualDirectory, "C_1.vhdx"), "image");
			manager.ReleaseHandler(handler);
			configuration.EncryptionKind = EncryptionKind.ClearText;

			using (EncryptionHelper encryption = new EncryptionHelper(null))
				Assert.Throws<EncryptionAesInvalidPasswordException>(() => encryption.GetPath("wrong", jobFolder, jobFolder, false, true));
			using (EncryptionHelper encryption = new EncryptionHelper(null))
			{
				string mounted = encryption.GetPath("secret", jobFolder, jobFolder, false, true);
				Assert.Equal("image", File.ReadAllText(Path.Combine(mounted, "C_1.vhdx")));
			}
		}
	}
}
