namespace WelmeVio.BA.BackupDestinations.Portable.Controls {
	/// <summary>
	/// A dummy class to use in the combobox.
	/// </summary>
	class DummyMediaPool {
		private string name;
		private bool hasValue;

		/// <summary>
		/// The string representation is the name.
		/// </summary>
		public override string ToString() {
			// ToString supplies the combobox display text, so a null Name shows as an empty item.
			return Name;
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
					// Renaming recomputes HasValue: an empty name marks a placeholder, any other
					// name a real selection; null also counts as having a value.
					this.hasValue = name != string.Empty;
				}
			}
		}

		/// <summary>
		/// Simple constructor
		/// </summary>
		/// <param name="name">The name</param>
		/// <param name="hasValue">If the dummy has value</param>
		public DummyMediaPool(string name, bool hasValue) {
			this.name = name;
			this.hasValue = hasValue;
		}
	}
}
