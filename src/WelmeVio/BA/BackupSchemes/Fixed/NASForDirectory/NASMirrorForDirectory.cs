/*
 * Runs the fixed mirror directory scheme against NAS storage and locks the backup path: each
 * schedule instance gets a new NASLocation and has its path cleared.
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
	public class NASMirrorForDirectory : FixedMirrorForDirectory
	{
		public NASMirrorForDirectory(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		public NASMirrorForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			//Create a New LinkedGene
			BackupDestinations.Fixed.NASLocation medium = new BackupDestinations.Fixed.NASLocation();
			si.LinkedGenericMedium = medium;

			// Clearing the path after linking the medium drops any path on the instance, which
			// matches AllowCustomiseBackupPath returning false below.
			si.BackupPath = string.Empty;
		}

		/// <summary>
		/// Default false; override to change
		/// </summary>
		public override bool AllowCustomiseBackupPath { get { return false; } }

	}
}
