/*
 * Queries a volume's file system and enables NTFS compression on a directory, logging any
 * compression failure rather than rethrowing it.
 */
namespace WelmeVio.Ransomware.Facades.Volume
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Logging;

    public class VolumeFacade : IVolumeFacade
    {
        private readonly ILoggingFacade loggingFacade;

        public VolumeFacade(ILoggingFacade loggingFacade)
        {
            this.loggingFacade = loggingFacade;
        }

        public string GetVolumeFileSystem(string volume)
        {
            // The volume name is normalised to exactly one trailing backslash, so both "C:" and
            // "C:\\" become "C:\". The result is lowercased, so "NTFS" becomes "ntfs".
            volume = volume.TrimEnd('\\') + "\\";
            return IO.Volume.GetVolumeFileSystem(volume).ToLower();
        }

        [ExcludeFromCodeCoverage]
        public void EnableNtfsCompression(string directory)
        {
            try
            {
                IO.NTFS.RecurseCompressionOnIfDirNotCompressed(directory);
            }
            catch (Exception e)
            {
                // The exception text is logged at info level through Log, not LogError, and the
                // call then returns normally.
                loggingFacade.Log(string.Format("Error occurred while enabling NTFS compression on directory '{0}' - {1}", directory, e));
            }
        }
    }
}
