using WelmeVio.BackupEncryption.Configuration;

namespace WelmeVio.BackupEncryption.StreamManagement
{
	internal class EncryptionAesStreamHelper : IEncryptionAesStreamHelper
	{
		readonly IEncryptionAesConfigurationProvider configurationProvider;

		public EncryptionAesStreamHelper(IEncryptionAesConfigurationProvider configurationProvider)
		{
			this.configurationProvider = configurationProvider;
		}

		public long GetEncryptionBlockIndex(long position)
		{
			return position / configurationProvider.EncryptionBlockSizeBytes;
		}

		public long GetEncryptionBlockStartPositionFromBlockIndex(long blockIndex)
		{
			return blockIndex * configurationProvider.EncryptionBlockSizeBytes;
		}
	}
}
