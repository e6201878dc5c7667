/*
 * Translates activity statuses, backup execution statuses, backup report statuses, restore
 * results, backup job display states and image result types into the two web API enums.
 * OperationStatus says where an operation is in its lifecycle, and OperationResultStatus says how
 * it ended. Each converter implements AutoMapper's ITypeConverter for both targets from one source
 * type, so one class serves both mappings. Every converter exposes a shared Instance built by a
 * static constructor and holds no other state, so sharing it carries nothing between conversions.
 * The two Convert methods of a converter are independent: a finished source usually gives
 * Completed from the first and its outcome from the second, while unfinished sources give None as
 * a result. Only the display-state converter delegates, through MapperHelper, to whatever mapping
 * is configured for the last run's status.
 */
using AutoMapper;

using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Images;
using WelmeVio.BA.Restore;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.BA.WebAPI.Helpers;
using WelmeVio.BA.Restore.Reporting;

namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
    /// <summary>
    /// Gives converters a per-type singleton without repeating the field and static constructor,
    /// with TConverter being the derived class itself so Instance is typed as the concrete
    /// converter. Static fields of a generic type exist once per closed type, so each TSource and
    /// TConverter pair gets its own _instance. The new() constraint lets the static constructor
    /// build it with no arguments, so a derived converter needs a public parameterless constructor.
    /// </summary>
    public abstract class StatusConverterBase<TSource, TConverter> :
        ITypeConverter<TSource, OperationStatus>,
        ITypeConverter<TSource, OperationResultStatus>
        where TConverter: class, new()
    {
        private static TConverter _instance;

        /// <summary>
        /// Runs once, before Instance is first read, and the runtime runs it only once even under
        /// concurrent first reads, so all callers see one object.
        /// </summary>
        static StatusConverterBase()
        {
            _instance = new TConverter();
        }

        public static TConverter Instance => _instance;
        /// <summary>
        /// Both directions are abstract because the base declares both ITypeConverter interfaces,
        /// so a derived converter must supply each of them.
        /// </summary>
        public abstract OperationStatus Convert(TSource source, OperationStatus destination, ResolutionContext context);
        public abstract OperationResultStatus Convert(TSource source, OperationResultStatus destination, ResolutionContext context);
    }

    /// <summary>
    /// Sets up its singleton by hand with its own static field and static constructor, in the same
    /// shape StatusConverterBase provides.
    /// </summary>
    public class ActivityStatusConverter :
        ITypeConverter<WelmeVio.Activities.ActivityStatus, OperationStatus>,
        ITypeConverter<WelmeVio.Activities.ActivityStatus, OperationResultStatus>
    {
        private static ActivityStatusConverter _instance;

        static ActivityStatusConverter()
        {
            _instance = new ActivityStatusConverter();
        }

        public static ActivityStatusConverter Instance => _instance;

        /// <summary>
        /// The incoming destination is never read, because every path, default included, overwrites
        /// it. Unknown and any value outside the listed cases both give None.
        /// </summary>
        public OperationStatus Convert(WelmeVio.Activities.ActivityStatus source, OperationStatus destination, ResolutionContext context)
        {
            switch (source)
            {
                case WelmeVio.Activities.ActivityStatus.Unknown:
                    destination = OperationStatus.None;
                    break;

                case WelmeVio.Activities.ActivityStatus.NotStarted:
                    destination = OperationStatus.Pending;
                    break;

                case WelmeVio.Activities.ActivityStatus.Executing:
                    destination = OperationStatus.Running;
                    break;

                // Cancelled keeps its own lifecycle state here, but the result mapping below has
                // no Cancelled case, so a cancelled activity reports a result of None.
                case WelmeVio.Activities.ActivityStatus.Cancelled:
                    destination = OperationStatus.Cancelled;
                    break;

                case WelmeVio.Activities.ActivityStatus.Skipped:
                    destination = OperationStatus.Skipped;
                    break;

                case WelmeVio.Activities.ActivityStatus.Warning:
                    destination = OperationStatus.Completed;
                    break;

                case WelmeVio.Activities.ActivityStatus.Success:
                    destination = OperationStatus.Completed;
                    break;

                // Warning, Success and Error all count as finished. Their
                // difference shows only in the result status.
                case WelmeVio.Activities.ActivityStatus.Error:
                    destination = OperationStatus.Completed;
                    break;

                default:
                    destination = OperationStatus.None;
                    break;
            }

            return destination;
        }

        /// <summary>
        /// Only the three finished outcomes get a result. NotStarted, Executing, Skipped, Cancelled
        /// and Unknown all fall to default and give None.
        /// </summary>
        public OperationResultStatus Convert(WelmeVio.Activities.ActivityStatus source, OperationResultStatus destination, ResolutionContext context)
        {
            switch (source)
            {
                case WelmeVio.Activities.ActivityStatus.Success:
                    destination = OperationResultStatus.Success;
                    break;

                case WelmeVio.Activities.ActivityStatus.Warning:
                    destination = OperationResultStatus.MinorWarnings;
                    break;

                // Error is the only activity status reported as Errors.
                case WelmeVio.Activities.ActivityStatus.Error:
                    destination = OperationResultStatus.Errors;
                    break;

                default:
                    destination = OperationResultStatus.None;
                    break;
            }

            return destination;
        }

    }

    public class BackupExecutionStatusConverter :
       ITypeConverter<BackupExecutionStatus, OperationStatus>,
       ITypeConverter<BackupExecutionStatus, OperationResultStatus>
    {
        private static BackupExecutionStatusConverter _instance;

        static BackupExecutionStatusConverter()
        {
            _instance = new BackupExecutionStatusConverter();
        }

        public static BackupExecutionStatusConverter Instance => _instance;

        /// <summary>
        /// A chain of independent if statements stands in for a switch. Each compares the same
        /// source to a different value, so at most one fires and their order carries no meaning.
        /// The None set first is the answer for any value not listed.
        /// </summary>
        public OperationStatus Convert(BackupExecutionStatus source, OperationStatus destination, ResolutionContext context)
        {
            destination = OperationStatus.None;

            // New gives None, the same answer as an unlisted value.
            if (source == BackupExecutionStatus.New)
                destination = OperationStatus.None;

            if (source == BackupExecutionStatus.Queued)
                destination = OperationStatus.Queued;

            if (source == BackupExecutionStatus.Pending)
                destination = OperationStatus.Pending;

            if (source == BackupExecutionStatus.Started)
                destination = OperationStatus.Running;

            // Died is a lifecycle state of its own here, while the activity mapping above has no
            // such case.
            if (source == BackupExecutionStatus.Died)
                destination = OperationStatus.Died;

            if (source == BackupExecutionStatus.Cancelled)
                destination = OperationStatus.Cancelled;

            if (source == BackupExecutionStatus.Completed)
                destination = OperationStatus.Completed;

            return destination;
        }

        /// <summary>
        /// Only terminal states get a result: Died and Cancelled both count as Errors, and
        /// Completed counts as Success. New, Queued, Pending and Started stay None. For example, a
        /// Cancelled execution gives Cancelled from the method above and Errors from this one.
        /// </summary>
        public OperationResultStatus Convert(BackupExecutionStatus source, OperationResultStatus destination, ResolutionContext context)
        {
            destination = OperationResultStatus.None;

            if (source == BackupExecutionStatus.Died)
                destination = OperationResultStatus.Errors;

            if (source == BackupExecutionStatus.Cancelled)
                destination = OperationResultStatus.Errors;

            if (source == BackupExecutionStatus.Completed)
                destination = OperationResultStatus.Success;


            return destination;
        }
    }
    public class BackupReportStatusConverter :
        ITypeConverter<BackupReportStatus, OperationStatus>,
        ITypeConverter<BackupReportStatus, OperationResultStatus>
    {
        private static BackupReportStatusConverter _instance;

        static BackupReportStatusConverter()
        {
            _instance = new BackupReportStatusConverter();
        }

        public static BackupReportStatusConverter Instance => _instance;

        /// <summary>
        /// Report statuses already carry the outcome, so four of them collapse to Completed here
        /// and are told apart only by the result mapping.
        /// </summary>
        public OperationStatus Convert(BackupReportStatus source, OperationStatus destination, ResolutionContext context)
        {
            switch (source)
            {

                case BackupReportStatus.None:
                // A report of Unknown status gives None, as a report of none.
                case BackupReportStatus.Unknown:
                    destination = OperationStatus.None;
                    break;

                // Cancelled and Skipped keep their own lifecycle states, but they have no case in
                // the result mapping below, so both give a result of None.
                case BackupReportStatus.Cancelled:
                    destination = OperationStatus.Cancelled;
                    break;

                case BackupReportStatus.Skipped:
                    destination = OperationStatus.Skipped;
                    break;

                case BackupReportStatus.Success:
                case BackupReportStatus.MinorWarnings:
                case BackupReportStatus.MajorWarnings:
                case BackupReportStatus.Errors:
                    destination = OperationStatus.Completed;
                    break;

                default:
                    destination = OperationStatus.None;
                    break;
            }

            return destination;

        }
        /// <summary>
        /// Each outcome maps to the member of the same name. None, Unknown, Cancelled, Skipped and
        /// any other value reach default and give None.
        /// </summary>
        public OperationResultStatus Convert(BackupReportStatus source, OperationResultStatus destination, ResolutionContext context)
        {
            destination = OperationResultStatus.None;

            switch (source)
            {
                case BackupReportStatus.Success:
                    destination = OperationResultStatus.Success;
                    break;
                case BackupReportStatus.MinorWarnings:
                    destination = OperationResultStatus.MinorWarnings;
                    break;
                case BackupReportStatus.MajorWarnings:
                    destination = OperationResultStatus.MajorWarnings;
                    break;
                case BackupReportStatus.Errors:
                    destination = OperationResultStatus.Errors;
                    break;
                default:
                    destination = OperationResultStatus.None;
                    break;
            }

            return destination;

        }

    }
    /// <summary>
    /// Converts a whole Result by reading its ResultType, so the source must not be null. For the
    /// five result types it lists, it agrees with ResultImagesTypeConverter except on Cancelled,
    /// whose result is Errors here and None there.
    /// </summary>
    public class RestoreReportStatusConverter :
        ITypeConverter<Result, OperationStatus>,
        ITypeConverter<Result, OperationResultStatus>
    {
        private static RestoreReportStatusConverter _instance;

        static RestoreReportStatusConverter()
        {
            _instance = new RestoreReportStatusConverter();
        }

        public static RestoreReportStatusConverter Instance => _instance;

        public OperationStatus Convert(Result source, OperationStatus destination, ResolutionContext context)
        {
            // Only five result types are listed, so any other, such as Queued or InProgress, gives
            // None rather than a queued or running state.
            switch (source.ResultType)
            {
                case ResultImagesType.Cancelled:
                    destination = OperationStatus.Cancelled;
                    break;

                case ResultImagesType.Error:
                    destination = OperationStatus.Completed;
                    break;

                case ResultImagesType.SuccessfulWithMajorWarnings:
                    destination = OperationStatus.Completed;
                    break;

                case ResultImagesType.SuccessfulWithMinorWarnings:
                    destination = OperationStatus.Completed;
                    break;

                case ResultImagesType.Successful:
                    destination = OperationStatus.Completed;
                    break;

                default:
                    destination = OperationStatus.None;
                    break;
            }

            return destination;
        }

        public OperationResultStatus Convert(Result source, OperationResultStatus destination, ResolutionContext context)
        {
            switch (source.ResultType)
            {
                // A cancelled restore counts as Errors, the same as a failed one, while its
                // lifecycle status above stays Cancelled.
                case ResultImagesType.Cancelled:
                    destination = OperationResultStatus.Errors;
                    break;

                case ResultImagesType.Error:
                    destination = OperationResultStatus.Errors;
                    break;

                case ResultImagesType.SuccessfulWithMajorWarnings:
                    destination = OperationResultStatus.MajorWarnings;
                    break;

                case ResultImagesType.SuccessfulWithMinorWarnings:
                    destination = OperationResultStatus.MinorWarnings;
                    break;

                case ResultImagesType.Successful:
                    destination = OperationResultStatus.Success;
                    break;

                default:
                    destination = OperationResultStatus.None;
                    break;
            }

            return destination;
        }

    }

    /// <summary>
    /// Its source is a state object rather than an enum, and two of its display statuses are
    /// resolved from the job's LastRunStatus instead of being mapped directly.
    /// </summary>
    public class BackupJobDisplayStateConverter :
       ITypeConverter<BackupJobDisplayState, OperationStatus>,
       ITypeConverter<BackupJobDisplayState, OperationResultStatus>
    {
        private static BackupJobDisplayStateConverter _instance;

        static BackupJobDisplayStateConverter()
        {
            _instance = new BackupJobDisplayStateConverter();
        }

        public static BackupJobDisplayStateConverter Instance => _instance;

        /// <summary>
        /// NotRunning and Completed defer to the last run's status through MapperHelper, so their answer
        /// depends on how LastRunStatus's type is mapped elsewhere. Any display status not listed
        /// stays None from the first assignment.
        /// </summary>
        public OperationStatus Convert(BackupJobDisplayState source, OperationStatus destination, ResolutionContext context)
        {
            destination = OperationStatus.None;

            switch (source.DisplayStatus)
            {
                case BackupJobDisplayStatus.Cancelled:
                    destination = OperationStatus.Cancelled;
                    break;

                case BackupJobDisplayStatus.NotRunning:
                case BackupJobDisplayStatus.Completed:
                    // Map is called on every NotRunning or Completed conversion with no try block,
                    // so any exception it throws propagates out of this converter.
                    destination = MapperHelper.Map<OperationStatus>(source.LastRunStatus);
                    break;

                case BackupJobDisplayStatus.Queued:
                    destination = OperationStatus.Queued;
                    break;

                case BackupJobDisplayStatus.Running:
                // Started counts as running here and as no result below, so the two
                // outputs agree on an unfinished job.
                case BackupJobDisplayStatus.Started:
                    destination = OperationStatus.Running;
                    break;
            }

            return destination;
        }

        /// <summary>
        /// Cancelled reads as Errors. NotRunning and Completed take the result of the last run.
        /// Anything still in flight, or any status not listed, gives None.
        /// </summary>
        public OperationResultStatus Convert(BackupJobDisplayState source, OperationResultStatus destination, ResolutionContext context)
        {
            destination = OperationResultStatus.None;

            switch (source.DisplayStatus)
            {
                // Cancelled reads as Errors here while its lifecycle state above is Cancelled,
                // which is how BackupExecutionStatusConverter also reports a cancelled execution.
                case BackupJobDisplayStatus.Cancelled:
                    destination = OperationResultStatus.Errors;
                    break;

                case BackupJobDisplayStatus.NotRunning:
                case BackupJobDisplayStatus.Completed:
                    destination = MapperHelper.Map<OperationResultStatus>(source.LastRunStatus);
                    break;

                // These three cases assign the same None the method starts with, so removing them
                // would leave the in-flight answers unchanged.
                case BackupJobDisplayStatus.Queued:
                case BackupJobDisplayStatus.Running:
                case BackupJobDisplayStatus.Started:
                    destination = OperationResultStatus.None;
                    break;
            }

            return destination;
        }
    }

    /// <summary>
    /// Derives from StatusConverterBase with itself as TConverter, so Instance comes from the base
    /// and returns a ResultImagesTypeConverter.
    /// </summary>
    public class ResultImagesTypeConverter : StatusConverterBase<ResultImagesType, ResultImagesTypeConverter>
    {
        /// <summary>
        /// The switch has no default, so a value outside the listed cases returns the incoming
        /// destination unchanged, whereas every other converter here overwrites it.
        /// </summary>
        public override OperationStatus Convert(
            ResultImagesType source, OperationStatus destination, 
            ResolutionContext context)
        {
            switch (source)
            {
                case ResultImagesType.Cancelled:
                    destination = OperationStatus.Cancelled;
                    break;

                // Message and SuccessfulWithAlerts count as finished along with the warning and
                // error types. The result mapping tells them apart, giving None and Success.
                case ResultImagesType.Message:
                case ResultImagesType.SuccessfulWithAlerts:
                case ResultImagesType.SuccessfulWithMinorWarnings:
                case ResultImagesType.SuccessfulWithMajorWarnings:
                case ResultImagesType.Error:
                    destination = OperationStatus.Completed;
                    break;

                case ResultImagesType.None:
                    destination = OperationStatus.None;
                    break;

                case ResultImagesType.Queued:
                    destination = OperationStatus.Queued;
                    break;

                case ResultImagesType.InProgress:
                    destination = OperationStatus.Running;
                    break;

                case ResultImagesType.Skipped:
                    destination = OperationStatus.Skipped;
                    break;

                case ResultImagesType.Successful:
                    destination = OperationStatus.Completed;
                    break;

                // Unknown is treated as a run that died, and the result mapping pairs it with
                // Errors. NotDefined, by contrast, gives None in both mappings.
                case ResultImagesType.Unknown:
                    destination = OperationStatus.Died;
                    break;

                case ResultImagesType.NotDefined:
                    destination = OperationStatus.None;
                    break;
            }
            return destination;
        }

        public override OperationResultStatus Convert(ResultImagesType source, 
            OperationResultStatus destination, 
            ResolutionContext context)
        {
            // Only outcomes of a finished run get a result: Error and Unknown give Errors,
            // Successful and SuccessfulWithAlerts give Success, and the two warning types keep
            // their level. Cancelled and Message give None, as do Skipped, Queued, InProgress,
            // None and NotDefined. As above, a value outside the listed cases returns the incoming
            // destination unchanged.
            switch (source)
            {
                case ResultImagesType.Message:
                case ResultImagesType.Cancelled:
                    destination = OperationResultStatus.None;
                    break;

                case ResultImagesType.Error:
                    destination = OperationResultStatus.Errors;
                    break;

                case ResultImagesType.Unknown:
                    destination = OperationResultStatus.Errors;
                    break;

                case ResultImagesType.None:
                    destination = OperationResultStatus.None;
                    break;

                case ResultImagesType.Successful:
                    destination = OperationResultStatus.Success;
                    break;

                case ResultImagesType.SuccessfulWithAlerts:
                    destination = OperationResultStatus.Success;
                    break;

                case ResultImagesType.SuccessfulWithMinorWarnings:
                    destination = OperationResultStatus.MinorWarnings;
                    break;

                case ResultImagesType.SuccessfulWithMajorWarnings:
                    destination = OperationResultStatus.MajorWarnings;
                    break;

                case ResultImagesType.Skipped:
                    destination = OperationResultStatus.None;
                    break;

                case ResultImagesType.Queued:
                    destination = OperationResultStatus.None;
                    break;

                case ResultImagesType.InProgress:
                    destination = OperationResultStatus.None;
                    break;

                case ResultImagesType.NotDefined:
                    destination = OperationResultStatus.None;
                    break;
            }
            return destination;
        }
    }
}
