/*
 * Builds a repeating multi-week schedule: in each week the chosen weekly day gets a full,
 * overwriting backup and every other ticked backup day gets an incremental, appending one. Each
 * entry is labelled with DateTimeWords.WeekN of its one-based week number. weekParams supplies the
 * start date, the weekly day and the week count, while the inherited schedule supplies the backup
 * days and times. Subclasses adjust each entry through CustomiseScheduleInstance before the whole
 * list goes to ScheduleInstanceCollection.UpdateList.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Globalization;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using System.Linq;

namespace WelmeVio.BA.BackupSchemes
{
    [Serializable]

    [ClassSetting (ClassSectionType.Independent)]
    public abstract class GenericFullPlusIncrementals : DailyBackupScheme
    {
        [Setting]
        protected SchOptNumWeeks weekParams;

        [LocalizedSetting]
        private static string lsName = "Full plus incrementals";
        [LocalizedSetting]
        private static string lsDescription = "Full weekly backups, appended with daily incrementals";
        [LocalizedSetting]
        private static string lsRecommendedFor = "Organizations who swap media once a week";

        /// <summary>
        /// Called once per generated entry, after its occurrence and flags are set and before it is
        /// added to the list.
        /// </summary>
        protected abstract void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel);

        public GenericFullPlusIncrementals (EngineCapabilities engineCapabilities) : base(engineCapabilities)
        {
            weekParams = new SchOptNumWeeks(true);
        }

        static GenericFullPlusIncrementals()
        {
            StaticSettings.Load(typeof (GenericFullPlusIncrementals));
        }

        public GenericFullPlusIncrementals (SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void CreateDefaultSchedule()
        {
            ArrayList l = new ArrayList();
            DateTime d = weekParams.StartDateTime;
            // Moves the anchor date forward to the first weekly day on or after the start date, in
            // at most six steps; for a Wednesday start with Friday as the weekly day, d advances
            // two days.
            while (d.DayOfWeek != weekParams.WeeklyDay)
            {
                d = d.AddDays(1);
            }

            // Weeks run t = 0 to NumWeeks - 1 and days i = 0 (Sunday) to 6, matching DayOfWeek
            // values; a week count of zero yields an empty list.
            for (int t=0; t<weekParams.NumWeeks; t++)
            {
                for (int i=0; i<7; i++)
                {
                    // The weekly day gets a full backup even if BackupDays leaves it unticked, and
                    // its index is the week number t, while incrementals use t*7+i. Example:
                    // NumWeeks 2, Friday weekly, Monday to Thursday ticked gives full entries 0
                    // and 1 and incrementals 1–4 and 8–11.
                    if (i == (int)weekParams.WeeklyDay)
                    {
                        bool ej = RequiresEject(i);
                        string mediumLabel = DateTimeWords.WeekN(t+1);

                        bool[] days = ScheduleGenerator.SingleDay(i);
                        // Every entry shares the anchor d and the week count and differs only by
                        // its single-day mask and week offset t; each is then wrapped in a
                        // DayShiftOccurrence using CalculateDayShift.
                        Occurrence o = new WeekBasedCycleOccurrenceWithTime(days, d, weekParams.NumWeeks, t, schedule.BackupTimes);
                        o = new DayShiftOccurrence(o, this.CalculateDayShift());

                        ScheduleInstance si = new ScheduleInstance(ScheduleInstanceMajorType.WeekNumbered, t, mediumLabel, mediumLabel, BackupMethod.Full, BackupMode.Overwrite, FrequencyType.Weekly, true, ej, o, true, ReportAction.SendStandaloneReport);

                        CustomiseScheduleInstance(si, mediumLabel);

                        l.Add (si);
                    }
                    else
                    {
                        if (schedule.BackupDays[i])
                        {
                            bool ej = RequiresEject(i);
                            string mediumLabel = DateTimeWords.WeekN(t+1);
                            bool[] days = ScheduleGenerator.SingleDay(i);
                            Occurrence o = new WeekBasedCycleOccurrenceWithTime(days, d, weekParams.NumWeeks, t, schedule.BackupTimes);
                            o = new DayShiftOccurrence(o, this.CalculateDayShift());
                            ScheduleInstance si =
                                new ScheduleInstance
                                    (ScheduleInstanceMajorType.DayOfWeekNumberedIncremental, t*7+i, mediumLabel, mediumLabel, BackupMethod.Incremental, BackupMode.Append, FrequencyType.Daily, false, ej, o, false, ReportAction.SendStandaloneReport);

                            CustomiseScheduleInstance(si, mediumLabel);

                            l.Add (si);
                        }
                    }
                }
            }

            this.ScheduleInstanceCollection.UpdateList (l, false, this.AllowCustomiseBackupPath);
        }

        /// <summary>
        /// Walks forward from the day after the given one, wrapping Saturday to Sunday, and returns
        /// true if the weekly day comes before any other ticked backup day. Example with Friday
        /// weekly and Monday to Thursday ticked: Thursday gives true, Monday gives false, and
        /// Friday itself gives false because Monday comes first. The loop ends within seven steps
        /// because the weekly day is checked before BackupDays.
        /// </summary>
        private bool RequiresEject (int day)
        {
            do
            {
                day ++;
                if (day == 7) day = 0;
                if (day == (int)weekParams.WeeklyDay) return true;
            } while (!schedule.BackupDays[day]);

            return false;
        }

        public override ExpandableSettingControl[] UI_GetSchedulingControls()
        {
            return new ExpandableSettingControl[]
                       {
                           new DailyScheduleControl(schedule),
                           new NumWeeksControl(weekParams),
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
