/*
 * Operating system families numbered 16 to 18, so the zero default names none of them.
 */
using WelmeVio.Functional;
using WelmeVio.IO;
using Microsoft.Win32;


namespace WelmeVio.SupportedApplications {
public enum OSType {
		Windows95   = 16,
		Windows98	= 17,
		WindowsNT   = 18
}
}
