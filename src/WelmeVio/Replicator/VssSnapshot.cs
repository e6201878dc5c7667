/*
 * Wraps one VSS backup session: volumes and writer selections are registered, a snapshot set is
 * created with retries, and each added volume's snapshot device name is recorded. The backup
 * object is created lazily from the options on first use. The volume list is also lazy, so its
 * IsValueCreated check tells whether any volume has been added. Volumes and/or selections must be
 * added before DoSnapshot, which returns without work when neither has been added. Afterwards
 * GetVssName and GetInvalidVolumes read the recorded names and ids, and disposal releases the
 * backup, deleting snapshots if full cleanup was requested.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Config;
using WelmeVio.Diagnostics;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Text;
using WelmeVio.VSSInterop;
using System.Linq;
using System.Threading;

namespace WelmeVio.Replicator
{
    public sealed class VssSnapshot : DisposableObject
    {
        #region Embedded Types

        /// <summary>
        /// Per-volume record: SnapshotId comes from AddVolume, and VssName stays empty until a
        /// successful DoSnapshot fills in the snapshot device name.
        /// </summary>
        private class VssSnapshotVolume
        {
            public Guid SnapshotId { get; set; } = Guid.Empty;
            public string VolumeName { get; set; }
            public string VssName { get; set; } = string.Empty;
        }

        #endregion Embedded Types

        private readonly IVssSnapshotOptionsReadOnly _options;
        private readonly OperationWatchdog _watchdog;
        private readonly Lazy<IVssBackup> _vssBackup;
        /// <summary>
        /// Holds only volumes whose AddVolume call succeeded; GetVssName, DoSnapshot and
        /// GetInvalidVolumes skip it entirely while it has never been created.
        /// </summary>
        private readonly Lazy<List<VssSnapshotVolume>> _addedVolumes;
        /// <summary>
        /// These two flags gate DoSnapshot; AddVolumes sets the first and AddSelections sets the
        /// second.
        /// </summary>
        private bool _addedVolume;
        private bool _addedSelections;
        /// <summary>
        /// Set by InvokeFullCleanupOnDispose; makes Cleanup delete snapshots even when the options
        /// asked to keep them.
        /// </summary>
        private bool _fullCleanupOnDispose;

        /// <summary>
        /// The watchdog may be null; every heartbeat call on it is null-conditional.
        /// </summary>
        public VssSnapshot(IVssSnapshotOptionsReadOnly options, OperationWatchdog watchdog)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            this._options = options;
            this._watchdog = watchdog;
            // Deferred so no backup object exists until a method needs it; Cleanup disposes it
            // only if it was created.
            this._vssBackup = new Lazy<IVssBackup>(() => CreateVssBackup(this._options));
            this._addedVolumes = new Lazy<List<VssSnapshotVolume>>(() => new List<VssSnapshotVolume>());
        }

        public bool NoWriters => this._options.NoWriters;

        /// <summary>
        /// For a volume added here, returns its recorded name, matched case-insensitively under the
        /// current culture, which is still empty before a successful DoSnapshot. Any other volume
        /// is resolved by the backup object, creating it if needed.
        /// </summary>
        public string GetVssName(string volumeName)
        {
            ExceptionIfDisposed();

            // Search for the specified volume to check if it has been added
            // to the snapshot and if so return it, otherwise ask VSS for it
            if (this._addedVolumes.IsValueCreated)
            {
                var volumeInfo
                    = this._addedVolumes.Value.FirstOrDefault(vi => string.Compare(vi.VolumeName, volumeName, StringComparison.CurrentCultureIgnoreCase) == 0);
                if (volumeInfo != null)
                {
                    return volumeInfo.VssName;
                }
            }

            return this._vssBackup.Value.GetDeviceName(volumeName);
        }

        public IVssBackup GetVssBackup()
        {
            ExceptionIfDisposed();
            return this._vssBackup.Value;
        }

        public void InvokeFullCleanupOnDispose()
        {
            this._fullCleanupOnDispose = true;
        }

        /// <summary>
        /// Registers each volume, skipping those no provider supports, and retries a failing
        /// AddVolume up to VSSSnapshotAddRetriesNumber attempts (default 1, values below 1 become
        /// 1). With 3 attempts the waits are 5000 then 10000 ms, and no wait follows the last
        /// failure. If all attempts fail, the exception from the first failed attempt is rethrown
        /// and later volumes are not processed. Returns whether any volume was added over the
        /// object's lifetime, not just in this call.
        /// </summary>
        private bool AddVolumes(IEnumerable<VssSnapshotVolume> volumes, CancellationToken cancellationToken)
        {
            ExceptionIfDisposed();
            if (volumes == null) throw new ArgumentNullException(nameof(volumes));

            foreach (VssSnapshotVolume volume in volumes)
            {
                // The device name is only known after the snapshot, so it is reset here and filled
                // in by DoSnapshot.
                volume.VssName = string.Empty;
                if (!this._vssBackup.Value.IsVolumeSupported(volume.VolumeName))
                {
                    LoggingHelper.LogDebug(this, $"No available VSS provider supports snapshots of volume \"{volume.VolumeName}\".");
                    continue;
                }

                LoggingHelper.LogDebug(this, $"Adding snapshot for volume \"{volume.VolumeName}\".");
                // One heartbeat per volume, before its add attempts begin.
                _watchdog?.Heartbeat();

                int retriesNumber
                    = ConfigHelper.GetPropertyAsInt("",
                        "VSSSnapshotAddRetriesNumber", 1);
                if (retriesNumber <= 0) retriesNumber = 1;

                int retrySleepTime = 5000;

                bool volumeAdded = false;
                Exception lastException = null;
                while (retriesNumber > 0)
                {
                    // Checked before each attempt; Thread.Sleep below is not cancellable, so a
                    // cancel during a wait takes effect on the next attempt.
                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        volume.SnapshotId = this._vssBackup.Value.AddVolume(volume.VolumeName);
                        volumeAdded = true;

                        break;
                    }
                    catch (Exception e)
                    {
                        LoggingHelper.LogError(e, $"Failed adding volume '{volume.VolumeName}' to snapshot");

                        retriesNumber--;
                        if (retriesNumber > 0)
                        {
                            System.Threading.Thread.Sleep(retrySleepTime);
                        }
                        retrySleepTime *= 2;

                        // Preserve the original add-volume failure so it can be rethrown.
                        lastException ??= e;
                    }
                }

                if (volumeAdded)
                {
                    this._addedVolume = true;
                    // Only added volumes reach the list, so unsupported volumes never get a
                    // VssName and never appear in GetInvalidVolumes.
                    this._addedVolumes.Value.Add(volume);
                }
                else
                {
                    if (lastException != null) throw lastException;
                    throw new InvalidOperationException($"{"volumeSnapshotException"} is null");
                }
            }
            return this._addedVolume;
        }

        /// <summary>
        /// A null selection set returns false without creating or touching the backup, and with
        /// NoWriters set the call throws. The flag keeps only the latest result, so a later call
        /// returning false clears an earlier true.
        /// </summary>
        public bool AddSelections(IVssExpandedSelections expandedSelections)
        {
            ExceptionIfDisposed();
            if (expandedSelections == null) return false;
            if (NoWriters) throw new InvalidOperationException(nameof(NoWriters));
            this._addedSelections = this._vssBackup.Value.AddSelections(expandedSelections);
            return this._addedSelections;
        }

        /// <summary>
        /// Creates the snapshot set, trying up to VSSSnapshotRetriesNumber times (default 3, values
        /// below 1 become 1), which with the defaults waits 5000 then 10000 ms between attempts. A
        /// SnapshotException with the code checked below stops retrying at once and is the one
        /// rethrown. On success every added volume gets its device name and has its properties
        /// logged.
        /// </summary>
        public void DoSnapshot(CancellationToken cancellationToken)
        {
            ExceptionIfDisposed();

            // Skip the expensive snapshot when there is nothing to snapshot
            if (!this._addedVolume && !this._addedSelections) return;

            int retriesNumber
                = ConfigHelper.GetPropertyAsInt("",
                    "VSSSnapshotRetriesNumber", 3);
            if (retriesNumber <= 0) retriesNumber = 1;

            int retrySleepTime = 5000;

            bool snapshotDone = false;
            Exception lastException = null;
            while (retriesNumber > 0)
            {
                // One heartbeat per attempt, so waits between retries do not leave the watchdog
                // without progress.
                _watchdog?.Heartbeat();
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // Test-only simulated provider veto, enabled by a registry-only key.
                    if (((IConfigHelper)ConfigHelper.RegistryOnly).GetPropertyAsBool("", "TestSnapshotProviderVeto", false))
                    {
                        // This code differs from the fail-fast code below, so the simulated
                        // failure goes through the normal retry path.
                        throw new SnapshotException(-2147212538, "TEST-ONLY: simulated provider veto (TestSnapshotProviderVeto).");
                    }
                    this._vssBackup.Value.DoSnapshot();

                    snapshotDone = true;

                    break;
                }
                catch (Exception e)
                {
                    LoggingHelper.LogError(e, "Failed creating snapshot");

                    // This error code is not retried; fail fast.
                    if (e is SnapshotException snapshotException &&
                        snapshotException.ErrorCode == -2147212513)
                    {
                        lastException = e;
                        break;
                    }

                    retriesNumber--;
                    if (retriesNumber > 0)
                    {
                        System.Threading.Thread.Sleep(retrySleepTime);
                    }
                    retrySleepTime *= 2;

                    // Preserve the original snapshot failure so it can be rethrown.
                    lastException ??= e;
                }
            }

            if (snapshotDone)
            {
                if (this._addedVolumes.IsValueCreated)
                {
                    foreach (var volume in this._addedVolumes.Value)
                    {
                        // Device names are queried only after the set exists; this is what turns
                        // the empty VssName into the value GetVssName returns.
                        volume.VssName = this._vssBackup.Value.GetDeviceName(volume.VolumeName);
                        this.LogVolumeInformation(volume);
                    }
                }
            }
            else
            {
                if (lastException != null) throw lastException;
                throw new InvalidOperationException($"{"snapshotException"} is null");
            }
        }

        /// <summary>
        /// Does nothing for an empty volume list, even when selections are given; otherwise adds
        /// volumes, then selections, then snapshots, the order DoSnapshot depends on.
        /// </summary>
        public void DoSnapshot(IEnumerable<string> volumes, IVssExpandedSelections expandedSelections, CancellationToken cancellationToken)
        {
            ExceptionIfDisposed();
            if (volumes == null) throw new ArgumentNullException(nameof(volumes));

            if (!volumes.IsEmpty())
            {
                // Fresh records are built per call, and AddVolumes enumerates this projection
                // once.
                this.AddVolumes(volumes.Select(v => new VssSnapshotVolume { VolumeName = v }), cancellationToken);
                this.AddSelections(expandedSelections);
                this.DoSnapshot(cancellationToken);
            }
        }

        /// <summary>
        /// Iterator method: the disposed check and all backup queries run only when the result is
        /// enumerated. A volume is reported when it has no snapshot id, when GetSnapshotProperties
        /// returns null, or when that call throws, in which case the exception is logged and not
        /// rethrown.
        /// </summary>
        public IEnumerable<string> GetInvalidVolumes()
        {
            ExceptionIfDisposed();

            if (!this._addedVolumes.IsValueCreated) yield break;

            foreach (var volume in this._addedVolumes.Value)
            {
                bool valid = false;
                // Built once so the same text goes to both the error and the debug log.
                string msg = $"VSS snapshot {volume.VssName}:{volume.SnapshotId} for volume '{volume.VolumeName}' not found.";

                if (volume.SnapshotId != Guid.Empty)
                {
                    try
                    {
                        valid = this._vssBackup.Value.GetSnapshotProperties(volume.SnapshotId) != null;
                    }
                    catch (Exception e)
                    {
                        LoggingHelper.LogError(e, msg);
                    }
                }

                if (!valid)
                {
                    LoggingHelper.LogDebug(this, msg);

                    yield return volume.VolumeName;
                }
            }
        }

        protected override void Cleanup()
        {
            if (this._vssBackup.IsValueCreated)
            {
                if (this._fullCleanupOnDispose)
                {
                    // Overrides the DeleteSnapshots value that CreateVssBackup derived from
                    // KeepSnapshots.
                    this._vssBackup.Value.DeleteSnapshots = true;
                }
                this._vssBackup.Value.Dispose();
            }
        }

        /// <summary>
        /// DeleteSnapshots starts as the inverse of KeepSnapshots, and each writer failure callback
        /// is attached only when the options supply one.
        /// </summary>
        private static IVssBackup CreateVssBackup(IVssSnapshotOptionsReadOnly options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            var vssBackup
                = VssFactory.CreateForBackup(
                    options.NoWriters,
                    options.PersistentSnapshots,
                    options.ExposeSnapshots,
                    options.BackupType);

            vssBackup.DeleteSnapshots = !options.KeepSnapshots;

            if (options.WriterComponentFailureFunc != null)
            {
                vssBackup.OnWriterComponentFailure += options.WriterComponentFailureFunc;
            }

            if (options.WriterFailureFunc != null)
            {
                vssBackup.OnWriterFailure += options.WriterFailureFunc;
            }

            return vssBackup;
        }

        /// <summary>
        /// Called only after a successful snapshot; writes the volume-to-device line, then one
        /// debug line per snapshot property.
        /// </summary>
        private void LogVolumeInformation(VssSnapshotVolume volume)
        {
            LoggingHelper.LogDebug(this, StringHelper.FormatWith("Snapshot for volume \"{0}\" is \"{1}\"", new object[] { volume.VolumeName, volume.VssName }));

            var vssSnapshotProperties = this._vssBackup.Value.GetSnapshotProperties(volume.SnapshotId);
            LoggingHelper.LogDebug(this, $"    SnapshotId: {vssSnapshotProperties.SnapshotId}");
            LoggingHelper.LogDebug(this, $"    SnapshotSetId: {vssSnapshotProperties.SnapshotSetId}");
            LoggingHelper.LogDebug(this, $"    SnapshotsCount: {vssSnapshotProperties.SnapshotsCount}");
            LoggingHelper.LogDebug(this, $"    SnapshotDeviceObject: {vssSnapshotProperties.SnapshotDeviceObject}");
            LoggingHelper.LogDebug(this, $"    OriginalVolumeName: {vssSnapshotProperties.OriginalVolumeName}");
            LoggingHelper.LogDebug(this, $"    OriginatingMachine: {vssSnapshotProperties.OriginatingMachine}");
            LoggingHelper.LogDebug(this, $"    ServiceMachine: {vssSnapshotProperties.ServiceMachine}");
            LoggingHelper.LogDebug(this, $"    ExposedName: {vssSnapshotProperties.ExposedName}");
            LoggingHelper.LogDebug(this, $"    ExposedPath: {vssSnapshotProperties.ExposedPath}");
            LoggingHelper.LogDebug(this, $"    SnapshotAttributes: {vssSnapshotProperties.SnapshotAttributes}");
            LoggingHelper.LogDebug(this, $"    CreationTimestamp: {vssSnapshotProperties.CreationTimestamp}");
            LoggingHelper.LogDebug(this, $"    Status: {vssSnapshotProperties.Status}");
        }
    }
}
