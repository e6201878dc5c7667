using System;
using LazarusWrapper;
using System.Runtime.CompilerServices;
using WelmeVio.Core;

namespace WelmeVio.Lazarus
{
    /// <summary>
    /// Class handles the restore progress of one volume or disk.
    /// </summary>
    public class RestoreVolumeProgress : EventArgs
    {
        /// <summary>
        /// Nothing here checks that Completed stays within Total, so any code turning these into a
        /// fraction must handle a Total of zero itself.
        /// </summary>
        public long Completed;
        public long Total;
        public RestoreVolumeStage Stage;
    }

    /// <summary>
    /// Class handles the total restore progress when one or more volumes are restored.
    /// </summary>
    public class RestoreSessionProgress : EventArgs
    {
        public RestoreSessionStage Stage;
        public int TotalVolumes;
        /// <summary>
        /// Nothing here keeps CurrentVolume within TotalVolumes or fixes whether it counts from
        /// zero or one.
        /// </summary>
        public int CurrentVolume;
        public string VolumeName;
    }
}
