/*
 * Makes the fixed professional directory scheme back up over rsync: each schedule instance links
 * to a new RSyncLocation, and the class implements IRsyncScheme.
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
	public class RsyncProfessional : FixedProfessionalForDirectory, IRsyncScheme
	{
		public RsyncProfessional(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}
		/// <summary>
		/// Required for Serialization
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public RsyncProfessional(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// A fresh medium object per call keeps instances independent; the base override is not
		/// called, so replacing the medium is the whole of what this class changes.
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
