using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using WelmeVio.Tests.SettingsTests;
using WelmeVio.Web.Mail;
using Xunit;
using Api = WelmeVio.BA.WebServices.Api;

namespace WelmeVio.Tests.WebTests
{
	/// <summary>
	/// Sends through MailServer and the Mabry mail component to Python's smtpd DebuggingServer on
	/// 127.0.0.1, which prints each message it receives.
	/// </summary>
	[Collection("Settings directory")]
	public class MailServerTests : IDisposable
	{
		private readonly StringBuilder m_received = new StringBuilder();
		private readonly LocalServerProcess m_server;
		private readonly int m_port = LocalServerProcess.FreePort();

		public MailServerTests(SettingsDirectory directory)
		{
			m_server = new LocalServerProcess(new ProcessStartInfo("/usr/bin/python3",
				string.Format("-W ignore -u -m smtpd -n -c DebuggingServer 127.0.0.1:{0}", m_port)),
				m_port, "The SMTP server", 100, (s, e) => { lock (m_received) m_received.AppendLine(e.Data); });
		}

		public void Dispose()
		{
			m_server.Dispose();
		}

		private static MailServer Server(int port)
		{
			MailServer server = MailServer.CreateInstanceForManualSetup();
			server.ServerName = "127.0.0.1";
			server.ServerPort = port;
			server.ConnectionType = ConnectionType.SMTP;
			server.FromAddress = new MailAddress("Backup", "backup@example.com");
			return server;
		}

		/// <summary>
		/// What the server has printed once a whole message has come, or after five seconds.
		/// </summary>
		private string WaitForMessage()
		{
			string received = string.Empty;
			for (int i = 0; i < 50 && !received.Contains("END MESSAGE"); i++)
			{
				Thread.Sleep(100);
				lock (m_received) received = m_received.ToString();
			}
			return received;
		}

		/// <summary>
		/// Undoes the RFC 2047 "Q" encoded-words the subject is sent in.
		/// </summary>
		private static string DecodeHeader(string header)
		{
			return Regex.Replace(Regex.Replace(header, @"\?=\s+=\?", "?==?"), @"=\?([^?]+)\?Q\?([^?]*)\?=", m =>
			{
				string text = m.Groups[2].Value;
				var bytes = new System.Collections.Generic.List<byte>();
				for (int i = 0; i < text.Length; i++)
				{
					if (text[i] == '=' && i + 2 < text.Length)
					{
						bytes.Add(byte.Parse(text.Substring(i + 1, 2), NumberStyles.HexNumber));
						i += 2;
					}
					else
						bytes.Add((byte)(text[i] == '_' ? ' ' : text[i]));
				}
				return Encoding.GetEncoding(m.Groups[1].Value).GetString(bytes.ToArray());
			});
		}

		[Fact]
		public void MailReachesTheServerWithRecipientSubjectAndBody()
		{
			MailServer server = Server(m_port);
			MailRecipients recipients = new MailRecipients(new MailAddress("Jürgen Müller", "ops@example.com") { ContentType = MailContentType.PlainText });
			MailContent content = new MailContent { Subject = "Job Nightly failed", PlainTextBody = "The job Nightly ended with 2 errors." };

			server.Connect();
			bool sent;
			try
			{
				sent = server.SendMail(content, recipients);
			}
			finally
			{
				server.Disconnect();
			}

			Assert.True(sent);
			string received = WaitForMessage();
			Assert.Contains("END MESSAGE", received);
			// The server prints each line of the message as a Python bytes literal: b'...'.
			received = Regex.Replace(received, @"(?m)^b'(.*)'\r?$", "$1");
			Assert.Matches(@"(?m)^To: .*ops@example\.com", received);
			// A name outside ASCII goes as an encoded-word, which mail readers decode.
			Assert.Contains("To: =?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Jürgen Müller")) + "?= <ops@example.com>", received);
			Assert.Matches(@"(?m)^From: .*backup@example\.com", received);
			Match subject = Regex.Match(received, @"(?m)^Subject: (.*(\r?\n[ \t].*)*)");
			Assert.Equal("Job Nightly failed", DecodeHeader(subject.Groups[1].Value.Trim()));
			Assert.Contains("The job Nightly ended with 2 errors.", received);
		}

		[Fact]
		public void AnHtmlMailWhoseImageTagIsNotXmlIsReportedAsNotSent()
		{
			MailServer server = Server(m_port);
			MailRecipients recipients = new MailRecipients(new MailAddress("ops@example.com") { ContentType = MailContentType.HTML });
			// Valid HTML, but the unquoted attribute value is not XML.
			MailContent content = new MailContent { Subject = "Job Nightly", HTMLBody = "<html><body><img src=logo.png></body></html>" };

			server.Connect();
			try
			{
				Assert.False(server.SendMail(content, recipients));
			}
			finally
			{
				server.Disconnect();
			}
		}

		/// <summary>
		/// An attachment's or inline image's file is read whole into the part's encoder (the type
		/// that follows is looked up through Windows' urlmon, which is not here, so the read is
		/// run alone).
		/// </summary>
		[Fact]
		public void AnAttachedFileIsNotLeftOpenOnceItIsRead()
		{
			string file = Path.Combine(Path.GetTempPath(), "welmevio-attachment-" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(file, "The job log.");
			try
			{
				Type attachment = typeof(WelmeVio.Web.Mail.Wrappers.MabryMailComponent).GetNestedType("MailAttachment", BindingFlags.NonPublic);
				Assert.NotNull(attachment.GetMethod("GetBase64", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { file }));
				// Opening the file for sole use fails while another handle is open on it.
				using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				{
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		private static Api.MailServerResponse Process(string verb, Api.MailServer request)
		{
			MethodInfo process = typeof(Api.MailServerService).GetMethod("Process" + verb, BindingFlags.Instance | BindingFlags.NonPublic);
			return (Api.MailServerResponse)process.Invoke(new Api.MailServerService(), new object[] { request });
		}

		private static Api.MailServer Settings(string from, string server, int port)
		{
			return new Api.MailServer { Enabled = true, ConnectionType = "SMTP", FromAddress = from, ServerName = server, ServerPort = port };
		}

		/// <summary>
		/// The mail server settings' Test button (050's mail server route, POST .../mailserver/test,
		/// which the web service hands to MailServerService): a test mail to the sender through the
		/// settings entered; the settings tried are not saved.
		/// </summary>
		[Fact]
		public void TheTestMailGoesToTheSenderAndTheSavedServerStays()
		{
			Process("Put", Settings("saved@example.com", "saved.example", 2525));

			Api.MailServerResponse tested = Process("Post", Settings("test@example.com", "127.0.0.1", m_port));

			Assert.Equal("", tested.ErrorMessage);
			string received = WaitForMessage();
			Assert.Matches(@"(?m)^b'To: test@example\.com'", received);
			Assert.Contains("PrineRex test.", received);
			// The saved mail server is the one put before.
			MailServer saved = MailServer.CreateInstanceUsingSavedSettings();
			Assert.Equal("saved.example", saved.ServerName);
			Assert.Equal(2525, saved.ServerPort);
		}

		[Fact]
		public void NothingListeningFailsTheConnect()
		{
			int closedPort = LocalServerProcess.FreePort();
			MailServer server = Server(closedPort);

			CannotConnectToSMTPServerException e = Assert.Throws<CannotConnectToSMTPServerException>(() => server.Connect());
			Assert.Equal(closedPort, e.ServerPort);
		}
	}
}
