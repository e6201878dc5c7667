using WelmeVio.BackupEncryption.Configuration;

namespace WelmeVio.BackupEncryption.CryptoService {
	public interface IEncryptionAesMetaFileFactory {
		IEncryptionAesMetaFile CreateAesMetaFile(EncryptionAesSettings settings);
	}
}
