using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;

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
        SERVICE_CHANGE_CONFIG = 0x0002,

        // start types and the "leave as it is" value of ChangeServiceConfig
        SERVICE_BOOT_START = 0x0000,
        SERVICE_SYSTEM_START = 0x0001,
        SERVICE_AUTO_START = 0x0002,
        SERVICE_DEMAND_START = 0x0003,
        SERVICE_DISABLED = 0x0004,
        SERVICE_NO_CHANGE = 0xFFFFFFFF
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

        /// <summary>
        /// Whether a service of that name is installed on this machine; where there is no service
        /// control manager to list them (Mono off Windows), none is.
        /// </summary>
        public static bool IsServiceInstalled(string serviceName)
        {
            try
            {
                return ServiceController.GetServices().Any(s => string.Equals(s.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
            }
            catch (NotImplementedException)
            {
                return false;
            }
        }

        public static bool IsServiceDisabled(string serviceName)
        {
            using (var controller = new ServiceController(serviceName))
                return controller.StartType == ServiceStartMode.Disabled;
        }

        public static bool IsServiceInstalledAndNotDisabled(string serviceName)
        {
            return IsServiceInstalled(serviceName) && !IsServiceDisabled(serviceName);
        }

        /// <summary>
        /// Starts the service (unless it runs already) and waits up to timeoutSeconds for it to
        /// run; a failure or a timeout throws.
        /// </summary>
        public static void ServiceStart(string serviceName, int timeoutSeconds)
        {
            bool wasAlreadyStarted;
            ServiceStart(serviceName, timeoutSeconds, null, out wasAlreadyStarted);
        }

        /// <summary>
        /// Stops the service (unless it is stopped already) and waits up to timeoutSeconds for it
        /// to stop; a failure or a timeout throws.
        /// </summary>
        public static bool ServiceStop(string serviceName, int timeoutSeconds)
        {
            bool wasAlreadyStopped;
            ServiceStop(serviceName, timeoutSeconds, null, out wasAlreadyStopped);
            return true;
        }

        /// <summary>
        /// As ServiceStart, on machineName (null: this machine); false instead of an exception.
        /// </summary>
        public static bool ServiceStartNoException(string serviceName, int timeoutSeconds, string machineName, out bool wasAlreadyStarted)
        {
            wasAlreadyStarted = false;
            try
            {
                ServiceStart(serviceName, timeoutSeconds, machineName, out wasAlreadyStarted);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// As ServiceStop, on machineName (null: this machine); false instead of an exception.
        /// </summary>
        public static bool ServiceStopNoException(string serviceName, int timeoutSeconds, string machineName, out bool wasAlreadyStopped)
        {
            wasAlreadyStopped = false;
            try
            {
                ServiceStop(serviceName, timeoutSeconds, machineName, out wasAlreadyStopped);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void ServiceStart(BAServiceType type, int timeoutSeconds)
        {
            ServiceStart(GetServiceName(type), timeoutSeconds);
        }

        public static bool ServiceStop(BAServiceType type, int timeoutSeconds)
        {
            return ServiceStop(GetServiceName(type), timeoutSeconds);
        }

        /// <summary>As ServiceStop, on machineName (null: this machine).</summary>
        public static void ServiceStop(BAServiceType type, int timeoutSeconds, string machineName)
        {
            bool wasAlreadyStopped;
            ServiceStop(GetServiceName(type), timeoutSeconds, machineName, out wasAlreadyStopped);
        }

        public static ServiceControllerStatus GetServiceStatus(BAServiceType type)
        {
            return GetServiceStatus(type, null);
        }

        /// <summary>The state of the service on machineName (null: this machine).</summary>
        public static ServiceControllerStatus GetServiceStatus(BAServiceType type, string machineName)
        {
            using (var controller = OpenController(GetServiceName(type), machineName))
                return controller.Status;
        }

        /// <summary>The service's start mode by name: Boot, System, Automatic, Manual or Disabled.</summary>
        public static string GetStartupType(BAServiceType type)
        {
            using (var controller = OpenController(GetServiceName(type), null))
                return controller.StartType.ToString();
        }

        /// <summary>
        /// Changes the service's configuration; SERVICE_NO_CHANGE and null leave a field as it is.
        /// A failure throws.
        /// </summary>
        public static void ChangeServiceConfig(BAServiceType type, SERVICE_ACCESS serviceType, SERVICE_ACCESS startType, SERVICE_ACCESS errorControl,
            string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password, string displayName)
        {
            IntPtr scManager = OpenSCManager(null, null, SERVICE_ACCESS.SC_MANAGER_CONNECT);
            if (scManager == IntPtr.Zero)
                throw new System.ComponentModel.Win32Exception();
            try
            {
                IntPtr service = OpenService(scManager, GetServiceName(type), SERVICE_ACCESS.SERVICE_CHANGE_CONFIG);
                if (service == IntPtr.Zero)
                    throw new System.ComponentModel.Win32Exception();
                try
                {
                    if (!ChangeServiceConfig(service, serviceType, startType, errorControl, binaryPathName, loadOrderGroup, tagId, dependencies, serviceStartName, password, displayName))
                        throw new System.ComponentModel.Win32Exception();
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scManager);
            }
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "ChangeServiceConfigW")]
        static extern bool ChangeServiceConfig(IntPtr service, SERVICE_ACCESS serviceType, SERVICE_ACCESS startType, SERVICE_ACCESS errorControl,
            string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password, string displayName);

        static ServiceController OpenController(string serviceName, string machineName)
        {
            return machineName == null ? new ServiceController(serviceName) : new ServiceController(serviceName, machineName);
        }

        static void ServiceStart(string serviceName, int timeoutSeconds, string machineName, out bool wasAlreadyStarted)
        {
            using (var controller = OpenController(serviceName, machineName))
            {
                wasAlreadyStarted = controller.Status == ServiceControllerStatus.Running;
                if (wasAlreadyStarted)
                    return;
                if (controller.Status != ServiceControllerStatus.StartPending)
                    controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(timeoutSeconds));
            }
        }

        static void ServiceStop(string serviceName, int timeoutSeconds, string machineName, out bool wasAlreadyStopped)
        {
            using (var controller = OpenController(serviceName, machineName))
            {
                wasAlreadyStopped = controller.Status == ServiceControllerStatus.Stopped;
                if (wasAlreadyStopped)
                    return;
                if (controller.Status != ServiceControllerStatus.StopPending)
                    controller.Stop();
                controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(timeoutSeconds));
            }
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
