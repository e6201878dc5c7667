using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupMedia;
using WelmeVio.BA.BackupReports;
using WelmeVio.BA.Core;
using WelmeVio.Functional;
using WelmeVio.BA.Shared;
using WelmeVio.Core.Exceptions;
using WelmeVio.FileSystem;
using WelmeVio.FileSystem.Alliance;
using WelmeVio.FileSystem.Fat;
using WelmeVio.FileSystem.Inspection;
using WelmeVio.FileSystem.Protection;
using WelmeVio.Html;
using WelmeVio.WindowsFileSecurityControl;
using WelmeVio.IO;
using WelmeVio.Incomplete;
using WelmeVio.Settings;
using WelmeVio.Async;
using WelmeVio.Progress;
using WelmeVio.Progress.Common;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Api;
using WelmeVio.Traverser;
using WelmeVio.FileCatalogue;
using WelmeVio.Wizard;
using WelmeVio.BA.BackupFilesData;
using WelmeVio.BackupVerification;
using WelmeVio.BA.BackupDestinations.Fixed.FileCatalogues;
using WelmeVio.Linq;
using WelmeVio.BA.CloudCity.Destinations.Controls;
using WelmeVio.LocalFtp;
using WelmeVio.Custom;
using WelmeVio.FileCatalogue.Writer;
using WelmeVio.Immutability;
using WelmeVio.Replicator;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.Cloud;
using WelmeVio.CloudDirectories.Preferences;

namespace WelmeVio.BA.CloudCity.Destinations
{
    /// <summary>
    /// Serializable settings class for a fixed-medium location; it adds no behaviour of its own
    /// beyond the base.
    /// </summary>
    [WelmeVio.Settings.ClassSetting]
    [Serializable]
    public class CloudLocation : WelmeVio.BA.BackupDestinations.Fixed.FixedMediumLocation
    {
        /// <summary>
        /// Kept only so stored settings that still contain this field can be read; nothing in this
        /// class uses it.
        /// </summary>
        [ObsoleteSetting]
        private string _seedPath;

        public CloudLocation()
        {
        }
                
        public CloudLocation(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
