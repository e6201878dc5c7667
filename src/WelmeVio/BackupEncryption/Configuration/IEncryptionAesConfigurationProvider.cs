using WelmeVio.BackupEncryption.CBFS;

namespace WelmeVio.BackupEncryption.Configuration {
	/// <summary>
	/// Block sizes by which encrypted backup streams are cut up.
	/// </summary>
	public interface IEncryptionAesConfigurationProvider {
		/// <summary>
		/// Size of the unit encrypted as one piece (a multiple of the AES block size).
		/// </summary>
		int EncryptionBlockSizeBytes { get; }

		/// <summary>
		/// Size of the stretch of a file that shares one data encryption key.
		/// </summary>
		long KeyScopeBlockSizeBytes { get; }

		/// <summary>
		/// Largest buffer read or written at once.
		/// </summary>
		int EncryptionMaxBufferSizeBytes { get; }

		/// <summary>
		/// Reads and writes from this size on are encrypted in parallel.
		/// </summary>
		int EncryptionMinSizeBytesToInvokeParallel { get; }

		/// <summary>
		/// How the destination being opened stores its data; set before its container is opened.
		/// </summary>
		EncryptionKind EncryptionKind { get; set; }
	}
}
