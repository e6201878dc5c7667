namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// Marks a destination that stores its backups in a cloud container (the cloud destinations
    /// and the cloud engine's local directory).
    /// </summary>
    public interface IamInTheCloud
    {
    }
}
