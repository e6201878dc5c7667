/*
 * Backup scheme that runs on a daily schedule of chosen days and times.
 */
namespace WelmeVio.BA.WebAPI.Models.BackupSchemes
{
    public class DailyBackupScheme : BackupScheme
    {
        public SchOptDailySchedule Schedule { get; set; }
    }
}
