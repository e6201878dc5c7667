using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSelections
{
    /// <summary>
    /// The selections of a job whose source is other backup jobs: one BackupJobSelections, beside
    /// any selections it wraps.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.Computer)]
    public class BackupJobSelectionsCollection : SelectionsCollection, IBackupJobSelectionCollection
    {
        public BackupJobSelectionsCollection()
            : base(new BackupSelectionsBase[] { new BackupJobSelections() })
        {
        }

        /// <summary>
        /// Wraps the given selections; the BackupJobSelections getter adds one when none is among them.
        /// </summary>
        public BackupJobSelectionsCollection(BackupSelectionsBase[] selections)
            : base(selections)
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
