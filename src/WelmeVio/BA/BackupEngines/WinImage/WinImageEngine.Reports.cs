using System;
using System.Collections.Generic;
using WelmeVio.BA.BackupReporting;

namespace WelmeVio.BA.BackupEngines.WinImage
{
    public partial class WinImageEngine
    {
        /// <summary>
        /// The report sections of one image run. A section stays null until a step has something
        /// to put in it.
        /// </summary>
        [Serializable]
        protected class Reports
        {
            public LicenseSection LicenseSection;

            public ImageSection Image;

            public ExceptionSection Exceptions;

            public BackedUpItemsSection BackedUpItems;

            public VssApplicationsSection VssApplications;

            public CryptoSafeGuardSection CryptoSafeGuardSection;

            public ForensicSection ForensicSection;

            public DestinationCheckSection destinationCheck;

            private EmbeddedEnginesReportSectionsCollection embeddedEnginesReports = new EmbeddedEnginesReportSectionsCollection();

            public EmbeddedEnginesReportSectionsCollection EmbeddedEnginesReports
            {
                get { return this.embeddedEnginesReports; }
            }

            /// <summary>
            /// Conditions found while the selections are set up go here before the destination
            /// check runs; the check's own section is merged into it, and the embedded engines see
            /// the same section.
            /// </summary>
            public DestinationCheckSection DestinationCheck
            {
                get
                {
                    if (this.destinationCheck == null)
                    {
                        this.destinationCheck = new DestinationCheckSection();
                        this.embeddedEnginesReports.DestinationCheckSection = this.destinationCheck;
                    }
                    return this.destinationCheck;
                }
            }

            /// <summary>
            /// The order of the list is the order of the report.
            /// </summary>
            public List<BackupReportSection> BackupReportSections
            {
                get
                {
                    var result = new List<BackupReportSection>();
                    if (this.Exceptions != null)
                        result.Add(this.Exceptions);
                    if (this.LicenseSection != null)
                        result.Add(this.LicenseSection);
                    if (this.destinationCheck != null)
                        result.Add(this.destinationCheck);
                    result.AddRange(this.embeddedEnginesReports.ReportSections);
                    if (this.Image != null)
                        result.Add(this.Image);
                    if (this.BackedUpItems != null)
                        result.Add(this.BackedUpItems);
                    if (this.VssApplications != null && !this.VssApplications.IsEmpty)
                        result.Add(this.VssApplications);
                    if (this.CryptoSafeGuardSection != null)
                        result.Add(this.CryptoSafeGuardSection);
                    if (this.ForensicSection != null)
                        result.Add(this.ForensicSection);
                    return result;
                }
            }
        }
    }
}
