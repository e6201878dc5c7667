using System;
using WelmeVio.BA.Licensing;

namespace WelmeVio.BA.WebServices
{
	/// <summary>
	/// The licence facts the version check posts with its request, so the website can answer for
	/// this installation's licence: the type of its BackupCare cover, the days left on it (-1:
	/// none or expired) and the hash of the primary product key.
	/// </summary>
	public class LicenseInfo
	{
		private readonly BackupCareLicenseType licenseType;
		private readonly int daysRemaining;

		private LicenseInfo(BackupCareLicenseType licenseType, int daysRemaining)
		{
			this.licenseType = licenseType;
			this.daysRemaining = daysRemaining;
		}

		public static LicenseInfo GetLicenseTypeFields()
		{
			int daysRemaining;
			BackupCareLicenseType licenseType;
			BAProductManager.GetInstance().GetBackupCareExpiry(out daysRemaining, out licenseType);
			return new LicenseInfo(licenseType, daysRemaining);
		}

		/// <summary>The fields form-encoded (application/x-www-form-urlencoded).</summary>
		public string ToPostBody(string productKeyHash)
		{
			return string.Format("licensetype={0}&daysremaining={1}&keyhash={2}",
				Uri.EscapeDataString(licenseType.ToString()), daysRemaining, Uri.EscapeDataString(productKeyHash ?? string.Empty));
		}
	}
}
