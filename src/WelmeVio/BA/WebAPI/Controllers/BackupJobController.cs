using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.Poller;
using WelmeVio.BA.WebAPI.Filters;
using WelmeVio.BA.WebAPI.Helpers;
using WelmeVio.Globalization;
using WelmeVio.Text;
using WelmeVio.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Swagger.Annotations;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Diagnostics;
using System.Threading;
using WelmeVio.Threading;
using WelmeVio.BackupEncryption.Destination;
using WelmeVio.BA.WebAPI.ConfigureEncryption;


namespace WelmeVio.BA.WebAPI.Controllers
{
    using WelmeVio.BA.WebAPI.Models;

    /// <summary>
    /// BackupJob API.
    /// </summary>
   
    public class BackupJobController : ApiController
    {
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        static string lsDependenJobUpdateFailure = "Backup job '{0}' cannot be updated due to a failure updating backup job '{1}'.";

        [LocalizedSetting]
        static string lsCannotChangeReverseIncrementalType = "Reverse-incremental mode cannot be changed for an existing job";

        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        static string lsTimeoutWhileChangingPasswordInJob2 = "Timeout of {0} seconds expired while waiting for configuring encryption in job {1}";

        [LocalizedSetting]
        static string lsSaveJobFailed = "Failed saving changes for one or more backup jobs.";

        [LocalizedSetting]
        static string lsPasswordChangeIsStillGoing = "Earlier started process is still running. Wait until it is completed.";
        [LocalizedSetting]
        static string lsPasswordChangeIsNotSupported = "The backup job doesn't support password change.";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string IsRunJobNowFailed = "Failed to run the job '{0}' now.";

        [LocalizedSetting]
        static string lsCannotChangePassword = "Unable to change password as a backup or recovery is currently in progress.";

        /// <summary>
        /// This backup job prototype allows backup of local volumes to local storage
        /// </summary>
        public const string Volumes2LocalPrototypeId = "Volumes2LocalPrototype";

        /// <summary>
        /// This backup job prototype allows backup of local volumes to local storage with a
        /// VolumesToLocal backup parent job and a dependent job for the cloud destination.
        /// </summary>
        public const string Volumes2Local2CloudPrototypeId = "Volumes2Local2CloudPrototype";

        /// <summary>
        /// This value is 600 seconds, applied per job and measured since the last progress update.
        /// It is also inserted into the timeout message, so the message always shows 600.
        /// </summary>
        private const int ConfigureEncryptionTimeoutInSecondsPerJobSinceLastProgressUpdate = 10 * 60;

        static BackupJobController()
        {
            LocalizedSettings.Load(typeof(BackupJobController));
        }

