/*
 * Keeps a section's free-text log in a StringBuilder while the report is live, and in the string
 * field log for persistence. BeforeSerialization copies the builder into log after SanitizeForXml,
 * and OnDeserialization rebuilds the builder from log through Initialize, so the two match only
 * around those calls. AddException records an exception both as a condition and as appended log
 * text. WriteSectionElements emits the encoded log in a pre block, and
 * HtmlMarkupLogHighlightingErrors wraps listed error strings in red font tags.
 */
using System;
using System.Xml;
using System.Text;
using System.Runtime.Serialization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupReporting
{
    ///<summary> Section that contains a log and a collective status </summary>
    [Serializable, ClassSettingAttribute(ClassSectionType.SectionType)]
    public abstract class GenericLogSection : BackupReportSection
    {
        public GenericLogSection()
            : base()
        {
            this.Initialize(false);
        }
        public GenericLogSection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        // Member variables
        [Setting]
        string log = string.Empty;

        [NonSetting]
        StringBuilder logBuilder;

        [Setting]
        public string[] HighlightedErrors;

        [NonSetting]
        protected bool encodeLineEndings = true;

        // Accessors
        public string Log
        {
            get { return logBuilder.ToString(); }
            set
            {
                StringBuilder newLogBuilder = new StringBuilder(value);
                // The setter builds a new builder and swaps the reference atomically, so a reader
                // gets either the whole old log or the whole new one. A builder obtained earlier
                // through LogBuilder still points at the old text.
                System.Threading.Interlocked.Exchange(ref logBuilder, newLogBuilder);
            }
        }

        // Helper methods
        public string HtmlMarkupLogHighlightingErrors(string log)
        {
            // The insert special characters into the log
            // that are invisible to users and so unlikely to
            // be in the log - illegal in xml, unpaired utf-16 surrogate.
            // See:http://unicode.org/faq/private_use.html and 
            // http://en.wikipedia.org/wiki/UTF-16/UCS-2#Strings_of_arbitrary_data
            string converted = log;
            string unlikelyHighlightStart = new string((char)0xFFFE, 1);
            string unlikelyHighlightEnd = new string((char)0xFFFF, 1);

            if (HighlightedErrors != null)
            {
                for (int i = 0; i < HighlightedErrors.Length; i++)
                {
                    // Every occurrence of each listed error is wrapped in the marker pair before
                    // encoding.
                    converted = converted.Replace(HighlightedErrors[i], unlikelyHighlightStart + HighlightedErrors[i] + unlikelyHighlightEnd);
                }
            }

            converted = converted.Trim('\n');
            converted = HTMLEncode(ForceWrap(converted), true);
            // The markers went through the same HTMLEncode as the log, so replacing their encoded
            // form finds them. For example, with HighlightedErrors {"Access denied"}, the log "x
            // Access denied\n" ends as "x <font color=...>Access denied</font>" inside samp.
            converted = converted.Replace(HTMLEncode(unlikelyHighlightStart, true), @"<font color=""#FF0000"">");
            converted = converted.Replace(HTMLEncode(unlikelyHighlightEnd, true), @"</font>");

            return @"<samp>" + converted + "</samp>";
        }

        public override void AddException(BackupConditionEnum backupConditionEnum, BackupConditionSeverity severity, Exception offendingException)
        {
            AddCondition(new BackupCondition(severity, backupConditionEnum, offendingException.Message, offendingException.Source));
            // The condition keeps only Message and Source, while the log gets the full exception
            // text, including its type and stack trace. The += reads the current text and replaces
            // the builder through the Log setter.
            this.Log += (offendingException.ToString() + "\n\n");
        }

        // Overrides

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);

            this.Initialize(true);
        }

        protected override void BeforeSerialization()
        {
            base.BeforeSerialization();
            this.log = WelmeVio.Text.StringHelper.SanitizeForXml(logBuilder.ToString());
        }

        protected override void WriteSectionElements(XmlTextWriter writer)
        {
            // Reads the live builder through Log, not the sanitized log field; encodeLineEndings
            // lets a subclass choose how line breaks are encoded.
            WritePropertyElement(writer, "log", "<pre>" + HTMLEncode(ForceWrap(Log), encodeLineEndings) + "</pre>");
        }

        protected void Initialize(bool deserializeing)
        {
            // Both construction paths end here: a new instance starts from log's empty
            // initializer, and a deserialized one starts from its restored log text.
            logBuilder = new StringBuilder(log);
        }

        public StringBuilder LogBuilder
        {
            get { return logBuilder; }
        }
    }
}
