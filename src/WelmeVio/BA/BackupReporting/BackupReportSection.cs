using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using IDesign.Helpers;
using WelmeVio.Activities;
using Activity = WelmeVio.Activities.Activity;
using WelmeVio.BA.Notifications;
using WelmeVio.Collections;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Settings;
using Enum=System.Enum;
using EventLog = WelmeVio.Logging.EventLog;
using System.Web;
using System.Diagnostics;

namespace WelmeVio.BA.BackupReporting
{
    /// <summary>
    /// Used when backup either succeeds or fails, keeping track of what happened
    /// with the backup.
    /// </summary>
    [ClassSetting(ClassSectionType.All)]
    [Serializable]
    public abstract class BackupReportSection : Notification
    {
        #region Static variables
        /// <summary>
        /// {0} receives the HTML-encoded condition URL. The leading &lt;/samp&gt; and the
        /// &lt;/a&gt;&lt;samp&gt; at the end expect the highlight to sit inside the &lt;samp&gt;
        /// written by HtmlMarkupLog.
        /// </summary>
        [StaticSetting] private static string ConditionHighlightStartHtmlFormat = "</samp><a class=\"conditionLogHighlight\" href=\"{0}\"><img src=\"../imgs/troubleshooting.gif\" border=\"0\" align=\"middle\" /><img src=\"../imgs/s.gif\" width=\"4\" height=\"1\" border=\"0\"/>";
        [StaticSetting] private static string ConditionHighlightEndHtml = "</a><samp>";
        [StaticSetting] public static int MaxLineLength = 80;
        /// <summary>
        /// used to find the "Conditions" sub-section of this section
        /// </summary>
        [LocalizedSetting] private static string lsConditions = "Conditions";

        [LocalizedSetting]
        protected static string lsDedupSpaceSavingsRetainedInBackup = "Deduplication space savings retained in the backup for these drives:";

        [LocalizedSetting]
        protected static string lsDedupSpaceSavingsNotRetainedInBackup = "Deduplication space savings were not retained in the backup for these drives:";

        #endregion

        #region methods/variables/properties for static constructor
        /// <summary>
        /// Static initialization for the BackupReportSection base class
        /// </summary>
        static BackupReportSection()
        {
            LocalizedSettings.Load(typeof(BackupReportSection));

            //
            // Build control character array
            //
            controlCharacters = new char[32];
            // Fills in every code point below 32 except tab (0x9), line feed (0xA) and form feed
            // (0xC). The slots for those three stay '\0'.
            for (byte i = 0; i < 32; i++)
            {
                if ((i != 0x9) && (i != 0xA) && (i != 0xC))
                {
                    // A single byte below 0x80 decodes in UTF-8 to the same code point, so slot i
                    // holds the character with code i.
                    Encoding.UTF8.GetChars(new[] { i }, 0, 1, controlCharacters, i);
                }
            }

        }
        #endregion

        /// <summary>
        /// status of backup (failed, succeeded, canceled)
        /// </summary>
        [Setting]
        protected BackupReportStatus status;

        /// <summary>
        /// conditions detected during various parts of the backup operation
        /// </summary>
        [Setting]
        protected ArrayList conditions;

        /// <summary>
        /// keeps conditions until they can be added to the section
        /// </summary>
        [NonSetting]
        private readonly List<BackupCondition> cachedBackupConditions = new List<BackupCondition>();

        /// <summary>
        /// synchronize access to conditions before they get added to the section
        /// </summary>
        [NonSetting]
        private readonly object cachedBackupConditionsLock = new object();

        [field: NonSerialized]
        public event EventHandler StatusChanged;

        [NonSetting]
        private static readonly char[] controlCharacters;

        /// <summary>
        /// Instructs the backup report to bypass out-of-range character checks when
        /// converting the report to HTML in the ToHTML() method.  
        /// 
        /// This should only be set to true in Unit Tests
        /// </summary>
        [NonSetting]
        public static bool BypassOutOfRangeCharacterChecking = false;

        /// <summary>
        /// section name - must be implemented in derived classes
        /// </summary>
        public abstract string ShortName { get; }


        /// <summary>
        /// Holds the localized versions of strings in the BackupReportSection.
        /// </summary>
        [SettingAttribute]
        protected SerializableDictionary<string, string> _localizedStrings;

        [Setting]
        private string _sectionType;

        /// <summary>
        /// Holds the localized versions of strings in the BackupReportSection.
        /// </summary>
        public IDictionary<string, string> LocalizedStrings
        {
            get { return _localizedStrings; }
        }

        /// <summary>
        /// Returns a copy taken under the lock. Enumerating the returned list is not affected by
        /// later additions.
        /// </summary>
        public IEnumerable<BackupCondition> CachedBackupConditions
        {
            get
            {
                lock (cachedBackupConditionsLock)
                {
                    return cachedBackupConditions.ToList();
                }
            }
        }

