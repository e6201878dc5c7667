/*
 * Abstract BackupScheme subtype with no members of its own; it only forwards either the engine
 * capabilities or the serialization data to BackupScheme, leaving all behaviour to subclasses and
 * the base.
 */
using System;
using WelmeVio.Globalization;
using System.Runtime.Serialization;
using WelmeVio.Scheduling;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes
{
    [Serializable]
    [ClassSetting (ClassSectionType.Independent)]
    public abstract class NearCDPScheduledBackupScheme : BackupScheme
    {

        public NearCDPScheduledBackupScheme (EngineCapabilities engineCapabilities) : base(engineCapabilities)
        {
        }

        public NearCDPScheduledBackupScheme (SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }
}