        /// <summary>
        /// Gets the list of supported backup jobs.
        /// </summary>
        /// <returns>List of <see cref="BackupJob"/>.</returns>
        // GET api/v1/BackupJob
        [ResponseType(typeof(IEnumerable<BackupJob>))]
        [SwaggerResponse(HttpStatusCode.OK, "Returns a list of BackupJob objects.", typeof(IEnumerable<BackupJob>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        public IHttpActionResult Get()
        {
            EventLog.LogDebug("BackupJobController-Get", "Start");
            var baBackupJobs = JobCache.Instance.GetJobs();
            IList<BackupJob> backupJobs = baBackupJobs.Select(job => MapperHelper.Map<BackupJob>(job, new BackupJobsContainer(baBackupJobs))).OrderBy(job => job.Name).ToList();
            EventLog.LogDebug("BackupJobController-Get", $"End ({backupJobs.Count} jobs)");
            return Ok(backupJobs);
        }

        /// <summary>
        /// Gets the backup job by key.
        /// </summary>
        /// <param name="Id">Id of a requested <see cref="BackupJob"/> to retrieve.</param>
        /// <returns><see cref="BackupJob"/> with the given unique identifier.</returns>
         /// <remarks>This action uses custom <see cref="RouteAttribute"/> to avoid a conflict with Get() action because GetJob(string key) doesn't
        /// have the same method arguments as Get(). API consumer can use default route api/v{version}/{controller}/{id} to retrieve a job by key, by using {id} route 
        /// to call the action GetJob(key) passing {id} as value of key parameter.</remarks>
        // GET api/v1/BackupJob/{id}
        [Route("api/v1/BackupJob/{id}", Name = "BackupJobByIdRoute")]
        [ResponseType(typeof(BackupJob))]
        public IHttpActionResult GetJob(string id)
        {
            var backupJob = JobCache.Instance.GetJobByKey(key: id);
            if (backupJob == null)
            {
                return Content(HttpStatusCode.NotFound, OperationResult.Error(errorCode: -1, message: $"Job {id} not found"));
            }
            else
            {
                var backupJobs = JobCache.Instance.GetJobs();

                BackupJob jobModel = MapperHelper.Map<BackupJob>(backupJob, new BackupJobsContainer(backupJobs));
                return Ok(jobModel);
            }
        }

        /// <summary>
        /// Creates a new backup job.
        /// </summary>
        /// <param name="backupJob">A prototype for the new <see cref="BackupJob"/> object model.</param>
        /// <returns></returns>
        /// <remarks>If this BackupJob is intended be a dependent job, ensure that the field <see cref="BackupJob.ParentId"/> is set to parent's job Id.</remarks>
        // POST api/v1/BackupJob
        [ResponseType(typeof(OperationResult))]
        [RefreshJobCacheFilter]
        [SwaggerResponse(HttpStatusCode.Created, "Returns an OperationResult object with ResultValue holding a BackupJobPostResultValue object with the list of created job Ids.", typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object with ResultValue holding a BackupJobPostResultValue object with the list of created job Ids and a list of errors.", typeof(OperationResult))]
        public IHttpActionResult Post(BackupJob[] backupJobs)
        {

            //
            // Get the parent job, if available
            //
            BA.BackupJobs.BackupJob baParentJob = null;
            //
            // keep a BackupJob object in case of successfully saved. It is used to generate a link to the created BackupJob object
            //
            string createdBackupJobURI = string.Empty;
            int errorCount = 0;
            Dictionary<BackupJob, string> jobKeys = new Dictionary<BackupJob, string>();
            Dictionary<BackupJob, Exception> errors = new Dictionary<BackupJob, Exception>();
            foreach (BackupJob job in backupJobs)
            {
                jobKeys[job] = BackupJobPostResultValue.InvalidBackupJobIdValue;
                errors[job] = null;
            }

            //
            // Save the backup job data.
            //
            foreach (var job in backupJobs)
            {

                // A ParentId of null, blank, "0" or the invalid-id marker means the job is a
                // top-level job.
                if (!StringHelper.IsNullOrWhiteSpace(job.ParentId) && job.ParentId != "0" && job.ParentId != BackupJobPostResultValue.InvalidBackupJobIdValue)
                {
                    if (baParentJob == null || baParentJob.Key != job.ParentId)
                    {
                        baParentJob = JobCache.Instance.GetJobByKey(job.ParentId);
                    }
                    if (baParentJob == null)
                    {
                        errors[job] = new InvalidOperationException($"Cannot create dependent job for a non existent backup job {job.ParentId}.");
                        errorCount++;
                        EventLog.LogError(ErrorLevel.Error, GetType().Name, "", "Failed creating dependent backup job", errors[job]);
                        // A missing parent stops the whole loop, and every job created so far is
                        // rolled back below.
                        break;
                    }
                }
                // A job with no parent becomes the parent for the jobs that follow it. Request
                // order therefore matters: each dependent job must come after its parent.
                if (baParentJob == null)
                {
                    try
                    {
                        baParentJob = CreateJob(null, job);
                        // Only the first created job gets a Location URI, even when several jobs
                        // are created.
                        if (StringHelper.IsNullOrWhiteSpace(createdBackupJobURI))
                        { // Generate the URI before updating BackupJob.Id
                            createdBackupJobURI = Url.Link("BackupJobByIdRoute", new { id = baParentJob.Key });
                        }
                        jobKeys[job] = baParentJob.Key;
                    }
                    catch (Exception ex)
                    {
                        EventLog.LogError(ErrorLevel.Error, GetType().Name, "", "Failed creating backup job", ex);
                        errors[job] = ex;
                        errorCount++;
                    }
                }
                else
                {
                    try
                    {
                        var createdBaJob = CreateJob(baParentJob, job);
                        if (StringHelper.IsNullOrWhiteSpace(createdBackupJobURI))
                        { // Generate the URI before updating BackupJob.Id
                            createdBackupJobURI = Url.Link("BackupJobByIdRoute", new { id = createdBaJob.Key });
                        }
                        jobKeys[job] = createdBaJob.Key;
                    }
                    catch (Exception ex)
                    {
                        EventLog.LogError(ErrorLevel.Error, GetType().Name, "", "Failed creating dependent backup job", ex);
                        errors[job] = ex;
                        errorCount++;
                        break;
                    }
                }

            }

            // Creation is all or nothing. Once any error has occurred, every job created in this
            // request is removed and its key reset, so the response lists only invalid ids.
            if (errorCount > 0)
            {
                //
                // Delete all successfully created BackupJobs because we will report about BackupJobs creation failure to the client
                //
                foreach (var job in backupJobs)
                {
                    if (jobKeys[job] == BackupJobPostResultValue.InvalidBackupJobIdValue)
                    {
                        continue;
                    }
                    var backupJob = JobCache.Instance.GetJobByKey(jobKeys[job]);
                    if (backupJob != null)
                    {
                        JobService.Instance.RemoveJob(backupJob);
                    }
                    jobKeys[job] = BackupJobPostResultValue.InvalidBackupJobIdValue;
                }
            }

            var errorMessages = errors.Values.Select(e => e?.ToString() ?? string.Empty);
            var resultValue = new BackupJobPostResultValue(jobKeys.Values, errorMessages);
            if (errorCount > 0)
            {
                return Content(HttpStatusCode.InternalServerError, new OperationResult(OperationResultType.Error, -1, resultValue, "Failed creating one or more backup jobs.", errorMessages));
            }
            else
            {
                return Created(createdBackupJobURI, OperationResult.SuccessWithValue(resultValue));
            }
        }

        /// <summary>
        ///  Creates a clone of the backup job.
        /// </summary>
        /// <param name="id">The unique job id.</param>
        /// <returns>WelmeVio.BA.WebAPI.Models.OperationResult</returns>
        [ResponseType(typeof(OperationResult))]
        [Route("api/v1/BackupJob/clone/{id}")]
        [HttpPost]
        [RefreshJobCacheFilter]
        public IHttpActionResult Clone(string id)
        {
            var backupJob = JobCache.Instance.GetJobByKey(key: id);
            if (backupJob == null)
            {
                return Content(HttpStatusCode.NotFound, OperationResult.Error(errorCode: -1, message: $"Job {id} not found"));
            }

            // The clone keeps the source job's name and description unchanged. Name uniqueness is
            // left to CloneJob.
            string newJobName = backupJob.Name;
            string newJobDescription = backupJob.Description;

            try
            {
                string backupJobCloneId = JobService.Instance.CloneJob(id, newJobName, newJobDescription);
                string createdBackupJobURI = Url.Link("BackupJobByIdRoute", new { id = backupJobCloneId });
                return Created(createdBackupJobURI, OperationResult.Success);
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Error, GetType().Name, "", "", ex);
                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex, -1));
            }
        }


        /// <summary>
        /// Manually run a job immediately (after current job execution has completed).
        /// </summary>
        /// <param name="id">The key of the job to run.</param>
        /// <param name="parameters">Optional parameters <see cref="ManualJobRunParameters"/>.</param>
        /// <returns><see cref="BackupJobRun"/> object holding ExecutionKey.</returns>
        // POST api/v1/BackupJob/run/{Id}
        [ResponseType(typeof(BackupJobRun))]
        [Route("api/v1/BackupJob/run/{id}")]
        [SwaggerResponse(HttpStatusCode.OK, "Returns a Execution key of the job requested to run.", typeof(IEnumerable<BackupJob>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Returns an OperationResult object describing the action failure.", typeof(OperationResult))]
        [HttpPost]
        public IHttpActionResult Run(string id, ManualJobRunParameters parameters)
        {
            try
            {
                BA.BackupJobs.BackupJob baBackupJob = null;
                JobCache jobCache = JobCache.Instance;
                if ((baBackupJob = jobCache.GetJobByKey(key: id)) == null)
                {
                    return Content(HttpStatusCode.NotFound, OperationResult.Error(errorCode: -1, message: $"Job {id} not found"));
                }

                // With no parameters, a run counts as the next backup and does not skip the
                // scheduled one.
                bool skipScheduledBackup = parameters == null ? false : parameters.SkipScheduledBackup;
                bool runAsNextBackup = parameters == null ? true : parameters.RunAsNextBackup;

                IJobService jobService = JobService.Instance;
                var ignoreRunNow = !runAsNextBackup;
                RunNowConfiguration configuration;
                if (!baBackupJob.Destination.BackupScheme.ConfigureRunNow(showUI: false,
                    runNowConfiguration: out configuration, allowSkipScheduledBackup: skipScheduledBackup, runPastBackupIfNoShowUI: ignoreRunNow))
                {
                    return Content(HttpStatusCode.InternalServerError, OperationResult.Error(errorCode: -1, message: IsRunJobNowFailed.FormatWith(baBackupJob.Name)));
                }

                // Set flags that are used to schedule a job for running now
                string executionKey;
                jobService.UpdateJobForRunNowForConfiguration(id, configuration, out executionKey);

                // The execution state is refreshed so the run-now flags set just above are visible
                // to cache readers.
                jobCache.RefreshJobsExecutionContent(RefreshOptions.WaitForRefreshToComplete);

                return Ok(new BackupJobRun() { ExecutionKey = executionKey });
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Error, GetType().Name, string.Empty, string.Empty, ex);
                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex, -1));
            }
        }

        /// <summary>
        /// Updates backup jobs. Supported multiple jobs in one call to enable proper handling of job dependencies.
        /// </summary>
        /// <param name="backupJobs">List of <see cref="BackupJob"/>.</param>
        // PUT api/v1/BackupJob
        [ResponseType(typeof(OperationResult))]
        [RefreshJobCacheFilter]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, @"Indicates successfull modification of all backup jobs in the request. 
            Returns OperationResult object representing a successfull operation result.")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, @"Returns OperationResult object with ResultValue holding an array of error messages or empty strings.
            Each entry in the array refers to a backup job in the backupJobs array.")]
        public IHttpActionResult Put(BackupJob[] backupJobs)
        {
            IHttpActionResult result = null;
            //
            // We collect a result for each backup job in the request.
            //
            var errors = backupJobs.ToDictionary(ajob => ajob.Id, ajob => default(Exception));
            var httpStatus = HttpStatusCode.InternalServerError;
            try
            {
                //
                // Save the backup job data.
                //
                IDictionary<string, BA.BackupJobs.BackupJob> parentJobs = new Dictionary<string, BA.BackupJobs.BackupJob>();
                var parentBackupJobs = backupJobs.Where(ajob => StringHelper.IsNullOrWhiteSpace(ajob.ParentId));
                var dependentBackupJobs = backupJobs.Where(ajob => !StringHelper.IsNullOrWhiteSpace(ajob.ParentId));
                //
                // Update parent jobs first
                //
                BA.BackupJobs.BackupJob originalJob;
                IJobService jobService = JobService.Instance;
                bool isEncryptionPasswordChanged = false;
                bool isEncryptionPasswordChanged_Succeeded = false;
                //
                // Assume we can save changes for all requested jobs or will fail for all.
                //
                bool continueToSave = true;
                bool passwordChangeSupported;
                foreach (var parentJob in parentBackupJobs)
                {
                    try
                    {
                        var job = MapperHelper.Instance.Mapper.Map<BackupJob, WelmeVio.BA.BackupJobs.BackupJob>(parentJob);
                        originalJob = JobCache.Instance.GetJobByKey(job.Key);
                        var originalJobDestination = originalJob.Destination as ISupportsBackupEncryption;
                        var updatedJobEncryptedDestination = job.Destination as ISupportsBackupEncryption;
                        if (originalJobDestination != null && updatedJobEncryptedDestination != null)
                        {
                            //
                            // destination supports encryption
                            //
                            isEncryptionPasswordChanged = IsEncryptionPasswordChanged(originalJobDestination, updatedJobEncryptedDestination, out passwordChangeSupported);
                            if (isEncryptionPasswordChanged)
                            {
                                if (passwordChangeSupported)
                                {
                                    //
                                    // Password has been changed, and changing the password is supported.
                                    //
                                    ConfigureEncryptionProgressTracker.Instance.ResetProgress();
                                    // The tracker is reset only here, before the parent job's
                                    // change. The parent and dependent jobs report into separate
                                    // progress objects of the same tracker.
                                    isEncryptionPasswordChanged_Succeeded = ChangeEncryptionPassword(job.Key,
                                        originalJobDestination, updatedJobEncryptedDestination, ConfigureEncryptionProgressTracker.Instance.ProgressConfigureEncryptionInParentJob);
                                }
                                else
                                {
                                    // The status is set before throwing. It is shared by the whole
                                    // request, so any failed job later in the response is also
                                    // reported with this status.
                                    httpStatus = HttpStatusCode.Forbidden;
                                    throw new ApplicationException(lsPasswordChangeIsNotSupported);
                                }
                            }
                            // After a successful change, the stored job is saved with only its
                            // password replaced. All other edits to the parent in this request are
                            // discarded.
                            if (isEncryptionPasswordChanged && isEncryptionPasswordChanged_Succeeded)
                            {
                                originalJobDestination.EncryptionPassword = updatedJobEncryptedDestination.EncryptionPassword;
                                job = originalJob;
                            }
                            else
                            {

                                //
                                // Password is not changed. Prevent clearing password if hasn't been give.
                                //
                                if (updatedJobEncryptedDestination != null)
                                {
                                    // An empty password in the request is replaced with the stored
                                    // password, so saving the job does not erase it.
                                    updatedJobEncryptedDestination.EncryptionPassword = originalJobDestination?.EncryptionPassword;
                                }

                                //
                                // Special care for Nas destination, because we have to keep a password stored in it.
                                //
                                var originalJobNasDestination = originalJob.Destination as WelmeVio.BA.BackupDestinations.Fixed.NAS;
                                var updatedJobNasDestination = job.Destination as WelmeVio.BA.BackupDestinations.Fixed.NAS;
                                // A null NAS password in the request means "unchanged". The stored
                                // NAS password is copied in so the update does not clear it.
                                if (updatedJobNasDestination != null && updatedJobNasDestination.Password == null && originalJobNasDestination != null)
                                {
                                    updatedJobNasDestination.Password = originalJobNasDestination.Password;
                                }
                                //
                                // Make sure the Reverse-incremental mode is not changed
                                //
                                var originalReverseIncremental = (originalJob?.Destination.BackupScheme as WelmeVio.Lazarus.LazarusEngine.BackupSchemes.ISchemeWithReverseIncremental)?.ReverseIncremental;
                                var updatedReverseIncremental = (job.Destination.BackupScheme as WelmeVio.Lazarus.LazarusEngine.BackupSchemes.ISchemeWithReverseIncremental)?.ReverseIncremental;
                                // Reverse-incremental mode is fixed once a job exists. Any
                                // difference, including one side not having the setting at all,
                                // rejects the whole job.
                                if (originalReverseIncremental != updatedReverseIncremental)
                                {
                                    throw new ApplicationException(lsCannotChangeReverseIncrementalType);
                                }
                            }
                        }

                        // Dependent jobs look up their parent here by key. A parent that threw
                        // before this line is absent, and its dependents are left unsaved without
                        // an error of their own.
                        parentJobs[job.Key] = job;

                        //
                        // Update the Job since we might have changed the password
                        //
                        jobService.UpdateJob(job);

                    }
                    catch (Exception ex)
                    {
                        EventLog.LogError(ErrorLevel.Error, GetType().Name, "", $"Put() parentJob.Id : {parentJob.Id}", ex);
                        errors[parentJob.Id] = ex;
                        // If a parent's password change failed, the dependent jobs are skipped,
                        // because they would otherwise be re-encrypted against a parent that still
                        // has the old password.
                        if (isEncryptionPasswordChanged && !isEncryptionPasswordChanged_Succeeded)
                        {
                            //
                            // A password has been changed but the operation failed, must not continue with changes.
                            //
                            continueToSave = false;
                        }
                    }
                }

                //
                // We will update dependent jobs only if the parents have been saved succesfully
                //
                bool isDependentEncryptionPasswordChanged_Succeeded = false;
                if (continueToSave)
                {
                    foreach (var dependentJob in dependentBackupJobs)
                    {
                        try
                        {
                            BA.BackupJobs.BackupJob job = null;
                            BA.BackupJobs.BackupJob parentBackupJob = null;
                            //
                            // DependentJob's job in the request is invalid if the ParentJob's update failed.
                            //
                            if (parentJobs.TryGetValue(dependentJob.ParentId, out parentBackupJob))
                            {
                                //
                                // If saved a parent job has been saved successfully
                                //
                                if (errors[dependentJob.ParentId] == null)
                                {
                                    job = MapperHelper.Instance.Mapper.Map<BackupJob, WelmeVio.BA.BackupJobs.BackupJob>(dependentJob);

                                    //
                                    // Parent Job has been saved successfully, save the dependent job
                                    // Note: Currently only the Job Name and the encryption password are supported (changes by the user) in the Dependent Job. The schedule is the same as the parent's schedule.
                                    //

                                    // Load jobs from the database. JobCache is not updated when a job is created.
                                    JobCache.Instance.RefreshJobsContent(RefreshOptions.WaitForRefreshToComplete);

                                    // Clone to get a new instance. We must not return back a job object that is cached.
                                    WelmeVio.BA.BackupJobs.BackupJob cachedJob = JobCache.Instance.GetJobByKey(job.Key);
                                    // The cached job is cloned so the edits below do not change
                                    // the shared cache instance.
                                    cachedJob = WelmeVio.Settings.SettingsBase.CloneLocal<WelmeVio.BA.BackupJobs.BackupJob>(cachedJob);

                                    var originalJobDestination = cachedJob.Destination as ISupportsBackupEncryption;
                                    var updatedJobEncryptedDestination = job.Destination as ISupportsBackupEncryption;

                                    if (originalJobDestination != null && updatedJobEncryptedDestination != null)
                                    {
                                        //
                                        // destination supports encryption
                                        //
                                        bool dependentPasswordChangeSupported;
                                        isEncryptionPasswordChanged = IsEncryptionPasswordChanged(originalJobDestination, updatedJobEncryptedDestination, out dependentPasswordChangeSupported);
                                        if (isEncryptionPasswordChanged)
                                        {
                                            isDependentEncryptionPasswordChanged_Succeeded = false;
                                            if (dependentPasswordChangeSupported)
                                            {
                                                //
                                                // Password has been changed, and changing the password is supported.
                                                //
                                                isDependentEncryptionPasswordChanged_Succeeded = ChangeEncryptionPassword(job.Key,
                                                    originalJobDestination, updatedJobEncryptedDestination, ConfigureEncryptionProgressTracker.Instance.ProgressConfigureEncryptionInDependentJob);
                                            }
                                            else
                                            {
                                                httpStatus = HttpStatusCode.Forbidden;
                                                throw new ApplicationException(lsPasswordChangeIsNotSupported);
                                            }
                                        }
                                        if (isEncryptionPasswordChanged && isDependentEncryptionPasswordChanged_Succeeded)
                                        {
                                            originalJobDestination.EncryptionPassword = updatedJobEncryptedDestination.EncryptionPassword;
                                            job = cachedJob;
                                        }
                                        else
                                        {
                                            //
                                            // Password is not changed. Prevent clearing password if hasn't been give.
                                            updatedJobEncryptedDestination.EncryptionPassword = originalJobDestination?.EncryptionPassword;

                                            var originalReverseIncremental = (cachedJob?.Destination.BackupScheme as WelmeVio.Lazarus.LazarusEngine.BackupSchemes.ISchemeWithReverseIncremental)?.ReverseIncremental;

                                            //
                                            // Flip resulting cached job's destination and schedule to the new settings
                                            //
                                            cachedJob.Destination = job.Destination;

                                            //
                                            // Make sure the Reverse-incremental mode is not changed
                                            //
                                            var updatedReverseIncremental = (job?.Destination.BackupScheme as WelmeVio.Lazarus.LazarusEngine.BackupSchemes.ISchemeWithReverseIncremental)?.ReverseIncremental;
                                            if (originalReverseIncremental != updatedReverseIncremental)
                                            {
                                                throw new ApplicationException(lsCannotChangeReverseIncrementalType);
                                            }

                                            job = cachedJob;
                                            //
                                            // The Dependent job's scheme and targets don't change when saving jobs from "Edit Backup and Recovery Job" dialog, neither should its schedule.
                                            // The job's schedule is always based on the schedule of the parent job.
                                            // Update the dependent job's schedule.
                                            //
                                            SchOptDailySchedule parentJobSchedule = jobService.GetJobSchedule(parentBackupJob);
                                            jobService.UpdateDependentJobSchedule(parentJobSchedule, parentJobSchedule, job);
                                        }
                                    }
                                }
                                else
                                {
                                    //
                                    // Parent Job save failed so we must fail saving the dependent job.
                                    // 
                                    errors[dependentJob.Id] = new ApplicationException(lsDependenJobUpdateFailure.FormatWith(dependentJob.Name, parentBackupJob.Name));
                                }
                            }

                            //
                            // Skip invalid dependent jobs.
                            //
                            if (job != null)
                            {
                                //
                                // Update the Job since we might have changed the password
                                //
                                jobService.UpdateJob(job);
                            }

                        }
                        catch (Exception ex)
                        {
                            EventLog.LogError(ErrorLevel.Error, GetType().Name, "", $"Put() dependentJob.Id: {dependentJob.Id} parentJob.Id : {dependentJob.ParentId}", ex);
                            errors[dependentJob.Id] = ex;
                        }
                    }
                }

                // When only the parent's password changed, the dependent progress is pushed to 100
                // so that a client polling overall progress sees the operation finish.
                if (isEncryptionPasswordChanged_Succeeded && !isDependentEncryptionPasswordChanged_Succeeded)
                {
                    //
                    // The parent job's password has been changed but no dependent job's password, so complete the dependent job's progress.
                    //
                    ((IProgress<int>)ConfigureEncryptionProgressTracker.Instance.ProgressConfigureEncryptionInDependentJob).Report(100);
                }
            }
            catch (Exception ex)
            {
                // An unexpected failure outside the per-job handlers is only logged. Jobs whose
                // errors remain null are still reported as succeeded.
                EventLog.LogError(ErrorLevel.Error, GetType().Name, "", $"Put()", ex);
            }
            // Response to a PUT.
            var backupJobErrors = new List<string>();
            var hasFailures = false;
            foreach (var apiJob in backupJobs)
            {
                var error = errors[apiJob.Id];
                backupJobErrors.Add(error?.GetAllMessages() ?? string.Empty);
                hasFailures |= (error != null);
            }
            if (hasFailures)
            {
                result = Content(httpStatus, new OperationResult(OperationResultType.Error, -1, null, lsSaveJobFailed, backupJobErrors));
            }
            else
            {
                result = Content(HttpStatusCode.OK, OperationResult.SuccessWithValue(result: backupJobErrors));
            }
            return result;
        }

        /// <summary>
        /// Deletes a backup job.
        /// </summary>
        /// <param name="Id">ID of the job to delete.</param>
        /// <returns>OperationResult has completion status of the operation.</returns>
        // DELETE api/v1/BackupJob/{id}
        [ResponseType(typeof(OperationResult))]
        [RefreshJobCacheFilter]
        [Route("api/v1/BackupJob/{id}")]
        public IHttpActionResult Delete(string id)
        {
            try
            {
                var backupJob = JobCache.Instance.GetJobByKey(key: id);
                if (backupJob == null)
                {
                    return Content(HttpStatusCode.NotFound, OperationResult.Error(errorCode: -1, message: $"Job {id} not found"));
                }

                // A false result from RemoveJob is returned as 409 instead of an exception.
                if (JobService.Instance.RemoveJob(backupJob))
                {
                    return Ok(OperationResult.Success);
                }
                else
                {
                    return Content(HttpStatusCode.Conflict, OperationResult.Error(errorCode: -1, message: $"Job service failed to remove job {id}"));
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Error, GetType().Name, "Delete", "", ex);
                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex, -1));
            }
        }


