/*
 * Sorts object lock check results into not-configured, not-valid and warning groups.
 * NotConfiguredAccessDenied falls into all three, but counts as not valid only when
 * includeAccessDenied is true.
 */
namespace WelmeVio.Cloud;

public static class ObjectLockCheckStatusExtensions
{
	public static bool IsNotConfigured(this ObjectLockCheckStatus checkStatus)
	{
		// The enum's zero value counts as not configured, along with NotConfiguredAccessDenied.
		return (int)checkStatus == 0 || checkStatus == ObjectLockCheckStatus.NotConfiguredAccessDenied;
	}

	public static bool IsNotValid(this ObjectLockCheckStatus checkStatus, bool includeAccessDenied)
	{
		switch (checkStatus)
		{
		case ObjectLockCheckStatus.ConfiguredWithoutRetention:
		case ObjectLockCheckStatus.ConfiguredComplianceWithoutVersioning:
		case ObjectLockCheckStatus.ConfiguredGovernance:
		case ObjectLockCheckStatus.ConfiguredContainerLevel:
			return true;
		default:
			// Any other status, including a valid configuration, returns false here.
			return includeAccessDenied && checkStatus == ObjectLockCheckStatus.NotConfiguredAccessDenied;
		}
	}

	public static bool IsWarning(this ObjectLockCheckStatus checkStatus)
	{
		switch (checkStatus)
		{
		case ObjectLockCheckStatus.NotConfiguredAccessDenied:
		case ObjectLockCheckStatus.ConfiguredWithExpectedWithDefault:
		case ObjectLockCheckStatus.ConfiguredWithExpectedWithDefaultUpdated:
			return true;
		default:
			return false;
		}
	}
}
