using System;
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	public class SynchronizationOptions : ICloneable
	{
		public SynchronizationOptions()
		{
			PreviewOnly = false;
			PerformRefresh = true;
			AllowDeletions = false;
			AllowCreations = true;
			AutoConflictResolution = false;
			CompareFileData = true;
			RecurseIntoSubFolders = true;
			ProcessUnnecessaryFolders = true;
			// OnProgression divides by this value plus one, so 65535 fires about every 65536
			// bytes.
			ByteProgressionTriggerThreshold = 65535;
			TrackOverallProgression = false;
			UseMetaData = true;
		}
		
		/// <summary>
		/// Copies every field, so the clone does not share state with the source.
		/// </summary>
		public SynchronizationOptions(SynchronizationOptions options)
		{
			options.CopyTo(this);
		}
		public object Clone()
		{
			return new SynchronizationOptions(this);
		}
		public void CopyTo(SynchronizationOptions options)
		{
			options.PreviewOnly = this.PreviewOnly;
			options.PerformRefresh = this.PerformRefresh;
			options.AllowDeletions = this.AllowDeletions;
			options.AllowCreations = this.AllowCreations;
			options.AutoConflictResolution = this.AutoConflictResolution;
			options.CompareFileData = this.CompareFileData;
			options.RecurseIntoSubFolders = this.RecurseIntoSubFolders;
			options.ProcessUnnecessaryFolders = this.ProcessUnnecessaryFolders;
			options.ByteProgressionTriggerThreshold = this.ByteProgressionTriggerThreshold;
			options.TrackOverallProgression = this.TrackOverallProgression;
			// TrackOverallProgression is private, yet it is still copied so clones keep it.
			options.UseMetaData = UseMetaData;
		}
		
		/// <summary>
		/// resets the options to default settings.
		/// </summary>
		public void Reset()
		{
			// Copies from a shared static instance. Changes made through Default therefore change
			// what Reset restores.
			m_default.CopyTo(this);
		}
		
		/// <summary>
		/// returns the default options settings.
		/// </summary>
		public static SynchronizationOptions Default
		{
			get
			{
				return m_default;
			}
		}

		/// <summary>
		/// The preview only option will determine whether the synchronization actions should
		/// actually be performed, or only simulated. This feature is useful if you first want
		/// to see what kind of work a synchronization might do.
		/// This option is ignored for AutoConflictResolution option.
		/// The default is false, that is, synchronization actions are performed.
		/// </summary>
		public bool PreviewOnly;
		/// <summary>
		/// The perform refresh option determines whether files versions should be updated when
		/// they are out of date with a next synchronization action.
		/// If this option is true, all versions of the same files are checked before synchronization
		/// starts. If at least one of the files has a different version, the out of date files will
		/// be replaced with the newer files, and the other files will be replaced with the newest file.
		/// This process is also known as refreshing files.
		/// If the option is false, the refresh is ignored, and conflicts and out of date files will
		/// be dealt with one at a time; if a conflict resolution is performed, redundant copies may occur.
		/// This option is ignored for AutoConflictResolution option.
		/// The default option is true.
		/// </summary>
		public bool PerformRefresh;
		/// <summary>
		/// The allow deletions option determines whether items that don't exist in the master collection
		/// should be deleted. The default option is false, that is, files will not be deleted.
		/// This option is ignored for AutoConflictResolution option.
		/// </summary>
		public bool AllowDeletions;
		/// <summary>
		/// The allow creations option determines whether items that exist in the master collection
		/// and are not present in the other collections should be created.
		/// The default options is true, that is, files will be created.
		/// This option is ignored for AutoConflictResolution option.
		/// </summary>
		public bool AllowCreations;
		/// <summary>
		/// The auto conflict resolution option is used to make the synchronization components automatically
		/// choose a master file when only the last modification date conflicts occur.
		/// This option is useful when you don't want to wait for a user notification, but want to
		/// automatically select a master file and potentially copy files or delete somes.
		/// This option overrides PreviewOnly, PerformRefresh, AllowDeletions and AllowCreations.
		/// The default option is false.
		/// </summary>
		public bool AutoConflictResolution;
		/// <summary>
		/// The compare file data option determines whether the synchronization engine compares file data
		/// or only the items last modification dates. This option is useful to override the default
		/// comparison algorithms.
		/// The default option is true.
		/// </summary>
		public bool CompareFileData;
		/// <summary>
		/// The recurse into sub folders determines whether to recurse into sub folders or not.
		/// Recursion is allowed by default.
		/// </summary>
		public bool RecurseIntoSubFolders;
		/// <summary>
		/// The save synchronization results determines whether to record synchronization results or not.
		/// The results are recorded by default.
		/// </summary>
		public bool UseMetaData;

		/// <summary>
		/// The ProcessUnnecessaryFolders option will determine whether the synchronization engine
		/// will process all folders, or only the necessary ones. The default value
		/// of this option is true.
		/// </summary>
		public bool ProcessUnnecessaryFolders;

		/// <summary>
		/// The ByteProgressionTriggerThreshold option levels specifies how much bytes must be treated until
		/// the synchronization progression event triggers. This will enable a regular feedback to the user.
		/// The default number of bytes is 65535.
		/// </summary>
		public long ByteProgressionTriggerThreshold;
		private bool TrackOverallProgression;

		private static SynchronizationOptions m_default = new SynchronizationOptions();
	}
}
