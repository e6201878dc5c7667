using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupVerification
{
    /// <summary>
    /// Job settings may only pick what this engine supports. The selection types set here must be
    /// re-applied after deserialization, because the serialization constructor below does not set
    /// them up.
    /// </summary>
    [Serializable()]
    // Fairly simple, doesn't do much atm, acts as an enforcement on what you can and can't select for a backup job using this engine                            
    [ClassSettingAttribute(ClassSectionType.Public)]
    public class BackupVerificationEngineCapabilities : EngineCapabilities, IEngineCapabilitiesForDependentJob
    {
        #region Constructor
        public BackupVerificationEngineCapabilities()
            : base()
        {
            SetupSelections(GetSupportedSelectionTypes());
        }
        #endregion

        #region Serialziation
        public BackupVerificationEngineCapabilities(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The serialization constructor skips SetupSelections, so it runs here once the base has
        /// finished deserializing. Without it, a loaded job would carry no supported selection
        /// types.
        /// </summary>
        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            SetupSelections(GetSupportedSelectionTypes());
        }
        #endregion

        #region Properties
        public override bool SupportsOpenFilesOptions => false;

        /// <summary>
        /// Verify is the only method and Full the only mode, so the defaults below are also the
        /// only valid choices.
        /// </summary>
        public override BackupMethod[] BackupMethods => new[] { BackupMethod.Full };

        public override BackupMode[] BackupModes => new[] { BackupMode.Overwrite };

        public override BackupMode DefaultBackupMode => BackupMode.Overwrite;

        public override BackupMethod DefaultBackupMethod => BackupMethod.Full;

        public override bool UI_SupportsEngineOptions => false;

        public override string BackupFileExtension => string.Empty;

        public override bool SupportsAdvancedOpenFilesAddon => false;

        /// <summary>
        /// The engines whose backups a verifier is registered for (file copy, image and zip).
        /// </summary>
        public IEnumerable<BackupEngineType> SupportedBackupEngineTypes => new[] { BackupEngineType.FileCopyEngine, BackupEngineType.WinImageEngine, BackupEngineType.ZIPEngine };
        #endregion

        #region Private Methods
        /// <summary>
        /// Only backup job selections are offered for this engine: it verifies another job's backups.
        /// </summary>
        private SelectionTypeEnum[] GetSupportedSelectionTypes() => new[] { SelectionTypeEnum.BackupJob };
        #endregion
    }
}
