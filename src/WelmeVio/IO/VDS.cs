using System.Collections.Generic;

namespace WelmeVio.IO
{
    /// <summary>
    /// Helpers over the Virtual Disk Service's enumerations.
    /// </summary>
    public static class VDS
    {
        /// <summary>
        /// Every volume of the pack, read one at a time from its enumerator.
        /// </summary>
        public static List<IVdsVolume> GetPackVolumes(IVdsPack pack)
        {
            List<IVdsVolume> volumes = new List<IVdsVolume>();
            IEnumVdsObject enumerator;
            pack.QueryVolumes(out enumerator);
            if (enumerator == null)
            {
                return volumes;
            }
            while (true)
            {
                object unknown;
                uint fetched;
                enumerator.Next(1, out unknown, out fetched);
                if (fetched == 0)
                {
                    break;
                }
                volumes.Add((IVdsVolume)unknown);
            }
            return volumes;
        }
    }
}
