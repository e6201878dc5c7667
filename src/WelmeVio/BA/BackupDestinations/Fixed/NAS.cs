using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.GlobalSelections;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Settings;
using WelmeVio.UserId;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    /// <summary>
    /// A folder on a network share (\\server\share\folder), reached with the logon stored for it.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.BackupDestination)]
    public abstract class NAS : FixedDestination, IBackupDestinationWithDestinationPath, IBackupDestinationForFileCatalogues, IHasNetworkPaths
    {
        [OptionallyLocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationFlags.Format)]
        private static string dsToString = "NAS: {0}";

        [OptionallyLocalizedSetting]
        private static string dsPath = "Path";

        [LocalizedSetting]
        private static string lsName = "Network path";

        [LocalizedSetting]
        private static string lsDescriptionLong = "Folder on a network share or NAS device";

        [LocalizedSetting]
        private static string lsDescriptionShort = "Network path";

        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationFlags.Format)]
        private static string lsUnableToFindDirectoryShort = "{0} - Unable to find the directory";

        [Setting]
        private string serverName;

        [Setting]
        private string relativePath;

        [Setting]
        private LogonUPD logon = new LogonUPD(true);

        static NAS()
        {
            LocalizedSettings.Load(typeof(NAS));
        }

        protected NAS(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions)
            : base(engineCapabilities)
        {
            HowToTestOptions = howToTestOptions;
            if (HowToTestOptions == null)
                throw new ArgumentNullException("howToTestOptions");
        }

        protected NAS(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// A new destination of the same kind and engine.
        /// </summary>
        public abstract NAS Clone();

        #region Properties
        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        /// <summary>
        /// The share and folder on the server, e.g. \share\backups.
        /// </summary>
        public string RelativePath
        {
            get { return relativePath; }
            set { relativePath = value; }
        }

        public LogonUPD Logon
        {
            get { return logon; }
            set { logon = value; }
        }

        public string Password
        {
            get { return logon == null ? null : logon.Password; }
            set { logon = new LogonUPD(logon == null ? null : logon.Username, value, logon == null ? null : logon.Domain, false); }
        }

        public virtual string DestinationPath
        {
            get { return PathHandler.SanitizePath(RequestTranslate(NetworkPath.ToUncPath(serverName, relativePath))); }
            set
            {
                NetworkPath path = new NetworkPath(value ?? string.Empty);
                serverName = path.ServerName;
                relativePath = path.RelativePath;
            }
        }

        public string DisplayPath
        {
            get { return DestinationPath; }
        }

        public override string ConcurrencyPath
        {
            get { return DestinationPath; }
        }

        public sealed override DestinationType DestinationType
        {
            get { return DestinationType.NAS; }
        }

        public override string UI_Name
        {
            get { return lsName; }
        }

        public override string UI_DescriptionLong
        {
            get { return lsDescriptionLong; }
        }

        public override string UI_DescriptionShort
        {
            get { return lsDescriptionShort; }
        }

        public override string UI_BackupLocation
        {
            get { return DestinationPath; }
        }
        #endregion

        public override void DoReplaceVariables()
        {
            DestinationPath = DestinationPath;
            base.DoReplaceVariables();
        }

        /// <summary>
        /// The share to connect to before the destination is used.
        /// </summary>
        public NetworkPath[] GetNetworkPaths()
        {
            return new NetworkPath[] { new NetworkPath(DestinationPath, logon) };
        }

        public override GenericMedium CreateTestGenericMedium()
        {
            NASLocation result = new NASLocation();
            result.SetCache(new BackupCache());
            result.Cache.Type = BackupCacheType.MaxCacheSize;
            result.Cache.SizeOfCache = 200000000;
            return result;
        }

        public override string ToString()
        {
            return string.Format(dsToString, DestinationPath);
        }

        public override IEnumerable<KeyValuePair<string, string>> DisplayDestinationDetails()
        {
            yield return new KeyValuePair<string, string>(dsPath, DestinationPath);
        }

        #region CActions class
        [Serializable]
        protected class CActions : DestinationActions
        {
            private NAS dest;

            internal CActions(NAS dest) : base(dest) { this.dest = dest; }

            public override bool SupportsDestinationCheck
            {
                get { return true; }
            }

            /// <summary>
            /// Connects to the share with the destination's logon, then checks (and creates) the
            /// folder as for a local directory. A connection the check made is dropped again when
            /// the mode asks for it.
            /// </summary>
            public override DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
            {
                if (checkArgs == null)
                    throw new ArgumentNullException("checkArgs");

                UpdateProgressForPAN(20, lsCheckingDestination, checkArgs.CheckMode);
                DestinationCheckSection result = new DestinationCheckSection();
                result.Status = BackupReportStatus.Success;
                string destinationPath = dest.DestinationPath;

                NetworkPath share = dest.GetNetworkPaths()[0];
                AuthenticationResult connect = share.EnsureAccessConnectIfNecessary(true, destinationPath);
                if (!connect.Success)
                {
                    result.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.NAS_CANNOT_AUTHENTICATE, connect.ErrorMessage, Category));
                    result.AddUnsuccessful(destinationPath);
                    UpdateProgressForPAN(100, lsCompleted, checkArgs.CheckMode);
                    return result;
                }

                try
                {
                    if (!Directory.Exists(destinationPath))
                        Directory.CreateDirectory(destinationPath);
                }
                catch (Exception e)
                {
                    result.AddCondition(new BackupCondition(BackupConditionSeverity.Critical, BackupConditionEnum.LOCAL_DIR_CANNOT_CREATE_DIRECTORY, e.Message, Category));
                }

                if (!Directory.Exists(destinationPath))
                {
                    result.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.LOCAL_DIR_DOES_NOT_EXIST, string.Empty, Category));
                    result.AddUnsuccessful(string.Format(lsUnableToFindDirectoryShort, destinationPath));
                }
                else
                {
                    result.AddSuccessful(destinationPath);
                }

                if (connect.NewlyConnected && (checkArgs.CheckMode & DestinationCheckMode.DisconnectAfterCheck) != 0)
                    share.NetDisconnect();

                UpdateProgressForPAN(100, lsCompleted, checkArgs.CheckMode);
                return result;
            }

            /// <summary>
            /// Connecting to the share is the mount; it needs unmounting when it was made here.
            /// </summary>
            protected override MountResult DoMount(MountOptions options)
            {
                NetworkPath share = dest.GetNetworkPaths()[0];
                AuthenticationResult connect = share.EnsureAccessConnectIfNecessary(options.WriteRequired, dest.DestinationPath);
                if (!connect.Success)
                {
                    foreach (BackupReportSection report in options.Report)
                        report.AddCondition(new BackupCondition(BackupConditionSeverity.UltraCritical, BackupConditionEnum.NAS_CANNOT_AUTHENTICATE, connect.ErrorMessage, Category));
                    return MountResult.GetErroredResult(connect.ErrorMessage);
                }
                IsMounted = true;
                return new MountResult { Success = true, RequiresUnmounting = connect.NewlyConnected, RequiresDeauthentication = connect.NewlyConnected };
            }

            protected override UnmountResult DoUnmount(UnmountOptions options)
            {
                IsMounted = false;
                if (!options.RequiresDeauthentication)
                    return UnmountResult.SuccessfulResult;
                int code = dest.GetNetworkPaths()[0].NetDisconnect();
                return new UnmountResult { Success = code == 0 };
            }
        }
        #endregion

        protected override void Initialize(bool deserializing)
        {
            base.Initialize(deserializing);
            myActions = new CActions(this);
        }
    }
}
