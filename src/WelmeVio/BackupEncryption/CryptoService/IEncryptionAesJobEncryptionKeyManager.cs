using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.Encryption;

namespace WelmeVio.BackupEncryption.CryptoService {
	public interface IEncryptionAesJobEncryptionKeyManager {
		Key GetJobEncryptionKeyToEncryptWith(EncryptionAesJobEncryptionKeySettings settings);
		Key GetJobEncryptionKeyToDecryptWith(EncryptionAesJobEncryptionKeySettings settings);
		void ChangePasswordAndSave(EncryptionAesJobEncryptionKeySettings settings, string newPassword);
	}
}
