using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.FileCatalogue;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// A destination that wraps another (an encrypted container or volume on it): the files go to
    /// the wrapped destination, and each action is passed on to it unless the decorator adds its own.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.BackupDestination)]
    public abstract class DecoratedDestination : BackupDestination
    {
        [Setting]
        protected BackupDestination wrappedDestination;

        protected DecoratedDestination(BackupDestination wrappedDestination)
            : base(wrappedDestination)
        {
            this.wrappedDestination = wrappedDestination;
            InitializeWrapped(false);
        }

        protected DecoratedDestination(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected override void Initialize(bool deserializing)
        {
            base.Initialize(deserializing);
            // The constructor sets the wrapped destination after the base one has run.
            if (wrappedDestination != null)
                InitializeWrapped(deserializing);
        }

        /// <summary>
        /// Runs once the wrapped destination is known; sets the actions that pass on to it.
        /// </summary>
        protected virtual void InitializeWrapped(bool deserializing)
        {
            myActions = new CActions(this);
        }

        public override IBackupDestinationForFileCatalogues InnerDestination
        {
            get { return wrappedDestination; }
        }

        public abstract override IBackupDestinationForFileCatalogues WithInnerDestination(IBackupDestinationForFileCatalogues innerDestination);

        public override DestinationType DestinationType
        {
            get { return wrappedDestination.DestinationType; }
        }

        public override string UI_Name
        {
            get { return wrappedDestination.UI_Name; }
        }

        public override string UI_DescriptionLong
        {
            get { return wrappedDestination.UI_DescriptionLong; }
        }

        public override string UI_DescriptionShort
        {
            get { return wrappedDestination.UI_DescriptionShort; }
        }

        public override string ConcurrencyPath
        {
            get { return wrappedDestination.ConcurrencyPath; }
        }

        public override GenericMedium CreateTestGenericMedium()
        {
            return wrappedDestination.CreateTestGenericMedium();
        }

        public override BackupScheme[] GetBackupSchemes()
        {
            return wrappedDestination.GetBackupSchemes();
        }

        public override void DoReplaceVariables()
        {
            wrappedDestination.DoReplaceVariables();
            base.DoReplaceVariables();
        }

        protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
        {
            return wrappedDestination.UIGetWizardControl(options);
        }

        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            return wrappedDestination.UIGetDestinationControls(options);
        }

        public override IEnumerable<KeyValuePair<string, string>> DisplayDestinationDetails()
        {
            return wrappedDestination.DisplayDestinationDetails();
        }

        /// <summary>
        /// Passes each action on to the wrapped destination's actions.
        /// </summary>
        [Serializable]
        protected class CActions : DestinationActions
        {
            private DecoratedDestination dest;

            public CActions(DecoratedDestination dest)
                : base(dest)
            {
                this.dest = dest;
                // The wrapped destination's actions look through this one for a container.
                if (dest.wrappedDestination.Actions != null)
                    dest.wrappedDestination.Actions.DecoratedDestination = dest;
            }

            private DestinationActions Wrapped
            {
                get { return dest.wrappedDestination.Actions; }
            }

            public override bool Prepare(GenericMedium medium) { return Wrapped.Prepare(medium); }
            public override bool SupportsPrepare { get { return Wrapped.SupportsPrepare; } }
            public override bool SupportsPrepareWhenCreatingJob { get { return Wrapped.SupportsPrepareWhenCreatingJob; } }

            public override bool PortableMediumReadyCheck(GenericMedium medium, out bool destinationExists, out bool isMediumInserted, out bool isMediumPrepared, out bool isMediumCorrect, out MediumId insertedMediumId, out string insertedMediumLabel)
            {
                return Wrapped.PortableMediumReadyCheck(medium, out destinationExists, out isMediumInserted, out isMediumPrepared, out isMediumCorrect, out insertedMediumId, out insertedMediumLabel);
            }
            public override bool SupportsPortableMediumReadyCheck { get { return Wrapped.SupportsPortableMediumReadyCheck; } }

            public override DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs) { return Wrapped.DestinationCheck(checkArgs); }
            public override bool SupportsDestinationCheck { get { return Wrapped.SupportsDestinationCheck; } }

            public override MediaUsageSection MediaUsage(GenericMedium medium, UInt64 bytesReportedByEngine) { return Wrapped.MediaUsage(medium, bytesReportedByEngine); }
            public override MediaUsageSection MediaUsage(GenericMedium medium, UInt64 bytesReportedByEngine, string actualDestination_IfAlteredByScheme) { return Wrapped.MediaUsage(medium, bytesReportedByEngine, actualDestination_IfAlteredByScheme); }
            public override MediaUsageSection MediaUsage(GenericMedium medium, UInt64 bytesReportedByEngine, WelmeVio.BA.BackupEngines.BackupEngine engine) { return Wrapped.MediaUsage(medium, bytesReportedByEngine, engine); }
            public override bool SupportsMediaUsage { get { return Wrapped.SupportsMediaUsage; } }

            public override bool Eject(GenericMedium medium) { return Wrapped.Eject(medium); }
            public override bool SupportsEject { get { return Wrapped.SupportsEject; } }

            public override void CleanupDestination() { Wrapped.CleanupDestination(); }
            public override bool SupportsCleanup { get { return Wrapped.SupportsCleanup; } }

            public override ReplicationSection ReplicateFile(String sourceFilename, GenericMedium medium, BackupMode mode) { return Wrapped.ReplicateFile(sourceFilename, medium, mode); }
            public override bool SupportsReplicateFile { get { return Wrapped.SupportsReplicateFile; } }

            /// <summary>
            /// The wrapped destination is mounted first; the decorator's own mount comes after it.
            /// </summary>
            protected override MountResult DoMount(MountOptions options) { return Wrapped.Mount(options); }

            protected override UnmountResult DoUnmount(UnmountOptions options) { return Wrapped.Unmount(options); }
        }
    }
}
