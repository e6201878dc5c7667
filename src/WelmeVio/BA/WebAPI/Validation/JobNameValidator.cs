/*
 * Rejects a job posted as JSON whose name matches a job already in JobCache, unless it is the
 * cached job with that id and keeps its name.
 */
using System.Linq;

using Newtonsoft.Json.Linq;

using WelmeVio.Config;

using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.Poller;

namespace WelmeVio.BA.WebAPI.Validation
{
    public class JobNameValidator: ModelValidator
    {
        public override ValidationResult Validate(ValidationRequest validationRequest)
        {
            Models.BackupJob job = null;

            var jobJson = validationRequest.Model as JObject;
            if (jobJson != null) 
                job = jobJson.ToObject<Models.BackupJob>();

            if (job != null)
            {
                if (!string.IsNullOrWhiteSpace(job.Id))
                {
                    var cachedJob = JobCache.Instance.GetJobByKey(job.Id);
                    // Editing job "Daily" without renaming it passes here; a new job, or one
                    // renamed to "Daily" while another job has that name, fails below. Names
                    // compare with exact, case-sensitive string equality.
                    if ((cachedJob != null) && job.Name == cachedJob.Name)
                    {
                        return ValidationResult.Valid();
                    }
                }

                var jobWithSameName = JobCache.Instance.GetJobs().Any(j => job.Name == j.Name);
                if (jobWithSameName)
                {
                    return ValidationResult.Invalid("A job with the same name already exists.");
                }

            }

            return ValidationResult.Valid();
        }

    }
}
