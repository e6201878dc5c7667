using System.IO;

namespace WelmeVio.BackupEncryption.KeyManagement
{
	public interface IEncryptionAesJobEncryptionKeyInfoFactory
	{
		EncryptionAesJobEncryptionKeyInfo Generate(string password);
		EncryptionAesJobEncryptionKeyInfo Restore(string password, BinaryReader reader);
	}
}
