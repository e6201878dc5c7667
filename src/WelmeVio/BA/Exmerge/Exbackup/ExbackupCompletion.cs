using System;
using System.Collections.Generic;

namespace WelmeVio.BA.Exmerge.Exbackup
{
	/// <summary>
	/// How one exbackup run ended: the log it wrote, the completion code it gave each mailbox
	/// (keyed by the mailbox's legacy DN) and its exit code.
	/// </summary>
	[Serializable]
	public class ExbackupCompletion
	{
		private readonly string originalLogContent;
		private readonly Dictionary<string, string> completionCodes;
		private readonly int exitCode;

		public ExbackupCompletion(string originalLogContent, IDictionary<string, string> completionCodes, int exitCode)
		{
			this.originalLogContent = originalLogContent;
			this.completionCodes = completionCodes == null
				? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
				: new Dictionary<string, string>(completionCodes, StringComparer.OrdinalIgnoreCase);
			this.exitCode = exitCode;
		}

		public string OriginalLogContent
		{
			get { return this.originalLogContent; }
		}

		public int ExitCode
		{
			get { return this.exitCode; }
		}

		/// <summary>
		/// The completion code of the mailbox, or null when the run gave it none.
		/// </summary>
		public string this[string mailboxLegacyDN]
		{
			get
			{
				string code;
				if (mailboxLegacyDN != null && this.completionCodes.TryGetValue(mailboxLegacyDN, out code))
					return code;
				return null;
			}
		}
	}
}
