/*
 * Derives position-dependent AES-256 CBC keys and IVs from the meta file's master key and hands
 * out reusable AES objects already set up for a given file position. A caller borrows an object
 * with RequestCryptoServiceProviderFromPool(position), encrypts or decrypts, then gives it back
 * with ReturnCryptoServiceProviderToPool. The data key for a position is HMAC-SHA256, keyed with
 * the master key, over the master key XORed with the position's key-scope block index. The IV is
 * the first AES-block-size bytes of HMAC-SHA256, keyed with that data key, over the position's
 * encryption block index. Keys and IVs are cached per block index in concurrent dictionaries, and
 * Dispose drains and releases the pool.
 */
using WelmeVio.BackupEncryption.Configuration;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;

namespace WelmeVio.BackupEncryption.CryptoService {
	/// <summary>
	/// Primitive provider of AES block encryption/decryption functionality.
	/// </summary>
	internal class EncryptionAesCryptoService: IEncryptionAesCryptoService, IDisposable {
		/// <summary>
		/// Encryption AES size of AES encryption block
		/// </summary>
		readonly Lazy<int> _AESBlockSizeBytes;

		/// <summary>
		/// Encryption AES size of AES key
		/// </summary>
		readonly Lazy<int> _AESKeySizeBytes;

		/// <summary>
		/// Encryption AES Configuration.
		/// </summary>
		readonly IEncryptionAesConfigurationProvider configurationProvider;

		/// <summary>
		/// meta file
		/// </summary>
		readonly IEncryptionAesMetaFile metaFile;

		/// <summary>
		/// Gets size of AES encryption block
		/// </summary>
		public int AESBlockSizeBytes {
			// Read lazily from an AES object, so the first access may create a pooled object; AES
			// always uses 128-bit blocks, so this is 16.
			get { return _AESBlockSizeBytes.Value; }
		}

		/// <summary>
		/// Gets size of AES key
		/// </summary>
		public int AESKeySizeBytes {
			// The key size is forced to 256 bits when each object is created, so this is 32.
			get { return _AESKeySizeBytes.Value; }
		}

		/// <summary>
		/// gets meta file
		/// </summary>
		public IEncryptionAesMetaFile MetaFile {
			get {
				return metaFile;
			}
		}

		/// <summary>
		/// Thread-safe cache used to get data encryption key by offset according to configurationProvider.KeyScopeBlockSizeBytes
		/// </summary>
		ConcurrentDictionary<long, Lazy<byte[]>> dataEncryptionKeys = new ConcurrentDictionary<long, Lazy<byte[]>>();
		
		/// <summary>
		/// Thread-safe cache used to get IV by offset according to configurationProvider.EncryptionBlockSizeBytes
		/// </summary>
		ConcurrentDictionary<long, Lazy<byte[]>> dataEncryptionIvs = new ConcurrentDictionary<long, Lazy<byte[]>>();

		/// <summary>
		/// Thread-safe cache used to store encryption/decryption objects (they are the most resource- and cpu-consuming portion)
		/// </summary>
		ConcurrentQueue<AesCryptoServiceProvider> aesCryptoServiceProvidersPool = new ConcurrentQueue<AesCryptoServiceProvider>();
		
		/// <summary>
		/// Thread-safe cache used to get master key bytes
		/// </summary>
		Lazy<byte[]> masterEncryptionKeyBytes;

		/// <summary>
		/// Initializes EncryptionAesCryptoService
		/// </summary>
		/// <param name="configurationProvider">Encryption AES Configuration.</param>
		/// <param name="metaFile">Encryption AES meta file.</param>
		public EncryptionAesCryptoService(IEncryptionAesConfigurationProvider configurationProvider, IEncryptionAesMetaFile metaFile) {
			this.configurationProvider = configurationProvider;
			this.metaFile = metaFile;
			// The master key is read on the first key derivation, not here, so the meta file only
			// needs its master key info by that time.
			masterEncryptionKeyBytes = new Lazy<byte[]>(GetEncryptionKeyBytes);
			// GetCryptoServiceProvider only peeks at the pool, so reading a size never removes an
			// object; an object it creates stays queued for later borrowers.
			_AESBlockSizeBytes = new Lazy<int>(() => GetCryptoServiceProvider().BlockSize / 8);
			_AESKeySizeBytes = new Lazy<int>(() => GetCryptoServiceProvider().KeySize / 8);
		}

