/*
 * Requested-state codes for a WMI computer system, stored as ushort. The values are sparse, so
 * casting any other number yields an unnamed member.
 */
namespace WelmeVio.HyperV
{
    public enum WmiComputerSystemRequestedState : ushort  // See: https://msdn.microsoft.com/en-us/library/cc160706(v=vs.110).aspx
    {
        Enabled                 = 2,
        Disabled                = 3,
        Reboot                  = 10,
        Reset                   = 11,
        DMTFReserved            = 13,
        Paused                  = 32768,
        Suspended               = 32769
    }
}
