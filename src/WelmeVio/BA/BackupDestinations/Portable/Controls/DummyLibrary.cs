using System;

namespace WelmeVio.BA.BackupDestinations.Portable.Controls {
	/// <summary>
	/// A dummy class to use in the combobox.
	/// </summary>
	[Serializable]
	public class DummyLibrary {
		private string name;
		private Guid libraryGuid;
		private Guid tapeDriveGuid;
		private bool hasValue;
		private bool isEditable;

		/// <summary>
		/// Constructor
		/// </summary>
		public DummyLibrary(string name, Guid libraryGuid, Guid tapeDriveGuid, bool hasValue, bool isEditable) {
			this.name = name;
			this.libraryGuid = libraryGuid;
			this.tapeDriveGuid = tapeDriveGuid;
			// HasValue is taken as given here, not derived from the name; it is recomputed only
			// when Name changes.
			this.hasValue = hasValue;
			this.isEditable = isEditable;
		}
		
		/// <summary>
		/// Indicates whether this object is editable or not
		/// </summary>
		public bool IsEditable {
			get { return isEditable; }
			set { isEditable = value; }
		}

		/// <summary>
		/// If the dummy has value.
		/// </summary>
		public bool HasValue {
			get {
				return hasValue;
			}
		}

		/// <summary>
		/// The text thath will be shown to the user.
		/// </summary>
		public string Name {
			get {
				return name;
			}
			set {
				if (name != value) {
					this.name = value;
					// Any rename clears both guids to Guid.Empty, so a changed name never keeps
					// the old library and drive.
					this.libraryGuid = new Guid();
					this.tapeDriveGuid = new Guid();
					// Same rule as the pool item: only an empty name clears HasValue, and
					// assigning the current name changes nothing.
					this.hasValue = name != string.Empty;
				}
			}
		}

		/// <summary>
		/// The guid of the tape library
		/// </summary>
		public Guid LibraryGuid {
			get {
				return libraryGuid;
			}
		}

		/// <summary>
		/// The guid of the tape drive in the library
		/// </summary>
		public Guid TapeDriveGuid {
			get {
				return tapeDriveGuid;
			}
		}


		/// <summary>
		/// The string representation is the only thing of the name
		/// </summary>
		public override string ToString() {
			// The combobox shows only the name, never the guids.
			return Name;
		}
	}
}
