using System.IO;

namespace WelmeVio.BackupEncryption.StreamManagement
{
	/// <summary>
	/// Opens a backup file as a stream that is encrypted on the way to the disk and decrypted on
	/// the way back, with the key kept in the file's meta file under the given password.
	/// </summary>
	public interface IBackupEncryptionStreamFactory
	{
		Stream CreateEncryptionStream(string filePath, string password, FileMode mode, FileAccess access);
	}
}
