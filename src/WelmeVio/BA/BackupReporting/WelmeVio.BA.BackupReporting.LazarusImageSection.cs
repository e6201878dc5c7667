/*
 * Builds the drive image section of a backup report, holding the time the image started and
 * rendering it two ways: as plain text for messages and as an HTML paragraph stored in the
 * section's XML. The localized labels are static and shared by every instance. The start time is
 * the only per-instance state. The deserialization constructor adds nothing beyond the base call.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using WelmeVio.BA.Notifications;
using WelmeVio.Globalization;
using WelmeVio.Settings;
namespace WelmeVio.BA.BackupReporting
{
    /// <summary>
    /// Drive image report section
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.GroupedSheduleLog)]
    public class LazarusImageSection : BackupReportSection
    {
	    public LazarusImageSection()
            : base()
	    {
	    }

        public LazarusImageSection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Marked as a setting; WriteSectionElements treats default(DateTime) as "no start time
        /// recorded".
        /// </summary>
        [SettingAttribute]
        private DateTime startDateTime;

        [LocalizedSettingAttribute]
        static string lsShortName = "Drive Image";

        [LocalizedSettingAttribute]
        static string lsSectionHeader = "Drive Image Report";

        [LocalizedSettingAttribute]
        static string lsStartTime = "Start time:";

        /// <summary>
        /// A static constructor runs once per type, before any instance is created or static member
        /// read, so the labels are loaded before ShortName or either renderer uses them.
        /// </summary>
        static LazarusImageSection()
        {
            LocalizedSettings.Load(typeof(LazarusImageSection));
        }

        /// <summary>
        /// Gets or sets the start date time.
        /// </summary>
        /// <value>The start date time.</value>
        public DateTime StartDateTime
        {
            get { return startDateTime; }
            set { startDateTime = value; }
        }

        /// <summary>
        /// Gets the short name.
        /// </summary>
        /// <value>The short name.</value>
        public override string ShortName
        {
            get { return lsShortName; }
        }

        /// <summary>
        /// Returns text suitable for inserting into sms's, email etc.
        /// </summary>
        /// <returns>Text log</returns>
        public override string ToPlainText()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(TextMajorHeader(lsSectionHeader,Status));

            // The stored time is converted to local time before formatting, so readers see their
            // machine's clock rather than the stored value.
            string dateTimeStarted = String.Format("{0} {1}", lsStartTime, HTMLEncode(Notification.GetDateTimeString(this.startDateTime.ToLocalTime())));
            sb.Append(dateTimeStarted);
            sb.Append(TextSmallBreak());
            
            return sb.ToString();
        }

        /// <summary>
        /// Writes the section elements.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void WriteSectionElements(XmlTextWriter writer)
        {
            // An unset time still writes the startDateTime property, with empty content, so the
            // element exists either way.
            if (this.startDateTime != default(DateTime))
            {
                string edb = String.Format("<p><b>{0}</b> {1}</p>", lsStartTime, HTMLEncode(Notification.GetDateTimeString(this.startDateTime.ToLocalTime())));
                WritePropertyElement(writer, "startDateTime", edb); 
            }
            else
            {
                WritePropertyElement(writer, "startDateTime", String.Empty);
            }
        }
    }
}
