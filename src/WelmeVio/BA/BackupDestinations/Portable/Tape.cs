using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations.Portable
{
    /// <summary>
    /// A tape is a portable medium, but contains also an extra tape name to recognize it.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Storage)]
    public class Tape : PortableMedium
    {
        #region Variables

        /// <summary>
        /// The name of this media.
        /// </summary>
        [Setting]
        public string TapeName = string.Empty;
        #endregion

        public Tape(string label) : base(label) { }

        public Tape(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
