/*
 * Binds the fixed most-recent-full directory scheme to NAS storage by swapping in a NASLocation
 * medium on each schedule instance.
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
	public class NASMostRecentFullForDirectory : FixedMostRecentFullForDirectory
	{
		public NASMostRecentFullForDirectory(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		public NASMostRecentFullForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Builds a separate NASLocation for every instance so none share a medium object; the base
		/// override is not run, and nothing else on the instance changes.
		/// </summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			//Create a New LinkedGene
			BackupDestinations.Fixed.NASLocation medium = new BackupDestinations.Fixed.NASLocation();
			si.LinkedGenericMedium = medium;
		}
	}
}
