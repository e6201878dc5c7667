/*
 * Binds the fixed month-based archive directory scheme to rsync storage by attaching an
 * RSyncLocation to each schedule instance.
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
	public class RsyncMonthBasedArchive : FixedMonthBasedArchiveForDirectory, IRsyncScheme
	{
		public RsyncMonthBasedArchive(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		public RsyncMonthBasedArchive(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// The medium is built fresh for every instance, so instances never share a medium object;
		/// the base override is not run, and other settings are left as they are.
		/// </summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			//Create a New LinkedGene
			WelmeVio.BA.BackupDestinations.Fixed.RSyncLocation medium;

			medium = new WelmeVio.BA.BackupDestinations.Fixed.RSyncLocation();
			si.LinkedGenericMedium = medium;
		}
	}
}
