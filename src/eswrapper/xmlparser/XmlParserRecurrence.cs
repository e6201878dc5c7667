/*
 * Translates recurrence data in both directions between a small XML vocabulary and the generated
 * web service recurrence classes. On read, CreateAppointmentRecurrence or CreateTaskRecurrence
 * splits a Recurrence element into its Pattern and Range children. Patterns are built by
 * CreateSimplePattern, or for tasks through CreateRecurrencePattern, and ranges by
 * CreateRecurrenceRange. On write, GetXml picks the task or calendar helper, and each builds a
 * Recurrence element from GetRecurrencePatternXml and GetRecurrenceRangeXml. Every element comes
 * from the inherited m_XmlDoc, and the private PatternType and EndType enums supply the text
 * written for RecurrenceType and EndType and matched again on read.
 */
using System;

using eswrapper;

namespace eswrapper.xmlparser
{
    /// <summary>
    /// Converts recurrence between the simple XML format and web service recurrence objects, in
    /// both directions.
    /// </summary>
    class XmlParserRecurrence : BaseXmlParser
    {
        public XmlParserRecurrence() : base()
        {
        }
        /// <summary>
        /// The names are written as RecurrenceType text through ToString and matched back by
        /// GetPatternType. None is only a read-side result for unknown text; the writer never
        /// produces it.
        /// </summary>
        private enum PatternType
        {
            Yearly,
            Monthly,
            Weekly,
            Daily,
            None
        }
        /// <summary>
        /// The names double as the text of the EndType element. NoEnd is never written, because
        /// GetRecurrenceRangeXml leaves the element out for open ranges and the reader's default
        /// restores it.
        /// </summary>
        private enum EndType
        {
            NoEnd,
            Occurrences,
            EndBy
        }
        /// <summary>
        /// Looks up the recurrence node at xmlPath under node; a missing node yields null rather
        /// than an exception.
        /// </summary>
        public ExchangeWebServices.RecurrenceType CreateAppointmentRecurrence(string xmlPath, System.Xml.XmlNode node)
        {
            // xmlPath is evaluated as XPath relative to node, so node itself has to be non-null
            // even though the found node may be missing.
            return CreateAppointmentRecurrence(node.SelectSingleNode(xmlPath));
        }
        /// <summary>
        /// Appointments never get a regenerating pattern: the pattern is always built by
        /// CreateSimplePattern, whatever IsRegenerating says.
        /// </summary>
        public ExchangeWebServices.RecurrenceType CreateAppointmentRecurrence(System.Xml.XmlNode node)
        {
            if (node == null)
                return null;

            ExchangeWebServices.RecurrenceType recurrence = new ExchangeWebServices.RecurrenceType();
            // Item holds the pattern and Item1 the range, and GetRecurrenceXml reads them back in
            // the same roles when writing.
            recurrence.Item = CreateSimplePattern(node.SelectSingleNode("Pattern"));
            recurrence.Item1 = CreateRecurrenceRange(node.SelectSingleNode("Range"));
            return recurrence;
        }
        public ExchangeWebServices.TaskRecurrenceType CreateTaskRecurrence(string xmlPath, System.Xml.XmlNode node)
        {
            return CreateTaskRecurrence(node.SelectSingleNode(xmlPath));
        }
        /// <summary>
        /// Tasks honour IsRegenerating, so a task can come back as a regenerating pattern.
        /// </summary>
        public ExchangeWebServices.TaskRecurrenceType CreateTaskRecurrence(System.Xml.XmlNode node)
        {
            if (node == null)
                return null;

            ExchangeWebServices.TaskRecurrenceType recurrence = new ExchangeWebServices.TaskRecurrenceType();
            // A missing or unknown RecurrenceType makes either pattern builder return null, so
            // Item can stay null while Item1 still gets a range.
            recurrence.Item = CreateRecurrencePattern(node.SelectSingleNode("Pattern"));
            recurrence.Item1 = CreateRecurrenceRange(node.SelectSingleNode("Range"));
            return recurrence;
        }
        /// <summary>
        /// Only tasks and calendar items carry recurrence; any other item type, or an item without
        /// recurrence, yields null.
        /// </summary>
        public override System.Xml.XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            System.Xml.XmlNode node = null;
            // Both helpers return null for an item without Recurrence, so node can be null on
            // either branch as well as on the early return.
            if (item is ExchangeWebServices.TaskType)
                node = GetTaskRecurrenceXml(item as ExchangeWebServices.TaskType);
            else if (item is ExchangeWebServices.CalendarItemType)
                node = GetRecurrenceXml(item as ExchangeWebServices.CalendarItemType);
            else
                return null;

