/*
 * Describes one copy or FTP replication task in a backup report, keeping the source and target
 * locations, the task log and an optional verification result. The replication type picks the
 * section's short name and which message ToPlainText formats, and the base Status chooses between
 * the success and failure forms. SetVerifyResult turns on the verification part, which then
 * appears in the plain text, in the attributes written by WriteSectionAttributes and in the
 * elements written by WriteSectionElements.
 */
using System;
using System.Xml;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupReporting
{
    [Serializable, ClassSettingAttribute(ClassSectionType.SectionType)]
    [SettingContext("Information that may appear in the report, html or plaintext", "MC_tm_rep_plain_replic.jpg")]
    public class ReplicationSection : BackupReportSection
    {
        //Variables
        [Setting]
        private ReplicationType replicationType;
        //Public vars
        [Setting]
        public string SourceLocation;
        /// <summary>
        /// Fills the {1} placeholder of the copy and FTP messages, just as SourceLocation fills
        /// {0}.
        /// </summary>
        [Setting]
        public string TargetLocation;
        /// <summary>
        /// Appended unchanged after the formatted message and a blank line; a null log adds nothing
        /// to the text.
        /// </summary>
        [Setting]
        public string Log;
        [Setting]
        private bool replicateSuccess;

        /// <summary>
        /// Set only by SetVerifyResult; while it is false, verifySuccess and verifyLog are left out
        /// of both the text and the XML.
        /// </summary>
        [Setting]
        private bool didVerify;
        [Setting]
        private bool verifySuccess;
        [Setting]
        private string verifyLog;

        //Constructor

        public ReplicationSection(ReplicationType type)
        {
            // Only this constructor sets the type; a type other than Copy or FTP gives an empty
            // short name.
            this.replicationType = type;
        }
        /// <summary>
        /// Used when the section is deserialized; it sets no fields of its own.
        /// </summary>
        public ReplicationSection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #region localized settings
        [LocalizedSetting]
        static string lsCopySectionHeader = "Copy backup file";
        /// <summary>
        /// This message takes two placeholders, {0} for SourceLocation and {1} for TargetLocation,
        /// which ToPlainText fills.
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        static string lsCopySuccess = "Copying the backup file from {0} to {1} succeeded.";
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        static string lsCopyFail = "Copying the backup file from {0} to {1} failed.";
        [LocalizedSetting]
        static string lsFTPSectionHeader = "FTP backup file";
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        static string lsFTPSuccess = "FTP of the backup file {0} to {1} succeeded.";
        [LocalizedSetting]
        [LocalizedSettingVerification(2)]
        static string lsFTPFail = "FTP of the backup file {0} to {1} failed.";
        [LocalizedSetting]
        static string lsVerify = "Verify backup file";
        [LocalizedSetting]
        static string lsTypeCopy = "The Copy Backup File task has status:";
        [LocalizedSetting]
        static string lsTypeFTP = "The FTP Backup File task has status:";
        [LocalizedSetting]
        static string lsTypeUnkown = "The Unknown Replication task has status:";

        [LocalizedSetting]
        static string lsReportHeader1 = "Task";
        [LocalizedSetting]
        static string lsReportHeader2 = "Report";
        [LocalizedSetting]
        static string lsTaskStatusLabel = "Replication";
        [LocalizedSetting]
        static string lsReportCopyFrom = "Copying the backup file from ";
        [LocalizedSetting]
        static string lsReportTo = "to";
        [LocalizedSetting]
        static string lsSucceeded = "succeeded";
        [LocalizedSetting]
        static string lsReportFTP = "FTP of the backup file ";
        [LocalizedSetting]
        static string lsReportUnknown = "The replication of unknown type";
        [LocalizedSetting]
        static string lsFailed = "failed";

        [LocalizedSetting]
        static string lsVerificationHeader = "Verification";
        [LocalizedSetting]
        static string lsVerificationSuccess = "The backup file verification succeeded.";
        [LocalizedSetting]
        static string lsVerificationFailure = "The backup file verification failed.";
        #endregion


        //accessors
        public void SetVerifyResult(bool success, string log)
        {
            // A second call overwrites the earlier result and log, and nothing here sets didVerify
            // back to false.
            this.didVerify = true;
            // The verify result is shown only after this call; until then, didVerify hides both
            // the result and its log.
            this.verifySuccess = success;this.verifyLog = log;
        }

        static ReplicationSection()
        {
            // Loading in the static constructor puts the localized strings in place before any
            // instance renders text.
            LocalizedSettings.Load(typeof(ReplicationSection));
        }

        public override string ShortName
        {
            get
            {
                switch (replicationType)
                {
                    case ReplicationType.Copy:
                        return lsCopySectionHeader;
                    case ReplicationType.FTP:
                        return lsFTPSectionHeader;
                    // Every other ReplicationType value ends up here, so the major header gets an
                    // empty title.
                    default:
                        return string.Empty;
                }
            }
        }

        public override string ToPlainText()
        {
            string returnVal = string.Empty;
            // For example, an FTP section with Status Success, source "a.bak" and target "B:\dest"
            // gives the header, then "FTP of the backup file a.bak to B:\dest succeeded.", a blank
            // line and the log.
            switch (replicationType)
            {
                case ReplicationType.Copy:
                    // Any status other than Success uses the failure message.
                    returnVal = Status == BackupReportStatus.Success ? lsCopySuccess : lsCopyFail;
                    break;
                case ReplicationType.FTP:
                    returnVal = Status == BackupReportStatus.Success ? lsFTPSuccess : lsFTPFail;
                    break;
            }
            // For an unknown type the message stays empty, so Format returns an empty string and
            // the locations are left out.
            returnVal = TextMajorHeader(ShortName, Status) + string.Format(returnVal, SourceLocation, TargetLocation) + "\n\n" + Log;

            if (didVerify)
            {
                returnVal += TextMinorHeader(lsVerify);
                // The result line is followed by a blank line before the verify log; a null
                // verifyLog adds nothing.
                returnVal += (verifySuccess ? lsVerificationSuccess : lsVerificationFailure) + "\n\n";
                returnVal += verifyLog;
            }

            return returnVal;
        }

        //helper methods
        protected override void WriteSectionAttributes(XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status)
        {
            // The base attributes are written first, so the replication attributes follow them on
            // the same start tag; XmlTextWriter accepts attributes only while that tag is still
            // open.
            base.WriteSectionAttributes(writer, type, isGroup, status);

            // Enum and bool values are lower-cased in the XML, for example "copy" and "true".
            writer.WriteAttributeString("replicationType", replicationType.ToString().ToLower());
            writer.WriteAttributeString("didVerify", didVerify.ToString().ToLower());

            // verifySuccess is written only when a verification ran, so when it is missing it
            // means no verify was done rather than a failure.
            if (didVerify)
            {
                writer.WriteAttributeString("verifySuccess", verifySuccess.ToString().ToLower());
            }
        }

        /// <summary>
        /// Elements are written in this order: source, target, log, and then verifyLog only when a
        /// verification ran, matching the verifySuccess attribute.
        /// </summary>
        protected override void WriteSectionElements(XmlTextWriter writer)
        {
            WritePropertyElement(writer, "sourceLocation", this.SourceLocation);
            WritePropertyElement(writer, "targetLocation", this.TargetLocation);
            WritePropertyElement(writer, "log", this.Log);
            if (didVerify)
            {
                WritePropertyElement(writer, "verifyLog", this.verifyLog);
            }
        }
    }
}
