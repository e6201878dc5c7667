using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.CloudCity;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.Cloud;
using WelmeVio.CloudDirectories;
using WelmeVio.Config;
using WelmeVio.Tests.Cloud;
using Xunit;
using TPath = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests.CloudCity
{
	/// <summary>
	/// The cloud engine set up for a job as the executor sets it up, its steps run from behind
	/// the licence step (which stays in force and refuses here): the backup step of the engine.
	/// </summary>
	public class CloudCityEngineBehindLicence : CloudCityEngine
	{
		/// <summary>The user's cancel of the run, joined to the job's cancellation.</summary>
		public readonly CancellationTokenSource UserCancel = new CancellationTokenSource();

		protected override CancellationToken JobCancellationToken
		{
			get { return CancellationTokenSource.CreateLinkedTokenSource(base.JobCancellationToken, UserCancel.Token).Token; }
		}

		public bool RunBackupStep(ActivityCollection root)
		{
			return StepPerformBackupImpl(root, StepCommand.RunStep);
		}
	}

	[Collection("Settings directory")]
	public class CloudEngineBackupStepTests : IClassFixture<MotoS3ServerOpen>, IDisposable
	{
		private readonly MotoS3Server m_s3;
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "welmevio-ccstep-" + Guid.NewGuid().ToString("N"));

		public CloudEngineBackupStepTests(MotoS3ServerOpen s3)
		{
			m_s3 = s3;
			Directory.CreateDirectory(m_root);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsUploadSpeedLimit_BytesPerSecond", 0);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsDownloadSpeedLimit_BytesPerSecond", 0);
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		internal static CloudCityEngineBehindLicence SetUp(BackupDestination destination, string source, ActivityCollection root, string jobKey = null, int sequence = 1)
		{
			var engine = new CloudCityEngineBehindLicence { JobKey = jobKey ?? "ccjob" + Guid.NewGuid().ToString("N") };
			var selections = (FileProtectionSelectionsCollection)engine.CreateSelections();
			selections.FileSelections.AddSelection(new FileSelection(new PathInfo(source), true, true));
			var instance = RuntimeInstance.CreateTestInstance();
			instance.StartTime = DateTime.Now;
			engine.SetupEngine(instance, destination, destination.CreateTestGenericMedium(), selections,
				new OpenFileSettings { OFM = OpenFileManagerType.None }, engine.JobKey, "Cloud job", sequence);
			engine.CreateActivityTree(root, "root", "Cloud job");
			return engine;
		}

		/// <summary>
		/// The backup step uploads the selected folder into the container in chunks, with the
		/// run's catalogue; the job's next backup restores byte for byte.
		/// </summary>
		[Fact]
		public async Task TheBackupStep_UploadsTheFolderInChunks_AndItRestoresByteForByte()
		{
			var source = Directory.CreateDirectory(Path.Combine(m_root, "documents")).FullName;
			Directory.CreateDirectory(Path.Combine(source, "letters"));
			var big = new byte[3 * 1024 * 1024 + 333];
			new Random(7).NextBytes(big);
			File.WriteAllBytes(Path.Combine(source, "big.bin"), big);
			File.WriteAllText(Path.Combine(source, "letters", "a.txt"), "a letter");
			var provider = new AmazonCloudFileProvider("AKIATESTKEY000000000", "test-secret", m_s3.Url, null, false);
			await provider.CreateContainerAsync("cc-step", CancellationToken.None);
			var root = new ActivityCollection("root", "Cloud job");

			var engine = SetUp(CloudDestinations.S3Compatible(m_s3.Url, "AKIATESTKEY000000000", "test-secret", "cc-step"), source, root);
			Assert.True(engine.RunBackupStep(root));

			var report = engine.BackupReportSections.OfType<CloudCitySection>().Single();
			Assert.DoesNotContain(report.Conditions, c => c.Severity >= BackupConditionSeverity.Critical);
			Assert.True(engine.CataloguePath.HasValue);
			// The report's figures are the upload's totals.
			Assert.Equal(2, report.NumberOFFiles);
			Assert.Equal(big.Length + "a letter".Length, report.BytesChanged);
			// The volume's activity counted the files and their bytes.
			var volume = root.Cast<Activity>().OfType<ActivityProgressive>().Single(a => a.Key.StartsWith("CLOUDVOL:"));
			Assert.Equal(2, volume.MaxProgress);
			Assert.EndsWith(string.Format("{0} of {0} bytes", report.DataSize), volume.Detail.ToString());

			// The job's next run takes the first backup as its baseline: only the changed file is new.
			File.WriteAllText(Path.Combine(source, "letters", "a.txt"), "a letter, changed");
			var nextRoot = new ActivityCollection("root", "Cloud job");
			var next = SetUp(CloudDestinations.S3Compatible(m_s3.Url, "AKIATESTKEY000000000", "test-secret", "cc-step"), source, nextRoot, engine.JobKey, 2);
			Assert.True(next.RunBackupStep(nextRoot));
			var nextReport = next.BackupReportSections.OfType<CloudCitySection>().Single();
			Assert.Equal(2, nextReport.NumberOFFiles);
			Assert.Equal("a letter, changed".Length, nextReport.BytesChanged);

			// The backup as a restore reads it: the destination's container opened afresh, with the
			// destination's immutability settings.
			var factory = new CloudBackupManagerFactory();
			var target = Directory.CreateDirectory(Path.Combine(m_root, "restored")).FullName;
			var destination = CloudDestinations.S3Compatible(m_s3.Url, "AKIATESTKEY000000000", "test-secret", "cc-step");
			var opened = await ((ICloudDestinationBase)destination).GetExistingContainerAsync(true, CancellationToken.None);
			using (var manager = (await factory.CreateBackupManager(opened, "container secret", new Options(OptionsContext.Restore, false, false), null, false, CancellationToken.None, new CloudSettings(), destination)).FromMaybe(null))
			{
				Assert.NotNull(manager);
				Assert.True((await manager.ListChunkObjectNames(CancellationToken.None)).Count() > 2);
				var backup = (await manager.ListBackups(CancellationToken.None)).OrderBy(b => b.StartTime).Last();
				await manager.RestoreFullBackup(backup, TPath.FromString(target), CancellationToken.None);
			}
			var restored = Directory.GetFiles(target, "*", SearchOption.AllDirectories);
			Assert.Equal(big, File.ReadAllBytes(restored.Single(f => f.EndsWith("big.bin"))));
			Assert.Equal("a letter, changed", File.ReadAllText(restored.Single(f => f.EndsWith("a.txt"))));
		}
		/// <summary>
		/// The user cancels as the metadata files go up: the metadata step ends as cancelled and
		/// the run reports no cloud error for it.
		/// </summary>
		[Fact]
		public async Task TheBackupStep_CancelledDuringTheMetadataUpload_ReportsNoCloudError()
		{
			var source = Directory.CreateDirectory(Path.Combine(m_root, "documents")).FullName;
			File.WriteAllText(Path.Combine(source, "a.txt"), "a file");
			await new AmazonCloudFileProvider("AKIATESTKEY000000000", "test-secret", m_s3.Url, null, false).CreateContainerAsync("cc-cancel", CancellationToken.None);
			var root = new ActivityCollection("root", "Cloud job");
			var engine = SetUp(CloudDestinations.S3Compatible(m_s3.Url, "AKIATESTKEY000000000", "test-secret", "cc-cancel"), source, root);
			var metadata = root["BackupMetadata"];
			metadata.ActivityStatusChanged += delegate { if (metadata.Status == ActivityStatus.Executing) engine.UserCancel.Cancel(); };

			engine.RunBackupStep(root);

			var report = engine.BackupReportSections.OfType<CloudCitySection>().Single();
			Assert.DoesNotContain(report.Conditions, c => c.Severity >= BackupConditionSeverity.Critical);
			Assert.Equal(ActivityStatus.Cancelled, metadata.Status);
		}

		/// <summary>
		/// A container that holds another job's backup is not reused: the second job's run ends
		/// with the reuse condition before it uploads, and the container keeps the one backup.
		/// </summary>
		[Fact]
		public async Task TheBackupStep_OfAnotherJob_RefusesAContainerThatHoldsAJobsBackup()
		{
			var source = Directory.CreateDirectory(Path.Combine(m_root, "documents")).FullName;
			File.WriteAllText(Path.Combine(source, "a.txt"), "a file");
			var provider = new AmazonCloudFileProvider("AKIATESTKEY000000000", "test-secret", m_s3.Url, null, false);
			await provider.CreateContainerAsync("cc-reuse", CancellationToken.None);
			var firstRoot = new ActivityCollection("root", "Cloud job");
			var first = SetUp(CloudDestinations.S3Compatible(m_s3.Url, "AKIATESTKEY000000000", "test-secret", "cc-reuse"), source, firstRoot);
			Assert.True(first.RunBackupStep(firstRoot));

			var secondRoot = new ActivityCollection("root", "Cloud job");
			var second = SetUp(CloudDestinations.S3Compatible(m_s3.Url, "AKIATESTKEY000000000", "test-secret", "cc-reuse"), source, secondRoot);
			second.RunBackupStep(secondRoot);

			var report = second.BackupReportSections.OfType<CloudCitySection>().Single();
			var condition = Assert.Single(report.Conditions, c => c.Severity >= BackupConditionSeverity.Critical);
			Assert.Equal(BackupConditionEnum.CLOUD_CITY_CAN_NOT_REUSE_CONTAINER, condition.Code);
			Assert.False(second.CataloguePath.HasValue);
			var destination = CloudDestinations.S3Compatible(m_s3.Url, "AKIATESTKEY000000000", "test-secret", "cc-reuse");
			var opened = await ((ICloudDestinationBase)destination).GetExistingContainerAsync(true, CancellationToken.None);
			using (var manager = (await new CloudBackupManagerFactory().CreateBackupManager(opened, "container secret", new Options(OptionsContext.Restore, false, false), null, false, CancellationToken.None, new CloudSettings(), destination)).FromMaybe(null))
			{
				Assert.Single(await manager.ListBackups(CancellationToken.None));
			}
		}
	}

	[Collection("Settings directory")]
	public class CloudEngineBackupStepCredentialsTests : IClassFixture<MotoS3ServerCheckingCredentials>
	{
		private readonly MotoS3Server m_s3;

		public CloudEngineBackupStepCredentialsTests(MotoS3ServerCheckingCredentials s3)
		{
			m_s3 = s3;
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsUploadSpeedLimit_BytesPerSecond", 0);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsDownloadSpeedLimit_BytesPerSecond", 0);
		}

		/// <summary>
		/// Keys the server doesn't know: the container can't be had, the run ends before any
		/// upload with the credentials condition the destination reads from the S3 error, and the
		/// prepare activity fails.
		/// </summary>
		[Fact]
		public void TheBackupStep_WithWrongCredentials_EndsWithTheInvalidCredentialsCondition()
		{
			var root = new ActivityCollection("root", "Cloud job");
			var destination = CloudDestinations.S3Compatible(m_s3.Url, "AKIAUNKNOWNKEY000000", "not-the-secret", "cc-denied");
			var engine = CloudEngineBackupStepTests.SetUp(destination, Path.GetTempPath(), root);

			engine.RunBackupStep(root);

			var report = engine.BackupReportSections.OfType<CloudCitySection>().Single();
			var condition = Assert.Single(report.Conditions, c => c.Severity >= BackupConditionSeverity.Critical);
			Assert.Equal(BackupConditionEnum.CLOUD_CITY_INVALID_CREDENTIALS, condition.Code);
			Assert.Equal(BackupConditionSeverity.UltraCritical, condition.Severity);
			Assert.Equal(ActivityStatus.Error, root["PrepareDest"].Status);
			Assert.False(engine.CataloguePath.HasValue);
		}
	}
}
