/*
 * Adapts the fixed manual directory scheme to rsync; as a manual scheme, it customises each backup
 * instance instead of a schedule instance.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Settings;

using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupSchemes.Fixed.Rsync
{	
	[Serializable]
	[ClassSetting(ClassSectionType.Full)]
	public class RsyncManualScheme : FixedManualForDirectory, IRsyncScheme
	{
		public RsyncManualScheme(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}
		/// <summary>
		/// Required for Serialization
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public RsyncManualScheme(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Links a new RSyncLocation to the backup instance and replaces its medium; the base
		/// override is not called.
		/// </summary>
		protected override void CustomiseBackupInstance(BackupInstance si, string mediumLabel)
		{
			//Create a New LinkedGene
			WelmeVio.BA.BackupDestinations.Fixed.RSyncLocation medium;

			medium = new WelmeVio.BA.BackupDestinations.Fixed.RSyncLocation();
			si.LinkedGenericMedium = medium;
		}
	}
}
