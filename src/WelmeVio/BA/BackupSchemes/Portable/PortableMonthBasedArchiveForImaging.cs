using System;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences;
using WelmeVio.Scheduling.Occurrences.Simple;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Globalization;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Portable
{
	/// <summary>
	/// Provides a Full Archive based on the day within each month.
	/// </summary>
	[Serializable()]
	[ClassSetting( ClassSectionType.SensitiveTypeInternal, AutoUpdateWhenNull=true, AutoCreateWhenMissing=true )]
	public abstract class PortableMonthBasedArchiveForImaging : GenericMonthBasedArchive
	{


		/// <summary>
		/// Initiates a new instance of this scheme, with no filters, and 0 copies of a Monthly, Weekly and Daily backup.
		/// </summary>
		/// <param name="engineCapabilities">The BackupEngine that this Scheme will operate with.</param>
		public PortableMonthBasedArchiveForImaging( EngineCapabilities engineCapabilities ) : base( engineCapabilities )
		{
		}

		/// <summary>
		/// Re-loads an instance of this scheme and its setup values.
		/// </summary>
		/// <param name="info">The populated Serialization Information to deserialize from.</param>
		/// <param name="context">The StreamingContext of the destination.</param>
		public PortableMonthBasedArchiveForImaging( SerializationInfo info, StreamingContext context ) : base( info, context )
		{ }

		/// <summary>
		/// Extension to the base method to provide UI for the destination-level BackupScheme Filename setting.
		/// </summary>
		/// <param name="backupDestination">The destination that the UI is being fetched for.</param>
		/// <returns>ExpandableSettingControl which provides the UI for the destination.</returns>
		public override ExpandableSettingControl[] UI_GetDestinationControls( BackupDestination backupDestination )
		{
			// Images have no directory, filename or cache settings, so the destination page shows
			// no controls.
			return new ExpandableSettingControl[0];
		}

		/// <summary>
		/// Replaces the base behaviour entirely; any medium linking done by the base method is not
		/// performed here.
		/// </summary>
		protected override void CustomiseScheduleInstance( ScheduleInstance si, string mediumLabel )
        {
            // Mode and method are forced to Automatic rather than the engine defaults used
            // elsewhere.
            si.Mode = BackupMode.Automatic;
            si.Method = BackupMethod.Automatic;
        }
	}
}
