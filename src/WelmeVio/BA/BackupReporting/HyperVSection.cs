/*
 * Builds backup report sections, mainly a Hyper-V section that holds one record per guest, prints
 * those records as plain text, writes them as XML elements and merges in a second section's guests
 * and conditions. The section's Status is recomputed after each change from the guests' mapped
 * statuses and its own prior Status. Localized strings are static fields, and each type's static
 * constructor passes the type to LocalizedSettings.Load. Two description attributes carry licence
 * failure messages. InformationSection only supplies a localized short name. The abstract
 * MailboxExportSection keeps a log string and adds conditions only when their code is new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using WelmeVio.BA.Statistics;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Text;

namespace WelmeVio.BA.BackupReporting
{
    /// <summary>
    /// Report section for Hyper-V guest backups: the guest array and the destination flag drive
    /// both the plain-text and the XML output.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.LocalJSON)]
    [SettingContext("Information that may appear in the report for any job, html or plaintext", "MC_tm_rep_plain_openfile.jpg")]
    public class HyperVSection : BackupReportSection
    {
        [LocalizedSetting]
        static private string lsName = "Hyper-V";
        public override string ShortName { get { return lsName; } }

        [LocalizedSetting]
        static private string lsSectionHeader = "Hyper-V guest backup report";
        [LocalizedSetting] static private string lsGuest = "Guest";
        [LocalizedSetting] static private string lsHeaderVMName = "VM name";
        [LocalizedSetting] static private string lsHeaderBackupStatus = "Backup status";
        [LocalizedSetting] static private string lsHeaderVMSize = "VM size (source)";
        [LocalizedSetting] static private string lsHeaderGranularRestore = "Granular restore";
        [LocalizedSetting] static private string lsHeaderRapidVMRecovery = "Rapid VM recovery";
        [LocalizedSetting] static private string lsAvailable = "Available";
        [LocalizedSetting] static private string lsUnavailable = "Unavailable";
        [LocalizedSetting] static private string lsAddonRequired = "Add-on license required";
        [LocalizedSetting] static private string lsGuestIsShielded = "Guest is shielded";
        [LocalizedSetting] static private string lsGranularRestoreDynamicDiskNote = "Guests with dynamic disk setups cannot be restored using granular restore.";
        /// <summary>
        /// Stays null until the constructor sets it; HasGuestInfos treats null and an empty array
        /// the same way.
        /// </summary>
        [Setting] private HyperVSection.GuestInfo[] guestInfos = null;
        /// <summary>
        /// Gates both availability columns in the XML output; ToPlainText and GuestInfo.PrettyPrint
        /// do not read it.
        /// </summary>
        [NonSetting] private bool destinationSupportsGranularRestore = true;

        /// <summary>
        /// Appended after a shielded guest's name and after its "Unavailable" cells in XML, and
        /// shown beside the shielded legend text.
        /// </summary>
        private char shieldMarker = '‡';
        /// <summary>
        /// Prefixed to the dynamic-disk note in plain text.
        /// </summary>
        private char dynamicDiskMarker = '†';

        public HyperVSection(IEnumerable<GuestInfo> guestInfos, IEnumerable<BackupCondition> conditions,
            bool destinationSupportsGranularRestore)
        {
            this.destinationSupportsGranularRestore = destinationSupportsGranularRestore;
            // ToArray takes a snapshot, so the source sequence is enumerated once and later
            // changes to it do not affect the section.
            this.guestInfos = guestInfos.ToArray();
            AddConditions(conditions);
            // UpdateStatus reads guestInfos, so the array must be assigned before this call.
            UpdateStatus();
        }

        public HyperVSection(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        static HyperVSection()
        {
            LocalizedSettings.Load(typeof(HyperVSection));
        }

        public bool HasGuestInfos
        {
            get { return guestInfos != null && guestInfos.Length != 0; }
        }

        public void Merge(HyperVSection secondarySection)
        {
            // Primary guests always win on name clashes: primary {A,B} merged with secondary {B,C}
            // gives {A,B,C}, and B keeps the primary's data. The filter checks names against the
            // primary array only, because the field is reassigned after ToArray finishes, so
            // duplicates inside the secondary are both kept.
            guestInfos = guestInfos.Concat(
                secondarySection.guestInfos.Where(g => !guestInfos.Any(primaryGuest => primaryGuest.GuestName == g.GuestName))).ToArray();
            // Skips secondary conditions whose code ContainsCondition already reports, so codes
            // from the primary are not repeated.
            AddConditions(secondarySection.Conditions.Where(c => !ContainsCondition(c.Code)));
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            // Takes the largest BackupReportStatus value among every guest's mapped status, the
            // current Status and Success. Including Status means a merge never lowers the result.
            // Including Success gives Max a value when there are no guests, where Max on an empty
            // sequence would throw.
            Status = guestInfos.Select(g => g.ReportStatus).Concat(new [] {Status, BackupReportStatus.Success}).Max();
        }

        public override string ToPlainText()
        {
            var s = new StringBuilder();
            s.Append(TextMajorHeader(lsSectionHeader, Status));

            var guestPrinter = PrettyPrinter.Enumerate(guestInfos, lsGuest);
            guestPrinter.Apply(s);

            s.AppendLine();

            // The dynamic-disk note is printed even when no guest is listed.
            s.AppendLine(string.Format("{0} {1}", dynamicDiskMarker, lsGranularRestoreDynamicDiskNote));

            s.Append(TextSmallBreak());
            return s.ToString();
        }

        public HyperVStats GenerateStats()
        {
            // Uses the array as it stands now, so call it after any Merge to include the merged
            // guests.
            return new HyperVStats(guestInfos);
        }

        protected override void WriteSectionElements(XmlTextWriter writer)
        {
            writer.WriteStartElement("hypervtableheaders");
            writer.WriteAttributeString("guestname", lsHeaderVMName);
            writer.WriteAttributeString("gueststatus", lsHeaderBackupStatus);
            writer.WriteAttributeString("guestsize", lsHeaderVMSize);
            writer.WriteAttributeString("granularrestore", lsHeaderGranularRestore);
            writer.WriteAttributeString("rapidvmrecovery", lsHeaderRapidVMRecovery);
            writer.WriteAttributeString("addonrequired", lsAddonRequired);
            writer.WriteAttributeString("guestisshielded", string.Format("{0} {1}", shieldMarker, lsGuestIsShielded));
            writer.WriteAttributeString("granularrestoredynamicdisknote", lsGranularRestoreDynamicDiskNote);
            // The size column is shown if at least one guest has a nonzero size: sizes {0,0} give
            // "false", and {0,5} give "true".
            writer.WriteAttributeString("showsizecolumn", guestInfos.Any(g => g.GuestSize != 0) ? "true" : "false");
            writer.WriteEndElement();
            
            // Collected across the loop and written once after all guestinfo elements, in the
            // shieldinginfo element.
            bool shieldedMachinesPresent = false;
            foreach (var guestInfo in guestInfos)
            {
                var shielded = guestInfo.IsShielded;
                shieldedMachinesPresent |= shielded;
                // For a shielded guest this is a space followed by the marker; for any other guest
                // it is empty, so names and cells are unchanged.
                var shieldedAffix = shielded ? $" {shieldMarker}" : "";

                string unavailableString = lsUnavailable + shieldedAffix;

                writer.WriteStartElement("guestinfo");
                writer.WriteAttributeString("guestname", guestInfo.GuestName + shieldedAffix);
                writer.WriteAttributeString("gueststatus", guestInfo.GuestStatus.ToString());
                writer.WriteAttributeString("gueststatuslocalized", LocalizedEnums.ToString(guestInfo.GuestStatus));
                writer.WriteAttributeString("guestsize", SimpleByteSizeFormatter.FormatSize(guestInfo.GuestSize));
                // A cell reads Available only when both the guest flag and the destination flag
                // are true; otherwise it gets the unavailable text, marked for shielded guests.
                writer.WriteAttributeString("granularrestore", guestInfo.GranularRestoreAvailable && destinationSupportsGranularRestore ? lsAvailable : unavailableString);
                writer.WriteAttributeString("rapidvmrecovery", guestInfo.RapidVMRecoveryAvailabe && destinationSupportsGranularRestore ? lsAvailable : unavailableString);

                writer.WriteEndElement();
            }

            writer.WriteStartElement("shieldinginfo");
            writer.WriteAttributeString("shieldedmachinespresent", shieldedMachinesPresent ? "true" : "false");
            writer.WriteEndElement();
        }

        /// <summary>
        /// Per-guest record with public fields; each property returns the field of the same meaning
        /// unchanged.
        /// </summary>
        [Serializable]
        public class GuestInfo : IPrettyPrintable
        {
            public string GuestName;
            public GuestStatus GuestStatus;
            public ulong GuestSize;
            public bool GranularRestoreAvailable;
            public bool RapidVMRecoveryAvailabe;
            public bool ExchangeGranularRestoreAvailable;
            public bool IsShielded;

            public string Name
            {
                get { return GuestName; }
            }

            public GuestStatus Status
            {
                get { return GuestStatus; }
            }

            public ulong Size
            {
                get { return GuestSize; }
            }

            public bool IsGranularRestoreAvailable
            {
                get { return GranularRestoreAvailable; }
            }

            public bool IsRapidVMRecoveryAvailable
            {
                get { return RapidVMRecoveryAvailabe; }
            }

            public bool IsExchangeGranularRestoreAvailable
            {
                get { return ExchangeGranularRestoreAvailable; }
            }

            public bool IsGuestShielded
            {
                get { return IsShielded; }
            }

            /// <summary>
            /// Maps Failed to Errors, Warnings to MinorWarnings and Succeeded to Success; any other
            /// GuestStatus value gives Unknown, which UpdateStatus then weighs like the rest.
            /// </summary>
            public BackupReportStatus ReportStatus
            {
                get
                {
                    switch (GuestStatus)
                    {
                        case GuestStatus.Failed:
                            {
                                return BackupReportStatus.Errors;
                            }
                        case GuestStatus.Warnings:
                            {
                                return BackupReportStatus.MinorWarnings;
                            }
                        case GuestStatus.Succeeded:
                            {
                                return BackupReportStatus.Success;
                            }

                        default:
                            {
                                return BackupReportStatus.Unknown;
                            }
                    }
                }
            }

            /// <summary>
            /// A shielded guest always gets all three restore flags set to false, whatever gr, rvmr
            /// and egr say; otherwise the arguments are stored as passed.
            /// </summary>
            public GuestInfo(String guestName, GuestStatus guestStatus, UInt64 guestSize, bool gr, bool rvmr, bool egr, bool isShielded)
            {
                GuestName = guestName;
                GuestStatus = guestStatus;
                GuestSize = guestSize;
                IsShielded = isShielded;

                if (!isShielded)
                {
                    GranularRestoreAvailable = gr;
                    RapidVMRecoveryAvailabe = rvmr;
                    ExchangeGranularRestoreAvailable = egr;
                }
                else
                {
                    GranularRestoreAvailable = false;
                    RapidVMRecoveryAvailabe = false;
                    ExchangeGranularRestoreAvailable = false;
                }
            }

            /// <summary>
            /// Builds one "label: value" line per fact and leaves out the size line when the size
            /// is zero; shielding is not shown in this form.
            /// </summary>
            public PrettyPrinter PrettyPrint()
            {
                var format = "{0}: {1}";
                return
                    PrettyPrinter.FormatLine(format, new object[] {lsHeaderVMName, GuestName}) +
                    PrettyPrinter.FormatLine(format, new object[] {lsHeaderBackupStatus, LocalizedEnums.ToString(GuestStatus)}) +
                    (GuestSize > 0
                        ? PrettyPrinter.FormatLine(format, new object[] {lsHeaderVMSize, SimpleByteSizeFormatter.FormatSize(GuestSize)})
                        : PrettyPrinter.Empty) +
                    PrettyPrinter.FormatLine(format, new object[] {
                        lsHeaderGranularRestore,
                        GranularRestoreAvailable ? lsAvailable : lsUnavailable
                    }) +
                    PrettyPrinter.FormatLine(format, new object[] {
                        lsHeaderRapidVMRecovery,
                        RapidVMRecoveryAvailabe ? lsAvailable : lsUnavailable
                    });
            }
        }
    }

    /// <summary>
    /// Attribute whose description is the localized licence-not-active message.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LicenceNotActiveDescriptionAttribute : WelmeVio.Globalization.DescriptionAttribute
    {
        [WelmeVio.Globalization.LocalizedSettingAttribute]
        public static string lsLicenceNotActive = "The backup job has failed because the required licence is not active";

        static LicenceNotActiveDescriptionAttribute()
        {
            // A static constructor runs before the instance constructor reads lsLicenceNotActive,
            // so whatever value Load assigns is the one passed to the base.
            LocalizedSettings.Load(typeof(LicenceNotActiveDescriptionAttribute));
        }

        public LicenceNotActiveDescriptionAttribute()
            : base(lsLicenceNotActive)
        {
        }
    }

    /// <summary>
    /// Same pattern as the attribute above, using the message for a license that the product does
    /// not offer.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LicenseNotAvailableInProductDescriptionAttribute : WelmeVio.Globalization.DescriptionAttribute
    {
        [WelmeVio.Globalization.LocalizedSettingAttribute]
        public static string lsLicenseNotAvailableInProduct = "The backup job has failed because the required license is not available for this product.";

        static LicenseNotAvailableInProductDescriptionAttribute()
        {
            LocalizedSettings.Load(typeof(LicenseNotAvailableInProductDescriptionAttribute));
        }

        public LicenseNotAvailableInProductDescriptionAttribute()
            : base(lsLicenseNotAvailableInProduct)
        {
        }
    }

    /// <summary>
    /// Log-based section that only adds a localized ShortName to GenericLogSection.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.LocalJSON)]
    [SettingContext("Information that may appear in the report, html or plaintext", "")]
    public class InformationSection : GenericLogSection
    {
        [LocalizedSetting]
        static private String lsShortName = "Warnings / Information";

        public InformationSection() { }

        public InformationSection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        static InformationSection()
        {
            LocalizedSettings.Load(typeof(InformationSection));
        }

        public override string ShortName
        {
            get { return lsShortName; }
        }
    }

    /// <summary>
    /// Base for mailbox export sections: derived classes supply ServerName and GroupingPeriod, and
    /// this class stores the log text and keeps condition codes unique.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.LocalJSON)]
    public abstract class MailboxExportSection : BackupReportSection
    {
        [Setting]
        protected string originalLog = null;

        public abstract string ServerName { get; set; }
        public abstract BackupDestinations.Fixed.Exmerge.GroupingPeriod GroupingPeriod { get; set; }

        public MailboxExportSection() { }
        
        public string OriginalLog
        {
            get { return originalLog; }
            set { originalLog = value; }
        }

        public MailboxExportSection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        static MailboxExportSection()
        {
            // Uses StaticSettings rather than LocalizedSettings, as this type declares no
            // localized strings.
            StaticSettings.Load(typeof(MailboxExportSection));
        }

        /// <summary>
        /// Scans the existing conditions in order and returns at the first one with the same Code.
        /// If the codes present are {7} and one with code 7 is added, nothing changes; a new code
        /// is passed to AddCondition.
        /// </summary>
        public void AddUniqueCondition(BackupCondition condition)
        {
            foreach (BackupCondition c in conditions)
            {
                if (c.Code == condition.Code)
                    return;
            }

            AddCondition(condition);
        }
    }
}
