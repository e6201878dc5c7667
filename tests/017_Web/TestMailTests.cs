using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using WelmeVio.Tests.MultisiteManager;
using Xunit;

namespace WelmeVio.Tests.WebTests
{
	/// <summary>
	/// The mail server settings' Test button (050's mail server route, served by the multisite
	/// manager's web service): a test mail to the sender through the settings entered, here to
	/// Python's smtpd DebuggingServer on 127.0.0.1.
	/// </summary>
	[Collection("Settings directory")]
	public class TestMailTests : IClassFixture<MultisiteManagerFixture>, IDisposable
	{
		const string Superuser = "DEFAULT_CREDENTIAL_PLACEHOLDER";
		private readonly MultisiteManagerFixture m_manager;
		private readonly StringBuilder m_received = new StringBuilder();
		private readonly int m_port = LocalServerProcess.FreePort();
		private readonly LocalServerProcess m_server;

		public TestMailTests(MultisiteManagerFixture manager)
		{
			m_manager = manager;
			m_server = new LocalServerProcess(new ProcessStartInfo("/usr/bin/python3",
				string.Format("-W ignore -u -m smtpd -n -c DebuggingServer 127.0.0.1:{0}", m_port)),
				m_port, "The SMTP server", 100, (s, e) => { lock (m_received) m_received.AppendLine(e.Data); });
		}

		public void Dispose()
		{
			m_server.Dispose();
		}

		private static string MailServer(string from, string server, int port)
		{
			return new JObject { ["Enabled"] = true, ["ConnectionType"] = "SMTP", ["FromAddress"] = from, ["ServerName"] = server, ["ServerPort"] = port }.ToString();
		}

		[Fact]
		public void TheTestMailGoesToTheSenderAndTheSavedServerStays()
		{
			Assert.Equal(HttpStatusCode.OK, m_manager.Send(HttpMethod.Put, "/machines/localhost/notifications/mailserver", Superuser, MailServer("saved@example.com", "saved.example", 2525)).StatusCode);

			var tested = m_manager.Send(HttpMethod.Post, "/machines/localhost/notifications/mailserver/test", Superuser, MailServer("test@example.com", "127.0.0.1", m_port));

			Assert.Equal(HttpStatusCode.OK, tested.StatusCode);
			Assert.Equal("", (string)JObject.Parse(tested.Content.ReadAsStringAsync().Result)["ErrorMessage"]);
			string received = string.Empty;
			for (int i = 0; i < 50 && !received.Contains("END MESSAGE"); i++)
			{
				Thread.Sleep(100);
				lock (m_received) received = m_received.ToString();
			}
			Assert.Matches(@"(?m)^b'To: test@example\.com'", received);
			Assert.Contains("PrineRex test.", received);
			// The settings tried are not saved: the mail server page still shows the saved one.
			JToken saved = JObject.Parse(m_manager.Send(HttpMethod.Get, "/notifications/email/wan/localsite", Superuser).Content.ReadAsStringAsync().Result)["EmailNotifications"]["MailServer"];
			Assert.Equal("saved.example", (string)saved["ServerName"]);
			Assert.Equal(2525, (int)saved["ServerPort"]);
		}
	}
}
