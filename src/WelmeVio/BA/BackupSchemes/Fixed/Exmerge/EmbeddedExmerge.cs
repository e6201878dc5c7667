using System;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Settings;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Fixed.Exmerge;

namespace WelmeVio.BA.BackupSchemes.Fixed.Exmerge
{
	/// <summary>
	/// Exmerge scheme run inside another job's engine. It turns the parent's runtime instance into
	/// a mailbox export.
	/// </summary>
	[ClassSetting(ClassSectionType.Full)]
	[Serializable]
	public class EmbeddedExmerge : EmbeddedScheme
	{
		/// <summary>
		/// Not saved as a setting. The constructor default of Quarterly applies only to newly built
		/// objects, not deserialized ones.
		/// </summary>
		[NonSetting]
		GroupingMethod groupingMethod;

		public GroupingMethod GroupingMethod
		{
			set
			{
				groupingMethod = value;
			}
		}

		public EmbeddedExmerge()
		{
			groupingMethod = GroupingMethod.Quarterly;
		}

		public EmbeddedExmerge(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override RuntimeInstance GetRuntimeInstance(RuntimeInstance parentInstance)
		{
			// A parent that already carries a mailbox location came from a run now configuration
			// and is returned unchanged.
			if (parentInstance.LinkedGenericMedium is ExchangeMailboxDirectoryLocation)
			{
				//This is the run now as embedded case. Just run it as it is
				return parentInstance;
			}
			else
			{
				// Works on a clone so the parent instance keeps its own path, method and mode.
				RuntimeInstance result = parentInstance.Clone();
				// The export location supplies the output folder, so the parent's backup path is
				// cleared.
				result.BackupPath = "";
				result.Method = BackupMethod.Automatic;
				result.Mode = BackupMode.Merge;

				ExchangeMailboxDirectoryLocation exchangeMailboxDirectoryLocation = new ExchangeMailboxDirectoryLocation();
				exchangeMailboxDirectoryLocation.ExportCurrentPeriod = true;
				result.LinkedGenericMedium = exchangeMailboxDirectoryLocation;

				return result;
			}
		}

		/// <summary>
		/// Shows the configuration UI for run now backups
		/// </summary>
		/// <param name="showUI">If false, the UI is not actually shown, and the previous configuration is used</param>
		/// <param name="runNowConfiguration">can return null</param>
		/// <returns>false if the user cancelled</returns>
		public override bool ConfigureRunNow(bool showUI, out RunNowConfiguration runNowConfiguration)
		{
			// Embedded schemes have no schedule of their own, so a fixed 6-hour day start is used
			// in place of DayStart.
			if (ExmergeSchemeHelpers.ConfigureRunNow(showUI, TimeSpan.FromHours(6), groupingMethod, out runNowConfiguration))
			{
				// A cancelled or empty configuration has no override to mark, so it is reported as
				// not run.
				if (runNowConfiguration == null || runNowConfiguration.OverridesToAdd == null || runNowConfiguration.OverridesToAdd.Count == 0) return false;

				// Only the first override is changed. The helper always builds exactly one.
				ScheduleOverride scheduleOverride = new System.Collections.ArrayList(runNowConfiguration.OverridesToAdd)[0] as ScheduleOverride;
				scheduleOverride.ScheduleInstance.BackupExecutionType = BackupExecutionType.EmbeddedEngineBackup;
				scheduleOverride.ScheduleInstance.EmbeddedEngineType = BackupEngineType.ExmergeEngine;

				return true;
			}

			return false;
		}
	}
}
