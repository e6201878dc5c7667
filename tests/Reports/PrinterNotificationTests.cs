using System;
using System.IO;
using System.Threading;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Daemons.Core;
using WelmeVio.BA.GlobalSelections.Printer;
using WelmeVio.BA.Notifications;
using WelmeVio.Daemons;
using WelmeVio.Preferences;
using WelmeVio.Tests.SettingsTests;
using Xunit;

namespace WelmeVio.Tests.Reports
{
	/// <summary>
	/// A report section shown through its own stylesheet, and a report notification to a printer:
	/// the BA daemon's print command switches the machine's default printer through winspool,
	/// which Mono does not have, and takes its error path.
	/// </summary>
	[Collection("Settings directory")]
	public class PrinterNotificationTests : IDisposable
	{
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "welmevio-print-" + Guid.NewGuid().ToString("N"));
		private readonly BACommandDaemon m_daemon;

		public PrinterNotificationTests(SettingsDirectory directory)
		{
			Directory.CreateDirectory(m_root);
			Directory.CreateDirectory(BasicPreferences.GetInstance().TempPath);
			m_daemon = BACommandDaemon.CreateInstanceAndStart(BACommandDaemon.RunMode.NoRegularCommands);
			FlexibleBADaemonProxy.SetInstance(new SpecificDaemonCommandInvoker(m_daemon), false);
		}

		public void Dispose()
		{
			m_daemon.Kill();
			Directory.Delete(m_root, true);
		}

		/// <summary>
		/// The compression section's sizes come out as the table its stylesheet draws, and its log
		/// through the log sections' stylesheet.
		/// </summary>
		[Fact]
		public void ASectionIsRenderedWithItsOwnStylesheet()
		{
			CompressionSection section = new CompressionSection();
			section.OriginalSize = 3 * 1024 * 1024;
			section.CompressedSize = 1024 * 1024;
			section.Log = "zipped 3 files";

			string html = section.ToHTML();

			Assert.Matches(@"<td>Original Size</td>\s*<td>3[.,]00 MB</td>", html);
			Assert.Matches(@"<td>Compressed Size</td>\s*<td>1[.,]00 MB</td>", html);
			Assert.Matches(@"<div class=""log"">zipped 3 files</div>", html);
		}

		[Fact]
		public void PrintingAReportWithNoPrinterDriverEndsInTheLoggedError()
		{
			string alternateLog = WelmeVio.Logging.EventLog.LogFileName("PrineRexAlternate");
			long logged = File.Exists(alternateLog) ? new FileInfo(alternateLog).Length : 0;
			BAPrinterAddress printer = new BAPrinterAddress("Office");
			GlobalPrinterList.Instance.Add(printer);
			PrinterAddressKeysList printers = new PrinterAddressKeysList();
			printers.RecipientKeys = new[] { printer.Key };
			BackupJob job = new BackupJob();
			job.Name = "Nightly";
			job.Notifications = new NotificationCollection();
			job.Notifications.AddNotification(new ReportNotificationSettings { Recipients = printers });

			job.SendReport(JobReportTests.FailedRun(m_root));

			string added = string.Empty;
			for (int i = 0; i < 100 && !added.Contains("PerformPrintCommand"); i++)
			{
				Thread.Sleep(100);
				using (FileStream log = new FileStream(alternateLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					log.Seek(logged, SeekOrigin.Begin);
					added = new StreamReader(log).ReadToEnd();
				}
			}
			// The printer is skipped with a warning, then restoring the default printer fails the command.
			Assert.Matches(@"Warning\tPrinting\twinspool\.drv", added);
			Assert.Matches(@"Unhandled exception\t\tPerformPrintCommand\tSystem\.DllNotFoundException", added);
			Assert.Empty(Directory.GetFiles(BasicPreferences.GetInstance().TempPath, "*.htm"));
		}
	}
}
