/*
 * Reads a virtual hard disk's setting data through an image management service WMI object. The
 * out-parameter overload chooses the WMI method by namespace and returns its raw code. The typed
 * overload turns that code into a setting-data object. It parses at once on zero, waits for the
 * storage job on the async code, and throws on any other code.
 */
using WelmeVio.Logging;
using WelmeVio.WMI;
using System.Runtime.InteropServices;


namespace WelmeVio.HyperV
{

    public class Msvm_ImageManagementService : WMIHyperVAPIObject<Msvm_ImageManagementService>
    {
        public Msvm_ImageManagementService() { }

        public Msvm_ImageManagementService(System.Management.ManagementObject wmiObject) : base(wmiObject) { }

        public uint GetVirtualHardDiskSettingData(string path, out string settingData, out Msvm_StorageJob job)
        {
            uint retVal = 0;
            job = null;
            object callResult = null;
            string key = "";
            // Only the v2 namespace has GetVirtualHardDiskSettingData; other namespaces fall back
            // to GetVirtualHardDiskInfo, whose output parameter is named Info, hence the differing
            // key.
            if (WMIScope == "root\\virtualization\\v2")
            {
                callResult = _this.WMI_GetVirtualHardDiskSettingData(Path: path, SettingData: out settingData, Job: out job);
                key = "SettingData";
            }
            else
            {
                callResult = _this.WMI_GetVirtualHardDiskInfo(Path: path, Info: out settingData, Job: out job);
                key = "Info";
            }

            // A dynamic invocation result overrides the out values with its named out argument,
            // job and return code; any other result leaves retVal at 0.
            if (callResult is WMIDynamicInvocationResult mgmtRes)
            {
                settingData = mgmtRes.OutArguments[key].As<string>();
                job = Msvm_StorageJob.FromInvocationResult(mgmtRes);
                retVal = mgmtRes.Result.As<uint>(0u);
            }

            return retVal;
        }

        public Msvm_VirtualHardDiskSettingData GetVirtualHardDiskSettingData(string path)
        {
            Msvm_VirtualHardDiskSettingData retVal = null;
            string settingEmbeddedInstance = "";
            var returnCode = GetVirtualHardDiskSettingData(path, out settingEmbeddedInstance, out Msvm_StorageJob job);
            switch (returnCode)
            {
                case 0:
                    retVal = WMIDynamicObject<Msvm_VirtualHardDiskSettingData>.FromEmbeddedInstance(settingEmbeddedInstance);
                    break;
                // The started job is awaited for at most 10000 ms; on timeout the failure is only
                // logged and null is returned.
                case WMI_ERROR_ASYNC_JOB_STARTED:
                    if (CIM_ConcreteJob<Msvm_StorageJob>.Wait(job, 10000))
                        retVal = WMIDynamicObject<Msvm_VirtualHardDiskSettingData>.FromEmbeddedInstance(settingEmbeddedInstance);
                    else
                        EventLog.AlternateLog("Msvm_ImageManagementService.GetVirtualHardDiskSettingData: Failed to retrieve settings for '{0}'", path);
                    break;
                default:
                    // Any other code, cast to int, becomes the exception's error code.
                    throw new ExternalException($"Msvm_ImageManagementService.GetVirtualHardDiskSettingData has failed with code {returnCode}", (int)returnCode);
            }
            return retVal;
        }
    }
}
