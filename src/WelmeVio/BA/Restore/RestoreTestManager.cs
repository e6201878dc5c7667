using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Activities;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.IO.DirectoryPicker.DPTreeView;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Restore;
using WelmeVio.Restore.RestoreDestination;
using WelmeVio.Traverser;
using FileInfo = WelmeVio.Traverser.FileInfo;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.Restore
{
    /// <summary>
    /// The restore test a job runs after its backup: files of this backup, picked from its
    /// catalogue as the job's restore test options say (every file, or a few of each volume), are
    /// restored into a temporary folder, and each one is counted in the restore test section as
    /// tested successfully or not. The folder is removed afterwards.
    /// </summary>
    public class RestoreTestManager
    {
        /// <summary>
        /// The key of the restore test activity in the job's activities.
        /// </summary>
        public const string RestoreTestActivityKey = "RestoreTest";

        [LocalizedSetting]
        public static string lsTestRestore = "Restore test";
        [LocalizedSetting]
        public static string lsTestRestoreWithGuestsCataloguing = "Restore test and Hyper-V guests cataloguing";
        [LocalizedSetting]
        private static string lsFileNotRestored = "The file was not restored.";

        static RestoreTestManager()
        {
            LocalizedSettings.Load(typeof(RestoreTestManager));
        }

        readonly Path cataloguePath;
        readonly RestoreTestOptions options;
        readonly string password;
        readonly string executionKey;
        readonly Random random = new Random();

        /// <summary>
        /// cataloguePath: the .bac file of the backup; password: the destination's encryption
        /// password (empty where it has none); the files are read back through the catalogue,
        /// which knows where the backup was written (destinationPath).
        /// </summary>
        public RestoreTestManager(Path cataloguePath, RestoreTestOptions options, string password, string executionKey, Path destinationPath)
        {
            this.cataloguePath = cataloguePath;
            this.options = options ?? new RestoreTestOptions();
            this.password = password ?? string.Empty;
            this.executionKey = executionKey;
        }

        /// <summary>
        /// Runs the test under the given activity. The Exchange files are tested with the others
        /// when the options verify Exchange (and, where the backup must first be extracted, do not
        /// skip it then); a failed one is listed as a damaged Exchange file.
        /// </summary>
        public RestoreTestSection RunBackupVerification(Activity activity, List<Path> exchangePaths, bool extractionRequired, bool isHyperVSelected, bool catalogueHyperVGuests)
        {
            var section = new RestoreTestSection();
            section.IsFullRestoreSimulationEnabled = options.IsFullRestoreTestEnabled;
            section.HyperVGuestsCataloguing = catalogueHyperVGuests && isHyperVSelected;
            activity.Start();

            string tempFolder = System.IO.Path.Combine(GetTempRoot(), "RestoreTest-" + (string.IsNullOrEmpty(executionKey) ? Guid.NewGuid().ToString("N") : executionKey));
            try
            {
                var id = CatalogueID.GetCatalogueIDFromFullPath(cataloguePath);
                var prompter = new ConstantPasswordPrompter<CatalogueID>(password);
                using (var traverser = new FileCatalogueTraverser(id.Name, id.Directory, prompter, true))
                {
                    var picked = PickFiles(traverser);
                    var exchangeFiles = new HashSet<Path>();
                    bool testExchange = options.VerifyExchange && !(extractionRequired && options.SkipExchangeCheckIfExtractionRequired);
                    if (testExchange && exchangePaths != null)
                    {
                        foreach (var exchangePath in exchangePaths)
                        {
                            foreach (var fileInfo in traverser.LookupFile(exchangePath))
                            {
                                exchangeFiles.Add(exchangePath);
                                picked[exchangePath] = fileInfo.Size;
                            }
                        }
                    }
                    section.NumberOfFilesSelected = (uint)picked.Count;
                    if (picked.Count > 0)
                        TestRestore(traverser, prompter, picked, exchangeFiles, tempFolder, section);
                }
            }
            catch (Exception e)
            {
                EventLog.LogUnhandledException("RestoreTestManager", cataloguePath.NormalPath, e);
                section.AddUnsuccessful(cataloguePath.NormalPath, 0, e.Message);
                section.Status = BackupReportStatus.Errors;
            }
            finally
            {
                try
                {
                    if (System.IO.Directory.Exists(tempFolder))
                        System.IO.Directory.Delete(tempFolder, true);
                }
                catch (Exception e)
                {
                    EventLog.LogUnhandledException("RestoreTestManager", tempFolder, e);
                }
            }

            activity.End(section.Status == BackupReportStatus.Success ? ActivityStatus.Success : ActivityStatus.Error, DateTime.Now);
            return section;
        }

        /// <summary>
        /// The program's temporary folder, or the one the options name.
        /// </summary>
        string GetTempRoot()
        {
            if (!options.UseBATempDirectory && !string.IsNullOrWhiteSpace(options.UserSpecifiedBackupVerificationTempDirectory))
                return options.UserSpecifiedBackupVerificationTempDirectory;
            return System.IO.Path.GetTempPath();
        }

        /// <summary>
        /// Every file of the backup in a full restore test; else, for each volume, at most
        /// MaxNumberOfFilesPerVolume files no larger than MaxFileSizeToTest, picked at random
        /// among the first (that count times RandomFileSelectionMultiplier) such files, and no more
        /// bytes than the larger of DefaultThresholdPerVolume and MaxPctOfBackupToTest percent of
        /// what the volume's files hold.
        /// </summary>
        Dictionary<Path, ulong> PickFiles(Traverser.Traverser traverser)
        {
            var picked = new Dictionary<Path, ulong>();
            var byVolume = new Dictionary<Path, List<KeyValuePair<Path, ulong>>>();
            var volumeBytes = new Dictionary<Path, ulong>();
            int candidatesPerVolume = Math.Max(1, options.MaxNumberOfFilesPerVolume) * Math.Max(1, options.RandomFileSelectionMultiplier);

            foreach (KeyValuePair<Path, FileInfo> file in traverser.GetAllFilesAndFileInfos())
            {
                if (options.IsFullRestoreTestEnabled)
                {
                    picked[file.Key] = file.Value.Size;
                    continue;
                }
                Path volume = file.Key.VolumeRoot;
                ulong bytes;
                volumeBytes.TryGetValue(volume, out bytes);
                volumeBytes[volume] = bytes + file.Value.Size;

                List<KeyValuePair<Path, ulong>> candidates;
                if (!byVolume.TryGetValue(volume, out candidates))
                    byVolume[volume] = candidates = new List<KeyValuePair<Path, ulong>>();
                if (file.Value.Size <= options.MaxFileSizeToTest && candidates.Count < candidatesPerVolume)
                    candidates.Add(new KeyValuePair<Path, ulong>(file.Key, file.Value.Size));
            }

            foreach (var volume in byVolume)
            {
                ulong limit = Math.Max(options.DefaultThresholdPerVolume, volumeBytes[volume.Key] / 100 * (ulong)Math.Max(0, options.MaxPctOfBackupToTest));
                ulong taken = 0;
                int count = 0;
                foreach (var candidate in volume.Value.OrderBy(c => random.Next()))
                {
                    if (count >= options.MaxNumberOfFilesPerVolume)
                        break;
                    if (taken + candidate.Value > limit)
                        continue;
                    picked[candidate.Key] = candidate.Value;
                    taken += candidate.Value;
                    count++;
                }
            }
            return picked;
        }

        /// <summary>
        /// Restores the picked files into the folder through the restorer of the backup's kind; a
        /// file counts as tested successfully when the restorer reports it restored without error.
        /// </summary>
        void TestRestore(FileCatalogueTraverser traverser, IPasswordPrompter<CatalogueID> prompter, Dictionary<Path, ulong> picked, HashSet<Path> exchangeFiles, string tempFolder, RestoreTestSection section)
        {
            var selections = new FileSelections();
            foreach (var file in picked)
                selections.AddSelection(new FileSelection(new PathInfo(file.Key.NormalPath), true, false));

            Restorer restorer = RestorerFactory.Instance.Create(new RestoreSelections(traverser, selections), prompter);
            var pathBased = restorer as PathBasedRestorer;
            if (pathBased == null)
                throw new InvalidOperationException("The restore test can not restore this kind of backup: " + restorer.GetType().Name);

            System.IO.Directory.CreateDirectory(tempFolder);
            restorer.RestoreDestination = new SpecificPathRestoreDestination(Path.FromString(tempFolder));
            if (password.Length > 0)
                restorer.Password = Maybe<string>.Just(password);

            var restored = new HashSet<Path>();
            var errors = new Dictionary<Path, string>();
            Action<Path, ulong> onRestored = (path, size) => restored.Add(path);
            Action<Path, RestoreError> onError = (path, error) => errors[path] = error.Message;
            restorer.FileRestored += onRestored;
            restorer.Error += onError;
            try
            {
                restorer.Restore();
            }
            finally
            {
                restorer.FileRestored -= onRestored;
                restorer.Error -= onError;
            }

            foreach (var file in picked)
            {
                string message;
                bool failed = errors.TryGetValue(file.Key, out message)
                    || !restored.Contains(pathBased.RestorePathFromOriginalPath(file.Key));
                if (!failed)
                {
                    section.AddSuccessful(file.Key.NormalPath, file.Value);
                    continue;
                }
                message = message ?? lsFileNotRestored;
                section.AddUnsuccessful(file.Key.NormalPath, file.Value, message);
                if (exchangeFiles.Contains(file.Key))
                    section.AddUnsuccessfulExchangeFile(file.Key.NormalPath + "/" + message);
            }
            if (errors.Count > 0 || restored.Count < picked.Count)
                section.Status = BackupReportStatus.Errors;
        }
    }
}
