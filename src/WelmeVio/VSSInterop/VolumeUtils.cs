using System;
using System.Text;
using System.Runtime.InteropServices;

using WelmeVio.IO;
using WelmeVio.Traverser;
using WelmeVio.SupportedApplications;

namespace WelmeVio.VSSInterop
{
    /// <summary>
    /// Volume-root lookups that take cluster shared volumes and mount points into account.
    /// </summary>
    public static class VolumeUtils
    {
        [DllImport( "ResUtils.Dll", SetLastError = true, CharSet = CharSet.Auto )]
        private static extern bool ClusterGetVolumePathName( string Name, StringBuilder volumePathName, int bufferLength );

        [DllImport( "ResUtils.Dll", SetLastError = true, CharSet = CharSet.Auto )]
        private static extern bool ClusterGetVolumeNameForVolumeMountPoint( string volumeMountPoint, StringBuilder volumeName, int bufferLength );


        /// <summary>
        /// Gets the logical volume root.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string GetVolumeRoot( string path )
        {
            // The buffer starts at 256 characters. An empty result after the call means no cluster
            // path was found.
            var attachedDieMount = new StringBuilder( 256 );
            // Any exception falls back to the plain volume root below. This includes ResUtils.dll
            // being unavailable.
            try
            {
                // Hyper-V known bugfix: should be able to take a snapshot of VHDs on CSV volumes.
                bool bFix = WindowsInfo.Instance.SupportsHyperVCSV;
                // The cluster lookup is tried only when the platform reports support for Hyper-V
                // on CSV.
                if ( bFix && ClusterGetVolumePathName( path, attachedDieMount, attachedDieMount.Capacity + 1 )
                    && ( attachedDieMount.Length > 0 ) )
                {
                    var result = Path.FromString( attachedDieMount.ToString() );
                    // A cluster path that is not itself a volume root, such as a CSV mount-point
                    // folder, is mapped to its unique volume name. A path that is already a root
                    // uses the plain lookup.
                    if ( !result.IsVolumeRoot )
                    {
                        var unique_volume_id = new StringBuilder( 256 );
                        ClusterGetVolumeNameForVolumeMountPoint( attachedDieMount.ToString(), unique_volume_id, unique_volume_id.Capacity + 1 );
                        
                        // If the mount point cannot be resolved, the buffer stays empty and the
                        // plain volume root is used.
                        if ( unique_volume_id.Length > 0 )
                            return unique_volume_id.ToString();
                    }
                }
            }
            catch { /* cluster API no match */ }

            return Path.FromString( path ).VolumeRoot.LogicalPath;
        }


        /// <summary>
        /// Gets the real volume root (follows mount points / 'preferred volume names'), where <paramref name="volume"/> is the 'preferred' volume name, and <paramref name="pathOnVolume"/> is a full path to any file or folder on the volume.<para/>
        /// [Example] GetVolumeRoot( 'C:\', 'C:\Users\UserNew\AppData\Local\History' ) -> 'E:\' (actual volume for a drive letter, if drive letter corresponds to a mount point, or C:\ if it was basic drive letter to a real volume instead)
        /// </summary>
        /// <param name="volume">The 'preferred name', usually it's a drive letter.</param>
        /// <param name="pathOnVolume">Full path to any file or folder that points to this volume.</param>
        /// <returns></returns>
        public static string GetRealVolumeRoot( string volume, string pathOnVolume )
        {
            // The preferred name always ends with one backslash, so "C:" becomes "C:\".
            var sPreferredVolume = ( volume.EndsWith( @"\" ) ? volume : volume + @"\" );

            try
            {
                var sMountedOn = Volume.GetVolumePathName( pathOnVolume );
                // An empty result, or a match with the preferred name ignoring case, means no
                // mount point is involved.
                if ( string.IsNullOrWhiteSpace( sMountedOn ) || ( string.Compare( sMountedOn, sPreferredVolume, true ) == 0 ) )
                    return sPreferredVolume;

                var sActualVolume = Volume.GetVolumeName( sMountedOn );
                // Any name that cannot be resolved keeps the preferred name, so a usable root is
                // always returned.
                if ( string.IsNullOrWhiteSpace( sActualVolume ) )
                    return sPreferredVolume;

                return sActualVolume;
            }
            catch { /* returning parent below */ }

            // API failure safety - return a preferred name
            return sPreferredVolume;
        }


        /// <summary>
        /// Gets the real volume root (follows mount points / 'preferred volume names'), where <paramref name="pathOnVolume"/> is a full path to any file or folder on the volume.<para/>
        /// [Example] GetVolumeRoot( 'C:\Users\UserNew\AppData\Local\History' ) -> 'e:\'<para/>
        /// Uses known-good GetVolumeRoot to get the path from drive letter to MS GUID, then second call maps it via GetRealVolumeRoot to volume(s).
        /// </summary>
        /// <param name="pathOnVolume">Full path to any file or folder that points to this volume.</param>
        /// <returns></returns>
        public static string GetRealVolumeRoot( string pathOnVolume )
        {
            // The drive-letter root found first becomes the fallback when mount-point resolution
            // yields nothing.
            return GetRealVolumeRoot( GetVolumeRoot( pathOnVolume ), pathOnVolume );
        }

    }
}
