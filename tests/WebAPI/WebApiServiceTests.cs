using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WelmeVio.Tests.WebAPI
{
	/// <summary>
	/// The jobs, validation and notifications of the Web API the service starts.
	/// </summary>
	[Collection("Settings directory")]
	public class WebApiServiceTests : WebApiServiceTestBase
	{
		/// <summary>
		/// An account the machine's administrator lists in Accounts.txt beside the service signs in
		/// and gets the jobs.
		/// </summary>
		[Fact]
		public void AnAdministratorListedBesideTheServiceGetsTheJobs()
		{
			string accounts = Path.Combine(Path.GetDirectoryName(typeof(System.DirectoryServices.AccountManagement.AccountDirectory).Assembly.Location), "Accounts.txt");
			File.WriteAllText(accounts, "LISTED\\admin:listed secret:Administrators\n");
			try
			{
				using (var jobs = Send(HttpMethod.Get, "/api/v1/BackupJob", "LISTED\\admin", "listed secret"))
				{
					Assert.Equal(HttpStatusCode.OK, jobs.StatusCode);
					Assert.IsType<JArray>(JToken.Parse(Body(jobs)));
				}
			}
			finally
			{
				File.Delete(accounts);
			}
		}

		/// <summary>
		/// The jobs' activities and a job's status over HTTP: only an account in the local
		/// Administrators group gets answers; the job the console added is known to the Web API.
		/// </summary>
		[Fact]
		public void AnAdministratorGetsTheJobsAnswersOthersAreRefused()
		{
			host.AddAccount("TESTDOMAIN", "operator", "op secret", true);
			host.AddAccount("TESTDOMAIN", "guest", "guest secret", false);
			string key = client.AddDailyJob("Nightly", new TimeSpan(22, 0, 0), false);

			using (var anonymous = Send(HttpMethod.Get, "/api/v1/BackupActivity"))
			{
				Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
				Assert.Contains("Negotiate", anonymous.Headers.WwwAuthenticate.Select(h => h.Scheme));
			}
			using (var wrongPassword = Send(HttpMethod.Get, "/api/v1/BackupActivity", "TESTDOMAIN\\operator", "guess"))
				Assert.Equal(HttpStatusCode.Unauthorized, wrongPassword.StatusCode);
			using (var notAdministrator = Send(HttpMethod.Get, "/api/v1/BackupActivity", "TESTDOMAIN\\guest", "guest secret"))
				Assert.Equal(HttpStatusCode.Forbidden, notAdministrator.StatusCode);

			using (var activities = Send(HttpMethod.Get, "/api/v1/BackupActivity", "TESTDOMAIN\\operator", "op secret"))
			{
				Assert.Equal(HttpStatusCode.OK, activities.StatusCode);
				Assert.IsType<JArray>(JToken.Parse(Body(activities)));
			}
			using (var jobs = Send(HttpMethod.Get, "/api/v1/BackupJob", "TESTDOMAIN\\operator", "op secret"))
			{
				// The jobs list holds the job the console added, with its destination.
				Assert.True(jobs.StatusCode == HttpStatusCode.OK, Body(jobs));
				JObject job = (JObject)JArray.Parse(Body(jobs)).Single(j => (string)j["Id"] == key);
				Assert.Equal("Nightly", (string)job["Name"]);
				Assert.NotNull(job["BackupDestination"]["DestinationType"]);
			}
			using (var unknownJob = Send(HttpMethod.Get, "/api/v1/BackupActivity/MostRecentTopLevelForJob/nosuchjob", "TESTDOMAIN\\operator", "op secret"))
			{
				Assert.Equal(HttpStatusCode.NotFound, unknownJob.StatusCode);
				Assert.Contains("Job nosuchjob not found", Body(unknownJob));
			}
			using (var knownJob = Send(HttpMethod.Get, "/api/v1/BackupActivity/MostRecentTopLevelForJob/" + key, "TESTDOMAIN\\operator", "op secret"))
			{
				// The job is found; it has run nothing yet.
				Assert.Equal(HttpStatusCode.NotFound, knownJob.StatusCode);
				Assert.Contains("No recent activitiy", Body(knownJob));
			}

			// Run now from the console: the job shows running, then, once the service has given the
			// run up (no executor beside the test), no longer; the run's activity links its report,
			// which the Web API serves from the data folder.
			string executionKey;
			client.RunNow(key, out executionKey);
			Assert.Equal("Running", JobStatus(key));
			DateTime until = DateTime.Now.AddSeconds(90);
			while (JobStatus(key) == "Running" && DateTime.Now < until)
				Thread.Sleep(500);
			Assert.NotEqual("Running", JobStatus(key));
			string reportUri;
			using (var activities = Send(HttpMethod.Get, "/api/v1/BackupActivity", "TESTDOMAIN\\operator", "op secret"))
				reportUri = (string)JArray.Parse(Body(activities)).Single(a => (string)a["Key"] == executionKey)["ReportUri"];
			Assert.Equal(Url("/api/v1/BackupActivity/Report/" + executionKey), reportUri);
			using (var report = Send(HttpMethod.Get, new Uri(reportUri).AbsolutePath, "TESTDOMAIN\\operator", "op secret"))
			{
				Assert.True(report.StatusCode == HttpStatusCode.OK, Body(report));
				Assert.Contains("Backup job: Nightly", Body(report));
			}
		}

		private string JobStatus(string key)
		{
			using (var job = Send(HttpMethod.Get, "/api/v1/BackupJob/" + key, "TESTDOMAIN\\operator", "op secret"))
				return (string)JObject.Parse(Body(job))["Status"];
		}

		/// <summary>A model the validator judges bad, posted as the console posts it.</summary>
		[Fact]
		public void ABadModelPostedForValidationIsJudgedInvalid()
		{
			host.AddAccount("TESTDOMAIN", "operator", "op secret", true);
			string request = "{\"Model\":{\"SmsNumber\":\"call me\"},\"ValidatorsRequired\":[\"PhoneNumberValidator\"]}";
			using (var response = Send(HttpMethod.Post, "/api/v1/Validation", "TESTDOMAIN\\operator", "op secret", request))
			{
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				JObject result = (JObject)JArray.Parse(Body(response)).Single();
				Assert.False((bool)result["IsValid"]);
				Assert.Equal("SMS Number must be a mobile phone number, in digits, with an optional leading +.", (string)result["Message"]);
			}
		}

		/// <summary>
		/// The CryptoSafeGuard job status the console sets, and a job the console adds, reach a
		/// subscriber of the notifications connection.
		/// </summary>
		[Fact]
		public void AJobStatusChangeAndANewJobReachTheNotificationsSubscriber()
		{
			host.AddAccount("TESTDOMAIN", "operator", "op secret", true);
			var received = new List<string>();
			var statusChanged = new ManualResetEventSlim();
			var jobCreated = new ManualResetEventSlim();
			// The status is kept in the machine's registry: put back to its default first, so that Blocked is a change.
			using (var reset = Send(HttpMethod.Put, "/api/v1/CryptoSafeGuard/JobStatus", "TESTDOMAIN\\operator", "op secret", "{\"JobStatus\":\"NoIssue\"}"))
				Assert.True(reset.StatusCode == HttpStatusCode.OK, Body(reset));
			using (var connection = new Connection(Url("/api/v1/rt/Notifications")))
			{
				connection.Received += message =>
				{
					lock (received)
						received.Add(message);
					if (message.Contains("CryptoSafeGuardJobStatusChanged"))
						statusChanged.Set();
					if (message.Contains("\"JobCreated\""))
						jobCreated.Set();
				};
				Assert.True(connection.Start(new LongPollingTransport()).Wait(TimeSpan.FromSeconds(30)));
				Assert.Equal(ConnectionState.Connected, connection.State);

				using (var response = Send(HttpMethod.Put, "/api/v1/CryptoSafeGuard/JobStatus", "TESTDOMAIN\\operator", "op secret", "{\"JobStatus\":\"Blocked\"}"))
					Assert.True(response.StatusCode == HttpStatusCode.OK, Body(response));

				Assert.True(statusChanged.Wait(TimeSpan.FromSeconds(30)), string.Join("\n", received));
				JObject notification;
				lock (received)
					notification = JObject.Parse(received.First(m => m.Contains("CryptoSafeGuardJobStatusChanged")));
				Assert.Equal("CryptoSafeGuardNotificationsSource", (string)notification["Source"]);
				Assert.Equal(WelmeVio.Config.CryptoSafeGuardJobStatus.Blocked, notification["Payload"]["JobStatus"].ToObject<WelmeVio.Config.CryptoSafeGuardJobStatus>());
				// The run status (no scan has run) is answered too, and the settings (their controller
				// takes the service's preferences from the kernel) keep the SMS number put.
				using (var runStatus = Send(HttpMethod.Get, "/api/v1/CryptoSafeGuard/RunStatus", "TESTDOMAIN\\operator", "op secret"))
					Assert.Equal("NotScanning", (string)JObject.Parse(Body(runStatus))["RunStatus"]);
				using (var put = Send(HttpMethod.Put, "/api/v1/CryptoSafeGuard/Settings", "TESTDOMAIN\\operator", "op secret", "{\"CryptoSafeGuardEnabled\":true,\"ShieldEnabled\":false,\"SmsNumber\":\"+441234567890\",\"SmsOptionalText\":\"Office\"}"))
					Assert.True(put.StatusCode == HttpStatusCode.OK, Body(put));
				using (var settings = Send(HttpMethod.Get, "/api/v1/CryptoSafeGuard/Settings", "TESTDOMAIN\\operator", "op secret"))
					Assert.Equal("+441234567890", (string)JObject.Parse(Body(settings))["SmsNumber"]);
				// The test SMS goes to the SMS service, which can't be reached from here.
				using (var sms = Send(HttpMethod.Post, "/api/v1/CryptoSafeGuard/Sms/Test", "TESTDOMAIN\\operator", "op secret", "{\"PhoneNumber\":\"+441234567890\",\"OptionalText\":\"Office\"}"))
					Assert.Contains("The SMS service can't be reached: the message to +441234567890", Body(sms));

				// A job the console adds reaches the subscriber as a created job.
				string key = client.AddDailyJob("Nightly", new TimeSpan(22, 0, 0), false);
				Assert.True(jobCreated.Wait(TimeSpan.FromSeconds(30)), string.Join("\n", received));
				lock (received)
					notification = JObject.Parse(received.First(m => m.Contains("\"JobCreated\"")));
				Assert.Equal("JobNotificationsSource", (string)notification["Source"]);
				Assert.Equal(key, (string)notification["Payload"].Single()["Id"]);
			}
		}
	}
}
