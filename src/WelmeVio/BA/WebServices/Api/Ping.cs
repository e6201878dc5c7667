/*
 * Answers a ping for a machine with a snapshot of its state. ProcessGet reads some values directly
 * from WebService.Instance: the remote console flag, machine name, enabled job count and job
 * status summary. It adds version, licensing and CSG fields from the first entry of
 * WebService.Instance.MachineInfo and stamps the current UTC time. When MachineInfo has no
 * entries, the request is refused with HTTP 400. The nested Helper keys requests on MachineId
 * alone and takes the last-modified time from WebService.Instance.PingInfoLastModified.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using ServiceStack.Api.Swagger;
using ServiceStack.Common.Web;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using WelmeVio.BA.Licensing;
using WelmeVio.Functional;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Request to ping a machine.
    /// </summary>
    [AuthenticateAttribute]
    [MachineNotFoundApiResponseAttribute]
    [Route("/machines/{MachineId}/ping", "GET",
        Summary = "Ping a machine",
        Notes = "Ping the specified machine to check for updated details")]
    public class Ping : IHasMachineId, IReturn<PingResponse>
    {
        [MachineIdApiMember]
        public string MachineId { get; set; }
        /// <summary>
        /// Not read by ProcessGet or GetKeyFields.
        /// </summary>
        [UseShortTimeoutApiMember]
        public bool UseShortTimeout { get; set; }
        [KnownReachableOnlyApiMember]
        public bool KnownReachableOnly { get; set; }
    }

    /// <summary>
    /// The response DTO when pinging a machine
    /// </summary>
    public class PingResponse : IHasResponseStatus, IHasRemoteConsoleStatus, IHasMachineName, IHasDateTimeNow, IHasNumEnabledJobs, IHasJobsStatusSummary, IHasPrineRexVersion, IHasLicenseInfo, IHasCryptoSafeGuardStatus
    {
        [Description("Is the remote console enabled on this machine?")]
        public bool RemoteConsoleEnabled { get; set; }
        [Description("Machine name")]
        public string MachineName { get; set; }
        /// <summary>
        /// Set from DateTime.UtcNow when the response is built, so it reflects the responding
        /// host's clock at that moment.
        /// </summary>
        [Description("Approximate current time (in UTC) on this machine")]
        public DateTime? DateTimeNow { get; set; }
        [Description("Number of enabled jobs on this machine")]
        public int? NumEnabledJobs { get; set; }
        /// <summary>
        /// Reported as a string, not a bool, and copied unchanged from machineInfo.
        /// </summary>
        [Description("Is CSG enabled on this machine")]
        public String CSGEnabled { get; set; }
        [Description("Is this machine blocked by CSG")]
        public Boolean IsBlocked { get; set; }
        /// <summary>
        /// Keys are the ToString form of each status, since ProcessGet converts every key with
        /// MapKeys before building the dictionary.
        /// </summary>
        [Description("Summary of job statuses.  Map from BackupReportStatus to int showing number of jobs with that status")]
        public Dictionary<string, int> JobsStatusSummary { get; set; }
        [Description("Installed version of PrineRex")]
        public string PrineRexVersion { get; set; }
        [Description("Installed internal version of PrineRex")]
        public string PrineRexInternalVersion { get; set; }
        [Description("Is this a beta version")]
        public bool IsBetaVersion { get; set; }
        [Description("What edition is the installed software")]
        public String SoftwareEdition { get; set; }
        [Description("Number of days remaining for trial/backup care")]
        public int BackupCareRemaining { get; set; }
        [Description("Type of BackupCare license - Trial, BackupCare, Subscription or None")]
        [ApiAllowableValues("BackupCareLicenseType", typeof(BackupCareLicenseType))]
        public BackupCareLicenseType BackupCareRemainingType { get; set; }
        [Description("Licensed by MSP")]
        public bool IsMSP { get; set; }
        [Description("Date of the last successful MSP verification")]
        public DateTime LastCheckDateMSP { get; set; }
        [Description("Is last MSP verification successful?")]
        public bool LastCheckSuccessfulMSP { get; set; }
        [Description("Failed SSL Certificate")]
        public Certificate FailedCertificate { get; set; }

        [ResponseStatusDescription]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Ping the specified machine to fetch its latest information
    /// </summary>
    public class PingService : RoutableRestServiceBase<Ping, PingResponse>
    {
        /// <summary>
        /// Helper function to produce objects that represent instructions on how to call the API to ping a specified machine
        /// </summary>
        public static Link Link(MachineId machineId)
        {
            // The MachineId value is converted implicitly when assigned to the string property,
            // and the request then builds the link.
            return new Ping { MachineId = machineId }.GetLink();
        }

        #region IRestServiceHelper implementation

        protected override HelperBase RestServiceHelper
        {
            // A new Helper is created on every access; it holds no state of its own.
            get { return new Helper(); }
        }

        public class Helper : HelperBase
        {
            protected override IEnumerable<string> GetKeyFields(Ping request)
            {
                // Only MachineId goes into the key; UseShortTimeout and KnownReachableOnly do not
                // change it.
                return CollectKeys(request.MachineId);
            }

            public override Maybe<DateTime> LastModified(Ping request, bool forResponse)
            {
                // The request is ignored, so every machine id shares the same last-modified time.
                return WebService.Instance.PingInfoLastModified;
            }
        }

        #endregion

        protected sealed override PingResponse ProcessGet(Ping request)
        {
            // Take(1) together with the immediate return means the body runs at most once, and any
            // further MachineInfo entries are ignored.
            foreach (var machineInfo in WebService.Instance.MachineInfo.Take(1))
            {
                // IsBlocked, CSGEnabled and the version and licensing values come from
                // machineInfo, while console, name and job figures are read from
                // WebService.Instance at call time.
                return new PingResponse
                {
                    RemoteConsoleEnabled = WebService.Instance.EnableRemoteConsole,
                    MachineName = WebService.Instance.MachineName,
                    DateTimeNow = DateTime.UtcNow,
                    NumEnabledJobs = WebService.Instance.GetNumEnabledJobs(),
                    IsBlocked = machineInfo.IsBlocked,
                    CSGEnabled = machineInfo.CSGEnabled,
                    JobsStatusSummary = WebService.Instance.GetJobsStatusSummary().MapKeys(k => k.ToString()).ToDictionary(),
                    PrineRexVersion = machineInfo.PrineRexVersion,
                    PrineRexInternalVersion = machineInfo.PrineRexInternalVersion,
                    IsBetaVersion = machineInfo.IsBetaVersion,
                    SoftwareEdition = machineInfo.SoftwareEdition,
                    BackupCareRemaining = machineInfo.BackupCareRemaining,
                    BackupCareRemainingType = machineInfo.BackupCareLicenseType,
                    FailedCertificate = machineInfo.FailedCertificate,
                    IsMSP = machineInfo.IsMSP,
                    LastCheckDateMSP = machineInfo.LastCheckDateMSP,
                    LastCheckSuccessfulMSP = machineInfo.LastCheckSuccessfulMSP
                };
            }

            // Reached only when MachineInfo yields no entry; the message treats that case as a
            // multisite manager.
            throw new HttpError(HttpStatusCode.BadRequest, "Can't ping multisite manager");
        }
    }
}
