/*
 * Converts four kinds of source objects (backup job executions, their summaries, generic
 * activities and destination analysers) into the single web API Activity model through AutoMapper
 * maps. Each map sets fields the source lacks to fixed values and derives ids, statuses and report
 * links. Report links come from a UrlHelper fetched from the mapping's resolution context. The
 * helpers at the end turn a missing helper or link into an empty string. The generic activity map
 * works in three stages: it may update its source's job key before mapping, maps the nested detail
 * through MapperHelper's registry, and afterwards overwrites progress fields and, for restores,
 * the report link.
 */
using System;
using System.Web.Http.Routing;
using AutoMapper;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Activities;
using WelmeVio.BA.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Text;
using Activity = WelmeVio.Activities.Activity;

namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
    public class ActivityProfile : Profile
    {
        public ActivityProfile()
        {
            // The Id is a name-based GUID built from the execution key, so the same key always
            // yields the same activity id across requests. The BackupLabel cast throws if
            // RuntimeInstance is not a BackupInstance. The ReportUri rule compares the
            // destination's Status, so every status ordered at or below Running gets an empty
            // link. That comparison reads whatever Status holds at the moment this member is
            // resolved.
            CreateMap<BackupJobExecution, Models.Activity>()
                .ForMember(dest => dest.Id, mcfg => mcfg.ResolveUsing(src => ActivityHelper.ToId(GuidUtility.Create(GuidUtility.UrlNamespace, src.Key))))
                .ForMember(dest => dest.ParentActivityId, mcfg => mcfg.UseValue(string.Empty))
                .ForMember(dest => dest.JobId, mcfg => mcfg.MapFrom(src => src.JobKey))
                .ForMember(dest => dest.Title, mcfg => mcfg.ResolveUsing(src => src.JobName))
                .ForMember(dest => dest.Status, mcfg => mcfg.ResolveUsing((src, dest, member, resolutionContext) => MapperHelper.Map<OperationStatus>(new BackupJobDisplayState(src.JobKey, src.Key))))
                .ForMember(dest => dest.ResultStatus, mcfg => mcfg.MapFrom(src => src.CurrentStatus))
                .ForMember(dest => dest.HasProgress, mcfg => mcfg.UseValue(false))
                .ForMember(dest => dest.HasMaxProgress, mcfg => mcfg.UseValue(false))
                .ForMember(dest => dest.MaxProgress, mcfg => mcfg.UseValue(0d))
                .ForMember(dest => dest.CurrentProgress, mcfg => mcfg.UseValue(0d))
                .ForMember(dest => dest.BackupSize, mcfg => mcfg.UseValue("0"))
                .ForMember(dest => dest.BackupLabel, mcfg => mcfg.ResolveUsing(src => ((BackupInstance) src.RuntimeInstance).BackupLabel))
                .ForMember(dest => dest.CreateDateTime, mcfg => mcfg.ResolveUsing(src => src.CreateDate))
                .ForMember(dest => dest.StartDateTime, mcfg => mcfg.ResolveUsing(src => src.CreateDate))
                .ForMember(dest => dest.EndDateTime, mcfg => mcfg.UseValue(DateTime.MinValue))
                .ForMember(dest => dest.ReportUri, mcfg => mcfg.ResolveUsing((src, dest, member, resolutionContext) => (dest.Status <= OperationStatus.Running) ? string.Empty : ActivityProfile.GetReportUrl(src.Key, resolutionContext.GetContextObject<UrlHelper>())))
                .ForMember(dest => dest.Detail, mcfg => mcfg.UseValue((ActivityDetail) null));
            
            // Unlike the execution map, Status comes straight from the summary, size and duration
            // are formatted as text, and a report link is always built. EndDateTime and
            // BackupLabel are not configured here, so they follow AutoMapper's same-name matching.
            CreateMap<BackupJobExecutionSummary, Models.Activity>()
                .ForMember(dest => dest.Id, mcfg => mcfg.ResolveUsing(
                               src => ActivityHelper.ToId(GuidUtility.Create(GuidUtility.UrlNamespace, src.Key))))
                .ForMember(dest => dest.ParentActivityId, mcfg => mcfg.UseValue(string.Empty))
                .ForMember(dest => dest.JobId, mcfg => mcfg.MapFrom(src => src.JobKey))
                .ForMember(dest => dest.Title, mcfg => mcfg.ResolveUsing(src => src.JobName))
                .ForMember(dest => dest.Status, mcfg => mcfg.ResolveUsing(src => src.Status))
                .ForMember(dest => dest.ResultStatus, mcfg => mcfg.MapFrom(src => src.Status))
                .ForMember(dest => dest.HasProgress, mcfg => mcfg.UseValue(false))
                .ForMember(dest => dest.HasMaxProgress, mcfg => mcfg.UseValue(false))
                .ForMember(dest => dest.MaxProgress, mcfg => mcfg.UseValue(0d))
                .ForMember(dest => dest.CurrentProgress, mcfg => mcfg.UseValue(0d))
                .ForMember(dest => dest.BackupSize, mcfg => mcfg.ResolveUsing(src => SimpleByteSizeFormatter.FormatSize(src.Bytes)))
                .ForMember(dest => dest.CreateDateTime, mcfg => mcfg.ResolveUsing(src => src.StartDateTime))
                .ForMember(dest => dest.ReportUri, mcfg => mcfg.ResolveUsing((src, dest, member, resolutionContext) => GetReportUrl(src.Key, resolutionContext.GetContextObject<UrlHelper>())))
                .ForMember(dest => dest.Detail, mcfg => mcfg.UseValue((ActivityDetail)null))
                .ForMember(dest => dest.Duration, mcfg => mcfg.ResolveUsing(src => TimeSpanFormatter.FormatTimeSpanLong(src.Duration)));
            
            // For generic activities, the report link is empty for any status whose numeric value
            // is below 4. Otherwise it points to the backup report. AfterMap may later replace it
            // with a restore report link.
            CreateMap<Activity, Models.Activity>()
                .BeforeMap((src, dest, resolutionContext) =>
                {
                    // Throws if Key is null. Leading whitespace is trimmed so it cannot hide the
                    // first character: a key of " 42x" becomes "42x", whose first character is a
                    // digit.
                    var srcKey = src.Key.TrimStart();
                    // The job key is refreshed only when it is blank and the key is non-blank and
                    // starts with a digit. Any other key leaves JobKey untouched.
                    if (string.IsNullOrWhiteSpace(src.JobKey) && !string.IsNullOrWhiteSpace(srcKey) && Char.IsDigit(srcKey[0]))
                    {
                        // This mutates the source object itself, and it runs before the member
                        // rules, so JobId below reads the updated JobKey.
                        src.TryUpdateJobKey();
                    }
                })
                .ForMember(dest => dest.Id, mcfg => mcfg.MapFrom(src => ActivityHelper.Id(src)))
                .ForMember(dest => dest.ParentActivityId, mcfg => mcfg.UseValue(string.Empty))
                .ForMember(dest => dest.JobId, mcfg => mcfg.MapFrom(src => src.JobKey))
                .ForMember(dest => dest.Title, mcfg => mcfg.MapFrom(src => src.Description))
                .ForMember(dest => dest.Status, mcfg => mcfg.MapFrom(src => src.Status))
                .ForMember(dest => dest.ResultStatus, mcfg => mcfg.MapFrom(src => src.Status))
                .ForMember(dest => dest.CancelEnabled, mcfg => mcfg.ResolveUsing(src =>
                                                                                 {
                                                                                     // Starts false, so a null activity, a null detail,
                                                                                     // or a detail implementing neither interface
                                                                                     // disables cancel.
                                                                                     var result = false;
                                                                                     // A detail exposing CancelButtonEnabled takes
                                                                                     // priority. The ISetCancelProperty route is tried
                                                                                     // only when this cast fails.
                                                                                     var isc = src?.Detail as IGetCancelButtonEnabledProperty;
                                                                                     if (isc != null)
                                                                                     {
                                                                                         result = isc?.CancelButtonEnabled ?? false;
                                                                                     }
                                                                                     else
                                                                                     {
                                                                                         result = (src?.Detail as ISetCancelProperty)?.CancelEnabled ?? false;
                                                                                     }
                                                                                     return result;
                                                                                 }))
                .ForMember(dest => dest.BackupSize, mcfg => mcfg.UseValue("0"))
                .ForMember(dest => dest.BackupLabel, mcfg => mcfg.UseValue(""))
                .ForMember(dest => dest.ReportUri, mcfg => mcfg.ResolveUsing((src, dest, member, resolutionContext) => (int) src.Status < 4 ? string.Empty : ActivityProfile.GetReportUrl(src.Key, resolutionContext.GetContextObject<UrlHelper>())))
                .ForMember(dest => dest.Detail, mcfg => mcfg.ResolveUsing(src =>
                                                                          {
                                                                              // No detail means no mapped detail. Without this
                                                                              // check, GetType below would throw.
                                                                              if (src?.Detail == null)
                                                                              {
                                                                                  return null;
                                                                              }
                                                                              // The runtime type is used, not the declared one, so
                                                                              // a derived detail class finds the destination
                                                                              // registered for that exact class.
                                                                              var detailType = src.Detail.GetType();
                                                                              // Detail types with no registered destination map to
                                                                              // null instead of making the whole activity mapping
                                                                              // fail.
                                                                              var destinationType = MapperHelper.Instance.GetMappingDestinationType(detailType);
                                                                              if (destinationType == null)
                                                                              {
                                                                                  return null;
                                                                              }
                                                                              return MapperHelper.Instance.Mapper.Map(src.Detail, detailType, destinationType);
                                                                          }))
                .AfterMap((src, dest, resolutionContext) =>
                {
                    // AfterMap runs after every member rule, so these assignments override
                    // anything convention mapping put into the progress fields.
                    if (src is ActivityProgressive)
                    {
                        var progressActivity = (ActivityProgressive)src;
                        dest.HasProgress = true;
                        // HasMaxProgress is the negation of IsMaxProgressUnknown. A progressive
                        // activity with an unknown maximum still reports HasProgress true.
                        dest.HasMaxProgress = !progressActivity.IsMaxProgressUnknown;
                        dest.ProgressType = progressActivity.ProgressType;
                        dest.CurrentProgress = progressActivity.CurrentProgress;
                        dest.MaxProgress = progressActivity.MaxProgress;
                    }
                    else
                    {
                        // For non-progressive activities only the two flags are reset.
                        // ProgressType, CurrentProgress and MaxProgress keep whatever the earlier
                        // mapping gave them.
                        dest.HasProgress = false;
                        dest.HasMaxProgress = false;
                    }
                    // This checks the already-mapped destination detail, not the source. A restore
                    // with a non-blank key replaces the backup report link with a restore report
                    // link, even one set from the status rule above.
                    if (dest.Detail is RecoverActivityDetails recoverDetail && !string.IsNullOrWhiteSpace(recoverDetail.Key))
                    {
                        dest.ReportUri = ActivityProfile.GetRestoreReportUrl(recoverDetail.Key, resolutionContext.GetContextObject<UrlHelper>());
                    }
                });
            
            // Status is Died when analysis completed without a report, Completed when it completed
            // with one, and Running otherwise. ResultStatus follows the same three cases: Errors,
            // the report section's own status mapped through MapperHelper, or None. The Report
            // cast throws if the report is not a BackupReportSection. The check report link is
            // only produced once analysis is completed.
            CreateMap<DestinationAnalyser, Models.Activity>()
                .ForMember(dest => dest.Id, mcfg => mcfg.ResolveUsing(src => ActivityHelper.ToId(src.Key)))
                .ForMember(dest => dest.ParentActivityId, mcfg => mcfg.UseValue(string.Empty))
                .ForMember(dest => dest.JobId, mcfg => mcfg.MapFrom(src => src.Key))
                .ForMember(dest => dest.Title, mcfg => mcfg.UseValue("Destination"))
                .ForMember(dest => dest.Status, mcfg => mcfg.ResolveUsing(src => src.Completed && src.Report == null ? OperationStatus.Died : src.Completed && src.Report != null ? OperationStatus.Completed : OperationStatus.Running))
                .ForMember(dest => dest.ResultStatus, mcfg => mcfg.ResolveUsing(src => src.Completed && src.Report == null ? OperationResultStatus.Errors : src.Completed && src.Report != null ? MapperHelper.Instance.Map<OperationResultStatus>(((BackupReportSection) src.Report).Status) : OperationResultStatus.None))
                .ForMember(dest => dest.CancelEnabled, mcfg => mcfg.UseValue(false))
                .ForMember(dest => dest.HasProgress, mcfg => mcfg.ResolveUsing(src => src.Progress != null))
                .ForMember(dest => dest.HasMaxProgress, mcfg => mcfg.ResolveUsing(src => src.Progress?.MaxProgress))
                .ForMember(dest => dest.CurrentProgress, mcfg => mcfg.ResolveUsing(src => src.Progress?.Progress))
                .ForMember(dest => dest.CreateDateTime, mcfg => mcfg.ResolveUsing(src => src.Started))
                .ForMember(dest => dest.EndDateTime, mcfg => mcfg.Ignore())
                .ForMember(dest => dest.ProgressType, mcfg => mcfg.UseValue(ProgressType.Percent))
                .ForMember(dest => dest.Detail, mcfg => mcfg.Ignore())
                .ForMember(dest => dest.ReportUri, mcfg => mcfg.ResolveUsing((src, dest, member, resolutionContext) => src.Completed ? ActivityProfile.GetDestinationCheckReportUrl(src.Key, resolutionContext.GetContextObject<UrlHelper>()) : ""));
        }



        /// <summary>
        /// Builds an absolute link from the "BackupReportByKeyRoute" named route with the key as
        /// reportKey. A null helper or a null link yields an empty string, which lets mappings run
        /// without a request context.
        /// </summary>
        public static string GetReportUrl(string key, UrlHelper urlHelper)
        {
            return urlHelper?.Link("BackupReportByKeyRoute", new { reportKey = key }) ?? string.Empty;
        }

        /// <summary>
        /// Same as GetReportUrl but for the restore report route. It is used only when a mapped
        /// detail is a RecoverActivityDetails.
        /// </summary>
        public static string GetRestoreReportUrl(string key, UrlHelper urlHelper)
        {
            return urlHelper?.Link("RestoreReportByKeyRoute", new { reportKey = key }) ?? string.Empty;
        }

        /// <summary>
        /// Private because only the destination analyser map uses it. It has the same empty-string
        /// fallback as the other two helpers.
        /// </summary>
        private static string GetDestinationCheckReportUrl(string key, UrlHelper urlHelper)
        {
            return urlHelper?.Link("DestinationCheckreportByKeyRoute", new { reportKey = key }) ?? string.Empty;
        }
    }

}
