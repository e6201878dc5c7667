using System;

using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupSchemes.Portable.Disk
	{
	#region scheme settings class
	/// <summary>
	/// Class to hold the manual disk backup defaults
	/// </summary>
	[Serializable, Settings.ClassSettingAttribute (Settings.ClassSectionType.writable)]
	[Settings.SettingContextAttribute ("Defaults for running a manual disk backup", "")]
	public class DiskManualSchemeForDirectory : PortableManualForDirectory
		{
		#region constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public DiskManualSchemeForDirectory (EngineCapabilities engineCapabilities)
			: base (engineCapabilities)
		{
		}

		/// <summary>
		/// Deserialisation Constructor - needed so that base() constructor is called!
		/// </summary>
		/// <param name="info">SerInfo</param>
		/// <param name="context">Streaming Context</param>
		public DiskManualSchemeForDirectory (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base (info, context)
		{
		}

		/// <summary>
		/// Runs once, before the type is first used, so the localized settings for this class are
		/// loaded before any instance shows them.
		/// </summary>
		static DiskManualSchemeForDirectory ()
			{
			Globalization.LocalizedSettings.Load (typeof (DiskManualSchemeForDirectory));
			}

		#endregion //constructors
		#region methods

		/// <summary>
		/// Customise the backup instance with any scheme specific values
		/// </summary>
		/// <param name="si"></param>
		/// <param name="mediumLabel"></param>
		protected override void CustomiseBackupInstance (BackupInstance si, string mediumLabel)
			{
			// Every backup instance this scheme produces is tied to a hard drive medium carrying
			// the given label.
			si.LinkedGenericMedium = new HardDrive (mediumLabel);
			}
		#endregion //methods
		}
	#endregion //scheme settings class
	}
