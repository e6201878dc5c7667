/*
 * Fixed GFS scheme extended with an upper limit on the number of backups kept.
 */
namespace WelmeVio.BA.WebAPI.Models.BackupSchemes
{
public class CloudGFS : FixedGFS
{
    public uint MaximumNumberOfBackupsToKeep { get; set; }
}
}
