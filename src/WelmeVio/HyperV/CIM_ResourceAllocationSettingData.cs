/*
 * Generic WMI wrapper for resource allocation setting data, adding only constructors for a new or
 * existing management object.
 */
using WelmeVio.WMI;

namespace WelmeVio.HyperV
{
    public class CIM_ResourceAllocationSettingData<T> : WMIHyperVAPIObject<T> where T : CIM_ResourceAllocationSettingData<T>, new()
    {
        public CIM_ResourceAllocationSettingData() : base() { }
        public CIM_ResourceAllocationSettingData(System.Management.ManagementObject wmiObject) : base(wmiObject) { }
    }
}
