/*
 * Builds job encryption key files that all share the key info factory captured at construction,
 * each bound to the settings passed to the call.
 */
using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.BackupEncryption.KeyManagement;

namespace WelmeVio.BackupEncryption.CryptoService {
	/// <summary>
	/// Encryption AES Job Encryption Key file factory
	/// </summary>
	internal class EncryptionAesJobEncryptionKeyFileFactory: IEncryptionAesJobEncryptionKeyFileFactory {
		/// <summary>
		/// Encryption key information factory.
		/// </summary>
		readonly IEncryptionAesJobEncryptionKeyInfoFactory encryptionKeyInfoFactory;

		/// <summary>
		/// Initializes EncryptionAesJobEncryptionKeyFileFactory
		/// </summary>
		/// <param name="encryptionKeyInfoFactory">Encryption key information factory</param>
		public EncryptionAesJobEncryptionKeyFileFactory(IEncryptionAesJobEncryptionKeyInfoFactory encryptionKeyInfoFactory) {
			this.encryptionKeyInfoFactory = encryptionKeyInfoFactory;
		}

		/// <summary>
		/// Creates Encryption AES Job Encryption Key file.
		/// </summary>
		/// <param name="settings">Settings to read Encryption AES Job Encryption Key file.</param>
		/// <returns>Encryption AES Job Encryption Key file</returns>
		public IEncryptionAesJobEncryptionKeyFile CreateAesJobEncryptionKeyFile(EncryptionAesJobEncryptionKeySettings settings) {
			// Each call returns a new, unloaded key file; the caller must call Load or Save on it
			// before relying on its state.
			return new EncryptionAesJobEncryptionKeyFile(encryptionKeyInfoFactory, settings);
		}
	}
}
