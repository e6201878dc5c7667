using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSelections
{
    /// <summary>
    /// The selections of a job whose source is other backup jobs: one BackupJobSelections.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.Computer)]
    public class BackupJobSelectionsCollection : SelectionsCollection, IBackupJobSelectionCollection
    {
        public BackupJobSelectionsCollection()
            : base(new BackupSelectionsBase[] { new BackupJobSelections() })
        {
        }

        public BackupJobSelectionsCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public BackupJobSelections BackupJobSelections
        {
            get { return GetSelection<BackupJobSelections>(); }
            set { SetSelection(value); }
        }
    }
}