        protected virtual void OnStatusChanged()
        {
            EventsHelper.UnsafeFire(StatusChanged, this, new EventArgs());
        }

        /// <summary>
        /// Constructor that lets us create the report in memory
        /// </summary>
        public BackupReportSection()
        {
            status = BackupReportStatus.Unknown;
            Init();
        }

        /// <summary>
        /// Serialization initialization
        /// </summary>
        public BackupReportSection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// general init, called from the constructor and after deserialization
        /// </summary>
        private void Init()
        {
            if (conditions == null)
            {
                conditions = new ArrayList();
            }

            UpdateLocalizedStrings();
        }

        /// <summary>
        /// Selects all static member variables tagged with the LocalizedSetting attribute
        /// and adds them to the _localizedStrings dictionary
        /// </summary>
        protected virtual void UpdateLocalizedStrings()
        {
            if (_localizedStrings == null)
            {
                // Create new dictionary
                _localizedStrings = new SerializableDictionary<string, string>();
            }

            // Get type for current object instance
            var type = GetType();

            // Specify that we want all private and public static members from the current type and all base types
            var bindingAttr = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | BindingFlags.GetField | BindingFlags.GetProperty;

            // Get a list of all member variables
            var members = type.GetMembers(bindingAttr);

            // Retrieve all non-verification localized member variables
            var localizedMemberVariables = members.Where
            (
                member =>
                Attribute.GetCustomAttributes(member, typeof(LocalizedSettingAttribute), true).Any()
                &&
                !Attribute.GetCustomAttributes(member, typeof(LocalizedSettingVerificationAttribute), true).Any()
                &&
                (
                    (member is FieldInfo && ((FieldInfo)member).FieldType == typeof(string))
                    ||
                    (member is PropertyInfo && ((PropertyInfo)member).PropertyType == typeof(string) && ((PropertyInfo)member).CanRead && !((PropertyInfo)member).GetIndexParameters().Any())
                )
            );

            foreach (var localizedVariable in localizedMemberVariables)
            {
                string materializedValue = null;

                if (localizedVariable is FieldInfo)
                {
                    materializedValue = ((FieldInfo)localizedVariable).GetValue(this) as string;
                }
                if (localizedVariable is PropertyInfo)
                {
                    materializedValue = ((PropertyInfo)localizedVariable).GetValue(this, null) as string;
                }

                if (materializedValue != null)
                {
                    // Action correct, we don't use the Add-method, because some
                    // strings might already have been translated and Add
                    // would throw an exception
                    // (duplicate key when key is already present).
                    _localizedStrings[localizedVariable.Name] = materializedValue;
                }
            }
        }

        public virtual bool IsSectionEmpty
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// returns section status
        /// </summary>
        public virtual BackupReportStatus Status
        {
            get { return status; }
            set
            {
                // Every assignment fires StatusChanged, even when the value does not change.
                status = value;
                OnStatusChanged();
            }
        }

        public virtual bool HasDetailSection
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Used to keep conditions that occur before the section can be added to the report
        /// we can add them later when it is available
        /// </summary>
        /// <param name="condition"></param>
        public void AddCachedBackupCondition(BackupCondition condition)
        {
            // Cached conditions raise the section status right away, even before they are added to
            // the section itself.
            lock (cachedBackupConditionsLock)
            {
                cachedBackupConditions.Add(condition);
                UpdateStatus(condition);
            }
        }

        /// <summary>
        /// Used to keep conditions that occur before the section can be added to the report
        /// we can add them later when it is available.  Only adds the cached backup condition
        /// if no other cached backup condition with the same code is already present.
        /// </summary>
        /// <param name="condition"></param>
        public void MaybeAddCachedBackupCondition(BackupCondition condition)
        {
            lock (cachedBackupConditionsLock)
            {
                // The duplicate check is made by code against cached conditions only.
                if (!cachedBackupConditions.Any(c => c.Code == condition.Code))
                {
                    cachedBackupConditions.Add(condition);
                    UpdateStatus(condition);
                }
            }
        }

        /// <summary>
        /// returns conditions in current section
        /// </summary>
        public virtual IList<BackupCondition> Conditions
        {
            get
            {
                return conditions.OfType<BackupCondition>().ToList();
            }
        }

        public string SectionType
        {
            get { return _sectionType ?? GetType().Name; }
            set { _sectionType = value; }
        }

        /// <summary>
        /// adds condition to section - also changes status if necessary
        /// </summary>
        /// <param name="condition"></param>
        public void AddCondition(BackupCondition condition)
        {
            if (condition == null) throw new ArgumentNullException("condition", "BackupReportSection.AddCondition");

            //
            // If we find a condition exactly the same, skip it
            //
            foreach (BackupCondition bc in conditions)
            {
                if (condition.IsExactlyTheSameAs(bc))
                {
                    return;
                }
            }

            conditions.Add(condition);

            UpdateStatus(condition);
        }

