/*
 * Takes VSS snapshots of the volumes behind a set of paths and redirects file access into those
 * snapshots. Init snapshots each supported volume root and each supported cluster shared volume.
 * It then builds a map from snapshot roots back to live roots, which InternalTranslatePath and
 * InternalReverseTranslatePath use to move paths between the live and shadow namespaces. Writer
 * metadata, expanded selections and the file manager all come from the snapshot's backup object.
 * BackupComplete reports component status, saves metadata and ends the backup, and Dispose calls
 * it with no saver or reporter if it was never called before disposing the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WelmeVio.Diagnostics;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Replicator.ClusterSharedVolume;
using WelmeVio.SupportedApplications;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.Replicator
{
    internal class ShadowCopyManager : CopyManager
    {
        public ShadowCopyManager(IVssSnapshotOptionsReadOnly vssSnapshotOptions,
            Maybe<IVssSelections> mVssSelections,
            OperationWatchdog watchdog)
        {
            _watchdog = watchdog;
            _vssSnapshot = new VssSnapshot(vssSnapshotOptions, watchdog);
            // Expansion is deferred until ExpandedSelections is first read, because it needs
            // WriterMetadataCollection from the VSS backup; Nothing selections stay Nothing.
            _expandedSelections = new Lazy<Maybe<IVssExpandedSelections>>(
                () => mVssSelections.Map(WriterMetadataCollection.ExpandSelections));
            // Built on first use; it captures ExpandedSelections and TranslatePath, so both must
            // be usable by then.
            _vssFileManager = new Lazy<VssFileManager>(
                () => new VssFileManager(ExpandedSelections, WriterMetadataCollection,
                    TranslatePath, VssFileManager.Mode.Backup));
        }

        public override void Init(IEnumerable<Path> paths, Maybe<ClusterSharedVolumeCollection> csvCollection,
            CancellationToken cancellationToken)
        {
            // Repeat calls return early; the catch below clears the flag so a failed Init can be
            // retried.
            if (_initialized)
            {
                return;
            }
            _initialized = true;

            try
            {
                _csvGuidPaths = new Dictionary<Path, string>();
                // An empty collection is the default when csvCollection is Nothing; a Maybe yields
                // zero or one value, so the loop only replaces the default when one is given.
                _csvCollection = new ClusterSharedVolumeCollection();
                foreach (var c in csvCollection)
                {
                    _csvCollection = c;
                }

                var pathsToSnapshot = new List<string>();
                foreach (var path in paths)
                {
                    // On newer servers, paths on a CSV are skipped here because the CSV loop below
                    // snapshots them through their volume GUID path instead.
                    if (WindowsInfo.Instance.IsServerPost2008R2 && IsOnCSV(path))
                    {
                        continue;
                    }

                    if (IsVolumeSupported(path.VolumeRoot.LogicalPath))
                    {
                        pathsToSnapshot.Add(path.VolumeRoot.LogicalPath);
                    }
                    else
                    {
                        LoggingHelper.LogDebug(this,
                            string.Format("No available VSS provider supports snapshots of volume \"{0}\".",
                                path.VolumeRoot));
                    }
                }

                foreach (var csv in _csvCollection.GetAllCSVs())
                {
                    var csvVolumeRoot = csv.PrepareForBackup();
                    // Ensures a trailing separator, so a root "X" becomes "X\" while "X\" is kept
                    // as is.
                    var csvVolumeGuidPath = csvVolumeRoot.FullPath +
                                            (csvVolumeRoot.FullPath.EndsWith("\\") ? "" : "\\");
                    if (IsVolumeSupported(csvVolumeGuidPath))
                    {
                        pathsToSnapshot.Add(csvVolumeGuidPath);
                        // Only supported CSVs are recorded here, so InternalTranslatePath leaves
                        // paths on unsupported CSVs untranslated.
                        _csvGuidPaths[csv.CSVPath] = csvVolumeGuidPath;
                    }
                }

                // FromMaybe(null) passes null when no selections were given.
                _vssSnapshot.DoSnapshot(pathsToSnapshot, ExpandedSelections.FromMaybe(null), cancellationToken);
                // Runs after the snapshot exists and after _initialized is set, because
                // TranslatePath needs both to produce snapshot names.
                populateReverseVolumeMap(paths);
            }
            catch (System.Exception e)
            {
                _initialized = false;
                LoggingHelper.LogError(e);
                throw;
            }
        }

        public override void SetUnsupportedVolume(string volume)
        {
            _vssSnapshot.GetVssBackup()
                .SetUnsupportedVolume(volume);
        }

        public override bool IsVolumeSupported(string volume)
        {
            return _vssSnapshot.GetVssBackup()
                .IsVolumeSupported(volume);
        }

        private bool IsOnCSV(Path path)
        {
            foreach (var csv in _csvCollection.GetAllCSVPaths())
            {
                if (path.IsSubPath(csv) || path.Equals(csv))
                {
                    return true;
                }
            }

            return false;
        }


        protected override Path InternalTranslatePath(Path path)
        {
            // Translation can be called many times during traversal, so each call signals the
            // watchdog.
            _watchdog?.Heartbeat(nameof(InternalTranslatePath));
            // Before Init, or after a failed one, paths pass through unchanged.
            if (!_initialized)
            {
                return path;
            }

            // On older systems an unsupported volume is rejected up front. On newer servers the
            // check waits until after CSV matching, because the root to test may be a CSV key
            // rather than the path's volume root.
            if (!WindowsInfo.Instance.IsServerPost2008R2 &&
                !IsVolumeSupported(path.VolumeRoot.LogicalPath))
            {
                return path;
            }

            var matchedVolRoot = path.VolumeRoot;
            var isCSV = false;
            if (_csvGuidPaths != null)
            {
                // The first CSV key that contains or equals the path wins.
                foreach (var cPair in _csvGuidPaths)
                {
                    var k = cPair.Key;
                    if (path.IsSubPath(k) || path.Equals(k))
                    {
                        matchedVolRoot = k;
                        isCSV = true;
                        break;
                    }
                }
            }

            if (matchedVolRoot.IsEmpty ||
                (WindowsInfo.Instance.IsServerPost2008R2 && !IsVolumeSupported(matchedVolRoot.LogicalPath)))
            {
                return path;
            }

            try
            {
                // Swaps the matched root prefix for the snapshot's device name. CSVs are looked up
                // by the GUID path stored in Init, other volumes by their logical root. For
                // example, C:\data\a.txt with root C:\ becomes the snapshot name for C:\ followed
                // by data\a.txt.
                return path.Reparent(matchedVolRoot,
                    Path.FromString(_vssSnapshot.GetVssName(isCSV ? _csvGuidPaths[matchedVolRoot] : matchedVolRoot.LogicalPath)));
            }
            catch (SnapshotException ex)
            {
                // A SnapshotException is passed to onTranslatePathError; any other exception falls
                // back to the live path without reporting.
                onTranslatePathError(matchedVolRoot, ex);
                return path;
            }
            catch
            {
                return path;
            }
        }

        /// <summary>
        /// Unlike InternalTranslatePath, this loop does not break, so the last matching CSV key is
        /// the one used.
        /// </summary>
        private void populateReverseVolumeMap(IEnumerable<Path> paths)
        {
            foreach (var path in paths)
            {
                var matchedVolRoot = path.VolumeRoot;
                if (_csvGuidPaths != null)
                {
                    foreach (var cPair in _csvGuidPaths)
                    {
                        if (path.IsSubPath(cPair.Key) || path.Equals(cPair.Key))
                        {
                            matchedVolRoot = cPair.Key;
                        }
                    }
                }

                // Keyed by the translated root. A root left untranslated maps to itself, which
                // makes reverse translation a no-op for it.
                reverseVolumeMap[TranslatePath(matchedVolRoot)] = matchedVolRoot;
            }
        }

        /// <summary>
        /// Looks up the path's own volume root; a path whose root is not in the map is returned
        /// unchanged.
        /// </summary>
        protected override Path InternalReverseTranslatePath(Path path)
        {
            var volRoot = path.VolumeRoot;
            Path outVolRoot;
            if (reverseVolumeMap.TryGetValue(volRoot, out outVolRoot))
            {
                return path.Reparent(volRoot, outVolRoot);
            }

            return path;
        }

        public override WriterMetadataCollection WriterMetadataCollection =>
            _vssSnapshot.GetVssBackup().GetWriterMetadata();

        public override Filter IncludeFilter => GetVssFileManager().IncludeFilter;

        public override Filter ExcludeFilter => GetVssFileManager().ExcludeFilter;

        public override Filter AlwaysCopyFilter => GetVssFileManager().AlwaysCopyFilter;

        public override IEnumerable<WildcardSelection> Exclusions => GetVssFileManager().Exclusions;

        public override IEnumerable<WildcardSelection> Inclusions => GetVssFileManager().Inclusions;

        public override void SetAllFailed()
        {
            GetVssFileManager()
                .SetAllFailed();
        }

        public override bool SetDirectoryFailed(Path directory)
        {
            return GetVssFileManager()
                .SetDirectoryFailed(directory);
        }

        public override bool SetFileFailed(Path file)
        {
            return GetVssFileManager()
                .SetFileFailed(file);
        }

        public override void VerifySnapshots(SnapshotVerifier verifier)
        {
            // The verifier receives the same writer metadata, translation function and file
            // manager used for the copy.
            verifier(WriterMetadataCollection, TranslatePath, GetVssFileManager());
        }

        public override WriterMetadata.Component WhoIncludesThis(Path path)
        {
            // The file manager is queried with the snapshot-side path.
            var translatedPath = TranslatePath(path);
            return GetVssFileManager()
                .WhoIncludesThis(translatedPath);
        }

        public override void BackupComplete<T, U>(Maybe<T> vssMetadataSaver, Maybe<U> vssBackupReporter)
        {
            // Set before the early returns, so Dispose never repeats the call, even when Init
            // never succeeded.
            _backupCompleteCalled = true;
            if (!_initialized)
            {
                return;
            }

            if (_vssSnapshot == null)
            {
                return;
            }

            // With no writers, component and metadata reporting is skipped, but the backup is
            // still completed below.
            if (!_vssSnapshot.NoWriters)
            {
                GetVssFileManager()
                    .VisitComponents((sender, args) =>
                    {
                        // Called once per visited component.
                        _watchdog?.Heartbeat(nameof(BackupComplete));
                        _vssSnapshot.GetVssBackup()
                            .SetBackupSucceeded(args.ComponentInfo, args.Status);
                        foreach (var reporter in vssBackupReporter)
                        {
                            reporter.AddComponent(args.ComponentInfo, args.Status);
                        }

                        // Only components whose status is not None are saved to the metadata
                        // saver.
                        if (args.Status != VssSuccessStatus.None)
                        {
                            foreach (var metadataSaver in vssMetadataSaver)
                            {
                                metadataSaver.SaveWriterComponent(args.ComponentInfo.WriterId,
                                    args.ComponentInfo.ComponentName,
                                    args.ComponentInfo.InstanceId, args.ComponentInfo.LogicalPath,
                                    args.ComponentInfo.Caption);
                            }
                        }
                    });

                foreach (var reporter in vssBackupReporter)
                {
                    foreach (var wm in WriterMetadataCollection.Writers)
                    {
                        _watchdog?.Heartbeat(nameof(BackupComplete));
                        // The description comes from the known writer GUID table, with the
                        // writer's own name evaluated lazily as a fallback.
                        var description =
                            VssFactory.VssApplicationSupport.WriterGuids.GetWriterDescription(wm.WriterId,
                                new Lazy<string>(() => wm.WriterName));
                        reporter.AddWriter(wm.WriterId, description, wm.IsSystemStateWriter);
                        foreach (var vInfo in ExpandedSelections)
                        {
                            // This sits inside the reporter loop, so writer names are saved only
                            // when both a reporter and a saver are supplied, and only for writers
                            // the expanded selections say are participating.
                            foreach (var metadataSaver in vssMetadataSaver)
                            {
                                if (vInfo.IsWriterParticipating(wm.WriterId))
                                {
                                    metadataSaver.SaveWriterName(wm.WriterId, description, wm.IsSystemStateWriter);
                                }
                            }
                        }
                    }
                }

                foreach (var metadataSaver in vssMetadataSaver)
                {
                    // Failures while saving the XML documents are logged and swallowed, so
                    // HasSystemStateBackup is still set afterwards.
                    try
                    {
                        metadataSaver.SaveBackupDocument(_vssSnapshot.GetVssBackup().SaveAsXML());
                        foreach (var metadata in _vssSnapshot.GetVssBackup().GetWriterMetadataXML())
                        {
                            metadataSaver.SaveWriterMetadata(metadata.Key, metadata.Value);
                        }
                    }
                    catch (System.Exception e)
                    {
                        LoggingHelper.LogError(e, nameof(BackupComplete) + " - TROUBLESHOOTING1");
                    }

                    metadataSaver.HasSystemStateBackup = GetVssFileManager()
                        .SystemStateBackupSuccessful;
                }
            }

            try
            {
                // Attempted whenever Init succeeded, whatever happened above; errors are logged,
                // not rethrown.
                _vssSnapshot.GetVssBackup()
                    .BackupComplete();
            }
            catch (System.Exception e)
            {
                LoggingHelper.LogError(e, nameof(BackupComplete) + " - TROUBLESHOOTING2");
            }
        }

        public override void Dispose()
        {
            if (!_backupCompleteCalled)
            {
                // Nothing for both arguments means only the final BackupComplete on the VSS backup
                // runs, with no reporting or saving.
                BackupComplete(Maybe<IVssMetadataSaver>.Nothing,
                    Maybe<IVssBackupReporter>.Nothing);
            }

            _vssSnapshot?.Dispose();
        }

        public override void InvokeFullCleanupOnDispose()
        {
            _vssSnapshot.InvokeFullCleanupOnDispose();
        }

        public override IEnumerable<Path> GetInvalidVolumes()
        {
            // Before Init there is no snapshot to ask, so no volumes are reported.
            if (!_initialized)
            {
                return Enumerable.Empty<Path>();
            }

            return _vssSnapshot.GetInvalidVolumes()
                .Select(v => Path.FromStringPath(v));
        }

        public override Maybe<IVssExpandedSelections> ExpandedSelections => _expandedSelections.Value;

        private VssFileManager GetVssFileManager()
        {
            return _vssFileManager.Value;
        }

        /// <summary>
        /// Maps snapshot volume roots back to live roots; filled by populateReverseVolumeMap.
        /// </summary>
        private Dictionary<Path, Path> reverseVolumeMap = new Dictionary<Path, Path>();
        /// <summary>
        /// Maps each supported CSV path to its volume GUID path, which always ends in a backslash;
        /// it is null until Init runs.
        /// </summary>
        private Dictionary<Path, string> _csvGuidPaths;
        private ClusterSharedVolumeCollection _csvCollection;
        private readonly OperationWatchdog _watchdog;
        private readonly VssSnapshot _vssSnapshot;
        private readonly Lazy<VssFileManager> _vssFileManager;
        private readonly Lazy<Maybe<IVssExpandedSelections>> _expandedSelections;
        /// <summary>
        /// True only after Init has started and not failed; it gates translation, reporting and
        /// invalid-volume queries.
        /// </summary>
        private bool _initialized;
        private bool _backupCompleteCalled;
    }
}
