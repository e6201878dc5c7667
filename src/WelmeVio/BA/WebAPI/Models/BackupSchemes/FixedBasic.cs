/*
 * Daily backup scheme that also names a fixed backup file name.
 */
namespace WelmeVio.BA.WebAPI.Models.BackupSchemes
{
    public class FixedBasic : DailyBackupScheme
    {
        public string BackupFilename { get; set; }
    }
}
