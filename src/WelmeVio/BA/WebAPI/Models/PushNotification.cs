
/*
 * A message whose type is preset to "PushNotification", carrying its own notification type string.
 */
namespace WelmeVio.BA.WebAPI.Models
{
    public class PushNotification : Message<object>
    {
        public PushNotification()
        {
            MessageType = "PushNotification";
        }

        public string NotificationType { get; set; }
    }
}
