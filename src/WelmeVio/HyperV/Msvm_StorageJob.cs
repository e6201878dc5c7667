#if HYPERV_V2
using System.Management;

namespace WelmeVio.HyperV
{
    public class Msvm_StorageJob : CIM_ConcreteJob<Msvm_StorageJob>
    {
        public Msvm_StorageJob()
            : base()
        { 
        }

        public Msvm_StorageJob(ManagementObject wmiObject)
            : base(wmiObject)
        {
        }
    }
}
#endif
