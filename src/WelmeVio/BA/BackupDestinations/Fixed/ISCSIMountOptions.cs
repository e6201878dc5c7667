/*
 * Ways to reach a mounted iSCSI target: a temporary folder, the volume GUID, or a drive letter.
 */
using System;

namespace WelmeVio.BA.BackupDestinations.Fixed
{
    [Serializable]
    public enum ISCSIMountOptions
    {
        MountInTempFolder,

        AccessTargetViaVolumeGUID,

        MountToDriveLetter
    }
}
