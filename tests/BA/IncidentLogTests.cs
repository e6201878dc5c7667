using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using WelmeVio.BA.WebServices;
using WelmeVio.BA.WebServices.Incidents;
using WelmeVio.Tests.SettingsTests;
using Xunit;

namespace WelmeVio.Tests.BA
{
	[Collection("Settings directory")]
	public class IncidentLogTests
	{
		public IncidentLogTests(SettingsDirectory directory)
		{
		}

		[Fact]
		public void AnExceptionIsKeptAsAnUnsentIncidentUntilMarkedAsLogged()
		{
			Exception thrown;
			try
			{
				throw new InvalidOperationException("outer", new ArgumentException("inner"));
			}
			catch (Exception e)
			{
				thrown = e;
			}

			Incident incident = IncidentLog.CreateForException(thrown);

			IncidentItem unsent = IncidentLog.GetUnsent().Incidents.Single(i => i.TimeObject == incident.Item.TimeObject);
			ExceptionIncidentData data = Assert.IsType<ExceptionIncidentData>(unsent.Data);
			Assert.Equal(new[] { "outer", "inner" }, data.Chain.Select(c => c.Message).ToArray());

			IncidentLog.MarkIncidentsAsLogged(new[] { unsent });

			Assert.DoesNotContain(IncidentLog.GetUnsent().Incidents, i => i.TimeObject == incident.Item.TimeObject);
			Assert.True(new Incident(incident.Item.TimeObject.Ticks).IsLogged);
		}

		[Fact]
		public void AQueryToAUrlThatCarriesTheTimeZoneAlreadyIsSentToThatUrl()
		{
			string url = string.Format("http://127.0.0.1:{0}/log/", LocalServerProcess.FreePort());
			using (HttpListener listener = new HttpListener())
			{
				listener.Prefixes.Add(url);
				listener.Start();
				Task<bool> post = Task.Run(() => { string response; return new WebQuery(url + "?timezone=+1", true).POST("a=b", out response); });
				Task<HttpListenerContext> asked = listener.GetContextAsync();
				Assert.True(asked.Wait(30000));
				asked.Result.Response.Close();

				Assert.Equal("/log/?timezone=+1", asked.Result.Request.RawUrl);
				Assert.True(post.Result);
			}
		}
	}
}
