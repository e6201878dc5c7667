namespace WelmeVio.BA.BackupDestinations
{
	/// <summary>
	/// Read and write side together, for the control that edits the value.
	/// </summary>
	public interface IDeleteOldBackupsProperty
	{
		bool DeleteOldBackups
		{
			get;
			set;
		}
	}
}
