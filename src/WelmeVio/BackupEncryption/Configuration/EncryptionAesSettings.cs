using WelmeVio.BackupEncryption.CryptoService;

namespace WelmeVio.BackupEncryption.Configuration {
	/// <summary>
	/// Names an encrypted file and the password of its master key; the key is kept in the meta
	/// file beside it.
	/// </summary>
	public class EncryptionAesSettings {
		public EncryptionAesSettings(string filePath, string password) {
			FilePath = filePath;
			Password = password;
		}

		public string FilePath { get; set; }

		public string MetaFilePath { get { return FilePath.GetMetaFilePath(); } }

		public string Password { get; set; }

		/// <summary>
		/// Whether loading the meta file also decrypts the master key at once, so a wrong password
		/// shows on Load.
		/// </summary>
		public bool FullInitialization { get; set; }
	}
}
