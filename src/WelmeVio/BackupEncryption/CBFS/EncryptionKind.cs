namespace WelmeVio.BackupEncryption.CBFS
{
	/// <summary>
	/// How a destination's backup data is stored: as it is, or encrypted through the encrypting
	/// file system.
	/// </summary>
	public enum EncryptionKind
	{
		ClearText,
		EncryptedWithCBFS
	}
}
