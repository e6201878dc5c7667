using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.GlobalSelections.Email;
using WelmeVio.BA.GlobalSelections.File;
using WelmeVio.BA.Notifications;
using WelmeVio.Daemons;
using WelmeVio.Tests.SettingsTests;
using WelmeVio.Web.Mail;
using Xunit;

namespace WelmeVio.Tests.Reports
{
	/// <summary>
	/// A job's report notification after a failed run, sent as the service sends it: the job hands
	/// its report to the e-mail recipients, the BA daemon's notification service mails it through
	/// the saved mail server, here Python's smtpd DebuggingServer on 127.0.0.1.
	/// </summary>
	[Collection("Settings directory")]
	public class ReportNotificationTests : IDisposable
	{
		private readonly StringBuilder m_received = new StringBuilder();
		private readonly int m_port = LocalServerProcess.FreePort();
		private readonly LocalServerProcess m_server;
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "welmevio-notify-" + Guid.NewGuid().ToString("N"));
		private readonly BACommandDaemon m_daemon;

		public ReportNotificationTests(SettingsDirectory directory)
		{
			Directory.CreateDirectory(m_root);
			m_server = new LocalServerProcess(new ProcessStartInfo("/usr/bin/python3",
				string.Format("-W ignore -u -m smtpd -n -c DebuggingServer 127.0.0.1:{0}", m_port)),
				m_port, "The SMTP server", 100, (s, e) => { lock (m_received) m_received.AppendLine(e.Data); });

			MailServer mailServer = MailServer.CreateInstanceUsingSavedSettings();
			mailServer.ServerName = "127.0.0.1";
			mailServer.ServerPort = m_port;
			mailServer.ConnectionType = ConnectionType.SMTP;
			mailServer.FromAddress = new MailAddress("Backup", "backup@example.com");
			mailServer.SaveSettings();

			// As PrineRexService starts the BA daemon (its timed job checks left out).
			m_daemon = BACommandDaemon.CreateInstanceAndStart(BACommandDaemon.RunMode.NoRegularCommands);
			FlexibleBADaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(m_daemon), false);
		}

		public void Dispose()
		{
			m_daemon.Kill();
			m_server.Dispose();
			Directory.Delete(m_root, true);
		}

		private static BackupJob JobMailingTo(params BAMailAddress[] addresses)
		{
			// Added at once: each save has the BA daemon reload the list from the file, and in
			// this process a reload between two adds could drop the second.
			GlobalEmailList.Instance.Add(addresses);
			EmailAddressKeysList recipients = new EmailAddressKeysList();
			foreach (BAMailAddress address in addresses)
			{
				recipients.Add(address.Key);
			}
			BackupJob job = new BackupJob();
			job.Name = "Nightly";
			job.Notifications = new NotificationCollection();
			job.Notifications.AddNotification(new ReportNotificationSettings { Recipients = recipients });
			return job;
		}

		private string WaitForMessages(int count)
		{
			string received = string.Empty;
			for (int i = 0; i < 900 && Regex.Matches(received, "END MESSAGE").Count < count; i++)
			{
				Thread.Sleep(100);
				lock (m_received) received = m_received.ToString();
			}
			// The server prints each line of the message as a Python bytes literal: b'...'.
			return Regex.Replace(received, @"(?m)^b'(.*)'\r?$", "$1");
		}

		[Fact]
		public void TheReportOfAFailedRunIsMailedToTheJobsRecipients()
		{
			BackupJob job = JobMailingTo(new BAMailAddress("ops@example.com", "Ops", MailContentType.PlainText),
				new BAMailAddress("boss@example.com", "Boss", MailContentType.HTML));
			BackupJobExecution execution = JobReportTests.FailedRun(m_root);

			job.SendReport(execution);

			// One message for each format the recipients asked for.
			string received = WaitForMessages(2);
			Assert.Equal(2, Regex.Matches(received, "END MESSAGE").Count);
			Assert.Matches(@"(?m)^To: .*boss@example\.com", received);
			Assert.Contains("Content-Type: text/html", received);
			Assert.Matches(@"(?m)^To: .*ops@example\.com", received);
			Assert.Matches(@"(?m)^From: .*backup@example\.com", received);
			Assert.Contains("Nightly", received);
			Assert.Contains("Subject: =?utf-8?Q?Nightly=20Errors=20occurred?=", received);
			Assert.Contains("Job Name: Nightly", received);
			Assert.Contains("[Ultra critical error LOCAL_DIR_DOES_NOT_EXIST]", received);
		}

		/// <summary>
		/// A file notification: the report saved under its subject as HTML and as plain text in
		/// the folders the job names.
		/// </summary>
		[Fact]
		public void TheReportIsSavedAsHtmlAndTextWhereTheJobsFileNotificationSays()
		{
			string folder = Path.Combine(m_root, "reports");
			Directory.CreateDirectory(folder);
			FileNotificationDestinationsList files = new FileNotificationDestinationsList();
			files.Add(new FileNotificationDestination(folder, FileNotificationType.HTML));
			files.Add(new FileNotificationDestination(folder, FileNotificationType.Text));
			BackupJob job = new BackupJob();
			job.Name = "Nightly";
			job.Notifications = new NotificationCollection();
			job.Notifications.AddNotification(new ReportNotificationSettings { Recipients = files });

			job.SendReport(JobReportTests.FailedRun(m_root));

			string html = Path.Combine(folder, "Nightly Errors occurred.htm");
			string text = Path.Combine(folder, "Nightly Errors occurred.txt");
			for (int i = 0; i < 100 && !(File.Exists(text) && new FileInfo(text).Length > 0); i++)
				Thread.Sleep(100);
			Assert.Contains("<html>", File.ReadAllText(html));
			Assert.Contains("The drive or local directory does not exist", File.ReadAllText(html));
			Assert.Contains("Job Name: Nightly", File.ReadAllText(text));
		}

		/// <summary>
		/// The server refuses the recipient (501): the mail component logs the refusal to the
		/// alternate log and nothing is delivered; the job's report sending goes on.
		/// </summary>
		[Fact]
		public void AnAddressTheServerRefusesIsLoggedAndNothingIsDelivered()
		{
			string alternateLog = WelmeVio.Logging.EventLog.LogFileName("PrineRexAlternate");
			long logged = File.Exists(alternateLog) ? new FileInfo(alternateLog).Length : 0;
			BackupJob job = JobMailingTo(new BAMailAddress("ops>@example.com", "Ops", MailContentType.PlainText));

			job.SendReport(JobReportTests.FailedRun(m_root));

			string added = string.Empty;
			for (int i = 0; i < 100 && !added.Contains("SMTP server replied"); i++)
			{
				Thread.Sleep(100);
				if (File.Exists(alternateLog))
				{
					using (FileStream log = new FileStream(alternateLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						log.Seek(logged, SeekOrigin.Begin);
						added = new StreamReader(log).ReadToEnd();
					}
				}
			}
			Assert.Contains("MABRY", added);
			Assert.Contains("SMTP server replied: 501", added);
			lock (m_received) Assert.DoesNotContain("MESSAGE FOLLOWS", m_received.ToString());
		}
	}
}
