/*
 * Loads the in-product notification feed from a JSON file whose path comes from a registry
 * setting, and picks the notification to show. Load must run before GetActiveNotification can
 * return anything; until then the feed is null. Selection walks the notifications in order and
 * returns the first whose rule matches, so feed order sets priority.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Config;
using WelmeVio.Logging;

namespace WelmeVio.BA.WebServices.InProductNotifications
{
    public sealed class InProductNotificationManager
    {
        public const string RuleFileRegistryKey = "TestInProductNotificationsFile";

        /// <summary>
        /// Replaced wholesale on each Load call.
        /// </summary>
        private NotificationFeed feed;

        public NotificationFeed Feed
        {
            get { return feed; }
        }

        public void Load()
        {
            string json = LoadRulesJson();
            feed = RuleParser.ParseFeed(json);
            // Parse errors only reach the verbose debug log; they do not stop loading.
            foreach (string error in feed.ParseErrors)
            {
                EventLog.LogDebug(EventLevel.DebugVerbose, "Notifications", error);
            }
        }

        public InProductNotification GetActiveNotification(NotificationEvalContext context)
        {
            if (feed == null || context == null)
            {
                return null;
            }
            return SelectActiveNotification(feed.Notifications, context);
        }

        public static InProductNotification SelectActiveNotification(IEnumerable<InProductNotification> notifications, NotificationEvalContext context)
        {
            if (notifications == null || context == null)
            {
                return null;
            }
            // A rule that throws is logged and skipped so that later notifications can still be
            // picked. Null entries are skipped without logging.
            foreach (var notification in notifications)
            {
                try
                {
                    if (notification != null && notification.Matches(context))
                    {
                        return notification;
                    }
                }
                catch (Exception ex)
                {
                    EventLog.LogError(ErrorLevel.Medium, "Notifications", "0", "In-product notification rules", ex,
                        "Skipped a notification rule that failed to evaluate: " + (notification == null ? "<null>" : notification.Id));
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when no path is configured, when the file is absent, or when reading fails.
        /// Read errors are logged.
        /// </summary>
        private static string LoadRulesJson()
        {
            string path = ResolveRuleFilePath();
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            try
            {
                if (!System.IO.File.Exists(path))
                {
                    return null;
                }
                return System.IO.File.ReadAllText(path);
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Medium, "Notifications", "0", "In-product notification rules", ex,
                    "Could not read the notification rule file: " + path);
                return null;
            }
        }

        private static string ResolveRuleFilePath()
        {
            try
            {
                string value = ((IConfigHelper)ConfigHelper.RegistryOnly).GetProperty(string.Empty, RuleFileRegistryKey, string.Empty);
                // A blank or whitespace-only registry value counts as no file configured.
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Medium, "Notifications", "0", "In-product notification rules", ex,
                    "Could not resolve the notification rule file path.");
                return null;
            }
        }
    }
}
