/*
 * Pairs a backup presence check code with an error message, storing a null message as an empty
 * string so ErrorMessage starts non-null.
 */
namespace WelmeVio.FileCatalogue
{
	public class BackupPresenceCheckResult
	{
		public BackupPresenceCheckResult(BackupPresenceCheckCode code, string message = null)
		{
			this.Code = code;
			this.ErrorMessage = message ?? string.Empty;
		}

		public static BackupPresenceCheckResult WithCode(BackupPresenceCheckCode code)
		{
			return new BackupPresenceCheckResult(code);
		}

		public BackupPresenceCheckCode Code { get; }
		public string ErrorMessage { get; set; }
	}
}
