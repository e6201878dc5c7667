namespace WelmeVio.BA.BackupEngines
{
	/// <summary>
	/// Marks an engine whose options offer the encryption of its backups (the zip engine).
	/// </summary>
	public interface IEncryptionUIEnabled
	{
	}
}
