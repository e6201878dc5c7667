using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WelmeVio.Tests.WebAPI
{
	/// <summary>
	/// The licensing routes (this build offers no subscription licensing, and the licence portal
	/// stand-in refuses every request) and the CryptoSafeGuard infection routes, read from the
	/// result files the detector writes for the jobs.
	/// </summary>
	[Collection("Settings directory")]
	public class WebApiLicensingAndInfectionTests : WebApiServiceTestBase
	{
		private const string User = "TESTDOMAIN\\operator";
		private const string Password = "op secret";

		public WebApiLicensingAndInfectionTests()
		{
			host.AddAccount("TESTDOMAIN", "operator", Password, true);
		}

		private HttpResponseMessage Send(HttpMethod method, string path, string json = null)
		{
			return Send(method, path, User, Password, json);
		}

		private JObject GetObject(string path)
		{
			using (var response = Send(HttpMethod.Get, path))
			{
				Assert.True(response.StatusCode == HttpStatusCode.OK, Body(response));
				return JObject.Parse(Body(response));
			}
		}

		/// <summary>
		/// A folder holding one file that reads as encrypted (or none), scanned as a job's scan runs
		/// in the service: the result goes to the job's result file in the service's data
		/// (RansomwareDetectorOptionsFactory names it "jobId.sequenceNumber.xml" in the results
		/// directory).
		/// </summary>
		private string ScanForJob(string jobKey, int sequenceNumber, string folder, bool encrypted)
		{
			Directory.CreateDirectory(folder);
			string file;
			if (encrypted)
			{
				file = Path.Combine(folder, "photo.jpg.locked");
				var bytes = new byte[64 * 1024];
				new Random(29).NextBytes(bytes);
				File.WriteAllBytes(file, bytes);
			}
			else
			{
				file = Path.Combine(folder, "minutes.txt");
				File.WriteAllText(file, string.Concat(Enumerable.Repeat("The backup ran last night and every file was copied. ", 300)), Encoding.ASCII);
			}
			host.Scan(Path.Combine(dataPath, "program"), folder, Path.Combine(dataPath, "CryptoSafeGuardResults", jobKey + "." + sequenceNumber + ".xml"));
			return file;
		}

		/// <summary>
		/// Registering this machine with the licence portal: the build has the portal turned off
		/// (the general licence information, read locally, says so), and the request is refused
		/// before it reaches the portal.
		/// </summary>
		[Fact]
		public void ARegistrationIsRefusedAsTheBuildHasNoSubscriptionLicensing()
		{
			Assert.False((bool)GetObject("/api/v1/licensing/generalinfo")["IsMOPEnabled"]);

			using (var response = Send(HttpMethod.Post, "/api/v1/licensing/register", "{\"ClientId\":12,\"SiteId\":3}"))
			{
				Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
				JObject result = JObject.Parse(Body(response));
				Assert.Equal("Error", (string)result["OperationResultType"]);
				Assert.Equal("MOP not supported", (string)result["Message"]);
			}
		}

		/// <summary>A registration without its client and site is refused before anything else.</summary>
		[Fact]
		public void ARegistrationWithoutParametersIsABadRequest()
		{
			using (var response = Send(HttpMethod.Post, "/api/v1/licensing/register"))
			{
				Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
				Assert.Contains("parameters' is null", (string)JObject.Parse(Body(response))["Message"]);
			}
		}

		/// <summary>
		/// Signing in to the portal's account is asked whether or not the build offers the portal:
		/// the portal refuses it, and no client comes back.
		/// </summary>
		[Fact]
		public void AnAuthorizationReachesThePortalWhichGivesNoClients()
		{
			using (var response = Send(HttpMethod.Post, "/api/v1/licensing/authorize", "{\"User\":\"owner@example.com\",\"Pass\":\"secret\"}"))
			{
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.Equal(JTokenType.Null, JObject.Parse(Body(response))["Clients"].Type);
			}
			// The licence information the portal gives: its refusal, by the response's names.
			JObject info = GetObject("/api/v1/licensing/info");
			Assert.False((bool)info["Success"]);
			Assert.Contains("refused", (string)info["Message"]);
		}

		/// <summary>
		/// A job's scan found an encrypted file: the summary counts it with the scan's rating, and
		/// the infected files list it.
		/// </summary>
		[Fact]
		public void TheInfectionSummaryCountsTheSuspiciousFileOfAJobsResult()
		{
			string key = client.AddDailyJob("Nightly", new TimeSpan(22, 0, 0), false);
			string encrypted = ScanForJob(key, 1, Path.Combine(dataPath, "documents"), true);

			JObject summary = GetObject("/api/v1/CryptoSafeGuard/Infection/Summary");
			Assert.Equal("ConfirmedThreat", (string)summary["ThreatRating"]);
			Assert.Equal(1, (int)summary["NumberOfSuspiciousFiles"]);

			JObject files = GetObject("/api/v1/CryptoSafeGuard/Infection/Files");
			Assert.Equal(encrypted, (string)files["Files"].Single()["Key"]);
			Assert.Equal(1, (int)files["Detail"]["TotalInfectedFiles"]);
		}

		/// <summary>
		/// The suspicious files whitelisted leave nothing to report: the summary asked with the
		/// whitelist applied says no threat, without it the file still counts.
		/// </summary>
		[Fact]
		public void WithItsFolderWhitelistedTheSummaryReportsNoThreat()
		{
			string key = client.AddDailyJob("Nightly", new TimeSpan(22, 0, 0), false);
			string folder = Path.Combine(dataPath, "documents");
			ScanForJob(key, 1, folder, true);

			using (var response = Send(HttpMethod.Post, "/api/v1/CryptoSafeGuard/Whitelist/Directory/Entries", new JArray(folder).ToString()))
				Assert.True(response.StatusCode == HttpStatusCode.OK, Body(response));

			JObject whitelisted = GetObject("/api/v1/CryptoSafeGuard/Infection/Summary?applyWhitelist=true");
			Assert.Equal("NoThreat", (string)whitelisted["ThreatRating"]);
			Assert.Equal(0, (int)whitelisted["NumberOfSuspiciousFiles"]);
			Assert.Empty(GetObject("/api/v1/CryptoSafeGuard/Infection/Files?applyWhitelist=true")["Files"]);
			Assert.Equal(1, (int)GetObject("/api/v1/CryptoSafeGuard/Infection/Summary")["NumberOfSuspiciousFiles"]);
		}

		/// <summary>
		/// Only each job's latest result counts, and only for a job the service holds: an earlier
		/// infected scan of a job whose latest scan is clean, and the result of a job that is gone,
		/// report nothing.
		/// </summary>
		[Fact]
		public void OnlyTheLatestResultOfAnExistingJobCounts()
		{
			string key = client.AddDailyJob("Nightly", new TimeSpan(22, 0, 0), false);
			ScanForJob(key, 1, Path.Combine(dataPath, "before"), true);
			ScanForJob(key, 2, Path.Combine(dataPath, "after"), false);
			ScanForJob((int.Parse(key) + 100).ToString(), 1, Path.Combine(dataPath, "gone"), true);

			JObject summary = GetObject("/api/v1/CryptoSafeGuard/Infection/Summary");
			Assert.Equal("NoThreat", (string)summary["ThreatRating"]);
			Assert.Equal(0, (int)summary["NumberOfSuspiciousFiles"]);
		}
	}
}
