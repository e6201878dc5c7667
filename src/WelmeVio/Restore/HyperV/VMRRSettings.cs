using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.Serialization.Stores;
using WelmeVio.Settings;
using MountToolLib.Services;

namespace WelmeVio.Restore.HyperV
{
    /// <summary>
    /// File-backed settings section listing the guests rapidly recovered and still running from
    /// backup storage, so they can be found again after a restart.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Section, StoreType.File, "VMRRGuests", false)]
    public class VMRRSettings : SettingsBase
    {
        [Setting]
        private List<RapidlyRecoveredGuestInfo> _recoveredGuests = new List<RapidlyRecoveredGuestInfo>();

        public VMRRSettings()
        {
        }

        public VMRRSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The live list; changes made through it are persisted by the next Save.
        /// </summary>
        public IList<RapidlyRecoveredGuestInfo> RecoveredGuests
        {
            get
            {
                return _recoveredGuests;
            }
        }

        /// <summary>
        /// A record for a guest about to be recovered through the given mount service; it is not
        /// listed until added to RecoveredGuests.
        /// </summary>
        public RapidlyRecoveredGuestInfo NewGuestInfo(EmbeddedMountToolService mountService)
        {
            return new RapidlyRecoveredGuestInfo(mountService);
        }

        public override void OnDeserialization(Object sender)
        {
            base.OnDeserialization(sender);
            // A store without the list leaves it null; an empty list stands for it.
            if (_recoveredGuests == null)
            {
                _recoveredGuests = new List<RapidlyRecoveredGuestInfo>();
            }
        }

        public void Load()
        {
            LoadSettings();
        }

        public void Save()
        {
            SaveSettings();
        }
    }
}
