/*
 * Keeps the runtime state of recovered guests as a file-backed settings section named "VMRR". Load
 * and Save delegate to the base class's LoadSettings and SaveSettings. Initialize runs after
 * construction and after deserialization so that the guest list is never null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WelmeVio.Serialization.Stores;
using WelmeVio.Settings;
using WelmeVio.Text;

namespace WelmeVio.Restore.HyperV
{
    [Serializable]
    [ClassSetting(ClassSectionType.Section, StoreType.File, "VMRR", false)]
    public class VMRRRuntimeSettings : SettingsBase
    {
        [Setting]
        private List<GuestRuntimeInfo> _recoveredGuestsRuntimeInfo = new List<GuestRuntimeInfo>();

        public VMRRRuntimeSettings()
        {
            Initialize(false);
        }

        public VMRRRuntimeSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Case-insensitive lookup by guest id; for example "ABC" finds an entry stored as "abc".
        /// If there are duplicates, the first one wins. If nothing matches, FirstOrDefault yields
        /// null and the Maybe wraps that.
        /// </summary>
        public Functional.Maybe<GuestRuntimeInfo> this[string id]
        {
            get
            {
                return new Functional.Maybe<GuestRuntimeInfo>(_recoveredGuestsRuntimeInfo.FirstOrDefault
                    (gri => StringHelper.EqualWithInvariantCultureIgnoringCase(gri.GuestId, id)));
            }
        }

        public IList<GuestRuntimeInfo> RecoveredGuestsRuntimeInfo
        {
            get
            {
                return _recoveredGuestsRuntimeInfo;
            }
        }

        /// <summary>
        /// Deserialization can leave the list null, so Initialize runs after the base step to
        /// replace it with an empty list.
        /// </summary>
        public override void OnDeserialization(Object sender)
        {
            base.OnDeserialization(sender);
            Initialize(true);
        }

        public void Load()
        {
            LoadSettings();
        }

        public void Save()
        {
            SaveSettings();
        }

        private void Initialize(bool deserializing)
        {
            if (_recoveredGuestsRuntimeInfo == null)
            {
                _recoveredGuestsRuntimeInfo = new List<GuestRuntimeInfo>();
            }
        }
    }
}
