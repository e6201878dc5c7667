/*
 * Makes the fixed intermediate directory scheme write to NAS storage by attaching a NASLocation to
 * every schedule instance it creates.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Settings;

using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupEngines;


namespace WelmeVio.BA.BackupSchemes.Fixed.NASForDirectory
{
	[Serializable]
	[ClassSetting(ClassSectionType.Full)]
	public class NASIntermediateForDirectory : FixedIntermediateForDirectory
	{
		public NASIntermediateForDirectory(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		public NASIntermediateForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// A new NASLocation per call means instances never share a medium; the base override is
		/// not called, so this is the whole customisation.
		/// </summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			//Create a New LinkedGene
			BackupDestinations.Fixed.NASLocation medium = new BackupDestinations.Fixed.NASLocation();
			si.LinkedGenericMedium = medium;
		}
	}
}
