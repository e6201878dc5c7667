/*
 * Gathers the optional report sections of a verification run. It returns the sections that are
 * present as one flat array, in the order license, destination check, exceptions, verification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Functional;

namespace WelmeVio.BA.BackupVerification
{
    [Serializable]
    internal class BackupVerificationReports
    {
        #region Public Properties
        public Maybe<LicenseSection> LicenseSection = Maybe<LicenseSection>.Nothing;
        public Maybe<ExceptionSection> Exceptions = Maybe<ExceptionSection>.Nothing;
        public Maybe<DestinationCheckSection> DestinationCheckSection = Maybe<DestinationCheckSection>.Nothing;
        public Maybe<BackupVerificationSection> VerificationReport = Maybe<BackupVerificationSection>.Nothing;
        public BackupReportSection[] BackupReportSections
        {
            get
            {
                // Each Maybe is enumerated as zero or one section. Empty ones are dropped and the
                // rest are flattened, so absent sections leave no gap.
                var reportSections = new IEnumerable<BackupReportSection>[]
                {
                    LicenseSection,
                    DestinationCheckSection,
                    Exceptions,
                    VerificationReport
                }
                .Where(section => section.Any()).Flatten().ToArray();

                // Every read of this property adds each section's cached conditions to it again
                // before returning.
                foreach (var section in reportSections)
                {
                    section.AddConditions(section.CachedBackupConditions);
                }

                return reportSections;
            }
        }
        #endregion
    }
}
