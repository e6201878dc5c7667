/*
 * Defines a backup scheme for stress testing. Its default schedule is a single custom entry that
 * runs a full overwrite backup every N minutes. N is a per-job setting: a new scheme sets it to 5,
 * and on deserialization it is left to the stored data. Its user interface members return fixed
 * text, no destination controls and one scheduling control built around this scheme. No wizard
 * time control is offered. The run-now hook returns false and ignores every argument.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines.Stress.Controls;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines.Stress
{
    [Serializable]
    [ClassSetting(ClassSectionType.Job)]
    public class StressScheme : BackupScheme
    {
        /// <summary>
        /// Interval in minutes that CreateDefaultSchedule reads; with the default of 5 the schedule
        /// repeats every 5 minutes.
        /// </summary>
        [Setting]
        internal int N;

        public StressScheme(EngineCapabilities engineCapabilities) : base(engineCapabilities)
        {
            N = 5;
        }

        /// <summary>
        /// N gets no default on this path.
        /// </summary>
        public StressScheme(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// N is read when this runs, so changing N later has no effect on a schedule that is
        /// already built.
        /// </summary>
        public override void CreateDefaultSchedule()
        {
            ArrayList schedules = new ArrayList();
            ScheduleInstance instance = new ScheduleInstance(
                ScheduleInstanceMajorType.Custom,
                1,
                "Stressed out",
                "dummy",
                BackupMethod.Full,
                BackupMode.Overwrite,
                FrequencyType.Minutes,
                false,
                false,
                new EveryNMinutesOccurrence(N),
                false,
                ReportAction.SendStandaloneReport);
            schedules.Add(instance);
            ScheduleInstanceCollection.UpdateList(schedules, true, true);
        }

        /// <summary>
        /// The out value is always a configuration with DateTime.MinValue and no manual overrides,
        /// and false is returned whatever flags are passed.
        /// </summary>
        public override bool ConfigureRunNow(bool showUI, out RunNowConfiguration runNowConfiguration, bool allowSkipSchduledBackup, bool runPastBackupIfNoShowUI)
        {
            runNowConfiguration = new RunNowConfiguration(DateTime.MinValue, Array.Empty<ManualOverride>());
            return false;
        }

        public override string UI_BriefDescription
        {
            get { return "Stress testing scheme"; }
        }

        /// <summary>
        /// An empty array rather than null, so callers can loop over it without checking.
        /// </summary>
        public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination destination)
        {
            return new ExpandableSettingControl[0];
        }

        /// <summary>
        /// The control is given this scheme instance, not a copy of its settings.
        /// </summary>
        public override ExpandableSettingControl[] UI_GetSchedulingControls()
        {
            return new ExpandableSettingControl[] { new StressSchemeControl(this) };
        }

        /// <summary>
        /// Each call builds a new UserControl holding one label.
        /// </summary>
        public override Control UI_GetViewControl()
        {
            UserControl control = new UserControl();
            Label label = new Label();
            label.Text = "Stress testing scheme";
            control.Controls.Add(label);
            return control;
        }

        /// <summary>
        /// Callers get null here, not a control, and must handle that.
        /// </summary>
        public override ITimeControl UI_GetWizardTimeControl()
        {
            return null;
        }

        public override string UI_Name
        {
            get { return "Stress testing scheme"; }
        }

        public override string UI_RecommendedFor
        {
            get { return "Stress testing scheme"; }
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }
    }
}
