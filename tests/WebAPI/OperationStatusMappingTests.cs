using WelmeVio.Activities;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.WebAPI.Configuration.AutoMapper;
using WelmeVio.BA.WebAPI.Models;
using Xunit;

namespace WelmeVio.Tests.WebAPI
{
	/// <summary>
	/// How the Web API shows the state and result of an activity and of a job's finished run: the
	/// converters OperationStatusProfile hands to the mapper.
	/// </summary>
	public class OperationStatusMappingTests
	{
		static OperationStatus State(ActivityStatus status) { return ActivityStatusConverter.Instance.Convert(status, OperationStatus.None, null); }
		static OperationResultStatus Result(ActivityStatus status) { return ActivityStatusConverter.Instance.Convert(status, OperationResultStatus.None, null); }
		static OperationStatus State(BackupReportStatus status) { return BackupReportStatusConverter.Instance.Convert(status, OperationStatus.None, null); }
		static OperationResultStatus Result(BackupReportStatus status) { return BackupReportStatusConverter.Instance.Convert(status, OperationResultStatus.None, null); }

		[Fact]
		public void ARunningActivityHasNoResultAndAFinishedOneItsOutcome()
		{
			Assert.Equal(OperationStatus.Running, State(ActivityStatus.Executing));
			Assert.Equal(OperationResultStatus.None, Result(ActivityStatus.Executing));
			Assert.Equal(OperationStatus.Pending, State(ActivityStatus.NotStarted));

			Assert.Equal(OperationStatus.Completed, State(ActivityStatus.Warning));
			Assert.Equal(OperationResultStatus.MinorWarnings, Result(ActivityStatus.Warning));
			Assert.Equal(OperationStatus.Completed, State(ActivityStatus.Error));
			Assert.Equal(OperationResultStatus.Errors, Result(ActivityStatus.Error));
		}

		[Fact]
		public void AFinishedRunShowsCompletedWithItsReportsOutcomeUnlessCancelled()
		{
			Assert.Equal(OperationStatus.Completed, State(BackupReportStatus.MajorWarnings));
			Assert.Equal(OperationResultStatus.MajorWarnings, Result(BackupReportStatus.MajorWarnings));
			Assert.Equal(OperationResultStatus.Errors, Result(BackupReportStatus.Errors));

			Assert.Equal(OperationStatus.Cancelled, State(BackupReportStatus.Cancelled));
			Assert.Equal(OperationResultStatus.None, Result(BackupReportStatus.Cancelled));
		}
	}
}
