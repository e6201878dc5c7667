/*
 * Manages diff areas: add one or change its maximum size for a volume, find volumes that can host
 * one, and list diff areas for a snapshot or volume.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.VSSInterop
{
    public interface IVssSnapshotMgmt : IDisposable
    {
        void AddDiffArea( string volumeName, string diffAreaVolumeName, long maximumDiffSpace );

        void ChangeDiffAreaMaximumSize( string volumeName, string diffAreaVolumeName, long maximumDiffSpace );

        /// <summary>
        /// Takes the original volume and returns candidate host volumes with their free and total
        /// space.
        /// </summary>
        IEnumerable< IVssDiffVolumeProperties > QueryVolumesSupportedForDiffAreas( string originalVolumeName );

        IEnumerable< IVssDiffAreaProperties > QueryDiffAreasForSnapshot( Guid snapshotId );

        IEnumerable< IVssDiffAreaProperties > QueryDiffAreasForVolume( string volume );

        IEnumerable< IVssDiffAreaProperties > QueryDiffAreasOnVolume( string volume );
    }
}
