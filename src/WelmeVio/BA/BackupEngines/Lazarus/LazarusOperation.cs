using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupEngines.Lazarus
{
	/// <summary>
	/// Stages reported while backing up volumes. Per-volume steps use 0 to 14, session-level
	/// signals start at 100, and every value must stay below Undefined.
	/// </summary>
	[LocalizedSetting]
	public enum LazarusOperation
	{
		/// <summary>
		/// Zero is the default, so an unset operation reads as None.
		/// </summary>
		[Description("None")]
		None = 0, // Nothing special going on
		[Description("Creating VSS snapshot")]
		CreateSnapshot = 1,
		[Description("Creating virtual disk")]
		CreateVirtualDisk = 2,
		[Description("Creating partition")]
		CreatePartitions = 3,
		[Description("Backing up volume")]
		CopyingData = 4,
		[Description("Verifying volume backup")]
		Verification = 5,
		[Description("Checking for changed files")]
		DiffFiles = 6,		
		/// <summary>
		/// Done ends one volume only; the session end is SessionFinished or FinalizingBackup.
		/// </summary>
		[Description("Finished backing up volume")]
		Done = 7,
		[Description("Using image as parent")]
		UseImageAsParent = 8,
		[Description("Creating VMD started")]
		CreatingVmdStart = 9,
		[Description("Creating VMD finished")]
		CreatingVmdEnd = 10,
		/// <summary>
		/// The four reverse incremental stages run in numeric order from start to finished.
		/// </summary>
		[Description("Creating reverse incremental started")]
		CreatingReverseIncrementalStart = 11,
		[Description("Creating reverse incremental copying")]
		CreatingReverseIncrementalCopying = 12,
		[Description("Creating reverse incremental merging")]
		CreatingReverseIncrementalMerging = 13,
		[Description("Creating reverse incremental finished")]
		CreatingReverseIncrementalEnd = 14,

		/// <summary>
		/// Indicates to backup workers that there are still more volumes to be backed up.
		/// </summary>
		[Description("Starting next volume")]
		StartNextVolume = 100,

		/// <summary>
		/// Indicates to the backup worker that the backup session state is to be updated
		/// </summary>
		[Description("Updating backup chains")]
		UpdatingChains = 101,

		/// <summary>
		/// Indicates to the backup worker that the backup session is completed
		/// </summary>
		[Description("Finished")]
		SessionFinished = 102,
		/// <summary>
		/// Indicates that the session is complete but that the engine is must still finalise 
		/// the backup (e.g. update chains etc.). The worker can reset the volume status from
		/// Paused to Idle.
		/// </summary>
		[Description("Finalizing backup.")]
		FinalizingBackup = 103,

		/// <summary>
		/// Undefined message from the engine
		/// </summary>
		[Description("")]
		Undefined = 10000	// Keep all LazarusOperation enum values under this value
	}
}
