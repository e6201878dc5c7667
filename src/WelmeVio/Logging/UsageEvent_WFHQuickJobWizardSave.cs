/*
 * Records a quick job wizard save as a data-contract event: the base class gets the logger and the
 * Save action, and this type adds the saved job's details and the elapsed time, all as serialized
 * fields.
 */
using System;
using System.Runtime.Serialization;

namespace WelmeVio.Logging
{
    [DataContract]
    public class UsageEvent_WFHQuickJobWizardSave : UsageEvent_WFHQuickJobWizard
    {
        [DataMember] public readonly TimeSpan Elapsed;

        [DataMember] public readonly string JobKey;
        [DataMember] public readonly string Engine;
        [DataMember] public readonly string Selections;
        [DataMember] public readonly string Destination;
        [DataMember] public readonly string Scheme;
        [DataMember] public readonly bool RunNow;

        public UsageEvent_WFHQuickJobWizardSave(ILogUsageVisits logger, string jobKey, string engine, string selections, string destination, string scheme, bool runNow)
            : base(logger, WFHQuickJobWizardAction.Save)
        {
            // Read once at construction, so it is the logger's stopwatch time up to the save,
            // frozen in the event.
            this.Elapsed = logger.UsageTimeElapsed;
            this.JobKey = jobKey;
            this.Engine = engine;
            this.Selections = selections;
            this.Destination = destination;
            this.Scheme = scheme;
            this.RunNow = runNow;
        }
    }
}
