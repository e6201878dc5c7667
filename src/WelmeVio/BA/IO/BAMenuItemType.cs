/*
 * Menu actions: run a job now, run for configuration, or get a job.
 */
namespace WelmeVio.BA.IO
{
    public enum BAMenuItemType
    {
        BARunJobNow,
        BARunJobNowForConfiguration,
        BAGetJob
    }
}
