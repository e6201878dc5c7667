/*
 * Declares a serializable ISCSI medium location that adds nothing to FixedMediumLocation except
 * the constructors for creation and deserialization.
 */
using System;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Replicator;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations.Controls;
using WelmeVio.BA.BackupSchemes.Fixed.Rsync;
using WelmeVio.BA.BackupSchemes.Fixed;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Functional;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [Serializable()]
    [ClassSetting(ClassSectionType.BackupDestination)]
    public class ISCSILocation : FixedMediumLocation
    {
        public ISCSILocation() : base() { }
               
        /// <summary>
        /// Passes the stored data straight to the base during deserialization.
        /// </summary>
        public ISCSILocation(SerializationInfo info, StreamingContext context) : base(info, context) { }               
    }
}
