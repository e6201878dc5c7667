/*
 * Adapts the fixed manual directory scheme to NAS storage; unlike the scheduled NAS schemes, it
 * hooks each backup instance rather than each schedule instance.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Settings;

using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupSchemes.Fixed.NASForDirectory
{	
	[Serializable]
	[ClassSetting(ClassSectionType.Full)]
	public class NASManualSchemeForDirectory : FixedManualForDirectory
	{
		public NASManualSchemeForDirectory(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}
		/// <summary>
		/// Required for Serialization
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public NASManualSchemeForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Links a new NASLocation to the backup instance and replaces whatever medium it carried;
		/// the base override is not called.
		/// </summary>
		protected override void CustomiseBackupInstance(BackupInstance si, string mediumLabel)
		{
			//Create a New LinkedGene
			WelmeVio.BA.BackupDestinations.Fixed.NASLocation medium;

			medium = new WelmeVio.BA.BackupDestinations.Fixed.NASLocation();
			si.LinkedGenericMedium = medium;
		}
	}
}
