/*
 * Serializable settings record that pairs a guest id with an enabled flag and is stored as an
 * embedded section; VMRRRuntimeSettings keeps a list of these.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Restore.HyperV
{
    [Serializable]
    [ClassSetting(ClassSectionType.EmbeddedSection)]
    public class GuestRuntimeInfo : SettingsBase
    {
        [Setting]
        private string _guestId;

        [Setting]
        private bool _enabled;

        public GuestRuntimeInfo(string guestId, bool enabled)
        {
            _guestId = guestId;
            _enabled = enabled;
        }

        /// <summary>
        /// Deserialization constructor; the base class does all the work and this class adds
        /// nothing.
        /// </summary>
        public GuestRuntimeInfo(SerializationInfo info, StreamingContext context) : base(info,context)
        { }

        public string GuestId
        {
            get
            {
                return _guestId;
            }
            set
            {
                _guestId = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }
    }
}
