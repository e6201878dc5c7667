/*
 * Request model for a recovery: the catalogue and its password, the typed selections to recover,
 * the destination location, how existing files are overwritten, security and ownership options, a
 * reconstruction flag, an optional download speed cap and an alternate source.
 */
using WelmeVio.FileCatalogue;
using WelmeVio.Restore;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;


namespace WelmeVio.BA.WebAPI.Models
{
	/// <summary>
	/// One recovery selection: a selection type written by name and the included entries.
	/// </summary>
	public class RecoverySelection : ISelectionInclusions
	{
		[JsonConverter(typeof(StringEnumConverter))]
		public RecoverySelectionType SelectionType { get; set; }
		public IEnumerable<string> Inclusions { get; set; }
	}

	public class RecoverySelections
	{
		public string CatalogueId { get; set; }
		public string Password { get; set; }
		public bool RecoverToOriginalLocation { get; set; }
		public string AlternateLocation { get; set; }
		[JsonConverter(typeof(StringEnumConverter))]
		public OverwriteFileType OverwriteOption { get; set; }
		public bool RestoreSecurityAttributes { get; set; }
		public bool TakeOwnerShip { get; set; }

		public string CurrentUser { get; set; }

		public IEnumerable<RecoverySelection> Selections { get; set; }
		public bool IsReconstruction { get; set; }
		public bool DownloadSpeedLimitEnabled { get; set; }
		/// <summary>
		/// The limit is in bytes per second; as an int it cannot exceed int.MaxValue.
		/// </summary>
		public int DownloadSpeedLimit_BytesPerSecond { get; set; }
		/// <summary>
		/// Read through BackupDestinationConverter, so its DestinationType picks the subclass, and
		/// an unknown type makes deserialization throw.
		/// </summary>
		public BackupDestination AlternateSourceLocation { get; set; }
	}
}
