using System;
using System.Security.Cryptography;

namespace WelmeVio.BackupEncryption.CryptoService {
	/// <summary>
	/// AES encryption/decryption objects keyed for a position of a file, from its meta file's
	/// master key.
	/// </summary>
	public interface IEncryptionAesCryptoService: IDisposable {
		int AESBlockSizeBytes { get; }
		int AESKeySizeBytes { get; }
		IEncryptionAesMetaFile MetaFile { get; }
		AesCryptoServiceProvider RequestCryptoServiceProviderFromPool(long position);
		void ReturnCryptoServiceProviderToPool(AesCryptoServiceProvider provider);
	}
}
