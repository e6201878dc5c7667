/*
 * Extends a fixed-medium backup destination with an optional seed path, held in a setting field
 * and exposed as a Maybe.
 */
using WelmeVio.Functional;
using WelmeVio.Settings;
using System;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [Serializable]
    [ClassSetting(ClassSectionType.Instance)]
    public class RSyncLocation : FixedMediumLocation
    {
        [Setting]
        private string seedPath;

        public RSyncLocation()
            : base() { }

        public RSyncLocation(String seedPath)
            : this()
        {
            this.seedPath = seedPath;
        }

        /// <summary>
        /// Null and empty both yield Nothing, so the parameterless constructor gives no seed path.
        /// </summary>
        public Maybe<String> SeedPath { get { return String.IsNullOrEmpty(seedPath) ? Maybe<String>.Nothing : Maybe<String>.Just(seedPath); } }

        public RSyncLocation(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

    }
}
