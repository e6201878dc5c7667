using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Notifications;
using WelmeVio.Collections;
using WelmeVio.FileCatalogue;
using WelmeVio.Settings;
using WelmeVio.Software;

namespace WelmeVio.BA.BackupDestinations.Portable
{
    [Serializable]
    [ClassSetting(ClassSectionType.Storage)]
    public abstract class PortableDestination : BackupDestination
    {
        /// <summary>
        /// Indicates if the backup disk needs to eject at the end of the backup.
        /// </summary>
        [Setting]
        public bool EjectAfterBackup;

        /// <summary>
        /// Configures certain behavoir like checking media IDs during destination check
        /// </summary>
        [Setting]
        public MediaCheckOptions MediaCheckOptions;

        public PortableDestination(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions)
            : base(engineCapabilities)
        {
            this.MediaCheckOptions = new MediaCheckOptions();
            // By default media are managed only where prepare is offered during job creation,
            // which means not in end-user builds.
            this.MediaCheckOptions.ManageMedia = Actions.SupportsPrepareWhenCreatingJob;

            this.EjectAfterBackup = true;
            this.HowToTestOptions = howToTestOptions;
            // The argument is checked only after it has been stored.
            if (this.HowToTestOptions == null) throw new ArgumentNullException("howToTestOptions");
        }

        public PortableDestination(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
