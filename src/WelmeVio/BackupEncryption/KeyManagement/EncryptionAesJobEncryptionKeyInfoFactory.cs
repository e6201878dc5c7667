/*
 * Implements the factory interface by forwarding to the job key info constructors: Generate
 * creates a fresh wrapped key, Restore unwraps a stored one.
 */
using System.IO;

namespace WelmeVio.BackupEncryption.KeyManagement
{
	public class EncryptionAesJobEncryptionKeyInfoFactory : IEncryptionAesJobEncryptionKeyInfoFactory
	{
		public EncryptionAesJobEncryptionKeyInfo Generate(string password)
		{
			return new EncryptionAesJobEncryptionKeyInfo(password);
		}

		public EncryptionAesJobEncryptionKeyInfo Restore(string password, BinaryReader reader)
		{
			return new EncryptionAesJobEncryptionKeyInfo(password, reader);
		}
	}
}
