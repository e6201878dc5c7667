/*
 * Checks that a job posted as JSON has a usable destination path. The model is deserialized,
 * mapped to the domain BackupJob through the shared mapper, and the path read from its destination
 * after unwrapping one layer of DecoratedDestination. A model that is not a JObject passes.
 */
using System;
using System.Collections.Generic;

using WelmeVio.Config;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Validation.Validators;

using Newtonsoft.Json.Linq;

using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupDestinations;

namespace WelmeVio.BA.WebAPI.Validation
{
    public class JobDestinationValidator : ModelValidator
    {
        [LocalizedSetting]
        static string lsSelectDestination;

        /// <summary>
        /// The English default is assigned before LocalizedSettings.Load is called for this type.
        /// </summary>
        static JobDestinationValidator()
        {
            lsSelectDestination = "Please specify a backup destination.";

            LocalizedSettings.Load(typeof(JobDestinationValidator));
        }

        public override ValidationResult Validate(ValidationRequest request)
        {
            Models.BackupJob tempJob = null;

            var jobJson = request.Model as JObject;
            if (jobJson != null)
                tempJob = jobJson.ToObject<Models.BackupJob>();

            var job = MapperHelper.Instance.Mapper.Map<Models.BackupJob, WelmeVio.BA.BackupJobs.BackupJob>(tempJob);
            if (job != null)
            {
                IBackupDestinationForFileCatalogues backupDestination = job.Destination is DecoratedDestination ? job.Destination.InnerDestination : job.Destination;
                // A destination that does not expose a path gives a null path and is rejected like
                // an empty one.
                IBackupDestinationWithDestinationPath backupDestinationWithPath = backupDestination as IBackupDestinationWithDestinationPath;
                var destinationPath = backupDestinationWithPath?.DestinationPath;
                if (string.IsNullOrWhiteSpace(destinationPath))
                {
                    return ValidationResult.Invalid(lsSelectDestination);
                }
                else
                {
                    // Only UNC paths such as \\server\share go through NetworkPathValidator; a
                    // local path like D:\Backups passes once it is not blank.
                    if (destinationPath.StartsWith(@"\\"))
                    {
                        NetworkPathValidator validator = new NetworkPathValidator();
                        List<string> validatorResponses = new List<string>();
                        if (!validator.Validate(destinationPath, string.Empty, validatorResponses))
                        {
                            return ValidationResult.Invalid(lsSelectDestination);
                        }
                    }
                }
            }

            return ValidationResult.Valid();
        }
    }
}
