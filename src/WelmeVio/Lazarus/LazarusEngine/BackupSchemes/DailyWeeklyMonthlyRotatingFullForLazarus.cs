/*
 * Adapts the daily/weekly/monthly rotating imaging scheme to backup chains. It holds a
 * LazarusSchemeSettings object and passes the four chain properties straight through to it, so
 * that object's limits apply to every set. Both UI methods take the base controls and give them to
 * LazarusSchemeHelper, which adds the backup-chains control. The settings object is created by the
 * ordinary constructor and, after deserialization, by OnDeserialization only when none was stored.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Portable.Disk;
using WelmeVio.BA.Help;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.Lazarus.LazarusEngine.BackupSchemes
{
	[ClassSetting(ClassSectionType.BackupScheme)]
	[Serializable]
	public class DailyWeeklyMonthlyRotatingFullForLazarus : DailyWeeklyMonthlyRotatingFullForImaging, ILazarusSchemeSettings
	{
		/// <summary>
		/// Persisted as one unit; the four public chain properties dereference it, so it has to be
		/// set before any of them is used.
		/// </summary>
		[Setting] private LazarusSchemeSettings _lazarusSchemeSettings;

		public DailyWeeklyMonthlyRotatingFullForLazarus(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
			Initialize(false);
		}

		public DailyWeeklyMonthlyRotatingFullForLazarus(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			Initialize(true);
		}

		public override bool AllowCustomizeSchemeDetails
		{
			get
			{
				return true;
			}
		}

		public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
		{
			// The base controls keep their order and the chains control is appended after them.
			return LazarusSchemeHelper.UI_GetDestinationControls(this, base.UI_GetDestinationControls(backupDestination));
		}

		public override SettingContainer UI_GetWizardControl()
		{
			return LazarusSchemeHelper.UI_GetWizardControl(this, base.UI_GetWizardControl());
		}

		private void Initialize(bool deserializing)
		{
			// A freshly constructed scheme gets default settings; a deserialized one keeps
			// what was stored, and gets defaults only if nothing was stored.
			if (!deserializing || _lazarusSchemeSettings == null)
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
				// The settings object caps this at its current MaxChainLength, so set
				// MaxChainLength before it.
				_lazarusSchemeSettings.BackupsToKeepAtLeast = value;
			}
		}
	}
}
