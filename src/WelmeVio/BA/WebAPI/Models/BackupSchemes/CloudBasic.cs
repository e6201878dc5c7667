/*
 * Fixed basic scheme extended with an upper limit on the number of backups kept.
 */
namespace WelmeVio.BA.WebAPI.Models.BackupSchemes
{
public class CloudBasic : FixedBasic
{
    public uint MaximumNumberOfBackupsToKeep { get; set; }
}
}
