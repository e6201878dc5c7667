
/*
 * Singleton proxy that supplies only a notification source name and adds no event handlers of its
 * own. Its constructor is public, so instances other than Instance can be created.
 */
namespace WelmeVio.BA.WebAPI.SignalR
{
    public class DestinationCheckProxy : NotificationsProxy, INotificationSource
    {
        private static readonly DestinationCheckProxy _instance;

        static DestinationCheckProxy()
        {
            _instance = new DestinationCheckProxy();
        }

        public DestinationCheckProxy()
        {

        }
        public static DestinationCheckProxy Instance
        {
            get { return _instance; }
        }

        string INotificationSource.Name
        {
            get { return @"DestinationCheckNotificationsSource"; }
        }
    }

}
