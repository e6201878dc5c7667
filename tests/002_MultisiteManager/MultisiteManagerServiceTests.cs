using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using WelmeVio.BA.WebServices;
using WelmeVio.Preferences;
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
		/// public one), starts the service and waits for its web service; answers the internal port.
		/// </summary>
		public int Start(string servicePath, string dataPath)
		{
			BasicPreferences.DiagnosticsPath = dataPath;
			RuntimeInfo.IsMultiSite = true;
			WebService settings = WebService.CreateInstance();
			settings.InternalHttpPort = FreePort();
			settings.Port = FreePort();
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
					return webService.InternalHttpPort;
				}
				Thread.Sleep(100);
			}
			throw new TimeoutException("The multisite manager's web service did not start");
		}

		public void Stop()
		{
			serviceType.GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);
		}

		private static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}
	}

	[Collection("Settings directory")]
	public class MultisiteManagerServiceTests
	{
		private static string ServicePath()
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(MultisiteManagerServiceTests).Assembly.Location), "..", "..", "..", "..", "002_PrineRexMultisiteManagerService", "bin", "Debug", "net48", "PrineRexMultisiteManagerService.exe"));
		}

		private static HttpResponseMessage Get(int port, string path, string user)
		{
			using (var client = new HttpClient())
			{
				var request = new HttpRequestMessage(HttpMethod.Get, string.Format("http://127.0.0.1:{0}{1}", port, path));
				request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				if (user != null)
				{
					request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + user)));
				}
				return client.SendAsync(request).Result;
			}
		}

		/// <summary>
		/// The service starts its web service (050's StandaloneWebService) on the internal port its
		/// setting names, on 127.0.0.1: the entry point is answered to anyone, the sites only to a
		/// logged-in account (the superuser the service makes from its first-start credentials).
		/// </summary>
		[Fact]
		public void ServiceServesTheMultisiteWebServicesOnItsInternalPort()
		{
			string dataPath = Path.Combine(Path.GetTempPath(), "welmevio-bamm-" + Guid.NewGuid().ToString("N"));
			AppDomain domain = AppDomain.CreateDomain("MultisiteManager", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				var host = (MultisiteManagerHost)domain.CreateInstanceAndUnwrap(typeof(MultisiteManagerHost).Assembly.FullName, typeof(MultisiteManagerHost).FullName);
				int port = host.Start(ServicePath(), dataPath);
				try
				{
					var index = Get(port, "/index", null);
					Assert.Equal(HttpStatusCode.OK, index.StatusCode);
					Assert.Equal("/machines", (string)JObject.Parse(index.Content.ReadAsStringAsync().Result)["Index"]["MachinesLink"]["Uri"]);

					Assert.Equal(HttpStatusCode.Unauthorized, Get(port, "/sites", null).StatusCode);

					var sites = Get(port, "/sites", "DEFAULT_CREDENTIAL_PLACEHOLDER");
					Assert.Equal(HttpStatusCode.OK, sites.StatusCode);
					Assert.Empty((JArray)JObject.Parse(sites.Content.ReadAsStringAsync().Result)["Sites"]);
				}
				finally
				{
					host.Stop();
				}
			}
			finally
			{
				AppDomain.Unload(domain);
				if (Directory.Exists(dataPath))
					Directory.Delete(dataPath, true);
			}
		}
	}
}
