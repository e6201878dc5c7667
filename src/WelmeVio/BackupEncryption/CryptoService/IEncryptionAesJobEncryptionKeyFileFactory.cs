using WelmeVio.BackupEncryption.Configuration;

namespace WelmeVio.BackupEncryption.CryptoService {
	public interface IEncryptionAesJobEncryptionKeyFileFactory {
		IEncryptionAesJobEncryptionKeyFile CreateAesJobEncryptionKeyFile(EncryptionAesJobEncryptionKeySettings settings);
	}
}
