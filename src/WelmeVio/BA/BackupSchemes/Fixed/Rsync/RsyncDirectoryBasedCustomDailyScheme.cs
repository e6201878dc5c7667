using System;
using System.ServiceModel;
using System.Windows.Forms;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using IDesign;
using WelmeVio.Settings;


using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Controls.Helpers;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.Properties;

using WelmeVio.BA.BackupEngines;


namespace WelmeVio.BA.BackupSchemes.Fixed.Rsync
{
	/// <summary>
	/// Custom daily scheme that writes to an rsync location, with a user-chosen backup path
	/// allowed.
	/// </summary>
	[Serializable]

	[ClassSetting(ClassSectionType.Full)]
	public class RsyncDirectoryBasedCustomDailyScheme : FixedDirectoryBasedCustomDailyScheme, IRsyncScheme
	{
		#region Constructor
		///<summary>
		///Normal constructor for schemes
		///</summary>
		///<param name = "engineCapabilities" ></param>
		///<remarks>Does Not Describe a backup instance</remarks>
		public RsyncDirectoryBasedCustomDailyScheme(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
		}
		/// <summary>
		/// Required for Serialization
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public RsyncDirectoryBasedCustomDailyScheme(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion

		#region Scheme Description
		/// <summary>
		/// Default false; override to change
		/// </summary>
		public override bool AllowCustomiseBackupPath { get { return true; } }

		#endregion


		#region Customise backup instance
		/// <summary>
		/// The medium is assigned before the base call, so the base customisation works on the
		/// rsync location rather than the default medium.
		/// </summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			//First Create a New LinkedGene
			si.LinkedGenericMedium = new WelmeVio.BA.BackupDestinations.Fixed.RSyncLocation();
			base.CustomiseScheduleInstance(si, mediumLabel);
		}


		#endregion
	}
}
