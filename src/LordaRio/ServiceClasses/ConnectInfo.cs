using System.Xml.Serialization;
using AsyncClient.DataTypes.Full;
using LordaRio.UI.UserForms;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// A connection to a live server (an Exchange server or a SQL Server): what the connect form
    /// was given, and the server and mailbox nodes it got. FromFile marks one read back from the
    /// saved connections, which keep the password only encrypted.
    /// </summary>
    public class ConnectInfo
    {
        public InjectionTypes InjectionType;
        public string Host;
        public string Mailbox;
        public string Username;
        [XmlIgnore]
        public string Password;
        public string EncryptedPassword;
        public string MenuItemText;
        [XmlIgnore]
        public bool FromFile;
        [XmlIgnore]
        public BaseId ServerNode;
        [XmlIgnore]
        public BaseId MainSourceNode;
        [XmlIgnore]
        public ConnectForm ConnectForm;
    }
}
