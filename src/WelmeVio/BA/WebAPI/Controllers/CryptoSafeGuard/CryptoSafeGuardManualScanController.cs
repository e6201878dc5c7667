/*
 * Gives clients the backup job that runs CryptoSafeGuard manual scans and creates it the first
 * time it is needed. GetBackupJob searches the job service for a job whose engine type is
 * CryptoScannerEngine. If there is none, the factory builds one and the job is registered with the
 * job service, which supplies its key. The lookup and the creation run as one block inside
 * syncLock, and the core job is then mapped to the web API BackupJob model.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Swagger.Annotations;
using WelmeVio.BA.BackupEngines.CryptoSafeGuard;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.WebAPI.Models;
using BackupJob = WelmeVio.BA.WebAPI.Models.BackupJob;

namespace WelmeVio.BA.WebAPI.Controllers.CryptoSafeGuard
{
    /// <summary>
    /// CryptoSafeGuard ManualScan.
    /// </summary>
    public class CryptoSafeGuardManualScanController : ApiController
    {
        #region --- Constants ---

        /// <summary>
        /// Api route.
        /// </summary>
        private const string ApiRoute = "api/v1/CryptoSafeGuard/ManualScan";

        #endregion --- Constants ---

        #region --- Fields ---

        /// <summary>
        /// Job service.
        /// </summary>
        private readonly IJobService jobService;

        /// <summary>
        /// Backup job factory.
        /// </summary>
        private readonly ICryptoSafeGuardManualScanJobFactory jobFactory;

        /// <summary>
        /// Mapper helper.
        /// </summary>
        private readonly IMapperHelper mapperHelper;

        /// <summary>
        /// Synchronization lock.
        /// </summary>
        private readonly object syncLock = new object();

        #endregion --- Fields ---

        #region --- Constructor ---

        /// <summary>
        /// Initialize instance.
        /// </summary>
        /// <param name="jobService">Job service.</param>
        /// <param name="jobFactory">Backup job factory.</param>
        public CryptoSafeGuardManualScanController(IJobService jobService, ICryptoSafeGuardManualScanJobFactory jobFactory, IMapperHelper mapperHelper)
        {
            this.jobService = jobService;
            this.jobFactory = jobFactory;
            this.mapperHelper = mapperHelper;
        }

        #endregion --- Constructor ---

        #region --- Methods ---

        /// <summary>
        /// Get the ManualScan BackupJob resource.
        /// </summary>
        [Route(ApiRoute + "/BackupJob")]
        [ResponseType(typeof(BackupJob))]
        [SwaggerOperation(Tags = new[] { "CryptoSafeGuard" })]
        [SwaggerResponse(HttpStatusCode.OK, "Returns CryptoSafeGuard ManualScan BackupJob.", typeof(BackupJob))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult GetBackupJob()
        {
            // This is the core job type, fully qualified because BackupJob is aliased to the web
            // API model in this file.
            WelmeVio.BA.BackupJobs.BackupJob CoreBackupJob;

            lock (syncLock)
            {
                // If several jobs use the CryptoScannerEngine type, only the first one listed is
                // returned.
                CoreBackupJob = jobService.ListJobs().FirstOrDefault(x => x.BackupEngine.BackupEngineType == BackupEngines.BackupEngineType.CryptoScannerEngine);

                // When the result is null, the job is created and added here, so the key returned
                // by AddJob is set on it before mapping and appears in the response.
                if (CoreBackupJob == null)
                {
                    // Create CryptoSafeGuard manual job.
                    CoreBackupJob = jobFactory.ConstructCryptoSafeGuardManualScanJob();

                    // Register the job with the job service.
                    CoreBackupJob.Key = jobService.AddJob(CoreBackupJob);
                }
            }

            // Transform to the web api type.
            BackupJob BackupJob = mapperHelper.Map<BackupJob>(CoreBackupJob);

            // The response has the same form for a job that was found and one that was just
            // created, so the caller cannot tell them apart from this result.
            return Ok(BackupJob);
        }

        #endregion --- Methods ---
    }
}
