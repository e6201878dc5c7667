using System;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.Cloud
{
	/// <summary>
	/// Process-wide singleton stored under HKLM. The fields marked Setting are persisted by
	/// SettingsBase.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.HKLM)]
	public class CloudConfiguration : SettingsBase
	{
		[NonSetting]
		private static readonly CloudConfiguration Instance;

		/// <summary>
		/// The configuration group of the cloud settings, where the request limiter's values are read.
		/// </summary>
		public const string Config_URI_CloudLimiterConfig = nameof(CloudConfiguration);

		[Setting]
		bool garbageCollectionEnabled;

		[Setting]
		bool garbageCollectionDefaultEnableStatus;

		[Setting]
		bool garbageCollectionDefaultEnableStatusSet;

		[Setting]
		CloudLimiterConfig _limiterConfig;

		static CloudConfiguration()
		{
			// The instance is created before the static settings load. Reordering would run
			// StaticSettings.Load before the instance exists.
			Instance = new CloudConfiguration();

			StaticSettings.Load(typeof(CloudConfiguration));
		}

		/// <summary>
		/// Prevents instantiation outside this class.
		/// </summary>
		private CloudConfiguration() : base()
		{
			base.LoadSettings();
		}

		/// <summary>
		/// Custom de-serialization code.
		/// </summary>
		public CloudConfiguration
			(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public static CloudConfiguration GetInstance()
		{
			return Instance;
		}

		public void Load()
		{
			base.LoadSettings();
		}

		public void Save()
		{
			SaveSettings();
		}

		/// <summary>
		/// After deserialization, the upgrade check runs and may save the settings, because
		/// SaveOnSettingsUpgrade is true.
		/// </summary>
		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			Init();
		}

		public bool GarbageCollectionEnabled
		{
			get
			{
				return garbageCollectionEnabled;
			}
			set
			{
				garbageCollectionEnabled = value;
			}
		}

		public bool GarbageCollectionDefaultEnableStatus
		{
			get
			{
				return garbageCollectionDefaultEnableStatus;
			}
			set
			{
				this.garbageCollectionDefaultEnableStatus = value;
			}
		}

		public bool GarbageCollectionDefaultEnableStatusSet
		{
			get
			{
				return garbageCollectionDefaultEnableStatusSet;
			}
			set
			{
				this.garbageCollectionDefaultEnableStatusSet = value;
			}
		}

		public CloudLimiterConfig LimiterConfig
		{
			get
			{
				return _limiterConfig;
			}
			set
			{
				_limiterConfig = value;
			}
		}

		private void Init()
		{
			base.CheckSettingsUpgrade();
		}

		#region ISettingsObject Members
		/// <summary>
		/// Raising this number makes the next load call HandleSettingsUpgrade. Add the upgrade
		/// steps for the new version there.
		/// </summary>
		public override int CurrentSettingsVersion
		{
			get
			{
				return 1;
			}
		}

		protected override bool SaveOnSettingsUpgrade
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Handle all upgrade actions for all versions here.
		/// </summary>
		/// <returns>Return true if the settings object has been modified, so it needs to be saved.</returns>
		protected override bool HandleSettingsUpgrade()
		{
			bool save = false;

			save |= base.HandleSettingsUpgrade();

			return save;
		}
		#endregion
	}
}
