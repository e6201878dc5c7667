namespace WelmeVio.BA.IO.DirectoryPicker {
	/// <summary>
	/// What the directory picker shows and lets the user pick.
	/// </summary>
	public class DirectoryPickerDisplayProperties {
		public DirectoryPickerDisplayProperties(bool showLocalDrives, bool showNetworkDrives, bool showOtherDrives, bool showVssWriters)
			: this(showLocalDrives, showNetworkDrives, showOtherDrives, showVssWriters, true, false, true) {
		}

		public DirectoryPickerDisplayProperties(bool showLocalDrives, bool showNetworkDrives, bool showOtherDrives, bool showVssWriters,
			bool allowNestedSelections, bool volumesSelection, bool showDriveLabel) {
			ShowLocalDrives = showLocalDrives;
			ShowNetworkDrives = showNetworkDrives;
			ShowOtherDrives = showOtherDrives;
			ShowVssWriters = showVssWriters;
			AllowNestedSelections = allowNestedSelections;
			VolumesSelection = volumesSelection;
			ShowDriveLabel = showDriveLabel;
		}

		public bool ShowLocalDrives { get; set; }
		public bool ShowNetworkDrives { get; set; }
		public bool ShowOtherDrives { get; set; }
		public bool ShowVssWriters { get; set; }
		public bool AllowNestedSelections { get; set; }
		/// <summary>
		/// Drives are picked as whole volumes rather than as folders.
		/// </summary>
		public bool VolumesSelection { get; set; }
		public bool ShowDriveLabel { get; set; }
		public bool ShowCriticalVolumes { get; set; }
		public bool ShowRequiredVolumes { get; set; }
		public bool GranularVssAllowed { get; set; }
		public bool HighlightHyperV { get; set; }
		public bool ShowOnlyFixedDrives { get; set; }
		public bool ShowOnlyServerFileSystems { get; set; }
	}
}