        /// <summary>
        /// Retrieves a specified job prototype.
        /// </summary>
        /// <param name="id">The id of the requested backup job prototype.</param>
        /// <returns>BackupJobPrototype prototype for the requested backup job.</returns>
        [System.Web.Http.Route("api/v1/BackupJob/Prototypes/{id}", Name = "BackupJobPrototypeById")]
        public BackupJobPrototype GetPrototype(string id)
        {

            BackupJobPrototype prototype = new BackupJobPrototype();

            // An unknown id returns an empty prototype rather than a 404.
            if (Volumes2LocalPrototypeId.Equals(id, StringComparison.InvariantCultureIgnoreCase))
            {
                this.SetupVolumes2LocalBackupJobPrototype(prototype);
            }

            if (Volumes2Local2CloudPrototypeId.Equals(id, StringComparison.InvariantCultureIgnoreCase))
            {
                SetupVolumes2Local2CloudBackupJobPrototype(prototype);
            }

            return prototype;
        }


        private void SetupVolumes2LocalBackupJobPrototype(BackupJobPrototype prototype)
        {
            SetupBackupJobPrototypeForEngine<WelmeVio.Lazarus.LazarusEngine.LazarusEngine>(prototype);
            prototype.SupportedBackupSelectionTypes = new BackupSelectionTypeDescriptor[] { 
                new BackupSelectionTypeDescriptor(BackupSelectionType.Volumes) {
                    //
                    // Provide a link to retrieve all supported volumes on the machine
                    //
                    BackupSelectionItemsUri = Url.Link("AllVolumesRoute", null)
                } 
            };
        }

