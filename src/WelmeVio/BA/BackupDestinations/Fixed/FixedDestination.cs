/*
 * Abstract base shared by fixed destinations such as FTPServer. Each of its three constructors
 * forwards to BackupDestination unchanged. It seals ReminderTextDefault so that reading it on any
 * fixed destination always throws.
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
    /// Base for destinations that stay attached, as opposed to portable ones.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.ClassInstance)]
	public abstract class FixedDestination : BackupDestination
	{
		#region Constructors
        public FixedDestination(EngineCapabilities engineCapabilities) : base (engineCapabilities)
        {
		}
        /// <summary>
        /// Deserialization constructor; passes the stream data straight to BackupDestination, as
        /// FTPServer's constructor does to this one.
        /// </summary>
        public FixedDestination(SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }
		/// <summary>
		/// Copy constructor; any copying is done by the BackupDestination constructor that takes
		/// another instance.
		/// </summary>
		public FixedDestination(FixedDestination other) : base (other)
		{
		}
		#endregion

        #region Help Text

        /// <summary>
        /// Sealed so no fixed destination can supply reminder text; any read throws.
        /// </summary>
        public sealed override Notifications.NotificationDefault ReminderTextDefault
        {
            get
            {
                // ApplicationException with a fixed message; a caller reading this on a fixed
                // destination gets no fallback value.
                throw new ApplicationException("ReminderTextDefault is not implemented for fixed destinations. It applies to portable destinations only.");
            }
        }
        #endregion

    }
}
