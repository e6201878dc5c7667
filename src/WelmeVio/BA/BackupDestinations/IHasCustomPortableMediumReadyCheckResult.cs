/*
 * Lets a destination supply its own severity, condition and additional text for the portable
 * medium ready check.
 */
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupDestinations
{
	public interface IHasCustomPortableMediumReadyCheckResult
	{
		BackupConditionSeverity PortableMediumReadyCheckSeverity
		{
			get;
		}

		BackupConditionEnum PortableMediumReadyCheckCondition
		{
			get;
		}

		string PortableMediumReadyCheckAdditionalInfo
		{
			get;
		}
	}
}
