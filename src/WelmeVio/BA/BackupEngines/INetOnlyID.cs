/*
 * Reports whether a NetOnly ID is required and carries its user name, domain and password as
 * settable strings.
 */
namespace WelmeVio.BA.BackupEngines
{
    public interface INetOnlyID
    {
        bool IsNetOnlyIDRequired { get; }
        string NetOnlyIDUserName { get; set; }
        string NetOnlyIDDomain { get; set; }
        string NetOnlyIDPassword { get; set; }
    }
}
