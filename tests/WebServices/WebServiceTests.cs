using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using Funq;
using Newtonsoft.Json.Linq;
using ServiceStack.ServiceInterface.Auth;
using WelmeVio.Preferences;
using WelmeVio.WebServices;
using Xunit;

namespace WelmeVio.Tests.WebServices
{
	/// <summary>
	/// The web service host as a program sets it up: its settings (the internal port on the loopback
	/// interface), an app host that turns logins on, and one administrator and one plain user.
	/// </summary>
	[Serializable]
	public class LoopbackWebService : WebServiceBase
	{
		string username = "admin", password = "secret", email = string.Empty, hostname = "localhost";
		int port;

		public LoopbackWebService(int internalPort, int publicPort)
		{
			InternalHttpPort = internalPort;
			port = publicPort;
			SetStaticInstance(this);
		}

		public override string Username { get { return username; } set { username = value; } }
		public override string Password { get { return password; } set { password = value; } }
		public override string Email { get { return email; } set { email = value; } }
		public override string Hostname { get { return hostname; } set { hostname = value; } }
		public override int Port { get { return port; } set { port = value; } }
		public override bool IsConfigured { get { return true; } }
		protected override string LogName { get { return "webservice-tests"; } }
		protected override string GetLangJsName() { return "lang.js"; }
		protected override string GetLibFolder() { return Path.GetTempPath(); }

		public override void SetupAdminAccount(string username, string password) { }

		public int Saves;
		public override void Save() { base.Save(); Interlocked.Increment(ref Saves); }

		protected override AppHostBase CreateAppHost() { return new LoginAppHost(); }

		class LoginAppHost : AppHostBase
		{
			public LoginAppHost() : base("WebServiceTests", typeof(WelmeVio.WebServices.Api.Settings).Assembly) { }

			public override void Configure(Container container)
			{
				base.Configure(container);
				Plugins.Add(new AuthFeature(() => new AuthUserSession(), new IAuthProvider[] { new WelmeVio.BA.WebServices.Security.BACredentialsAuthProvider(), new BasicAuthProvider() }, "~/login"));
				var users = new InMemoryAuthRepository();
				container.Register<IUserAuthRepository>(users);
				users.CreateUserAuth(new UserAuth { UserName = "admin", Roles = { Roles.Admin } }, "secret");
				users.CreateUserAuth(new UserAuth { UserName = "viewer", Roles = { Roles.User } }, "viewing");
			}
		}
	}

	public class WebServiceFixture : IDisposable
	{
		public readonly string DataPath = Path.Combine(Path.GetTempPath(), "welmevio-web-" + Guid.NewGuid().ToString("N"));
		private readonly string previousDataPath = BasicPreferences.DiagnosticsPath;
		public readonly LoopbackWebService Service;
		public readonly string BaseUrl;

		public WebServiceFixture()
		{
			BasicPreferences.DiagnosticsPath = DataPath;
			Service = new LoopbackWebService(LocalServerProcess.FreePort(), LocalServerProcess.FreePort());
			Service.Start();
			BaseUrl = string.Format("http://127.0.0.1:{0}", Service.InternalHttpPort);
		}

		public HttpResponseMessage Get(string path, string user = null, string password = null)
		{
			return Get(BaseUrl, path, user, password);
		}

		public HttpResponseMessage Get(string baseUrl, string path, string user, string password)
		{
			using (var client = new HttpClient())
			{
				var request = new HttpRequestMessage(HttpMethod.Get, baseUrl + path);
				request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				if (user != null)
				{
					request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
				}
				return client.SendAsync(request).Result;
			}
		}

		public void Dispose()
		{
			Service.Stop();
			BasicPreferences.DiagnosticsPath = previousDataPath;
			if (Directory.Exists(DataPath))
				Directory.Delete(DataPath, true);
		}
	}

	[Collection("Settings directory")]
	public class WebServiceTests : IClassFixture<WebServiceFixture>
	{
		readonly WebServiceFixture web;

