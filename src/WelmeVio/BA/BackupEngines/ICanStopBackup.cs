/*
 * Exposes one parameterless Action event, so subscribers receive only the notification itself and
 * no data.
 */
using System;

namespace WelmeVio.BA.BackupEngines
{
    public interface ICanStopBackup
    {
        event Action StopBackupAction;
    }
}
