namespace WelmeVio.BA.BackupEngines
{

	/// <summary>
	/// The NTFS state of a file or directory.
	/// </summary>
	public enum NTFSState
	{
		/// <summary>
		/// The file or directory is neither compressed nor encrypted.
		/// </summary>
		None,
		Compression,
		Encryption
	} //end enum NTFSState
}
