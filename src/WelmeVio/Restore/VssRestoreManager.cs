using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.Restore
{
    /// <summary>
    /// The VSS manager of a restore of one catalogue. With no writer selected every file goes
    /// straight to its place; with writers selected their backed-up metadata says which files
    /// their components hold, and the writers are told before (PreRestore) and after
    /// (PostRestore) the files are put back.
    /// </summary>
    public class VssRestoreManager : IVssRestoreManager
    {
        readonly VssFileManager fileManager;
        readonly WriterMetadataCollection metadata;
        readonly IVssRestore vssRestore;
        readonly List<KeyValuePair<Path, RestoreAction>> atReboot = new List<KeyValuePair<Path, RestoreAction>>();

        public VssRestoreManager(IVssBackupSelections vssSelections, FileCatalogue.FileCatalogue catalogue)
        {
            metadata = new WriterMetadataCollection();
            // The catalogue holds the writers' metadata of a backup with VSS components.
            var metadataProvider = catalogue as IVssMetadataProvider;
            if (vssSelections != null && vssSelections.HasActiveSelections)
            {
                if (metadataProvider == null)
                {
                    EventLog.AlternateLog("VssRestoreManager", "The catalogue holds no VSS metadata: the selected writers' components are restored as plain files");
                }
                else
                {
                    var options = new VssFactory.GetMetadataOptions();
                    options.IncludeOnlyBackedUpComponents = true;
                    metadata = VssFactory.GetBackedUpMetadata(metadataProvider, options) ?? metadata;
                    vssRestore = VssFactory.CreateForRestore(metadataProvider, Maybe<IVssSelections>.Just(vssSelections));
                }
            }
            fileManager = new VssFileManager(Maybe<IVssExpandedSelections>.Just(vssSelections as IVssExpandedSelections),
                metadata, p => p, VssFileManager.Mode.OnlineRestore);
        }

        public event EventHandler<RestoreManager.ServiceEventArgs> AttemptingServiceStop;
        public event EventHandler<RestoreManager.ServiceEventArgs> AttemptingServiceStart;
        public event EventHandler<RestoreManager.ServiceEventArgs> ServiceStopped;
        public event EventHandler<RestoreManager.ServiceEventArgs> ServiceStarted;
        public event EventHandler<RestoreManager.ServiceErrorEventArgs> ServiceStartError;
        public event EventHandler<RestoreManager.ServiceErrorEventArgs> ServiceStopError;

        public IEnumerable<WildcardSelection> Inclusions { get { return fileManager.Inclusions; } }
        public IEnumerable<WildcardSelection> Exclusions { get { return fileManager.Exclusions; } }
        public Filter IncludeFilter { get { return fileManager.IncludeFilter; } }
        public Filter ExcludeFilter { get { return fileManager.ExcludeFilter; } }
        public Filter AlwaysCopyFilter { get { return fileManager.AlwaysCopyFilter; } }

        public bool RebootRequired { get { return atReboot.Count > 0; } }

        public bool SetDirectoryFailed(Path directory)
        {
            return fileManager.SetDirectoryFailed(directory);
        }

        public bool SetFileFailed(Path file)
        {
            return fileManager.SetFileFailed(file);
        }

        public void VisitComponents(EventHandler<VssComponentVisitorArgs> handler)
        {
            fileManager.VisitComponents(handler);
        }

        /// <summary>
        /// Tells the selected writers a restore begins (they stop what uses their files).
        /// </summary>
        public void StopServices()
        {
            TellWriters(vssRestore == null ? null : (Action)vssRestore.PreRestore, AttemptingServiceStop, ServiceStopped, ServiceStopError);
        }

        /// <summary>
        /// Tells the selected writers the files are back (they start again).
        /// </summary>
        public void StartServices()
        {
            TellWriters(vssRestore == null ? null : (Action)vssRestore.PostRestore, AttemptingServiceStart, ServiceStarted, ServiceStartError);
        }

        void TellWriters(Action step,
            EventHandler<RestoreManager.ServiceEventArgs> attempting,
            EventHandler<RestoreManager.ServiceEventArgs> done,
            EventHandler<RestoreManager.ServiceErrorEventArgs> failed)
        {
            if (step == null)
                return;
            var writers = metadata.Writers.ToList();
            foreach (var writer in writers)
                attempting?.Invoke(this, new RestoreManager.ServiceEventArgs(writer, writer.DisplayWriterName));
            try
            {
                step();
                foreach (var writer in writers)
                    done?.Invoke(this, new RestoreManager.ServiceEventArgs(writer, writer.DisplayWriterName));
            }
            catch (Exception ex)
            {
                foreach (var writer in writers)
                    failed?.Invoke(this, new RestoreManager.ServiceErrorEventArgs(writer, writer.DisplayWriterName, ex.Message));
            }
        }

        public RestoreAction GetRestoreAction(Path filePath)
        {
            return new RestoreAction(filePath);
        }

        /// <summary>
        /// A file that waits for the next start is first written beside its place.
        /// </summary>
        public Path GetTempRestorePath(RestoreAction restoreAction)
        {
            if (restoreAction.TryRestoreImmediate)
                return restoreAction.RestorePath;
            return restoreAction.RestorePath.Parent / new Path.Component(restoreAction.RestorePath.FileName.Name + ".restore");
        }

        public void AddRestoreAtReboot(Path tempPath, RestoreAction restoreAction)
        {
            if (restoreAction.RestoreAtReboot && tempPath != restoreAction.RestorePath)
                atReboot.Add(new KeyValuePair<Path, RestoreAction>(tempPath, restoreAction));
        }

        /// <summary>
        /// Leaves each waiting file to be moved to its place at the next start.
        /// </summary>
        public void FinaliseRestoreAtRebootActions()
        {
            foreach (var kvp in atReboot)
                new LocalFileReplicator(new Options()).MoveFileAtReboot(kvp.Key, kvp.Value.RestorePath);
        }
    }
}
