/*
 * Gives the settings-data component association its own typed wrapper, adding only a parameterless
 * constructor and one that wraps an existing ManagementObject.
 */
using System.Management;

using WelmeVio.Logging;
using WelmeVio.WMI;
using WelmeVio.SupportedApplications;

namespace WelmeVio.HyperV
{
	public class Msvm_VirtualSystemSettingDataComponent : WMIHyperVAPIObject<Msvm_VirtualSystemSettingDataComponent>
	{
        public Msvm_VirtualSystemSettingDataComponent()
		{
		}

		public Msvm_VirtualSystemSettingDataComponent(ManagementObject wmiObject) : base(wmiObject)
		{
		}

    }
}
