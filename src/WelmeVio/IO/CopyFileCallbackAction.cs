/*
 * Actions a copy callback returns: Continue, Cancel, Stop or Quiet.
 */
namespace WelmeVio.IO
{
    public enum CopyFileCallbackAction
    {
        Continue,
        Cancel,
        Stop,
        Quiet,
    }
}
