using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Newtonsoft.Json.Linq;
using WelmeVio.Config;
using WelmeVio.Tests.BA.Jobs;
using Xunit;

namespace WelmeVio.Tests.WebAPI
{
	/// <summary>
	/// The service's domain: the service starts the Web API with its BA daemon; the sign-in
	/// stand-in of that domain learns the accounts a test adds.
	/// </summary>
	public class WebApiServiceHost : BAServiceHost
	{
		public void AddAccount(string domain, string name, string password, bool administrator)
		{
			AccountDirectory.AddUser(domain, name, password, administrator);
		}
	}

	/// <summary>
	/// The service with its Web API on a free port (the WebApiPort setting) of localhost, a console
	/// beside it over IPC, and HTTP requests as the browser console sends them.
	/// </summary>
	[Collection("Settings directory")]
	public partial class WebApiServiceTests : IDisposable
	{
		private readonly string dataPath = Path.Combine(Path.GetTempPath(), "welmevio-webapi-" + Guid.NewGuid().ToString("N"));
		private readonly int port = LocalServerProcess.FreePort();
		private readonly WebApiServiceHost host;
		private readonly AppDomain clientDomain;
		private readonly BAServiceClient client;
		private readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

		private static T CreateIn<T>(AppDomain domain)
		{
			return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
		}

		public WebApiServiceTests()
		{
			// The Web API traces to %Temp%, which Windows always sets.
			if (Environment.GetEnvironmentVariable("Temp") == null)
				Environment.SetEnvironmentVariable("Temp", Path.GetTempPath());
			ConfigHelper.RegistryOnly.SetProperty("", "WebApiPort", port);
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(WelmeVio.Preferences.BasicPreferences.BaseKey))
				key.Flush();
			host = CreateIn<WebApiServiceHost>(AppDomain.CreateDomain("PrineRexService", null, AppDomain.CurrentDomain.SetupInformation));
			clientDomain = AppDomain.CreateDomain("Console", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				host.UseDataPath(dataPath);
				host.Start();
				Assert.True(host.WaitForBADaemon(30));
				client = CreateIn<BAServiceClient>(clientDomain);
				client.Connect();
				WaitForWebApi();
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public void Dispose()
		{
			host.Kill();
			AppDomain.Unload(clientDomain);
			ConfigHelper.RegistryOnly.DeleteProperty("", "WebApiPort");
			http.Dispose();
			try
			{
				Directory.Delete(dataPath, true);
			}
			catch (IOException)
			{
			}
		}

		private string Url(string path)
		{
			// The service listens on the machine's name and on localhost (127.0.0.1 here).
			return "http://localhost:" + port + path;
		}

		/// <summary>The Web API starts on a task of its own: its listener answers once it is up.</summary>
		private void WaitForWebApi()
		{
			DateTime until = DateTime.Now.AddSeconds(60);
			while (true)
			{
				try
				{
					using (http.GetAsync(Url("/api/v1/BackupActivity")).Result)
						return;
				}
				catch (AggregateException) when (DateTime.Now < until)
				{
					Thread.Sleep(200);
				}
			}
		}

		private HttpResponseMessage Send(HttpMethod method, string path, string user = null, string password = null, string json = null)
		{
			var request = new HttpRequestMessage(method, Url(path));
			if (user != null)
				request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
			if (json != null)
				request.Content = new StringContent(json, Encoding.UTF8, "application/json");
			return http.SendAsync(request).Result;
		}

		private static string Body(HttpResponseMessage response)
		{
			return response.Content.ReadAsStringAsync().Result;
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
