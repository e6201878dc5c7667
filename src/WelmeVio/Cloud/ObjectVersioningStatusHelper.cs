/*
 * Treats a versioning status as supported when it is Enabled or Suspended, otherwise not.
 */
namespace WelmeVio.Cloud;

public static class ObjectVersioningStatusHelper
{
	public static bool IsSupported(this ObjectVersioningStatus versioningStatus)
	{
		if (versioningStatus != ObjectVersioningStatus.Enabled)
		{
			return versioningStatus == ObjectVersioningStatus.Suspended;
		}
		return true;
	}
}
