#if HYPERV_V2
using System.Management;

namespace WelmeVio.HyperV
{
    public class Msvm_SummaryInformation : WMIHyperVAPIObject<Msvm_SummaryInformation>
    {
        public Msvm_SummaryInformation()
            : base()
        {
        }

        public Msvm_SummaryInformation(ManagementObject wmiObject)
            : base(wmiObject)
        {
        }
    }
}
#endif
