/*
 * Serves the recovery HTTP API. It lists known backups and discovers backup catalogues on a cloud
 * destination or on a destination with a path. It checks backup presence and encryption passwords.
 * It starts, cancels and reports restores, and launches Exchange Granular Restore on an .edb file
 * reached through backup access. Catalogues are looked up in the shared BackupSummaryCache and
 * BackupDiscoveryHelper caches, and a catalogue missing from the cache an endpoint reads gets a
 * BadRequest or NotFound answer. A full recovery runs on a background task, and a set of static
 * members is shared by every controller instance: RestoreController, the Running flag and
 * recoveryLock. Through these, RunRecovery starts only one recovery at a time, and CancelRecovery
 * and GetReports see it.
 */
using AutoMapper;
using WelmeVio.Activities;
using WelmeVio.BA.CloudCity;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.BA.DiscoverBackup;
using WelmeVio.BA.Restore;
using WelmeVio.BA.Restore.Progress;
using WelmeVio.BA.WebAPI.Helpers;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BackupEncryption;
using WelmeVio.BackupEncryption.Destination;
using WelmeVio.BackupEncryption.ErrorHandling;
using WelmeVio.CloudDirectories;
using WelmeVio.Config;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Preferences;
using WelmeVio.Restore;
using WelmeVio.Restore.Exchange;
using WelmeVio.Settings;
using WelmeVio.Text;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using Ionic.Zip;
using MountToolLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Routing;
using Swashbuckle.Swagger.Annotations;
using Activity = WelmeVio.Activities.Activity;

namespace WelmeVio.BA.WebAPI.Controllers
{
    /// <summary>
    /// Action methods read and write static state, so one controller instance per request still
    /// shares the same recovery session with every other request.
    /// </summary>
    public class RecoveryController : ApiController
    {

        #region Localized text
        /// <summary>
        /// Default texts that LocalizedSettings.Load may replace. Each entry marked
        /// LocalizedSettingVerification(1) holds one {0} placeholder, which is filled through
        /// FormatWith.
        /// </summary>
        [LocalizedSetting]
        static string lsEGRIsAlreadyRunning = "Another Exchange Granular Restore session is in progress.";
        [LocalizedSetting]
        static string lsInteractiveUserIdentityMustBeProvided = "Interactive user identity must be provided.";
        [LocalizedSetting]
        static string lsSelectionNotFoundInTheCatalogue = "One or more selected files not found in the backup catalogue.";
        [LocalizedSetting]
        static string lsCouldNotAccessBackup = "The backup could not be accessed.";
        [LocalizedSetting, LocalizedSettingVerification(1)]
        static string lsFileNotFoundInTheBackup = "The file \"{0}\" not found in the backup.";
        [LocalizedSetting]
        static string lsLaunchingEGRFailed = "Failed to launch Exchange Granular Restore.";
        [LocalizedSetting, LocalizedSettingVerification(1)]
        static string lsCatalogueNotDiscovered = "Catalogue \"{0}\" has not been discovered.";
        [LocalizedSetting, LocalizedSettingVerification(1)]
        static string lsCatalogueNotEncrypted = "Catalogue \"{0}\" is not encrypted.";
        [LocalizedSetting, LocalizedSettingVerification(1)]
        static string lsBackupNotEncrypted = "Backup \"{0}\" is not encrypted.";
        [LocalizedSetting, LocalizedSettingVerification(1)]
        static string lsCatalogueInvalidPassword = "Password supplied for catalogue \"{0}\" is invalid.";
        [LocalizedSetting, LocalizedSettingVerification(1)]
        static string lsKeyFileNotFound1 = "Failed to locate the key file '{0}'";
        [LocalizedSetting]
        static string lsDestinationDoesNotImplementBackupPresenceValidation = "Destination does not implement validation for the presence of a backup.";
        [LocalizedSetting]
        static string lsBackupVhdxNotFound = "No backup VHDX matching the catalogue was found.";
        #endregion
    

        /// <summary>
        /// Runs once before the class is first used, so the localized strings are loaded before any
        /// action builds an error message from them.
        /// </summary>
        static RecoveryController()
        {
            LocalizedSettings.Load(typeof(RecoveryController));
        }

        // GET api/Recovery
        [ResponseType(typeof(IEnumerable<BackupForRecovery>))]
        [HttpGet]
        public IHttpActionResult Get()
        {
            // Lists only backups that KnownBackups.LoadOnlyLocal returns, not ones found by
            // discovery on a destination.
            EventLog.LogDebug("RecoveryController-Get", "Start");

            List<BackupForRecovery> allBackups = new List<Models.BackupForRecovery>();
            KnownBackups kb = KnownBackups.LoadOnlyLocal();

            // Restore reports are refreshed before mapping. A timeout is only logged and the
            // listing continues.
            if (!RestoreReportsProxy.Instance.RefreshAndWaitUntilTimeout())
            {
                EventLog.LogDebug("RecoveryController", "Restore reports refresh timed out");
            }

            foreach (var backup in kb.Backups)
            {
                try
                {
                    // Each backup is mapped on its own, so one that fails to convert is logged as
                    // a warning and left out instead of failing the whole response.
                    allBackups.Add(MapperHelper.Map<BackupForRecovery>(backup));
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.Warning, "RecoveryController", "", "Get", ex);
                }
            }

