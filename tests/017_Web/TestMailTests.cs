using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;
using WelmeVio.BA.WebServices.Api;
using WelmeVio.Tests.SettingsTests;
using Xunit;

namespace WelmeVio.Tests.WebTests
{
	/// <summary>
	/// The mail server settings' Test button (050's mail server route, POST .../mailserver/test,
	/// which the web service hands to MailServerService): a test mail to the sender through the
	/// settings entered, here to Python's smtpd DebuggingServer on 127.0.0.1.
	/// </summary>
	[Collection("Settings directory")]
	public class TestMailTests : IDisposable
	{
		private readonly StringBuilder m_received = new StringBuilder();
		private readonly int m_port = LocalServerProcess.FreePort();
		private readonly LocalServerProcess m_server;

		public TestMailTests(SettingsDirectory directory)
		{
			m_server = new LocalServerProcess(new ProcessStartInfo("/usr/bin/python3",
				string.Format("-W ignore -u -m smtpd -n -c DebuggingServer 127.0.0.1:{0}", m_port)),
				m_port, "The SMTP server", 100, (s, e) => { lock (m_received) m_received.AppendLine(e.Data); });
		}

		public void Dispose()
		{
			m_server.Dispose();
		}

		private static MailServerResponse Process(string verb, MailServer request)
		{
			MethodInfo process = typeof(MailServerService).GetMethod("Process" + verb, BindingFlags.Instance | BindingFlags.NonPublic);
			return (MailServerResponse)process.Invoke(new MailServerService(), new object[] { request });
		}

		private static MailServer Settings(string from, string server, int port)
		{
			return new MailServer { Enabled = true, ConnectionType = "SMTP", FromAddress = from, ServerName = server, ServerPort = port };
		}

		[Fact]
		public void TheTestMailGoesToTheSenderAndTheSavedServerStays()
		{
			Process("Put", Settings("saved@example.com", "saved.example", 2525));

			MailServerResponse tested = Process("Post", Settings("test@example.com", "127.0.0.1", m_port));

			Assert.Equal("", tested.ErrorMessage);
			string received = string.Empty;
			for (int i = 0; i < 50 && !received.Contains("END MESSAGE"); i++)
			{
				Thread.Sleep(100);
				lock (m_received) received = m_received.ToString();
			}
			Assert.Matches(@"(?m)^b'To: test@example\.com'", received);
			Assert.Contains("PrineRex test.", received);
			// The settings tried are not saved: the saved mail server is the one put before.
			WelmeVio.Web.Mail.MailServer saved = WelmeVio.Web.Mail.MailServer.CreateInstanceUsingSavedSettings();
			Assert.Equal("saved.example", saved.ServerName);
			Assert.Equal(2525, saved.ServerPort);
		}
	}
}
