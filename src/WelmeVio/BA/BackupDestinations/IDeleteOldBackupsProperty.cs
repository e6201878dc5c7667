namespace WelmeVio.BA.BackupDestinations
{
	/// <summary>
	/// Read and write side together, for the control that edits the value.
	/// </summary>
	public interface IDeleteOldBackupsProperty : IDeleteOldBackupsGetProperty, IDeleteOldBackupsSetProperty
	{
		new bool DeleteOldBackups
		{
			get;
			set;
		}
	}
}