        private void SetupVolumes2Local2CloudBackupJobPrototype(BackupJobPrototype prototype)
        {
            // parent
            SetupVolumes2LocalBackupJobPrototype(prototype);

            // dependent
            BackupJobPrototype dependentPrototype = new BackupJobPrototype();
            prototype.DependentBackupJobPrototypes = new BackupJobPrototype[] { dependentPrototype };
            SetupBackupJobPrototypeForEngine<WelmeVio.BA.CloudCity.CloudCityEngine>(dependentPrototype);

            // Only this selection type is supporte by dependent jobs
            dependentPrototype.SupportedBackupSelectionTypes = new BackupSelectionTypeDescriptor[] { 
                new BackupSelectionTypeDescriptor(BackupSelectionType.Job) 
            };
        }

        private void SetupBackupJobPrototypeForEngine<TEngine>(BackupJobPrototype prototype) where TEngine : BackupEngine, new()
        {
            //
            // Prepare Data
            //
            BackupJob backupJob = new BackupJob();
            var backupEngine = new TEngine();
            // "Job (1)" is only a starting point. EnsureUniqueJobName turns it into a name not yet
            // in use.
            backupJob.Name = JobService.Instance.EnsureUniqueJobName("Job (1)");
            backupJob.BackupEngineType = backupEngine.BackupEngineType;
            backupJob.BackupSelections = new BackupSelections()
            {
                Selections = new List<BackupSelection>()
            };
            var destinations = backupEngine.GetDestinations();
            var applicableDestinations = new List<BackupDestinationDescriptor>();
            foreach (var availableDestinations in destinations)
            {
                //
                // Prepare a list of supported schemes for the selected destination
                //
                var supportedSchemes = new List<BackupSchemeDescriptor>();
                foreach (var scheme in availableDestinations.GetBackupSchemes())
                {
                    var bscheme = MapperHelper.Map<BackupScheme>(scheme);
                    supportedSchemes.Add(new BackupSchemeDescriptor()
                    {
                        BackupScheme = bscheme,
                        BackupSchemeName = scheme.UI_Name
                    });
                }
                // Each destination defaults to its first scheme, or to null when it offers none.
                availableDestinations.BackupScheme = availableDestinations.GetBackupSchemes().FirstOrDefault();
                applicableDestinations.Add(new BackupDestinationDescriptor()
                {
                    DestinationType = availableDestinations.DestinationType,
                    BackupDestinationTypeName = availableDestinations.UI_DescriptionShort,
                    BackupDestination = MapperHelper.Map<BackupDestination>(availableDestinations),
                    SupportedBackupSchemes = supportedSchemes
                });
            }
            prototype.ApplicableBackupDestinations = applicableDestinations;
            prototype.BackupJob = backupJob;
        }

