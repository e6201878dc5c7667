using WelmeVio.BackupEncryption.CBFS;
using WelmeVio.Config;

namespace WelmeVio.BackupEncryption.Configuration {
	/// <summary>
	/// Encryption AES block sizes, read from the registry once, with their defaults where absent.
	/// </summary>
	public class EncryptionAesConfigurationProvider: IEncryptionAesConfigurationProvider {
		readonly int encryptionBlockSizeBytes;
		readonly long keyScopeBlockSizeBytes;
		readonly int encryptionMaxBufferSizeBytes;
		readonly int encryptionMinSizeBytesToInvokeParallel;

		public EncryptionAesConfigurationProvider() {
			IConfigHelper config = ConfigHelper.RegistryOnly;
			encryptionBlockSizeBytes = config.GetPropertyAsInt("Encryption", "EncryptionBlockSizeBytes", 4096);
			keyScopeBlockSizeBytes = config.GetPropertyAsInt("Encryption", "KeyScopeBlockSizeBytes", 1024 * 1024);
			encryptionMaxBufferSizeBytes = config.GetPropertyAsInt("Encryption", "EncryptionMaxBufferSizeBytes", 1024 * 1024);
			encryptionMinSizeBytesToInvokeParallel = config.GetPropertyAsInt("Encryption", "EncryptionMinSizeBytesToInvokeParallel", 256 * 1024);
		}

		public int EncryptionBlockSizeBytes { get { return encryptionBlockSizeBytes; } }
		public long KeyScopeBlockSizeBytes { get { return keyScopeBlockSizeBytes; } }
		public int EncryptionMaxBufferSizeBytes { get { return encryptionMaxBufferSizeBytes; } }
		public int EncryptionMinSizeBytesToInvokeParallel { get { return encryptionMinSizeBytesToInvokeParallel; } }
		public EncryptionKind EncryptionKind { get; set; }
	}
}
