/*
 * Extends CDPInstance with one persisted Period setting; neither the parameterless constructor nor
 * the deserialization constructor adds any logic of its own.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.Scheduling;

namespace WelmeVio.BA.BackupSchemes
{
    [Serializable]
    [ClassSetting (ClassSectionType.Independent)]
    public class CDPScheduleInstance : CDPInstance
    {
        /// <summary>
        /// Private and marked [Setting]; no constructor here assigns it.
        /// </summary>
        [Setting]
        private Period Period;

        public CDPScheduleInstance ()
        {

        }

        public CDPScheduleInstance(SerializationInfo info, StreamingContext context)
            : base (info, context)
        {

        }

    }
}
