/*
 * Maps status types from activity, backup execution, backup reporting, restore reporting, job
 * display and image code onto the Web API's OperationStatus and OperationResultStatus models. Each
 * source type is paired with both destinations through one shared converter instance, so that
 * converter serves as the type converter for both targets. Any change to how statuses are
 * translated therefore belongs in the converter, not here.
 */
using AutoMapper;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Images;
using WelmeVio.BA.Restore.Reporting;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Diagnostics;

namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
    public class OperationStatusProfile : Profile
    {
        public OperationStatusProfile()
        {
            // ConvertUsing hands the whole conversion to the converter, so no per-member rules
            // apply to these pairs.
            CreateMap<WelmeVio.Activities.ActivityStatus, Models.OperationStatus>().ConvertUsing(ActivityStatusConverter.Instance);
            CreateMap<WelmeVio.Activities.ActivityStatus, Models.OperationResultStatus>().ConvertUsing(ActivityStatusConverter.Instance);

            CreateMap<BackupExecutionStatus, Models.OperationStatus>().ConvertUsing(BackupExecutionStatusConverter.Instance);
            CreateMap<BackupExecutionStatus, Models.OperationResultStatus>().ConvertUsing(BackupExecutionStatusConverter.Instance);

            CreateMap<BackupReportStatus, Models.OperationStatus>().ConvertUsing(BackupReportStatusConverter.Instance);
            CreateMap<BackupReportStatus, Models.OperationResultStatus>().ConvertUsing(BackupReportStatusConverter.Instance);

            CreateMap<WelmeVio.BA.Restore.Reporting.Result, Models.OperationStatus>().ConvertUsing(RestoreReportStatusConverter.Instance);
            CreateMap<WelmeVio.BA.Restore.Reporting.Result, Models.OperationResultStatus>().ConvertUsing(RestoreReportStatusConverter.Instance);

            CreateMap<BackupJobDisplayState, Models.OperationStatus>().ConvertUsing(BackupJobDisplayStateConverter.Instance);
            CreateMap<BackupJobDisplayState, Models.OperationResultStatus>().ConvertUsing(BackupJobDisplayStateConverter.Instance);

            CreateMap<ResultImagesType, Models.OperationStatus>().ConvertUsing(ResultImagesTypeConverter.Instance);
            CreateMap<ResultImagesType, Models.OperationResultStatus>().ConvertUsing(ResultImagesTypeConverter.Instance);

            // This is the only map in the profile that copies members by name.
            CreateMap<WelmeVio.Diagnostics.ContactSupportProgress, Models.ContactSupportProgress>();
        }
    }
}
