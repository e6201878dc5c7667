/*
 * Typed WMI object wrapper; both constructors simply defer to the generic CIM_ComputerSystem base.
 */
using WelmeVio.WMI;

namespace WelmeVio.HyperV
{
    public class Msvm_ComputerSystem : CIM_ComputerSystem<Msvm_ComputerSystem>
    {
        public Msvm_ComputerSystem() { }
        public Msvm_ComputerSystem(System.Management.ManagementObject wmiObject) : base(wmiObject) { }
    }
}
