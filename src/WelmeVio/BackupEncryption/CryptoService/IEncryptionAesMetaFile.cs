using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.KeyManagement;

namespace WelmeVio.BackupEncryption.CryptoService {
	/// <summary>
	/// The meta file beside an encrypted file: its plain length and its master key, encrypted
	/// with the password.
	/// </summary>
	public interface IEncryptionAesMetaFile {
		int Version { get; }
		long UserDataLengthBytes { get; set; }
		EncryptionAesMasterEncryptionKeyInfo MasterEncryptionKeyInfo { get; }
		EncryptionAesSettings Settings { get; }
		bool IsChanged { get; }
		void Save();
		void Load();
		void SaveForFile(string filePath);
		int Delete();
		void ChangePasswordAndSave(string newPassword);
	}
}
