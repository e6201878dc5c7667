using AsyncClient.DataTypes.Full;
using LordaRio.UI.UserForms;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// A connection to a live server (an Exchange server or a SQL Server): what the connect form
    /// was given, and the server and mailbox nodes it got. FromFile marks one read back from the
    /// saved connections.
    /// </summary>
    public class ConnectInfo
    {
        public InjectionTypes InjectionType;
        public string Host;
        public string Mailbox;
        public string Username;
        public string Password;
        public string EncryptedPassword;
        public string MenuItemText;
        public bool FromFile;
        public BaseId ServerNode;
        public BaseId MainSourceNode;
        public ConnectForm ConnectForm;
    }
}
