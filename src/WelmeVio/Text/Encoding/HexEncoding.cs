using System;
using System.Text;

namespace WelmeVio.Text.Encoding
{
	/// <summary>
	/// Bytes as hexadecimal text (two upper-case digits a byte) and back.
	/// </summary>
	public static class HexEncoding
	{
		public static string ToString(byte[] bytes)
		{
			StringBuilder text = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
				text.Append(b.ToString("X2"));
			return text.ToString();
		}

		/// <summary>
		/// The bytes the hexadecimal digits of the text stand for. Characters that are not
		/// hexadecimal digits are skipped and counted in discarded, as is a last odd digit.
		/// </summary>
		public static byte[] GetBytes(string hexString, ref int discarded)
		{
			StringBuilder digits = new StringBuilder(hexString.Length);
			foreach (char c in hexString)
			{
				if (Uri.IsHexDigit(c))
					digits.Append(c);
				else
					discarded++;
			}
			if (digits.Length % 2 != 0)
			{
				digits.Length--;
				discarded++;
			}
			byte[] bytes = new byte[digits.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(digits.ToString(i * 2, 2), 16);
			return bytes;
		}
	}
}
