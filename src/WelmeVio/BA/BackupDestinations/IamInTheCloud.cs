namespace WelmeVio.BA.BackupDestinations
{
	/// <summary>
	/// Marks a destination that keeps its backups in cloud storage.
	/// </summary>
	public interface IamInTheCloud
	{
	}
}
