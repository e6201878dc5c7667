using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using WelmeVio.FileCatalogue.BackupManagement;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.VSSInterop;

namespace WelmeVio.BA.BackupReporting
{
	/// <summary>
	/// The report of the applications backed up through VSS: the writers and components the
	/// snapshot took in (it is the copy's VSS backup reporter), and from the Hyper-V writer's
	/// components the Hyper-V section of the report.
	/// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.LocalJSON)]
	public class VssApplicationsSection : BackupReportSection, IVssBackupReporter
	{
		[LocalizedSetting]
		static private string lsName = "VSS applications";
		public override string ShortName { get { return lsName; } }

		[LocalizedSetting]
		static private string lsWriterLine = "{0}: {1}";

		[LocalizedSetting]
		static private string lsHyperVEventLogError = "Hyper-V event log, {0}: {1}";

		private const string HyperVEventLog = "Microsoft-Windows-Hyper-V-VMMS-Admin";

		[Setting] private string[] writers = new string[0];
		[Setting] private string[] components = new string[0];
		[NonSetting] private readonly bool systemStateSelected;
		[NonSetting] private readonly bool destinationSupportsGranularRestore = true;
		[NonSetting] private readonly List<HyperVSection.GuestInfo> guests = new List<HyperVSection.GuestInfo>();
		[NonSetting] private readonly List<BackupCondition> hyperVConditions = new List<BackupCondition>();
		[NonSetting] private readonly List<Tuple<Guid, string, bool>> writerNames = new List<Tuple<Guid, string, bool>>();
		[NonSetting] private readonly List<IComponentWithCaption> componentsTaken = new List<IComponentWithCaption>();

		static VssApplicationsSection()
		{
			LocalizedSettings.Load(typeof(VssApplicationsSection));
		}

		/// <param name="systemStateSelected">The system state was selected: its writers are listed too.</param>
		/// <param name="destinationSupportsGranularRestore">Guests can be restored file by file from this destination (not from tape).</param>
		public VssApplicationsSection(bool systemStateSelected, bool destinationSupportsGranularRestore = true)
		{
			this.systemStateSelected = systemStateSelected;
			this.destinationSupportsGranularRestore = destinationSupportsGranularRestore;
		}

		public VssApplicationsSection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Every writer is kept for GetAllWriterNames; a system state writer is listed in the
		/// report only where the system state was selected.
		/// </summary>
		public void AddWriter(Guid writerId, string writerName, bool isSystemStateWriter)
		{
			lock (guests)
			{
				writerNames.Add(Tuple.Create(writerId, writerName, isSystemStateWriter));
				if (isSystemStateWriter && !systemStateSelected)
					return;
				writers = writers.Concat(new[] { writerName }).ToArray();
			}
		}

		/// <summary>
		/// The writers the snapshot took in, in the order they came: id, name and whether it is a
		/// system state writer (for the backup's catalogue; empty once the section was read back).
		/// </summary>
		public IEnumerable<Tuple<Guid, string, bool>> GetAllWriterNames()
		{
			lock (guests)
				return writerNames.ToArray();
		}

		/// <summary>
		/// The components the snapshot took in, in the order they came (for the backup's
		/// catalogue; empty once the section was read back).
		/// </summary>
		public IEnumerable<IComponentWithCaption> GetAllComponents()
		{
			lock (guests)
				return componentsTaken.ToArray();
		}

		public void AddComponent(IComponentInfo componentInfo, VssSuccessStatus success)
		{
			lock (guests)
			{
				componentsTaken.Add(componentInfo);
				components = components.Concat(new[] { String.Format(lsWriterLine, componentInfo.Caption ?? componentInfo.ComponentName, success) }).ToArray();
				if (componentInfo.WriterId == WelmeVio.Replicator.VssFactory.VssApplicationSupport.WriterGuids.HyperV)
					guests.Add(new HyperVSection.GuestInfo(
						componentInfo.Caption ?? componentInfo.ComponentName,
						success == VssSuccessStatus.All ? GuestStatus.Succeeded : success == VssSuccessStatus.Some ? GuestStatus.Warnings : GuestStatus.Failed,
						GuestSize(componentInfo),
						destinationSupportsGranularRestore, false, false, false));
			}
		}

		/// <summary>
		/// The size of a guest: its files (disks, configuration) as the writer lists them.
		/// </summary>
		private static ulong GuestSize(IComponentInfo componentInfo)
		{
			ulong size = 0;
			foreach (WriterMetadata.FileDesc file in componentInfo.Files)
			{
				string path = System.IO.Path.Combine(file.Path, file.FileSpec);
				if (System.IO.File.Exists(path))
					size += (ulong)new System.IO.FileInfo(path).Length;
			}
			return size;
		}

		public bool IsEmpty
		{
			get { return writers.Length == 0 && components.Length == 0; }
		}

		public override bool IsSectionEmpty
		{
			get { return IsEmpty && base.IsSectionEmpty; }
		}

		public void AddHyperVCondition(BackupCondition condition)
		{
			lock (guests)
				hyperVConditions.Add(condition);
		}

		/// <summary>
		/// Errors the Hyper-V management service logged since the backup started become a
		/// condition of the Hyper-V section.
		/// </summary>
		public void CheckHyperVEventLogForErrors(DateTime since)
		{
			if (!EventLog.Exists(HyperVEventLog))
				return;
			var errors = new StringBuilder();
			using (var log = new EventLog(HyperVEventLog))
				foreach (EventLogEntry entry in log.Entries)
					if (entry.EntryType == EventLogEntryType.Error && entry.TimeGenerated >= since)
						errors.AppendLine(String.Format(lsHyperVEventLogError, entry.TimeGenerated, entry.Message));
			if (errors.Length > 0)
				AddHyperVCondition(new BackupCondition(BackupConditionSeverity.MajorWarning, BackupConditionEnum.HYPERV_GUESTS_REPORTED_ERRORS, errors.ToString(), HyperVEventLog));
		}

		/// <summary>
		/// The Hyper-V section of the report, when the backup took in guests or met Hyper-V
		/// problems; the guests' sizes come from the backup's catalogue summary.
		/// </summary>
		public Maybe<HyperVSection> GenerateHyperVReportSection(BackupSummary summary, bool rapidVMRecoveryAvailable = false)
		{
			lock (guests)
			{
				if (guests.Count == 0 && hyperVConditions.Count == 0)
					return Maybe<HyperVSection>.Nothing;
				foreach (HyperVSection.GuestInfo guest in guests)
				{
					guest.RapidVMRecoveryAvailabe = rapidVMRecoveryAvailable;
					if (summary != null && summary.HyperVGuest != null && !summary.HyperVGuest.Any(g => g.GuestName == guest.GuestName) && guest.GuestStatus == GuestStatus.Succeeded)
						guest.GuestStatus = GuestStatus.Warnings;
				}
				return Maybe<HyperVSection>.Just(new HyperVSection(guests, hyperVConditions, destinationSupportsGranularRestore));
			}
		}

		public override string ToPlainText()
		{
			var text = new StringBuilder(base.ToPlainText());
			foreach (string writer in writers)
				text.AppendLine(writer);
			foreach (string component in components)
				text.AppendLine(component);
			return text.ToString();
		}
	}
}
