/*
 * Supplies a virtual destination for the stress engine. It offers no setup controls and no wizard
 * page, and a single stress scheme built from the capabilities given to its constructor. Test
 * media are plain stress media, and the concurrency path is generated anew on every read.
 */
using System;
using WelmeVio.Activities;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupEngines.Stress
{
    [ClassSetting(ClassSectionType.Normal)]
    [Serializable]
    public class StressDestination : FixedDestination
    {
        public StressDestination(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }
        
        // constructor
        public StressDestination(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public override GenericMedium CreateTestGenericMedium()
        {
            return new StressMedium();
        }

        public override DestinationType DestinationType
        {
            get {return DestinationType.Virtual; }
        }

        public override string ConcurrencyPath
        {
            get
            {
                // Each get makes a new random temporary path with the SD01 prefix, so two reads
                // can differ; keep one read if the same value is needed twice.
                return Traverser.Path.GetRandomTempFilePath("SD01").LogicalPath;
            }
        }

        public override BackupScheme[] GetBackupSchemes()
        {
            // Passes the inherited engineCapabilities on, so the scheme works from the same
            // capabilities as this destination.
            return new BackupScheme[] { new StressScheme(engineCapabilities) };
        }

        public override string UI_DescriptionLong
        {
            get { return "Destination for stress testing engine"; }
        }

        public override string UI_DescriptionShort
        {
            get { return "Destination for stress testing engine"; }
        }

        protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
        {
            return new ExpandableSettingControl[] { };
        }

        protected internal override SettingContainer UIGetWizardControl(GetWizardControlOptions options)
        {
            // There is no wizard control, so callers must handle a null result.
            return null;
        }

        public override string UI_Name
        {
            get { return "Stress testing destination"; }
        }
    }
}