		/// <summary>
		/// Disposes the crypto service and its internally allocated resources
		/// </summary>
		public void Dispose() {
			// The null check lets Dispose run twice harmlessly; Request and Return use the pool
			// without this check, so they must not be called after Dispose.
			if (aesCryptoServiceProvidersPool != null) {
				AesCryptoServiceProvider cryptoServiceProvider = null;
				while (aesCryptoServiceProvidersPool.TryDequeue(out cryptoServiceProvider)) {
					cryptoServiceProvider.Dispose();
				}
				aesCryptoServiceProvidersPool = null;
			}
		}
		/// <summary>
		/// Borrows and prepares a disposable threadsafe reusable encryption/decryption object.
		/// </summary>
		/// <param name="position">Position of data to encrypt/decrypt in original file. Used to initialize Key and IV.</param>
		/// <returns>AES Crypto Service Provider that has been initialized and is ready to encrypt/decrypt data. After use it should be returned back to the pool.</returns>
		public AesCryptoServiceProvider RequestCryptoServiceProviderFromPool(long position) {
			AesCryptoServiceProvider cryptoServiceProvider = null;
			// When the pool is empty a new object is made, so the pool grows to the largest number
			// of objects borrowed at once.
			if (!aesCryptoServiceProvidersPool.TryDequeue(out cryptoServiceProvider)) {
				cryptoServiceProvider = CreateAesCryptoServiceProvider();
			}
			// Key and IV are set on every borrow because a pooled object still holds those of its
			// previous position.
			InitAesCryptoServiceProvider(cryptoServiceProvider, position);
			return cryptoServiceProvider;
		}

		/// <summary>
		/// Returns to the pool a previously borrowed disposable threadsafe reusable encryption/decryption object.
		/// </summary>
		/// <param name="provider">The AES object that should be returned back to the pool after use.</param>
		public void ReturnCryptoServiceProviderToPool(AesCryptoServiceProvider provider) {
			// Null is ignored, so a caller may return whatever it got, even after a failed borrow.
			if (provider == null) {
				return;
			}
			aesCryptoServiceProvidersPool.Enqueue(provider);
		}

		/// <summary>
		/// Gets master key bytes.
		/// </summary>
		/// <returns>Master key bytes.</returns>
		byte[] GetEncryptionKeyBytes() {
			return metaFile.MasterEncryptionKeyInfo.MasterEncryptionKey.Bytes;
		}

		/// <summary>
		/// Gets AES encryption object from the top of the pool, creating and enqueuing one if the pool is empty.
		/// </summary>
		/// <returns>AES object</returns>
		AesCryptoServiceProvider GetCryptoServiceProvider() {
			AesCryptoServiceProvider cryptoServiceProvider = null;
			// TryPeek leaves the object in the queue; a newly created one is enqueued so it is not
			// lost.
			if (!aesCryptoServiceProvidersPool.TryPeek(out cryptoServiceProvider)) {
				cryptoServiceProvider = CreateAesCryptoServiceProvider();
				aesCryptoServiceProvidersPool.Enqueue(cryptoServiceProvider);
			}
			return cryptoServiceProvider;
		}

		/// <summary>
		/// Creates AES encryption object.
		/// </summary>
		/// <returns>AES object</returns>
		static AesCryptoServiceProvider CreateAesCryptoServiceProvider() {
			// With PaddingMode.None, callers must pass data in whole 16-byte blocks, and CBC
			// chaining restarts at each IV set by InitAesCryptoServiceProvider.
			var cryptoServiceProvider = new AesCryptoServiceProvider {
				Mode = CipherMode.CBC,
				Padding = PaddingMode.None,
			};
			// Throws when no legal key size range reaches 256 bits, before KeySize is set.
			if (cryptoServiceProvider.LegalKeySizes.All(k => k.MaxSize != 256)) {
				throw new ArgumentException(String.Format("AES key size of {0} bits is not supported", 256));
			}
			cryptoServiceProvider.KeySize = 256;
			return cryptoServiceProvider;
		}

		/// <summary>
		/// Initializes AES encryption object for the given position.
		/// </summary>
		/// <param name="cryptoServiceProvider">The AES object to be initialized</param>
		/// <param name="position">Original file position</param>
		void InitAesCryptoServiceProvider(AesCryptoServiceProvider cryptoServiceProvider, long position) {
			// The key is fetched first because IV derivation is keyed with it.
			byte[] key = GetDataEncryptionKey(position);
			byte[] iv = GetDataEncryptionIv(position, key);
			cryptoServiceProvider.Key = key;
			cryptoServiceProvider.IV = iv;
		}

		/// <summary>
		/// Gets Data Encryption Key (key which encrypts/decrypts user data) computed from master key (which is encrypted with a user password) ^ position.
		/// </summary>
		/// <param name="position">Original file position</param>
		/// <returns>Encryption key to encrypt/decrypt user data</returns>
		byte[] GetDataEncryptionKey(long position) {
			// Integer division groups positions into key scopes; e.g. with a scope of 1048576
			// bytes, position 3000000 gives offset 2, the same as any position from 2097152 to
			// 3145727. A zero scope size throws DivideByZeroException.
			long keyScopeBlockOffset = position / configurationProvider.KeyScopeBlockSizeBytes;
			// Wrapping in Lazy means that even if GetOrAdd races and builds two Lazy values, only
			// the stored one is evaluated, so each key is derived once per offset.
			return dataEncryptionKeys.GetOrAdd(keyScopeBlockOffset, k => new Lazy<byte[]>(() => CreateDataEncryptionKey(k))).Value;
		}

