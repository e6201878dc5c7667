#if HYPERV_V2
using System;
using System.Management;

namespace WelmeVio.HyperV
{
    public class Msvm_StorageAllocationSettingData : CIM_ResourceAllocationSettingData<Msvm_StorageAllocationSettingData>
    {
        public Msvm_StorageAllocationSettingData()
            : base()
        {
        }

        public Msvm_StorageAllocationSettingData(ManagementObject wmiObject)
            : base(wmiObject)
        {
        }

        public String[] HostResource 
        {
            get
            {
                return this.Dynamic.WMI_HostResource as String[];
            }
            set
            {
                this.Dynamic.WMI_HostResource = value;
            }
        }

        public String Parent 
        { 
            get
            {
                return this.Dynamic.WMI_Parent as String ?? string.Empty;
            }
        }
    }
}
#endif
