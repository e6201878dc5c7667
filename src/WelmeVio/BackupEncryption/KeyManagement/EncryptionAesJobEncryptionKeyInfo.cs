/*
 * Holds a job key both in plain form and wrapped by a password. The one-argument constructor
 * generates a fresh key and wraps it; the reader constructor reads a wrapped key and unwraps it,
 * throwing EncryptionAesInvalidPasswordException on a wrong password. Clone re-wraps the same key
 * under another password and passes the result back through the reader constructor.
 */
using System.IO;
using System.Text;
using WelmeVio.Encryption;
using WelmeVio.BackupEncryption.ErrorHandling;

namespace WelmeVio.BackupEncryption.KeyManagement
{
	public class EncryptionAesJobEncryptionKeyInfo
	{
		public Key JobEncryptionKey { get; }
		public EncryptedKeyInfo EncryptedJobEncryptionKey { get; }

		public EncryptionAesJobEncryptionKeyInfo(string password)
		{
			this.JobEncryptionKey = KeyManager.GenerateNewKey();
			EncryptedJobEncryptionKey = KeyManager.EncryptKey(password, this.JobEncryptionKey);
		}

		public EncryptionAesJobEncryptionKeyInfo(string password, BinaryReader reader)
		{
			EncryptedJobEncryptionKey = EncryptedKeyInfo.ReadFromBinary(reader);
			JobEncryptionKey = DecryptKey(password);
		}

		public EncryptionAesJobEncryptionKeyInfo Clone(string encryptWithPassword)
		{
			var encryptedKeyInfoClone = KeyManager.EncryptKey(encryptWithPassword, JobEncryptionKey);
			using (var memoryStream = new MemoryStream())
			{
				// leaveOpen is true so disposing the writer keeps memoryStream usable for the
				// rewind and read that follow.
				using (var writer = new BinaryWriter(memoryStream, Encoding.UTF8, true))
				{
					encryptedKeyInfoClone.WriteToBinary(writer);
				}
				memoryStream.Seek(0, SeekOrigin.Begin);
				using (var reader = new BinaryReader(memoryStream, Encoding.UTF8, true))
				{
					// Re-use the constructor.
					return new EncryptionAesJobEncryptionKeyInfo(encryptWithPassword, reader);
				}
			}
		}

		private Key DecryptKey(string password)
		{
			var result = KeyManager.DecryptKey(password, EncryptedJobEncryptionKey);
			if (!result.HasValue)
				throw new EncryptionAesInvalidPasswordException();
			// The default passed to FromMaybe is never returned, because an empty result has
			// already thrown above.
			return result.FromMaybe(default(Key));
		}
	}
}
