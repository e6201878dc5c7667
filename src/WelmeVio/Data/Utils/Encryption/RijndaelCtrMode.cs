namespace WelmeVio.Data.Utils.Encryption
{
	/// <summary>
	/// AES in counter mode for the WinZip AES items; the legacy library's RijndaelCtrMode does
	/// the work.
	/// </summary>
	internal class RijndaelCtrMode : WelmeVio.Data.Legacy.Utils.Encryption.RijndaelCtrMode
	{
		public RijndaelCtrMode(byte[] key, int blockSize)
			: base(key, blockSize)
		{
		}
	}
}