        /// <summary>
        /// Adds a backup condition to the section, but only if the given condition
        /// code has not already been reported on this section
        /// </summary>
        /// <returns>Whether or not the backup condition was added.</returns>
        public bool MaybeAddCondition(BackupConditionSeverity severity, BackupConditionEnum code, string additionalInfo, string source, string relatedLogMessage, bool showInSummarySection = false)
        {
            var alreadyExistingReports =
                from c in conditions.Cast<BackupCondition>()
                where code == c.Code
                select c;

            if (alreadyExistingReports.Any())
            {
                // Don't report the same code twice
                return false;
            }

            AddCondition(new BackupCondition(severity, code, additionalInfo, source, relatedLogMessage, showInSummarySection));
            return true;
        }

        [NonSetting]
        private bool forceShow = false;
        public virtual bool ForceShow
        {
            get
            {
                if (forceShow)
                {
                    return true;
                }

                return Conditions.Where(s => s.ForceShow)
                    .Any();
            }
            set { forceShow = value; }
        }

        /// <summary>
        /// Same as AddCondition
        /// </summary>
        /// <param name="conditions"></param>
        public void AddConditions(IEnumerable<BackupCondition> conditions)
        {
            foreach (BackupCondition c in conditions)
            {
                AddCondition(c);
            }
        }

        /// <summary>
        /// Adds an exception to the backup report with the specified severity
        /// </summary>
        /// <param name="backupConditionEnum">The backup condition that caused the exception situation</param>
        /// <param name="severity">The severity of the exception</param>
        /// <param name="offendingException">The exception that should be added to the report</param>
        public virtual void AddException(BackupConditionEnum backupConditionEnum, BackupConditionSeverity severity, Exception offendingException)
        {
            AddCondition(new BackupCondition(severity, backupConditionEnum, offendingException.Message, offendingException.Source, offendingException.ToString()));
        }

        /// <summary>
        /// Adds an exception to the backup report
        /// </summary>
        /// <param name="backupConditionEnum">The backup condition that caused the exception situation</param>
        /// <param name="offendingException">The exception that should be added to the report</param>
        /// <remarks>This method uses backup condition severity critical when adding the exception</remarks>
        public void AddException(BackupConditionEnum backupConditionEnum, Exception offendingException)
        {
            AddException(backupConditionEnum, BackupConditionSeverity.Critical, offendingException);
        }

        /// <summary>
        /// Keeps the first condition for each code and drops later repeats. Conditions whose code
        /// name starts with "UNHANDLED_EXCEPTION" are all kept, even when their code has been seen
        /// before. The input order is preserved.
        /// </summary>
        protected IList<BackupCondition> GetUniqueConditions(IList<BackupCondition> conditions)
        {
            var knownIds = new List<BackupConditionEnum>();
            var somethingScary = new List<BackupCondition>();

            foreach (BackupCondition condition in conditions)
            {
                var unknownCondition = !knownIds.Contains(condition.Code);

                if (!unknownCondition && !condition.Code.ToString().StartsWith("UNHANDLED_EXCEPTION"))
                {
                    continue;
                }

                if (unknownCondition)
                {
                    knownIds.Add(condition.Code);
                }

                somethingScary.Add(condition);
            }

            return somethingScary;
        }

        /// <summary>
        /// Returns true when the report contains the condition, else false.
        /// </summary>
        /// <param name="condition"></param>
        public virtual bool ContainsCondition(BackupConditionEnum condition)
        {
            foreach (BackupCondition c in conditions)
            {
                if (c.Code == condition)
                    return true;
            }
            return false;
        }

        protected virtual void UpdateStatusByChildSection(BackupReportSection section)
        {
            Status = GetOverallStatus(Status, section.Status);
        }

        /// <summary>
        /// Returns the status that is the more severe of the given
        /// statuses. Helpful when new conditions are added
        /// or a new report is added as child.
        /// </summary>
        /// <param name="firstStatus">First status to check.</param>
        /// <param name="otherStatuses">Status to check.</param>
        /// <returns>The status code.</returns>
        public static BackupReportStatus GetOverallStatus(BackupReportStatus firstStatus, params BackupReportStatus[] otherStatuses)
        {
            var status = firstStatus;

            if (status == BackupReportStatus.Unknown)
            {
                status = BackupReportStatus.Success;
            }

            foreach (var checkStatus in otherStatuses)
            {
                if (checkStatus > status)
                {
                    status = checkStatus;
                }
            }

            return status;
        }

        protected String TextConditions()
        {
            if (Conditions.Count == 0) return String.Empty;

            StringBuilder result = new StringBuilder();

            result.Append(TextMinorHeader(lsConditions));

            foreach (BackupCondition bc in Conditions)
            {
                result.Append(bc.ToPlainText());
            }

            return result.ToString();
        }

