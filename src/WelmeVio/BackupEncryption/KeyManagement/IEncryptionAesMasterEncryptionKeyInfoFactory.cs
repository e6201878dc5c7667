using System.IO;

namespace WelmeVio.BackupEncryption.KeyManagement
{
	public interface IEncryptionAesMasterEncryptionKeyInfoFactory
	{
		EncryptionAesMasterEncryptionKeyInfo Generate(string password);
		EncryptionAesMasterEncryptionKeyInfo Restore(string password, BinaryReader reader);
	}
}
