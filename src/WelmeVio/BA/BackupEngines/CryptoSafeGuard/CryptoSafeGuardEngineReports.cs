/*
 * Holds the report sections of one engine run and exposes the non-null ones as an array.
 */
using System;
using System.Collections.Generic;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupEngines.CryptoSafeGuard
{
	[Serializable]
	internal class CryptoSafeGuardEngineReports
	{
		public LicenseSection LicenseSection;
		public ExceptionSection Exceptions;
		public ImageSection Image;
		public CryptoSafeGuardSection CryptoSafeGuardSection;

		/// <summary>
		/// Rebuilt on every read: only the license section and then the engine section are
		/// considered, and a null one is left out, so the array holds zero to two entries.
		/// </summary>
		public BackupReportSection[] BackupReportSections
		{
			get
			{
				return GetBackupReportSections();
			}
		}

		private BackupReportSection[] GetBackupReportSections()
		{
			var sections = new List<BackupReportSection>();

			AddNonNullSection(sections, LicenseSection);
			AddNonNullSection(sections, CryptoSafeGuardSection);

			return sections.ToArray();
		}

		private void AddNonNullSection(IList<BackupReportSection> sections, BackupReportSection section)
		{
			if (section != null)
			{
				sections.Add(section);
			}
		}

		/// <summary>
		/// A null collection adds nothing, and null elements inside it are dropped one by one by
		/// the single-section overload.
		/// </summary>
		private void AddNonNullSection(IList<BackupReportSection> sections, IEnumerable<BackupReportSection> newSections)
		{
			if (newSections != null)
			{
				foreach (var section in newSections)
				{
					AddNonNullSection(sections, section);
				}
			}
		}
	}
}
