/*
 * Unknown is 0 and Other last; between them, larger numbers mostly mean older Windows releases.
 */
namespace WelmeVio.SupportedApplications {
public enum WindowsVersion {
	Unknown,
	Windows2022,
	Windows11,
	Windows2019,
	Windows2016,
	WindowsTen,
	Windows2012r2,
	Windows8Point1,
	Windows2012,
	Windows8,
	Windows2008r2,
	Windows7,
	Windows2008,
	WindowsVista,
	WindowsXP,
	WindowsXPHome,
	Windows2003,
	Windows2000,
	WindowsME,
	Windows98,
	WindowsNT,
	Windows95,
	Other
}
}
