/*
 * Passes a backup file specification to handlers of a cancellable backup event. A handler sets
 * Cancel, inherited from CancelEventArgs, and the second constructor lets the caller preset it.
 */
using System;
using System.ComponentModel;

namespace WelmeVio.DB.MSSql
{
	/// <summary>
	/// Event args for the CancelBackup event.
	/// </summary>
	[Serializable]
	public class CancelBackupEventArgs : CancelEventArgs
	{
		BackupFileSpecification backupSpec;
		public BackupFileSpecification BackupSpec {get{return this.backupSpec;}}

		public CancelBackupEventArgs(BackupFileSpecification backupSpec)
		{
			this.backupSpec = backupSpec;
		}
		public CancelBackupEventArgs(BackupFileSpecification backupSpec, bool cancel) : base(cancel)
		{
			this.backupSpec = backupSpec;
		}
	}
}
