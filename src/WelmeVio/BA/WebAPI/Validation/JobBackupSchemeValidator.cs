/*
 * Rejects a job posted as JSON when its destination uses a daily backup scheme and any listed
 * backup time does not parse as a TimeSpan.
 */
using System;
using System.Linq;

using Newtonsoft.Json.Linq;

using WelmeVio.Logging;
using WelmeVio.Config;
using WelmeVio.Globalization;

using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Models.BackupSchemes;

namespace WelmeVio.BA.WebAPI.Validation
{
    public class JobBackupSchemeValidator: ModelValidator
    {
        [LocalizedSetting]
        static string lsInvalidTime = "Invalid backup time.";

        public override ValidationResult Validate(ValidationRequest validationRequest)
        {
            BackupJob job = null;

            var jobJson = validationRequest.Model as JObject;
            if (jobJson != null) 
                job = jobJson.ToObject<BackupJob>();

            if (job != null)
            {
                var scheme = job.BackupDestination?.BackupScheme as DailyBackupScheme;
                if (scheme?.Schedule?.BackupTimes != null)
                {
                    // Every entry must parse, e.g. "23:30" passes and "abc" fails; an empty list
                    // passes, as do other scheme types and models that are not a JObject.
                    if (!scheme.Schedule.BackupTimes.All(t => TimeSpan.TryParse(t, out var x)))
                    {
                        return ValidationResult.Invalid(lsInvalidTime);
                    }
                }
            }

            return ValidationResult.Valid();
        }

    }
}
