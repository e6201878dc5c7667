using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using WelmeVio.Config;
using WelmeVio.Ransomware.Detectors;
using WelmeVio.Tests.BA.Jobs;
using WelmeVio.Tests.Ransomware;
using Xunit;

namespace WelmeVio.Tests.WebAPI
{
	/// <summary>
	/// The service's domain: the service starts the Web API with its BA daemon; the sign-in
	/// stand-in of that domain learns the accounts a test adds.
	/// </summary>
	public class WebApiServiceHost : BAServiceHost
	{
		private IRansomwareDetector detector;

		/// <summary>
		/// Sets the WebApiPort setting in this domain. Mono's registry keeps each domain's copy of a
		/// key and writes it back whole, so a service domain left by an earlier test could put its
		/// own port back before this one read it.
		/// </summary>
		public void UseWebApiPort(int port)
		{
			ConfigHelper.RegistryOnly.SetProperty("", "WebApiPort", port);
		}

		public void AddAccount(string domain, string name, string password, bool administrator)
		{
			AccountDirectory.AddUser(domain, name, password, administrator);
		}

		/// <summary>
		/// Scans the folder with the CryptoDetector of the service's kernel, its rule and whitelist
		/// files (signed) in programFolder, and writes the result to resultFile.
		/// </summary>
		public void Scan(string programFolder, string folder, string resultFile)
		{
			if (detector == null)
				detector = SignedDetectorProgram.Install(programFolder);
			detector.DetectRansomware(new RansomwareDetectorOptions("Default", new List<string> { folder }, false, null, null, null, resultFile));
		}
	}

	/// <summary>
	/// The service with its Web API on a free port (the WebApiPort setting) of localhost, a console
	/// beside it over IPC, and HTTP requests as the browser console sends them.
	/// </summary>
	public abstract class WebApiServiceTestBase : IDisposable
	{
		protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "welmevio-webapi-" + Guid.NewGuid().ToString("N"));
		private readonly int port = LocalServerProcess.FreePort();
		protected readonly WebApiServiceHost host;
		private readonly AppDomain clientDomain;
		protected readonly BAServiceClient client;
		private readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

		private static T CreateIn<T>(AppDomain domain)
		{
			return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
		}

		protected WebApiServiceTestBase()
		{
			// The Web API traces to %Temp%, which Windows always sets.
			if (Environment.GetEnvironmentVariable("Temp") == null)
				Environment.SetEnvironmentVariable("Temp", Path.GetTempPath());
			host = CreateIn<WebApiServiceHost>(AppDomain.CreateDomain("PrineRexService", null, AppDomain.CurrentDomain.SetupInformation));
			clientDomain = AppDomain.CreateDomain("Console", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				host.UseWebApiPort(port);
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

		protected string Url(string path)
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

		protected HttpResponseMessage Send(HttpMethod method, string path, string user = null, string password = null, string json = null)
		{
			var request = new HttpRequestMessage(method, Url(path));
			if (user != null)
				request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
			if (json != null)
				request.Content = new StringContent(json, Encoding.UTF8, "application/json");
			return http.SendAsync(request).Result;
		}

		protected static string Body(HttpResponseMessage response)
		{
			return response.Content.ReadAsStringAsync().Result;
		}
	}
}
