using System.Security.Cryptography;
using System.Text;
using WelmeVio.Text.Encoding;

namespace WelmeVio.Licensing.Helpers
{
	/// <summary>
	/// Helps create a short hex-encoded hash of the original string.
	/// This is made using an MD5 hash.
	/// </summary>
	internal class MiniHash
	{
		/// <summary>
		/// Takes a string and gets the hex encoded hash.
		/// </summary>
		/// <param name="original">The string like productKey being hashed</param>
		/// <returns>a Hex value that represents the hash of the original</returns>
		public static string GetHash(string original)
		{
			byte[] hash = ComputeHash(original);

			// Full MD5 hex of the UTF8 bytes; a null input hashes like an empty string.
			return HexEncoding.ToString(hash);
		}

		/// <summary>
		/// This overload of GetHash lets you get either a smaller or larger portion of the hash.
		/// </summary>
		public static string GetHash(string original, int startingPosition, int length)
		{
			byte[] hash = ComputeHash(original);
			// Substring throws if startingPosition plus length runs past the hex string.
			return HexEncoding.ToString(hash).Substring(startingPosition, length);
		}

		/// <summary>
		/// This overload of GetHash lets you get any number of digits from the GetHash, 
		/// schattered about in the string.
		/// </summary>
		public static string GetHash(string original, params int[] positions)
		{
			// Takes one hex char at each listed position, in the order given.
			return GetHash(original, positions, 1);
		}

		public static string GetHash(string original, int[] positions, int length)
		{
			if (original == null)
				original = string.Empty;

            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(original));
			string sHashRaw = HexEncoding.ToString(hash);

			StringBuilder sb = new StringBuilder();
			foreach (int position in positions)
			{
				// Positions may repeat or come in any order; each one must leave room for length
				// chars.
				sb.Append(sHashRaw.Substring(position, length));
			}

			return sb.ToString();
		}

        private static byte[] ComputeHash(string original)
        {
            // the string can't be null because eventually we will be asking UTF8 to do our encoding
            if (original == null)
                original = string.Empty;

            MD5 md5 = new MD5CryptoServiceProvider();
            return md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(original));
        }
	}
}