            // Newest backup first, by the mapped BackupDate.
            var result = allBackups.OrderByDescending(r => r.BackupDate).ToList();

            EventLog.LogDebug("RecoveryController-Get", string.Format("End ({0})", result.Count));

            return Ok(result);
        }

        // PUT api/Recovery/discover
        [Route("api/v1/Recovery/discover")]
        [ResponseType(typeof(IEnumerable<BackupForRecovery>))]
        [HttpPut]
        public async Task<IHttpActionResult> DiscoverForDestination(BackupDestination destDto)
        {
            // Maps the DTO to a destination and collects catalogue summaries from it. For cloud
            // destinations this means downloading catalogues into the discovery directory. For
            // destinations with a path, catalogues are read in place. The summaries are then
            // mapped and sorted like Get's result.
            EventLog.LogDebug("RecoveryController-DiscoverForDestination", "Start");
            IMapperHelper mapperHelper = MapperHelper.Instance;

            // A DTO the mapper can't turn into a destination yields null and gets a 400 with error
            // code -1.
            var destBA = mapperHelper.Map<BA.BackupDestinations.BackupDestination>(destDto);

            if (destBA == null)
            {
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, "Bad destination DTO"));
            }

            // Called before either branch. The cloud branch then downloads catalogues into this
            // directory and discovers them from there.
            BackupDiscoveryHelper.Instance.PrepareDiscoveredCataloguesDirectory();

            IEnumerable<BackupSummary> backupSummaries;
            var cloudDest = destBA as CloudDestinationBase;
            if (cloudDest != null)
            {
                // Every backup id the cloud manager lists is used, so all catalogues at that cloud
                // destination are downloaded, not a selection.
                var cbm = await cloudDest.GetCloudBackupManagerForDiscovery();
                var allBackupIds = await cbm.ListBackups(CancellationToken.None);

                await cbm.DownloadFileCatalogues(allBackupIds, BackupDiscoveryHelper.Instance.DiscoveredCataloguesDirectory.NormalPath);

                backupSummaries = BackupDiscoveryHelper.Instance.DiscoverCatalogues(BackupDiscoveryHelper.Instance.DiscoveredCataloguesDirectory, destBA);
            }
            else
            {
                // A non-cloud destination without a destination path has nothing to scan, so the
                // answer is 200 with an empty list rather than an error.
                var destPath = destBA as IBackupDestinationWithDestinationPath;

                if (destPath == null)
                {
                    return Ok(new List<BackupForRecovery>());
                }

                // The connector is disposed when the using block ends, so the connection covers
                // both the access test and catalogue discovery.
                using (var connector = new BackupDestinations.BackupDestinationConnector(destPath, false))
                {
                    var connectorResult = connector.Connect();
                    // A failed connect is only logged. Discovery still runs, since the path may be
                    // reachable without this connection.
                    if (!connectorResult.Success)
                    {
                        LoggingHelper.LogError(this, string.Format("Failed to connect to {0} but will attempt discovery anyway", destPath.DestinationPath));
                    }

                    BackupDiscoveryHelper.Instance.TestAccessToPath(destPath.DestinationPath);

                    backupSummaries = BackupDiscoveryHelper.Instance.DiscoverCatalogues(Path.FromString(destPath.DestinationPath), destBA);
                }
            }

            var result = MapAndSortKnownBackups(backupSummaries);

            EventLog.LogDebug("RecoveryController-DiscoverForDestination", string.Format("End ({0})", result.Count));

            return Ok(result);
        }

        // PUT api/Recovery/validateAndUpdateDestination
        [Route("api/v1/Recovery/validateAndUpdateDestination")]
        [SwaggerResponse(HttpStatusCode.OK, "Able to find VHDX")]
        [SwaggerResponse(HttpStatusCode.NotFound, "Unable to find VHDX", typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.NotImplemented, "Backup destination does not implement validation of backup presence", typeof(OperationResult))]
        [HttpPut]
        public IHttpActionResult ValidateSelectedDestination([FromBody]MovedBackup movedBackup)
        {
            // Summaries are taken from AllCataloguesCache first and from LocalCataloguesCache only
            // if the first has none for this id.
            IHttpActionResult result;
            var catalogueId = movedBackup.CatalogueId;
            var backupSummary = BackupSummaryCache.AllCataloguesCache.GetBackupSummary(catalogueId) ?? BackupSummaryCache.LocalCataloguesCache.GetBackupSummary(catalogueId);
            var backupDestination = MapperHelper.Map<BackupDestinations.BackupDestination>(movedBackup.BackupDestination);
            // Same object as backupDestination, viewed through the file-catalogue interface; null
            // when the DTO didn't map.
            IBackupDestinationForFileCatalogues newFileCatalogueDestination = backupDestination;

            if (backupSummary != null && newFileCatalogueDestination != null)
            {
                // On failure, result already holds the 404 or 501 set by ValidateBackupPresence,
                // so only the success path needs more work here.
                if (ValidateBackupPresence(backupSummary, newFileCatalogueDestination, out result))
                {
                    // if backup presence is validated, clone user destination and assign the catalogue backup destination to it
                    var clone = SettingsBase.CloneLocal(backupDestination);
                    clone.Assign((BackupDestinations.BackupDestination)backupSummary.BackupDestination);
                    // The summary now holds the clone. Code that reads this summary's
                    // BackupDestination later sees the new location; this includes DoRecovery,
                    // when no alternate source is given and the summary came from
                    // AllCataloguesCache.
                    backupSummary.SetBackupDestination(clone);
                }
            }
            else
            {
                // An unknown catalogue id and an unmappable destination both get the same 404
                // message.
                result = Content(HttpStatusCode.NotFound, OperationResult.Error(-1, lsBackupVhdxNotFound));
            }

            return result;
        }

        // PUT api/Recovery/validate
        [Route("api/v1/Recovery/validate")]
        [SwaggerResponse(HttpStatusCode.OK, "Able to find VHDX")]
        [SwaggerResponse(HttpStatusCode.NotFound, "Unable to find VHDX", typeof(OperationResult))]
        [HttpPut]
        public IHttpActionResult Validate([FromBody]CatalogueCredentials catalogueCredentials)
        {
            var catalogueId = catalogueCredentials.CatalogueId;
            IHttpActionResult result;

            // Only AllCataloguesCache is searched here, unlike ValidateSelectedDestination, which
            // also falls back to LocalCataloguesCache.
            var backupSummary = BackupSummaryCache.AllCataloguesCache.GetBackupSummary(catalogueId);
            if (backupSummary != null)
            {
                // A null newDestination makes the check run against the summary's own destination.
                // The bool result is ignored because the out value already carries the HTTP
                // outcome.
                ValidateBackupPresence(backupSummary, newDestination: null, httpActionResult: out result);
            }
            else
            {
                result = Content(HttpStatusCode.NotFound, OperationResult.Error(-1, lsBackupVhdxNotFound));
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the destination's InnerDestination implements
        /// ICanValidateBackupPresence and the check returns OK. httpActionResult is set on every
        /// path: 200 for OK, 404 for any other code, 501 when validation isn't implemented.
        /// </summary>
        private bool ValidateBackupPresence(BackupSummary backupSummary, IBackupDestinationForFileCatalogues newDestination, out IHttpActionResult httpActionResult)
        {
            var found = false;

            // A supplied destination takes precedence over the one stored in the summary.
            var destination = newDestination ?? backupSummary.BackupDestination;
            var path = destination as IBackupDestinationWithDestinationPath;
            var credentials = destination.InnerDestination as IBackupDestinationWithCredentials;
            var validator = destination.InnerDestination as ICanValidateBackupPresence;
            if (validator != null)
            {
                // Waits synchronously on the asynchronous check through Result, so the request
                // thread blocks until it completes.
                if (validator.ValidateBackupPresence(backupSummary).Result.Code == BackupPresenceCheckCode.OK)
                {
                    httpActionResult = Ok(OperationResult.Success);
                    found = true;
                }
                else
                {
                    httpActionResult = Content(HttpStatusCode.NotFound, OperationResult.Error(-1, lsBackupVhdxNotFound));
                }
            }
            else
            {
                // The log entry names the summary's stored inner destination, even when a
                // newDestination was the one checked.
                EventLog.LogError(ErrorLevel.Warning, "RecoveryController", "", "Validate - " + lsDestinationDoesNotImplementBackupPresenceValidation, backupSummary.BackupDestination.InnerDestination?.ToString());
                httpActionResult = Content(HttpStatusCode.NotImplemented, OperationResult.Error(-1, lsDestinationDoesNotImplementBackupPresenceValidation));
            }

            return found;
        }

        // PUT api/Recovery/credentials
        [Route("api/v1/Recovery/credentials")]
        [SwaggerResponse(HttpStatusCode.OK, "Provided encryption password is correct.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "Run into difficulty validating credentials. Check error details.", typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.Forbidden, "The provided encryption password is incorrect.", typeof(OperationResult))]
        [HttpPut]
        public IHttpActionResult CheckCredentials([FromBody]CatalogueCredentials credentials)
        {
            var catalogueId = credentials.CatalogueId;
            // Only LocalCataloguesCache is consulted. A catalogue known only from discovery gets a
            // 400 here; ProvideCatalogueCredentials handles that case instead.
            var catalogueSummary = BackupSummaryCache.LocalCataloguesCache.GetBackupSummary(catalogueId);

            if (catalogueSummary == null)
            {
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, lsCatalogueNotDiscovered.FormatWith(catalogueId)));
            }

            var catalogueKey = catalogueSummary.JobKey;

            // Either condition counts as not encrypted. The message names the summary's JobKey,
            // not the catalogue id.
            if (catalogueSummary.WhenPasswordRequired == PasswordRequiredStep.None || !catalogueSummary.BackupDestination.IsEncryptionEnabled())
            {
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, lsBackupNotEncrypted.FormatWith(catalogueKey)));
            }

            var testPasswordInterface = catalogueSummary.BackupDestination as ICanTestBackupEncryptionPassword;

            if (testPasswordInterface == null)
            {
                // The NotSupportedException is created only for its message text and is never
                // thrown.
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, new NotSupportedException("ICanTestBackupEncryptionPassword").Message));
            }

            // A wrong password gets a 403. Its text is the default message of
            // EncryptionAesInvalidPasswordException, which is likewise not thrown.
            if (!testPasswordInterface.TestEncryptionPassword(credentials.EncryptionPassword, catalogueSummary))
            {
                return Content(HttpStatusCode.Forbidden, OperationResult.Error(-1, new EncryptionAesInvalidPasswordException().Message));
            }

            return Ok(OperationResult.Success);
        }

        /// <summary>
        /// Unlike CheckCredentials, which only tests a password, this endpoint derives the
        /// catalogue's zip password from the user's password and the key file stored with the
        /// backup. It checks that password against the catalogue file and then stores it on the
        /// discovered summary, so later reads of that catalogue can decrypt it.
        /// </summary>
        [Route("api/v1/Recovery/discover/credentials")]
        [SwaggerResponse(HttpStatusCode.OK, "Catalogue credentials were updated.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The catalogue ID is invalid, or the catalogue is not encrypted.", typeof(OperationResult))]
        [SwaggerResponse(HttpStatusCode.Forbidden, "The provided encryption password is incorrect.", typeof(OperationResult))]
        [HttpPut]
        public IHttpActionResult ProvideCatalogueCredentials([FromBody]CatalogueCredentials credentials)
        {
            var catalogueId = credentials.CatalogueId;
            // The discovery cache can itself be null before any discovery; the null-conditional
            // then yields null and the request gets a 400.
            var catalogueSummary = BackupDiscoveryHelper.Instance.DiscoveredBackupSummariesCache?.GetBackupSummary(catalogueId);

            if (catalogueSummary == null)
            {
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, lsCatalogueNotDiscovered.FormatWith(catalogueId)));
            }
            if (!catalogueSummary.IsCatalogueEncrypted)
            {
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, lsCatalogueNotEncrypted.FormatWith(catalogueId)));
            }

            // The backup location is taken as two levels above the catalogue file. For example, a
            // catalogue at R\J\C\cat.zip gives R\J as the folder searched for the key file.
            var logicalBackupPathString = catalogueSummary.CataloguePath.Parent.Parent.LogicalPath;
            var keyFilePath = EncryptionAesJobEncryptionKeyHelper.GetKeyFileAtBackupLocation(catalogueSummary.JobKey, logicalBackupPathString);

            // Without the key file the password can't be derived, so the request fails with a 400
            // naming the expected key path.
            if (!FileRoutines.Exists(keyFilePath.LogicalPath))
            {
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, lsKeyFileNotFound1.FormatWith(keyFilePath.LogicalPath)));
            }

            // Combines the job key, the key file at the backup location and the supplied password
            // into the text password that the catalogue zip expects.
            var catalogueTextPassword = EncryptionAesJobEncryptionKeyHelper.GetPasswordToDecryptCatalogueUsingKeyFileAtBackupLocation(logicalBackupPathString, catalogueSummary.JobKey, credentials.EncryptionPassword);
            var currentCataloguePassword = catalogueSummary.CataloguePasswordPrompter?.CurrentPassword(catalogueSummary.CatalogueId);
            // If the current prompter already returns this exact password, nothing changes and the
            // zip check is skipped. A null prompter gives null here, so the check still runs.
            if (currentCataloguePassword == catalogueTextPassword)
            {
                return Ok(OperationResult.Success);
            }

            // DotNetZip's CheckZipPassword tests the derived password against the encrypted
            // catalogue zip on disk. A mismatch is answered with 403.
            if (!ZipFile.CheckZipPassword(catalogueSummary.CataloguePath.NormalPath, catalogueTextPassword))
            {
                return Content(HttpStatusCode.Forbidden, OperationResult.Error(-1, lsCatalogueInvalidPassword.FormatWith(catalogueId)));
            }

            // Replaces any previous prompter, so every later password request for this catalogue
            // gets the verified password without asking anyone.
            catalogueSummary.CataloguePasswordPrompter = new ConstantPasswordPrompter<CatalogueID>(catalogueTextPassword);

            return Ok(OperationResult.Success);
        }

        // GET api/Recovery/default
        [Route("api/v1/Recovery/default")]
        [ResponseType(typeof(RecoverySelections))]
        public IHttpActionResult GetDefault()
        {
            try
            {
                string currentUser = ApiControllerHelper.GetRequestIdentity(this)?.Name ?? (BasicPreferences.GetInstance().IsNoBUISpecified ? WindowsIdentity.GetCurrent().Name : $"{BasicPreferences.GetInstance().UserDomain}\\{BasicPreferences.GetInstance().UserName}");

                // Defaults: restore to an alternate location, overwrite existing files, restore
                // security attributes and don't take ownership.
                var defaultSelection = new RecoverySelections
                {
                    RecoverToOriginalLocation = false,
                    OverwriteOption = OverwriteFileType.overwriteExisting,
                    RestoreSecurityAttributes = true,
                    TakeOwnerShip = false,
                    CurrentUser = currentUser,
                };

                return Ok(defaultSelection);
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Warning, "RecoveryController", "", "GetDefault", ex);
                // Any failure while resolving the user is reported as 401 with the exception's
                // details.
                return Content(HttpStatusCode.Unauthorized, OperationResult.Error(ex));
            }
        }

        /// <summary>
        /// Builds the report list from stored restore reports plus one entry built for a recovery
        /// in progress. A null UrlHelper makes each report go through the mapping overload that
        /// doesn't take one.
        /// </summary>
        public static IEnumerable<RestoreReport> GetReports(UrlHelper url)
        {
            var result = new List<RestoreReport>();

            foreach (var report in RestoreReportsProxy.Instance.FetchReports())
            {
                // Null entries from the proxy are skipped rather than mapped.
                if (report != null)
                {
                    if (url == null)
                    {
                        result.Add(MapperHelper.Map<RestoreReport>(report));
                    }
                    else
                    {
                        result.Add(MapperHelper.Map<RestoreReport>(report, url));
                    }
                }
            }

            // CurrentOrLastActivity keeps pointing at the last run's activities after it ends, so
            // the Running check keeps a finished run from being listed as running.
            Activity runningActivity = Running ? CurrentOrLastActivity : null;
            if (runningActivity != null)
            {   // if recovery is running add in a RestoreReport for it
                // Fields that depend on the catalogue fall back to DateTime.MinValue or an empty
                // string when the controller has no catalogue.
                result.Add(new RestoreReport()
                {
                    BackupDate = RestoreController.Catalogue?.BackupSummary?.StartTime ?? DateTime.MinValue,
                    Key = Restore.Reporting.ReportSettings.PeekNextKey(),
                    BackupDestination = RestoreController.DestinationType,
                    ExecutionKey = RestoreController.Catalogue?.ExecutionKey ?? string.Empty,
                    JobName = RestoreController.Catalogue?.JobName ?? string.Empty,
                    StartTime = runningActivity.StartDateTime,
                    Status = OperationStatus.Running,
                    ResultStatus = OperationResultStatus.None
                });
            }

            // Newest start time first; a null entry or missing start time sorts last as
            // DateTime.MinValue.
            return result.OrderByDescending(r => r?.StartTime ?? DateTime.MinValue).ToList();
        }

        [Route("api/v1/Recovery/reports")]
        [ResponseType(typeof(IEnumerable<RestoreReport>))]
        public IHttpActionResult GetReports()
        {
            // The refresh comes first so stored reports are as current as possible. A timeout is
            // only logged, and the stored reports are returned as they are.
            if (!RestoreReportsProxy.Instance.RefreshAndWaitUntilTimeout())
            {
                EventLog.LogDebug("RecoveryController", "GetReports - Restore reports refresh timed out");
            }

            try
            {
                // The controller's UrlHelper is passed so the mapping receives it for each report.
                IEnumerable<RestoreReport> result = GetReports(Url);

                return Ok(result);
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Warning, "RecoveryController", "", "GetReports", ex);
                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex));
            }
        }

        [Route("api/v1/Recovery/run")]
        [HttpPost]
        [ResponseType(typeof(OperationResult))]
        public IHttpActionResult RunRecovery([FromBody] RecoverySelections selections)
        {
            // The password is masked on the same object only for the debug log, and the finally
            // block puts the real value back even if serialization throws, so StartRecovery
            // receives the caller's password.
            var privatePassword = selections.Password;
            try
            {
                selections.Password = "******";
                LoggingHelper.LogDebug(this, $"selection: {JsonConvert.SerializeObject(selections)}");
            }
            finally
            {
                selections.Password = privatePassword;
            }

            bool lockSuccess = false;

            try
            {
                // TryEnter doesn't wait, so a request arriving while another holds the lock gets
                // 403 at once. The lock covers only the check and StartRecovery. The recovery
                // itself runs on a background task, which is why Running is checked as well.
                lockSuccess = Monitor.TryEnter(recoveryLock);
                if (lockSuccess && !Running)
                {
                    if (StartRecovery(selections))
                    {
                        return Ok(OperationResult.Success);
                    }
                    else
                    {
                        // A failed restore setup answers 410 Gone with the bare value -1 as body,
                        // not an OperationResult.
                        return Content(HttpStatusCode.Gone, -1);
                    }
                }
                else
                {
                    return Content(HttpStatusCode.Forbidden, OperationResult.Error(-1, "Recovery already running"));
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(this, "Recovery failed", ex, ErrorLevel.Warning);
                return Content(HttpStatusCode.InternalServerError, OperationResult.Error(ex));
            }
            finally
            {
                // Exit runs only when TryEnter succeeded, since Monitor.Exit requires the lock to
                // be held by this thread.
                if (lockSuccess)
                {
                    Monitor.Exit(recoveryLock);
                }
            }
        }

        [Route("api/v1/Recovery/run/egr")]
        [HttpPost]
        [ResponseType(typeof(OperationResult))]
        public IHttpActionResult RunEGRRecovery([FromBody] RecoverySelections selections)
        {
            // Only one Exchange Granular Restore session may run. A second request is refused with
            // 403 before any backup is accessed.
            if (ExchangeGranularRestoreWrapper.IsEGRrunning)
            {
                return Content(HttpStatusCode.Forbidden, OperationResult.Error(-1, lsEGRIsAlreadyRunning));
            }

            // An empty CurrentUser falls back to the request identity. If both are empty, the
            // request fails with 400, because the restore tool is launched for that user.
            if (selections.CurrentUser.IsNullOrWhiteSpace())
            {
                selections.CurrentUser = ApiControllerHelper.GetRequestIdentity(this)?.Name ?? string.Empty;
            }

            if (selections.CurrentUser.IsNullOrWhiteSpace())
            {
                return Content(HttpStatusCode.BadRequest, OperationResult.Error(-1, lsInteractiveUserIdentityMustBeProvided));
            }

            // Only the first Files selection is used. Missing selections give an empty sequence
            // rather than null.
            var fileInclusions = selections.Selections.FirstOrDefault(rs => rs.SelectionType == RecoverySelectionType.Files)?.Inclusions ?? Enumerable.Empty<string>();
            // Takes just the first path whose extension is .edb, compared ignoring case. For
            // inclusions "a.txt", "x\Priv.EDB", "y\mail.edb" only "x\Priv.EDB" is kept.
            var paths = fileInclusions.Where(path => !path.IsNullOrWhiteSpace() && string.Compare(System.IO.Path.GetExtension(path), ".edb", true) == 0).Take(1).Select(path => Path.FromString(path)).ToList();

            if (paths.Count == 0)
            {
                return Content(HttpStatusCode.NotFound, OperationResult.Error(-1, lsSelectionNotFoundInTheCatalogue));
            }

            // Note: EGR works with a single backup at a time

            HttpStatusCode httpStatusCode;
            FileCatalogueTraverser fileCatalogueTraverser;
            WriterMetadataCollection vssWriterMetadata;

            string syncErrorMessage;

            // Loads the root catalogue traverser and VSS writer metadata for the catalogue. Any
            // status other than OK is returned directly with the helper's message.
            httpStatusCode = FileCatalogueHelper.GetRootCatalogueTraverser(selections.CatalogueId, out fileCatalogueTraverser, out vssWriterMetadata, out syncErrorMessage);

            if (httpStatusCode != HttpStatusCode.OK)
            {
                return Content(httpStatusCode, OperationResult.Error(-1, syncErrorMessage));
            }

            // A missing password becomes an empty string, so the prompter always has a value to
            // return.
            var passwordPrompter = new ConstantPasswordPrompter<CatalogueID>(selections.Password ?? string.Empty);

            var tempPath = Path.GetRandomTempFilePath();
            var saveFileAsprompter = new SimpleSaveFileAsPrompter(null, false, Path.FromString(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)), tempPath);

            // Access is opened on the catalogue of the loaded traverser with the prompters built
            // above. Each exit below either ends the access or hands its end to the launched
            // process.
            var accessFileObj = new AccessFileInBackup(fileCatalogueTraverser.FileCatalogue, saveFileAsprompter, passwordPrompter, true);

            // The returned context lists the mounted drives and maps each requested backup path to
            // the path where it can be reached.
            var context = accessFileObj.BeginBackupAccess(paths);

            var path = paths.First();
            Path accessedPath = null;
            // Three failure cases share one outcome, with accessedPath null: nothing was mounted,
            // the file has a mapped path that doesn't exist on disk, or the file has no mapped
            // path at all.
            if (!context.MountedDrives.Any())
            {
                syncErrorMessage = lsCouldNotAccessBackup;
            }
            else if (context.AccessedPaths.TryGetValue(path, out accessedPath))
            {
                if (!System.IO.File.Exists(accessedPath.LogicalPath))
                {
                    accessedPath = null;
                    syncErrorMessage = lsFileNotFoundInTheBackup.FormatWith(path);
                }
            }
            else
            {
                accessedPath = null;
                syncErrorMessage = lsFileNotFoundInTheBackup.FormatWith(path);
            }

            if (accessedPath != null)
            {
                LoggingHelper.LogDebug(this, $"Launching EGR for \"{accessedPath}\" (\"{paths.First()}\")");
                // Starts the restore tool on the accessed .edb file for the resolved user. A null
                // return means it did not start.
                var egrProc = ExchangeGranularRestoreWrapper.LaunchExchangeGranularRestore(accessedPath.LogicalPath, selections.CurrentUser);

                // If the launch fails, backup access is ended before the method returns.
                if (egrProc == null)
                {
                    accessFileObj.EndAccess(false);
                    return Content(HttpStatusCode.InternalServerError, OperationResult.Error(-1, lsLaunchingEGRFailed));
                }

                // Backup access stays open while the restore tool runs and ends only when that
                // process exits, so the .edb file remains reachable for it.
                accessFileObj.EndAccessWhenProcessExits(egrProc, false);
            }
            else
            {
                // Ends access before the 404, so a failed lookup doesn't leave the backup mounted.
                accessFileObj.EndAccess(false);

                LoggingHelper.LogDebug(this, $"EDB file \"{accessedPath}\" (\"{paths.First()}\") not found in mounted backup.");

                return Content(HttpStatusCode.NotFound, OperationResult.Error(-1, syncErrorMessage));
            }

            return Ok(OperationResult.Success);
        }

        /// <summary>
        /// Occurs when an activity was added
        /// </summary>
        public static event EventHandler<ActivitiesChangedEventArgs> ActivityAdded;
        /// <summary>
        /// Set by StartRecovery and kept after the run ends, so CancelRecovery, GetReports and
        /// CurrentOrLastActivity refer to the last recovery started.
        /// </summary>
        public static RestoreProgressController RestoreController { get; private set; } = null;
        public static Activity CurrentOrLastActivity => RestoreController?.Activities;

        /// <summary>
        /// Set in StartRecovery while RunRecovery holds recoveryLock and cleared in DoRecovery
        /// under the same lock. Together with the lock, it keeps a second recovery from starting
        /// while one runs.
        /// </summary>
        private static bool Running { get; set; } = false;
        static readonly object recoveryLock = new object();

        /// <summary>
        /// Raises the static event with this controller as sender, so subscribers receive every
        /// recovery's start and end regardless of which request began it.
        /// </summary>
        private void OnActivityAdded(ActivitiesChangedEventArgs args)
        {
            ActivityAdded?.Invoke(this, args);
        }

        [Route("api/v1/Recovery/cancel")]
        [ResponseType(typeof(OperationResult))]
        public IHttpActionResult CancelRecovery()
        {
            // Cancellation only sets a flag on the progress object and returns; it does not wait
            // for the restore to stop.
            EventLog.LogDebug("RecoveryController-CancelRecovery", "Start");

            // Without a controller or progress object there is nothing to cancel, and the request
            // gets a 403.
            if (RestoreController?.Progress == null)
            {
                return Content(HttpStatusCode.Forbidden, OperationResult.Error(-1, "No recovery running"));
            }

            RestoreController.Progress.Cancelled = true;

            EventLog.LogDebug("RecoveryController-CancelRecovery", "End");

            return Ok(OperationResult.Success);
        }

        /// <summary>
        /// Called while RunRecovery holds recoveryLock. RestoreController and Running are set
        /// before the task starts, so a request arriving during the run sees Running as true.
        /// </summary>
        private bool StartRecovery(RecoverySelections selections)
        {
            var restoreController = RecoveryHelper.SetUpRestore(selections, "RecoveryController");
            // A null controller from setup means nothing started. RunRecovery turns this into 410
            // Gone, and Running stays false.
            if (restoreController == null)
            {
                return false;
            }
            RestoreController = restoreController;
            Running = true;

            // The task is not awaited, so the HTTP call returns at once. DoRecovery catches and
            // logs its own exceptions.
            Task.Run(() => DoRecovery(selections));

            return true;
        }

        private void DoRecovery(RecoverySelections selections)
        {
            // The true flag marks the start notification, and the matching end notification below
            // passes false.
            var eventArgs = new ActivitiesChangedEventArgs(new[] { RestoreController.Activities }, true, RestoreController.Activities);
            OnActivityAdded(eventArgs);

            // backup location no longer found - assume vagabond backup 
            RestoreController.BackupLocationCheckFailed += (sender, args) => args.Response = Restore.Sources.ResponseType.Yes;
            // No user is present during a background restore, so password requests are answered
            // Yes and medium changes are ignored instead of waiting for input.
            RestoreController.PasswordRequest += (sender, args) => args.Response = Restore.Sources.ResponseType.Yes;
            RestoreController.ChangeOfMediumRequired += (sender, args) => args.Ignore = true;

            try
            {
                IMapperHelper mapperHelper = MapperHelper.Instance;

                BackupDestinations.BackupDestination destination;

                // An alternate source location in the selections takes precedence. Otherwise the
                // cached summary's destination is used, which may be null if the catalogue isn't
                // cached.
                if (selections.AlternateSourceLocation != null)
                {
                    destination = mapperHelper.Map<BackupDestinations.BackupDestination>(selections.AlternateSourceLocation);
                }
                else
                {
                    var selectedSummary = BackupSummaryCache.AllCataloguesCache.GetBackupSummary(selections.CatalogueId);
                    destination = selectedSummary?.BackupDestination as BackupDestinations.BackupDestination;

                    LoggingHelper.LogDebug(this, $"Alternative backup location for catalogue {selections.CatalogueId} : {destination?.UI_BackupLocation} '{destination?.UI_DescriptionLong}'");
                }

                RestoreController.AlternateSourceLocation = destination;

                // Runs the restore activities on this background thread until they finish or a
                // cancellation set by CancelRecovery takes effect.
                RestoreController.DoActivities(true);
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level and not rethrown, so the unmount and cleanup
                // below still run.
                EventLog.LogDebug("RecoveryController", string.Format("'RestoreController.DoActivities(true)' has thrown exception: {0}", ex.ToString()));
            }
            finally
            {
                // Unmount has its own try block, so an unmount failure can't skip the end
                // notification or clearing Running.
                try
                {
                    RestoreController.Unmount();
                }
                catch (Exception ex)
                {
                    EventLog.LogDebug("RecoveryController", string.Format("'RestoreController.Unmount()' has thrown exception: {0}", ex.ToString()));
                }
                finally
                {
                    // When the catalogue came from discovery, the discovery directory is prepared
                    // again after the run.
                    var selectedCatalogue = BackupDiscoveryHelper.Instance.DiscoveredBackupSummariesCache?.GetBackupSummary(selections.CatalogueId);
                    if (selectedCatalogue != null)
                    {
                        BackupDiscoveryHelper.Instance.PrepareDiscoveredCataloguesDirectory();
                    }

                    eventArgs = new ActivitiesChangedEventArgs(new[] { RestoreController.Activities }, false, RestoreController.Activities);
                    OnActivityAdded(eventArgs);

                    // Running is cleared under recoveryLock, the same lock RunRecovery holds when
                    // it checks Running and starts a recovery.
                    lock (recoveryLock)
                    {
                        Running = false;
                    }

                    // Allow some time for Agent bk report to be returned with End event while 'recovery' is still consistently flagged as running
                    Thread.Sleep(1000 * 10);

                    // After the ten-second wait, the reports are refreshed so the finished
                    // restore's report can appear in GetReports.
                    EventLog.LogDebug("RecoveryController", "Recover task done - sleep done - refreshing restore reports");

                    // now refresh restore reports as needed on GetReports call
                    RestoreReportsProxy.Instance.RefreshAndWaitUntilTimeout();
                }
            }
        }

        /// <summary>
        /// Maps each summary on its own and logs any that fail to convert, with its catalogue path
        /// and id. The remaining backups are returned newest BackupDate first.
        /// </summary>
        private List<BackupForRecovery> MapAndSortKnownBackups(IEnumerable<BackupSummary> backupSummaries)
        {
            var res = new List<BackupForRecovery>();

            foreach (var backupSummary in backupSummaries)
            {
                try
                {
                    res.Add(MapperHelper.Map<BackupForRecovery>(backupSummary));
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogError(this, $"Failed converting BackupSummary for catalogue '{backupSummary.CataloguePath}' ,catalogueId {backupSummary.CatalogueUId}.", ex, ErrorLevel.Warning, "", "DiscoverForDestination");
                }
            }

            return res.OrderByDescending(r => r.BackupDate).ToList();
        }
    }
}
