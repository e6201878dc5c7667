using System;
using System.Collections;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Globalization;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes
{
    /// <summary>
    /// Abstract daily and weekly scheme: one instance (medium) per backup day of the week, except
    /// the weekly day, which rotates through N weekly instances ("Week 1" .. "Week N").
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Source)]
    public abstract class GenericDailyNWeekly : DailyBackupScheme
    {
        [LocalizedSetting]
        private static String lsName = "Daily and weekly";
        [LocalizedSetting]
        private static String lsDescription = "Full daily backups with N weekly backups rotating on the weekly day";
        [LocalizedSetting]
        private static String lsRecommendedFor = "Organizations who require recent daily and several weekly backups";

        [Setting]
        protected SchOptNumWeeks weekParams;

        public GenericDailyNWeekly(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
            // Two weekly backups by default, on Monday, the cycle counted from today.
            weekParams = new SchOptNumWeeks(true);
        }

        public GenericDailyNWeekly(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        static GenericDailyNWeekly()
        {
            LocalizedSettings.Load(typeof(GenericDailyNWeekly));
        }

        protected abstract void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel);

        public SchOptNumWeeks WeeklyParameters
        {
            get { return weekParams; }
        }

        public override void CreateDefaultSchedule()
        {
            ArrayList arr = new ArrayList();
            int weeklyDay = (int)weekParams.WeeklyDay;

            for (int i = 0; i < 7; i++)
            {
                // The weekly day belongs to the weekly instances below.
                if (schedule.BackupDays[i] && i != weeklyDay)
                {
                    string lsDayName = DaysOfWeek.Long.Get(i);

                    Occurrence o = new WeekBasedOccurrenceWithTime(ScheduleGenerator.SingleDay(i), schedule.BackupTimes);
                    o = new DayShiftOccurrence(o, this.CalculateDayShift());

                    ScheduleInstance si = new ScheduleInstance(ScheduleInstanceMajorType.DayOfWeek,
                                i,
                                lsDayName,
                                lsDayName,
                                engineCapabilities.DefaultBackupMethod,
                                engineCapabilities.DefaultBackupMode,
                                FrequencyType.Daily,
                                true,
                                true,
                                o,
                                true,
                                ReportAction.SendStandaloneReport);
                    this.CustomiseScheduleInstance(si, lsDayName);
                    arr.Add(si);
                }
            }

            if (weekParams.HasWeekly)
            {
                bool[] weeklyDays = ScheduleGenerator.SingleDay(weeklyDay);
                for (int i = 0; i < weekParams.NumWeeks; i++)
                {
                    string lsWeekName = DateTimeWords.WeekN(i + 1);

                    // Week i of the NumWeeks cycle counted from StartDateTime.
                    Occurrence o = new WeekBasedCycleOccurrenceWithTime(weeklyDays, weekParams.StartDateTime, weekParams.NumWeeks, i, schedule.BackupTimes);
                    o = new DayShiftOccurrence(o, this.CalculateDayShift());

                    ScheduleInstance si = new ScheduleInstance(ScheduleInstanceMajorType.WeekNumbered,
                                i,
                                lsWeekName,
                                lsWeekName,
                                engineCapabilities.DefaultBackupMethod,
                                engineCapabilities.DefaultBackupMode,
                                FrequencyType.Weekly,
                                true,
                                true,
                                o,
                                true,
                                ReportAction.SendStandaloneReport);
                    this.CustomiseScheduleInstance(si, lsWeekName);
                    arr.Add(si);
                }
            }

            this.ScheduleInstanceCollection.UpdateList(arr, true, AllowCustomiseBackupPath);
        }

        public override ExpandableSettingControl[] UI_GetSchedulingControls()
        {
            return new ExpandableSettingControl[] {
                new DailyScheduleControl(base.schedule),
                new NumWeeksControl(weekParams)
            };
        }

        public override string UI_RecommendedFor
        {
            get { return lsRecommendedFor; }
        }

        public override string UI_Name
        {
            get { return lsName; }
        }

        public override string UI_BriefDescription
        {
            get { return lsDescription; }
        }
    }
}
