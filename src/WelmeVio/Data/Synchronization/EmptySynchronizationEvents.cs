/*
 * Supplies a synchronization events object that opts out of everything: each Wants flag reports
 * false and each matching handler has an empty body, so using it where events are expected
 * produces no reaction, even if a handler is called directly.
 */
using System.Windows.Forms;
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// It declares no fields and keeps no state, so any two instances behave identically.
	/// </summary>
	internal class EmptySynchronizationEvents: SynchronizationEvents
	{
		/// <summary>
		/// All eleven flags return false, so a caller that checks a flag before raising the
		/// matching event will skip that event.
		/// </summary>
		protected internal override bool WantsLoadingMetaData { get { return false; } }
		protected internal override bool WantsMetaDataLoaded { get { return false; } }
		protected internal override bool WantsSavingMetaData { get { return false; } }
		protected internal override bool WantsMetaDataSaved { get { return false; } }
		protected internal override bool WantsCompareFileData { get { return false; } }
		protected internal override bool WantsConflict { get { return false; } }
		protected internal override bool WantsGetSynchronizationFileFromFolder { get { return false; } }
		protected internal override bool WantsAnalysis { get { return false; } }
		protected internal override bool WantsFolderOperationAnalysis { get { return false; } }
		protected internal override bool WantsFolderSynchronizationProgression { get { return false; } }
		protected internal override bool WantsSynchronizationProgression { get { return false; } }

		/// <summary>
		/// Each handler pairs with one flag above and does nothing, leaving its event arguments
		/// untouched, so any values a caller reads back from e stay as the caller set them.
		/// </summary>
		protected internal override void OnLoadingMetaData(object sender, SynchronizationMetaDataLoadEventArgs e) {}
		protected internal override void OnMetaDataLoaded(object sender, SynchronizationMetaDataLoadEventArgs e) {}
		protected internal override void OnSavingMetaData(object sender, SynchronizationMetaDataEventArgs e) {}
		protected internal override void OnMetaDataSaved(object sender, SynchronizationMetaDataEventArgs e) {}
		protected internal override void OnCompareFileData(object sender, SynchronizationCompareFileDataEventArgs e) {}
		protected internal override void OnConflict(object sender, SynchronizationConflictEventArgs e) {}
		protected internal override void OnGettingSynchronizationFileFromFolder(object sender, GetSynchronizationFileFromFolderEventArgs e) {}
		protected internal override void OnAnalysis(object sender, SynchronizationAnalysisEventArgs e) {}
		protected internal override void OnFolderOperationAnalysis(object sender, SynchronizationFolderAnalysisEventArgs e) {}
		protected internal override void OnFolderSynchronizationProgression(object sender, FolderSynchronizationProgressionEventArgs e) {}
		protected internal override void OnSynchronizationProgression(object sender, SynchronizationProgressionEventArgs e) {}
	}
}
