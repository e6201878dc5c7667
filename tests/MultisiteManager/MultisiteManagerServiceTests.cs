using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using WelmeVio.BA.WebServices;
using WelmeVio.BA.WebServices.Api;
using WelmeVio.Preferences;
using WelmeVio.WebServices;
using Xunit;

namespace WelmeVio.Tests.MultisiteManager
{
	/// <summary>
	/// The multisite manager service in an AppDomain of its own, started and stopped as the
	/// service host does; its data in a folder of the test's.
	/// </summary>
	public class MultisiteManagerHost : MarshalByRefObject
	{
		private object service;
		private Type serviceType;

		/// <summary>
		/// Keeps the web service's ports in its settings (the internal one, on 127.0.0.1, and the
		/// public one), starts the service and waits for its web service; answers both ports.
		/// </summary>
		public int[] Start(string servicePath, string dataPath)
		{
			BasicPreferences.DiagnosticsPath = dataPath;
			RuntimeInfo.IsMultiSite = true;
			WebService settings = WebService.CreateInstance();
			settings.InternalHttpPort = LocalServerProcess.FreePort();
			settings.Port = LocalServerProcess.FreePort();
			settings.Save();

			Assembly program = Assembly.LoadFrom(servicePath);
			serviceType = program.GetType("PrineRexMultisiteManagerService.MultisiteManagerService");
			service = Activator.CreateInstance(serviceType);
			serviceType.GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { new string[0] });

			MethodInfo getWorker = program.GetType("PrineRexMultisiteManagerService.MultisiteManagerSettingsWorkerThread").GetMethod("GetInstance");
			for (int i = 0; i < 600; i++)
			{
				object worker = getWorker.Invoke(null, null);
				WebService webService = worker == null ? null : (WebService)worker.GetType().GetProperty("WebService").GetValue(worker);
				if (webService != null && webService.IsStarted())
				{
					webService.WaitForInitialisation();
					return new[] { webService.InternalHttpPort, webService.Port };
				}
				Thread.Sleep(100);
			}
			throw new TimeoutException("The multisite manager's web service did not start");
		}

