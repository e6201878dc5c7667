using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.CloudCity;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.BA.CloudCity.Schemes;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.Cloud;
using WelmeVio.Config;
using WelmeVio.Tests.BA.Engines;
using WelmeVio.Tests.BA.Jobs;
using WelmeVio.Tests.Cloud;
using Xunit;

namespace WelmeVio.Tests.CloudCity
{
	/// <summary>
	/// The executor beside the service (as tests/Engines runs it), for a cloud job: the job's
	/// engine made by the engine factory for the cloud engine type, its destination the
	/// S3-compatible one with its URL setting pointed at moto's S3 server on 127.0.0.1.
	/// </summary>
	public class CloudExecutorProcess : ExecutorProcess
	{
		public string SaveCloudJobAndExecution(string source, string url, string container)
		{
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsUploadSpeedLimitEnabled", false);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsDownloadSpeedLimitEnabled", false);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsUploadSpeedLimit_BytesPerSecond", 0);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsDownloadSpeedLimit_BytesPerSecond", 0);
			BackupEngine engine = BackupEngineFactory.Instance.CreateBackupEngine(BackupEngineType.CloudCityEngine);
			BackupJob job = new BackupJob();
			job.Name = "Cloud " + Guid.NewGuid().ToString("N");
			job.BackupEngine = engine;
			job.OpenFileOptions = new OpenFileSettings { OFM = OpenFileManagerType.None };
			AmazonS3CompatibleDestination destination = engine.GetDestinations().OfType<AmazonS3CompatibleDestination>().First();
			destination.Id = "AKIATESTKEY000000000";
			destination.ApiKey = "test-secret";
			destination.URL = url;
			((ICloudDestinationBase)destination).ContainerName = container;
			destination.SetEncryptionPassword("container secret");
			CloudBasic scheme = destination.GetBackupSchemes().OfType<CloudBasic>().First();
			destination.BackupScheme = scheme;
			scheme.Schedule.BackupDays = new[] { true, true, true, true, true, true, true };
			scheme.Schedule.BackupTime = new TimeSpan(23, 59, 0);
			scheme.CreateDefaultSchedule();
			job.Destination = destination;
			job.Selections.GetSelection<FileSelections>().AddSelection(new FileSelection(new PathInfo(source), true, true));
			string key = FlexibleBADaemonProxy.Instance.Jobs.AddJob(job);

			job = FlexibleBADaemonProxy.Instance.Jobs.FetchJob(key);
			RunNowConfiguration runNow;
			if (!job.Destination.BackupScheme.RunNow(false, out runNow, true, false) || !FlexibleBADaemonProxy.Instance.Jobs.UpdateJob(job))
				throw new InvalidOperationException("Run now was refused for " + job.Name);
			BackupJobExecution execution = job.CreateExecution(runNow.RunNowTime);
			execution.CurrentStatus = BackupExecutionStatus.Pending;
			execution.SaveSettings();
			return execution.Key;
		}
	}

	[Collection("Settings directory")]
	public class CloudEngineRunTests : IClassFixture<MotoS3ServerOpen>, IDisposable
	{
		private readonly MotoS3Server m_s3;
		private readonly string root = Path.Combine(Path.GetTempPath(), "welmevio-cloudrun-" + Guid.NewGuid().ToString("N"));
		private readonly string source;

		public CloudEngineRunTests(MotoS3ServerOpen s3)
		{
			m_s3 = s3;
			source = Path.Combine(root, "documents");
			Directory.CreateDirectory(source);
			File.WriteAllText(Path.Combine(source, "notes.txt"), "notes to keep");
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		/// <summary>
		/// A cloud job run by the executor reaches the cloud engine, whose licence step (its first)
		/// finds no licence: the run ends with the cloud licence condition and the bucket stays
		/// empty.
		/// </summary>
		[Fact]
		public async Task ACloudBackupRunByTheExecutorStopsAtTheCloudEnginesLicenceCheck()
		{
			var provider = new AmazonCloudFileProvider("AKIATESTKEY000000000", "test-secret", m_s3.Url, null, false);
			await provider.CreateContainerAsync("cc-run", CancellationToken.None);
			using (BAServiceWithClient service = new BAServiceWithClient())
			{
				AppDomain domain = AppDomain.CreateDomain("BAExecutorWinApp", null, AppDomain.CurrentDomain.SetupInformation);
				try
				{
					var executor = (CloudExecutorProcess)domain.CreateInstanceAndUnwrap(typeof(CloudExecutorProcess).Assembly.FullName, typeof(CloudExecutorProcess).FullName);
					Directory.CreateDirectory(Path.Combine(root, "executor", "logs"));
					executor.Connect(Path.Combine(root, "executor"));

					string executionKey = executor.SaveCloudJobAndExecution(source, m_s3.Url, "cc-run");
					string[] result = executor.Run(executionKey);

					Assert.Equal("Completed", result[0]);
					Assert.Equal("Errors", result[1]);
					Assert.Contains("LICENSE_MISSING_CLOUD_ENGINE", result.Skip(3));
				}
				finally
				{
					AppDomain.Unload(domain);
				}
			}
			var properties = new System.Collections.Generic.List<CloudContainerProperties>();
			await CloudHelper.ListContainerPropertiesAsync(provider, CancellationToken.None, properties.Add);
			Assert.Equal(0, properties.Single(p => p.Name == "cc-run").Count);
		}
	}
}
