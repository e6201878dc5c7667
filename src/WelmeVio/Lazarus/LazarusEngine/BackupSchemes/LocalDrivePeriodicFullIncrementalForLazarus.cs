/*
 * Adapts the local-drive daily imaging scheme to backup chains with a fixed schedule and forces
 * the automatic backup method on every schedule instance. Chain properties pass through to a held
 * LazarusSchemeSettings. Older stored schemes kept the four values as flat fields, now read
 * through the ObsoleteSetting fields; when such a scheme is deserialized without a settings
 * object, Initialize copies them into a new one. Display strings get English defaults in the
 * static constructor before LocalizedSettings.Load.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Fixed.LocalDirectory;
using WelmeVio.BA.Help;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
	[ClassSetting(ClassSectionType.BackupScheme)]
	[Serializable]
	public class LocalDrivePeriodicFullIncrementalForLazarus : LocalDriveDailyForImaging, ILazarusSchemeSettings
	{

		[LocalizedSetting]
		private static string lsName;

		[LocalizedSetting]
		private static string lsDescription;

		[LocalizedSetting]
		private static string lsRecommendedFor;

		public override string UI_RecommendedFor
		{
			get
			{
				return lsRecommendedFor;
			}
		}

		public override string UI_Name
		{
			get
			{
				return lsName;
			}
		}

		public override string UI_BriefDescription
		{
			get
			{
				return lsDescription;
			}
		}

		[Setting] private LazarusSchemeSettings _lazarusSchemeSettings;

		/// <summary>
		/// Within this class these are read only by the migration in Initialize.
		/// </summary>
		[ObsoleteSetting] private int _maxNumberOfChains;
		[ObsoleteSetting] private int _maxChainLength;
		[ObsoleteSetting] private bool _reverseIncremental;
		[ObsoleteSetting] private int _backupsToKeepAtLeast;

		static LocalDrivePeriodicFullIncrementalForLazarus()
		{
			LocalDrivePeriodicFullIncrementalForLazarus.lsName = "Daily";
			LocalDrivePeriodicFullIncrementalForLazarus.lsDescription = "Daily backups";
			LocalDrivePeriodicFullIncrementalForLazarus.lsRecommendedFor = "Recommended for all organizations";
			// Runs after the English defaults are assigned, so any loaded value replaces them.
			LocalizedSettings.Load(typeof(LocalDrivePeriodicFullIncrementalForLazarus));
		}

		public LocalDrivePeriodicFullIncrementalForLazarus(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
			this.Initialize(false);
		}

		public LocalDrivePeriodicFullIncrementalForLazarus(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			// The settings object is supplied here, after base.OnDeserialization, since the
			// deserializing constructor does not create it.
			this.Initialize(true);
		}

		public override bool AllowCustomizeSchemeDetails
		{
			get
			{
				return false;
			}
		}

		public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
		{
			return LazarusSchemeHelper.UI_GetDestinationControls(this, base.UI_GetDestinationControls(backupDestination));
		}

		public override SettingContainer UI_GetWizardControl()
		{
			return LazarusSchemeHelper.UI_GetWizardControl(this, base.UI_GetWizardControl());
		}

		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			base.CustomiseScheduleInstance(si, mediumLabel);
			// Set after the base customization, so it overrides any method the base chose.
			si.Method = BackupMethod.Automatic;
		}

		public override Control UI_GetViewControl()
		{
			return new ViewGraphicBackupSchemeExplanation();
		}

		private void Initialize(bool deserializing)
		{
			if (!deserializing)
			{
				_lazarusSchemeSettings = new LazarusSchemeSettings();
			}
			else if (_lazarusSchemeSettings == null)
			{
				// Order matters: ReverseIncremental goes first so the other setters clamp by the
				// stored mode, and MaxChainLength precedes BackupsToKeepAtLeast, which is capped
				// by it. Stored reverse mode with 3 chains, length 1 and 5 kept becomes 1 chain,
				// length 2 and 2 kept; stored non-reverse zeros all become 1.
				_lazarusSchemeSettings = new LazarusSchemeSettings();
				_lazarusSchemeSettings.ReverseIncremental = _reverseIncremental;
				_lazarusSchemeSettings.MaxNumberOfChains = _maxNumberOfChains;
				_lazarusSchemeSettings.MaxChainLength = _maxChainLength;
				_lazarusSchemeSettings.BackupsToKeepAtLeast = _backupsToKeepAtLeast;
			}
		}

		public int MaxNumberOfChains
		{
			get
			{
				return _lazarusSchemeSettings.MaxNumberOfChains;
			}

			set
			{
				_lazarusSchemeSettings.MaxNumberOfChains = value;
			}
		}

		public int MaxChainLength
		{
			get
			{
				return _lazarusSchemeSettings.MaxChainLength;
			}

			set
			{
				_lazarusSchemeSettings.MaxChainLength = value;
			}
		}

		public bool ReverseIncremental
		{
			get
			{
				return _lazarusSchemeSettings.ReverseIncremental;
			}

			set
			{
				_lazarusSchemeSettings.ReverseIncremental = value;
			}
		}

		public int BackupsToKeepAtLeast
		{
			get
			{
				return _lazarusSchemeSettings.BackupsToKeepAtLeast;
			}

			set
			{
				// Capped at the current MaxChainLength by the settings object.
				_lazarusSchemeSettings.BackupsToKeepAtLeast = value;
			}
		}
	}
}
