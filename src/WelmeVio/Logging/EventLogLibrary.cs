/*
 * Writes a single text message to the Windows event log under the fixed source name from
 * GetAppName, as information (event id 1), warning (id 2) or error (id 3), each with category 0.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing;

namespace WelmeVio.Logging
{
    [Serializable]
    public class EventLogLibrary
    {
        private static string GetAppName()
        {
            return "PrineRex";
        }

        public static void LogInformation(string text)
        {
            EventInstance evtInfo = new EventInstance(1, 0, EventLogEntryType.Information);

            // Exceptions from WriteEvent are swallowed, so a logging failure never reaches the
            // caller; the warning and error methods do the same.
            try
            {
                System.Diagnostics.EventLog.WriteEvent(GetAppName(), evtInfo, text);
            }
            catch (Exception )
            {
            }
        }

        public static void LogWarning(string text)
        {
            EventInstance evtInfo = new EventInstance(2, 0, EventLogEntryType.Warning);

            try
            {
                System.Diagnostics.EventLog.WriteEvent(GetAppName(), evtInfo, text);
            }
            catch (Exception )
            {
            }
        }

        public static void LogError(string text)
        {
            EventInstance evtInfo = new EventInstance(3, 0, EventLogEntryType.Error);

            try
            {
                System.Diagnostics.EventLog.WriteEvent(GetAppName(), evtInfo, text);
            }
            catch (Exception )
            {
            }
        }
    }
}
