#if HYPERV_V2
using System;
using System.Management;

namespace WelmeVio.HyperV
{
    public class Msvm_VirtualHardDiskInfo : WMIHyperVAPIObject<Msvm_VirtualHardDiskInfo>
    {
        public Msvm_VirtualHardDiskInfo()
            : base()
        {
        }

        public Msvm_VirtualHardDiskInfo(ManagementObject wmiObject)
            : base(wmiObject)
        {
        }

        public UInt16 Type
        {
            get
            {
                return this.Dynamic.WMI_Type as UInt16? ?? 2;
            }
        }

        public UInt64 FileSize
        {
            get
            {
                return this.Dynamic.WMI_FileSize as UInt64? ?? 0;
            }
        }

        public UInt64 MaxInternalSize
        {
            get
            {
                return this.Dynamic.WMI_MaxInternalSize as UInt64? ?? 0;
            }
        }

        public Boolean InSavedState
        {
            get
            {
                return this.Dynamic.WMI_InSavedState as bool? ?? false;
            }
        }

        public Boolean InUse
        {
            get
            {
                return this.Dynamic.WMI_InUse as bool? ?? false;
            }
        }

        public String ParentPath
        {
            get
            {
                return this.Dynamic.WMI_ParentPath as String ?? string.Empty;
            }
        }
    }
}
#endif
