using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ninject;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Collections;
using WelmeVio.DependencyInjection;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Preferences;
using WelmeVio.Ransomware.Common.Enums;
using WelmeVio.Ransomware.Detectors;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.RuleDefinitions.Common;
using WelmeVio.Ransomware.RuleDefinitions.LastBackup;
using WelmeVio.Ransomware.Rules;
using WelmeVio.Ransomware.Rules.Common;
using WelmeVio.Replicator;
using WelmeVio.Tests.SettingsTests;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using Xunit;
using File = System.IO.File;
using Path = WelmeVio.Traverser.Path;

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
		private const string BackupName = "Backup 1";
		private readonly string m_root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "csg-lastbackup-" + Guid.NewGuid().ToString("N"));
		private readonly string m_source;

		public LastBackupRuleTests(SettingsDirectory directory)
		{
			ExceptionCatchingProgram.DefaultPreInitialize();
			m_source = System.IO.Path.Combine(m_root, "data");
			foreach (var file in new[] { "report.docx", "minutes.docx", "letter.docx", "sub/plan.docx", "budget.xlsx" })
			{
				string full = System.IO.Path.Combine(m_source, file);
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
				File.WriteAllText(full, "contents of " + file);
			}
			BackUp();
		}

		public void Dispose()
		{
			Directory.Delete(m_root, true);
			Directory.Delete(System.IO.Path.Combine(BasicPreferences.GetInstance().CataloguesPath, JobId.ToString()), true);
		}

		/// <summary>
		/// Backs the source folder up as the file copy engine does, with the catalogue in the job's
		/// folder under the catalogues path.
		/// </summary>
		private void BackUp()
		{
			string target = System.IO.Path.Combine(m_root, "backups");
			Directory.CreateDirectory(target);
			var destination = new LocalDirectoryForDirectory(new EngineCapabilities(), new DummyEngine());
			destination.DestinationPath = target;
			Path source = Path.FromString(m_source);
			Path backupRoot = Path.FromString(target) / (Path.Component)BackupName;
			var bi = new FileCatalogueBuilder.Instructions();
			bi.CatalogueName = BackupName;
			bi.CatalogueDirectory = Path.FromString(BasicPreferences.GetInstance().CataloguesPath) / (Path.Component)JobId.ToString();
			bi.Medium = WelmeVio.FileCatalogue.FileCatalogue.MediumType.Local;
			bi.BackupFileName = new Path.Component(BackupName);
			bi.BackupPath = Maybe<ICygwinPath>.Just(backupRoot);
			bi.BackupCatalogueDirectory = Maybe<ICygwinPath>.Just(Path.FromString(target) / (Path.Component)".catalogues");
			bi.IsDestinationCatalogueIgnored = Maybe<bool>.Just(true);
			bi.DestinationContainer = Maybe<DestinationContainer>.Just(new DestinationContainer(destination, new List<ReplaceableVariable>()));
			bi.JobId = Maybe<string>.Just(JobId.ToString());
			bi.Label = Maybe<string>.Just(BackupName);
			bi.JobName = Maybe<string>.Just("Documents");
			bi.ComputerName = Maybe<string>.Just(Environment.MachineName);
			bi.MachineName = Maybe<string>.Just(Environment.MachineName);
			bi.JobRunTime = Maybe<DateTime>.Just(DateTime.UtcNow);
			bi.SelectedPaths = Maybe<IEnumerable<Path>>.Just(new[] { source });
			bi.ExecutionKey = "lastbackupexecution";

			var selections = new FileSelections();
			selections.AddSelection(new FileSelection(m_source, true, true));
			var options = new Options();
			options.Selections = selections;
			options.UseVSS = false;
			var replicator = new TreeReplicator(options);
			replicator.FileCatalogueBuilderInstructions = bi;
			Path volume = source.VolumeRoot;
			string relative = volume.LogicalPath.Replace(System.IO.Path.VolumeSeparatorChar.ToString(), string.Empty).Replace(@"?\", string.Empty).Replace(@"\\", string.Empty);
			replicator.Add(volume, backupRoot.ApplyRelative(Path.FromRelativePath(relative)));
			replicator.Replicate(false);
			Assert.True(File.Exists(bi.CataloguePath.LogicalPath));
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
