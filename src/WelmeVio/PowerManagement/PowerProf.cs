/*
 * Declares the SetSuspendState import from Powrprof.dll, which puts the system into sleep or
 * hibernation.
 */
using System.Runtime.InteropServices;

namespace WelmeVio.PowerManagement
{
    public class PowerProf
    {
        // Functions
        [DllImport("Powrprof.dll", SetLastError = true)]
        public static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);
    }
}
