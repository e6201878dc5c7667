/*
 * Turns a run-now request for a mailbox export into a RunNowConfiguration that holds a single
 * manual schedule override. The internal overload decides how the export medium is filled. With
 * the UI, the dialog's chosen grouping periods replace the current period; without it, only the
 * current period is exported. The public overload then wraps that medium in a once-off, full,
 * overwrite schedule instance timed from now and the given day start. The daily and embedded
 * exmerge schemes both reach it through the internal overload.
 */
using System;
using System.ServiceModel;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using IDesign;
using System.Xml.Serialization;


using WelmeVio.BA.Properties;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed.Exmerge;

namespace WelmeVio.BA.BackupSchemes.Fixed.Exmerge
{
	public class ExmergeSchemeHelpers
	{
		internal static bool ConfigureRunNow(bool showUI, TimeSpan dayStart, GroupingMethod groupingMethod, out RunNowConfiguration runNowConfiguration)
		{
			ExchangeMailboxDirectoryLocation exchangeMailboxDirectoryLocation = new ExchangeMailboxDirectoryLocation();

			runNowConfiguration = null;

			if (showUI)
			{
				WelmeVio.BA.BackupSchemes.Controls.ExmergeRunNowDialog dlg = new WelmeVio.BA.BackupSchemes.Controls.ExmergeRunNowDialog();
				dlg.GroupingMethod = groupingMethod;
				DialogResult result = dlg.ShowDialog();

				// A cancelled or closed dialog returns false, and runNowConfiguration stays null.
				if (result != DialogResult.OK) return false;

				exchangeMailboxDirectoryLocation.ExportCurrentPeriod = false;
				exchangeMailboxDirectoryLocation.ExportPeriods = dlg.GroupingPeriods;
			}
			else
			{
				exchangeMailboxDirectoryLocation.ExportCurrentPeriod = true;
			}

			runNowConfiguration = ConfigureRunNow(dayStart, exchangeMailboxDirectoryLocation);

			return true;
		}

		public static RunNowConfiguration ConfigureRunNow(TimeSpan dayStart, ExchangeMailboxDirectoryLocation medium)
		{
			RunNowConfiguration runNowConfiguration;

			// The time is read once so the occurrence and the configuration share one instant; the
			// note text reads the clock separately.
			DateTime nowDate = DateTimeEx.Now;

			Scheduling.Occurrence occurrence = new Scheduling.Occurrences.Simple.OneShotDateTimeOccurrence(nowDate, dayStart);

			ScheduleInstance si = new ScheduleInstance(
				ScheduleInstanceMajorType.OnceOff, 0, "Manual backup", string.Empty, BackupMethod.Full,
				BackupMode.Overwrite, FrequencyType.Specific, false, false, occurrence, false, ReportAction.SendStandaloneReport);

			si.LinkedGenericMedium = medium;

			ScheduleOverride scheduleOverride = new ScheduleOverride();
			scheduleOverride.ScheduleInstance = si;
			scheduleOverride.Description = "Manual mailbox export";
			scheduleOverride.Notes = "Initiated by user on " + DateTimeEx.Now.ToString();

			runNowConfiguration = new RunNowConfiguration(nowDate, new ManualOverride[] { scheduleOverride });

			return runNowConfiguration;
		}
	}
}
