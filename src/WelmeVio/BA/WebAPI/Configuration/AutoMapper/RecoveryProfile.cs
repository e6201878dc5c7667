/*
 * Registers two AutoMapper maps: one from restore report settings to the API's restore report
 * model, and one from a backup summary to a backup-for-recovery model. The constructor creates
 * both maps, and AutoMapper applies them later. The report map derives a formatted duration and
 * builds a report link only when a key exists. The backup map copies summary fields, reads
 * destination details from the inner destination and computes the recovery types. After mapping,
 * it looks up the newest restore report for the summary's execution key and works out the password
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BackupEncryption.Destination;
using WelmeVio.BA.CloudCity;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.BA.Restore.Reporting;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.FileCatalogue;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Text;



using static WelmeVio.Replicator.VssFactory;
using BackupDestination = WelmeVio.BA.BackupDestinations.BackupDestination;

namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
    public class RecoveryProfile : Profile
    {
        public RecoveryProfile()
        {
            CreateBackupSummaryBackupForRecoveryMap();
            CreateRestoreReportMap();
        }

        private void CreateRestoreReportMap()
        {
            // Status and ResultStatus both come from Result.ResultType. Duration is EndDateTime
            // minus StartDateTime, so an end before the start passes a negative span to the
            // formatter. ReportUri is an empty string for a null or whitespace key; otherwise it
            // is built with a UrlHelper taken from the resolution context.
            CreateMap<ReportSettings, RestoreReport>()
                .ForMember(dest => dest.EndTime, m => m.MapFrom(s => s.EndDateTime))
                 .ForMember(dest => dest.StartTime, m => m.MapFrom(s => s.StartDateTime))
                  .ForMember(dest => dest.BackupDate, m => m.MapFrom(s => s.BackupDateTime))
                   .ForMember(dest => dest.Status, m => m.MapFrom(s => s.Result.ResultType))
                   .ForMember(dest => dest.ResultStatus, m => m.MapFrom(s => s.Result.ResultType))
                   .ForMember(dest => dest.Duration, m => m.MapFrom(s => TimeSpanFormatter.FormatTimeSpanLong(s.EndDateTime - s.StartDateTime)))
                   .ForMember(dest => dest.ReportUri, m => m.ResolveUsing((src, dest, member, resolutionContext) =>
                       StringHelper.IsNullOrWhiteSpace(src.Key) ? "" : ActivityProfile.GetRestoreReportUrl(src.Key, resolutionContext.GetContextObject<System.Web.Http.Routing.UrlHelper>())
                   ));
        }

        private void CreateBackupSummaryBackupForRecoveryMap()
        {
            // IsCloudBackupDestination tests the outer BackupDestination, but description, type
            // and location test its InnerDestination. When the inner destination is not a
            // BackupDestination, those three resolve to null.
            CreateMap<BackupSummary, BackupForRecovery>()
                .ForMember(dest => dest.BackupDate, m => m.MapFrom(s => s.StartTime))
                .ForMember(dest => dest.CataloguePath, m => m.MapFrom(s => s.CataloguePath.LogicalPath))
                .ForMember(dest => dest.JobName, m => m.MapFrom(s => s.JobName))
                .ForMember(dest => dest.ComputerName, m => m.MapFrom(s => s.ComputerName))
                .ForMember(dest => dest.Label, m => m.MapFrom(s => s.Label))
                .ForMember(dest => dest.BackupEngineType, m => m.MapFrom(s => s.BackupEngineType))
                .ForMember(dest => dest.JobId, m => m.MapFrom(s => s.JobKey))
                .ForMember(dest => dest.IsCloudBackupDestination, m => m.ResolveUsing(s => s.BackupDestination is ICloudDestinationBase))
                .ForMember(dest => dest.BackupDestinationDescription, m => m.ResolveUsing(s => (s.BackupDestination.InnerDestination as BackupDestination)?.UI_Name))
                .ForMember(dest => dest.BackupDestinationType, m => m.ResolveUsing(s => (s.BackupDestination.InnerDestination as BackupDestination)?.DestinationType))
                .ForMember(dest => dest.BackupLocation, m => m.ResolveUsing(s => (s.BackupDestination.InnerDestination as BackupDestination)?.UI_BackupLocation))
                .ForMember(dest => dest.RecoveryTypes, m => m.ResolveUsing(GetRecoveryTypes))
                .AfterMap((source, dest, resolutionContext) =>
                {
                    // The variable named jobId holds the summary's ExecutionKey, and reports are
                    // matched on that key.
                    String jobId = source.ExecutionKey;

                    // Fetches all restore reports, keeps those with this execution key and takes
                    // the one that started last. For example, with reports started at 09:00 and
                    // 11:00, the 11:00 report is used.
                    ReportSettings lastReport = RestoreReportsProxy.Instance.FetchReports()
                                                                .Where(report => report.ExecutionKey == jobId)
                                                                .OrderByDescending(r => r.StartDateTime)
                                                                .FirstOrDefault();

                    if (lastReport != null)
                    {
                        dest.LastRestoredDate = lastReport.StartDateTime;
                        dest.LastRestoredStatus = MapperHelper.Instance.Map<OperationResultStatus>(lastReport.Result);
                    }
                    else
                    {
                        // With no matching report, LastRestoredDate keeps whatever value it
                        // already had and only the status is set to None.
                        dest.LastRestoredStatus = OperationResultStatus.None;
                    }

                    //Needed to resolve password required
                    dest.WhenPasswordRequired = source.WhenPasswordRequired;
                    // When no password step applies, the flag is false whatever the destination
                    // supports.
                    if (source.WhenPasswordRequired == PasswordRequiredStep.None)
                    {
                        dest.IsNonEmptyPasswordRequired = false;
                    }
                    else
                    {
                        // A destination that does not implement ISupportsBackupEncryption counts
                        // as not requiring a non-empty password.
                        ISupportsBackupEncryption destination = source.BackupDestination as ISupportsBackupEncryption;
                        dest.IsNonEmptyPasswordRequired = destination != null ? destination.IsNonEmptyEncryptionPasswordRequired : false;
                    }
                    dest.IsCatalogueEncrypted = source.IsCatalogueEncrypted;
                });
        }

        /// <summary>
        /// Each check is independent, so a summary can yield several types, and the list keeps the
        /// order of the checks below. An empty list means that no check matched.
        /// </summary>
        private List<RecoveryType> GetRecoveryTypes(BackupSummary summary)
        {
            List<RecoveryType> recoveryTypes = new List<RecoveryType>();


            //BMR
            if (summary.HasBareMetalBackup)
            {
                recoveryTypes.Add(RecoveryType.Bmr);
            }

            //Exchange - EGR
            if (summary.AllEDBFiles.Any())
            {
                recoveryTypes.Add(RecoveryType.Egr);
            }

            //Exchange - VSS
            if (summary.AllExchangeVssComponents.Any() || summary.VSSApplications.Any(x => x.WriterId == VssApplicationSupport.WriterGuids.Exchange))
            {
                recoveryTypes.Add(RecoveryType.ExchangeVss);
            }


            // Backed-up Hyper-V guests or a Hyper-V VSS writer enable three recovery types
            // together.
            if (summary.HyperVGuest.Any() || summary.VSSApplications.Any(x => x.WriterId == VssApplicationSupport.WriterGuids.HyperV))
            {
                recoveryTypes.Add(RecoveryType.HyperVGuestVss);
                recoveryTypes.Add(RecoveryType.HyperVGranular);
                recoveryTypes.Add(RecoveryType.Vmrr);
            }

            //Files and Folders
            if (summary.Volumes.Any())
            {
                recoveryTypes.Add(RecoveryType.FilesAndFolders);
            }


            //Other VSS
            if (summary.VSSApplications.Where(x => !x.IsSystemStateWriter)
                                       .Select(x => x.WriterId)
                                       .Except(MajorVssWriters).Any())
            {
                // Added when at least one writer that is not a system-state writer has an ID
                // outside MajorVssWriters. For example, writers for SQL plus one other ID yield
                // both OtherVss and SqlVss.
                recoveryTypes.Add(RecoveryType.OtherVss);
            }


            //SQL VSS
            if (summary.VSSApplications.Any(x => x.WriterId == VssApplicationSupport.WriterGuids.SQL))
            {
                recoveryTypes.Add(RecoveryType.SqlVss);
            }

            return recoveryTypes;
        }

        /// <summary>
        /// Holds the writer IDs with their own recovery types; GetRecoveryTypes excludes them when
        /// deciding on OtherVss.
        /// </summary>
        private static List<Guid> MajorVssWriters = new List<Guid>() { VssApplicationSupport.WriterGuids.HyperV, VssApplicationSupport.WriterGuids.Exchange, VssApplicationSupport.WriterGuids.SQL };

    }
}
