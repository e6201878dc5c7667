/*
 * Treats a file-system folder as a cloud-style backup destination. The local-directory file
 * provider is built from DestinationPath and BackupMode, and in UseSubfolders mode each container
 * gets its own subfolder. The container path drives concurrency control, while
 * ConcurrencyIdentifier, ToString, DisplayPath and DestinationEquals use DestinationPath alone. No
 * exception is translated into a backup condition, and both the settings page and the wizard show
 * a LocalDirectoryOptionsControl.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Settings;
using WelmeVio.Traverser;
using WelmeVio.Async;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Custom;
using WelmeVio.BA.Core;
using WelmeVio.Replicator;
using WelmeVio.Functional;
using WelmeVio.IO;
using WelmeVio.BA.BackupDestinations.Fixed.Controls;
using WelmeVio.Windows.Forms;
using WelmeVio.FileCatalogue;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.Cloud;

namespace WelmeVio.BA.CloudCity.Destinations
{
    [WelmeVio.Settings.ClassSetting]
    [Serializable]
    public class LocalDirectoryDestination : CloudDestinationBase, IamInTheCloud, IBackupDestinationForFileCatalogues, ICanGetCloudImmutabilitySettings, IBackupDestinationWithDestinationPath
    {
        #region PROPERTIES

        [Setting]
        string _destinationPath = null;
        public string DestinationPath
        {
            get
            {
                return _destinationPath;
            }
            set
            {
                _destinationPath = value;
            }
        }

        /// <summary>
        /// Returns the raw stored path without formatting; it is null until a path has been set.
        /// </summary>
        public string DisplayPath
        {
            get
            {
                return _destinationPath;
            }
        }


        /// <summary>
        /// Sealed, so subclasses cannot report a different destination type.
        /// </summary>
        public sealed override DestinationType DestinationType
        {
            get { return DestinationType.LocalDirectory; }
        }

        /// <summary>
        /// Concurrency control keys on the folder actually written to, so in UseSubfolders mode two jobs
        /// with different containers under one folder do not block each other.
        /// </summary>
        public override String ConcurrencyPath
        {
            get
            {
                return GetContainerPath();
            }
        }

        public override String ConcurrencyIdentifier
        {
            get
            {
                // Uses DestinationPath rather than GetContainerPath, so the key does not change
                // with the backup mode, e.g. "LocalDirectory | Job1 | D:\Backups".
                return String.Format("{0} | {1} | {2}", this.DestinationType, ContainerName, this.DestinationPath);
            }
        }
        
        public override string UI_DescriptionLong
        {
            get
            {
                return CloudDestinationStrings.lsLocalDirectory_UI_DescriptionLong;
            }
        }

        public override string UI_DescriptionShort
        {
            get
            {
                return CloudDestinationStrings.lsLocalDirectory_UI_DescriptionShort;
            }
        }

        public override string UI_Name
        {
            get
            {
                return CloudDestinationStrings.lsLocalDirectory_UI_Name;
            }
        }

        #endregion

        #region PUB METHODS

        public override string ToString()
        {
            // Yields null for a destination whose path has not been set.
            return this.DestinationPath;
        }

        public override BackupConditionEnum? ExtractCloudError(Exception e)
        {
            // No exception is mapped, so every error from this destination is left unclassified.
            return null;
        }

        #endregion

        #region CONSTRUCTOR

        public LocalDirectoryDestination(EngineCapabilities capabilities)
            : base(capabilities)
        {
            // New destinations start in UseSubfolders mode, which places the container in a subfolder of
            // DestinationPath (see GetContainerPath). Deserialized ones keep their stored mode.
            this.BackupMode = WelmeVio.Cloud.LocalDirectoryBackupMode.UseSubfolders;
        }

        public LocalDirectoryDestination(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }


        #endregion

        #region PROT OVERRIDES

        protected override WelmeVio.Cloud.ICloudFileProviderAsync GetCloudProvider()
        {
            // The provider receives the base folder and the mode, not the result of
            // GetContainerPath.
            return CloudFileProviderFactory.CreateLocalDirectoryProviderAsync(new LocalDirectoryCloudConfig(
                WelmeVio.Traverser.Path.FromString(this.DestinationPath),
                this.BackupMode
                ));
        }

        protected internal override WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] UIGetDestinationControls(WelmeVio.BA.BackupDestinations.GetDestinationControlsOptions options)
        {
            LocalDirectoryOptionsControl ethernetDrivePathControl = new LocalDirectoryOptionsControl(this, options.ConnectionTesterInfo);

            // Each call builds a fresh options control and wraps it together with its help page
            // path.
            return new WelmeVio.Windows.Forms.Components.ExpandableSettingControl[]{ethernetDrivePathControl.ToExpandableControl("/content/html/basics/modifyjobs/destination/localfolder/basics_modify_nt_dest_localfolder_1localopt.html")};
        }

        protected internal override WelmeVio.Windows.Forms.Components.SettingContainer UIGetWizardControl(WelmeVio.BA.BackupDestinations.GetWizardControlOptions options)
        {
            LocalDirectoryOptionsControl ftpWizardControl = new LocalDirectoryOptionsControl(this, options.ConnectionTesterInfo);
            return ftpWizardControl;
        }

        [Setting]
        WelmeVio.Cloud.LocalDirectoryBackupMode backupMode;
        protected WelmeVio.Cloud.LocalDirectoryBackupMode BackupMode
        {
            get
            {
                return backupMode;
            }
            set
            {
                backupMode = value;
            }
        }

        /// <summary>
        /// In UseSubfolders mode the container is a subfolder, e.g. "D:\Backups" with container "Job1"
        /// gives "D:\Backups\Job1"; any other mode writes straight into DestinationPath.
        /// </summary>
        protected string GetContainerPath()
        {
            // Path.Combine throws on a null DestinationPath or ContainerName. If ContainerName is
            // a rooted path, it returns ContainerName alone.
            if (LocalDirectoryBackupMode.UseSubfolders == this.BackupMode)
            {
                return System.IO.Path.Combine(this.DestinationPath, this.ContainerName);
            }            
            return this.DestinationPath;
        }

        #endregion

        #region CONSTRUCTOR

        protected override void Initialize(bool deserializing)
        {
            // Base initialization runs first, for both new and deserialized instances.
            base.Initialize(deserializing);

            this.SetEncryptionPassword("<encryption-password>");
        }
        
        #endregion

        #region Comparison

        public override bool DestinationEquals(object obj)
        {
            // The base comparison runs first, so its checks still apply before the type and path
            // are compared here.
            if (!base.DestinationEquals(obj))
            {
                return false;
            }

            LocalDirectoryDestination destination = obj as LocalDirectoryDestination;
            if (destination == null)
            {
                return false;
            }

            // Plain ordinal comparison, so "D:\Backups" and "d:\backups" count as different
            // destinations; BackupMode is not compared.
            if (this.DestinationPath != destination.DestinationPath)
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
