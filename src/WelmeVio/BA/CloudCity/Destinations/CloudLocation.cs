/*
 * Declares a serializable location that takes all of its behaviour from FixedMediumLocation.
 * Beyond that, it only carries the _seedPath field marked as an obsolete setting.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.Core;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.Settings;
using WelmeVio.Async;
using WelmeVio.Windows.Forms;
using WelmeVio.Traverser;
using WelmeVio.FileCatalogue;
using WelmeVio.BA.CloudCity.Destinations.Controls;
using WelmeVio.Custom;
using WelmeVio.Replicator;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.Cloud;

namespace WelmeVio.BA.CloudCity.Destinations
{
    [WelmeVio.Settings.ClassSetting]
    [Serializable]
    public class CloudLocation : WelmeVio.BA.BackupDestinations.Fixed.FixedMediumLocation
    {
        [ObsoleteSetting]
        private string _seedPath;

        public CloudLocation()
        {
        }
                
        /// <summary>
        /// Deserialization constructor; the base class restores the stored state.
        /// </summary>
        public CloudLocation(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
