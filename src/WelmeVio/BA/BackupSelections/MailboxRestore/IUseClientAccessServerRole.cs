/*
 * Adds a Client Access server name and an optional remote logon to INetOnlyID.
 */
using WelmeVio.BA.BackupEngines;
using WelmeVio.Functional;
using WelmeVio.UserId;

namespace WelmeVio.BA.BackupSelections.MailboxRestore
{
    public interface IUseClientAccessServerRole : INetOnlyID
    {
        string ClientAccessServerName { get; set; }
        Maybe<LogonUPD> RemoteLogon { get; }
    }
}
