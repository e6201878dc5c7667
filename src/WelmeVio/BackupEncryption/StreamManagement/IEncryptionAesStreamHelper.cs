namespace WelmeVio.BackupEncryption.StreamManagement
{
	/// <summary>
	/// Maps stream positions to encryption blocks.
	/// </summary>
	public interface IEncryptionAesStreamHelper
	{
		long GetEncryptionBlockIndex(long position);
		long GetEncryptionBlockStartPositionFromBlockIndex(long blockIndex);
	}
}
