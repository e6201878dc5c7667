/*
 * A serializable SettingsBase subtype that CDPInstance derives from; it declares no members, and
 * both constructors only forward to the base class.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes
{
    [Serializable]
    [ClassSetting (ClassSectionType.Independent)]
    public class JobInstance : SettingsBase
    {
        public JobInstance ()
        {
        }


        public JobInstance(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
