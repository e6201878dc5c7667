using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Xml.Linq;

namespace WelmeVio.Diagnostics
{
    /// <summary>
    /// Reads records of the Windows event logs in a time window: the BA's own job start, end and
    /// hang events (which the BA's WinEventLog writes to the Application log under the source
    /// PrineRex, ids 5632 to 5636) and the system's shutdown events.
    /// </summary>
    public static class EventLogHelper
    {
        /// <summary>A log and an XPath filter of its events.</summary>
        public class EventConfiguration
        {
            public readonly string LogName;
            public readonly string Query;

            public EventConfiguration(string logName, string query)
            {
                LogName = logName;
                Query = query;
            }
        }

        /// <summary>What a shutdown event tells: an intended shutdown or a crash.</summary>
        public class ShutdownEvent
        {
            public readonly EventKind EventKind;

            public ShutdownEvent(EventKind eventKind)
            {
                EventKind = eventKind;
            }
        }

        public static readonly EventConfiguration JobStartEventConfiguration =
            new EventConfiguration("Application", "*[System[Provider[@Name='PrineRex'] and (EventID=5632)]]");

        /// <summary>A job ends with success (5633), failure (5634) or warnings (5635).</summary>
        public static readonly EventConfiguration JobEndEventConfiguration =
            new EventConfiguration("Application", "*[System[Provider[@Name='PrineRex'] and (EventID=5633 or EventID=5634 or EventID=5635)]]");

        public static readonly EventConfiguration JobHangEventConfiguration =
            new EventConfiguration("Application", "*[System[Provider[@Name='PrineRex'] and (EventID=5636)]]");

        /// <summary>
        /// The System log's shutdown events: 1074 (a shutdown was asked for) and 6006 (the event
        /// log service stopped cleanly) are intended; 6008 (the previous shutdown was unexpected)
        /// and 41 (Kernel-Power: restarted without a clean shutdown) are crashes.
        /// </summary>
        private static readonly EventConfiguration ShutdownEventConfiguration =
            new EventConfiguration("System", "*[System[(EventID=1074 or EventID=6006 or EventID=6008 or EventID=41)]]");

        public static List<EventRecord> GetEventRecords(EventConfiguration configuration, DateTime from, DateTime to, bool reverse, int maxEventsToRetrieve)
        {
            return GetEventRecords(configuration.LogName, configuration.Query, from, to, reverse, maxEventsToRetrieve);
        }

        /// <summary>
        /// The log's records matching the query and created between from and to (inclusive), oldest
        /// first or, with reverse, newest first; at most maxEventsToRetrieve. The caller disposes them.
        /// </summary>
        public static List<EventRecord> GetEventRecords(string logName, string query, DateTime from, DateTime to, bool reverse, int maxEventsToRetrieve)
        {
            var records = new List<EventRecord>();
            var eventQuery = new EventLogQuery(logName, PathType.LogName, query) { ReverseDirection = reverse };
            using (var reader = new EventLogReader(eventQuery))
            {
                for (EventRecord record = reader.ReadEvent(); record != null && records.Count < maxEventsToRetrieve; record = reader.ReadEvent())
                {
                    DateTime? created = record.TimeCreated;
                    if (created.HasValue && created.Value >= from && created.Value <= to)
                        records.Add(record);
                    else
                        record.Dispose();
                }
            }
            return records;
        }

        /// <summary>The shutdown events between from and to, each with its kind.</summary>
        public static Dictionary<EventRecord, ShutdownEvent> GetShutdownEvents(DateTime from, DateTime to, bool reverse, int maxEventsToRetrieve)
        {
            return GetEventRecords(ShutdownEventConfiguration, from, to, reverse, maxEventsToRetrieve)
                .ToDictionary(record => record, record => new ShutdownEvent(record.Id == 1074 || record.Id == 6006 ? EventKind.Intentional : EventKind.Erroneous));
        }

        /// <summary>
        /// The value of the record's named property (an element of its UserData, or a Data element of
        /// its EventData with that Name); null when it has none.
        /// </summary>
        public static object UserProperty(EventRecord record, string name)
        {
            XElement root = XElement.Parse(record.ToXml());
            XElement element = root.Descendants().FirstOrDefault(e => e.Parent != null && e.Parent.Parent != null
                                                                       && e.Parent.Parent.Name.LocalName == "UserData" && e.Name.LocalName == name)
                               ?? root.Descendants().FirstOrDefault(e => e.Name.LocalName == "Data" && (string)e.Attribute("Name") == name);
            return element == null ? null : element.Value;
        }
    }
}
