/*
 * Keeps a snapshot of three execution flags copied from another IHowExecuteOptions. Later changes
 * to the source object do not show through here, and the copy travels with serialization.
 */
using System;

namespace WelmeVio.BA.BackupEngines
{
    [Serializable]
    public sealed class HowExecuteOptionsImpl : IHowExecuteOptions
    {
        private bool isExecuteHidden;
        private bool isElevatedRightsRequired;
        private bool isFullUserEnvironmentRequired;

        private string jobKey;

        /// <summary>
        /// Reads each flag once at construction. A null argument throws NullReferenceException on
        /// the first read.
        /// </summary>
        public HowExecuteOptionsImpl(IHowExecuteOptions howExecute)
        {
            this.isExecuteHidden = howExecute.IsExecuteHidden;
            this.isElevatedRightsRequired = howExecute.IsElevatedRightsRequired;
            this.isFullUserEnvironmentRequired = howExecute.IsFullUserEnvironmentRequired;
        }

        public bool IsExecuteHidden
        {
            get { return isExecuteHidden; }
        }

        public bool IsElevatedRightsRequired
        {
            get { return isElevatedRightsRequired; }
        }

        public bool IsFullUserEnvironmentRequired
        {
            get { return isFullUserEnvironmentRequired; }
        }
    }
}
