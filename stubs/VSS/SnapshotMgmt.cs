// Stand-in for the shadow copy storage management of the Windows VSS wrapper (WelmeVio.VSSWrapper):
// with snapshots standing for the live volumes there is no shadow copy storage (diff area), so
// every query is empty and changing it is not supported.
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.VSSInterop;

namespace WelmeVio.VSSWrapper
{
    public class SnapshotMgmt : IVssSnapshotMgmt
    {
        public void AddDiffArea(string volumeName, string diffAreaVolumeName, long maximumDiffSpace)
        {
            throw new NotSupportedException("Shadow copy storage needs the Windows Volume Shadow Copy service.");
        }

        public void ChangeDiffAreaMaximumSize(string volumeName, string diffAreaVolumeName, long maximumDiffSpace)
        {
            throw new NotSupportedException("Shadow copy storage needs the Windows Volume Shadow Copy service.");
        }

        public IEnumerable<IVssDiffVolumeProperties> QueryVolumesSupportedForDiffAreas(string originalVolumeName)
        {
            return Enumerable.Empty<IVssDiffVolumeProperties>();
        }

        public IEnumerable<IVssDiffAreaProperties> QueryDiffAreasForSnapshot(Guid snapshotId)
        {
            return Enumerable.Empty<IVssDiffAreaProperties>();
        }

        public IEnumerable<IVssDiffAreaProperties> QueryDiffAreasForVolume(string volume)
        {
            return Enumerable.Empty<IVssDiffAreaProperties>();
        }

        public IEnumerable<IVssDiffAreaProperties> QueryDiffAreasOnVolume(string volume)
        {
            return Enumerable.Empty<IVssDiffAreaProperties>();
        }

        public void Dispose()
        {
        }
    }
}
