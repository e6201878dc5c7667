using WelmeVio.Core;
using System;
using System.Collections.Generic;

namespace WelmeVio.Restore.HyperV {
    /// <summary>
    /// This class containing settings used by the process of rapid recovery of guest files
    /// </summary>
    internal class RapidRecoverySettings {
        /// <summary>
        /// Instance of the <see cref="AccessFileInBackup"/> object
        /// Will be used for loading the backup catalogs
        /// </summary>
        public AccessFileInBackup Accessor;

        /// <summary>
        /// Base directory for the rapidly loaded file structure
        /// </summary>
        public string RootDir;

        /// <summary>
        /// List of guest files to access
        /// </summary>
        public IEnumerable<string> AccessGuestFiles;

        /// <summary>
        /// Mapping between host paths in backup and local paths prepared in the rapidly loaded file structure
        /// </summary>
        public IDictionary<string, string> GuestFilesMap;

        /// <summary>
        /// Mapping between host paths in backup and local paths prepared in the rapidly loaded file structure for guest configuration
        /// </summary>
        public IDictionary<string, string> GuestFilesCreatedDuringBackupMap;

        /// <summary>
        /// Identifier of the guest which was assigned by rapid recovery
        /// </summary>
        public Guid NewGuestId;

        /// <summary>
        /// Full path of guest xml file
        /// </summary>
        public string CurrentGuestXMLFullPath;

        /// <summary>
        /// Identifier of the recovered guest
        /// </summary>
        public string GuestId;

        /// <summary>
        /// Name of the recovered guest
        /// </summary>
        public string NewGuestName;

        /// <summary>
        /// List of vhd and avhd paths for recovery
        /// </summary>
        public IList<string> GuestConfigurationFiles;

        /// <summary>
        /// List of saved states paths for recovery
        /// </summary>
        public IList<string> GuestSavedStateFiles;
    }
}
