/*
 * Holds parsed notifications plus parse messages; Version stays 0 when ParseFeed stops before
 * accepting a version, and both lists start empty so callers never see null.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.WebServices.InProductNotifications
{
    // Top-level document produced by parsing the feed JSON.
    public sealed class NotificationFeed
    {
        public int Version { get; set; }
        public IList<InProductNotification> Notifications { get; private set; }
        public IList<string> ParseErrors { get; private set; }

        public NotificationFeed()
        {
            Notifications = new List<InProductNotification>();
            ParseErrors = new List<string>();
        }
    }
}
