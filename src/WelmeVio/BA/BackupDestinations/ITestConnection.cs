/*
 * Connection test returning a check section and writing details through a ref string; it extends
 * IHowExecuteOptions and takes test options through a setter.
 */
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupDestinations
{
	public interface ITestConnection : IHowExecuteOptions
	{
		DestinationCheckSection TestConnection(ref string details, GenericMedium medium, ICanRequestProtectorAccess protectorAccess, IMachineNameJobKey machineNameJobKey);

		IHowExecuteOptions HowToTestOptions
		{
			set;
		}
	}
}
