using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupDestinations.Portable
{
	/// <summary>
	/// A QuikStor drive: removable cartridges in a drive that stays attached. The file,
	/// directory and imaging variants add their schemes and media usage.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.Storage)]
	public abstract class QuikStorDrive : RemovableDiskDrive
	{
		[LocalizedSetting]
		static string lsName = "QuikStor";

		[LocalizedSetting]
		static string lsDescriptionLong = "QuikStor removable cartridge drive";

		[LocalizedSetting]
		static string lsDescriptionShort = "QuikStor drive";

		/// <summary>
		/// Title of the drive options panel.
		/// </summary>
		[LocalizedSetting]
		protected static string lsOptionsTitle = "QuikStor options";

		static QuikStorDrive()
		{
			StaticSettings.Load(typeof(QuikStorDrive));
		}

		public QuikStorDrive(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions)
			: base(engineCapabilities, howToTestOptions)
		{
		}

		public QuikStorDrive(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override DestinationType DestinationType
		{
			get { return DestinationType.QuikstorDrive; }
		}

		public override string UI_Name { get { return lsName; } }
		public override string UI_DescriptionLong { get { return lsDescriptionLong; } }
		public override string UI_DescriptionShort { get { return lsDescriptionShort; } }

		// A QuikStor drive keeps no encryption settings of its own (the imaging variant strips older ones).
		public virtual bool IsEncryptionEnabled => false;
		public virtual bool IsEncryptionPasswordEmpty => true;
		protected bool RemoveEncryptionSettings() => !IsEncryptionEnabled;

		public override GenericMedium CreateTestGenericMedium()
		{
			return new QuikStorCartridge("TEST");
		}

		/// <summary>
		/// The actions of a QuikStor drive: those of a hard drive pool (eject, prepare, medium
		/// check, destination check).
		/// </summary>
		[Serializable]
		protected new abstract class CActions : HardDrivePool.CActions
		{
			public CActions(QuikStorDrive dest)
				: base(dest)
			{
			}
		}
	}
}
