using System.Collections.Generic;
using WelmeVio.SupportedApplications;

namespace WelmeVio.Restore.HyperV {
    /// <summary>
    /// Session for full recovery of hyper-v guest
    /// </summary>
    internal class FullRecoverySession {
        /// <summary>
        /// Instance of <see cref="RapidlyRecoveredGuestInfo"/> class
        /// </summary>
        public RapidlyRecoveredGuestInfo GuestInfo;

        /// <summary>
        /// Identifier of recovered guest
        /// </summary>
        public string GuestId;

        /// <summary>
        /// Directory for recovery
        /// </summary>
        public string RecoveryTargetDirectory;

        /// <summary>
        /// Directory of snapshots
        /// </summary>
        public string SnapshotsPath;

        /// <summary>
        /// Directory of vhds
        /// </summary>
        public string VhdsPath;

        /// <summary>
        /// Service sid of recovered guest
        /// </summary>
        public string ServiceSID;

        /// <summary>
        /// List of guest configuration files for recovery
        /// </summary>
        public List<string> ConfigFiles;

        /// <summary>
        /// Current guest configuration file
        /// </summary>
        public string GuestConfigurationFile;

        /// <summary>
        /// New guest configuration file name
        /// </summary>
        public string NewGuestConfigurationFile;

        /// <summary>
        /// Mapped paths between actual path in rapprov cache and recovery target
        /// </summary>
        public IDictionary<string, string> MappedPaths;

        /// <summary>
        /// Flag that shows that wmi based strategy should be used
        /// </summary>
        public bool UseWMIBasedStrategy;

        /// <summary>
        /// Contructor initializing fields
        /// </summary>
        public FullRecoverySession(RapidlyRecoveredGuestInfo guestInfo, string recoveryTargetDirectory) {
            // The strategy is fixed once here from the host OS version; on Windows Server 2016 or
            // later only the WMI based strategy is taken, so callers should not change it
            // afterwards.
            UseWMIBasedStrategy = (WindowsInfo.Instance.IsServer2016OrLater); // From Windows server 2016 wmi based strategy only should be used
            GuestInfo = guestInfo;
            // The session works with the identifier assigned during rapid recovery, not the
            // identifier the guest had in the backup.
            GuestId = guestInfo.NewGuestId;
            RecoveryTargetDirectory = recoveryTargetDirectory;
        }
    }
}
