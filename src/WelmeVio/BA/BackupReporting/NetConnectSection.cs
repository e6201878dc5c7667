/*
 * Renders in plain text which network connections a backup opened and which it could not, using
 * the success and failure string lists inherited from GenericListSection. When both lists are
 * empty, a single no-connections message replaces the two subsections. Otherwise each subsection
 * heading is followed by its entries, one per line, or by "(none)". The main header comes from
 * lsSectionHeader, an instance setting that the parameterless constructor fills with the localized
 * ShortName.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupReporting
{
    [Serializable]
    [ClassSetting(ClassSectionType.File)]
    [SettingContext("Information that may appear in the report, html or plaintext", "MC_tm_rep_plain_netconnect.jpg")]
    public class NetConnectSection : GenericListSection
    {
        #region Language_Settings

        [LocalizedSettingAttribute]
        private static string lsConnected = "The following connections were opened successfully";
        [LocalizedSettingAttribute]
        private static string lsNotConnected = "The following connections could not be opened";
        [LocalizedSettingAttribute]
        private static string lsNoConnections = "No connections were required";
        [LocalizedSettingAttribute]
        private static string lsNone = "(none)";
        [LocalizedSettingAttribute]
        private static string lsName = "Net Connections";
        // HTML Report Headings
        [LocalizedSettingAttribute]
        private static string lsConnectionsHeading1 = "Net Connections";
        [LocalizedSettingAttribute]
        private static string lsConnectionsHeading2 = "Report";
        [LocalizedSettingAttribute]
        private static string lsConnectionsRow1 = "Successfully connected";
        [LocalizedSettingAttribute]
        private static string lsConnectionsRow2 = "Connections that were successfully opened:";
        [LocalizedSettingAttribute]
        private static string lsConnectionsRowValueNone = "(none)";
        [LocalizedSettingAttribute]
        private static string lsConnectionsRow3 = "Not successfully connected";
        [LocalizedSettingAttribute]
        private static string lsConnectionsRow4 = "Connections that could not be opened:";

        #endregion

        #region Settings

        /// <summary>
        /// Despite the ls prefix this is a per-instance setting, not a localized static. Field
        /// initializers run in every constructor, so the serialization constructor starts from this
        /// text unless the base restores a saved value.
        /// </summary>
        [Setting]
        private string lsSectionHeader = "Net Connect Report";

        #endregion

        #region -= Constructors =-

        public NetConnectSection()
        {
            // The static constructor has already run, so ShortName returns the loaded lsName.
            this.lsSectionHeader = this.ShortName;
        }

        public NetConnectSection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        static NetConnectSection()
        {
            // Init loading of Language variables
            LocalizedSettings.Load(typeof(NetConnectSection));
        }

        #endregion        
        #region -= Internal Methods =-
        #endregion
        #region -= Public Methods =-
        #region -= Override Methods =-

        public override string ShortName
        {
            get
            {
                return NetConnectSection.lsName;
            }
        }

        #endregion
        #region -= Methods =-
        #endregion
        #endregion
        #region -= Overrided Methods =-

        public override string ToPlainText()
        {
            StringBuilder retVal = new StringBuilder();
            // The header shows the section status alongside the heading text.
            retVal.Append(TextMajorHeader(this.lsSectionHeader, this.Status));

            // The no-connections message is appended without a trailing newline, directly before
            // the small break.
            if ((this.SuccessfulList.Count == 0) && (this.UnsuccessfulList.Count == 0))
            {
                retVal.Append(NetConnectSection.lsNoConnections);
            }
            else
            {
                retVal.Append(TextMinorHeader(NetConnectSection.lsConnected));
                // Each list gets its own check, so one empty list still shows its heading followed
                // by "(none)".
                if (this.SuccessfulList.Count == 0)
                {
                    retVal.Append(NetConnectSection.lsNone + "\n");
                }
                else
                {
                    // Example: successes A and B with no failures give the connected heading, "A"
                    // and "B" on separate lines, the not-connected heading, then "(none)".
                    foreach (string line in SuccessfulList)
                    {
                        retVal.Append(line + "\n");
                    }
                }

                retVal.Append(TextMinorHeader(NetConnectSection.lsNotConnected));
                if (this.UnsuccessfulList.Count == 0)
                {
                    retVal.Append(NetConnectSection.lsNone + "\n");
                }
                else
                {
                    foreach (string line in UnsuccessfulList)
                    {
                        retVal.Append(line + "\n");
                    }
                }
            }
            retVal.Append(TextSmallBreak());

            return retVal.ToString();
        }

        public override string ToSmallSummary()
        {
            return "To do";
        }

        #endregion        
    }
}
