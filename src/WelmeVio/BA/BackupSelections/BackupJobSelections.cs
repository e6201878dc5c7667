using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSelections
{
    /// <summary>
    /// The backup jobs (IBackupJobSelection entries) a job takes as its source.
    /// </summary>
    [ClassSetting(ClassSectionType.BackupSetting)]
    [Serializable]
    public class BackupJobSelections : BackupSelectionsBase
    {
        public BackupJobSelections() {}

        public BackupJobSelections(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
}
