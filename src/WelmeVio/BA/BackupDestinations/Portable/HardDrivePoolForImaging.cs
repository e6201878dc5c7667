using System;
using System.Collections.Generic;
using System.IO;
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
	/// External disks for system images; the image goes straight to the destination path (no
	/// subdirectory, no network share, no NTFS compression), and the destination's file system is
	/// checked before a backup.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.DestinationBackup)]
	public class HardDrivePoolForImaging : HardDrivePool, IBackupDestinationForImaging
	{
		public HardDrivePoolForImaging(EngineCapabilities engineCapabilities, IHowExecuteOptions howToTestOptions)
			: base(engineCapabilities, howToTestOptions)
		{
		}

		public HardDrivePoolForImaging(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		static HardDrivePoolForImaging()
		{
			StaticSettings.Load(typeof(HardDrivePoolForImaging));
		}

		public override bool AllowsNTFSCompression
		{
			get { return false; }
		}

		public override bool AllowsNetworkConnection
		{
			get { return false; }
		}

		public bool SupportsFilesAndFoldersSelections
		{
			get { return false; }
		}

		public bool UseAllAvailableSpaceActive
		{
			get { return false; }
			set { throw new NotSupportedException(); }
		}

		protected internal override ExpandableSettingControl[] UIGetDestinationControls(GetDestinationControlsOptions options)
		{
			List<ExpandableSettingControl> result = new List<ExpandableSettingControl>();
			string help = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Destination.removableSystemProtection);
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
				new DailyRotatingFullForImaging(engineCapabilities),
				new DailyWeeklyRotatingFullForImaging(engineCapabilities),
				new DailyWeeklyMonthlyRotatingFullForImaging(engineCapabilities),
				new DailyBackupWeeklyRotatingForImaging(engineCapabilities),
				new MonthBasedArchiveForImaging(engineCapabilities),
				new DiskImagingCustomDailyScheme(engineCapabilities),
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
			// Image backups are written directly to the destination path.
			_allowsSubdirectory = false;
		}

		[Serializable]
		protected new class CActions : HardDrivePool.CActions, IWinImageDestinationActions
		{
			HardDrivePoolForImaging dest;
			string[] backupVersions;

			public CActions(HardDrivePoolForImaging dest)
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
				return ImagingDestinationHelper.GetMediaUsage(dest, backupVersions);
			}

			public override DestinationCheckSection DestinationCheck(DestinationCheckArgs checkArgs)
			{
				if (checkArgs == null)
					throw new ArgumentNullException("checkArgs");

				DestinationCheckSection retVal = base.DestinationCheck(checkArgs);

				// Once the disk check has major warnings or worse, its result stands.
				if (retVal.Status >= BackupReportStatus.MajorWarnings)
					return retVal;

				// The file-system check runs only for a wrapped destination check.
				if (0 != (checkArgs.CheckMode & DestinationCheckMode.WrappedDestination))
					try
					{
						return Helper_DestinationFileSystemCheck(dest.DestinationPath, retVal);
					}
					catch (DirectoryNotFoundException)
					{ }

				return retVal;
			}

			public string[] BackupVersions
			{
				set { backupVersions = value; }
			}
		}
	}
}
