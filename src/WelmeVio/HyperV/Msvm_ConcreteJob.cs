/*
 * Typed job wrapper whose constructors only forward to the generic CIM_ConcreteJob base.
 */
using WelmeVio.WMI;


namespace WelmeVio.HyperV
{
    public class Msvm_ConcreteJob : CIM_ConcreteJob<Msvm_ConcreteJob>
    {
        public Msvm_ConcreteJob() { }
        public Msvm_ConcreteJob(System.Management.ManagementObject wmiObject) : base(wmiObject) { }

    }
}
