/*
 * Defines a fixed-medium backup destination with no state of its own; both the parameterless and
 * serialization constructors forward straight to the base class.
 */
using WelmeVio.Settings;
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [Serializable]
    [ClassSetting(ClassSectionType.Instance)]
    public class NASLocation : FixedMediumLocation
    {

        public NASLocation()
            : base() { }
        public NASLocation(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
