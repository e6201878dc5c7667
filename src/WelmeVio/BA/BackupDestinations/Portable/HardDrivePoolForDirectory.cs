using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations.Portable.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Portable.Disk;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Portable
{
	/// <summary>
	/// External disks for directory-based (file copy) backups.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.DestinationBackup)]
	public class HardDrivePoolForDirectory : HardDrivePool
	{
		public HardDrivePoolForDirectory(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions)
			: base(engineCapabilities, howToTestOptions)
		{
		}

		public HardDrivePoolForDirectory(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		static HardDrivePoolForDirectory()
		{
			StaticSettings.Load(typeof(HardDrivePoolForDirectory));
		}

		protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
		{
			List<ExpandableSettingControl> result = new List<ExpandableSettingControl>();
			string help = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.removableFileProtection);
			result.Add(new HardDrivePoolOptionsControl(this).ToExpandableControl(help));
			// The media check panel is shown only when configuring a backup.
			if (options.DestinationUIContextKind == DestinationUIContextKind.Backup)
			{
				result.Add(new MediaCheckOptionsControlNew(MediaCheckOptions).ToExpandableControl(help));
			}
			return result.ToArray();
		}

		public override BackupScheme[] GetBackupSchemes()
		{
			BackupScheme[] result = new BackupScheme[]
			{
				new DailyRotatingFullForDirectory(engineCapabilities),
				new DailyWeeklyRotatingFullForDirectory(engineCapabilities),
				new DailyWeeklyMonthlyRotatingFullForDirectory(engineCapabilities),
				new DailyBackupWeeklyRotatingForDirectory(engineCapabilities),
				new MonthBasedArchiveForDirectory(engineCapabilities),
				new DiskDirectoryBasedCustomDailyScheme(engineCapabilities),
				new DiskManualSchemeForDirectory(engineCapabilities),
			};
			foreach (BackupScheme scheme in result)
				scheme.UI_MediaIconEnum = WelmeVio.BA.Images.MediaImagesType.hardDrive;
			return result;
		}

		public override GenericMedium CreateTestGenericMedium()
		{
			return new HardDrive("TEST");
		}

		protected override void Initialize(bool deserializing)
		{
			base.Initialize(deserializing);
			myActions = new CActions(this);
		}

		[Serializable]
		protected new class CActions : HardDrivePool.CActions
		{
			private HardDrivePoolForDirectory dest;

			public CActions(HardDrivePoolForDirectory dest)
				: base(dest)
			{
				this.dest = dest;
			}

			public override bool SupportsMediaUsage
			{
				get { return true; }
			}

			public override MediaUsageSection MediaUsage(GenericMedium medium, ulong bytesReportedByEngine)
			{
				// Null when the scheme is not directory based; then the usage is a plain section
				// and the backups are not mirrored.
				IDirectoryBasedScheme ibs = dest.BackupScheme as IDirectoryBasedScheme;
				MediaUsageSection result = ibs != null && ibs.UseHardLinks ? new SingleInstanceStoreMediaUsageSection() : new MediaUsageSection();
				result.MediaUsageWarningThreshold = dest.MediaUsageWarningThreshold;
				result.Header = string.Format(MediaUsageSection.lsDefaultHeaderFormat, dest.DestinationPath);
				Helper_AddMediaUsageContentForDirectory(result, ibs != null && ibs.IsMirrorMode, dest.DestinationPath);
				result.Status = BackupReportStatus.Success;
				Helper_AddMediaUsageWarning(result, medium, dest.DestinationPath, dest.engineCapabilities.BackupFileExtension);
				return result;
			}
		}
	}
}
