using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WelmeVio.Functional;
using WelmeVio.Replicator.ClusterSharedVolume;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.Replicator
{
    /// <summary>
    /// Where a replication reads from: the live volumes (NormalCopyManager) or their shadow
    /// copies (ShadowCopyManager), with the writers' include, exclude and always-copy filters.
    /// TranslatePath maps a source path to where it is read.
    /// </summary>
    public abstract class CopyManager : IDisposable
    {
        /// <summary>
        /// A shadow copy manager when the options ask for VSS, else one reading the live
        /// volumes; either is set up for the given source paths.
        /// </summary>
        public static CopyManager Create(Options options, IEnumerable<Path> paths, Maybe<ClusterSharedVolumeCollection> csvCollection)
        {
            CopyManager copyManager = options.UseVSS
                ? new ShadowCopyManager(options.SnapshotOptions.First(), options.VssSelections, null)
                : (CopyManager)new NormalCopyManager();
            try
            {
                copyManager.Init(paths, csvCollection, CancellationToken.None);
            }
            catch
            {
                copyManager.Dispose();
                throw;
            }
            return copyManager;
        }

        public event Action<Path, Exception> TranslatePathError;

        protected void onTranslatePathError(Path volume, Exception e)
        {
            TranslatePathError?.Invoke(volume, e);
        }

        /// <summary>
        /// Where set, paths are read through it instead (a backup read in place of the volumes).
        /// </summary>
        public IPathTranslator AlternativePathTranslator { get; set; }

        public Path TranslatePath(Path path)
        {
            return AlternativePathTranslator != null ? AlternativePathTranslator.TranslatePath(path) : InternalTranslatePath(path);
        }

        public Path ReverseTranslatePath(Path path)
        {
            return AlternativePathTranslator != null ? AlternativePathTranslator.ReverseTranslatePath(path) : InternalReverseTranslatePath(path);
        }

        protected abstract Path InternalTranslatePath(Path path);

        protected abstract Path InternalReverseTranslatePath(Path path);

        public abstract void Init(IEnumerable<Path> paths, Maybe<ClusterSharedVolumeCollection> csvCollection, CancellationToken cancellationToken);

        public abstract WriterMetadataCollection WriterMetadataCollection { get; }

        public abstract Filter IncludeFilter { get; }

        public abstract Filter ExcludeFilter { get; }

        public abstract Filter AlwaysCopyFilter { get; }

        public abstract IEnumerable<WildcardSelection> Exclusions { get; }

        public abstract IEnumerable<WildcardSelection> Inclusions { get; }

        public abstract Maybe<IVssExpandedSelections> ExpandedSelections { get; }

        public abstract void BackupComplete<T, U>(Maybe<T> vssMetadataSaver, Maybe<U> vssBackupReporter)
            where T : IVssMetadataSaver
            where U : IVssBackupReporter;

        public abstract void SetAllFailed();

        public abstract bool SetDirectoryFailed(Path directory);

        public abstract bool SetFileFailed(Path file);

        public abstract void VerifySnapshots(SnapshotVerifier verifier);

        public abstract WriterMetadata.Component WhoIncludesThis(Path path);

        public abstract void Dispose();

        /// <summary>
        /// Live volumes are always readable; only a snapshot can leave one out.
        /// </summary>
        public virtual bool IsVolumeSupported(string volume)
        {
            return true;
        }

        public virtual void SetUnsupportedVolume(string volume)
        {
        }

        public virtual void InvokeFullCleanupOnDispose()
        {
        }

        /// <summary>
        /// Volumes whose snapshot turned out unusable.
        /// </summary>
        public virtual IEnumerable<Path> GetInvalidVolumes()
        {
            return Enumerable.Empty<Path>();
        }
    }
}
