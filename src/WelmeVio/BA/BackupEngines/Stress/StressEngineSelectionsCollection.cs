/*
 * Holds the stress engine's selections as a single volume selection list, reached through
 * IVolumeSelectionsCollection. The default constructor puts a VolumeSelections at index 0, and the
 * property casts that first entry back.
 */
using System;
using WelmeVio.BA.BackupSelections;
using WelmeVio.Settings;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;

namespace WelmeVio.BA.BackupEngines.Stress
{
    [ClassSetting(ClassSectionType.Normal)]
    [Serializable]
    public class StressEngineSelectionsCollection : SelectionsCollection, IVolumeSelectionsCollection
    {
        public StressEngineSelectionsCollection()
            : base(new BackupSelectionsBase[] { new VolumeSelections() })
        { }

        public StressEngineSelectionsCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public VolumeSelections VolumeSelections
        {
            // Relies on slot 0 holding a VolumeSelections, as the default constructor sets it up.
            get { return (VolumeSelections)this.mySelections[0]; }
        }
    }
}
