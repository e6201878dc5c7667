using WelmeVio.BA.BackupSchemes.Controls;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    /// <summary>
    /// Provides the schedule editing controls for backup schedules.
    /// </summary>
    public class ScheduleEditorProvider
    {
        /// <summary>
        /// Get the schedule editing control for the given schedule
        /// </summary>
        /// <param name="schedule">The schedule for which to get a control</param>
        /// <param name="forWizard">Whether this scheme is being edited in the creation wizard</param>
        /// <returns></returns>
        public static ITimeControl GetScheduleEditor(SchOptDailySchedule schedule, bool forWizard)
        {
            ITimeControl result;

            // The near-CDP check must come first: a near-CDP schedule is still a daily schedule
            // and could otherwise fall through to one of the generic editors below.
            if (schedule is SchOptNearCDPSchedule)
                result = new TransactionSchemeTimeControl((SchOptNearCDPSchedule)schedule);
            else if (schedule.IntraDaySchedulingSupported)
                result = new MultipleTimeDailyControl(schedule);
            else
                result = new BasicSchemeTimeControl(schedule);

            // Wrapping happens after the editor is chosen, so every editor type gets the same
            // wizard note and is still used through ITimeControl.
            if (forWizard)
                result = new TimeControlWizardContainer(result);

            return result;
        }
    }
}
