/*
 * Defines an rsync backup destination that reaches a fixed S3 rsync host over SSH, building on the
 * general rsync server destination. Both the constructor and OnDeserialization create the CActions
 * object, so a freshly built destination and a loaded one each get one bound to this instance. The
 * S3 bucket, id and key are kept in one persisted S3Info object. GetRemotePath hands that object
 * to the remote path with user, host and port, and wraps the result in a tunnel path when an SSH
 * tunnel is configured.
 */
using System;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Replicator;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupDestinations.Controls;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed.Rsync;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSources.RepositoryServer;
using WelmeVio.BA.BackupJobs;
using System.Runtime.Serialization;
using WelmeVio.Traverser;
using WelmeVio.Rsync;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [Serializable()]
    [ClassSetting(ClassSectionType.BackupDestination)]
    public class S3RsyncServer : RsyncServer
    {
        [LocalizedSetting]
        private static string lsDescriptionLong = "Rsync to Amazon S3 via s3rsync.com.";

        [LocalizedSetting]
        private static string lsDescriptionShort = "S3Rsync";

        [LocalizedSetting]
        private static string lsName = "S3Rsync server";

        /// <summary>
        /// Calls LocalizedSettings.Load for this type once, before its first use, so the UI_
        /// properties below read the strings after that load.
        /// </summary>
        static S3RsyncServer()
        {
            LocalizedSettings.Load(typeof(S3RsyncServer));
        }

        /// <summary>
        /// S3Bucket, S3Id and S3Key all read and write this single object, which starts with three
        /// empty strings.
        /// </summary>
        [Setting]
        private S3Info s3Info = new S3Info("","","");
        public string S3Bucket
        {
            get { return s3Info.Bucket; }
            set { s3Info.Bucket = value; }
        }
        public string S3Id
        {
            get { return s3Info.Id; }
            set { s3Info.Id = value; }
        }
        public string S3Key
        {
            get { return s3Info.Key; }
            set { s3Info.Key = value; }
        }

        [Setting]
        private string sshPrivateKeyPath = "";
        public string SshPrivateKeyPath
        {
            get { return sshPrivateKeyPath; }
            set { sshPrivateKeyPath = value; }
        }

        /// <summary>
        /// Joins the two values with an at sign, for example user "u" and host "h" give "u@h".
        /// </summary>
        public string UserAtHost => $"{UserName}@{HostName}";

        /// <summary>
        /// These defaults are set after the base constructor runs, so they replace whatever host,
        /// server type and port the base assigned: SSH on port 22.
        /// </summary>
        public S3RsyncServer(BackupEngines.EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
            this.HostName = "farm.s3rsync.com";
            ServerType = RsyncServerTypeEnum.ssh;
            Port = 22;
            myActions = new CActions(this);
        }

        public override DestinationType DestinationType
        {
            get { return BA.BackupDestinations.DestinationType.RSyncS3; }
        }

        /// <summary>
        /// Base restoration runs first so inherited state is in place before the action object is
        /// bound to this instance again.
        /// </summary>
        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            myActions = new CActions(this);
        }

        public override BackupScheme[] GetBackupSchemes()
        {
            return new BackupScheme[] 
                {
                    new RsyncMirror(engineCapabilities),  
                    new RsyncDirectoryBasedCustomDailyScheme(engineCapabilities), 
                    new RsyncManualScheme(engineCapabilities)
                };
        }

        #region CActions class
        /// <summary>
        /// Keeps the rsync server action behaviour but reports that media usage is not supported.
        /// </summary>
        [Serializable()]
        protected class CActions : RsyncServer.CActions
        {
            internal CActions(RsyncServer dest) : base(dest) { }

            public override bool SupportsMediaUsage
            {
                get { return false; }
            }
        }
        #endregion

        /// <summary>
        /// Used when loading a serialized destination; OnDeserialization then recreates the action
        /// object.
        /// </summary>
        public S3RsyncServer(SerializationInfo info, StreamingContext context) : base(info, context) { }
        /// <summary>
        /// The test medium is an rsync location whose cache uses the MaxCacheSize type with a size
        /// of 200000000.
        /// </summary>
        public override GenericMedium CreateTestGenericMedium()
        {
            RSyncLocation result = new RSyncLocation();
            result.SetCache(new BackupCache());
            result.Cache.Type = BackupCacheType.MaxCacheSize;
            result.Cache.SizeOfCache = 200000000;
            return result;
        }

        /// <summary>
        /// SSH is offered in every case; a local directory is added only when the caller allows it.
        /// </summary>
        public override RsyncServerType[] GetSupportedServerTypes(bool allowLocalDirectory)
        {
            if (allowLocalDirectory)
                return new RsyncServerType[] { new RsyncServerType(RsyncServerTypeEnum.ssh), new RsyncServerType(RsyncServerTypeEnum.localDirectory) };
            return new RsyncServerType[] { new RsyncServerType(RsyncServerTypeEnum.ssh) };
        }

        public override bool SupportsPrepareDestination
        {
            get { return false; }
        }
        public override bool SupportsBackupCatalogue => false;

        /// <summary>
        /// A local destination returns the path unchanged and skips the S3 data; remote ones wrap
        /// the path with connection and S3 details.
        /// </summary>
        public override ICygwinPath GetRemotePath(Path path)
        {
            if (IsDestinationLocal) return path;

            WelmeVio.Rsync.RemotePath rPath = WelmeVio.Rsync.RemotePath.S3(UserName, HostName, Port, path, s3Info);
            if (!UseSshTunnel)
                return rPath;
            else //routed over SSH tunnel             
                return new TunnelPath(rPath, TunnelLocalPort, TunnelHostName, TunnelSshPort, TunnelSshUserName);
        }

        /// <summary>
        /// Host key checking is switched off, and the stored key path string is turned into a Path
        /// for the rsync options.
        /// </summary>
        public override void SetDestinationSpecificOptions(WelmeVio.Rsync.Options options)
        {
            options.SshStrictHostKeyChecking = false;
            options.SshPrivateKeyPath = Path.FromString(SshPrivateKeyPath);
        }

        /// <summary>
        /// Returns a single expandable control wrapping the S3 options control, tied to the remote
        /// host help entry and sized to its content.
        /// </summary>
        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            Controls.S3RsyncServerOptionsControl optionsControl = new Controls.S3RsyncServerOptionsControl(this);
            ExpandableSettingControl expandableControl = optionsControl.ToExpandableControl(WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.remoteHost));
            expandableControl.AutoSize = true;
            return new ExpandableSettingControl[] { expandableControl };
        }

        /// <summary>
        /// The wizard gets the same options control directly, without the expandable wrapper or
        /// help entry.
        /// </summary>
        protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
        {
            return new Controls.S3RsyncServerOptionsControl(this);
        }

        public override string UI_DescriptionLong
        {
            get
            {
                return lsDescriptionLong;
            }
        }

        public override string UI_DescriptionShort
        {
            get
            {
                return lsDescriptionShort;
            }
        }

        public override string UI_Name
        {
            get
            {
                return lsName;
            }
        }

        /// <summary>
        /// Marks this destination as needing an add-on purchase before it can be used.
        /// </summary>
        public override bool UI_RequiresAddonPurchase
        {
            get { return true; }
        }
    }
}
