/*
 * Reports skipped reparse points as information, not as a critical error. Its text is the
 * localized message, with the Win32 text for the error code added when a code is present.
 */
using System;
using WelmeVio.BA.BackupReporting;
using static WelmeVio.Replicator.TreeReplicator;
using WelmeVio.Globalization;

namespace WelmeVio.Restore.RestoreErrors
{
	[Serializable]
	public class SkipReparsePointError
		: FileReplicationRestoreError
	{
		[LocalizedSetting]
		static string lsMessage = "Reparse points were skipped.";

		static SkipReparsePointError()
		{
			LocalizedSettings.Load(typeof(SkipReparsePointError));
		}

		public SkipReparsePointError(int errorCode)
			: base(ErrorEventType.SkippingReparsePoint, errorCode)
		{
		}

		public override BackupConditionSeverity Severity
		{
			get
			{
				return BackupConditionSeverity.Information;
			}
		}

		public override string Message
		{
			get
			{
                // For a nonzero code, the result reads as the localized message, then " - ", then
                // the Win32 text for that code. A code of 0 gives the plain message.
                if (this.ErrorCode != 0)
                {
                    return string.Format(
                        "{0} - {1}",
                        lsMessage,
                        new System.ComponentModel.Win32Exception(this.ErrorCode).Message);
                }
                else
                {
                    return lsMessage;
                }
			}
		}
	}
}
