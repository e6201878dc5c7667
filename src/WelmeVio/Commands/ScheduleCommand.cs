/*
 * Command that wraps another command with a schedule, and running it invokes the wrapped command.
 * Around each scheduled run it records the requested, start and end times on the wrapped command's
 * own Schedule, which is what the schedule classes read to pick the next time.
 */
using System;

namespace WelmeVio.Commands
{

    /// <summary>
    /// Summary description for ScheduleCommand.
    /// </summary>
    [Serializable]
    public class ScheduleCommand : Command
    {
        private Command commandToSchedule;
        
        public Command CommandToSchedule
        { get { return commandToSchedule; } }
        
        public Exception CommandException
        { get { return commandToSchedule.CommandException; } }
        
        public bool CommandSuccessful
        { get { return commandToSchedule.CommandSuccessful; } }

        public ScheduleCommand(Command commandToSchedule, CommandSchedule schedule)
        {            
            // Unwrapping one level keeps commandToSchedule from ever being a ScheduleCommand,
            // since every ScheduleCommand has already unwrapped its own argument.
            if (commandToSchedule is ScheduleCommand)
            {
                this.commandToSchedule = ((ScheduleCommand)commandToSchedule).CommandToSchedule;
            }
            else
            {
                this.commandToSchedule = commandToSchedule;
            }
            this.schedule = schedule;
        }

        protected override void Execute()
        {
            commandToSchedule.Invoke();
        }

        protected override void InvokeScheduled(DateTime scheduledTime)
        {
            // The start is recorded before the run and the end inside finally, so a run that
            // throws still counts as finished for the schedule.
            commandToSchedule.Schedule.SetOccurrenceStart(scheduledTime, DateTimeEx.Now);
            try
            {
                base.InvokeScheduled(scheduledTime);
            }
            finally
            {
                commandToSchedule.Schedule.SetOccurrenceEnd(scheduledTime, DateTimeEx.Now);
            }
        }
        
        protected override void RequestOneTimeInvoke(DateTime scheduledTime)
        {
            // Recording the requested time first lets the schedule see a pending run that has not
            // yet started.
            commandToSchedule.Schedule.SetScheduled(scheduledTime);
            base.RequestOneTimeInvoke (scheduledTime);
        }

        protected override void ResetScheduled()
        {
            // Setting the scheduled time back to the last occurred one clears the pending state
            // that NextOccurrence checks.
            commandToSchedule.Schedule.SetScheduled(commandToSchedule.Schedule.LastOccurredScheduleTime);
            base.ResetScheduled();
        }

        public override string ToString()
        { return String.Format("{0} ('{1}')", base.ToString(), this.commandToSchedule.ToString()); }
    }
}
