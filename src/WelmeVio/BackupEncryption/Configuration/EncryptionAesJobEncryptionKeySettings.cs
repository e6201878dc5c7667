namespace WelmeVio.BackupEncryption.Configuration {
	/// <summary>
	/// Names a job's encryption key file (in the keys directory, named by the job) and the
	/// password it is encrypted with.
	/// </summary>
	public class EncryptionAesJobEncryptionKeySettings {
		public const string JobEncryptionKeyFileExtension = ".key";

		public EncryptionAesJobEncryptionKeySettings(string password, string jobId, string jobEncryptionKeysDirectory) {
			Password = password;
			JobId = jobId;
			JobEncryptionKeysDirectory = jobEncryptionKeysDirectory;
		}

		public string Password { get; set; }

		public string JobId { get; private set; }

		public string JobEncryptionKeysDirectory { get; private set; }

		public string JobEncryptionKeyFilePath {
			get { return System.IO.Path.Combine(JobEncryptionKeysDirectory, JobId + JobEncryptionKeyFileExtension); }
		}
	}
}
