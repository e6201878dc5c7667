/*
 * Adapts the daily iSCSI imaging scheme to backup chains with a fixed schedule: chain properties
 * pass through to a held LazarusSchemeSettings, customizing scheme details is turned off, and
 * every schedule instance is forced to the automatic backup method. Display strings come from
 * static fields that the static constructor fills with English text and then hands to
 * LocalizedSettings.Load. The UI methods add the backup-chains control through
 * LazarusSchemeHelper.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed.ISCSI;
using WelmeVio.BA.Help;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using System.Windows.Forms;
using WelmeVio.BA.BackupSchemes.Controls;

namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
	[ClassSetting(ClassSectionType.BackupScheme)]
	[Serializable]
	public class ISCSIDailyForLazarus : ISCSIDailyForImaging, ILazarusSchemeSettings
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
		/// The English strings are assigned before LocalizedSettings.Load runs, so any value it
		/// loads replaces them.
		/// </summary>
		static ISCSIDailyForLazarus()
		{
			ISCSIDailyForLazarus.lsName = "Daily";
			ISCSIDailyForLazarus.lsDescription = "Daily backups";
			ISCSIDailyForLazarus.lsRecommendedFor = "Recommended for all organizations";
			LocalizedSettings.Load(typeof(ISCSIDailyForLazarus));
		}

		public ISCSIDailyForLazarus(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
			this.Initialize(false);
		}

		public ISCSIDailyForLazarus(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// The deserializing constructor leaves the settings object alone; it is supplied here,
		/// after base.OnDeserialization.
		/// </summary>
		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			this.Initialize(true);
		}

		public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
		{
			return LazarusSchemeHelper.UI_GetDestinationControls(this, base.UI_GetDestinationControls(backupDestination));
		}

		public override SettingContainer UI_GetWizardControl()
		{
			return LazarusSchemeHelper.UI_GetWizardControl(this, base.UI_GetWizardControl());
		}

		public override bool AllowCustomizeSchemeDetails
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The base customization runs first, so the Automatic method set after it overrides
		/// whatever the base chose.
		/// </summary>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			base.CustomiseScheduleInstance(si, mediumLabel);
			si.Method = BackupMethod.Automatic;
		}

		public override Control UI_GetViewControl()
		{
			// A new explanation control is built on each call.
			return new ViewGraphicBackupSchemeExplanation();
		}

		private void Initialize(bool deserializing)
		{
			// Both branches create defaults; a stored settings object survives only when
			// deserializing. No flat legacy values are migrated here.
			if (!deserializing)
			{
				_lazarusSchemeSettings = new LazarusSchemeSettings();
			}
			else if (_lazarusSchemeSettings == null)
			{
				_lazarusSchemeSettings = new LazarusSchemeSettings();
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
				// Capped by the settings object at its current MaxChainLength.
				_lazarusSchemeSettings.BackupsToKeepAtLeast = value;
			}
		}
	}
}
