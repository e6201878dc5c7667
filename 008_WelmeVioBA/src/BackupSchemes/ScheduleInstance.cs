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
        /// <summary>
        /// MajorId together with FrequencyType decides whether the runtime copy adds the year to
        /// its label.
        /// </summary>
        public ScheduleInstance(ScheduleInstanceMajorType majorId, int minorId, string backupLabel, string backupPath, BackupMethod method, BackupMode mode, FrequencyType frequencyType, bool isMediaChange, bool ejectAfterBackup, Occurrence occurrence, bool mediumNeedsPreparation, ReportAction reportAction)
            : base(backupLabel, backupPath, method, mode, frequencyType, isMediaChange, ejectAfterBackup, mediumNeedsPreparation, reportAction)
        {
            Occurrence = occurrence;
            MajorId = majorId;
            MinorId = minorId;
        }

        /// <summary>
        /// Occurrence and the ids are copied only from another ScheduleInstance. For any other
        /// template they keep their default values, and Occurrence stays null.
        /// </summary>
        public ScheduleInstance(BackupInstance template)
            : base(template)
        {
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
