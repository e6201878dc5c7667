/*
 * Defines the shared contracts for the web service API: small single-property interfaces that
 * request and response models can implement in any combination, plus enums and flag constants for
 * install, support, machine, job and notification states. Nothing here holds logic; it only fixes
 * names, shapes and the numeric values that other code exchanges.
 */
using System;
using System.Collections.Generic;

using WelmeVio.BA.Licensing;
using WelmeVio.Globalization;

namespace WelmeVio.BA.WebServices.Api
{
    #region Page-Size
    /// <summary>
    /// Paging values are nullable, so an implementer can tell an omitted start or limit from an
    /// explicit zero.
    /// </summary>
    public interface IPageableRequest
    {
        int? start { get; set; }
        int? limit { get; set; }
    }
    #endregion

    #region ACL-State
    /// <summary>
    /// The interfaces in this region are internal, so only code in this assembly can implement or
    /// consume them, unlike the public ones below.
    /// </summary>
    internal interface IHasBaRemoteFile
    {
        string BaRemoteFileContents { get; }
    }

    internal interface IHasHtml
    {
        string Html { get; }
    }

    internal interface IHasAccountId
    {
        Guid AccountId { get; set; }
    }

    internal interface IHasActivationFile
    {
        string BaActivationRequestFileContents { get; }
    }

    /// <summary>
    /// Every member has a setter, so implementers expose license state that callers can both read
    /// and write.
    /// </summary>
    internal interface IHasLicenseInfo
    {
        int BackupCareRemaining { get; set; }
        BackupCareLicenseType BackupCareRemainingType { get; set; }
        bool IsMSP { get; set; }
        DateTime LastCheckDateMSP { get; set; }
        bool LastCheckSuccessfulMSP { get; set; }
    }

    internal interface IHasPrineRexVersion
    {
        string PrineRexVersion { get; set; }
        string PrineRexInternalVersion { get; set; }
        bool IsBetaVersion { get; set; }
        string SoftwareEdition { get; set; }
    }
    #endregion

    public enum BackupJobResponseFormat 
    {
        Full,
        Enabled,
        Last24Hours,
    }

    #pragma warning disable 1591 // disable missing XML comment warnings

    #region Install
    public enum InstallStep
    { Copying, Installing, Offline, Online, Configuring }
    #endregion

    public enum ContactSupportStatus
    { Unknown, InProgress, Succeeded, Failed, Cancelled }

    #region Backups-Status

    public interface IHasLicenseFilter
    {
        bool LicensedOnly { get; set; }
    }

    public interface IHasJobsStatusSummary
    {
        /// <summary>
        /// Only a getter is declared, yet the returned dictionary itself can still be changed
        /// through its own methods.
        /// </summary>
        Dictionary<string,int> JobsStatusSummary { get; }
    }

    public interface IHasCryptoSafeGuardStatus
    {
        bool IsBlocked { get; }
        string CSGEnabled { get; }
    }

    public interface IHasRemoteConsoleStatus
    {
        bool RemoteConsoleEnabled { get; }
    }

    public interface IHasNumEnabledJobs
    {
        int? NumEnabledJobs { get; }
    }

    public interface IHasDateTimeNow
    {
        DateTime? DateTimeNow { get; }
    }
    #endregion // Backups-Status

    #region MultisiteCommon

    public interface IHasSiteId
    {
        string SiteId {get;set;}
    }

    public interface IHasSiteName
    {
        string SiteName {get;set;}
    }

    public interface IHasMachineId
    {
        string MachineId {get;set;}

        bool UseShortTimeout {get;set;}

        bool KnownReachableOnly {get;set;}
    }
    public interface IHasMachineName
    {
        string MachineName {get;set;}
    }
    public interface IHasRemoteHostIp
    {
        string RemoteHost {get;set;}
    }
    #endregion // MultisiteCommon

    #region Machine-Status
    /// <summary>
    /// Members have no explicit values, so they number from zero in declaration order; inserting
    /// one in the middle shifts every later number, which matters wherever these values are stored
    /// or exchanged as integers.
    /// </summary>
    [LocalizedSetting]
    public enum MachineStatus
    {
        [Description("Unknown")]
        Unknown,

        [Description("Ok")]
        Ok,

        [Description("Unauthorized")]
        Unauthorized,

        [Description("Unreachable")]
        Unreachable,

        /// <summary>
        /// These six member names match System.Net.WebExceptionStatus members of the same name.
        /// </summary>
        [Description("Unresolvable hostname")]
        NameResolutionFailure,
        [Description("TCP connection error")]
        ConnectFailure,
        [Description("Message receive error")]
        ReceiveFailure,
        [Description("SSL connection error")]
        SendFailure,
        [Description("Invalid certificate")]
        TrustFailure,
        [Description("SSL error")]
        SecureChannelFailure,

        [Description("Computer ID unknown or changed")]
        UnknownMachineId,

        [Description("Unexpected connection error")]
        OtherWebException,

        [Description("Unexpected service error")]
        OtherServiceException,

        [Description("Unexpected error")]
        OtherError,

        [Description("MultiSite Manager is not licensed")]
        CentralAdminNotLicensed,

        [Description("Site not connected")]
        TunnelNotConnected,

        [Description("Machine is being upgraded")]
        UpgradeInProgress,

        [Description("Upgrade failed")]
        UpgradeFailed
    }

    [LocalizedSetting]
    public enum BackupJobStatus
    {
        [Description("Unknown")]
        Unknown,

        [Description("Ok")]
        Ok,

        [Description("Site not connected")]
        TunnelNotConnected
    }

    #endregion // Machine-Status

    public enum JobExecutionStatus
    {
        /// <summary>
        /// Has not started.
        /// </summary>
        Queued,

        /// <summary>
        /// Is executing.
        /// </summary>
        Running,

        /// <summary>
        /// Either failed or successed.
        /// </summary>
        Finished,
    }

    /// <summary>
    /// None is zero, so an unassigned field of this type reads as None.
    /// </summary>
    public enum BAMMLicenseKind
    {
        None, Beta, Trial, License
    }

    /// <summary>
    /// Each constant is a distinct power of two, so masks combine with bitwise OR: Alerts |
    /// Last24Hours is 3, and testing (mask &amp; LastStatusOfEnabled) != 0 checks the third flag;
    /// None clears every bit.
    /// </summary>
    public static class MultisiteNotificationMask
    {
        public const uint None = 0;
        public const uint Alerts = 1;
        public const uint Last24Hours = 2;
        public const uint LastStatusOfEnabled = 4;
    }

    /// <summary>
    /// Members are lower-case, so their ToString names are site and wan.
    /// </summary>
    public enum NotificationScope
    { site, wan }
}
