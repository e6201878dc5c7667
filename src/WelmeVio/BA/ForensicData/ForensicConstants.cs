namespace WelmeVio.BA.ForensicData
{
	/// <summary>
	/// Container class for constants that are used as part of the ForensicBackup execution
	/// </summary>
	public class ForensicConstants
	{
		/// <summary>
		/// The name for the forensics zip file when the forensics info is to be included in the
		/// backup uploaded to the cloud
		/// </summary>
		public const string ForensicsFileNameForCloudBackup = "Forensics.zip";
	}
}
