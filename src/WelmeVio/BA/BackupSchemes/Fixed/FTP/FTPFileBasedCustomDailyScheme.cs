/*
 * Sets up an FTP form of the fixed file-based custom daily scheme. A new instance replaces its
 * cache with an FTPBackupCache that keeps a count of backups. A deserialized instance takes all of
 * its state from the base. Each schedule instance is linked to an FTPLocation before the base
 * customisation runs, and the backup path stays open to customising.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed.FTP
{
	using WelmeVio.BA.BackupDestinations;
	using WelmeVio.BA.BackupDestinations.Fixed;
	using WelmeVio.BA.BackupEngines;
	using WelmeVio.Globalization;
	using WelmeVio.Settings;
	using System;
	using System.Runtime.Serialization;
	using System.Windows.Forms;

	using System.Security.Cryptography;
	using System.Security.Permissions;
using WelmeVio.BA.BackupSchemes.Fixed.Controls;

	[Serializable()]
	[ClassSetting(WelmeVio.Settings.ClassSectionType.Default)]
	public class FTPFileBasedCustomDailyScheme : FixedFileBasedCustomDailyScheme,
		IFTPScheme
	{
		//****************************************************
		public FTPFileBasedCustomDailyScheme(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
			//	setup default cache
			cache = new FTPBackupCache();

			// Keep-by-count is the chosen policy, so 5 backups is the limit that matches it; the
			// day and size limits below are filled as well.
			cache.Type = BackupCacheType.KeepNumberOfBackups;
			cache.NumberOfBackupsToKeep = 5;
			cache.NumberOfDaysToKeep = 5;
			cache.SizeOfCache = 1000000000L;
		}

		//****************************************************
		public FTPFileBasedCustomDailyScheme(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#region Overrides
		//****************************************************
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			si.LinkedGenericMedium = new FTPLocation();
			// The FTP medium is linked first, so the base step runs with it already in place.
			base.CustomiseScheduleInstance(si, mediumLabel);
		}
		#endregion

		#region IFileBasedScheme Members

		//****************************************************
		public override bool AllowCustomiseBackupPath
		{
			get
			{
				return true;
			}
		}

		#endregion
	}
}
