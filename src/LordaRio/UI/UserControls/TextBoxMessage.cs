namespace LordaRio.UI.UserControls
{
    using System.Drawing;

    using LordaRio.ServiceClasses;

    /// <summary>
    /// A message as the text view of the messages panel shows it: its text and colour.
    /// </summary>
    public class TextBoxMessage
    {
        public Color Color { get; set; }

        public string Message { get; set; }

        public NotificationMessage.MessageTypes Type { get; set; }
    }
}
