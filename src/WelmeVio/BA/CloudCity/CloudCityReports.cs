/*
 * Collects the optional sections of a cloud backup report and flattens them into one array in a
 * fixed order, attaching each section's cached conditions as it goes.
 */
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.Core;
using WelmeVio.Functional;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.BA.CloudCity
{
	[Serializable]
	internal class CloudCityReports
	{
		public CloudCityReports() { }

		public BackupReportSection[] BackupReportSections
		{
			get
			{
				// Of the VSS application sections, only the last non-empty one is kept; if every
				// one is empty, the report gets no VSS section.
				var vssApplicationsSection = Maybe<VssApplicationsSection>.Nothing;
				foreach (var vssAppSection in VssApplications)
				{
					if (!vssAppSection.IsEmpty)
					{
						vssApplicationsSection = vssAppSection;
					}
				}

				// The order of this list is the order of the sections in the result; a Nothing
				// entry adds no section, and MediaUsage, which has no initializer and may still be
				// null, is dropped by the null filter.
				var result = new IEnumerable<BackupReportSection>[]
				{
					LicenseSection,
					ExchangeCheck,
					HyperVSection,
					DestinationCheckSection,
					MediaUsage,
					CloudReport,
					vssApplicationsSection,
					Exceptions,
					RecoverSection,
					Restore,
					CryptoSafeGuardSection,
					ForensicSection,
				}
				.Where(section => section != null)
				.Flatten()
				.ToArray();

				// The getter rebuilds the array on every read, so each read calls AddConditions
				// again on the same section objects.
				foreach (var section in result)
				{
					section.AddConditions(section.CachedBackupConditions);
				}

				return result;
			}
		}

		/// <summary>
		/// Unlike the other fields this can hold several sections and starts out null rather than
		/// empty.
		/// </summary>
		public IEnumerable<MediaUsageSection> MediaUsage;
		public Maybe<LicenseSection> LicenseSection = Maybe<LicenseSection>.Nothing;
		public Maybe<CloudCitySection> CloudReport = Maybe<CloudCitySection>.Nothing;
		public Maybe<VssApplicationsSection> VssApplications = Maybe<VssApplicationsSection>.Nothing;
		public Maybe<ExceptionSection> Exceptions = Maybe<ExceptionSection>.Nothing;
		public Maybe<ExchangeCheckSection> ExchangeCheck = Maybe<ExchangeCheckSection>.Nothing;
		public Maybe<DestinationCheckSection> DestinationCheckSection = Maybe<DestinationCheckSection>.Nothing;
		public Maybe<RestoreSection> Restore = Maybe<RestoreSection>.Nothing;
		public Maybe<HyperVSection> HyperVSection = Maybe<HyperVSection>.Nothing;
		public Maybe<CryptoSafeGuardSection> CryptoSafeGuardSection = Maybe<CryptoSafeGuardSection>.Nothing;
		public Maybe<ForensicSection> ForensicSection = Maybe<ForensicSection>.Nothing;
		public Maybe<RecoverySection> RecoverSection = Maybe<RecoverySection>.Nothing;
	}
}
