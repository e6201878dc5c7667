using System;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupEngines.FileCopy {
	/// <summary>
	/// Type of NTFS attributes copy.
	/// </summary>
	[Serializable]
	public class NTFSAttributesCopyType {

		private CopyNTFSAttributesEnum copyType;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type">The type of copy.</param>
		public NTFSAttributesCopyType( CopyNTFSAttributesEnum type ) {
			copyType = type;
		}

		/// <summary>
		/// Get the type of copy.
		/// </summary>
		public CopyNTFSAttributesEnum CopyType {
			get { return copyType; }
		}

		/// <summary>
		/// Get the description of the type of copy.
		/// </summary>
		public string Description {
			// The description comes from the localized enum names, so it follows the UI language
			// rather than the enum identifier.
			get { return LocalizedEnums.ToString( copyType ); }
		}

		/// <summary>
		/// Get all types.
		/// </summary>
		/// <returns>An array of NTFS copy types.</returns>
		public static NTFSAttributesCopyType[] GetAllTypes() {
			// The order of this array is the order the choices are listed in. Each call returns
			// new instances.
			return new NTFSAttributesCopyType[] {
				new NTFSAttributesCopyType( CopyNTFSAttributesEnum.Always ),
				new NTFSAttributesCopyType( CopyNTFSAttributesEnum.VssOnly ),
				new NTFSAttributesCopyType( CopyNTFSAttributesEnum.Never )
			};
		}
	}
}
