/*
 * Builds metadata file objects that all share the master key info factory captured at
 * construction, each bound to the settings passed to the call.
 */
using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.KeyManagement;

namespace WelmeVio.BackupEncryption.CryptoService {
	/// <summary>
	/// Encryption AES Metafile factory
	/// </summary>
	internal class EncryptionAesMetaFileFactory: IEncryptionAesMetaFileFactory {
		/// <summary>
		/// Encryption key information factory.
		/// </summary>
		readonly IEncryptionAesMasterEncryptionKeyInfoFactory encryptionKeyInfoFactory;

		/// <summary>
		/// Initializes EncryptionAesMetaFileFactory
		/// </summary>
		/// <param name="encryptionKeyInfoFactory">Encryption key information factory</param>
		public EncryptionAesMetaFileFactory(IEncryptionAesMasterEncryptionKeyInfoFactory encryptionKeyInfoFactory) {
			this.encryptionKeyInfoFactory = encryptionKeyInfoFactory;
		}

		/// <summary>
		/// Creates Encryption AES metafile.
		/// </summary>
		/// <param name="settings">Settings to read Encryption AES Metafile.</param>
		/// <returns>Encryption AES Metafile</returns>
		public IEncryptionAesMetaFile CreateAesMetaFile(EncryptionAesSettings settings) {
			// Each call returns a new metadata file object; nothing is shared between calls except
			// the key info factory.
			return new EncryptionAesMetaFile(encryptionKeyInfoFactory, settings);
		}
	}
}
