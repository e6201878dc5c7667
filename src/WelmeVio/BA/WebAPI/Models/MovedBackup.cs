/*
 * Links a catalogue id to a backup destination, which is read through the destination converter.
 */
namespace WelmeVio.BA.WebAPI.Models
{
    public class MovedBackup
    {
        public string CatalogueId { get; set; }
        public BackupDestination BackupDestination { get; set; }
    }
}
