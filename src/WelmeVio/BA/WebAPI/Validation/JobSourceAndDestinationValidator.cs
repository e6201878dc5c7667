/*
 * Keeps a job's backup destination out of its own selections. The posted JSON is mapped to the
 * domain BackupJob, the destination path read as in JobDestinationValidator, and
 * ExcludeDestinationFromSelections applied; if it removed anything the result is invalid and
 * carries a model rebuilt from the job.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Config;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using Newtonsoft.Json.Linq;

namespace WelmeVio.BA.WebAPI.Validation
{
    public class JobSourceAndDestinationValidator : ModelValidator
    {
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string lsDestinationRemovedFromSelections;

        static JobSourceAndDestinationValidator()
        {
            lsDestinationRemovedFromSelections = "The following backup selections were removed: {0}";

            LocalizedSettings.Load(typeof(JobSourceAndDestinationValidator));
        }

        public override ValidationResult Validate(ValidationRequest request)
        {
            Models.BackupJob tempJob = null;

            var jobJson = request.Model as JObject;
            if (jobJson != null)
                tempJob = jobJson.ToObject<Models.BackupJob>();

            var job = MapperHelper.Instance.Mapper.Map<Models.BackupJob, BackupJobs.BackupJob>(tempJob);
            if (job != null)
            {
                IBackupDestinationForFileCatalogues backupDestination = job.Destination is DecoratedDestination ? job.Destination.InnerDestination : job.Destination;
                string destinationPath = (backupDestination as IBackupDestinationWithDestinationPath)?.DestinationPath;
                if (string.IsNullOrWhiteSpace(destinationPath))
                {
                    // A blank path is not reported here; JobDestinationValidator is the one that
                    // rejects it.
                    return ValidationResult.Valid();
                }
                if (job.Selections.ExcludeDestinationFromSelections(destinationPath, out string excludedDestinations))
                {
                    // excludedDestinations, as returned by ExcludeDestinationFromSelections, fills
                    // the {0} of the message.
                    var errorMessage = string.Format(lsDestinationRemovedFromSelections, excludedDestinations);
                    // Mapping the domain job back after the exclusion gives the model with its
                    // current selections; the result also names BackupSelections as the affected
                    // property.
                    var jobWithUpdatedSelections = MapperHelper.Instance.Mapper.Map<BackupJobs.BackupJob, Models.BackupJob>(job);
                    return ValidationResult.Invalid(errorMessage, false, jobWithUpdatedSelections, nameof(Models.BackupJob.BackupSelections));
                }
            }

            return ValidationResult.Valid();
        }
    }
}
