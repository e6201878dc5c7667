/*
 * Declares what the stress engine supports: file-exclusion selections, full backups only,
 * overwrite mode only, and engine options in the UI. The selection setup runs both in the default
 * constructor and after deserialization, so either path ends in the same configuration. Reading
 * the system file exclusions or the backup file extension throws.
 */
using System;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;

namespace WelmeVio.BA.BackupEngines.Stress
{
    [ClassSetting(ClassSectionType.Normal)]
    [Serializable]
    public class StressEngineCapabilities : EngineCapabilities
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public StressEngineCapabilities()
        {
            SetupSelections(SelectionTypeEnum.Files_Exclusion);
        }

        public StressEngineCapabilities(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            // Runs after the base handler because the serialization constructor does not call
            // SetupSelections itself.
            SetupSelections(SelectionTypeEnum.Files_Exclusion);
        }

        public override FileExclusionSelections SystemFileExclusions
        {
            get { throw new Exception("This engine does not support file exclusions. You should have tested this by calling the Supports(SelectionTypeEnum.FilesExclusion) method first!"); }
        }

        public override BackupMethod[] BackupMethods
        {
            get { return new BackupMethod[] { BackupMethod.Full }; }
        }

        public override BackupMode[] BackupModes
        {
            get { return new BackupMode[] { BackupMode.Overwrite }; }
        }

        public override bool UI_SupportsEngineOptions
        {
            get
            {
                return true;
            }
        }

        public override string BackupFileExtension
        {
            // Throws on every read, since the engine writes no single backup file.
            get { throw new ApplicationException("The Stress Engine does not backup to a single file"); }
        }
    }
}
