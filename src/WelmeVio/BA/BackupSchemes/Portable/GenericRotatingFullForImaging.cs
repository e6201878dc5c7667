using System;
using WelmeVio.Globalization;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Portable
{
	/// <summary>
	/// Provides a rotating Full image backup across a pool of portable drives.
	/// </summary>
	[Serializable()]
	[ClassSetting( ClassSectionType.SensitiveTypeInternal, AutoUpdateWhenNull=true, AutoCreateWhenMissing=true )]
	public abstract class GenericRotatingFullForImaging : GenericRotatingFull
	{
        /// <summary>
        /// Initiates a new instance of this scheme.
        /// </summary>
        /// <param name="engineCapabilities">The BackupEngine that this Scheme will operate with.</param>
        /// <param name="hasWeekly">Whether or not the pool offers weekly drives.</param>
        /// <param name="hasMonthly">Whether or not the pool offers monthly drives.</param>
        public GenericRotatingFullForImaging( EngineCapabilities engineCapabilities, bool hasWeekly, bool hasMonthly )
            : base(engineCapabilities, hasWeekly, hasMonthly)
        {
        }

		/// <summary>
		/// Re-loads an instance of this scheme and its setup values.
		/// </summary>
		/// <param name="info">The populated Serialization Information to deserialize from.</param>
		/// <param name="context">The StreamingContext of the destination.</param>
		public GenericRotatingFullForImaging( SerializationInfo info, StreamingContext context )
            : base(info, context)
		{
		}

		/// <summary>
		/// Extension to the base method to provide UI for the destination-level BackupScheme Filename setting.
		/// </summary>
		/// <param name="backupDestination">The destination that the UI is being fetched for.</param>
		/// <returns>ExpandableSettingControl which provides the UI for the destination.</returns>
        public override ExpandableSettingControl[] UI_GetDestinationControls(WelmeVio.BA.BackupDestinations.BackupDestination backupDestination)
		{
            // Only pool sizes are editable; images take no filename or cache settings.
            return new ExpandableSettingControl[] { 
                new DiskQuantitiesControl( poolSize, this, true ).ToExpandableControl( backupDestination.EngineCapabilities )
            };
		}

        /// <summary>
        /// Extension to the base method to provide the wizard's top-level UI for the BackupScheme Directory setting.
        /// </summary>
        /// <returns>ExpandableSettingControl which provides the UI for the wizard.</returns>
        public override SettingContainer UI_GetWizardControl()
        {
            // Same pool control as the destination page, built on the shared poolSize.
            return new DiskQuantitiesControl(poolSize, this, true);
        }

        /// <summary>
        /// Images have no path setting, so every drive instance gets an empty backup path.
        /// </summary>
        public override void CreateDefaultSchedule()
        {
            // Empty path: the drive link set in CustomiseScheduleInstance decides the target.
            CreateDefaultSchedule(string.Empty);
        }

        /// <summary>
        /// Calls the base first so the drive link is kept, then overrides mode and method.
        /// </summary>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Without this call the instance would have no linked drive.
            base.CustomiseScheduleInstance(si, mediumLabel);
            // Forced to Automatic in place of the engine defaults passed at construction.
            si.Mode = BackupMode.Automatic;
            si.Method = BackupMethod.Automatic;
        }
	}
}
