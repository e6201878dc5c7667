using System;
using System.Globalization;

namespace WelmeVio.Licensing
{
	/// <summary>
	/// The activation codes of the products. A code is written as groups of upper-case
	/// hexadecimal digits, each field a number of a fixed width.
	/// </summary>
	[Serializable]
	public class ActivationCode
	{
		/// <summary>The number as a field of the given number of hexadecimal digits.</summary>
		public static string EncodeNumberInHex(long number, int digits)
		{
			string hex = number.ToString("X" + digits, CultureInfo.InvariantCulture);
			if (hex.Length > digits)
				throw new ArgumentOutOfRangeException("number", number, "Does not fit in " + digits + " hexadecimal digits");
			return hex;
		}

		/// <summary>The number written in the code's field of the given length at the given index.</summary>
		public static long ExtractNumberFromCode(string code, int index, int length)
		{
			long number;
			if (code == null || index < 0 || index + length > code.Length
				|| !long.TryParse(code.Substring(index, length), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out number))
				throw new BadlyFormedActivationCodeException();
			return number;
		}
	}
}
