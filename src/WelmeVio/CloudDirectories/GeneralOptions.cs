/*
 * Holds general settings for a backup or restore run, filled with defaults at construction and
 * written to the alternate log. Reparse-point backup can be forced through
 * ConfigHelper.RegistryOnly regardless of what callers assign, and a null verification scope reads
 * as empty.
 */
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.BackupVerification;
using WelmeVio.Config;
using WelmeVio.Logging;
using WelmeVio.Traverser;

namespace WelmeVio.CloudDirectories
{
    public class GeneralOptions : IGeneralOptions
    {
        private bool _backupReparsePoints;
        private bool _alwaysBackupReparsePoints;
        private IEnumerable<IBackupVerificationScope> _verificationScope;
        public bool CleanupTemporaryFiles { get; set; }

        public Path TemporaryDirectoryPath { get; set; }
        public bool CopyNTFSAttributes { get; set; }

        public bool BackupReparsePoints
        {
            // The getter ORs in the forced value, so assigning false cannot turn the option off
            // while CCAlwaysBackupReparsePoints is true; the setter stores only the caller's
            // choice.
            get { return _backupReparsePoints || _alwaysBackupReparsePoints; }
            set { _backupReparsePoints = value; }
        }

        public IEnumerable<IBackupVerificationScope> VerificationScope
        {
            // Null is returned as an empty sequence, so callers can enumerate it without a check.
            get { return _verificationScope ?? Enumerable.Empty<IBackupVerificationScope>(); }
            set { _verificationScope = value; }
        }

        public GeneralOptions(OptionsContext context)
        {
            TemporaryDirectoryPath = Path.TemporaryWorkDirectory;
            // Read once here, with false as the default value.
            _alwaysBackupReparsePoints = ((IConfigHelper)Config.ConfigHelper.RegistryOnly).GetPropertyAsBool("", "CCAlwaysBackupReparsePoints", false);

            EventLog.AlternateLog(nameof(GeneralOptions), $"Context: {context}");
            EventLog.AlternateLog(nameof(GeneralOptions), $"TemporaryDirectoryPath: {TemporaryDirectoryPath}");
            EventLog.AlternateLog(nameof(GeneralOptions), $"AlwaysBackupReparsePoints: {_alwaysBackupReparsePoints}");
        }
    }
}
