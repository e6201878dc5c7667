/*
 * Implements the factory interface by forwarding to the master key info constructors: Generate
 * creates a fresh wrapped key, Restore unwraps a stored one.
 */
using System.IO;

namespace WelmeVio.BackupEncryption.KeyManagement
{
	public class EncryptionAesMasterEncryptionKeyInfoFactory : IEncryptionAesMasterEncryptionKeyInfoFactory
	{
		public EncryptionAesMasterEncryptionKeyInfo Generate(string password)
		{
			return new EncryptionAesMasterEncryptionKeyInfo(password);
		}

		public EncryptionAesMasterEncryptionKeyInfo Restore(string password, BinaryReader reader)
		{
			return new EncryptionAesMasterEncryptionKeyInfo(password, reader);
		}
	}
}
