/*
 * Gets job encryption keys from key files for encrypting and decrypting, and changes their
 * passwords. Every call builds a fresh key file object from the factory, so nothing is cached
 * between calls and each call reads or writes the file named in the settings.
 */
using WelmeVio.BackupEncryption.Configuration;
using WelmeVio.Encryption;
using System.IO;

namespace WelmeVio.BackupEncryption.CryptoService {
	/// <summary>
	/// Encryption AES Job Encryption key manager. Saves AES keys into files.
	/// </summary>
	public class EncryptionAesJobEncryptionKeyManager: IEncryptionAesJobEncryptionKeyManager {
		/// <summary>
		/// Job encryption key file factory
		/// </summary>
		readonly IEncryptionAesJobEncryptionKeyFileFactory _JobEncryptionKeyFileFactory;

		/// <summary>
		/// Initializes EncryptionAesJobEncryptionKeyManager.
		/// </summary>
		/// <param name="jobEncryptionKeyFileFactory">Job encryption key file factory.</param>
		public EncryptionAesJobEncryptionKeyManager(IEncryptionAesJobEncryptionKeyFileFactory jobEncryptionKeyFileFactory) {
			_JobEncryptionKeyFileFactory = jobEncryptionKeyFileFactory;
		}

		/// <summary>
		/// Retrieves job encryption key to use to encrypt new data. Creates the key file if it does not exist.
		/// </summary>
		/// <param name="settings">Settings to use to open job encryption key file.</param>
		/// <returns>Job encryption key.</returns>
		public Key GetJobEncryptionKeyToEncryptWith(EncryptionAesJobEncryptionKeySettings settings) {
			IEncryptionAesJobEncryptionKeyFile keyFile = _JobEncryptionKeyFileFactory.CreateAesJobEncryptionKeyFile(settings);
			// An existing file is loaded so new data is encrypted with the key already stored;
			// otherwise Save generates a key with the settings password and writes it, so the
			// first call creates the file.
			if (File.Exists(settings.JobEncryptionKeyFilePath)) {
				keyFile.Load();
			} else {
				keyFile.Save();
			}
			return keyFile.JobEncryptionKeyInfo.JobEncryptionKey;
		}

		/// <summary>
		/// Retrieves job encryption key to use to decrypt data earlier encrypted with it.
		/// </summary>
		/// <param name="settings">Settings to use to open job encryption key file.</param>
		/// <returns>Job encryption key.</returns>
		public Key GetJobEncryptionKeyToDecryptWith(EncryptionAesJobEncryptionKeySettings settings) {
			// Decryption never creates a key: a missing file throws FileNotFoundException with the
			// path as its message, before any key file object is made.
			if (!File.Exists((settings.JobEncryptionKeyFilePath))) {
				throw new FileNotFoundException(settings.JobEncryptionKeyFilePath);
			}
			IEncryptionAesJobEncryptionKeyFile keyFile = _JobEncryptionKeyFileFactory.CreateAesJobEncryptionKeyFile(settings);
			keyFile.Load();
			return keyFile.JobEncryptionKeyInfo.JobEncryptionKey;
		}

		/// <summary>
		/// Changes password for job encryption key and saves the re-encrypted key.
		/// </summary>
		/// <param name="settings">Settings to use to open job encryption key file.</param>
		/// <param name="newPassword">New password</param>
		public void ChangePasswordAndSave(EncryptionAesJobEncryptionKeySettings settings, string newPassword) {
			IEncryptionAesJobEncryptionKeyFile keyFile = _JobEncryptionKeyFileFactory.CreateAesJobEncryptionKeyFile(settings);
			// The key file loads the existing file itself before re-encrypting and saving.
			keyFile.ChangePasswordAndSave(newPassword);
		}
	}
}
