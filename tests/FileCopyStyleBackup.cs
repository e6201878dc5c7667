using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.IntegrityData;
using WelmeVio.Collections;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Preferences;
using WelmeVio.Replicator;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using File = System.IO.File;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Tests
{
	/// <summary>
	/// A source folder of sample files (ROOT/data) and a backup of it made as the file copy engine
	/// makes one (FileCopyEngine.Instructions), or the zip engine, into ROOT/backups, with its
	/// catalogue in the job's folder under the catalogues path.
	/// </summary>
	internal sealed class FileCopyStyleBackup
	{
		public const string BackupName = "Backup 1";
		public readonly string Source;
		public readonly string Target;
		private readonly string m_jobKey;
		private readonly string m_executionKey;

		/// <summary>
		/// Makes the source folder with each file (a path under it; report.txt, notes.txt and
		/// sub/plan.txt when none is named) holding "contents of " and its path, and the empty
		/// backups folder.
		/// </summary>
		public FileCopyStyleBackup(string root, string jobKey, string executionKey, params string[] files)
		{
			Source = System.IO.Path.Combine(root, "data");
			Target = System.IO.Path.Combine(root, "backups");
			m_jobKey = jobKey;
			m_executionKey = executionKey;
			foreach (var file in files.Length == 0 ? new[] { "report.txt", "notes.txt", "sub/plan.txt" } : files)
			{
				string full = System.IO.Path.Combine(Source, file);
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
				File.WriteAllText(full, "contents of " + file);
			}
			Directory.CreateDirectory(Target);
		}

		/// <summary>
		/// The catalogue builder's instructions an engine fills for a backup of the source folder
		/// on the medium into the destination.
		/// </summary>
		public FileCatalogueBuilder.Instructions Instructions(WelmeVio.FileCatalogue.FileCatalogue.MediumType medium, string backupFileName, IBackupDestinationForFileCatalogues destination)
		{
			var bi = new FileCatalogueBuilder.Instructions();
			bi.CatalogueName = BackupName;
			bi.CatalogueDirectory = Path.FromString(BasicPreferences.GetInstance().CataloguesPath) / (Path.Component)m_jobKey;
			bi.Medium = medium;
			bi.BackupFileName = new Path.Component(backupFileName);
			bi.IsDestinationCatalogueIgnored = Maybe<bool>.Just(true);
			bi.DestinationContainer = Maybe<DestinationContainer>.Just(new DestinationContainer(destination, new List<ReplaceableVariable>()));
			bi.JobId = Maybe<string>.Just(m_jobKey);
			bi.Label = Maybe<string>.Just(BackupName);
			bi.JobName = Maybe<string>.Just("Documents");
			bi.ComputerName = Maybe<string>.Just(Environment.MachineName);
			bi.MachineName = Maybe<string>.Just(Environment.MachineName);
			bi.JobRunTime = Maybe<DateTime>.Just(DateTime.UtcNow);
			bi.SelectedPaths = Maybe<IEnumerable<Path>>.Just(new[] { Path.FromString(Source) });
			bi.ExecutionKey = m_executionKey;
			return bi;
		}

		/// <summary>
		/// Backs the source folder up as the file copy engine does: the job's selections filter the
		/// walk of the source volume, which the replicator copies under its full path into the backup
		/// folder, building the catalogue the instructions describe. With the integrity data kept
		/// (FileCopyEngine.DoTheBackupSub) the replicator hashes each file it copies, each hash goes
		/// to the integrity database worker, which writes each folder's database when the
		/// replication completes. Returns the catalogue's path. A name other than BackupName
		/// names the backup's folder and catalogue, as a scheme's run names them (its backup path).
		/// </summary>
		public Path BackUp(bool withIntegrityData, string name = BackupName)
		{
			var destination = new LocalDirectoryForDirectory(new EngineCapabilities(), new DummyEngine());
			destination.DestinationPath = Target;
			Path source = Path.FromString(Source);
			Path backupRoot = Path.FromString(Target) / (Path.Component)name;
			var bi = Instructions(WelmeVio.FileCatalogue.FileCatalogue.MediumType.Local, name, destination);
			bi.CatalogueName = name;
			bi.BackupPath = Maybe<ICygwinPath>.Just(backupRoot);
			bi.BackupCatalogueDirectory = Maybe<ICygwinPath>.Just(Path.FromString(Target) / (Path.Component)".catalogues");

			var selections = new FileSelections();
			selections.AddSelection(new FileSelection(Source, true, true));
			var options = new Options();
			options.Selections = selections;
			options.UseVSS = false;
			if (withIntegrityData)
			{
				options.AddSpecialFileNameExclusion("~$bkint.db");
				options.CalculateSourceFileHash = true;
			}
			var replicator = new TreeReplicator(options);
			replicator.FileCatalogueBuilderInstructions = bi;
			if (withIntegrityData)
			{
				// In line, as the engine does with FPAsyncUpdateFileIntegrityInfo off.
				replicator.FileCopied += (sender, args) => BackupIntegrityDbUpdateWorker.Instance.UpdateFileIntegrityInfo(false, args.DestinationPath, null, args.Hash);
				replicator.ReplicateCompleted += (sender, args) => BackupIntegrityDbUpdateWorker.Stop();
			}
			Path volume = source.VolumeRoot;
			string relative = volume.LogicalPath.Replace(System.IO.Path.VolumeSeparatorChar.ToString(), string.Empty).Replace(@"?\", string.Empty).Replace(@"\\", string.Empty);
			replicator.Add(volume, backupRoot.ApplyRelative(Path.FromRelativePath(relative)));
			replicator.Replicate(false);
			return bi.CataloguePath;
		}

		/// <summary>
		/// Backs the source folder up as the zip engine does (ZipEngine's StepPerformBackup): the zip
		/// library's pipeline over a traverser of the folder writes the backup file into the
		/// destination folder while a FileCatalogueBuilderForZip records each file of it in the
		/// catalogue its instructions describe (the engine's ZipInstructions); returns the catalogue's path.
		/// </summary>
		public Path ZipBackUp(LocalDirectoryForFile destination)
		{
			const string backupFile = BackupName + ".zip";
			var info = Instructions(WelmeVio.FileCatalogue.FileCatalogue.MediumType.ZIP, backupFile, destination);
			info.HasNtfsStreams = true;

			var zip = new WelmeVio.Zip.Zip(2, BackupName);
			using (var stream = new FileStream(System.IO.Path.Combine(Target, backupFile), FileMode.Create, FileAccess.Write))
			using (var catalogue = new FileCatalogueBuilderForZip(info))
			{
				zip.DestStream = stream;
				zip.DefaultCompressionLevel = WelmeVio.Zip.ZLibCompressionLevel.Z_DEFAULT_COMPRESSION;
				zip.PrefixDriveLetterToPath = true;
				zip.UpdateLocalFileHeaderAfterCompression = true;
				// The job's selections filter the walk of the source's volume, as the engine walks each volume.
				var selections = new FileSelections();
				selections.AddSelection(new FileSelection(Source, true, true));
				Path volume = Path.FromString(Source).VolumeRoot;
				SelectionInfo selectionInfo = SelectionInfo.FromSelections(new PathSelections(selections));
				zip.AddTraverser(new FilterTraverser(new SelectionFilter(selectionInfo.LookupDirectory(volume)) & new IgnoreReparsePointsFilter(), new FilesystemTraverser(volume)));
				zip.CatalogueBuilder = catalogue;
				zip.Start();
			}
			return info.CataloguePath;
		}
	}
}
