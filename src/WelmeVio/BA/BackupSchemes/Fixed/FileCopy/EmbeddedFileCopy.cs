/*
 * Runs file copy as an embedded scheme writing to a local directory location. GetRuntimeInstance
 * derives an automatic, merge-mode instance from a parent instance with its backup path cleared.
 * ConfigureRunNow builds a one-off manual full overwrite schedule, marks it for the embedded file
 * copy engine, and wraps it in a single override inside the run-now configuration.
 */
using System;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.Core;
using WelmeVio.Scheduling;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Fixed.FileCopy
{
    [Serializable]
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Backup)]
    public class EmbeddedFileCopy : EmbeddedScheme
    {
        public EmbeddedFileCopy()
        {

        }

        public EmbeddedFileCopy(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        //Summary: Gets a fully configured backup instance with which to run the scheme
        public override RuntimeInstance GetRuntimeInstance(RuntimeInstance parentInstance)
        {
            // The fields below are set on the object returned by Clone, not on parentInstance
            // itself.
            RuntimeInstance result = parentInstance.Clone();
            result.BackupPath = "";
            result.Method = BackupMethod.Automatic;
            result.Mode = BackupMode.Merge;

            LocalDirectoryLocation medium = new LocalDirectoryLocation();
            result.LinkedGenericMedium = medium;

            return result;
        }

        public override bool ConfigureRunNow(bool showUI, out RunNowConfiguration runNowConfiguration)
        {
            LocalDirectoryLocation medium = new LocalDirectoryLocation();

            // create our one time schedule instance, that may be linked to another one
            TimeSpan randomDelay = TimeSpan.FromHours(6);
            DateTime oneTimeExecuveNowDateTime = DateTimeEx.Now;
            // The same timestamp feeds both the occurrence and the RunNowConfiguration below, so
            // the schedule and the configuration agree. TimeSpan.FromHours(6) is passed as the
            // occurrence's second argument.
            Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.OneShotDateTimeOccurrence(oneTimeExecuveNowDateTime, randomDelay);

            // create our specific schedule
            ScheduleInstance execNowScheduleInstance = new ScheduleInstance(
                ScheduleInstanceMajorType.OnceOff,
                0, //rev must be zero
                "Manual backup",
                String.Empty,
                BackupMethod.Full,
                BackupMode.Overwrite,
                FrequencyType.Specific,
                false,
                false,
                occurrence,
                false,
                ReportAction.SendStandaloneReport);

            // Link this execute now scheme to the uniquely specified medium
            execNowScheduleInstance.LinkedGenericMedium = medium;

            // The override carries the schedule instance; the two lines after its text fields then
            // set the execution type and engine on that same instance.
            ScheduleOverride scheduleOverride = new ScheduleOverride();
            scheduleOverride.ScheduleInstance = execNowScheduleInstance;
            scheduleOverride.Description = "Manual FileCopy";
            // This reads the clock again, so the note's time can differ slightly from the
            // scheduled time.
            scheduleOverride.Notes = "Initiated by user on " + DateTimeEx.Now.ToString();
            scheduleOverride.ScheduleInstance.BackupExecutionType = BackupExecutionType.EmbeddedEngineBackup;
            scheduleOverride.ScheduleInstance.EmbeddedEngineType = BackupEngineType.FileCopyEngine;

            runNowConfiguration = new RunNowConfiguration(oneTimeExecuveNowDateTime, new ManualOverride[] { scheduleOverride });

            // The configuration was just built with one override, so this returns false only if
            // RunNowConfiguration does not expose that override through OverridesToAdd.
            if (runNowConfiguration == null || runNowConfiguration.OverridesToAdd == null || runNowConfiguration.OverridesToAdd.Count == 0)
                return false;

            return true;
        }
    }
}
