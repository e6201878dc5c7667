/*
 * Serves as the concrete medium type for FTP destinations, and FTPServer.CreateTestGenericMedium
 * instantiates it. It declares no fields or methods of its own. Both constructors pass straight to
 * FixedMediumLocation, so all state and behaviour come from that base.
 */
using System;
using System.Management;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Windows.Forms;

using WelmeVio.Custom;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Help;
using WelmeVio.Logging;
using WelmeVio.RecoverAssist;
using WelmeVio.Replicator;
using WelmeVio.Security;
using WelmeVio.Security.Cryptography;
using WelmeVio.Settings;
using WelmeVio.Software;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.Help;

using WelmeVio.BA.BackupDestinations.Portable;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes.Portable;

using WelmeVio.Windows.Forms.Components;





namespace WelmeVio.BA.BackupDestinations.Fixed
{
    /// <summary>
    /// Medium type for FTP destinations; it only adds constructors for creation and
    /// deserialization.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.ClassInstance)]
    public class FTPLocation : FixedMediumLocation
    {
        #region Constructors
        /// <summary>
        /// FTPServer.CreateTestGenericMedium builds one of these with a null cache.
        /// </summary>
        public FTPLocation() : base()
        {
        }

        /// <summary>
        /// The serialization constructor hands everything to FixedMediumLocation; this class
        /// declares no fields, so nothing extra is restored here.
        /// </summary>
        public FTPLocation(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

    }
}
