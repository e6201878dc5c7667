using System;

using WelmeVio.Globalization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Portable
{
	/// <summary>
	/// Provides a Level 0 Full Archive.
	/// </summary>
	[Serializable()]
	[ClassSetting( ClassSectionType.SensitiveTypeInternal, AutoUpdateWhenNull=true, AutoCreateWhenMissing=true )]
	public abstract class PortableBasicForImaging : GenericBasic
	{
        /// <summary>
        /// Initiates a new instance of this scheme.
        /// </summary>
        /// <param name="engineCapabilities">The BackupEngine that this Scheme will operate with.</param>
        public PortableBasicForImaging( EngineCapabilities engineCapabilities ) : base( engineCapabilities )
        {
        }

		/// <summary>
		/// Re-loads an instance of this scheme and its setup values.
		/// </summary>
		/// <param name="info">The populated Serialization Information to deserialize from.</param>
		/// <param name="context">The StreamingContext of the destination.</param>
		public PortableBasicForImaging( SerializationInfo info, StreamingContext context ) : base( info, context )
		{ }


		/// <summary>
		/// Extension to the base method to provide UI for the destination-level BackupScheme Filename setting.
		/// </summary>
		/// <param name="backupDestination">The destination that the UI is being fetched for.</param>
		/// <returns>ExpandableSettingControl which provides the UI for the destination.</returns>
		public override ExpandableSettingControl[] UI_GetDestinationControls( WelmeVio.BA.BackupDestinations.BackupDestination backupDestination )
		{
			// Images have nothing to set per destination, so no controls are shown.
			return new ExpandableSettingControl[0];
		}

        /// <summary>
        /// Replaces the base method outright, so any drive linking in the base is skipped.
        /// </summary>
        protected override void CustomiseScheduleInstance( ScheduleInstance si, string mediumLabel )
        {
            // Mode and method forced to Automatic for images.
            si.Mode = BackupMode.Automatic;
            si.Method = BackupMethod.Automatic;
        }
	}
}
