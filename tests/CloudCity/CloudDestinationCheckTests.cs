using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.Cloud;
using WelmeVio.Config;
using WelmeVio.Tests.Cloud;
using Xunit;

namespace WelmeVio.Tests.CloudCity
{
	/// <summary>
	/// The cloud engine's S3-compatible destination, its endpoint the destination's URL setting
	/// pointed at moto's S3 server on 127.0.0.1, checked as a job checks its destination before
	/// the backup.
	/// </summary>
	internal static class CloudDestinations
	{
		public static AmazonS3CompatibleDestination S3Compatible(string url, string id, string key, string container)
		{
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsUploadSpeedLimitEnabled", false);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsDownloadSpeedLimitEnabled", false);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsUploadSpeedLimit_BytesPerSecond", 0);
			ConfigHelper.RegistryOnly.SetProperty("", "CloudSettingsDownloadSpeedLimit_BytesPerSecond", 0);
			var destination = new AmazonS3CompatibleDestination(null) { Id = id, ApiKey = key, URL = url };
			((ICloudDestinationBase)destination).ContainerName = container;
			destination.SetEncryptionPassword("container secret");
			return destination;
		}

		public static DestinationCheckSection Check(BackupDestination destination)
		{
			return destination.Actions.DestinationCheck(new DestinationCheckArgs(destination.CreateTestGenericMedium(), default(BackupMode)));
		}
	}

	[Collection("Settings directory")]
	public class CloudDestinationCheckTests : IClassFixture<MotoS3ServerOpen>
	{
		private readonly MotoS3Server m_s3;

		public CloudDestinationCheckTests(MotoS3ServerOpen s3)
		{
			m_s3 = s3;
		}

		[Fact]
		public async Task DestinationCheck_OfAnExistingBucketAtTheUrl_Passes()
		{
			// An S3-compatible service's bucket is made on the service; the destination only opens it.
			await new AmazonCloudFileProvider("AKIATESTKEY000000000", "test-secret", m_s3.Url, null, false).CreateContainerAsync("cc-check", CancellationToken.None);
			var destination = CloudDestinations.S3Compatible(m_s3.Url, "AKIATESTKEY000000000", "test-secret", "cc-check");

			var report = CloudDestinations.Check(destination);

			Assert.DoesNotContain(report.Conditions, c => c.Severity >= BackupConditionSeverity.Critical);
			Assert.Equal(BackupReportStatus.Success, report.Status);
			Assert.Contains("cc-check", report.ToPlainText().Split(new[] { "were unavailable" }, StringSplitOptions.None)[0]);
		}
	}

	[Collection("Settings directory")]
	public class CloudDestinationCredentialsTests : IClassFixture<MotoS3ServerCheckingCredentials>
	{
		private readonly MotoS3Server m_s3;

		public CloudDestinationCredentialsTests(MotoS3ServerCheckingCredentials s3)
		{
			m_s3 = s3;
		}

		/// <summary>
		/// A key the server doesn't know: the check fails at once with the credentials condition
		/// (the S3 error code read by the destination), not with a generic error.
		/// </summary>
		[Fact]
		public void DestinationCheck_WrongCredentials_ReportsInvalidCredentials()
		{
			var destination = CloudDestinations.S3Compatible(m_s3.Url, "AKIAUNKNOWNKEY000000", "not-the-secret", "cc-denied");

			var report = CloudDestinations.Check(destination);

			var condition = Assert.Single(report.Conditions);
			Assert.Equal(BackupConditionEnum.CLOUD_CITY_INVALID_CREDENTIALS, condition.Code);
			Assert.Equal(BackupConditionSeverity.UltraCritical, condition.Severity);
		}
	}
}