        /// <summary>
        /// Create a new backup job.
        /// </summary>
        /// <param name="baParentJob"></param>
        /// <param name="apiBackupJob"></param>
        /// <returns>A new Backup job.</returns>
        private BA.BackupJobs.BackupJob CreateJob(BA.BackupJobs.BackupJob baParentJob, BackupJob apiBackupJob)
        {

            //
            // set the ParentId
            //
            if (baParentJob != null && StringHelper.IsNullOrWhiteSpace(apiBackupJob.ParentId))
            {
                apiBackupJob.ParentId = baParentJob.Key;
            }

            //
            // Map to a new BackupJob
            //
            WelmeVio.BA.BackupJobs.BackupJob baBackupJob = MapperHelper.Instance.Mapper.Map<BackupJob, WelmeVio.BA.BackupJobs.BackupJob>(apiBackupJob);

            //
            // Add the job
            //
            apiBackupJob.Id = JobService.Instance.AddJob(baBackupJob);
            // A blank key from AddJob is treated as a failed creation.
            if (StringHelper.IsNullOrWhiteSpace(apiBackupJob.Id))
            {
                throw new ApplicationException($"Cannot create backup job '{apiBackupJob.Name}'.");
            }
            baBackupJob.Key = apiBackupJob.Id;

            //
            // Return the new backup job
            //
            return baBackupJob;
        }

