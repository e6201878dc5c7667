/*
 * Prepares a medium with progress reporting: in full, by creating only an ID, or by completing
 * preparation for an existing ID. Each returns a bool result, and pause state is exposed.
 */
using WelmeVio.Activities;

namespace WelmeVio.BA.BackupDestinations
{
	public interface ICanReportPrepareMediumProgress
	{
		bool Prepare(GenericMedium medium, ProgressState progressState);
		bool QuickPrepare_CreateIDOnly(GenericMedium medium);
		bool CompletePrepareWithExistingID(GenericMedium medium, ProgressState progressState);

		bool IsPaused
		{
			get;
		}
	}
}
