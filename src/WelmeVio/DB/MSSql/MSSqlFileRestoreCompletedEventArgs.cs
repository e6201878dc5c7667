using System;

namespace WelmeVio.DB.MSSql
{
	[Serializable]
	public class MSSqlFileRestoreCompletedEventArgs : MSSqlFileRestoreEventArgs
	{
		/// <summary>
		/// Whether the file was restored.
		/// </summary>
		public readonly bool Restored;
		/// <summary>
		/// Whether the file was not restored because the file has passed its expiration date.
		/// </summary>
		public readonly bool Skipped;

		/// <summary>
		/// Restored and Skipped are set independently; Skipped marks a file passed over because it
		/// has expired.
		/// </summary>
		public MSSqlFileRestoreCompletedEventArgs(BackupFileSpecification details, bool restored, bool skipped) : base(details)
		{
			this.Restored = restored;
			this.Skipped = skipped;
		}
	}
}