		public WebServiceTests(WebServiceFixture web)
		{
			this.web = web;
		}

		[Fact]
		public void SettingsAreServedToTheAdministratorOverHttp()
		{
			var response = web.Get("/settings", "admin", "secret");

			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			var settings = JObject.Parse(response.Content.ReadAsStringAsync().Result)["Settings"];
			Assert.Equal(web.Service.Port, (int)settings["Port"]);
			Assert.Equal("admin", (string)settings["Username"]);
			Assert.Equal("localhost", (string)settings["Hostname"]);
		}

		[Fact]
		public void RequestWithoutLoginIsRefused()
		{
			var response = web.Get("/settings");

			Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			Assert.Equal(HttpStatusCode.Unauthorized, web.Get("/settings", "admin", "guess").StatusCode);
		}

		[Fact]
		public void UserWithoutTheAdminRoleIsForbidden()
		{
			Assert.Equal(HttpStatusCode.Forbidden, web.Get("/settings", "viewer", "viewing").StatusCode);
		}

		class NoTunnels : IProcessTunnelHeader
		{
			public WelmeVio.Functional.Maybe<TunnelConnector> ProcessHeaderLine(string headerLine)
			{
				return WelmeVio.Functional.Maybe<TunnelConnector>.Nothing;
			}
		}

		[Fact]
		public void PublicPortPassesRequestsOnToTheService()
		{
			using (var listener = new TcpTunnelListener(web.Service, new NoTunnels(), new EmptyTcpListenerPlugin()))
			{
				listener.Start();

				var response = web.Get(string.Format("http://127.0.0.1:{0}", web.Service.Port), "/settings", "admin", "secret");

				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.Equal(web.Service.Port, (int)JObject.Parse(response.Content.ReadAsStringAsync().Result)["Settings"]["Port"]);
			}
		}

		static HttpStatusCode LogInThenGetSettings(WebServiceFixture web, string sessionControl)
		{
			using (var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }))
			{
				var login = new HttpRequestMessage(HttpMethod.Post, web.BaseUrl + "/auth/credentials")
				{
					Content = new StringContent("{\"UserName\":\"admin\",\"Password\":\"secret\"}", Encoding.UTF8, "application/json")
				};
				if (sessionControl != null)
				{
					login.Headers.Add(WebServiceBase.XSessionControlHeaderName, sessionControl);
				}
				Assert.Equal(HttpStatusCode.OK, client.SendAsync(login).Result.StatusCode);

				return client.GetAsync(web.BaseUrl + "/settings").Result.StatusCode;
			}
		}

		[Fact]
		public void LoginSessionServesTheNextRequests()
		{
			Assert.Equal(HttpStatusCode.OK, LogInThenGetSettings(web, null));
		}

		[Fact]
		public void LoginWithoutSessionIsForgottenAfterItsRequest()
		{
			Assert.Equal(HttpStatusCode.Unauthorized, LogInThenGetSettings(web, WebServiceBase.XSessionControlOff));
		}

		[Fact]
		public void UnknownPathIsRedirectedToTheIndex()
		{
			using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
			{
				var response = client.GetAsync(web.BaseUrl + "/no/such/page").Result;

				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.Equal("/index", response.Headers.Location.OriginalString);
			}
		}

		/// <summary>
		/// A save asked for without force a little under five minutes after the last one is put
		/// off until five minutes have passed, not dropped.
		/// </summary>
		[Fact]
		public void SaveAskedForTooSoonIsPutOffNotDropped()
		{
			web.Service.Save();
			typeof(WebServiceBase).GetField("lastSaveTime", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(web.Service, DateTime.Now - TimeSpan.FromMinutes(5) + TimeSpan.FromSeconds(1));
			int saves = web.Service.Saves;

			web.Service.SaveAsync(false);

			Thread.Sleep(4000);
			Assert.Equal(saves + 1, web.Service.Saves);
		}
	}
}
