/*
 * Declares the cancel-backup handler signature and a normal or single-user service mode.
 */
namespace WelmeVio.DB.MSSql
{
    public delegate void CancelBackupEventHandler(object sender, CancelBackupEventArgs args);

    public enum ServiceMode
    {
        Normal = 0,
        SingleUserMode
    }
}
