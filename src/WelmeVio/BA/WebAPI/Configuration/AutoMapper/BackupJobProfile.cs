using System;
using System.Linq;
using AutoMapper;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.BA.WebAPI.Helpers;
using WelmeVio.Text;

namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
    public class BackupJobProfile : Profile
    {
        public BackupJobProfile()
        {
            // Domain to API model; the result is read by list views and edit forms, so status
            // fields are computed here rather than stored.
            this.CreateMap<WelmeVio.BA.BackupJobs.BackupJob, WelmeVio.BA.WebAPI.Models.BackupJob>()
                .ForMember(dest => dest.Id, mcfg => { mcfg.MapFrom(src => src.Key); mcfg.NullSubstitute(string.Empty); })
                .ForMember(dest => dest.Licensed, mcfg => { mcfg.ResolveUsing(src => src.IsLicensed(true)); })
                .ForMember(dest => dest.ParentId, mcfg => { mcfg.MapFrom(src => src.ParentJobKey); })
                .ForMember(dest => dest.DependentIds, mcfg => { mcfg.ResolveUsing((src, dest, contextItems, resolutionContext) => {
                        // A dependent job returns an empty array. Otherwise the dependents are the
                        // jobs in the BackupJobsContainer context object whose ParentJobKey equals
                        // this key: with jobs B and C pointing at "A", job "A" gets ["B","C"]. A
                        // missing container or job list yields an empty sequence.
                        if (src.IsDependent) { return new string[0]; }
                        var jobs = resolutionContext.GetContextObject<BackupJobsContainer>()?.Jobs?.Where(job => job.ParentJobKey == src.Key).Select(job => job.Key).ToArray();
                        return jobs ?? Enumerable.Empty<string>();
                    });
                })
                .ForMember(dest => dest.BackupEngineType, mcfg => { mcfg.MapFrom(src => src.BackupEngine.BackupEngineType); })
                .ForMember(dest => dest.BackupDestination, mcfg => { mcfg.ResolveUsing(src => {
                        // Map to the most derived destination type possible to expose all the goodie attributes.
                        var mapper = MapperHelper.Instance;
                        // The lookup uses the runtime type of the destination, not its declared
                        // type, so derived models carry their extra properties.
                        var dtoType = mapper.GetMappingDestinationType(src.Destination.GetType());
                        var dest = mapper.Map<Models.BackupDestination>(src.Destination, dtoType);
                        // Do not obfuscate value here.  The user could edit, save and re-activate the job... causing the destination to save incoming values and become obfuscated.  Obfuscate in AfterMap instead where it won't have an effect on the DTO in edit mode.
                        return dest;
                    });
                })
                .ForMember(dest => dest.BackupSelections, mcfg => { mcfg.MapFrom(src => src.Selections); })
                .AfterMap((baJob, backupJob, resolutionContext) =>
                {
                    // One display state built from the job key feeds both Status and ResultStatus,
                    // so the two always describe the same snapshot.
                    var bjDisplayState = new BackupJobDisplayState(baJob.Key);
                    backupJob.Status = MapperHelper.Map<Models.OperationStatus>(bjDisplayState);
                    backupJob.ResultStatus = MapperHelper.Map<Models.OperationResultStatus>(bjDisplayState);

                    // DateTime.MinValue marks a job that has never had a scheduled run, which is
                    // exposed as null instead of a year-one date.
                    if (bjDisplayState.ScheduledLastRun == DateTime.MinValue)
                    {
                        backupJob.LastRunStartDateTime = null;
                    }
                    else
                    {
                        backupJob.LastRunStartDateTime = bjDisplayState.ScheduledLastRun;
                    }
                    // Running, Pending and Queued all clear the duration, because the previous
                    // run's duration would not match the start time being shown.
                    if (backupJob.Status == Models.OperationStatus.Running || backupJob.Status == Models.OperationStatus.Pending || backupJob.Status == Models.OperationStatus.Queued)
                    {
                        // If job is running, we have a start time and it's infinitely located after the last job duration, so don't show it.
                        backupJob.LastRunDuration = string.Empty;
                    }
                    else
                    {
                        // A missing summary and a MinValue duration both fall back to MinValue, so
                        // both end up as an empty string below.
                        var lastRunDuration = bjDisplayState.LastSummary?.Duration ?? TimeSpan.MinValue;
                        if (lastRunDuration == TimeSpan.MinValue)
                        {
                            backupJob.LastRunDuration = string.Empty;
                        }
                        else
                        {
                            backupJob.LastRunDuration = WelmeVio.Text.TimeSpanFormatter.FormatTimeSpanLong(lastRunDuration);
                        }
                    }

                    // Applying NextBackup via method, so the null-able value of the GetNextBackupTimeForJobListView method will
                    // be automatically mapped to the string based NextBackup in the setter.
                    backupJob.SetNextBackupTime(baJob.GetNextBackupTimeForJobListView().ToNullableForJson());

                    // This changes the destination inside the finished model after every other
                    // value is set. It expects BackupDestination to have been mapped to a non-null
                    // value.
                    backupJob.BackupDestination.Obfuscate();
                });


            // API model to domain. ForMember resolvers run before the AfterMap below, and that
            // AfterMap depends on the engine, destination and selections collection they set up.
            this.CreateMap<WelmeVio.BA.WebAPI.Models.BackupJob, WelmeVio.BA.BackupJobs.BackupJob>()
                .ForMember(dest => dest.Key, mcfg => { mcfg.MapFrom(src => src.Id); })
                .ForMember(dest => dest.BackupEngine, mcfg => { mcfg.ResolveUsing(src => WelmeVio.BA.BackupEngines.BackupEngineFactory.Instance.CreateBackupEngine(src.BackupEngineType)); })
                .ForMember(dest => dest.Destination, mcfg => { mcfg.ResolveUsing(src => {
                        // Without a destination model the job gets a null Destination, and the
                        // AfterMap then skips the scheme steps.
                        if (src?.BackupDestination == null) { return null; }
                        var mapper = MapperHelper.Instance;
                        // The engine type travels in the context so the filter can limit which
                        // destination classes are allowed for this engine.
                        var context = new BackupDestinationConstructionContext() { BackupEngineType = src.BackupEngineType };
                        var mappingDestinationType = this.GetMappedBackupDestinationType(src.BackupDestination, context);
                        // If no destination class matches the engine and destination kind, the job
                        // is left without a destination.
                        if (mappingDestinationType == null) { return null; }
                        var tbDestination = mapper.Map<BackupDestination>(src.BackupDestination, mappingDestinationType, context);
                        return tbDestination;
                    });
                })
                .ForMember(dest => dest.ParentJobKey, mcfg => { mcfg.ResolveUsing((src, dest) => {
                        // Besides returning a value, this switches the target job to the backup
                        // job selections collection when a parent id is present. Selections copied
                        // in the AfterMap therefore land in that collection.
                        if (!src.ParentId.IsNullOrWhiteSpace())
                        {
                            dest.UseBackupJobSelectionsCollection();
                        }
                        // A null ParentId becomes an empty string; whitespace-only ids are kept as
                        // given but do not switch the collection.
                        return src.ParentId ?? string.Empty;
                    });
                })
                .AfterMap((jobDto, baJob, resolutionContext) =>
                {
                    // A destination with no scheme gets the first one from GetBackupSchemes. If
                    // that list is empty the scheme stays null and the next line does nothing.
                    if (baJob?.Destination != null && baJob.Destination.BackupScheme == null)
                    {
                        baJob.Destination.BackupScheme = baJob.Destination.GetBackupSchemes().FirstOrDefault();
                    }
                    // CreateDefaultSchedule is called on every inbound mapping, whether the scheme
                    // came from the request or was defaulted above.
                    baJob.Destination?.BackupScheme?.CreateDefaultSchedule();
                    // This runs after the selections collection type has been settled by the
                    // ParentJobKey resolver.
                    Controllers.BackupSelectionsController.SelectionsFromDto(jobDto.BackupSelections, baJob?.Selections);
                    // For Lazarus jobs the selections are cast to the Lazarus collection, and
                    // volume choices are then copied into the file selections.
                    if (baJob?.BackupEngine?.BackupEngineType == BackupEngineType.LazarusEngine && baJob.Selections != null)
                    {
                        ((WelmeVio.Lazarus.LazarusEngine.LazarusEngineSelectionsCollection)baJob.Selections).SynchVolumeSelectionsToFileSelections();
                    }
                });
        }

        private Type GetMappedBackupDestinationType(Models.BackupDestination sourceObject, BackupDestinationConstructionContext context)
        {
            var mappedType = MapperHelper.Instance.GetMappingDestinationType(sourceObject, this.ContextBasedBackupDestinationMappingsFilter, context);
            return mappedType;
        }

        /// <summary>
        /// Returns true only when the candidate destination class matches both the engine and the
        /// model's DestinationType. For example, a CloudCity job with Cloud_Azure accepts
        /// AzureBlobStorageDestination and rejects every other candidate. Any engine not listed
        /// below gets false for every candidate.
        /// </summary>
        private bool ContextBasedBackupDestinationMappingsFilter<T, C>(T sourceObject, Type mappingSourceType, Type mappingDestinationType, C context) where T : Models.BackupDestination where C : BackupDestinations.BackupDestinationConstructionContext
        {
            bool filterMatch = false;
            // Allow LocalDestination, AmazonS3Destination, AzureBlobStorageDestination, and WebDAVDestination.
            if (context.BackupEngineType == BackupEngineType.CloudCityEngine)
            {
                filterMatch = (
                    (mappingDestinationType == typeof(LocalDirectoryDestination) && sourceObject.DestinationType == BackupDestinations.DestinationType.LocalDirectory) ||
                    (mappingDestinationType == typeof(AmazonS3Destination) && sourceObject.DestinationType == BackupDestinations.DestinationType.Cloud_AWS) ||
                    (mappingDestinationType == typeof(AzureBlobStorageDestination) && sourceObject.DestinationType == BackupDestinations.DestinationType.Cloud_Azure) ||
                    (mappingDestinationType == typeof(WebDAVDestination) && sourceObject.DestinationType == BackupDestinations.DestinationType.Cloud_WebDAV));
            }
            else if (context.BackupEngineType == BackupEngineType.LazarusEngine)
            {
                // Since && binds tighter than ||, each pair is tested as a unit: LocalDirectory
                // goes to LocalDriveForLazarus and NAS goes to NASForLazarus.
                filterMatch = (
                    (sourceObject.DestinationType == DestinationType.LocalDirectory) && (mappingDestinationType == typeof(Lazarus.LazarusEngine.BackupDestinations.LocalDriveForLazarus))
                    ||
                    (sourceObject.DestinationType == DestinationType.NAS) && (mappingDestinationType == typeof(Lazarus.LazarusEngine.BackupDestinations.NASForLazarus))
                    );
            }
            else if (context.BackupEngineType == BackupEngineType.CryptoScannerEngine)
            {
                // CryptoScanner accepts just one pairing, a LocalDirectory source mapped to
                // CryptoSafeGuardDestination.
                filterMatch = (
                    (sourceObject.DestinationType == DestinationType.LocalDirectory) && (mappingDestinationType == typeof(WelmeVio.BA.BackupEngines.CryptoSafeGuard.CryptoSafeGuardDestination))
                    );
            }
            return filterMatch;
        }
    }
}
