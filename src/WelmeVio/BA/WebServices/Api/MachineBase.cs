/*
 * Shared data shape for machine requests and responses. It holds identity and per-request flags,
 * the machine's connection and status fields, and its hypermedia links. The ApiMember attributes
 * record per verb which body fields are required in the generated API docs: UseHttps, Hostname,
 * Port, UserName and Password are required on POST and optional on PUT. Fields without ApiMember
 * are filled by MachineService.MkMachine from stored machine info when a response is built. The
 * capability interfaces it implements let generic helpers read the self link, name, site, license
 * and job-status fields from any machine object.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Globalization;
using WelmeVio.WebServices.Api;
using WelmeVio.BA.Licensing;
using ServiceStack.Api.Swagger;
using ServiceStack.ServiceHost;

namespace WelmeVio.BA.WebServices.Api
{
    public class MachineBase : IHasSelfLink, IHasRemoteConsoleStatus, IHasMachineName, IHasNumEnabledJobs, IHasCryptoSafeGuardStatus, IHasJobsStatusSummary, IHasLicenseInfo, IHasSiteId, IHasSiteName
    {
        /// <summary>
        /// Kept as a string; MachineService treats an empty value on GET as the local machine and
        /// converts it with GetMachineId elsewhere.
        /// </summary>
        [MachineIdApiMember]
        public String MachineId { get; set; }

        [UseShortTimeoutApiMember]
        public Boolean UseShortTimeout { get; set; }

        [KnownReachableOnlyApiMember]
        public Boolean KnownReachableOnly { get; set; }

        #region fields

        [Description("Name of the machine")]
        public String MachineName { get; set; }

        /// <summary>
        /// Being a non-nullable Boolean, an omitted value on PUT reads as false.
        /// </summary>
        [ApiMember(Description = "Use HTTPS?", DataType = "boolean", ParameterType = "body", IsRequired = true, Verb = "POST")]
        [ApiMember(Description = "Use HTTPS?", DataType = "boolean", ParameterType = "body", IsRequired = false, Verb = "PUT")]
        [Description("Use HTTPS?")]
        public Boolean UseHttps { get; set; }

        [ApiMember(Description = "Hostname", DataType = "string", ParameterType = "body", IsRequired = true, Verb = "POST")]
        [Description("Hostname")]
        public String Hostname { get; set; }

        /// <summary>
        /// An omitted port reads as 0, because Int32 cannot be null.
        /// </summary>
        [ApiMember(Description = "HTTP Port", DataType = "int", ParameterType = "body", IsRequired = true, Verb = "POST")]
        [ApiMember(Description = "HTTP Port", DataType = "int", ParameterType = "body", IsRequired = false, Verb = "PUT")]
        [Description("HTTP Port")]
        public Int32 Port { get; set; }

        [ApiMember(Description = "Username", DataType = "string", ParameterType = "body", IsRequired = true, Verb = "POST")]
        [ApiMember(Description = "Username", DataType = "string", ParameterType = "body", IsRequired = false, Verb = "PUT")]
        [Description("Username")]
        public String UserName { get; set; }

        /// <summary>
        /// MkMachine never copies a password, so it is always null in responses built from machine
        /// info.
        /// </summary>
        [ApiMember(Description = "Password", DataType = "string", ParameterType = "body", IsRequired = true, Verb = "POST")]
        [ApiMember(Description = "Password", DataType = "string", ParameterType = "body", IsRequired = false, Verb = "PUT")]
        public String Password { get; set; }

        [ApiMember(Description = "Comment", DataType = "string", ParameterType = "body", IsRequired = false, Verb = "POST")]
        [ApiMember(Description = "Comment", DataType = "string", ParameterType = "body", IsRequired = false, Verb = "PUT")]
        [Description("Comment")]
        public String Comment { get; set; }

        /// <summary>
        /// Not set by MkMachine, so it only travels inbound on POST.
        /// </summary>
        [ApiMember(Description = "Base-64-encoded public RSA key to use for authenticating tunnel connections from this machine", DataType = "string", ParameterType = "body", IsRequired = false, Verb = "POST")]
        public String TunnelPublicKey { get; set; }

        /// <summary>
        /// On responses MkMachine fills this from the site id it is given; ProcessPost refuses
        /// requests where it resolves to a site.
        /// </summary>
        [ApiMember(Description = "SiteId", DataType = "string", ParameterType = "path", IsRequired = false, Verb = "POST")]
        public String SiteId { get; set; }

        /// <summary>
        /// In responses, this is the name looked up for SiteId and stays null when that lookup
        /// finds nothing.
        /// </summary>
        [ApiMember(Description = "Site name", DataType = "string", ParameterType = "path", IsRequired = false, Verb = "POST")]
        public String SiteName { get; set; }

        [Description("Port to be used for remote console connections")]
        public Int32 RemoteConsolePort { get; set; }

        /// <summary>
        /// ApiAllowableValues publishes the MachineStatus enum members as the permitted values.
        /// </summary>
        [Description("Machine status")]
        [ApiAllowableValues("MachineStatus", typeof(MachineStatus))]
        public MachineStatus MachineStatus { get; set; }

        [Description("Installed version of PrineRex")]
        public String PrineRexVersion { get; set; }

        [Description("Installed internal version of PrineRex")]
        public String PrineRexInternalVersion { get; set; }

        [Description("Is this a beta version")]
        public Boolean IsBetaVersion { get; set; }

        [Description("What edition is the installed software")]
        public String SoftwareEdition { get; set; }

        /// <summary>
        /// Copied straight from stored machine info by MkMachine and also refreshed from the
        /// machine's own reply during POST.
        /// </summary>
        [Description("Failed SSL Certificate")]
        public Certificate FailedCertificate { get; set; }

        /// <summary>
        /// Counted in days, as the description states; BackupCareRemainingType says which kind of
        /// period it is.
        /// </summary>
        [Description("Number of days remaining for beta or trial/backup care/subscription")]
        public Int32 BackupCareRemaining { get; set; }

        [Description("Type of BackupCare license - Trial, BackupCare, Subscription or None")]
        [ApiAllowableValues("BackupCareLicenseType", typeof(BackupCareLicenseType))]
        public BackupCareLicenseType BackupCareRemainingType { get; set; }

        /// <summary>
        /// Nullable; MkMachine copies the stored value unchanged, including null.
        /// </summary>
        [Description("The last time the machine was successfully contacted by MultiSite Manager")]
        public DateTime? LastContacted { get; set; }

        /// <summary>
        /// Comes from TimeSpan.TotalMilliseconds, so it can be fractional and is negative when the
        /// offset TimeSpan is negative.
        /// </summary>
        [Description("Machine's approximate clock offset from the MultiSite Manager node, in milliseconds")]
        public Double MachineOffset { get; set; }

        [Description("Is remote console connection enabled for this machine?")]
        public Boolean RemoteConsoleEnabled { get; set; }

        /// <summary>
        /// Nullable, unlike the other counts; MkMachine copies it as is.
        /// </summary>
        [Description("Number of enabled jobs on this machine")]
        public Int32? NumEnabledJobs { get; set; }

        [Description("Is this machine blocked by CSG")]
        public Boolean IsBlocked { get; set; }

        /// <summary>
        /// A string rather than a Boolean; values pass through unchanged from the machine's reply.
        /// </summary>
        [Description("Is CSG enabled on this machine")]
        public String CSGEnabled { get; set; }

        /// <summary>
        /// Keys are the ToString form of each status value, made in MkMachine.
        /// </summary>
        [Description("Summary of job statuses.  Map from BackupReportStatus to int showing number of jobs with that status")]
        public Dictionary<String, Int32> JobsStatusSummary { get; set; }

        [Description("Licensed by MSP")]
        public Boolean IsMSP { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value serializes as DateTime's default.
        /// </summary>
        [Description("Date of the last successful MSP verification")]
        public DateTime LastCheckDateMSP { get; set; }

        [Description("Is last MSP verification successful?")]
        public bool LastCheckSuccessfulMSP { get; set; }

        #endregion

        #region links

        /// <summary>
        /// Set by InjectSelfLink after MkMachine has filled the other fields.
        /// </summary>
        [Description("Link to this machine's details")]
        public Link Link { get; set; }

        /// <summary>
        /// Like the links below, built by MkMachine from the matching service's static Link method
        /// and the machine id.
        /// </summary>
        [Description("Link to ping this machine")]
        public Link PingLink { get; set; }

        [Description("Link to this machine's backup jobs list")]
        public Link BackupJobsLink { get; set; }

        /// <summary>
        /// MkMachine passes 0 and null as its extra arguments.
        /// </summary>
        [Description("Link to this machine's jobs summaries list")]
        public Link JobSummariesLink { get; set; }

        [Description("Link to this machine's jobs executions list")]
        public Link JobExecutionsLink { get; set; }

        [Description("Link to this machine's system information")]
        public Link SystemInfoLink { get; set; }

        [Description("Link to this machine's product licensing information")]
        public Link ProductsLink { get; set; }

        /// <summary>
        /// Unlike the others, built from the unwrapped MachineId.Get value.
        /// </summary>
        [Description("Link to launch remote console on this machine")]
        public Link RemoteConsoleLink { get; set; }

        [Description("Link to contact support on this machine")]
        public Link ContactSupportLink { get; set; }

        #endregion
    }
}
