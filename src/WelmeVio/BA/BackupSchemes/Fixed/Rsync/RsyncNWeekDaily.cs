/*
 * Adapts the fixed N-week daily directory scheme to rsync and types it as an IRsyncScheme.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Settings;

using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;

using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupSchemes.Fixed.Rsync
{
	[Serializable]
	[ClassSetting(ClassSectionType.Full)]
	public class RsyncNWeekDaily : FixedNWeekDailyForDirectory, IRsyncScheme
	{
		
		public RsyncNWeekDaily(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}
		public RsyncNWeekDaily(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Creates a separate RSyncLocation per schedule instance and links it as the medium; no
		/// other setting is touched, and the base override is not invoked.
		/// </summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			//Create a New LinkedGene
			BackupDestinations.Fixed.RSyncLocation medium = new BackupDestinations.Fixed.RSyncLocation();
			si.LinkedGenericMedium = medium;
		}
	}

}