		public void Stop()
		{
			serviceType.GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);
		}
	}

	/// <summary>
	/// The service running in its domain, its data in a folder of the test's.
	/// </summary>
	public class MultisiteManagerFixture : IDisposable
	{
		public readonly string DataPath = Path.Combine(Path.GetTempPath(), "welmevio-bamm-" + Guid.NewGuid().ToString("N"));
		readonly AppDomain domain;
		readonly MultisiteManagerHost host;
		public readonly int InternalPort, PublicPort;

		public MultisiteManagerFixture()
		{
			string servicePath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(MultisiteManagerFixture).Assembly.Location), "..", "..", "..", "..", "src", "PrineRexMultisiteManagerService", "bin", "Debug", "net48", "PrineRexMultisiteManagerService.exe"));
			domain = AppDomain.CreateDomain("MultisiteManager", null, AppDomain.CurrentDomain.SetupInformation);
			host = (MultisiteManagerHost)domain.CreateInstanceAndUnwrap(typeof(MultisiteManagerHost).Assembly.FullName, typeof(MultisiteManagerHost).FullName);
			int[] ports = host.Start(servicePath, DataPath);
			InternalPort = ports[0];
			PublicPort = ports[1];
		}

		public HttpResponseMessage Send(HttpMethod method, string path, string user, string json = null)
		{
			using (var client = new HttpClient())
			{
				var request = new HttpRequestMessage(method, string.Format("http://127.0.0.1:{0}{1}", InternalPort, path));
				request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				if (user != null)
				{
					request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + user)));
				}
				if (json != null)
				{
					request.Content = new StringContent(json, Encoding.UTF8, "application/json");
				}
				return client.SendAsync(request).Result;
			}
		}

		public void Dispose()
		{
			try
			{
				host.Stop();
			}
			finally
			{
				AppDomain.Unload(domain);
				if (Directory.Exists(DataPath))
					Directory.Delete(DataPath, true);
			}
		}
	}

	[Collection("Settings directory")]
	public class MultisiteManagerServiceTests : IClassFixture<MultisiteManagerFixture>
	{
		const string Superuser = "DEFAULT_CREDENTIAL_PLACEHOLDER";
		readonly MultisiteManagerFixture manager;

		public MultisiteManagerServiceTests(MultisiteManagerFixture manager)
		{
			this.manager = manager;
		}

		/// <summary>
		/// The service starts its web service (050's StandaloneWebService) on the internal port its
		/// setting names, on 127.0.0.1: the entry point is answered to anyone, the sites only to a
		/// logged-in account (the superuser the service makes from its first-start credentials).
		/// </summary>
		[Fact]
		public void ServiceServesTheMultisiteWebServicesOnItsInternalPort()
		{
			var index = manager.Send(HttpMethod.Get, "/index", null);
			Assert.Equal(HttpStatusCode.OK, index.StatusCode);
			Assert.Equal("/machines", (string)JObject.Parse(index.Content.ReadAsStringAsync().Result)["Index"]["MachinesLink"]["Uri"]);

			Assert.Equal(HttpStatusCode.Unauthorized, manager.Send(HttpMethod.Get, "/sites", null).StatusCode);

			var sites = manager.Send(HttpMethod.Get, "/sites", Superuser);
			Assert.Equal(HttpStatusCode.OK, sites.StatusCode);
			Assert.NotNull(JObject.Parse(sites.Content.ReadAsStringAsync().Result)["Sites"]);
		}

		/// <summary>
		/// A site's server (here a listener of the test's) as it joins the manager: its details and
		/// the tunnel's public key posted to /sites, then a tunnel to the manager's public port
		/// (TcpTunnelClient) that names the site and signs the manager's challenge. The manager then
		/// pings the site through the tunnel, which arrives at the site's own port. A tunnel whose
		/// key does not match the site's is refused, and one for a site the manager does not know
		/// is given up for good.
		/// </summary>
		[Fact]
		public void SiteJoinsTheManagerThroughItsTunnel()
		{
			string machineId = Guid.NewGuid().ToString();
			var tunnel = new TunnelInfo(new Tunnel { Hostname = "127.0.0.1", Port = manager.PublicPort });
			var site = new JObject
			{
				["SiteId"] = "S-" + machineId, ["SiteName"] = "Branch", ["MachineId"] = machineId, ["MachineName"] = "branch",
				["Hostname"] = "branch", ["Port"] = 8464, ["UserName"] = "branch", ["Password"] = "branch",
				["TunnelPublicKey"] = tunnel.RsaKey.ToXmlString(false),
			};
			Assert.Equal(HttpStatusCode.OK, manager.Send(HttpMethod.Post, "/sites", Superuser, site.ToString()).StatusCode);

			var sitePort = new HttpListener();
			int port = LocalServerProcess.FreePort();
			sitePort.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			sitePort.Start();
			var asked = sitePort.GetContextAsync();
			try
			{
				var options = new TcpTunnelClientOptions { KeepConnected = false };
				using (var client = new TcpTunnelClient(tunnel, port, new TunnelIdHeader(TunnelManager.BacaSiteIdHeaderName, "S-" + machineId), options))
				{
					Assert.True(asked.Wait(TimeSpan.FromSeconds(20)), "the manager did not ask the site through the tunnel");
					Assert.Equal("/machines/" + machineId + "/ping", asked.Result.Request.Url.AbsolutePath);
					asked.Result.Response.StatusCode = 404;
					asked.Result.Response.Close();
					Assert.True(client.IsAlive);
				}

				var otherKey = new TunnelInfo(new Tunnel { Hostname = "localhost", Port = manager.PublicPort });
				using (var client = new TcpTunnelClient(otherKey, port, new TunnelIdHeader(TunnelManager.BacaSiteIdHeaderName, "S-" + machineId), options))
				{
					Assert.True(WaitForEnd(client));
					Assert.False(client.DiedBecauseOfSiteNotFoundException);
				}

				options.KeepConnected = true;
				using (var client = new TcpTunnelClient(tunnel, port, new TunnelIdHeader(TunnelManager.BacaSiteIdHeaderName, "S-" + Guid.NewGuid()), options))
				{
					Assert.True(WaitForEnd(client));
					Assert.True(client.DiedBecauseOfSiteNotFoundException);
				}
			}
			finally
			{
				sitePort.Close();
			}
		}

		/// <summary>
		/// Job summaries of all machines (none here, as the manager keeps no job history): no
		/// next-page link, whether a page is asked for or not.
		/// </summary>
		[Fact]
		public void JobSummariesWithNoFurtherPageHaveNoNextPageLink()
		{
			foreach (string path in new[] { "/machines/all/jobsummaries", "/machines/all/jobsummaries/page/0" })
			{
				var summaries = manager.Send(HttpMethod.Get, path, Superuser);
				Assert.Equal(HttpStatusCode.OK, summaries.StatusCode);
				JObject body = JObject.Parse(summaries.Content.ReadAsStringAsync().Result);
				Assert.Equal(0, (int)body["Total"]);
				Assert.Null(body["NextPageLink"]);
			}
		}

		static bool WaitForEnd(TcpTunnelClient client)
		{
			for (int i = 0; i < 200 && client.IsAlive; i++)
				Thread.Sleep(100);
			return !client.IsAlive;
		}
	}

	[Collection("Settings directory")]
	public class MultisiteManagerMigrationTests
	{
		/// <summary>
		/// A first start on a new data folder takes the configuration and web services of the
		/// newest older version the machine holds (here v10's folder in the common application
		/// data).
		/// </summary>
		[Fact]
		public void FirstStartMigratesTheDataOfVersion10()
		{
			string previous = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PrineRex MultiSite Manager v10");
			Directory.CreateDirectory(Path.Combine(previous, "configuration"));
			Directory.CreateDirectory(Path.Combine(previous, "webservices"));
			File.WriteAllText(Path.Combine(previous, "configuration", "WelmeVio.Preferences.BasicPreferences.config"),
				"<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><WelmeVio.Preferences.BasicPreferences>"
				+ "<versionNumber>10.5.0.0</versionNumber><userName>siteadmin</userName></WelmeVio.Preferences.BasicPreferences></configuration>");
			File.WriteAllText(Path.Combine(previous, "webservices", "site.txt"), "v10 site");
			try
			{
				using (var manager = new MultisiteManagerFixture())
				{
					Assert.Contains("<userName>siteadmin</userName>", File.ReadAllText(Path.Combine(manager.DataPath, "configuration", "WelmeVio.Preferences.BasicPreferences.config")));
					Assert.Equal("v10 site", File.ReadAllText(Path.Combine(manager.DataPath, "webservices", "site.txt")));
				}
			}
			finally
			{
				Directory.Delete(previous, true);
			}
		}
	}
}
