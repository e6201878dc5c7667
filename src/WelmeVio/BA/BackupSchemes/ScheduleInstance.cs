/*
 * Defines a backup instance that carries its recurrence pattern (Occurrence) and two identifiers,
 * MajorId and MinorId, all saved as settings. It is built either from a full parameter list or by
 * copying another BackupInstance. RuntimeInstance.CreateFromScheduleInstance builds per-run
 * instances from it.
 */
using WelmeVio.Scheduling;
using WelmeVio.Settings;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace WelmeVio.BA.BackupSchemes
{
    [Serializable]
    [ClassSetting(ClassSectionType.Task)]
    public class ScheduleInstance : BackupInstance
    {
        #region Settings
        [Setting]
        public Occurrence Occurrence;
        [Setting]
        public ScheduleInstanceMajorType MajorId;
        [Setting]
        public int MinorId;
        #endregion

        #region Constructors
        public ScheduleInstance(ScheduleInstanceMajorType majorId, int ClassVersion, string Label, string Name, BackupMethod Method, BackupMode Mode, FrequencyType Type, bool IsMediaChange, bool EjectAfterBackup, Occurrence occurrence, bool IsEnabled, ReportAction reportAction)
            : base(Label, Name, Method, Mode, Type, IsMediaChange, EjectAfterBackup, IsEnabled, reportAction)
        {
            Occurrence = occurrence;
            MajorId = majorId;
            // The ClassVersion argument is stored as MinorId.
            MinorId = ClassVersion;
        }

        public ScheduleInstance(BackupInstance template)
            : base(template)
        {
            // A template of another BackupInstance type leaves Occurrence, MajorId and MinorId at
            // their default values.
            if (template is ScheduleInstance)
            {
                ScheduleInstance scheduleInstance = (ScheduleInstance)template;
                Occurrence = scheduleInstance.Occurrence;
                MajorId = scheduleInstance.MajorId;
                MinorId = scheduleInstance.MinorId;
            }
        }

        public ScheduleInstance(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
        #endregion // Constructors
    }
}
