using System;
using System.Globalization;

namespace WelmeVio.Licensing
{
	/// <summary>
	/// The activation codes of the products. A code is written as groups of upper-case
	/// hexadecimal digits, each field a number of a fixed width.
	/// </summary>
	[Serializable]
	public class ActivationCode : ILicenseCode
	{
		private readonly ProductSuite productSuite;
		private readonly uint capabilities;
		private readonly DateTime expirationDateTime;
		private readonly int warningPeriodDays;

		/// <summary>
		/// A code as the licence server issued it: the suite and capabilities it grants, when it
		/// expires and how many days before that it warns.
		/// </summary>
		public ActivationCode(ProductSuite productSuite, uint capabilities, DateTime expirationDateTime, int warningPeriodDays)
		{
			this.productSuite = productSuite;
			this.capabilities = capabilities;
			this.expirationDateTime = expirationDateTime;
			this.warningPeriodDays = warningPeriodDays;
		}

		public ProductSuite ProductSuite { get { return productSuite; } }
		public uint Capabilities { get { return capabilities; } }
		public DateTime ExpirationDateTime { get { return expirationDateTime; } }
		public bool IsExpired { get { return DateTimeEx.Now >= expirationDateTime; } }
		public bool IsWarningPeriod { get { return !IsExpired && NumDaysLeft <= warningPeriodDays; } }

		public int NumDaysLeft
		{
			get { return IsExpired ? 0 : (int)Math.Ceiling((expirationDateTime - DateTimeEx.Now).TotalDays); }
		}

		/// <summary>
		/// Grants every capability asked, for a suite this code's suite holds.
		/// </summary>
		public bool HasCapability(ProductSuite productSuite, uint capability)
		{
			return this.productSuite != null && this.productSuite.Contains(productSuite) && (capabilities & capability) == capability;
		}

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
