/*
 * Makes the fixed professional directory scheme store its backups on NAS by linking a NASLocation
 * medium to each schedule instance.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Settings;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;


namespace WelmeVio.BA.BackupSchemes.Fixed.NASForDirectory
{
	[Serializable]
	[ClassSetting(ClassSectionType.Full)]
	public class NASProfessionalForDirectory : FixedProfessionalForDirectory
	{
		public NASProfessionalForDirectory(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}
		/// <summary>
		/// Required for Serialization
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public NASProfessionalForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// A new medium object per call keeps instances independent; the base override is not
		/// called, so the medium is the only thing this class changes.
		/// </summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			//Create a New LinkedGene
			BackupDestinations.Fixed.NASLocation medium = new BackupDestinations.Fixed.NASLocation();
			si.LinkedGenericMedium = medium;
		}
	}
}
