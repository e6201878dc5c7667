namespace WelmeVio.BA.BackupDestinations.Fixed {

    using System;
    using System.Runtime.Serialization;
    using WelmeVio.Settings;

    /// <summary>
    /// Class that represents a medium with a single location.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Normal)]
    public class LocalDirectoryLocation : FixedMediumLocation {
        /// <summary>
        /// A fixed location needs no extra state of its own, so everything is left to the base
        /// class.
        /// </summary>
        public LocalDirectoryLocation() : 
                base() {
        }

        /// <summary>
        /// Serialization constructor; the state is restored by the base class.
        /// </summary>
        public LocalDirectoryLocation(SerializationInfo info, StreamingContext context) :
                base (info, context) {
        }
    }
}
