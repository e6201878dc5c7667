using System;
using WelmeVio.SupportedApplications;

namespace WelmeVio.BA.Helpers
{
    /// <summary>
    /// The names a backup is filed under: the machine name (the machine's full DNS name) and the
    /// computer name (its first label, the name Windows shows).
    /// </summary>
    public static class MachineNameHelper
    {
        public static string GetDefaultMachineName()
        {
            return WindowsInfo.Instance.FullMachineName;
        }

        public static string GetDefaultComputerName()
        {
            return GetComputerName(GetDefaultMachineName());
        }

        /// <summary>
        /// The computer name within a full machine name: everything before the first dot.
        /// </summary>
        public static string GetComputerName(string machineName)
        {
            if (string.IsNullOrEmpty(machineName))
                return string.Empty;
            int dot = machineName.IndexOf('.');
            return dot < 0 ? machineName : machineName.Substring(0, dot);
        }
    }
}
