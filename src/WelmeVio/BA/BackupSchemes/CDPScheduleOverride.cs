/*
 * A ManualOverride subtype holding one public, persisted CDPScheduleInstance reference; its
 * constructors add nothing beyond forwarding deserialization data to the base.
 */
using System;
using WelmeVio.Globalization;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes
{
    [Serializable]
    [ClassSetting (ClassSectionType.Independent)]
    public class CDPScheduleOverride : ManualOverride
    {
        /// <summary>
        /// Public field marked [Setting]; neither constructor here assigns it.
        /// </summary>
        [Setting]
        public CDPScheduleInstance CDPScheduleInstance;

        public CDPScheduleOverride()
        {

        }

        public CDPScheduleOverride(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }

    }
}
