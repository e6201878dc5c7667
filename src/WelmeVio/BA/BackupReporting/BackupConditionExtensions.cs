/*
 * Maps a backup condition severity onto two display enums: the activity status and the result
 * image type. Critical and UltraCritical both become the failure-level value in each mapping. The
 * two warning levels share Warning as an activity status but keep separate images. A value outside
 * the listed cases is logged and becomes Success for the activity status, but becomes Unknown,
 * without logging, for the image.
 */
using WelmeVio.BA.Images;
using WelmeVio.Activities;
using WelmeVio.Globalization;
using Ninject;

namespace WelmeVio.BA.BackupReporting
{
	public static class BackupConditionExtensions
	{
		public static ActivityStatus ToActivityStatus(this BackupConditionSeverity severity)
		{
			switch (severity)
			{
				case BackupConditionSeverity.Critical:
				case BackupConditionSeverity.UltraCritical:
					return ActivityStatus.Error;

				case BackupConditionSeverity.MajorWarning:
					return ActivityStatus.Warning;

				case BackupConditionSeverity.MinorWarning:
					return ActivityStatus.Warning;

				case BackupConditionSeverity.Information:
					return ActivityStatus.Success;

				// An unrecognised severity is reported only as a log warning and then treated as
				// Success, so it never shows as an error or warning in the activity.
				default:
					WelmeVio.Logging.EventLog.LogError(WelmeVio.Logging.ErrorLevel.Warning, "ToActivityStatus",
							string.Empty, string.Format("Unexpected {0}={1} ",
							nameof(BackupConditionSeverity), severity) +
							string.Format("so returning {0}", nameof(ActivityStatus.Success)));
					return ActivityStatus.Success;
			}
		}

		public static ResultImagesType ToResultImagesType(this BackupConditionSeverity severity)
		{
			switch (severity)
			{
				case BackupConditionSeverity.Information:
					return ResultImagesType.Information;
				case BackupConditionSeverity.MinorWarning:
					return ResultImagesType.MinorWarning;
				case BackupConditionSeverity.MajorWarning:
					return ResultImagesType.MajorWarning;
				case BackupConditionSeverity.Critical:
				case BackupConditionSeverity.UltraCritical:
					return ResultImagesType.Failure;
				// Unlike ToActivityStatus, this fallback writes no log entry.
				default:
					return ResultImagesType.Unknown;
			}
		}
	}
}
