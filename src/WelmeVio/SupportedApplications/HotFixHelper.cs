/*
 * Queries WMI for installed hotfixes and returns the InstalledOn value of the last non-null result
 * enumerated, or an empty string when the query returns nothing.
 */
using WelmeVio.IO;
using System;
using System.Management;

namespace WelmeVio.SupportedApplications
{
	public static class HotFixHelper
	{
		public static string GetLatestHotFixInstallationDate()
		{
			string queryString = "select * FROM " + WMIHelper.WMIClass_Win32_QuickFixEngineering;
			string latestDate = String.Empty;
			foreach (ManagementBaseObject mo in WMIHelper.QueryWMI(queryString))
			{
				if (mo != null)
				{
					latestDate = mo["InstalledOn"] as string;
				}
			}
			return latestDate;
		}
	}
}
