/*
 * Copy manager for a normal copy that keeps paths unchanged in both directions and leaves
 * initialisation, failure marking, completion and disposal as no-ops. When writer metadata is
 * supplied, it expands any VSS selections against it and builds a VssFileManager in online-restore
 * mode, which then supplies the filters and wildcard selections; without metadata those members
 * fall back to fixed defaults.
 */
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Replicator.ClusterSharedVolume;
using WelmeVio.Functional;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;

namespace WelmeVio.Replicator
{
	/// <summary>
	/// Copy manager for doing a normal copy
	/// </summary>
	internal class NormalCopyManager : CopyManager
	{
		private readonly IVssFileManager vssFileManager;
		private readonly WriterMetadataCollection writerMetadataCollection;
		private readonly Maybe<IVssExpandedSelections> expandedSelections;

		public override void Init( IEnumerable<Path> paths, Maybe<ClusterSharedVolumeCollection> csvCollection, System.Threading.CancellationToken cancellationToken ) { }

		public NormalCopyManager( WriterMetadataCollection writerMetadataCollection, Maybe<IVssSelections> mVssSelections )
		{
			// With null metadata vssFileManager stays null, so the getters below return their
			// defaults.
			if( writerMetadataCollection != null )
			{
				this.writerMetadataCollection = writerMetadataCollection;

				// ExpandSelections runs only when selections are present.
				expandedSelections = mVssSelections.Map( writerMetadataCollection.ExpandSelections );

				vssFileManager = new VssFileManager( expandedSelections, writerMetadataCollection, TranslatePath, VssFileManager.Mode.OnlineRestore );
			}
		}

		/// <summary>
		/// No metadata and no selections: IncludeFilter yields Filter.False and ExcludeFilter
		/// Filter.True.
		/// </summary>
		public NormalCopyManager() :
			this( null, Maybe<IVssSelections>.Nothing )
		{ }

		protected override Path InternalTranslatePath( Path path )
		{
			return path;
		}

		protected override Path InternalReverseTranslatePath( Path path )
		{
			return path;
		}

		/// <summary>
		/// Without metadata a new collection is built on each call, so callers never get null.
		/// </summary>
		public override WriterMetadataCollection WriterMetadataCollection { get { return this.writerMetadataCollection ?? new WriterMetadataCollection(); } }

		public override Filter IncludeFilter
		{
			get { return vssFileManager?.IncludeFilter ?? Filter.False; }
		}

		public override Filter ExcludeFilter
		{
			get { return vssFileManager?.ExcludeFilter ?? Filter.True; }
		}

		public override Filter AlwaysCopyFilter
		{
			get { return vssFileManager?.AlwaysCopyFilter ?? Filter.False; }
		}

		public override IEnumerable<WildcardSelection> Exclusions { get { return vssFileManager?.Exclusions ?? Enumerable.Empty<WildcardSelection>(); } }
		public override IEnumerable<WildcardSelection> Inclusions { get { return vssFileManager?.Inclusions ?? Enumerable.Empty<WildcardSelection>(); } }

		public override void BackupComplete<T, U>( Maybe<T> vssMetadataSaver, Maybe<U> vssBackupReporter )
		{
		}

		public override void Dispose()
		{
		}

		public override void SetAllFailed()
		{
		}

		/// <summary>
		/// Failures are not tracked here; both methods return false for any path.
		/// </summary>
		public override bool SetDirectoryFailed( Path directory )
		{
			return false;
		}

		public override bool SetFileFailed( Path file )
		{
			return false;
		}

		public override void VerifySnapshots( SnapshotVerifier verifier ) { }

		/// <summary>
		/// No path is attributed to a writer component.
		/// </summary>
		public override WriterMetadata.Component WhoIncludesThis( Path path )
		{
			return null;
		}

		public override Maybe<IVssExpandedSelections> ExpandedSelections => expandedSelections;
	}
}
