using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using WelmeVio.Web.Mail;
using Xunit;

namespace WelmeVio.Tests.WebTests
{
	/// <summary>
	/// Sends through MailServer and the Mabry mail component to Python's smtpd DebuggingServer on
	/// 127.0.0.1, which prints each message it receives.
	/// </summary>
	public class MailServerTests : IDisposable
	{
		private readonly StringBuilder m_received = new StringBuilder();
		private readonly LocalServerProcess m_server;
		private readonly int m_port = LocalServerProcess.FreePort();

		public MailServerTests()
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
			string received = null;
			for (int i = 0; i < 50 && (received == null || !received.Contains("END MESSAGE")); i++)
			{
				Thread.Sleep(100);
				lock (m_received) received = m_received.ToString();
			}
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
		public void NothingListeningFailsTheConnect()
		{
			int closedPort = LocalServerProcess.FreePort();
			MailServer server = Server(closedPort);

			CannotConnectToSMTPServerException e = Assert.Throws<CannotConnectToSMTPServerException>(() => server.Connect());
			Assert.Equal(closedPort, e.ServerPort);
		}
	}
}
