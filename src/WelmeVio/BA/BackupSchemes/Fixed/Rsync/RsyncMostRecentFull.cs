/*
 * Sends the fixed most-recent-full directory scheme to rsync storage, changing only the medium
 * each schedule instance links to.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;


namespace WelmeVio.BA.BackupSchemes.Fixed.Rsync
{
	[Serializable]
	[ClassSetting(ClassSectionType.Full)]
	public class RsyncMostRecentFull : FixedMostRecentFullForDirectory, IRsyncScheme
	{
		public RsyncMostRecentFull(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		public RsyncMostRecentFull(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Each instance gets its own new RSyncLocation, which replaces any previous medium; the
		/// base override is not called.
		/// </summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			//Create a New LinkedGene
			BackupDestinations.Fixed.RSyncLocation medium = new BackupDestinations.Fixed.RSyncLocation();
			si.LinkedGenericMedium = medium;
		}
	}
}
