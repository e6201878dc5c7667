/*
 * Holds the optional report sections produced during one rsync run and assembles them into the
 * ordered list the engine reports. Each section is a Maybe that stays Nothing until a step fills
 * it; the destination check is also passed on to the embedded engines' report collection so their
 * reports share it.
 */
using System;
using System.Collections.Generic;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Functional;

namespace WelmeVio.BA.BackupEngines.Rsync
{
	public partial class RsyncEngine
	{
		/// <summary>
		/// Each section starts as Nothing, so one that no step fills simply drops out of the list.
		/// </summary>
		[Serializable]
		protected class Reports
		{
			public Maybe<LicenseSection>
				LicenseSection = Maybe<LicenseSection>.Nothing;

			public Maybe<ExchangeCheckSection>
				ExchangeCheck = Maybe<ExchangeCheckSection>.Nothing;

			public Maybe<RsyncSection>
				RsyncSection = Maybe<RsyncSection>.Nothing;

			public Maybe<VssApplicationsSection>
				VssApplicationsSection = Maybe<VssApplicationsSection>.Nothing;

			/// <summary>
			/// Kept behind a property so the setter can also pass the section to the embedded
			/// reports.
			/// </summary>
			private Maybe<DestinationCheckSection> destinationCheck = Maybe<DestinationCheckSection>.Nothing;

			public Maybe<DestinationCheckSection> DestinationCheck
			{
				get { return this.destinationCheck; }
				set
				{
					// Assigning Nothing leaves the current value unchanged; a value is also passed
					// on to the embedded engine reports.
					foreach (DestinationCheckSection section in value)
					{
						this.destinationCheck = value;
						this.embeddedEnginesReports.DestinationCheckSection = section;
					}
				}
			}

			public Maybe<HyperVSection>
				HyperVSection = Maybe<HyperVSection>.Nothing;

			public Maybe<MediaUsageSection>
				MediaUsage = Maybe<MediaUsageSection>.Nothing;

			public Maybe<ExceptionSection>
				Exceptions = Maybe<ExceptionSection>.Nothing;

			public Maybe<RecoverySection>
				Recovery = Maybe<RecoverySection>.Nothing;

			public Maybe<RestoreSection>
				Restore = Maybe<RestoreSection>.Nothing;

			public Maybe<RestoreTestSection>
				RestoreTest = Maybe<RestoreTestSection>.Nothing;

			public Maybe<CryptoSafeGuardSection>
				CryptoSafeGuardSection = Maybe<CryptoSafeGuardSection>.Nothing;

			public Maybe<ForensicSection>
				ForensicSection = Maybe<ForensicSection>.Nothing;

			public EmbeddedEnginesReportSectionsCollection EmbeddedEnginesReports { get { return this.embeddedEnginesReports; } }

			/// <summary>
			/// Created with the holder, so the DestinationCheck setter and EmbeddedEnginesReports
			/// can use it at once.
			/// </summary>
			private EmbeddedEnginesReportSectionsCollection
				embeddedEnginesReports = new EmbeddedEnginesReportSectionsCollection();

			/// <summary>
			/// Restore, recovery and restore test sections appear only when the rsync section is
			/// Completed or Warning; the list order is the order of the report.
			/// </summary>
			public List<BackupReportSection> BackupReportSections
			{
				get
				{
					bool backupWasPerformed = false;
					foreach (RsyncSection section in this.RsyncSection)
					{
						// With no rsync section the flag stays false, so recovery, restore and
						// restore test sections are left out.
						backupWasPerformed = (
							section.Status == BackupReportStatus.Success
							|| section.Status == BackupReportStatus.MinorWarnings);
					}

					List<BackupReportSection> result = new List<BackupReportSection>();
					foreach (ExceptionSection section in this.Exceptions)
					{
						result.Add(section);
					}

					foreach (LicenseSection section in this.LicenseSection)
					{
						result.Add(section);
					}

					foreach (HyperVSection section in this.HyperVSection)
					{
						result.Add(section);
					}

					if (backupWasPerformed)
					{
						foreach (RecoverySection section in this.Recovery)
						{
							// Empty recovery and restore sections are dropped even after a
							// completed backup.
							if (!section.IsEmpty)
							{
								result.Add(section);
							}
						}

						foreach (RestoreSection section in this.Restore)
						{
							if (!section.IsEmpty)
							{
								result.Add(section);
							}
						}
					}

					foreach (DestinationCheckSection section in this.DestinationCheck)
					{
						result.Add(section);
					}

					foreach (ExchangeCheckSection section in this.ExchangeCheck)
					{
						result.Add(section);
					}

					// Embedded engine sections are placed before the rsync section itself.
					result.AddRange(this.EmbeddedEnginesReports.ReportSections);

					foreach (RsyncSection section in this.RsyncSection)
					{
						result.Add(section);
					}

					foreach (VssApplicationsSection section in this.VssApplicationsSection)
					{
						if (!section.IsEmpty)
						{
							result.Add(section);
						}
					}

					foreach (MediaUsageSection section in this.MediaUsage)
					{
						result.Add(section);
					}

					foreach (CryptoSafeGuardSection section in this.CryptoSafeGuardSection)
					{
						result.Add(section);
					}

					foreach (ForensicSection section in this.ForensicSection)
					{
						result.Add(section);
					}

					if (backupWasPerformed)
					{
						foreach (RestoreTestSection section in this.RestoreTest)
						{
							result.Add(section);
						}
					}

					// A new list is built on every read, so callers can change it without
					// affecting the held sections.
					return result;
				}
			}
		}
	}
}
