#if HYPERV_V2
using System;
using System.Management;

namespace WelmeVio.HyperV
{
    public class Msvm_ShutdownComponent : WMI.HyperV.WMIHyperVAPIObject<Msvm_ShutdownComponent>
    {
        public Msvm_ShutdownComponent()
            : base()
        {
        }

        public Msvm_ShutdownComponent(ManagementObject wmiObject)
            : base(wmiObject)
        {
        }

        public WMI.HyperV.WmiOperatingStatus OperatingStatus
        {
            get
            {
                WMI.HyperV.WmiOperatingStatus value = WMI.HyperV.WmiOperatingStatus.Unknown;

                UInt16? status = this.Dynamic.WMI_OperatingStatus as UInt16?;
                if (status != null)
                {
                    value = (WMI.HyperV.WmiOperatingStatus)(UInt16)status.Value;
                }

                return value;
            }
        }

        public uint InitiateShutdown(Boolean force, String reason)
        {
            const uint JOB_CREATED = 0xffff;
            uint statusCode = JOB_CREATED;

            dynamic result = this.Dynamic.WMI_InitiateShutdown(Force: force, Reason: reason);

            return statusCode;
        }
    }
}
#endif
