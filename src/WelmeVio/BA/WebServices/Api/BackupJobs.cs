/*
 * Declares the request and response contracts for listing the backup jobs on a machine. The
 * request carries the route, authentication and permission attributes, a response-format selector,
 * and a licensed-only filter. The response holds a list of the same BackupJob objects that the
 * single-job resource returns.
 */
#region

using System.Collections.Generic;
using System.ComponentModel;
using WelmeVio.Functional;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using ServiceStack.Api.Swagger;
using BA=WelmeVio.BA;
#endregion

namespace WelmeVio.BA.WebServices.Api
{
    [Authenticate]
    [RequiredSitePermission]
		[MachineNotFoundApiResponse]
    [Route("/machines/{MachineId}/backupjobs", "GET", Summary = "List backup jobs", Notes = "Get a list of all backup jobs on the specified machine.")]
    public class BackupJobs : IHasMachineId, IHasLicenseFilter, IReturn<BackupJobsResponse>
    {
        #region Lifting this from LicensedMachine for the moment

        [MachineIdApiMember]
        public string MachineId { get; set; }

        [UseShortTimeoutApiMember]
        public bool UseShortTimeout { get; set; }

        [KnownReachableOnlyApiMember]
        public bool KnownReachableOnly { get; set; }

        #endregion
        
        /// <summary>
        /// The allowable values shown in the API description are those of the
        /// BackupJobResponseFormat enum.
        /// </summary>
        [Description("Requested response format - full, enabled only, or last 24 hours only")]
        [ApiAllowableValues("BackupJobs", typeof(BackupJobResponseFormat))]
        public BackupJobResponseFormat ResponseFormat { get; set; }

        [Description("Only include licensed machines")]
        public bool LicensedOnly { get; set; }
    }

    public class BackupJobsResponse : IHasResponseStatus
    {
        /// <summary>
        /// Each element has the same shape as the single-job payload, including its links and
        /// last-run fields.
        /// </summary>
        [Description("List of backup jobs")]
        public List<BackupJob> BackupJobs { get; set; }

        [Description("Response status")]
        public ServiceStack.ServiceInterface.ServiceModel.ResponseStatus ResponseStatus { get; set; }
    }
}
