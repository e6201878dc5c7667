using System;
using System.IO;
using System.Xml;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupReporting.ReportCache;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Preferences;
using WelmeVio.Tests.SettingsTests;
using Xunit;

namespace WelmeVio.Tests.Reports
{
	/// <summary>
	/// A run whose destination could not be reached: its report is filled as the executor fills
	/// it, finalised and ended, then written as plain text and, through the report cache the
	/// runtime state uses when a run ends, as HTML.
	/// </summary>
	[Collection("Settings directory")]
	public class JobReportTests : IDisposable
	{
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "welmevio-report-" + Guid.NewGuid().ToString("N"));

		public JobReportTests(SettingsDirectory directory)
		{
			Directory.CreateDirectory(m_root);
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
		}

		internal static BackupJobExecution FailedRun(string root, string jobName = "Nightly")
		{
			string file = Path.Combine(root, "file");
			File.WriteAllText(file, "x");
			LocalDirectoryForDirectory destination = new LocalDirectoryForDirectory(new EngineCapabilities(), new DummyEngine());
			destination.DestinationPath = Path.Combine(file, "backups");

			BackupJobExecution execution = new BackupJobExecution(new Random().Next(1000, 1000000).ToString(), 1, jobName, "Documents to the NAS", null, null, null, destination, destination.CreateTestGenericMedium(), null, null, null, null);
			BackupReport report = new BackupReport(execution.Key);
			execution.PopulateSkeletonReport(report);
			report.Start();
			report.Add(destination.Actions.DestinationCheck(new DestinationCheckArgs(destination.CreateTestGenericMedium(), default(BackupMode))));
			report.FinaliseReport();
			report.End();
			execution.BackupReport = report;
			return execution;
		}

		[Fact]
		public void AFailedRunsReportIsWrittenAsTextAndHtml()
		{
			BackupReport report = FailedRun(m_root, "Nightly <NAS> & co").BackupReport;

			Assert.Equal(BackupReportStatus.Errors, report.Status);
			string text = report.ToPlainText();
			Assert.Contains("Nightly", text);
			Assert.Contains("Unable to find the directory", text);
			Assert.Contains("Nightly", report.ToSmallSummary());

			HtmlReportCache cache = new HtmlReportCache(new SingleReportProvider(report));
			cache.GenerateHtmlReports(report.Key);
			string html = File.ReadAllText(cache.GetHtmlFile(report.Key, HtmlReportType.Safe));
			Assert.Contains("Nightly", html);
			// The job's name shows as it is written, not taken for markup.
			Assert.Contains("Backup job: Nightly &lt;NAS&gt; &amp; co</h1>", html);
			Assert.Contains("Unable to find the directory", html);
			Assert.Contains("The drive or local directory does not exist", html);
		}

		/// <summary>
		/// The last step of a section's HTML: letters outside ASCII become entities, in attribute
		/// values as in text.
		/// </summary>
		[Fact]
		public void AnAccentedLetterInAnAttributeBecomesItsEntity()
		{
			string html = new EntityMapper().MapToISOEntities(new XmlTextReader(new StringReader("<td title=\"Café &amp; &quot;Bar&quot;\">Café</td>")), false);

			Assert.Contains("<td title=\"Caf&eacute; &amp; &quot;Bar&quot;\">Caf&eacute;</td>", html);
		}

		/// <summary>
		/// With the DOCTYPE asked for, the declared entities give the mapped letters back when the
		/// document is read.
		/// </summary>
		[Fact]
		public void AMappedDocumentWithItsDoctypeReadsBackTheAccentedLetter()
		{
			string xml = new EntityMapper().MapToISOEntities(new XmlTextReader(new StringReader("<td>Café</td>")), true);

			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			Assert.Equal("Café", document.DocumentElement.InnerText);
		}

		[Fact]
		public void AMappedDocumentWithItsDoctypeReadsBackALetterMappedToANumericReference()
		{
			string xml = new EntityMapper().MapToISOEntities(new XmlTextReader(new StringReader("<td>Caŝ</td>")), true);

			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			Assert.Equal("Caŝ", document.DocumentElement.InnerText);
		}

		[Fact]
		public void AReportControlKeepingNoCacheRemovesTheShownReportsFileWhenTheNextIsShown()
		{
			BackupReport first = FailedRun(m_root, "First").BackupReport;
			string firstFile = Path.Combine(BasicPreferences.GetInstance().ReportsPath, first.Key + ".Unsafe.html");
			using (HTMLReportControl control = new HTMLReportControl { KeepReportInCache = false })
			{
				control.Report = first;
				Assert.True(File.Exists(firstFile));
				control.Report = FailedRun(m_root, "Second").BackupReport;
				Assert.False(File.Exists(firstFile));
			}
		}
	}
}
