/*
 * Exposes Win32_OperatingSystem values from the base class's Dynamic object as typed properties
 * that fall back to defaults instead of nulls. Most getters cast one WMI_ member with as and
 * return an empty string or zero when it is absent or mistyped, though ProductType falls back to
 * 1. LastBootUpTime parses the WMI datetime string and yields DateTime.MinValue on any failure.
 * OSLanguage and Locale let a configuration entry replace the queried value on every read.
 */
using System;
using System.Management;

using WelmeVio.Config;
using WelmeVio.Logging;

namespace WelmeVio.WMI
{
	//============================================================
	public class Win32_OperatingSystem : WMIDynamicObject<Win32_OperatingSystem>
	{
		//------------------------------------------------------------
		public Win32_OperatingSystem() : base() { }
		//------------------------------------------------------------
		public string BuildNumber { get { return Dynamic.WMI_BuildNumber as string ?? string.Empty; } }
		//------------------------------------------------------------
		public string Caption { get { return Dynamic.WMI_Caption as string ?? string.Empty; } }
		//------------------------------------------------------------
		public string CSDVersion { get { return Dynamic.WMI_CSDVersion as string ?? string.Empty; } }
		//------------------------------------------------------------
		public DateTime LastBootUpTime
		{
			get
			{
				string strTime = Dynamic.WMI_LastBootUpTime as string;
				// A null or empty string skips parsing, so DateTime.MinValue stands for both
				// missing data and unparseable data.
				if (string.IsNullOrEmpty(strTime))
					return DateTime.MinValue;
				try
				{
					// The string is in WMI's DMTF datetime form, and a malformed value makes the
					// converter throw.
					return ManagementDateTimeConverter.ToDateTime(strTime);
				}
				catch (Exception ex)
				{
					// The error is logged and swallowed, so the getter itself never throws.
					EventLog.LogUnhandledException("Win32_OperatingSystem", string.Empty, ex);
					return DateTime.MinValue;
				}
			}
		}
		//------------------------------------------------------------
		public uint OperatingSystemSKU { get { return Dynamic.WMI_OperatingSystemSKU as uint? ?? default(uint); } }
		//------------------------------------------------------------
		public string OSArchitecture { get { return Dynamic.WMI_OSArchitecture as string ?? string.Empty; } }
		//------------------------------------------------------------
		public uint OSLanguage
		{
			get
			{
				// A missing or mistyped value falls back to 0x1000, which then becomes the default
				// for the configuration lookup.
				uint int_OSLanguage = Dynamic.WMI_OSLanguage as uint? ?? 0x1000;
				// A configured Win32_OperatingSystem_OSLanguage entry replaces the WMI value. The
				// value passes through int because the lookup takes and returns ints.
				int_OSLanguage = Convert.ToUInt32(ConfigHelper.Default.GetPropertyAsInt("", "Win32_OperatingSystem_OSLanguage", Convert.ToInt32(int_OSLanguage)));
				return int_OSLanguage;
			}
		}
		//------------------------------------------------------------
		public string Locale
		{
			get
			{
				string str_Locale = Dynamic.WMI_Locale as string ?? string.Empty;
				// The same override applies here: a configured Win32_OperatingSystem_Locale wins,
				// and otherwise the WMI string or an empty string is returned.
				str_Locale = ConfigHelper.Default.GetProperty("", "Win32_OperatingSystem_Locale", str_Locale);
				return str_Locale;
			}
		}
		//------------------------------------------------------------
		public ushort OSType { get { return Dynamic.WMI_OSType as ushort? ?? default(ushort); } }
		//------------------------------------------------------------
		public uint ProductType { get { return Dynamic.WMI_ProductType as uint? ?? 1u; } }
		//------------------------------------------------------------
		public ushort ServicePackMajorVersion { get { return Dynamic.WMI_ServicePackMajorVersion as ushort? ?? default(ushort); } }
		//------------------------------------------------------------
		public ushort ServicePackMinorVersion { get { return Dynamic.WMI_ServicePackMinorVersion as ushort? ?? default(ushort); } }
		//------------------------------------------------------------
		public uint SuiteMask { get { return Dynamic.WMI_SuiteMask as uint? ?? default(uint); } }
		//------------------------------------------------------------
		public string Version { get { return Dynamic.WMI_Version as string ?? string.Empty; } }
	}
}
