using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ninject;
using WelmeVio.DependencyInjection;
using WelmeVio.Preferences;
using WelmeVio.Ransomware.Common.Enums;
using WelmeVio.Ransomware.Detectors;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.RuleDefinitions.Common;
using WelmeVio.Ransomware.RuleDefinitions.LastBackup;
using WelmeVio.Ransomware.Rules;
using WelmeVio.Ransomware.Rules.Common;
using WelmeVio.Tests.SettingsTests;
using Xunit;
using File = System.IO.File;

namespace WelmeVio.Tests.Ransomware
{
	/// <summary>
	/// The last backup rule as a scan resolves it from the part's kernel (the backup facade reads
	/// the job's newest catalogue under the catalogues path), over a file copy backup of a folder
	/// made as the file copy engine makes it.
	/// </summary>
	[Collection("Settings directory")]
	public class LastBackupRuleTests : IDisposable
	{
		private const int JobId = 20;
		private readonly string m_root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "csg-lastbackup-" + Guid.NewGuid().ToString("N"));
		private readonly string m_source;

		public LastBackupRuleTests(SettingsDirectory directory)
		{
			ExceptionCatchingProgram.DefaultPreInitialize();
			var backup = new FileCopyStyleBackup(m_root, JobId.ToString(), "lastbackupexecution", "report.docx", "minutes.docx", "letter.docx", "sub/plan.docx", "budget.xlsx");
			m_source = backup.Source;
			Assert.True(File.Exists(backup.BackUp(false).LogicalPath));
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
			Directory.Delete(System.IO.Path.Combine(BasicPreferences.GetInstance().CataloguesPath, JobId.ToString()), true);
		}

		private static IRuleResult Scan()
		{
			var rule = (LastBackupRule)NinjectKernel.Instance.Get(typeof(LastBackupRule));
			var definition = new LastBackupRuleDefinition { ReplacedFilePercentageThreshold = 50, ModifiedFilePercentageThreshold = 50 };
			definition.Extensions.Add("docx");
			definition.Header.Ratings = new Ratings { Effectiveness = 5 };
			var runner = new RuleRunner(rule, definition, RuleCommand.None, 0);
			return runner.RunRule(new List<WelmeVio.Ransomware.Common.FileSystem.IFileInfoAdapter>(), new RansomwareDetectorOptions("Default", new List<string>(), false, JobId, null, null, null));
		}

		[Fact]
		public void BackedUpFilesDeletedAndReplacedBesideThemAreSuspicious()
		{
			// Three of the four backed-up documents are gone, two with a locked copy in their place.
			var replacements = new List<string>();
			foreach (var file in new[] { "report.docx", "sub/plan.docx", "letter.docx" })
				File.Delete(System.IO.Path.Combine(m_source, file));
			foreach (var file in new[] { "report.docx.locked", "sub/plan.docx.locked" })
			{
				replacements.Add(System.IO.Path.Combine(m_source, file));
				File.WriteAllText(replacements.Last(), "encrypted");
			}

			IRuleResult result = Scan();

			Assert.Equal(replacements.OrderBy(f => f), result.SuspiciousFiles.Select(f => f.FullName).OrderBy(f => f));
			Assert.Equal(new[] { $"Backup job {JobId} has 66% of deleted files replaced which exceeds the threshold of 50%" }, result.WarningMessages);
			Assert.Equal(ThreatRating.ConfirmedThreat, result.ThreatRating);
		}

		[Fact]
		public void UntouchedBackupHasNoSuspiciousFiles()
		{
			IRuleResult result = Scan();

			Assert.Empty(result.SuspiciousFiles);
			Assert.Empty(result.WarningMessages);
		}
	}
}
