/*
 * Snapshot of a job's current scan run, returned by the API. It holds the run status, the job id,
 * name and type, the scan start time and an execution key, all copied from the runtime info when
 * the object is built. The run status is serialized as its enum name.
 */
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.Config;
using System;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace WelmeVio.BA.WebAPI.Models.CryptoSafeGuard
{
    public class CryptoSafeGuardRunStatusInfo
    {
        /// <summary>
        /// Each value is read once here, so this object does not follow later changes to the
        /// runtime info's properties.
        /// </summary>
        public CryptoSafeGuardRunStatusInfo(CryptoSafeGuardRuntimeInfoForJob runtimeInfo)
        {
            this.RunStatus = runtimeInfo.RunStatus;
            this.JobId = runtimeInfo.JobId;
            this.JobName = runtimeInfo.JobName;
            this.JobType = runtimeInfo.JobType;
            this.ScanStartDateTime = runtimeInfo.ScanStartDateTime;
            this.ExecutionKey = runtimeInfo.ExecutionKey;
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public CryptoSafeGuardRunStatus RunStatus { get; set; }
        public string JobId { get; set; }
        public string JobName { get; set; }
        public string JobType { get; set; }
        public DateTime? ScanStartDateTime { get; set; }
        public string ExecutionKey { get; set; }
    }
}
