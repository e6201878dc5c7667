/*
 * Gathers the report sections produced by a Lazarus backup run, one field per kind of section, and
 * turns them into the ordered array a report reader receives. Every read of BackupReportSections
 * rebuilds that array from the fields. Null sections are skipped, and an empty VSS applications
 * section is left out. The recovery, restore and restore-test sections appear only when the image
 * section ended in success or warnings. Before the array is returned, each chosen section is
 * passed its own CachedBackupConditions through AddConditions, on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.Lazarus.LazarusEngine
{
	[Serializable]
	class LazarusEngineReports
	{
		public LicenseSection LicenseSection;
		public DestinationCheckSection DestinationCheck;

		public ExceptionSection Exceptions;
		public ImageSection Image;
		public ExchangeCheckSection ExchangeCheck;
		public BackedUpItemsSection BackedUpItems;
        public IEnumerable<MediaUsageSection> MediaUsage;

        public RecoverySection Recovery;
		public RestoreSection Restore;
		public RestoreTestSection RestoreTest;
		
		public VssApplicationsSection VssApplications;
		public HyperVSection HyperV;
		public CryptoSafeGuardSection CryptoSafeGuardSection;
		public DeleteOldBackupsSection DeleteOldBackups;
		public ForensicSection ForensicSection;

		public BackupReportSection[] BackupReportSections
		{
			get
			{
				return GetBackupReportSections();
			}
		}

		private BackupReportSection[] GetBackupReportSections()
		{
			List<BackupReportSection> sections = new List<BackupReportSection>();

            // A null Image, or any status other than Success, MinorWarnings or MajorWarnings,
            // gives false; then Recovery, Restore and RestoreTest are dropped even when they are
            // set.
            bool imageCompletedSuccesfully = Image != null && (Image.Status == BackupReportStatus.Success || Image.Status == BackupReportStatus.MinorWarnings || Image.Status == BackupReportStatus.MajorWarnings);

			// The order of these calls is the order of the returned array: exceptions first, then
			// destination check, license, Exchange check and so on.
			AddNonNullSection(sections, Exceptions);
			AddNonNullSection(sections, DestinationCheck);
			AddNonNullSection(sections, LicenseSection);
			AddNonNullSection(sections, ExchangeCheck);
			AddNonNullSection(sections, DeleteOldBackups);
            // Goes to the IEnumerable overload, so a null MediaUsage and null entries inside it
            // are both skipped.
            AddNonNullSection(sections, MediaUsage);
            AddNonNullSection(sections, Image);
            AddNonNullSection(sections, BackedUpItems);

			if (VssApplications != null && !VssApplications.IsEmpty)
			{
				sections.Add(VssApplications);
			}
            
			AddNonNullSection(sections, HyperV);
			AddNonNullSection(sections, CryptoSafeGuardSection);
			AddNonNullSection(sections, ForensicSection);

			if (imageCompletedSuccesfully)
			{
				AddNonNullSection(sections, Recovery);
				AddNonNullSection(sections, Restore);
				AddNonNullSection(sections, RestoreTest);
			}
			
			// Runs each time the property is read, not once per instance.
			foreach (var section in sections)
				section.AddConditions(section.CachedBackupConditions);
			
			return sections.ToArray();
		}

		private void AddNonNullSection(IList<BackupReportSection> sections, BackupReportSection section)
		{
			if (section != null)
			{
				sections.Add(section);
			}
		}

        private void AddNonNullSection(IList<BackupReportSection> sections, IEnumerable<BackupReportSection> newSections)
        {
            if (newSections != null)
            {
                foreach (var section in newSections)
                    AddNonNullSection(sections, section);
            }
        }
    }

}
