/*
 * Renders in plain text which network connections were closed after a backup and which could not
 * be, using the success and failure lists inherited from GenericListSection. The layout matches
 * the connect section: one no-disconnections message when both lists are empty, otherwise two
 * headed subsections listing entries one per line or "(none)". The fields named lsConnected and
 * lsNotConnected hold the disconnection texts. The main header is an instance setting that the
 * parameterless constructor sets from ShortName.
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
    [SettingContext("Information that may appear in the report, html or plaintext", "MC_tm_rep_plain_useage.jpg")]
    public class NetDisconnectSection : GenericListSection
    {
        #region Language_Settings

        /// <summary>
        /// Despite their names, these two headings describe closed and unclosed connections.
        /// </summary>
        [LocalizedSettingAttribute]
        private static string lsConnected = "The following connections were disconnected successfully";
        [LocalizedSettingAttribute]
        private static string lsNotConnected = "The following connections could not be closed";
        [LocalizedSettingAttribute]
        private static string lsNoConnections = "No disconnections were required";
        [LocalizedSettingAttribute]
        private static string lsNone = "(none)";
        [LocalizedSettingAttribute]
        private static string lsName = "Net Disconnections";
        // HTML Report Headings
        [LocalizedSettingAttribute]
        private static string lsDisConnectionsHeading1 = "Net Disconnections";
        [LocalizedSettingAttribute]
        private static string lsDisConnectionsHeading2 = "Report";
        [LocalizedSettingAttribute]
        private static string lsDisConnectionsRow1 = "Successfully disconnected";
        [LocalizedSettingAttribute]
        private static string lsDisConnectionsRow2 = "Connections that were successfully closed:";
        [LocalizedSettingAttribute]
        private static string lsDisConnectionsRowValueNone = "(none)";
        [LocalizedSettingAttribute]
        private static string lsDisConnectionsRow3 = "Not successfully disconnected";
        [LocalizedSettingAttribute]
        private static string lsDisConnectionsRow4 = "Connections that could not be closed:";        
        
        #endregion

        #region Settings

        /// <summary>
        /// Per-instance setting rather than a localized static. Field initializers run in every
        /// constructor, so after deserialization this text stays unless the base restores a saved
        /// header.
        /// </summary>
        [Setting]
        private string lsSectionHeader = "Net Disconnect Report";

        #endregion

        #region -= Constructors =-

        public NetDisconnectSection()
        {
            // ShortName reads lsName, which the static constructor has loaded before any instance
            // exists.
            this.lsSectionHeader = this.ShortName;
        }

        public NetDisconnectSection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        static NetDisconnectSection()
        {
            // Init loading of Language variables
            LocalizedSettings.Load(typeof(NetDisconnectSection));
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
                return NetDisconnectSection.lsName;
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
            retVal.Append(TextMajorHeader(this.lsSectionHeader, this.Status));

            // Both lists empty: only the no-disconnections message is written, with no newline
            // before the small break.
            if ((this.SuccessfulList.Count == 0) && (this.UnsuccessfulList.Count == 0))
            {
                retVal.Append(NetDisconnectSection.lsNoConnections);
            }
            else
            {
                retVal.Append(TextMinorHeader(NetDisconnectSection.lsConnected));
                // Checked per list, so a failure-only result still prints the success heading with
                // "(none)" under it.
                if (this.SuccessfulList.Count == 0)
                {
                    retVal.Append(NetDisconnectSection.lsNone + "\n");
                }
                else
                {
                    foreach (string line in SuccessfulList)
                    {
                        retVal.Append(line + "\n");
                    }
                }

                retVal.Append(TextMinorHeader(NetDisconnectSection.lsNotConnected));
                if (this.UnsuccessfulList.Count == 0)
                {
                    retVal.Append(NetDisconnectSection.lsNone + "\n");
                }
                else
                {
                    // Example: no successes and one failure F give the success heading, "(none)",
                    // the failure heading, then "F" on its own line.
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
