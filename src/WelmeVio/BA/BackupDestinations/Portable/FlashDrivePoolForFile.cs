using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations.Portable
{
	/// <summary>
	/// USB flash drives for file backups: an external disk pool whose media are flash drives.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.DestinationBackup)]
	public class FlashDrivePoolForFile : HardDrivePoolForFile
	{
		[LocalizedSetting]
		static string lsName = "USB flash drive";

		[LocalizedSetting]
		static string lsDescriptionLong = "USB flash drives and memory sticks";

		[LocalizedSetting]
		static string lsDescriptionShort = "USB flash drive";

		static FlashDrivePoolForFile()
		{
			StaticSettings.Load(typeof(FlashDrivePoolForFile));
		}

		public FlashDrivePoolForFile(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions)
			: base(engineCapabilities, howToTestOptions)
		{
		}

		public FlashDrivePoolForFile(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override DestinationType DestinationType
		{
			get { return DestinationType.FlashDrive; }
		}

		public override string UI_Name { get { return lsName; } }
		public override string UI_DescriptionLong { get { return lsDescriptionLong; } }
		public override string UI_DescriptionShort { get { return lsDescriptionShort; } }

		public override BackupScheme[] GetBackupSchemes()
		{
			BackupScheme[] result = base.GetBackupSchemes();
			foreach (BackupScheme scheme in result)
				scheme.UI_MediaIconEnum = WelmeVio.BA.Images.MediaImagesType.FlashDrive;
			return result;
		}
	}
}
