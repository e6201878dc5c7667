namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// A destination without a path of its own (a cloud container, say) that a restore may still
    /// replace with another destination the user points it at, where the backup is not found
    /// where the job left it.
    /// </summary>
    public interface ICanBeReplaced
    {
    }
}
