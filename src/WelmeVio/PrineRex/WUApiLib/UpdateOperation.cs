/*
 * Whether a history entry was an install or an uninstall, with the values matching COM.
 */
using System.Runtime.InteropServices;

namespace WUApiLib
{
	[TypeIdentifier("b596cc9f-56e5-419e-a622-e01bb457431e", "WUApiLib.UpdateOperation")]
	public enum UpdateOperation
	{
		uoInstallation = 1,
		uoUninstallation = 2
	}
}
