/*
 * Gives the stress destination its own medium type. It adds nothing to the fixed-location medium
 * beyond the constructors needed for plain creation and for serialization.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupJobs;
using WelmeVio.DB;
using WelmeVio.Settings;
using System;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupEngines.Stress
{
    [ClassSetting(ClassSectionType.Normal)]
    [Serializable]
    public class StressMedium : FixedMediumLocation
    {

        public StressMedium() { }
        public StressMedium(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
