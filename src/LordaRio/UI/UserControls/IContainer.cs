using LordaRio.ServiceClasses;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// A screen the controller passes commands to and asks for what it holds.
    /// </summary>
    public interface IContainer
    {
        void Notification(UGCommand command, object obj, string toElement = "");

        object Request(UGCommand command, object obj, string toElement = "");
    }
}
