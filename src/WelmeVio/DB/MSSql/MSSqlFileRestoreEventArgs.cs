using System;

namespace WelmeVio.DB.MSSql
{
	/// <summary>
	/// Raised when a single backup file starts restoring.
	/// </summary>
	[Serializable]
	public class MSSqlFileRestoreEventArgs : EventArgs
	{
		/// <summary>
		/// Name, Path, Size and Type of the file being worked on.
		/// </summary>
		public readonly BackupFileSpecification Details;

		public MSSqlFileRestoreEventArgs(BackupFileSpecification details)
		{
			this.Details = details;
		}
	}
}
