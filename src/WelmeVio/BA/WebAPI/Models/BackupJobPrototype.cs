/*
 * Template for creating a backup job: a starting job, the selection types and destinations that
 * apply to it, and nested prototypes for dependent jobs.
 */
using WelmeVio.BA.BackupEngines;
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models
{
    public class BackupJobPrototype
    {
        public BackupJob BackupJob { get; set; }
        public IEnumerable<BackupSelectionTypeDescriptor> SupportedBackupSelectionTypes { get; set; }
        public IEnumerable<BackupDestinationDescriptor> ApplicableBackupDestinations { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is not null unless a caller sets it so.
        /// </summary>
        public IEnumerable<BackupJobPrototype> DependentBackupJobPrototypes { get; set; } = new List<BackupJobPrototype>();
    }
}
