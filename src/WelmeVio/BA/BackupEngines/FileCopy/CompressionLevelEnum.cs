namespace WelmeVio.BA.BackupEngines.FileCopy
{
	/// <summary>Compression levels for compressed file copy</summary>
	public enum CompressionLevelEnum
	{
		/// <summary>Low compression</summary>
		Low = 1,
		/// <summary>Normal compression</summary>
		Normal = 3,
		/// <summary>High compression</summary>
		High = 5
	}
}
