using System;
using System.Runtime.InteropServices;

using WelmeVio.BA.ServiceProcess;
using WelmeVio.Globalization;

namespace WelmeVio.ServiceProcess
{
    /// <summary>
    /// Access rights asked of the service control manager and of a service.
    /// </summary>
    [Flags]
    public enum SERVICE_ACCESS : uint
    {
        SC_MANAGER_CONNECT = 0x0001,
        SERVICE_CHANGE_CONFIG = 0x0002
    }

    /// <summary>
    /// The service control manager calls (advapi32) that the services use to change their own
    /// configuration.
    /// </summary>
    public static class ServiceEx
    {
        public enum ServiceConfig2InfoLevel : uint
        {
            SERVICE_PRESHUTDOWN_INFO = 7
        }

        /// <summary>
        /// How long the service control manager waits for the service after the preshutdown
        /// notification, in milliseconds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SERVICE_PRESHUTDOWN_INFO
        {
            public uint dwPreshutdownTimeout;
        }

        /// <summary>The Windows service name of a service, which its type's Description holds.</summary>
        public static string GetServiceName(BAServiceType type)
        {
            return LocalizedEnums.ToString(type);
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, SERVICE_ACCESS desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenService(IntPtr scManager, string serviceName, SERVICE_ACCESS desiredAccess);

        /// <summary>Returns 0 when the change failed.</summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int ChangeServiceConfig2(IntPtr service, ServiceConfig2InfoLevel infoLevel, ref SERVICE_PRESHUTDOWN_INFO info);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CloseServiceHandle(IntPtr handle);
    }
}
