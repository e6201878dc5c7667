using System;

using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// What the synchronizer does with an item. Negative values are actions held back by the
	/// options (no deletion, no creation).
	/// </summary>
	public enum SynchronizationAction
	{
		None = 0,
		Process = 1,
		CreateOrOverwriteWithMaster = 2,
		OverwriteAttributesOnly = 3,
		Delete = 4,
		SuspendedCreateOrOverwrite = -2,
		SuspendedDelete = -4
	}

	/// <summary>
	/// Why an item conflicts with the master item; an item may have several reasons.
	/// </summary>
	[Flags]
	public enum SynchronizationConflictReason
	{
		NoConflict = 0,
		ModifiedAfterLastSynchronization = 0x1,
		MoreRecentThanMaster = 0x2,
		SameDateAsMasterDifferentData = 0x4
	}

	/// <summary>
	/// What a synchronization did.
	/// </summary>
	[Flags]
	public enum SynchronizationResult
	{
		None = 0,
		ItemsSynchronized = 0x1,
		NoActionTaken = 0x2,
		AllFilesEqual = 0x4,
		ConflictsDetected = 0x8,
		SomeActionsSuspended = 0x10,
		SomeItemsDeleted = 0x20,
		SomeItemsFiltered = 0x40,
		Canceled = 0x80,
		MasterItemNotFound = 0x100,
		IrrelevantItemNotFound = 0x200,
		NoMasterItemChosen = 0x400,
		MetadataLoaded = 0x800,
		Preview = 0x1000,
		FileSynchronization = 0x2000,
		FolderSynchronization = 0x4000
	}

	public delegate void SynchronizationMetaDataLoadEventHandler(object sender, SynchronizationMetaDataLoadEventArgs e);

	public delegate void SynchronizationMetaDataEventHandler(object sender, SynchronizationMetaDataEventArgs e);

	public delegate void SynchronizationCompareFileDataEventHandler(object sender, SynchronizationCompareFileDataEventArgs e);

	public delegate void SynchronizationConflictEventHandler(object sender, SynchronizationConflictEventArgs e);

	public delegate void GetSynchronizationFileFromFolderEventHandler(object sender, GetSynchronizationFileFromFolderEventArgs e);

	public delegate void SynchronizationAnalysisEventHandler(object sender, SynchronizationAnalysisEventArgs e);

	public delegate void SynchronizationFolderAnalysisEventHandler(object sender, SynchronizationFolderAnalysisEventArgs e);

	public delegate void FolderSynchronizationProgressionEventHandler(object sender, FolderSynchronizationProgressionEventArgs e);

	public delegate void SynchronizationProgressionEventHandler(object sender, SynchronizationProgressionEventArgs e);

	/// <summary>
	/// Routes the events of a synchronization (metadata, file comparison, conflicts, analysis,
	/// progression) to the event receivers.
	/// </summary>
	public class SynchronizationEvents
	{
		/// <summary>
		/// The events of a synchronization nobody listens to.
		/// </summary>
		public static readonly SynchronizationEvents Empty = new EmptySynchronizationEvents();

		public event SynchronizationMetaDataLoadEventHandler LoadingMetaData;
		public event SynchronizationMetaDataLoadEventHandler MetaDataLoaded;
		public event SynchronizationMetaDataEventHandler SavingMetaData;
		public event SynchronizationMetaDataEventHandler MetaDataSaved;
		public event SynchronizationCompareFileDataEventHandler CompareFileData;
		public event SynchronizationConflictEventHandler Conflict;
		public event GetSynchronizationFileFromFolderEventHandler GettingSynchronizationFileFromFolder;
		public event SynchronizationAnalysisEventHandler Analysis;
		public event SynchronizationFolderAnalysisEventHandler FolderOperationAnalysis;
		public event FolderSynchronizationProgressionEventHandler FolderSynchronizationProgression;
		public event SynchronizationProgressionEventHandler SynchronizationProgression;

		/// <summary>
		/// Creates the session of one synchronization.
		/// </summary>
		public virtual SynchronizationEventsSession CreateSession(FileSystemEvents fileSystemEvents, object fileSystemEventsUserData, object sender, object synchronizationEventsUserData)
		{
			return new SynchronizationEventsSession(this, synchronizationEventsUserData, fileSystemEvents, fileSystemEventsUserData, sender);
		}

		protected internal virtual bool WantsLoadingMetaData { get { return LoadingMetaData != null; } }
		protected internal virtual bool WantsMetaDataLoaded { get { return MetaDataLoaded != null; } }
		protected internal virtual bool WantsSavingMetaData { get { return SavingMetaData != null; } }
		protected internal virtual bool WantsMetaDataSaved { get { return MetaDataSaved != null; } }
		protected internal virtual bool WantsCompareFileData { get { return CompareFileData != null; } }
		protected internal virtual bool WantsConflict { get { return Conflict != null; } }
		protected internal virtual bool WantsGetSynchronizationFileFromFolder { get { return GettingSynchronizationFileFromFolder != null; } }
		protected internal virtual bool WantsAnalysis { get { return Analysis != null; } }
		protected internal virtual bool WantsFolderOperationAnalysis { get { return FolderOperationAnalysis != null; } }
		protected internal virtual bool WantsFolderSynchronizationProgression { get { return FolderSynchronizationProgression != null; } }
		protected internal virtual bool WantsSynchronizationProgression { get { return SynchronizationProgression != null; } }

		protected internal virtual void OnLoadingMetaData(object sender, SynchronizationMetaDataLoadEventArgs e)
		{
			if (LoadingMetaData != null) LoadingMetaData(sender, e);
		}

		protected internal virtual void OnMetaDataLoaded(object sender, SynchronizationMetaDataLoadEventArgs e)
		{
			if (MetaDataLoaded != null) MetaDataLoaded(sender, e);
		}

		protected internal virtual void OnSavingMetaData(object sender, SynchronizationMetaDataEventArgs e)
		{
			if (SavingMetaData != null) SavingMetaData(sender, e);
		}

		protected internal virtual void OnMetaDataSaved(object sender, SynchronizationMetaDataEventArgs e)
		{
			if (MetaDataSaved != null) MetaDataSaved(sender, e);
		}

		protected internal virtual void OnCompareFileData(object sender, SynchronizationCompareFileDataEventArgs e)
		{
			if (CompareFileData != null) CompareFileData(sender, e);
		}

		protected internal virtual void OnConflict(object sender, SynchronizationConflictEventArgs e)
		{
			if (Conflict != null) Conflict(sender, e);
		}

		protected internal virtual void OnGettingSynchronizationFileFromFolder(object sender, GetSynchronizationFileFromFolderEventArgs e)
		{
			if (GettingSynchronizationFileFromFolder != null) GettingSynchronizationFileFromFolder(sender, e);
		}

		protected internal virtual void OnAnalysis(object sender, SynchronizationAnalysisEventArgs e)
		{
			if (Analysis != null) Analysis(sender, e);
		}

		protected internal virtual void OnFolderOperationAnalysis(object sender, SynchronizationFolderAnalysisEventArgs e)
		{
			if (FolderOperationAnalysis != null) FolderOperationAnalysis(sender, e);
		}

		protected internal virtual void OnFolderSynchronizationProgression(object sender, FolderSynchronizationProgressionEventArgs e)
		{
			if (FolderSynchronizationProgression != null) FolderSynchronizationProgression(sender, e);
		}

		protected internal virtual void OnSynchronizationProgression(object sender, SynchronizationProgressionEventArgs e)
		{
			if (SynchronizationProgression != null) SynchronizationProgression(sender, e);
		}
	}
}
