namespace WelmeVio.Data.Utils.Encryption
{
	/// <summary>
	/// The PBKDF2 key derivation of the WinZip AES items; the legacy library's DeriveBytesRfc2898
	/// does the work.
	/// </summary>
	internal class DeriveBytesRfc2898 : WelmeVio.Data.Legacy.Utils.Encryption.DeriveBytesRfc2898
	{
		public DeriveBytesRfc2898(string password, byte[] salt)
			: base(password, salt)
		{
		}
	}
}
