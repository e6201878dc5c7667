using System;
using WelmeVio.Globalization;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Portable
{
	/// <summary>
	/// Provides a Daily and optional Weekly (overwrite or cycle) and optional Monthly (as a full backup, with optional daily/weekly differentials) Scheme.
	/// </summary>
	[Serializable()]
	[ClassSetting( ClassSectionType.SensitiveTypeInternal, AutoUpdateWhenNull=true, AutoCreateWhenMissing=true )]
	public abstract class PortableDailyNWeeklyForImaging : GenericDailyNWeekly
	{
		/// <summary>
		/// Initiates a new instance of this scheme.
		/// </summary>
		/// <param name="engineCapabilities">The BackupEngine that this Scheme will operate with.</param>
		public PortableDailyNWeeklyForImaging( EngineCapabilities engineCapabilities )
            : base( engineCapabilities )
		{
        }


		/// <summary>
		/// Re-loads an instance of this scheme and its setup values.
		/// </summary>
		/// <param name="info">The populated Serialization Information to deserialize from.</param>
		/// <param name="context">The StreamingContext of the destination.</param>
		public PortableDailyNWeeklyForImaging( SerializationInfo info, StreamingContext context )
            : base(info, context)
		{
		}

        #region UI_Get* Methods
        /// <summary>
        /// Extension to the base method to provide UI for the destination-level BackupScheme Filename setting.
        /// </summary>
        /// <param name="backupDestination">The destination that the UI is being fetched for.</param>
        /// <returns>ExpandableSettingControl which provides the UI for the destination.</returns>
        public override ExpandableSettingControl[] UI_GetDestinationControls(WelmeVio.BA.BackupDestinations.BackupDestination backupDestination)
        {
            // No directory, filename or cache settings apply to images.
            return new ExpandableSettingControl[0];
        }
		#endregion

        /// <summary>
        /// Replaces the base method outright; any base drive linking is not applied.
        /// </summary>
        protected override void CustomiseScheduleInstance( ScheduleInstance si, string mediumLabel )
        {
            // Mode and method forced to Automatic for images.
            si.Mode = BackupMode.Automatic;
            si.Method = BackupMethod.Automatic;
        }
	}
}
