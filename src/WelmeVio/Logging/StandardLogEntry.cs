using System;
using System.Globalization;
using System.Text;

namespace WelmeVio.Logging
{
    /// <summary>
    /// One entry of the standard log. It is written as one line of tab-separated fields (see
    /// <see cref="StartString"/>) and read back from that line by <see cref="Parse"/>.
    /// </summary>
    [Serializable]
    public class StandardLogEntry : ILogEntry
    {
        /// <summary>The names of the fields of a line, in order.</summary>
        public static readonly string StartString = "ID\tDateTime\tLevel\tCategory\tTitle\tDescription\tErrorNumber\tExceptionName\tExceptionMessage\tException\tAttachments\tContext";

        private const int FieldCount = 12;

        public int ID { get; private set; }
        /// <summary>When the entry was made, in UTC.</summary>
        public DateTime DateTime { get; private set; }
        public string Level { get; private set; }
        public string EventCategory { get; private set; }
        public string EventTitle { get; private set; }
        public string EventDescription { get; private set; }
        public string ErrorNumber { get; private set; }
        public string ExceptionName { get; private set; }
        public string ExceptionMessage { get; private set; }
        public string ExceptionDescription { get; private set; }
        public string[] Attachments { get; private set; }
        public string Context { get; private set; }

        public bool IsException
        {
            get { return !string.IsNullOrEmpty(ExceptionName); }
        }

        public StandardLogEntry(int id, string level, string category, string title, string description, string errorNumber, Exception exception, string[] attachments)
            : this(id, level, category, title, description, errorNumber, exception, attachments, null)
        {
        }

        public StandardLogEntry(int id, string level, string category, string title, string description, string errorNumber, Exception exception, string[] attachments, string context)
            : this(id, level, category, title, description, errorNumber, exception, attachments, context, exception == null ? null : exception.ToString())
        {
        }

        public StandardLogEntry(int id, string level, string category, string title, string description, string errorNumber, Exception exception, string[] attachments, string context, string exceptionDescription)
        {
            ID = id;
            DateTime = DateTime.UtcNow;
            Level = level ?? string.Empty;
            EventCategory = category ?? string.Empty;
            EventTitle = title ?? string.Empty;
            EventDescription = description ?? string.Empty;
            ErrorNumber = errorNumber ?? string.Empty;
            ExceptionName = exception == null ? string.Empty : exception.GetType().FullName;
            ExceptionMessage = exception == null ? string.Empty : exception.Message;
            ExceptionDescription = exceptionDescription ?? string.Empty;
            Attachments = attachments ?? new string[0];
            Context = context ?? string.Empty;
        }

        private StandardLogEntry()
        {
        }

        /// <summary>
        /// The entry as one line; tabs, line breaks and backslashes inside fields are escaped.
        /// </summary>
        public string GetLineSummary()
        {
            string[] fields = new string[]
            {
                ID.ToString(CultureInfo.InvariantCulture),
                DateTime.ToString("o", CultureInfo.InvariantCulture),
                Level, EventCategory, EventTitle, EventDescription, ErrorNumber,
                ExceptionName, ExceptionMessage, ExceptionDescription,
                string.Join("|", Attachments),
                Context
            };
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = Escape(fields[i]);
            }
            return string.Join("\t", fields);
        }

        /// <summary>
        /// Reads an entry back from a line made by <see cref="GetLineSummary"/>; returns null for
        /// any other line (such as the <see cref="StartString"/> heading).
        /// </summary>
        public static StandardLogEntry Parse(string line)
        {
            if (string.IsNullOrEmpty(line))
                return null;
            string[] fields = line.Split('\t');
            if (fields.Length != FieldCount)
                return null;
            int id;
            DateTime dateTime;
            if (!int.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                return null;
            if (!DateTime.TryParse(fields[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dateTime))
                return null;
            for (int i = 2; i < fields.Length; i++)
            {
                fields[i] = Unescape(fields[i]);
            }
            StandardLogEntry entry = new StandardLogEntry();
            entry.ID = id;
            entry.DateTime = dateTime;
            entry.Level = fields[2];
            entry.EventCategory = fields[3];
            entry.EventTitle = fields[4];
            entry.EventDescription = fields[5];
            entry.ErrorNumber = fields[6];
            entry.ExceptionName = fields[7];
            entry.ExceptionMessage = fields[8];
            entry.ExceptionDescription = fields[9];
            entry.Attachments = fields[10].Length == 0 ? new string[0] : fields[10].Split('|');
            entry.Context = fields[11];
            return entry;
        }

        public override string ToString()
        {
            return GetLineSummary();
        }

        private static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            return value.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private static string Unescape(string value)
        {
            StringBuilder result = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '\\' && i + 1 < value.Length)
                {
                    char next = value[++i];
                    switch (next)
                    {
                        case 't': result.Append('\t'); break;
                        case 'r': result.Append('\r'); break;
                        case 'n': result.Append('\n'); break;
                        default: result.Append(next); break;
                    }
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}
