using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes
{
    /// <summary>
    /// Base of the custom schemes: daily runs plus weekly, monthly, quarterly and yearly runs,
    /// each on the days its own options choose.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Source)]
    public abstract class CustomDailyScheme : DailyBackupScheme
    {
        /// <summary>
        /// The frequencies a custom scheme names its backups for.
        /// </summary>
        public enum BackupType
        {
            Daily,
            Weekly,
            Monthly,
            Quarterly,
            Yearly
        }

        [LocalizedSetting]
        private static string lsName = "Custom";
        [LocalizedSetting]
        private static string lsDescription = "Daily backups with weekly, monthly, quarterly and yearly backups on the days you choose";
        [LocalizedSetting]
        private static string lsRecommendedFor = "Organizations with their own rotation requirements";
        [LocalizedSetting]
        private static string lsScheduleTitle = "Custom schedule";

        [Setting]
        private SchOptWeeklySchedule weeklySchedule;
        [Setting]
        private SchOptMonthlySchedule monthlySchedule;
        [Setting]
        private SchOptQuarterlySchedule quarterlySchedule;
        [Setting]
        private SchOptYearlySchedule yearlySchedule;

        static CustomDailyScheme()
        {
            LocalizedSettings.Load(typeof(CustomDailyScheme));
        }

        public CustomDailyScheme(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
            weeklySchedule = new SchOptWeeklySchedule();
            monthlySchedule = new SchOptMonthlySchedule();
            quarterlySchedule = new SchOptQuarterlySchedule();
            yearlySchedule = new SchOptYearlySchedule();
        }

        public CustomDailyScheme(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public SchOptWeeklySchedule WeeklySchedule
        {
            get { return weeklySchedule; }
            set { weeklySchedule = value; }
        }

        public SchOptMonthlySchedule MonthlySchedule
        {
            get { return monthlySchedule; }
            set { monthlySchedule = value; }
        }

        public SchOptQuarterlySchedule QuarterlySchedule
        {
            get { return quarterlySchedule; }
            set { quarterlySchedule = value; }
        }

        public SchOptYearlySchedule YearlySchedule
        {
            get { return yearlySchedule; }
            set { yearlySchedule = value; }
        }

        /// <summary>
        /// Whether the backups of this scheme can be replicated (folder schemes say yes).
        /// </summary>
        public virtual bool SupportsReplication
        {
            get { return false; }
        }

        protected abstract void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel);

        /// <summary>
        /// Rebuilds the instances of every frequency; keepExistingBackupPath carries the paths of
        /// the old instances over to the new ones with the same ids.
        /// </summary>
        public abstract void CreateDefaultSchedule(bool keepExistingBackupPath);

        public override void CreateDefaultSchedule()
        {
            CreateDefaultSchedule(AllowCustomiseBackupPath);
        }

        #region UI

        /// <summary>
        /// No destination options of its own; file and folder schemes add their naming and
        /// storage controls.
        /// </summary>
        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
        {
            return new ExpandableSettingControl[0];
        }

        /// <summary>
        /// The legend shows the frequencies this scheme has runs for.
        /// </summary>
        public override Control UI_GetViewControl()
        {
            ViewGenericBackupScheme2 view = new ViewGenericBackupScheme2();
            view.ShowDaily = Schedule.Scheduled;
            view.ShowWeekly = WeeklySchedule.Scheduled;
            view.ShowMonthly = MonthlySchedule.Scheduled;
            view.ShowQuarterly = QuarterlySchedule.Scheduled;
            view.ShowYearly = YearlySchedule.Scheduled;
            return view;
        }

        public override ExpandableSettingControl[] UI_GetSchedulingControls()
        {
            return new ExpandableSettingControl[] { ExpandableSettingControl.Create(new CustomDailySchemeControl(this), lsScheduleTitle) };
        }

        /// <summary>
        /// The wizard shows every frequency's options with the backup time.
        /// </summary>
        public override Control UI_GetWizardScheduleControl()
        {
            CustomDailySchemeControl control = new CustomDailySchemeControl(this);
            control.ShowTime = true;
            return control;
        }

        public override string UI_Name
        {
            get { return lsName; }
        }

        public override string UI_BriefDescription
        {
            get { return lsDescription; }
        }

        public override string UI_RecommendedFor
        {
            get { return lsRecommendedFor; }
        }

        #endregion
    }
}
