/*
 * Command whose Execute throws on every call, so running it always ends with an exception.
 */
using System;

namespace WelmeVio.Commands
{

    /// <summary>
    /// Summary description for ScheduledCommandReporter.
    /// </summary>
    [Serializable]
    public class ScheduledCommandReporterCommand : Command
    {
        protected override void Execute()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