        private bool ConfigureJobEncryptionUsingExecutor(string jobKey, string newPassword, IProgress<int> progress, out string details)
        {
            details = "";

            bool background = false;
            bool showConsole = false;
            bool forceKillExecutor = true;
            var executorMonitorReader = new ExecutorMonitorReader(jobKey);

            if (executorMonitorReader.FileExists)
            {
                // check if the previous task has been started and still running
                bool executorStartedTask = false;
                var monitor = executorMonitorReader.LoadFile();

                // A leftover monitor file only blocks a new run if it is not completed, its run
                // falls within the last 30 minutes, and it names a non-zero process id. Otherwise
                // the old file is deleted and a new run starts.
                if (!monitor.Completed && monitor.RunningNoLongerThan(TimeSpan.FromMinutes(30)) && monitor.ProcessId != 0)
                {
                    try
                    {
                        var process = System.Diagnostics.Process.GetProcessById(monitor.ProcessId);
                        if (process != null)
                        {
                            executorStartedTask = true;
                        }
                    }
                    catch (ArgumentException){}
                    //
                    // We cannot assume that we don't have Control over the executor session because it
                    // can be running in the controlled user's session.
                    // 
                    catch (Exception){ executorStartedTask = true; }
                }
                // This throws rather than returning false, so the caller's catch records the
                // message for this job instead of an executor failure.
                if (executorStartedTask)
                {
                    throw new ApplicationException(lsPasswordChangeIsStillGoing);
                }
                executorMonitorReader.DeleteOldFile();
            }

            // Starts the executor with the "ce" command, the job key and the new password. The
            // password is UTF-16 encoded and then Base64 encoded so it travels as a single
            // argument without spaces or quotes. For example, "ab" becomes the bytes 61 00 62 00
            // and the argument "YQBiAA==". The receiving side must decode it the same way.
            var helper = new BAExecutorHelper($"ce {jobKey} {Convert.ToBase64String(Encoding.Unicode.GetBytes(newPassword))}", showConsole, forceKillExecutor, background);
            if (helper.Start() <= 0)
            {
                if (helper.StartException != null)
                {
                    details = helper.StartException.Message;
                }
                return false;
            }

            // The timeout is counted from the last progress update, not from the start. A long run
            // that keeps reporting progress is never cut off, and one that stays silent for 600
            // seconds is.
            var waitResult = executorMonitorReader.WaitForCompletion(progress, ConfigureEncryptionTimeoutInSecondsPerJobSinceLastProgressUpdate);
            details = waitResult.Details;


            // Check result of operation
            if (!waitResult.Completed)
            {
                // Raise exception if job was forcibly terminated.
                throw new TimeoutException(lsTimeoutWhileChangingPasswordInJob2.FormatWith(ConfigureEncryptionTimeoutInSecondsPerJobSinceLastProgressUpdate, jobKey));
            }
            return waitResult.Succeeded;
        }

