/*
 * Builds crypto services that all share the configuration provider captured at construction, each
 * paired with the meta file passed to the call.
 */
using WelmeVio.BackupEncryption.Configuration;

namespace WelmeVio.BackupEncryption.CryptoService {
	/// <summary>
	/// Encryption AES Crypto Service factory
	/// </summary>
	internal class EncryptionAesCryptoServiceFactory: IEncryptionAesCryptoServiceFactory {
		/// <summary>
		/// Encryption AES Configuration.
		/// </summary>
		readonly IEncryptionAesConfigurationProvider configurationProvider;

		/// <summary>
		/// Initializes EncryptionAesCryptoServiceFactory
		/// </summary>
		/// <param name="configurationProvider">Encryption AES Configuration.</param>
		public EncryptionAesCryptoServiceFactory(IEncryptionAesConfigurationProvider configurationProvider) {
			this.configurationProvider = configurationProvider;
		}
		/// <summary>
		/// Creates Encryption AES crypto service.
		/// </summary>
		/// <param name="metaFile">Encryption AES meta file.</param>
		/// <returns>crypto service</returns>
		public IEncryptionAesCryptoService CreateEncryptionAesCryptoService(IEncryptionAesMetaFile metaFile) {
			// Each call returns a new service with its own key and IV caches and its own AES
			// object pool, so nothing is shared between meta files.
			return new EncryptionAesCryptoService(configurationProvider, metaFile);
		}
	}
}
