/*
 * GFS scheme that also names a fixed backup file name for its backups.
 */
namespace WelmeVio.BA.WebAPI.Models.BackupSchemes
{
    public class FixedGFS : GenericGFS
    {
        public string BackupFilename { get; set; }
    }
}
