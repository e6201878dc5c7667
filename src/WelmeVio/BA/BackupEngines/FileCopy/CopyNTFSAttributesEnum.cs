namespace WelmeVio.BA.BackupEngines.FileCopy
{
	using WelmeVio.Globalization;

	/// <summary>Types of Copy NTFS Attributes</summary>
	[LocalizedSetting]
	public enum CopyNTFSAttributesEnum
	{
		/// <summary>Always copy NTFS Attributes</summary>
		[Description("Always")]
		Always,
		/// <summary>Copy NTFS Attributes only for VSS Backups</summary>
		[Description("For backups of VSS applications")]
		VssOnly,
		/// <summary>Never copy NTFS Attributes</summary>
		[Description("Never")]
		Never
	}
}