            return node;
        }
        #region GetXml helpers
        private System.Xml.XmlNode GetTaskRecurrenceXml(ExchangeWebServices.TaskType item)
        {
            if (item.Recurrence == null)
                return null;
            // The element is created in m_XmlDoc but not attached anywhere; the returned node is
            // placed by the caller.
            System.Xml.XmlNode node = m_XmlDoc.CreateElement("Recurrence");
            ExchangeWebServices.TaskRecurrenceType rType = item.Recurrence;
            // Pattern goes in before Range; the readers look both up by name with
            // SelectSingleNode, so their order does not matter on read.
            node.AppendChild(this.GetRecurrencePatternXml(rType.Item));
            node.AppendChild(this.GetRecurrenceRangeXml(rType.Item1));

            return node;
        }
        private System.Xml.XmlNode GetRecurrenceXml(ExchangeWebServices.CalendarItemType item)
        {
            if (item.Recurrence == null)
                return null;
            System.Xml.XmlNode node = m_XmlDoc.CreateElement("Recurrence");
            ExchangeWebServices.RecurrenceType rType = item.Recurrence;
            // This layout is the same as the task helper's, so one reader accepts output from
            // either path.
            node.AppendChild(this.GetRecurrencePatternXml(rType.Item));
            node.AppendChild(this.GetRecurrenceRangeXml(rType.Item1));

            return node;
        }
        /// <summary>
        /// Writes RecurrenceType, IsRegenerating and the fields that belong to the pattern's
        /// concrete class. Relative and absolute variants share the same RecurrenceType text, so a
        /// reader tells them apart by which fields are present.
        /// </summary>
        private System.Xml.XmlNode GetRecurrencePatternXml(ExchangeWebServices.RecurrencePatternBaseType pattern)
        {
            System.Xml.XmlNode pNode = m_XmlDoc.CreateElement("Pattern");
            // RecurrenceType and IsRegenerating are appended first so they lead the Pattern
            // element; their text is filled in afterwards by whichever branch matches.
            System.Xml.XmlNode patternTypeNode = pNode.AppendChild(m_XmlDoc.CreateElement("RecurrenceType"));
            System.Xml.XmlNode regenNode = pNode.AppendChild(m_XmlDoc.CreateElement("IsRegenerating"));
            // Defaults to non-regenerating; only the regenerating branches below switch it to "1".
            regenNode.InnerText = "0";
            System.Xml.XmlNode tmpNode = null;
            // Each branch tests a different concrete type, so for a given pattern at most one
            // branch runs even without else.
            if (pattern is ExchangeWebServices.AbsoluteYearlyRecurrencePatternType)
            {
                // For example, an absolute yearly pattern on day 15 of March gives RecurrenceType
                // Yearly, DayOfMonth 15 and Month March. The non-zero DayOfMonth is what sends
                // CreateSimplePattern back to the absolute variant.
                patternTypeNode.InnerText = PatternType.Yearly.ToString();
                ExchangeWebServices.AbsoluteYearlyRecurrencePatternType p = pattern as ExchangeWebServices.AbsoluteYearlyRecurrencePatternType;
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("DayOfMonth"));
                tmpNode.InnerText = p.DayOfMonth.ToString();
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("Month"));
                tmpNode.InnerText = p.Month.ToString();
            }
            if (pattern is ExchangeWebServices.AbsoluteMonthlyRecurrencePatternType)
            {
                // Interval is written for absolute monthly patterns but not for yearly ones, whose
                // classes the reader builds without it.
                patternTypeNode.InnerText = PatternType.Monthly.ToString();
                ExchangeWebServices.AbsoluteMonthlyRecurrencePatternType p = pattern as ExchangeWebServices.AbsoluteMonthlyRecurrencePatternType;
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("DayOfMonth"));
                tmpNode.InnerText = p.DayOfMonth.ToString();
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                tmpNode.InnerText = p.Interval.ToString();
            }
            if (pattern is ExchangeWebServices.RelativeYearlyRecurrencePatternType)
            {
                patternTypeNode.InnerText = PatternType.Yearly.ToString();
                ExchangeWebServices.RelativeYearlyRecurrencePatternType p = pattern as ExchangeWebServices.RelativeYearlyRecurrencePatternType;
                // The relative yearly pattern writes its day as "DayOfWeek", like the relative
                // monthly one. CreateSimplePattern reads the yearly DaysOfWeek from
                // "DayOfWeek", so this field is read back by that path.
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("DayOfWeekIndex"));
                // ToString gives the enum name, such as Second, which CreateSimplePattern later
                // passes to GetEnumByName.
                tmpNode.InnerText = p.DayOfWeekIndex.ToString();
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("DayOfWeek"));
                // For this class DaysOfWeek is a string and is copied as is. The relative monthly
                // branch instead writes an enum name.
                tmpNode.InnerText = p.DaysOfWeek;
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("Month"));
                tmpNode.InnerText = p.Month.ToString();
            }
            if (pattern is ExchangeWebServices.RelativeMonthlyRecurrencePatternType)
            {
                patternTypeNode.InnerText = PatternType.Monthly.ToString();
                ExchangeWebServices.RelativeMonthlyRecurrencePatternType p = pattern as ExchangeWebServices.RelativeMonthlyRecurrencePatternType;
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("DayOfWeekIndex"));
                tmpNode.InnerText = p.DayOfWeekIndex.ToString();
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("DayOfWeek"));
                // The enum name, such as Weekday, is written here. The reader's DayOfWeek switch
                // maps exactly these names back, so any other text would come back as Sunday.
                tmpNode.InnerText = p.DaysOfWeek.ToString();
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                tmpNode.InnerText = p.Interval.ToString();
            }
            if (pattern is ExchangeWebServices.DailyRecurrencePatternType)
            {
                patternTypeNode.InnerText = PatternType.Daily.ToString();
                ExchangeWebServices.DailyRecurrencePatternType p = pattern as ExchangeWebServices.DailyRecurrencePatternType;
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                tmpNode.InnerText = p.Interval.ToString();
            }
            if (pattern is ExchangeWebServices.WeeklyRecurrencePatternType)
            {
                patternTypeNode.InnerText = PatternType.Weekly.ToString();
                ExchangeWebServices.WeeklyRecurrencePatternType p = pattern as ExchangeWebServices.WeeklyRecurrencePatternType;
                // Weekly days go into a Days element rather than DayOfWeek, which matches the
                // reader. That element has no Day children, so on read its text is taken whole.
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("Days"));
                tmpNode.InnerText = p.DaysOfWeek.ToString();
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                tmpNode.InnerText = p.Interval.ToString();
            }
            if (pattern is ExchangeWebServices.YearlyRegeneratingPatternType)
            {
                // Regenerating branches switch IsRegenerating to 1, which sends a task back
                // through CreateRegenPattern on read. Only Interval survives for these patterns.
                regenNode.InnerText = "1";
                patternTypeNode.InnerText = PatternType.Yearly.ToString();
                ExchangeWebServices.YearlyRegeneratingPatternType p = pattern as ExchangeWebServices.YearlyRegeneratingPatternType;
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                tmpNode.InnerText = p.Interval.ToString();
            }
            if (pattern is ExchangeWebServices.MonthlyRegeneratingPatternType)
            {
                regenNode.InnerText = "1";
                patternTypeNode.InnerText = PatternType.Monthly.ToString();
                ExchangeWebServices.MonthlyRegeneratingPatternType p = pattern as ExchangeWebServices.MonthlyRegeneratingPatternType;
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                tmpNode.InnerText = p.Interval.ToString();
            }
            if (pattern is ExchangeWebServices.WeeklyRegeneratingPatternType)
            {
                regenNode.InnerText = "1";
                patternTypeNode.InnerText = PatternType.Weekly.ToString();
                ExchangeWebServices.WeeklyRegeneratingPatternType p = pattern as ExchangeWebServices.WeeklyRegeneratingPatternType;
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                tmpNode.InnerText = p.Interval.ToString();
            }
            if (pattern is ExchangeWebServices.DailyRegeneratingPatternType)
            {
                regenNode.InnerText = "1";
                patternTypeNode.InnerText = PatternType.Daily.ToString();
                ExchangeWebServices.DailyRegeneratingPatternType p = pattern as ExchangeWebServices.DailyRegeneratingPatternType;
                tmpNode = pNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                tmpNode.InnerText = p.Interval.ToString();
            }

            // A null pattern, or one matching no branch, still yields a Pattern element with empty
            // RecurrenceType and IsRegenerating 0. On read it goes to CreateSimplePattern, whose
            // None case returns a null pattern.
            return pNode;
        }
        /// <summary>
        /// StartDate is always written, formatted as de-DE. NumberOfOccurrences or EndDate follows
        /// only for numbered or end-date ranges, each together with its EndType element.
        /// </summary>
        private System.Xml.XmlNode GetRecurrenceRangeXml(ExchangeWebServices.RecurrenceRangeBaseType range)
        {
            System.Xml.XmlNode node = m_XmlDoc.CreateElement("Range");
            System.Xml.XmlNode tmpNode = null;
            tmpNode = node.AppendChild(m_XmlDoc.CreateElement("StartDate"));
            // The de-DE culture prints day, month and year separated by dots, followed by the
            // time. CreateRecurrenceRange parses with the same culture, so the date reads back the
            // same. The false argument turns off user overrides of the culture's formats.
            tmpNode.InnerText = range.StartDate.ToString(new System.Globalization.CultureInfo("de-DE", false));
            // A no-end range matches neither branch and gets no EndType element; the reader's
            // NoEnd default covers that case.
            if (range is ExchangeWebServices.NumberedRecurrenceRangeType)
            {
                ExchangeWebServices.NumberedRecurrenceRangeType r = range as ExchangeWebServices.NumberedRecurrenceRangeType;
                tmpNode = node.AppendChild(m_XmlDoc.CreateElement("NumberOfOccurrences"));
                // The count is written as a plain integer so that Convert.ToInt32 can read it
                // back.
                tmpNode.InnerText = r.NumberOfOccurrences.ToString();
                tmpNode = node.AppendChild(m_XmlDoc.CreateElement("EndType"));
                tmpNode.InnerText = EndType.Occurrences.ToString();
            }
            else if (range is ExchangeWebServices.EndDateRecurrenceRangeType)
            {
                ExchangeWebServices.EndDateRecurrenceRangeType r = range as ExchangeWebServices.EndDateRecurrenceRangeType;
                tmpNode = node.AppendChild(m_XmlDoc.CreateElement("EndDate"));
                // The end date uses the same de-DE format as StartDate, so both parse alike on
                // read.
                tmpNode.InnerText = r.EndDate.ToString(new System.Globalization.CultureInfo("de-DE", false));
                tmpNode = node.AppendChild(m_XmlDoc.CreateElement("EndType"));
                tmpNode.InnerText = EndType.EndBy.ToString();
            }
            return node;
        }
        #endregion
        /// <summary>
        /// Only the task path comes through here; appointments go straight to CreateSimplePattern.
        /// </summary>
        private ExchangeWebServices.RecurrencePatternBaseType CreateRecurrencePattern(System.Xml.XmlNode node)
        {
            // Any value other than "1", including a missing node, counts as non-regenerating.
            bool bRegen = this.GetNodeValueIfExist("IsRegenerating", node, "0") == "1" ? true : false;
            if (bRegen)
                return CreateRegenPattern(node);
            else
                return CreateSimplePattern(node);
        }
        /// <summary>
        /// EndType defaults to NoEnd when absent or unrecognised. Dates are parsed as de-DE, so
        /// "31.12.2020" means 31 December. A missing StartDate or EndDate falls back to the current
        /// time.
        /// </summary>
        private ExchangeWebServices.RecurrenceRangeBaseType CreateRecurrenceRange(System.Xml.XmlNode node)
        {

            EndType endType = this.GetEndType(this.GetNodeValueIfExist("EndType", node, "NoEnd"));
            // The range starts out as a no-end range, so the default case of the switch only has
            // to set StartDate.
            ExchangeWebServices.RecurrenceRangeBaseType range = new ExchangeWebServices.NoEndRecurrenceRangeType();
            DateTime dtStart = DateTime.Now;
            System.Xml.XmlNode nodeDate = node.SelectSingleNode("StartDate");
            // DateTime.Parse throws FormatException on text that is not a date in de-DE form, and
            // nothing in this method catches it.
            if (nodeDate != null)
                dtStart = DateTime.Parse(nodeDate.InnerText, new System.Globalization.CultureInfo("de-DE", false));
            // A missing NumberOfOccurrences converts null to 0.
            int numOfOccurs = Convert.ToInt32(this.GetNodeValueIfExist("NumberOfOccurrences", node, null));
            // dtEnd is only stored in the EndBy case, but it is also compared with dtStart below,
            // which can change endType.
            DateTime dtEnd = DateTime.Now;
            System.Xml.XmlNode nodeEndDate = node.SelectSingleNode("EndDate");
            if (nodeEndDate != null)
                dtEnd = DateTime.Parse(nodeEndDate.InnerText, new System.Globalization.CultureInfo("de-DE", false));

            // When both dates are missing, both fall back to DateTime.Now and can compare equal,
            // which forces a numbered range. Equal explicit dates do the same.
            if (dtEnd == dtStart)
                endType = EndType.Occurrences;

            // Example: EndType Occurrences with NumberOfOccurrences 10 gives a numbered range of
            // 10 from StartDate. EndType EndBy without an EndDate takes DateTime.Now as its end.
            // NoEnd keeps the range created above.
            switch (endType)
            {
                case EndType.Occurrences:
                    {
                        // When the NumberOfOccurrences node was missing, 0 is stored here as is.
                        range = new ExchangeWebServices.NumberedRecurrenceRangeType();
                        (range as ExchangeWebServices.NumberedRecurrenceRangeType).NumberOfOccurrences = numOfOccurs;
                        (range as ExchangeWebServices.NumberedRecurrenceRangeType).StartDate = dtStart;
                    } break;
                case EndType.EndBy:
                    {
                        range = new ExchangeWebServices.EndDateRecurrenceRangeType();
                        (range as ExchangeWebServices.EndDateRecurrenceRangeType).EndDate = dtEnd;
                        (range as ExchangeWebServices.EndDateRecurrenceRangeType).StartDate = dtStart;
                    } break;
                default:
                    {
                        // StartDate is set through the base type, because every range kind carries
                        // it.
                        range.StartDate = dtStart;
                    } break;
            }

            return range;
        }
        #region CreateRecurrenceHelpers
        /// <summary>
        /// Matching is exact and case-sensitive; anything else, including null, gives None.
        /// </summary>
        private PatternType GetPatternType(string type)
        {
            if (type == "Yearly")
                return PatternType.Yearly;
            if (type == "Monthly")
                return PatternType.Monthly;
            if (type == "Weekly")
                return PatternType.Weekly;
            if (type == "Daily")
                return PatternType.Daily;
            return PatternType.None;
        }
        /// <summary>
        /// Unlike GetPatternType, there is no separate value for unknown text. Null or unrecognised
        /// text falls to NoEnd and reads as an open-ended range.
        /// </summary>
        private EndType GetEndType(string type)
        {
            if (type == "NoEnd")
                return EndType.NoEnd;
            if (type == "Occurrences")
                return EndType.Occurrences;
            if (type == "EndBy")
                return EndType.EndBy;

            return EndType.NoEnd;
        }
        /// <summary>
        /// The Yearly, Monthly and Weekly cases jump to Daily so the interval is set in one place.
        /// None returns null.
        /// </summary>
        private ExchangeWebServices.RecurrencePatternBaseType CreateRegenPattern(System.Xml.XmlNode node)
        {
            // RecurrenceType is matched against the names the writer takes from PatternType, so
            // Yearly here pairs with YearlyRegeneratingPatternType on the write side.
            PatternType type = GetPatternType(this.GetNodeValueIfExist("RecurrenceType", node, null));
            // A missing Interval becomes 0.
            int interval = Convert.ToInt32(this.GetNodeValueIfExist("Interval", node, "0"));
            // Preset to the daily class so the Daily case can use it directly; the other cases
            // replace it before jumping.
            ExchangeWebServices.RegeneratingPatternBaseType rPattern = new ExchangeWebServices.DailyRegeneratingPatternType();

            switch (type)
            {
                case PatternType.Yearly:
                    {
                        rPattern = new ExchangeWebServices.YearlyRegeneratingPatternType();
                    } goto case PatternType.Daily;
                case PatternType.Monthly:
                    {
                        rPattern = new ExchangeWebServices.MonthlyRegeneratingPatternType();
                    } goto case PatternType.Daily;
                case PatternType.Weekly:
                    {
                        rPattern = new ExchangeWebServices.WeeklyRegeneratingPatternType();
                    } goto case PatternType.Daily;
                case PatternType.Daily:
                    {
                        // Interval belongs to the shared RegeneratingPatternBaseType, so this one
                        // assignment serves all four classes. Example: Monthly with Interval 2
                        // builds a monthly regenerating pattern, jumps here and returns it with
                        // Interval 2.
                        rPattern.Interval = interval;
                        return rPattern;
                    };
            }

            // Only reached for None, since every other case returns from inside the switch.
            return null;
        }
        /// <summary>
        /// Day of month 0 (missing) selects the relative variant for yearly and monthly patterns; a
        /// non-zero day selects the absolute variant.
        /// </summary>
        private ExchangeWebServices.RecurrencePatternBaseType CreateSimplePattern(System.Xml.XmlNode node)
        {
            PatternType type = GetPatternType(this.GetNodeValueIfExist("RecurrenceType", node, null));
            // Convert.ToInt32 throws FormatException on non-numeric text, so a present Interval
            // must hold digits.
            int interval = Convert.ToInt32(this.GetNodeValueIfExist("Interval", node, "0"));
            string days = "";
            // Days is read for every pattern type but only the Weekly case uses it.
            System.Xml.XmlNode ndDays = node.SelectSingleNode("Days");
            if (ndDays != null)
            {
                System.Xml.XmlNodeList dayList = ndDays.SelectNodes("Day");
                // Child Day elements are joined with trailing spaces, e.g. "Monday Friday ";
                // otherwise the whole text is taken as is.
                if (dayList.Count > 0)
                {
                    // This iterates all child nodes of Days, not only the Day elements counted
                    // above.
                    foreach (System.Xml.XmlNode dayNode in ndDays)
                        days += dayNode.InnerText + " ";
                }
                else
                {
                    // With no Day children the text is used whole, so "Monday Friday" passes
                    // through without a trailing space.
                    days = ndDays.InnerText;
                }
            }
            // An unknown or missing DayOfWeek leaves Sunday.
            ExchangeWebServices.DayOfWeekType dayWeekType = ExchangeWebServices.DayOfWeekType.Sunday;
            // The raw text is also kept in dayOfWeek. The relative yearly variant takes this
            // string, while the relative monthly variant takes the mapped enum.
            string dayOfWeek = this.GetNodeValueIfExist("DayOfWeek", node, null);
            switch (dayOfWeek)
            {
                case "Day": dayWeekType = ExchangeWebServices.DayOfWeekType.Day; break;
                case "Friday": dayWeekType = ExchangeWebServices.DayOfWeekType.Friday; break;
                case "Monday": dayWeekType = ExchangeWebServices.DayOfWeekType.Monday; break;
                case "Saturday": dayWeekType = ExchangeWebServices.DayOfWeekType.Saturday; break;
                case "Sunday": dayWeekType = ExchangeWebServices.DayOfWeekType.Sunday; break;
                case "Thursday": dayWeekType = ExchangeWebServices.DayOfWeekType.Thursday; break;
                case "Tuesday": dayWeekType = ExchangeWebServices.DayOfWeekType.Tuesday; break;
                case "Wednesday": dayWeekType = ExchangeWebServices.DayOfWeekType.Wednesday; break;
                case "Weekday": dayWeekType = ExchangeWebServices.DayOfWeekType.Weekday; break;
                case "WeekendDay": dayWeekType = ExchangeWebServices.DayOfWeekType.WeekendDay; break;
            };
            // A value of 0 stands both for a missing node and for the relative choice in the
            // switch below.
            int day = Convert.ToInt32(this.GetNodeValueIfExist("DayOfMonth", node, "0"));
            // DayOfWeekIndex stays First unless the node is present.
            ExchangeWebServices.DayOfWeekIndexType dWeekIndex = ExchangeWebServices.DayOfWeekIndexType.First;
            string w = "";
            // TryToGetNodeValue reports through its return value whether the value was read and
            // hands the text back through w.
            if (this.TryToGetNodeValue(ref w, "DayOfWeekIndex", node))
            {
                // The name, for example Last, is turned into the matching DayOfWeekIndexType
                // value.
                dWeekIndex = this.GetEnumByName<ExchangeWebServices.DayOfWeekIndexType>(w);
            }

            // An unknown or missing Month leaves January.
            ExchangeWebServices.MonthNamesType month = ExchangeWebServices.MonthNamesType.January;
            string mon = this.GetNodeValueIfExist("Month", node, null);
            if (!String.IsNullOrEmpty(mon))
            {
                switch (mon)
                {
                    case "April": month = ExchangeWebServices.MonthNamesType.April; break;
                    case "August": month = ExchangeWebServices.MonthNamesType.August; break;
                    case "December": month = ExchangeWebServices.MonthNamesType.December; break;
                    case "February": month = ExchangeWebServices.MonthNamesType.February; break;
                    case "January": month = ExchangeWebServices.MonthNamesType.January; break;
                    case "July": month = ExchangeWebServices.MonthNamesType.July; break;
                    case "June": month = ExchangeWebServices.MonthNamesType.June; break;
                    case "March": month = ExchangeWebServices.MonthNamesType.March; break;
                    case "May": month = ExchangeWebServices.MonthNamesType.May; break;
                    case "November": month = ExchangeWebServices.MonthNamesType.November; break;
                    case "October": month = ExchangeWebServices.MonthNamesType.October; break;
                    case "September": month = ExchangeWebServices.MonthNamesType.September; break;
                };
            }

            // Example: Yearly with DayOfMonth 0 or missing, DayOfWeek Monday, DayOfWeekIndex
            // Second and Month May builds a relative yearly pattern. The same input with
            // DayOfMonth 12 builds an absolute yearly pattern on day 12 of May and drops DayOfWeek
            // and the index.
            switch (type)
            {
                case PatternType.Yearly:
                    {
                        if (day == 0)
                            return new ExchangeWebServices.RelativeYearlyRecurrencePatternType()
                            {
                                Month = month,
                                DaysOfWeek = dayOfWeek,
                                DayOfWeekIndex = dWeekIndex
                            };
                        else
                            return new ExchangeWebServices.AbsoluteYearlyRecurrencePatternType()
                            {
                                Month = month,
                                DayOfMonth = day
                            };
                    };
                // Monthly patterns keep Interval in both variants, and the parsed Month is not
                // used here.
                case PatternType.Monthly:
                    {
                        if (day == 0)
                            return new ExchangeWebServices.RelativeMonthlyRecurrencePatternType()
                            {
                                DaysOfWeek = dayWeekType,
                                DayOfWeekIndex = dWeekIndex,
                                Interval = interval
                            };
                        else

                            return new ExchangeWebServices.AbsoluteMonthlyRecurrencePatternType()
                            {
                                DayOfMonth = day,
                                Interval = interval
                            };
                    };
                case PatternType.Weekly:
                    {
                        // Weekly takes the Days string gathered above, not DayOfWeek.
                        return new ExchangeWebServices.WeeklyRecurrencePatternType()
                        {
                            Interval = interval,
                            DaysOfWeek = days
                        };
                    };
                case PatternType.Daily:
                    {
                        return new ExchangeWebServices.DailyRecurrencePatternType()
                        {
                            Interval = interval
                        };
                    };
                // None, from a missing or unknown RecurrenceType, yields no pattern.
                default:
                    {
                        return null;
                    };
            };
        }
        #endregion
    }
}
