/*
 * Rejects a job posted as JSON when, after mapping to the domain BackupJob through the shared
 * mapper, its selections have no active entries.
 */
using Newtonsoft.Json.Linq;

using WelmeVio.Config;
using WelmeVio.Traverser;
using WelmeVio.Globalization;

using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.BackupJobs;

namespace WelmeVio.BA.WebAPI.Validation
{
    public class JobSelectionsValidator: ModelValidator
    {
        [LocalizedSetting]
        static string lsSelectionsCannotBeEmpty;

        /// <summary>
        /// Sets the English default before LocalizedSettings.Load runs for this type.
        /// </summary>
        static JobSelectionsValidator()
        {
            lsSelectionsCannotBeEmpty = "Please select what you would like to back up.";

            LocalizedSettings.Load(typeof(JobSelectionsValidator));
        }

        public override ValidationResult Validate(ValidationRequest request)
        {
            Models.BackupJob tempJob = null;

            var jobJson = request.Model as JObject;
            if (jobJson != null)
                tempJob = jobJson.ToObject<Models.BackupJob>();

            // Only a mapped job is checked; when there is none the request is valid.
            var job = MapperHelper.Instance.Mapper.Map<Models.BackupJob, BackupJobs.BackupJob>(tempJob);
            if (job != null)
            {
                if (!job.Selections.HasActiveSelections())
                    return ValidationResult.Invalid(lsSelectionsCannotBeEmpty);
            }

            return ValidationResult.Valid();
        }


    }
}
