/*
 * Ways to reach an rsync target: over SSH, to a daemon directly or through an SSH tunnel, or as a
 * local directory.
 */
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [LocalizedSetting]
    public enum RsyncServerTypeEnum
    {
        [Description("Rsync over SSH")]
        ssh,

        [Description("Rsync Daemon")]
        daemon,

        [Description("Rsync Daemon over SSH tunnel")]
        daemonTunnel,

        [Description("Local Directory")]
        localDirectory
    }
}
