/*
 * Abstract settings base whose subclasses supply the runtime instance and the run-now
 * configuration. It also returns the medium for a runtime instance, first attaching a backup cache
 * when the concrete scheme also implements ICacheScheme.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Diagnostics;
using WelmeVio.IO;
using WelmeVio.Licensing;
using WelmeVio.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Scheduling;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Data;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BackupEncryption;

namespace WelmeVio.BA.BackupSchemes
{
    [Serializable]

    [ClassSetting (ClassSectionType.Independent)]
    public abstract class EmbeddedScheme : SettingsBase
    {

        public abstract RuntimeInstance GetRuntimeInstance (RuntimeInstance parentInstance);

        public abstract bool ConfigureRunNow(bool showUI, out RunNowConfiguration runNowConfiguration);

        public EmbeddedScheme ()
        {
        }

        public EmbeddedScheme(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public virtual GenericMedium GetGenericMediumForRuntimeInstance (RuntimeInstance runtimeInstance)
        {
            // The medium comes from LinkedGenericMedium and must not be null when the scheme
            // implements ICacheScheme, because SetCache is then called on it; otherwise it is
            // returned as is, even if null.
            GenericMedium genericMedium = runtimeInstance.LinkedGenericMedium;
            if (this is ICacheScheme)
            {
                ICacheScheme cacheScheme = (ICacheScheme)this;
                genericMedium.SetCache(cacheScheme.GetBackupCache());
            }
            return genericMedium;
        }



    }

}
