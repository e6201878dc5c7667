using System.Collections.Generic;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// This class holds the return value from validating top level chunks.
    /// </summary>
    public class TopLevelChunksValidationResult
    {
        /// <summary>
        /// Constructor method that initializes the members with the parameters.
        /// </summary>
        public TopLevelChunksValidationResult(IReadOnlyList<BackupIdentifier> invalidBackups, IReadOnlyList<BackupIdentifier> indeterminateBackups)
        {
            // The lists are kept as given, not copied; callers should not change them afterwards.
            InvalidBackups = invalidBackups;
            IndeterminateBackups = indeterminateBackups;
        }

        /// <summary>
        /// List of failed backups.
        /// </summary>
        public IReadOnlyList<BackupIdentifier> InvalidBackups { get; }

        /// <summary>
        /// List of indeterminate backups. Indeterminate backups are below the download threshold but have their metadata files missing.
        /// They are reported as indeterminate because they are possibly partially deleted backups where some metadata files are deleted
        /// but their dependent top level chunks are not yet deleted.
        /// </summary>
        public IReadOnlyList<BackupIdentifier> IndeterminateBackups { get; }
    }
}
