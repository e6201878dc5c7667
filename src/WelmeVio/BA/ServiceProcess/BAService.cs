/*
 * Offers static helpers to name, query, start, stop and configure the product's Windows services,
 * mostly by forwarding to WelmeVio.ServiceProcess.ServiceEx. The IsKamino flag picks which service
 * type the shortcut methods act on, and the four localized display names map onto the four service
 * types. SetServiceRecoveryOptions works directly through advapi32. It reads the current failure
 * actions and writes new ones only when they differ from three restarts after 10000 ms with a zero
 * reset period.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace WelmeVio.BA.ServiceProcess
{
    /// <summary>
    /// Wraps the product's background services; the main and update service change with
    /// Software.Software.Instance.IsKamino, so callers should ask GetPrineRexServiceType or
    /// GetUpdateServiceType rather than fixing a value.
    /// </summary>
    [Serializable]
    public class BAService
    {
        public const Int32 BAServiceStartTimeoutSecs = 600;
        public const Int32 BAServiceStopTimeoutSecs = 600;

        [Globalization.LocalizedSetting]
        protected static String lsPrineRexServiceDisplayName = "PrineRex Service";
        [Globalization.LocalizedSetting]
        protected static String lsPrineRexKaminoServiceDisplayName = "PrineRex Next Gen Service";
        [Globalization.LocalizedSetting]
        protected static String lsPrineRexUpdateServiceDisplayName = "PrineRex Update Service";
        [Globalization.LocalizedSetting]
        protected static String lsPrineRexKaminoUpdateServiceDisplayName = "PrineRex Next Gen Update Service";

        /// <summary>
        /// Managed mirror of the Win32 SERVICE_FAILURE_ACTIONS structure. The field order and
        /// sequential layout must match it, because the class is marshalled both out of a query
        /// buffer and into an allocated block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class SERVICE_FAILURE_ACTIONS
        {
            public Int32 dwResetPeriod;
            [MarshalAs(UnmanagedType.LPWStr)]
            public String lpRebootMsg;
            [MarshalAs(UnmanagedType.LPWStr)]
            public String lpCommand;
            public Int32 cActions;
            /// <summary>
            /// Address of cActions consecutive SC_ACTION records.
            /// </summary>
            public IntPtr lpsaActions;
        }
        /// <summary>
        /// Values match the Win32 SC_ACTION_TYPE constants; only RESTART is used here.
        /// </summary>
        private enum SC_ACTION_TYPE : int
        {
            SC_ACTION_NONE =        0,
            SC_ACTION_RESTART =     1,
            SC_ACTION_REBOOT =      2,
            SC_ACTION_RUN_COMMAND = 3
        }
        /// <summary>
        /// Mirror of Win32 SC_ACTION: an action type followed by a delay in milliseconds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class SC_ACTION
        {
            public SC_ACTION_TYPE type;
            public uint dwDelay;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool ChangeServiceConfig2(IntPtr hService, int dwInfoLevel, IntPtr lpInfo);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool QueryServiceConfig2(
            IntPtr hService,
            UInt32 dwInfoLevel,
            IntPtr buffer,
            UInt32 cbBufSize,
            out UInt32 pcbBytesNeeded);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern UInt32 GetLastError();


        /// <summary>
        /// Info level given to both QueryServiceConfig2 and ChangeServiceConfig2 to select the
        /// failure-actions structure.
        /// </summary>
        private const Int32 SERVICE_CONFIG_FAILURE_ACTIONS = 2;

        public static String GetPrineRexServiceName()
        {
            return GetServiceName(GetPrineRexServiceType());
        }

        public static String GetServiceName(BAServiceType type)
        {
            return WelmeVio.ServiceProcess.ServiceEx.GetServiceName(type);
        }
        /// <summary>
        /// An unlisted type is logged at debug level and falls back to its enum member name.
        /// </summary>
        public static String GetServiceDisplayName(BAServiceType type)
        {
            switch (type)
            {
                case BAServiceType.PrineRex:
                    return lsPrineRexServiceDisplayName;
                case BAServiceType.PrineRexKamino:
                    return lsPrineRexKaminoServiceDisplayName;
                case BAServiceType.PrineRexUpdateService:
                    return lsPrineRexUpdateServiceDisplayName;
                case BAServiceType.PrineRexUpdateServiceKamino:
                    return lsPrineRexKaminoUpdateServiceDisplayName;

                default:
                    Logging.EventLog.LogDebug("Installer", "Unhandled service type", type.ToString());
                    return type.ToString();
            }
        }
        public static ServiceControllerStatus GetServiceStatus(BAServiceType type)
        {
            return WelmeVio.ServiceProcess.ServiceEx.GetServiceStatus(type);
        }
        public static ServiceControllerStatus GetServiceStatus(BAServiceType type, String machineName)
        {
            return WelmeVio.ServiceProcess.ServiceEx.GetServiceStatus(type, machineName);
        }
        public static Boolean IsPrineRexServiceRunning()
        {
            return GetServiceStatus(GetPrineRexServiceType()) == ServiceControllerStatus.Running;
        }
        public static String GetStartupType(BAServiceType service)
        {
            return WelmeVio.ServiceProcess.ServiceEx.GetStartupType(service);
        }
        /// <summary>
        /// Chooses between the two main service types on the IsKamino flag; GetUpdateServiceType
        /// does the same for the update service.
        /// </summary>
        public static BAServiceType GetPrineRexServiceType()
        {
            if(!Software.Software.Instance.IsKamino)
            {
                return BAServiceType.PrineRex;
            }

            return BAServiceType.PrineRexKamino;
        }

        public static BAServiceType GetUpdateServiceType()
        {
            if (!Software.Software.Instance.IsKamino)
            {
                return BAServiceType.PrineRexUpdateService;
            }

            return BAServiceType.PrineRexUpdateServiceKamino;
        }

        /// <summary>
        /// Maps the requested mode to a start-type value. A mode outside the five listed leaves
        /// SERVICE_NO_CHANGE, so the call then requests no start-type change. The other two access
        /// values are also passed as SERVICE_NO_CHANGE.
        /// </summary>
        public static void SetStartupType(BAServiceType service, WelmeVio.ServiceProcess.ServiceStartupType mode)
        {
            WelmeVio.ServiceProcess.SERVICE_ACCESS sa = WelmeVio.ServiceProcess.SERVICE_ACCESS.SERVICE_NO_CHANGE;
            switch (mode)
            {
                case WelmeVio.ServiceProcess.ServiceStartupType.Disabled:
                    sa = WelmeVio.ServiceProcess.SERVICE_ACCESS.SERVICE_DISABLED;
                    break;
                case WelmeVio.ServiceProcess.ServiceStartupType.Manual:
                    sa = WelmeVio.ServiceProcess.SERVICE_ACCESS.SERVICE_DEMAND_START;
                    break;
                case WelmeVio.ServiceProcess.ServiceStartupType.Automatic:
                    sa = WelmeVio.ServiceProcess.SERVICE_ACCESS.SERVICE_AUTO_START;
                    break;
                case WelmeVio.ServiceProcess.ServiceStartupType.Boot:
                    sa = WelmeVio.ServiceProcess.SERVICE_ACCESS.SERVICE_BOOT_START;
                    break;
                case WelmeVio.ServiceProcess.ServiceStartupType.System:
                    sa = WelmeVio.ServiceProcess.SERVICE_ACCESS.SERVICE_SYSTEM_START;
                    break;
            }
            WelmeVio.ServiceProcess.ServiceEx.ChangeServiceConfig(service, WelmeVio.ServiceProcess.SERVICE_ACCESS.SERVICE_NO_CHANGE, sa,
                WelmeVio.ServiceProcess.SERVICE_ACCESS.SERVICE_NO_CHANGE, null, null, IntPtr.Zero, null, null, null, null);
        }

        public static void StartPrineRexService()
        {
            ServiceStart(GetPrineRexServiceType(), BAServiceStartTimeoutSecs );
        }
        public static void ServiceStart(BAServiceType type, Int32 timeout)
        {
            WelmeVio.ServiceProcess.ServiceEx.ServiceStart(type, timeout);
        }
        public static Boolean StopPrineRexService()
        {
            return ServiceStop(GetPrineRexServiceType(), BAServiceStopTimeoutSecs );
        }
        public static bool ServiceStop(BAServiceType type, Int32 timeout)
        {
           return WelmeVio.ServiceProcess.ServiceEx.ServiceStop(type, timeout);
        }
        public static void ServiceStop(BAServiceType type, Int32 timeout, String machineName)
        {
            WelmeVio.ServiceProcess.ServiceEx.ServiceStop(type, timeout, machineName);
        }

        /// <summary>
        /// Returns false when the service already has the wanted recovery setting, and true after
        /// writing it. A failed query is logged and treated as needing the update. A failed
        /// allocation or ChangeServiceConfig2 call throws, with both unmanaged blocks freed in the
        /// outer finally.
        /// </summary>
        public static bool SetServiceRecoveryOptions(BAServiceType type)
        {
            IntPtr actionsPtr = IntPtr.Zero;
            IntPtr failureActionsPtr = IntPtr.Zero;
            
            try
            {
                // set service recovery options
                var serviceName = GetServiceName(type);
                var serviceController = new ServiceController(serviceName);

                // Raw handle of the opened service, shared by the query and the change call.
                var serviceHandle = serviceController.ServiceHandle.DangerousGetHandle();

                // Query service config
                IntPtr level2InfoBuffer = IntPtr.Zero;
                bool hasSettings = false;

                try
                {
                    uint bytesNeeded = 0;
                    // This call passes no buffer only to learn the required size in bytesNeeded,
                    // so its return value is ignored.
                    QueryServiceConfig2(
                        serviceHandle,
                        SERVICE_CONFIG_FAILURE_ACTIONS,
                        IntPtr.Zero,
                        0,
                        out bytesNeeded);
                    if (bytesNeeded == 0)
                        throw new Exception("Zero buffer size for service query");

                    level2InfoBuffer = Marshal.AllocHGlobal((int)bytesNeeded);
                    // The second call fills the allocated buffer; the structure and the action
                    // array it points to both live in that buffer.
                    if (!QueryServiceConfig2(
                       serviceHandle,
                       SERVICE_CONFIG_FAILURE_ACTIONS,
                       level2InfoBuffer,
                       bytesNeeded,
                       out bytesNeeded))
                    {
                        throw new Exception(String.Format("Failed querying service settings with error: {0}", GetLastError())); 
                    }

                    var queryLevel2 = new SERVICE_FAILURE_ACTIONS();
                    Marshal.PtrToStructure(level2InfoBuffer, queryLevel2);

                    // The stored setting counts as matching only with exactly three actions and a
                    // zero reset period. Each action is then checked in turn; for example, a
                    // second action with delay 5000 clears hasSettings and ends the loop.
                    if (queryLevel2.cActions != 3 || queryLevel2.dwResetPeriod != 0)
                        hasSettings = false;
                    else
                    {
                        hasSettings = true;

                        int offset = 0;
                        for (int i = 0; (i < queryLevel2.cActions) && hasSettings; i ++)
                        {
                            // lpsaActions points into level2InfoBuffer, so the actions must be
                            // read here before the finally frees that buffer; offset advances by
                            // the marshalled SC_ACTION size.
                            var action = Marshal.PtrToStructure<SC_ACTION>(queryLevel2.lpsaActions + offset);

                            if (action.type != SC_ACTION_TYPE.SC_ACTION_RESTART || action.dwDelay != 10000)
                                hasSettings = false;

                            offset += Marshal.SizeOf(action);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.EventLog.LogError(Logging.ErrorLevel.Error, "Service config", "", "Error while querying service config - forcing update", ex);
                    hasSettings = false;
                }
                finally
                {
                    if (level2InfoBuffer != IntPtr.Zero)
                        Marshal.FreeHGlobal(level2InfoBuffer);
                }

                // Already configured, so nothing is written.
                if (hasSettings)
                    return false;


                SC_ACTION restartAction = new SC_ACTION();
                restartAction.type = SC_ACTION_TYPE.SC_ACTION_RESTART;
                restartAction.dwDelay = 10000;

                // Three copies of restartAction laid end to end, e.g. 3 × 8 bytes = 24 if SC_ACTION
                // marshals to 8 bytes.
                actionsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(restartAction) * 3);
                if (actionsPtr == IntPtr.Zero)
                {
                    throw new Exception("BAService: Failed to allocate service action");
                }

                // A separate cursor keeps actionsPtr at the block start for lpsaActions and for
                // FreeHGlobal.
                IntPtr tempActionPtr = new IntPtr(actionsPtr.ToInt64());

                for (int i = 0; i < 3; i++)
                {
                    // fDeleteOld is false because the block is freshly allocated and holds no
                    // earlier structure.
                    Marshal.StructureToPtr(restartAction, tempActionPtr, false);
                    tempActionPtr = (IntPtr)((long)tempActionPtr + Marshal.SizeOf(restartAction));
                }

                // A zero reset period and three restart actions match exactly what the query
                // checks for, so a later call finds hasSettings true and returns false.
                SERVICE_FAILURE_ACTIONS sa = new SERVICE_FAILURE_ACTIONS();
                sa.dwResetPeriod = 0;
                sa.lpRebootMsg = "";
                sa.lpCommand = "";
                sa.cActions = 3;
                // sa stores only this address, so actionsPtr must stay allocated until
                // ChangeServiceConfig2 returns.
                sa.lpsaActions = actionsPtr;

                failureActionsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(sa));
                if (failureActionsPtr == IntPtr.Zero)
                {
                    throw new Exception("BAService: Failed to allocate service action info");
                }
                Marshal.StructureToPtr(sa, failureActionsPtr, false);

                if (!ChangeServiceConfig2(serviceHandle, SERVICE_CONFIG_FAILURE_ACTIONS, failureActionsPtr))
                {
                    uint iLastError = GetLastError();
                    throw new Exception(String.Format("BAService: ChangeServiceConfig2 failed with error: {0}", iLastError));
                }
            }
            finally
            {
                if (failureActionsPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(failureActionsPtr);
                }

                if (actionsPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(actionsPtr);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the Description value from the service's key under HKLM
        /// System\CurrentControlSet\services; SetServiceDescription writes the same value.
        /// </summary>
        public static String GetServiceDescription(String serviceName)
        {
            return Win32.RegistryKeyEx.GetStringValue(RegistryHive.LocalMachine, @"System\CurrentControlSet\services\" + serviceName,
                "Description");
        }

        public static void SetServiceDescription(String serviceName, String description)
        {
            Win32.RegistryKeyEx.SetStringValue(RegistryHive.LocalMachine, @"System\CurrentControlSet\services\" + serviceName,
               "Description", description);
        }
    }
}
