using System;
using System.Collections.Generic;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupEngines
{
	/// <summary>
	/// Gathers the report sections of the engines embedded in a backup engine, in the order they
	/// ran. An embedded engine writes to the main engine's destination, so the conditions of its
	/// destination check join the main engine's destination check instead of standing as a
	/// second section.
	/// </summary>
	[Serializable]
	public class EmbeddedEnginesReportSectionsCollection
	{
		private readonly List<BackupReportSection> reportSections = new List<BackupReportSection>();

		public EmbeddedEnginesReportSectionsCollection()
		{
		}

		public EmbeddedEnginesReportSectionsCollection(DestinationCheckSection destinationCheckSection)
		{
			this.DestinationCheckSection = destinationCheckSection;
		}

		/// <summary>
		/// The main engine's destination check; null until the engine has checked its destination.
		/// </summary>
		public DestinationCheckSection DestinationCheckSection { get; set; }

		public void AddBackupReportSections(BackupReportSection[] sections)
		{
			if (sections == null)
			{
				return;
			}
			foreach (BackupReportSection section in sections)
			{
				DestinationCheckSection destinationCheck = section as DestinationCheckSection;
				if (destinationCheck != null && this.DestinationCheckSection != null)
				{
					this.DestinationCheckSection.AddConditions(destinationCheck.Conditions);
				}
				else
				{
					this.reportSections.Add(section);
				}
			}
		}

		/// <summary>
		/// A copy of the sections added so far.
		/// </summary>
		public BackupReportSection[] ReportSections
		{
			get { return this.reportSections.ToArray(); }
		}
	}
}
