namespace WelmeVio.BA.BackupEngines.FileCopy
{
	/// <summary>File formats for compressed file copy</summary>
	public enum CompressionFileFormatEnum 
	{
		/// <summary>Uses 7zip to create a .7z archive for every file. 2GB file size limit for unencrypted, 4GB for encrypted files</summary>
		SevenZip,
		/// <summary>Uses the .NET Standard Zip Library. No file size limit, but no preservation of Alternate Data Streams</summary>
		Zip64
	}
}