        /// <summary>
        /// Writes the section into a memory stream and hands back a reader positioned at its start.
        /// The stream is read by the reader that is returned.
        /// </summary>
        public virtual XmlReader ToXml()
        {
            MemoryStream ms = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(ms, Encoding.UTF8);
            WriteXml(writer);
            writer.Flush();
            ms.Position = 0;
            return new XmlTextReader(ms);
        }

        internal void WriteXml(XmlTextWriter writer)
        {
            WriteSectionStart(writer);
            WriteSectionElements(writer);
            WriteSectionEnd(writer);
        }

        /// <summary>
        /// Called from WriteXml, writes the start of the section
        /// </summary>
        /// <param name="writer"></param>
        protected virtual void WriteSectionStart(XmlTextWriter writer)
        {
            WriteSectionStart(writer, "section", SectionType, this is BackupReportSectionGroup, Status, ShortName, true);
        }

        protected void WriteSectionStart(XmlTextWriter writer, string elementName, string type, bool isGroup, BackupReportStatus status, string name, bool includeConditions)
        {
            writer.WriteStartElement(elementName);

            WriteSectionAttributes(writer, type, isGroup, status);
            WriteSectionStartElements(writer, status, name, includeConditions, false);

            WriteLocalizedStrings(writer);
        }

        protected virtual void WriteSectionAttributes(XmlTextWriter writer, string type, bool isGroup, BackupReportStatus status)
        {
            writer.WriteAttributeString("type", type);
            writer.WriteAttributeString("isgroup", isGroup.ToString().ToLower());
            writer.WriteAttributeString("statuscode", status.ToString().ToLower());
            // A new GUID is created on every write. The section id is therefore different each
            // time the XML is produced.
            writer.WriteAttributeString("sectionid", Guid.NewGuid().ToString("N"));
            writer.WriteAttributeString("sectionempty", IsSectionEmpty.ToString().ToLower());
            writer.WriteAttributeString("hasDetailSection", HasDetailSection.ToString().ToLower());
        }

        protected void WriteLocalizedStrings(XmlTextWriter writer)
        {
            writer.WriteStartElement("LocalizedStrings");

            foreach (var keyValuePair in _localizedStrings)
            {
                WritePropertyElement(writer, keyValuePair.Key, keyValuePair.Value);
            }

            writer.WriteEndElement();
        }

        protected virtual void WriteSectionStartElements(XmlTextWriter writer, BackupReportStatus status, string name, bool includeConditions, bool youSuck)
        {
            WritePropertyElement(writer, "title", name);
            WritePropertyElement(writer, "status", LocalizedEnums.ToString(status));
            EventLog.LogEvent(EventLevel.DebugVerbose, "BackupReportSection", $"{GetType().Name}.WriteSectionStartElements->includeConditions={includeConditions}");

            // When conditions are left out, the call stack is logged at verbose level unless the
            // last flag is set. In both cases the method returns before writing any conditions.
            if (!includeConditions)
            {
                if (!youSuck)
                {
                    var trace = new StackTrace(true);
                    EventLog.LogEvent(EventLevel.DebugVerbose, "BackupReportSection", trace.ToString());
                } return;
            }

            WriteSectionConditions(writer);
        }

        protected virtual void WriteSectionConditions(XmlTextWriter writer)
        {
            EventLog.LogEvent(EventLevel.DebugVerbose, "BackupReportSection", $"{GetType().Name}.WriteSectionConditions({Conditions.Count} condition(s))");
            WriteSectionConditions(writer, Conditions);
        }

        /// <summary>
        /// this private method updates the section status
        /// </summary>
        /// <param name="condition"></param>
        private void UpdateStatus(BackupCondition condition)
        {
            if (condition.Severity == BackupConditionSeverity.UltraCritical || condition.Severity == BackupConditionSeverity.Critical)
            {
                if (Status < BackupReportStatus.Errors)
                {
                    Status = BackupReportStatus.Errors;
                }
            }

            if (condition.Severity == BackupConditionSeverity.MajorWarning && Status < BackupReportStatus.MajorWarnings)
            {
                Status = BackupReportStatus.MajorWarnings;
            }

            if (condition.Severity == BackupConditionSeverity.MinorWarning && Status < BackupReportStatus.MinorWarnings)
            {
                Status = BackupReportStatus.MinorWarnings;
            }

            if (condition.Code == BackupConditionEnum.USER_CANCELLED_BACKUP)
            {
                // This assignment skips the "only raise" rule, so it can overwrite a status of
                // Errors.
                Status = BackupReportStatus.Cancelled;
            }
        }

        public static void WriteSectionConditions(XmlTextWriter writer, ICollection<BackupCondition> conditions)
        {
            foreach (var condition in conditions)
            {
                condition.WriteXml(writer);
            }
        }

        /// <summary>
        /// Defines custom elements - may be overridden
        /// </summary>
        /// <param name="writer"></param>
        protected virtual void WriteSectionElements(XmlTextWriter writer)
        {
        }