		/// <summary>
		/// Creates Data Encryption Key (key which encrypts/decrypts user data) computed from master key (which is encrypted with a user password) ^ keyScopeBlockOffset.
		/// </summary>
		/// <param name="keyScopeBlockOffset">Original file position divided by configured key scope block size</param>
		/// <returns>Encryption key to encrypt/decrypt user data</returns>
		byte[] CreateDataEncryptionKey(long keyScopeBlockOffset) {
			// The master key must be at least 32 bytes, or the XOR loop below indexes past its
			// end.
			byte[] keyBytes = masterEncryptionKeyBytes.Value;
			using (HMACSHA256 hmac = new HMACSHA256(keyBytes)) {
				// The 8-byte offset, in the machine's byte order, is repeated four times; e.g.
				// offset 2 on a little-endian machine gives 02 00 00 00 00 00 00 00 four times.
				byte[] paddedPositionInKeyScopeBlocks = GetPaddedValue(keyScopeBlockOffset, 32);
				byte[] preHashedDataEncryptionKey = new byte[32];
				for (int i = 0; i < 32; ++i) {
					preHashedDataEncryptionKey[i] = (byte)(paddedPositionInKeyScopeBlocks[i] ^ keyBytes[i]);
				}
				// HMAC-SHA256 yields 32 bytes, exactly the AES-256 key length.
				return hmac.ComputeHash(preHashedDataEncryptionKey);
			}
		}

		/// <summary>
		/// Gets Data Encryption Initialization vector. IV = HMAC(dataEncryptionKey, position / configurationProvider.EncryptionBlockSizeBytes). Effectively not random.
		/// </summary>
		/// <param name="position">Original file position</param>
		/// <param name="key">Data Encryption Key (key which encrypts/decrypts user data)</param>
		/// <returns>Encryption Initialization vector</returns>
		byte[] GetDataEncryptionIv(long position, byte[] key) {
			// E.g. with 4096-byte encryption blocks, position 8192 gives offset 2. The cache is
			// keyed by this offset alone, so the key argument only matters the first time an
			// offset is requested.
			long encryptionBlockOffset = position / configurationProvider.EncryptionBlockSizeBytes;
			return dataEncryptionIvs.GetOrAdd(encryptionBlockOffset, e => new Lazy<byte[]>(() => CreateDataEncryptionIv(e, key))).Value;
		}

		/// <summary>
		/// Creates Data Encryption Initialization vector. IV = HMAC(dataEncryptionKey, position / configurationProvider.EncryptionBlockSizeBytes). Effectively not random.
		/// </summary>
		/// <param name="encryptionBlockOffset">Original file position divided by configured min IV scope block size</param>
		/// <param name="dataEncryptionKey">Data Encryption Key (key which encrypts/decrypts user data)</param>
		/// <returns>Encryption Initialization vector</returns>
		byte[] CreateDataEncryptionIv(long encryptionBlockOffset, byte[] dataEncryptionKey) {
			using (HMACSHA256 hmac = new HMACSHA256(dataEncryptionKey)) {
				byte[] paddedPositionInEncryptionBlocks = GetPaddedValue(encryptionBlockOffset, 16);
				// The 32-byte HMAC is cut to 16 bytes, the AES block and IV size; reading
				// AESBlockSizeBytes here may create the first pooled object.
				return hmac.ComputeHash(paddedPositionInEncryptionBlocks).Take(AESBlockSizeBytes).ToArray();
			}
		}

		/// <summary>
		/// Returns a 'paddedValue' array of 'paddedSizeBytes' that consists of 'paddedSizeBytes/8' replications of 'originalValue'
		/// </summary>
		/// <param name="originalValue">Original 64-bit value to replicate</param>
		/// <param name="paddedSizeBytes">Size of the resulting 'padded value', bytes</param>
		/// <returns>Padded value</returns>
		byte[] GetPaddedValue(long originalValue, int paddedSizeBytes) {
			// Only sizes above 8 that are multiples of 8 pass, so the 16 and 32 used here are
			// accepted and 8 is rejected.
			if (paddedSizeBytes <= 8 || (paddedSizeBytes % 8) != 0) {
				string p = "paddedSizeBytes";
				string c = "chunkSizeBytes";
				throw new ArgumentException(String.Format("{0}={1} must be both larger than and a multiple of {2}={3}", p, paddedSizeBytes, c, 8), p);
			}
			byte[] originalBytes = BitConverter.GetBytes(originalValue);
			byte[] result = new byte[paddedSizeBytes];
			// Each step copies all 8 value bytes, so 16 gives two copies and 32 gives four.
			for (int i = 0; i < paddedSizeBytes; i += 8) {
				Array.Copy(originalBytes, 0, result, i, 8);
			}
			return result;
		}
	}
}
