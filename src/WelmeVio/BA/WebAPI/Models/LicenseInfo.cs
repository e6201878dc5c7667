/*
 * Reports beta status and its expiry, the build version string and the MOP flag.
 */
using System;

namespace WelmeVio.BA.WebAPI.Models
{
	public class LicenseInfo
	{
		public bool IsBeta { get; set; }
		public DateTime BetaExpiry { get; set; }
		public string BuildVersionNumber { get; set; }

		public bool IsMOPEnabled { get; set; }
	}
}