        /// <summary>
        /// Ends section
        /// </summary>
        /// <param name="writer"></param>
        protected static void WriteSectionEnd(XmlTextWriter writer)
        {

            writer.WriteEndElement();
        }

        /// <summary>
        /// A null or blank element name writes nothing. Content containing any of &lt; &gt; " ' /
        /// &amp; ; is written as CDATA. Other content is written as escaped text. Null content
        /// gives an empty element.
        /// </summary>
        public static void WritePropertyElement(XmlTextWriter writer, string el, string content)
        {
            if ((el == null) || (el.Trim() == String.Empty)) return;

            writer.WriteStartElement(el);
            if (content != null)
            {
                //Because Windows is stupid and I'm tired of that bug killing our reports, we're going to do a pseudo fix here

                var convertBytes = Encoding.Unicode.GetBytes(content);
                content = Encoding.Unicode.GetString(convertBytes);
                if (content.IndexOfAny(new[] { '<', '>', '"', '\'', '/', '&', ';' }) < 0) writer.WriteString(content);
                else writer.WriteCData(content);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// See ToSafeHTML(), except this version is not blacklist free.
        /// </summary>
        public override String ToHTML()
        {
            return BuildHTMLString(false);
        }

        /// <summary>
        /// HTML encodes strings etc in the xml fed to the HTML renderer.
        /// Use when displaying the blacklisted version of the report.
        /// </summary>
        public String ToSafeHTML()
        {
            return BuildHTMLString(true);
        }

        /// <summary>
        /// Get a activity status that corresponds to the current report status
        /// </summary>
        public ActivityStatus ActivityStatusFromCurrentReportStatus
        {
            get
            {
                // Unknown and None both map to UNKNOWN, as does any value not listed.
                switch (Status)
                {
                    case BackupReportStatus.Cancelled:
                        return ActivityStatus.Cancelled;
                    case BackupReportStatus.Errors:
                        return ActivityStatus.Error;
                    case BackupReportStatus.MajorWarnings:
                        return ActivityStatus.Warning;
                    case BackupReportStatus.MinorWarnings:
                        return ActivityStatus.Warning;
                    case BackupReportStatus.None:
                        return ActivityStatus.Unknown;
                    case BackupReportStatus.Skipped:
                        return ActivityStatus.Skipped;
                    case BackupReportStatus.Success:
                        return ActivityStatus.Success;
                    case BackupReportStatus.Unknown:
                        return ActivityStatus.Unknown;
                }
                return ActivityStatus.Unknown;
            }
        }

        /// <summary>
        ///  transforms xml into html
        /// </summary>
        /// <param name="buildSafeVersion">
        ///     Flag that specify whether toe HTML should be build using a version where the user blacklist is applied.
        ///     Always use this version when showing content to the user.
        ///  </param>
        /// <returns>returns a "mini html page"</returns>
        private String BuildHTMLString(bool buildSafeVersion)
        {
            var xsltResolver = new XmlResourceResolver();
            Stream xsltStream = xsltResolver.GetResourceStreamForBackupReportingXSLT("Section_BackupReport.xslt");
            var xmlReaderSettings = new XmlReaderSettings();
            // DTD processing is turned on for the stylesheet. The XsltSettings passed to Load
            // below turn off both document() and embedded script.
            xmlReaderSettings.DtdProcessing = DtdProcessing.Parse;
            XmlReader sectionXsltReader = XmlReader.Create(xsltStream, xmlReaderSettings);
            var sectionXslt = new XslCompiledTransform();
            sectionXslt.Load(sectionXsltReader, new XsltSettings(false, false), xsltResolver);

            XmlReader sourceXml;
            // A section that is not a full report is wrapped in a temporary BackupReport, so that
            // the stylesheet always receives report-level XML.
            if (!(this is BackupReport))
            {
                var singleItemReport = new BackupReport(Guid.NewGuid().ToString());
                singleItemReport.Add(this);
                sourceXml = singleItemReport.ToXml();
            }
            else
            {
                sourceXml = ToXml();
            }

            var xPathDoc = new XPathDocument(sourceXml);
            var extensionObject = new HtmlReportExtensionObject(buildSafeVersion);
            var report = this as BackupReport;
            if (report != null)
            {
                extensionObject.IsTestRestoreReport = report.IsTestRestoreReport;
            }

            var xslExtensions = new XsltArgumentList();
            xslExtensions.AddExtensionObject("http://xslt.welmevio.com/reportsection", extensionObject);

            var sb = new StringBuilder();
            sectionXslt.Transform(xPathDoc, xslExtensions, new StringWriter(sb));
            var result = sb.ToString();

            try
            {
                const string charSetPattern = "<META .* charset[^>]*>";
                var charSetRegExPattern = new Regex(charSetPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                // Every META tag that declares a charset is rewritten to declare utf-8. A failure
                // here is ignored, and the output from the transform is kept as it was.
                result = charSetRegExPattern.Replace(result, string.Format("<META http-equiv=\"Content-Type\" content=\"text/html; charset={0}\" />", "utf-8"));
            }
            catch (Exception)
            {
                // This shouldn't happen but clearly it does. If all else fails the browser is probably set to a
                // character encoding that can display the html-encoded characters.
            }

            // Literal "&&" in the output is escaped so that the XML reader used by the entity
            // mapper can parse the result.
            result = result.Replace("&&", "&amp;&amp;");
            const string emptyElementsPattern = "<(area|base|basefont|br|col|frame|hr|img|input|isindex|link|meta|param)( [^>]*[^/>])*>";
            var emptyElementsRegExPattern = new Regex(emptyElementsPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            // Void HTML elements are made self-closing for the same reason, so that the output
            // parses as XML.
            result = emptyElementsRegExPattern.Replace(result, @"<$1$2/>");

            // When the unit-test bypass is set, the result is returned before the ISO entity
            // mapping.
            if (BypassOutOfRangeCharacterChecking) return result;

            var mapper = new EntityMapper();
            return mapper.MapToISOEntities(new XmlTextReader(new StringReader(result)), false);
        }

        /// <summary>
        /// Wrap text that exceeds 80 characters
        ///   Used for "Generated Log" sections of Log, Replication and 7zip
        ///   Descendants should call this method instead of ForceWrap(String,int) 
        ///   in the Base classes.
        /// </summary>
        /// <param name="log"></param>
        public static String ForceWrap(String log)
        {
            return ForceWrap(log, MaxLineLength);
        }

        /// <summary>
        /// Wraps each '\n'-separated line longer than maxLineLength at spaces. Each continuation
        /// line starts with "... ". A trailing '\r' is kept on every break, so CRLF logs stay CRLF.
        /// A null log returns "". A line within the limit is copied unchanged.
        /// </summary>
        public static String ForceWrap(String log, int maxLineLength)
        {
            if (log == null) return "";
            bool isFirstLine = true;
            StringBuilder finalLog = new StringBuilder();
            foreach (var line in log.Split('\n'))
            {
                if (isFirstLine)
                {
                    isFirstLine = false;
                }
                else
                {
                    finalLog.Append('\n');
                }
                bool carriageReturn = line.EndsWith("\r");
                string trimmedLine = carriageReturn ? line.Substring(0, line.Length - 1) : String.Copy(line);
                if (trimmedLine.Length > maxLineLength)
                {
                    //split string on spaces 
                    string[] words = trimmedLine.Split(' ');
                    int lineLength = 0;
                    foreach (string word in words)
                    {
                        if (lineLength > 0)
                        {
                            finalLog.Append(' ');
                        }
                        // The running length counts the word plus one separator space. For
                        // example, with a limit of 80 and 78 characters used so far, a 3-letter
                        // word brings it to 82 and the word moves to a new line.
                        lineLength += word.Length + 1;
                        if (lineLength > maxLineLength)
                        {
                            // Starting the new line at word.Length + 4 accounts for the "... "
                            // prefix. The separator space appended just above therefore ends up
                            // before the line break.
                            lineLength = word.Length + 4;
                            finalLog.Append(carriageReturn ? "\r\n" : "\n");
                            finalLog.Append("... ");
                        }
                        if (lineLength > maxLineLength)
                        {
                            //This word is longer than the line length - split with no mercy until it fits
                            string lastBit = String.Copy(word);
                            // A single word too long even for a fresh continuation line is cut
                            // into pieces of maxLineLength - 4 characters. Each piece goes on its
                            // own "... " line. With a limit of 80, a 200-character word becomes 76
                            // + 76 + 48. If maxLineLength is 4 or less, the chunk size is not
                            // positive and this loop cannot make progress.
                            while (lastBit.Length > maxLineLength - 4)
                            {
                                finalLog.Append(lastBit.Substring(0, maxLineLength - 4));
                                lastBit = lastBit.Substring(maxLineLength - 4);
                                finalLog.Append(carriageReturn ? "\r\n" : "\n");
                                finalLog.Append("... ");
                            }
                            finalLog.Append(lastBit);
                            lineLength = lastBit.Length + 4;
                        }
                        else
                        {
                            finalLog.Append(word);
                        }

                    }
                    // The '\r' stripped from the line is put back at the end of the wrapped
                    // output.
                    if (carriageReturn) finalLog.Append('\r');
                }
                else
                {
                    finalLog.Append(line);
                }
            }//for
            return finalLog.ToString();
        }

        /// <summary>
        /// Produces HTML for a log. The log is wrapped, then encoded, and each condition's related
        /// log message that is found in the text is wrapped in a highlight link to the condition's
        /// URL. The result is enclosed in &lt;samp&gt;. A null log returns null.
        /// </summary>
        public string HtmlMarkupLog(string log)
        {
            if (log == null) return null;
            string result = HTMLEncode(ForceWrap(log));

            var replacements = new ArrayList();
            foreach (BackupCondition condition in Conditions)
            {
                if (!string.IsNullOrEmpty(condition.RelatedLogMessage))
                {
                    // The related message is HTML-encoded and searched in the already encoded log,
                    // so both sides are compared in the same form. Only the first occurrence is
                    // found. A message that is not found makes the replacement invalid, and it is
                    // dropped.
                    var loggableString = new ConditionTextReplacement(condition, result);
                    if (loggableString.IsValid)
                        replacements.Add(loggableString);
                }
            }

            // Sorts by descending severity and then by ascending start position. When ranges
            // overlap, the most severe match is accepted first, and later overlapping ones are
            // merged into it or discarded.
            replacements.Sort(new ConditionTextReplacementComparer(false));
            var numbersToReplaceContaining = new ArrayList();
            foreach (ConditionTextReplacement replacement in replacements)
            {
                var add = true;
                foreach (ConditionTextReplacement rep in numbersToReplaceContaining)
                {
                    if (rep.OverlapsWith(replacement))
                    {
                        add = false;
                        // An overlapping match is merged only when its severity is equal. A match
                        // of a different severity that overlaps is dropped entirely.
                        if (rep.Severity == replacement.Severity && (replacement.StartIndex < rep.StartIndex || replacement.EndIndex > rep.StartIndex))
                            rep.ExtendWith(replacement);
                        break;
                    }
                }
                if (add == false) continue;
                numbersToReplaceContaining.Add(replacement);
            }

            // The replacements are applied from the last start position to the first. Each
            // insertion then shifts only text after ranges that have already been handled, so the
            // stored indexes stay correct.
            numbersToReplaceContaining.Sort(new ConditionTextReplacementComparer(true));
            foreach (ConditionTextReplacement ctr in numbersToReplaceContaining)
            {
                // The matched text was already encoded when the match was made, so it is inserted
                // as it is between the highlight markup.
                result = ctr.Replace(result, GetHighlightedText(ctr.TextToReplace, ctr.Url));
            }

            // The highlight markup closes and reopens <samp> around each link. This outer pair is
            // what keeps the tags balanced.
            return "<samp>" + result + "</samp>";
        }

        /// <summary>
        /// Wraps text that is already HTML-encoded in the highlight markup; only the url is encoded here.
        /// </summary>
        public static string GetHighlightedText(string encodedText, string url)
        {
            var encodedUrl = HTMLEncode(url);
            return $"{string.Format(ConditionHighlightStartHtmlFormat, encodedUrl)}{encodedText}{ConditionHighlightEndHtml}";
        }

        /// <summary>
        /// Records one condition's related log message and where it occurs in the encoded log. The
        /// range is inclusive, from StartIndex to EndIndex.
        /// </summary>
        [Serializable]
        private class ConditionTextReplacement
        {
            private string textToReplace;
            private int startIndex;
            private int endIndex;
            BackupConditionSeverity severity;
            string url;

            public string TextToReplace { get { return textToReplace; } }
            public int StartIndex { get { return startIndex; } }
            public int EndIndex { get { return endIndex; } }
            public BackupConditionSeverity Severity { get { return severity; } }
            public string Url { get { return url; } }

            public bool IsValid { get { return startIndex >= 0; } }
            public int Length { get { return endIndex - startIndex + 1; } }
            /// <summary>
            /// The range is mapped to a one-row rectangle so that overlap can be tested with
            /// Rectangle.IntersectsWith. Ranges that only touch at an edge do not count as
            /// overlapping.
            /// </summary>
            private System.Drawing.Rectangle Rectangle { get { return new System.Drawing.Rectangle(startIndex, 0, Length, 1); } }

            public ConditionTextReplacement(BackupCondition condition, String log)
            {
                textToReplace = HTMLEncode(condition.RelatedLogMessage);
                severity = condition.Severity;
                url = condition.URL;
                if (string.IsNullOrEmpty(textToReplace))
                {
                    // An empty encoded message is marked invalid with start -1 and is never
                    // searched for.
                    startIndex = -1;
                    return;
                }
                startIndex = log.IndexOf(textToReplace);
                endIndex = startIndex + textToReplace.Length - 1;
            }

            public bool OverlapsWith(ConditionTextReplacement otherReplacement)
            {
                return Rectangle.IntersectsWith(otherReplacement.Rectangle);
            }

            /// <summary>
            /// Grows this range to also cover the other, overlapping range. Text is taken from the
            /// other range's string for whatever extends past either end of this one.
            /// </summary>
            public void ExtendWith(ConditionTextReplacement otherReplacement)
            {
                if (!OverlapsWith(otherReplacement))
                    return;

                if (otherReplacement.StartIndex < this.startIndex)
                {
                    // For example, if this range starts at 10 and the other starts at 6, the first
                    // 4 characters of the other's text are put in front.
                    this.textToReplace = otherReplacement.TextToReplace.Substring(0, this.startIndex - otherReplacement.StartIndex) + this.textToReplace;
                    this.startIndex = otherReplacement.StartIndex;
                }
                if (otherReplacement.EndIndex > this.endIndex)
                {
                    this.textToReplace = this.textToReplace +
                        otherReplacement.TextToReplace.Substring(this.endIndex - otherReplacement.StartIndex + 1,
                        otherReplacement.EndIndex - this.endIndex);
                    this.endIndex = otherReplacement.endIndex;
                }
            }

            /// <summary>
            /// Replaces the inclusive range StartIndex..EndIndex of log with newText. The log must
            /// be the same string the indexes were computed against.
            /// </summary>
            public String Replace(String log, String newText)
            {
                var builder = new StringBuilder();
                builder.Append(log.Substring(0, this.startIndex));
                builder.Append(newText);
                builder.Append(log.Substring(this.endIndex + 1));
                return builder.ToString();
            }
        }

        [Serializable]
        private class ConditionTextReplacementComparer : IComparer
        {
            private bool forReplacement;

            public ConditionTextReplacementComparer(bool forReplacement)
            {
                this.forReplacement = forReplacement;
            }

            /// <summary>
            /// With forReplacement set, the order is by start position, descending. Otherwise the
            /// order is by severity, descending, and then by start position, ascending. Objects of
            /// any other type compare as equal.
            /// </summary>
            public int Compare(object x, object y)
            {
                var rangeX = x as ConditionTextReplacement;
                var rangeY = y as ConditionTextReplacement;
                if (rangeX == null || rangeY == null)
                    return 0;
                if (forReplacement)
                {
                    return -1 * rangeX.StartIndex.CompareTo(rangeY.StartIndex);
                }

                int result = -1 * rangeX.Severity.CompareTo(rangeY.Severity);
                if (result != 0)
                    return result;

                return rangeX.StartIndex.CompareTo(rangeY.StartIndex);
            }
        }

        /// <summary>
        /// Makes every character of the text legal in XML by replacing each one that is neither a
        /// valid XML character nor part of a valid surrogate pair with a hexadecimal character
        /// reference. The StringBuilder passed in is changed in place and also returned.
        /// </summary>
        private static StringBuilder HtmlEncodeControlCharacters(StringBuilder text, bool encodeLineEndings)
        {
            if (encodeLineEndings)
            {
                // Normalize windows line endings, then add HTML line breaks
                text.Replace("\r\n", "\n");
                text.Replace("\n", "<br/>\n");
            }

            // Make sure all characters are valid XML/make sure they are encoded properly for XML encoding
            int i = 0;
            while (i < text.Length)
            {
                // Check if character is a valid xml character
                if (XmlConvert.IsXmlChar(text[i]))
                {
                    i++;
                    continue;
                }

                // Check if we have a valid surrogate "String" going
                if ((i < text.Length - 1) && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                {
                    // Skip next character as well
                    i += 2;
                    continue;
                }

                // Find numeric value of character
                var code = "";
                // The code is built from the UTF-16 little-endian bytes taken in reverse order, so
                // the high byte comes first. For U+0001 the bytes are 01 00 and the code is
                // "0001", which gives "&#x0001;".
                foreach (var codeByte in Encoding.Unicode.GetBytes(text[i].ToString()))
                {
                    code = string.Format("{0:X2}", codeByte) + code;
                }

                // Insert encoded character string into current position
                text.Replace(text[i].ToString(), "&#x" + code + ";");

                // Increase i by number of characters in the encoded string we just inserted
                i += code.Length + 4;
            }

            // The Replace call above swaps every occurrence of the character in the whole builder,
            // not only the one at position i. The cursor then moves past the inserted text, which
            // is "&#x" plus the code plus ";", that is code.Length + 4 characters.
            return text;
        }

        /// <summary>
        /// Runs HttpUtility.HtmlEncode first and the control-character pass second. The '&amp;'
        /// that the second pass inserts in "&amp;#x" therefore stays unencoded. A null input
        /// returns an empty string, not null.
        /// </summary>
        public static string HTMLEncode(string text, bool encodeLineEndings = true)
        {
            if (text == null) return "";

            // When encodeLineEndings is true, line breaks come out as "<br/>\n" after the HTML
            // encoding. The markup therefore survives into the output as real tags.
            return HtmlEncodeControlCharacters(new StringBuilder(HttpUtility.HtmlEncode(text)),
                encodeLineEndings).ToString();
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            Init();
        }

        public void AddTranslatePathError(Traverser.Path volume, Exception e)
        {
            // The comment joins the exception message with the volume's logical path in
            // parentheses. The condition added is a minor warning.
            var comment = $"{e.Message}({volume.LogicalPath})";
            AddCondition(new BackupCondition(BackupConditionSeverity.MinorWarning, BackupConditionEnum.VSS_MISSING_SNAPSHOT, comment,
                "GenericLogSection.AddTranslatePathError"));
        }
    }
}
