using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.KeyManagement;

namespace WelmeVio.BackupEncryption.CryptoService {
	/// <summary>
	/// A job's encryption key file: the job key, encrypted with the password.
	/// </summary>
	public interface IEncryptionAesJobEncryptionKeyFile {
		int Version { get; }
		EncryptionAesJobEncryptionKeyInfo JobEncryptionKeyInfo { get; }
		EncryptionAesJobEncryptionKeySettings Settings { get; }
		bool IsChanged { get; }
		void Save();
		void Load();
		int Delete();
		void ChangePasswordAndSave(string newPassword);
	}
}
