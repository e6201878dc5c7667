using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Windows.Forms;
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
    /// Abstract month based archive: full yearly, quarterly and monthly archives, each on the
    /// day of the month its options choose. A month taken by a higher archive (yearly before
    /// quarterly before monthly) gets no instance of a lower one.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Source)]
    public abstract class GenericMonthBasedArchive : DailyBackupScheme
    {
        [LocalizedSetting]
        private static String lsName = "Full Archive";
        [LocalizedSetting]
        private static String lsDescription = "Full backups with yearly, quarterly and monthly archiving";
        [LocalizedSetting]
        private static String lsRecommendedFor = "Professional organizations who require many archives";

        [Setting]
        protected SchOptArchiveDay2 archivingDay;

        public GenericMonthBasedArchive(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
            archivingDay = new SchOptArchiveDay2();
        }

        public GenericMonthBasedArchive(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        static GenericMonthBasedArchive()
        {
            LocalizedSettings.Load(typeof(GenericMonthBasedArchive));
        }

        protected abstract void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel);

        public SchOptArchiveDay2 ArchivingDay
        {
            get { return archivingDay; }
        }

        public override void CreateDefaultSchedule()
        {
            ArrayList arr = new ArrayList();
            // Months already given to an archive; the lower archives skip them.
            bool[] monthsOfYear = new bool[12];

            if (archivingDay.HasYearly)
            {
                bool[] months = new bool[12];
                months[archivingDay.Yearly.MonthOfYear - 1] = true;
                monthsOfYear[archivingDay.Yearly.MonthOfYear - 1] = true;
                string label = DateTimeWords.Year;
                arr.Add(CreateArchiveInstance(archivingDay.Yearly, months, ScheduleInstanceMajorType.YearStandalone, 0, label, FrequencyType.Yearly));
            }

            if (archivingDay.HasQuarterly)
            {
                for (int quarterN = 1; quarterN <= 4; quarterN++)
                {
                    // e.g. MonthOfQuarter 2 in quarter 3 is August (index 7).
                    int monthOfYear = archivingDay.Quarterly.MonthOfQuarter + (quarterN - 1) * 3 - 1;
                    if (!monthsOfYear[monthOfYear])
                    {
                        bool[] months = new bool[12];
                        months[monthOfYear] = true;
                        monthsOfYear[monthOfYear] = true;
                        string label = DateTimeWords.QuarterN(quarterN);
                        arr.Add(CreateArchiveInstance(archivingDay.Quarterly, months, ScheduleInstanceMajorType.QuarterNumbered, quarterN, label, FrequencyType.Quarterly));
                    }
                }
            }

            if (archivingDay.HasMonthly)
            {
                for (int monthN = 1; monthN <= 12; monthN++)
                {
                    if (!monthsOfYear[monthN - 1])
                    {
                        bool[] months = new bool[12];
                        months[monthN - 1] = true;
                        monthsOfYear[monthN - 1] = true;
                        string label = MonthsOfYear.Long.Get(monthN - 1);
                        arr.Add(CreateArchiveInstance(archivingDay.Monthly, months, ScheduleInstanceMajorType.MonthOfYear, monthN, label, FrequencyType.Monthly));
                    }
                }
            }

            this.ScheduleInstanceCollection.UpdateList(arr, true, AllowCustomiseBackupPath);
        }

        /// <summary>
        /// One archive instance in the given months, on the day the archive's options choose.
        /// </summary>
        private ScheduleInstance CreateArchiveInstance(SchOptArchiveDay2.SchOptIndividualArchiveDay archive, bool[] months, ScheduleInstanceMajorType majorId, int minorId, string label, FrequencyType frequencyType)
        {
            bool[] daysOfWeek = new bool[7];
            bool[] daysOfMonth = new bool[31];
            int lastMonthDay = 0;
            bool isLast = false;

            switch (archive.ArchiveDay)
            {
                case ArchiveDayEnum.LastDayOfWeek:
                    daysOfWeek[(int)archive.ArchiveDayOfWeek] = true;
                    isLast = true;
                    break;
                case ArchiveDayEnum.FirstDayOfWeek:
                    daysOfWeek[(int)archive.ArchiveDayOfWeek] = true;
                    break;
                case ArchiveDayEnum.SpecificDayOfMonth:
                    daysOfMonth[archive.DayOfMonth - 1] = true;
                    break;
                case ArchiveDayEnum.LastDayOfMonth:
                    lastMonthDay = archive.LastDayOfMonth;
                    break;
            }

            Occurrence occurrence = new ArchiveMonthWithSpecificDaysOccurrenceWithTime(daysOfWeek, months, daysOfMonth, lastMonthDay, !isLast, archivingDay.BackupTimes);
            occurrence = new DayShiftOccurrence(occurrence, CalculateDayShift());
            ScheduleInstance si = new ScheduleInstance(majorId, minorId, label, label,
                engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode,
                frequencyType, true, true, occurrence, true, ReportAction.SendStandaloneReport);
            CustomiseScheduleInstance(si, label);
            return si;
        }

        public override ExpandableSettingControl[] UI_GetSchedulingControls()
        {
            return new ExpandableSettingControl[] { new ArchiveMonthBasedOptionsControl(archivingDay) };
        }

        public override Control UI_GetViewControl()
        {
            return new WelmeVio.BA.BackupSchemes.Portable.Controls.ViewPortableMonthBasedArchive(this.UI_MediaIconEnum);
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
