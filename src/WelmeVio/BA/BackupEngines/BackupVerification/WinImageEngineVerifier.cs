/*
 * Checks backed-up files by reading each one through the backup-stream copy routine with "nil" as
 * the destination and reports how many bytes were read. A read failure records the file as a
 * failed item and logs the error. EndVerification marks the result as tested by reading alone.
 */
using System;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Replicator.BackupStreams;
using WelmeVio.Traverser;

namespace WelmeVio.BA.BackupEngines.BackupVerification
{
	public class WinImageEngineVerifier : FileIntegrityVerifier
	{
		protected override bool VerifyFileIntegrity(WelmeVio.Traverser.Path filePath, bool readMainDataStreamOnly, out ulong verifiedBytes)
		{
            verifiedBytes = 0;
            bool success = false;

			try
			{
                WelmeVio.Replicator.CopyFileResult result;
                // Reads either only the main data stream or the whole file through the full copy
                // routine, depending on the caller's flag.
                if (readMainDataStreamOnly)
                {
                    result = BackupStream.CopyMainDataStream(filePath.FullPath, "nil", null, false, null, true);
                }
                else
                {
                    result = BackupStream.CopyFile(filePath.FullPath, "nil", false, null, false, null, true);
                }
                // On an exception this assignment is skipped, so verifiedBytes stays at its
                // initial 0.
                verifiedBytes = result.CopiedBytes;
                success = true;
			}
			catch (Exception ex)
			{
				success = false;
				// Records the parent path and file name under the read-failure condition.
				_verificationResult.AddFailedItem(filePath.Parent.NormalPath, filePath.FileName.ToString(), BackupConditionEnum.BIV_FAILED_TO_READ_BACKUP, true);
                LoggingHelper.LogError(ex, string.Format("Error verifying integrity of '{0}'.", filePath.NormalPath));
			}

            return success;
		}

        protected override void EndVerification()
        {
            _verificationResult.TestedByReadingOnly = true;
        }
	}
}
