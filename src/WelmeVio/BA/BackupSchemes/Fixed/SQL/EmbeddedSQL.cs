/*
 * Embedded SQL scheme that holds its own SQL backup cache and turns a parent runtime instance into
 * a full overwrite backup aimed at a SQL directory location. Init creates the cache only when it
 * is absent. Init runs both after default construction and after deserialization, so a restored
 * instance without a cache still gets one. The same cache is exposed through the Cache property
 * and GetBackupCache.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed.SQL
{
	using System;
	using System.Windows.Forms;
	using System.Runtime.Serialization;

	using WelmeVio.BA.BackupSchemes;
	using WelmeVio.BA.BackupDestinations;
	using WelmeVio.Scheduling;
	using WelmeVio.Windows.Forms.Components;	
	using WelmeVio.BA.BackupSchemes.Controls;
	using WelmeVio.BA.BackupSchemes.Fixed.Controls;
	using WelmeVio.BA.BackupDestinations.Fixed.SQL;

	using WelmeVio.Globalization;
	using WelmeVio.Settings;

	[Serializable]
	[ClassSetting( ClassSectionType.STATIC  )]
	public class EmbeddedSQL : EmbeddedScheme, ICacheScheme
	{
		#region Settings Variables

		[Setting]
		private SQLBackupCache cache;

		#endregion
		
		public SQLBackupCache Cache
		{
			get
			{
				return cache;
			}
		}

		public EmbeddedSQL() : base()
		{
			Init();
		}

		public EmbeddedSQL(SerializationInfo info, StreamingContext context) : base(info,context)
		{}

		/// <summary>
		/// The base deserialization runs first, and only then is a null cache filled in.
		/// </summary>
		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			Init();
		}
		private void Init()
		{
			if (cache==null)
				cache = new SQLBackupCache(true);
		}

		public override RuntimeInstance GetRuntimeInstance( RuntimeInstance parentInstance )
		{
			// The result starts as a clone of the parent, so any field not set below keeps
			// whatever the clone carries from it.
			RuntimeInstance ret = parentInstance.Clone();

			// Every runtime instance produced here has an empty path, full method, overwrite mode,
			// specific frequency, no eject, no report and a new SQL directory location, whatever
			// the parent held.
			ret.BackupPath           = "";
			ret.Method               = BackupMethod.Full;
			ret.Mode                 = BackupMode.Overwrite;
			ret.FrequencyType        = FrequencyType.Specific;
			ret.EjectAfterBackup     = false;
			ret.ReportAction         = ReportAction.DoNothing;
			ret.LinkedGenericMedium  = new SQLDirectoryLocation();

			return ret;
		}

		public override bool ConfigureRunNow( bool showUI, out RunNowConfiguration runNowConfiguration )
		{
			throw new Exception("We have not implemented the Run Now for the Embedded SQL engine yet!");
		}

		#region ICacheScheme
		
		public BackupCache GetBackupCache()
		{
			return cache;
		}

		#endregion

	}
}
