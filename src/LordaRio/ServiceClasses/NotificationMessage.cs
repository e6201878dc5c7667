using System;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// A line of the notification panel: its kind (a greyed-out line is an Option), its id (0 for
    /// a line that never blocks another), its text and when it was listed. Prefix goes before the
    /// text of an injection error's line each time the count is rewritten.
    /// </summary>
    public class NotificationMessage
    {
        public enum MessageTypes
        {
            Notify,
            Warning,
            Error,
            Option
        }

        public enum MessageId
        {
            None,
            Error,
            ConnectionBreak,
            ReopenTip,
            shadowUpdList
        }

        public MessageId ID;
        public MessageTypes Type;
        public string Message;
        public string Prefix;
        public bool AllowDuplicates;
        public DateTime AddTime;
        public InjectionError InjectionError;

        public NotificationMessage(MessageTypes type, string message, string prefix)
            : this(MessageId.None, type, message, prefix, false, false)
        {
        }

        /// <summary>
        /// An error line takes the Error id unless it names its own, so a later success can grey
        /// out the errors (DisableMessage(MessageId.Error)).
        /// </summary>
        public NotificationMessage(MessageId id, MessageTypes type, string message, string prefix, bool allowDuplicates, bool keepId)
        {
            ID = id == MessageId.None && type == MessageTypes.Error && !keepId ? MessageId.Error : id;
            Type = type;
            Message = message;
            Prefix = prefix;
            AllowDuplicates = allowDuplicates;
        }

        public string AddPrefix(string text)
        {
            return string.IsNullOrEmpty(Prefix) ? text : Prefix + " " + text;
        }
    }

    /// <summary>
    /// The failures of one injection: how many items failed so far and the last error. Refresh
    /// rewrites the listed line with the new count instead of adding one.
    /// </summary>
    public class InjectionError
    {
        public int Id;
        public int Count;
        public string Message;
        public bool Refresh;
    }
}
