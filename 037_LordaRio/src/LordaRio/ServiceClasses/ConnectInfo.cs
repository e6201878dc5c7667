using AsyncClient.DataTypes.Full;
using LordaRio.UI.UserForms;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// A connection to an Exchange server: what the connect form was given, and the server and
    /// mailbox nodes it got.
    /// </summary>
    public class ConnectInfo
    {
        public string Host;
        public string Mailbox;
        public string Username;
        public string Password;
        public string EncryptedPassword;
        public string MenuItemText;
        public BaseId ServerNode;
        public BaseId MailboxNode;
        public ConnectForm ConnectForm;
    }
}
