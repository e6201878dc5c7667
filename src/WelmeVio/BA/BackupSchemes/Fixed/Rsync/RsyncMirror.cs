/*
 * Runs the fixed mirror directory scheme over rsync with a fixed path: each schedule instance
 * receives a new RSyncLocation, and its backup path is cleared.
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
	public class RsyncMirror : FixedMirrorForDirectory, IRsyncScheme
	{
		public RsyncMirror(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		public RsyncMirror(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			//Create a New LinkedGene
			BackupDestinations.Fixed.RSyncLocation medium = new BackupDestinations.Fixed.RSyncLocation();
			si.LinkedGenericMedium = medium;

			// Done after the medium is set, this wipes any path carried by the instance, in line
			// with AllowCustomiseBackupPath returning false below.
			si.BackupPath = string.Empty;
		}

			/// <summary>
		/// Default false; override to change
		/// </summary>
		public override bool AllowCustomiseBackupPath { get { return false; } }

	}
}
