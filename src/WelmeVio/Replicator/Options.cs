using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.VSSInterop;

namespace WelmeVio.Replicator
{
    /// <summary>
    /// How a replication runs: what it selects, how it compares and copies, and whether it reads
    /// from a shadow copy. The defaults copy new and changed files with their times and
    /// attributes, overwrite older copies, and stop after 100 errors.
    /// </summary>
    [Serializable]
    public class Options
    {
        public enum ReparsePointActionEnum
        {
            /// <summary>Walk into the link as into a folder.</summary>
            Follow,
            /// <summary>Leave links out, without a word.</summary>
            Ignore,
            /// <summary>Leave links out and report each one.</summary>
            SkipAndWarn,
            /// <summary>Make the same link at the destination.</summary>
            Duplicate,
        }

        private readonly List<VssSnapshotOptions> snapshotOptions = new List<VssSnapshotOptions>();
        private readonly List<WildcardSelection> wildcardExclusions = new List<WildcardSelection>();
        private Filter specialFilesExcludeFilter = Filter.True;

        public Options()
        {
            var vssOptions = new VssSnapshotOptions();
            ChangeVssSnapshotOptions(vssOptions);
            snapshotOptions.Add(vssOptions);
        }

        /// <summary>
        /// Lets a kind of replication set its own snapshot options when they are made.
        /// </summary>
        protected virtual void ChangeVssSnapshotOptions(VssSnapshotOptions vssOptions)
        {
        }

        public IEnumerable<IVssSnapshotOptions> SnapshotOptions { get { return snapshotOptions; } }

        #region Selection

        public Maybe<IPathSelections> MaybeSelections { get; set; } = Maybe<IPathSelections>.Nothing;

        /// <summary>
        /// The selections as the user made them; read back as selections of paths.
        /// </summary>
        public ITraverserSelections Selections
        {
            set { MaybeSelections = value == null ? Maybe<IPathSelections>.Nothing : Maybe.Create<IPathSelections>(new PathSelections(value)); }
        }

        /// <summary>
        /// A .bks selections file to read the selections from instead.
        /// </summary>
        public Maybe<Path> MaybeBackupSelectionFile { get; set; } = Maybe<Path>.Nothing;

        public Maybe<IVssSelections> VssSelections { get; set; } = Maybe<IVssSelections>.Nothing;

        public IEnumerable<WildcardSelection> WildcardExclusions { get { return wildcardExclusions; } }

        public void AddFileExclusions(IEnumerable<IFileExclusionSelection> exclusions)
        {
            wildcardExclusions.AddRange(exclusions.Select(e => new WildcardSelection(e)));
        }

        /// <summary>
        /// Files of this name are never copied, wherever they are.
        /// </summary>
        public void AddSpecialFileNameExclusion(string fileName)
        {
            specialFilesExcludeFilter &= new IgnoreFileNameFilter(new Path.Component(fileName));
        }

        public Filter SpecialFilesExcludeFilter { get { return specialFilesExcludeFilter; } }

        public DateTime? ModifiedSince { get; set; }
        public DateTime? CreatedSince { get; set; }
        public TimeSpan? ModifiedRecent { get; set; }
        public TimeSpan? CreatedRecent { get; set; }

        /// <summary>
        /// Only files whose archive bit is set.
        /// </summary>
        public bool UseArchiveBit { get; set; }

        public uint? MaxDepth { get; set; }

        public bool IgnoreSystemVolumeInformationFolder { get; set; } = true;

        public ReparsePointActionEnum ReparsePointAction { get; set; } = ReparsePointActionEnum.SkipAndWarn;

        #endregion

        #region Comparing and copying

        public OperationType OperationType { get; set; } = OperationType.Copy;

        /// <summary>
        /// Replace a destination file that differs from the source.
        /// </summary>
        public bool OverWrite { get; set; } = true;

        /// <summary>
        /// Replace a destination file only when the source is newer.
        /// </summary>
        public bool UpdateOnly { get; set; }

        /// <summary>
        /// Copy every file, even where the destination compares equal.
        /// </summary>
        public bool AlwaysCopy { get; set; }

        /// <summary>
        /// Remove from the destination what is no longer in the source.
        /// </summary>
        public bool DeleteFiles { get; set; }

        public bool Move { get; set; }
        public bool MoveAtReboot { get; set; }

        /// <summary>
        /// Link unchanged files to the previous copy instead of copying them.
        /// </summary>
        public bool HardLink { get; set; }
        public bool PreserveHardLinks { get; set; }
        public int MaxLinkCount { get; set; }

        public bool CopyTimeStamps { get; set; } = true;
        public bool CopyAttributes { get; set; } = true;
        public bool UseHidden { get; set; } = true;
        public bool UseSystem { get; set; } = true;
        public bool ClearArchiveBit { get; set; }

        /// <summary>
        /// Write through the backup API, with security and alternate streams.
        /// </summary>
        public bool UseBackupWrite { get; set; }
        public bool UseBackupStreams { get; set; } = true;
        public bool DontCopyMainDataStream { get; set; }

        /// <summary>
        /// Write into the existing destination file rather than replacing it.
        /// </summary>
        public virtual bool InPlace { get; set; }

        public bool CalculateSourceFileHash { get; set; }
        public bool ReCreateIntegrityDatabase { get; set; }

        public bool TakeOwnership { get; set; }
        public string NewOwnerName { get; set; }

        public bool CreateDestinationParents { get; set; } = true;
        public bool CheckDestinationDiskSpace { get; set; } = true;
        public bool DestinationRequiresTimeoutProtection { get; set; }

        /// <summary>
        /// Log what would be done, and do nothing.
        /// </summary>
        public bool DryRun { get; set; }

        #endregion

        #region Shadow copies

        public bool UseVSS { get; set; }

        public bool NoWriters
        {
            get { return snapshotOptions.All(o => o.NoWriters); }
            set { snapshotOptions.ForEach(o => o.NoWriters = value); }
        }

        #endregion

        #region Reporting

        public int MaxErrors { get; set; } = 100;
        public bool Verbose { get; set; }
        public bool Quiet { get; set; }
        public bool ShowFullDestPathInErrorMessage { get; set; } = true;

        #endregion
    }
}
