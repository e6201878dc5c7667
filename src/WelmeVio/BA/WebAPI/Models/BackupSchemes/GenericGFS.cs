/*
 * Daily scheme extended with weekly, monthly and yearly archiving-day options.
 */
namespace WelmeVio.BA.WebAPI.Models.BackupSchemes
{
    public class GenericGFS : DailyBackupScheme
    {
        public SchOptArchiveDay ArchivingDay { get; set; }
    }
}
