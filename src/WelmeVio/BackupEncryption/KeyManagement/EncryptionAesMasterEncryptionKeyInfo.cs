/*
 * Keeps the master key in plain form beside its password-wrapped form. A new key is generated and
 * wrapped, or a wrapped key is read from a BinaryReader and unwrapped, with a wrong password
 * raising EncryptionAesInvalidPasswordException. Clone wraps the same key under a different
 * password, and ValidatePassword checks a password against the stored wrapped copy.
 */
using System.IO;
using System.Text;
using WelmeVio.Encryption;
using WelmeVio.BackupEncryption.ErrorHandling;

namespace WelmeVio.BackupEncryption.KeyManagement
{
	public class EncryptionAesMasterEncryptionKeyInfo
	{
		public Key MasterEncryptionKey { get; }
		public EncryptedKeyInfo EncryptedMasterEncryptionKey { get; }

		public EncryptionAesMasterEncryptionKeyInfo(string password)
		{
			this.MasterEncryptionKey = KeyManager.GenerateNewKey();
			EncryptedMasterEncryptionKey = KeyManager.EncryptKey(password, this.MasterEncryptionKey);
		}

		/// <summary>
		/// The wrapped key is read before decryption, so the reader has already moved past it even
		/// when the password fails and this constructor throws.
		/// </summary>
		public EncryptionAesMasterEncryptionKeyInfo(string password, BinaryReader reader)
		{
			EncryptedMasterEncryptionKey = EncryptedKeyInfo.ReadFromBinary(reader);
			MasterEncryptionKey = DecryptKey(password);
		}

		public EncryptionAesMasterEncryptionKeyInfo Clone(string encryptWithPassword)
		{
			var encryptedKeyInfoClone = KeyManager.EncryptKey(encryptWithPassword, MasterEncryptionKey);
			using (var memoryStream = new MemoryStream())
			{
				using (var writer = new BinaryWriter(memoryStream, Encoding.UTF8, true))
				{
					encryptedKeyInfoClone.WriteToBinary(writer);
				}
				// Rewind so the reader starts at the bytes just written; the restore constructor
				// then unwraps them with the new password, which checks the round trip.
				memoryStream.Seek(0, SeekOrigin.Begin);
				using (var reader = new BinaryReader(memoryStream, Encoding.UTF8, true))
				{
					// Re-use the constructor.
					return new EncryptionAesMasterEncryptionKeyInfo(encryptWithPassword, reader);
				}
			}
		}

		public void ValidatePassword(string password)
		{
			// This throws an "invalid password" exception if the password is invalid.
			// No real need for the return value.
			DecryptKey(password);
		}

		private Key DecryptKey(string password)
		{
			var result = KeyManager.DecryptKey(password, EncryptedMasterEncryptionKey);
			if (!result.HasValue)
				throw new EncryptionAesInvalidPasswordException();
			return result.FromMaybe(default(Key));
		}
	}
}
