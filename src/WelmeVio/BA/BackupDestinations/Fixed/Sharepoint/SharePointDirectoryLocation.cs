using System;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations.Fixed.Sharepoint
{
	/// <summary>
	/// The medium of an embedded SharePoint backup: the directory its portal backups are written to.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.ByObjectState)]
	public class SharePointDirectoryLocation : FixedMediumLocation
	{
		public SharePointDirectoryLocation() : base() { }

		public SharePointDirectoryLocation(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}
}
