/*
 * Lists possible validation outcomes for a backup chunk, each with a fixed numeric value.
 */
using WelmeVio.BA.Core;
using WelmeVio.Functional;

namespace WelmeVio.CloudDirectories
{
	public enum BackupChunkValidationStatus
	{
		Skipped = 0,
		Success = 1,
		Failure = 2,
		Warning = 3,
		Cancelled = 4,
		TimeoutExpired = 5
	}
}
