namespace WelmeVio.BackupEncryption.CryptoService {
	public interface IEncryptionAesCryptoServiceFactory {
		IEncryptionAesCryptoService CreateEncryptionAesCryptoService(IEncryptionAesMetaFile metaFile);
	}
}
