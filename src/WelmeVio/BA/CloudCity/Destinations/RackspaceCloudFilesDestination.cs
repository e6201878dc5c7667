/*
 * Represents a backup destination that stores data in a Rackspace Cloud Files container,
 * inheriting shared cloud behaviour from CloudDestination. It supplies the Rackspace-specific
 * parts: a provider built from Id and ApiKey, concurrency keys from Id and ContainerName, UI
 * strings, and settings controls.
 */
using System;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.CloudCity.Destinations.Controls;
using WelmeVio.Cloud;
using WelmeVio.Settings;
using WelmeVio.BA.CloudCity;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.CloudCity.Destinations
{
    [Serializable]
    [ClassSetting(ClassSectionType.DontEncrypt)]
    internal sealed class RackspaceCloudFilesDestination : CloudDestination
    {
        public RackspaceCloudFilesDestination(EngineCapabilities capabilities) : base(capabilities)
        {
        }

        /// <summary>
        /// Copy constructor; all state copying is left to the base class.
        /// </summary>
        public RackspaceCloudFilesDestination(RackspaceCloudFilesDestination other) : base(other)
        {
        }

        /// <summary>
        /// Deserialization constructor; the base class restores its state from info.
        /// </summary>
        public RackspaceCloudFilesDestination(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
          : base(info, context)
        {
        }

        public sealed override BackupDestinations.DestinationType DestinationType => BackupDestinations.DestinationType.Cloud_Rackspace;


        /// <summary>
        /// With Id "acct" and ContainerName "bk" this gives "acct.rackspace.com/bk".
        /// </summary>
        public override string ConcurrencyPath => Id + ".rackspace.com/" + ContainerName;

        /// <summary>
        /// Same example gives "Cloud_Rackspace | bk | acct", so two destinations share a key only
        /// when their container and Id match.
        /// </summary>
        public override string ConcurrencyIdentifier => string.Format("{0} | {1} | {2}", DestinationType, ContainerName, Id);

        public override string UI_DescriptionLong => CloudDestinationStrings.lsRackspaceCloudFiles_UI_DescriptionLong;

        public override string UI_DescriptionShort => CloudDestinationStrings.lsRackspaceCloudFiles_UI_DescriptionShort;

        public override string UI_Name => CloudDestinationStrings.lsRackspaceCloudFiles_UI_Name;

        public override string ToString() => string.Format("{0} - {1}.{2}", UI_DescriptionShort, Id, ContainerName);

        /// <summary>
        /// Every exception, whatever its type, is reported as the destination being unreachable.
        /// </summary>
        public override BackupConditionEnum? ExtractCloudError(Exception e) => new BackupConditionEnum?(BackupConditionEnum.CLOUD_CITY_DESTINATION_UNREACHABLE);

        /// <summary>
        /// Builds a new provider on each call from the current Id and ApiKey.
        /// </summary>
        protected override ICloudFileProviderAsync GetCloudProvider() => CloudFileProviderFactory.CreateRackspaceProviderAsync(Id, ApiKey);

        protected internal override ExpandableSettingControl[] UIGetDestinationControls(
          GetDestinationControlsOptions options)
        {
            // The destination settings show one control, with an empty caption.
            CloudDestinationControl destinationControl = new CloudDestinationControl(this, options.ProtectorAccess);
            return new ExpandableSettingControl[1]
            {
        destinationControl.ToExpandableControl(string.Empty)
            };
        }

        protected internal override SettingContainer UIGetWizardControl(
          GetWizardControlOptions options)
        {
            // The wizard uses the same control type as the settings page.
            return new CloudDestinationControl(this, options.ProtectorAccess);
        }
    }
}