        // Check if the password is changed
        private bool IsEncryptionPasswordChanged(ISupportsBackupEncryption originalJobEncryptedDestination, ISupportsBackupEncryption updatedJobEncryptedDestination, out bool passwordChangeSupported)
        {
            // Support for changing the password depends only on the updated destination. It is
            // reported before the null check, so callers receive it even when this method returns
            // false.
            passwordChangeSupported = updatedJobEncryptedDestination is ICanChangeBackupEncryptionPassword;
            //
            // destination doesn't support encryption
            //
            if (updatedJobEncryptedDestination == null || originalJobEncryptedDestination == null)
            {
                return false;
            }
            //
            // Password has been changed
            //
            return (!StringHelper.IsNullOrWhiteSpace(updatedJobEncryptedDestination.EncryptionPassword) &&
                updatedJobEncryptedDestination.EncryptionPassword != originalJobEncryptedDestination.EncryptionPassword);
        }

        private bool ChangeEncryptionPassword(string jobId, ISupportsBackupEncryption originalJobEncryptedDestination, ISupportsBackupEncryption updatedJobEncryptedDestination, Progress<int> progress)
        {
            var updatedJobEncryptedDestinationWithPasswordChange = updatedJobEncryptedDestination as ICanChangeBackupEncryptionPassword;
            //
            // destination doesn't support ICanChangeBackupEncryptionPassword
            //
            if (updatedJobEncryptedDestinationWithPasswordChange == null || originalJobEncryptedDestination == null)
            {
                return false;
            }

            SystemMutexWrapper changingPasswordMutex = null;
            try
            {
                // With timeout 0 the mutex is not waited for. If another password change or a
                // backup or recovery holds it, construction throws SystemMutexWrapperException,
                // which becomes HTTP 403 below.
                changingPasswordMutex = new SystemMutexWrapper(timeout: 0, config: SystemMutexConfig.BackupRecoveryPasswordChangeMutex);
                //
                // Password has been changed
                //
                if (updatedJobEncryptedDestinationWithPasswordChange.RequiresExecutorToChangeEncryptionPassword)
                {
                    //
                    // Use a progress handler to update progress.
                    //
                    string details;
                    if (!ConfigureJobEncryptionUsingExecutor(jobId, updatedJobEncryptedDestination.EncryptionPassword, progress, out details))
                    {
                        throw new ApplicationException(details);
                    }
                    return true;
                }
                else
                {
                    // The backup base directory is passed as an empty string.
                    updatedJobEncryptedDestinationWithPasswordChange.ChangeEncryptionPassword(progress: progress, backupBaseDir: "",
                        oldPassword: originalJobEncryptedDestination.EncryptionPassword,
                        newPassword: updatedJobEncryptedDestination.EncryptionPassword);
                    return true;

                }
            }
            catch (SystemMutexWrapperException)
            {
                //
                // Configuring the job encryption for the job under already configuring by someone else
                //
                throw new HttpException(httpCode: (int)HttpStatusCode.Forbidden, message: lsCannotChangePassword);

            }
            finally
            {
                // The mutex is created inside the try block, so it is null here when construction
                // failed. The null-conditional call avoids disposing an object that was never
                // created.
                changingPasswordMutex?.Dispose();
            }

        }

    }

}
