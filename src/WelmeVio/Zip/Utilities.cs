using System;
using System.IO;
using WelmeVio.Replicator;

namespace WelmeVio.Zip
{
    /// <summary>
    /// Path helpers of the zip engine.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The full path of a file in a directory, with one separator between them.
        /// </summary>
        public static string FormFullPath(string directory, string fileName)
        {
            return Path.Combine(directory ?? string.Empty, fileName);
        }

        /// <summary>
        /// The MS-DOS time and date fields of a ZIP header for a local time (two-second steps,
        /// years from 1980).
        /// </summary>
        public static void SysDateTimeToMSDOSDate(DateTime dateTime, ref ushort dosTime, ref ushort dosDate)
        {
            if (dateTime.Year < 1980)
                dateTime = new DateTime(1980, 1, 1);
            dosTime = (ushort)((dateTime.Hour << 11) | (dateTime.Minute << 5) | (dateTime.Second / 2));
            dosDate = (ushort)(((dateTime.Year - 1980) << 9) | (dateTime.Month << 5) | dateTime.Day);
        }

        /// <summary>
        /// Copies count bytes from the current position of source to destination.
        /// </summary>
        public static void StreamCopy(Stream source, Stream destination, int count)
        {
            byte[] buffer = new byte[DefaultConstants.DeflateBlockSize];
            while (count > 0)
            {
                int read = source.Read(buffer, 0, Math.Min(buffer.Length, count));
                if (read <= 0)
                    throw new EndOfStreamException("Zip: the stream ended before all its bytes were copied.");
                destination.Write(buffer, 0, read);
                count -= read;
            }
        }

        /// <summary>
        /// The first part of an entry's name: the drive letter of its volume (e.g. "C"), else the
        /// server and share of a UNC path, else empty.
        /// </summary>
        public static string GetZipPathPrefixFromPath(WelmeVio.Traverser.Path path)
        {
            foreach (char driveLetter in path.DriveLetter)
                if (driveLetter != WelmeVio.Traverser.Path.NO_DRIVE_LETTER)
                    return driveLetter.ToString();
            foreach (WelmeVio.Traverser.Path.ServerShare share in path.IsUncPath)
                return share.ServerName.Name + DefaultConstants.ZipDirectorySeparator + share.ShareName.Name;
            return string.Empty;
        }

        /// <summary>
        /// The path below its volume root in the archive's form: forward slashes, no leading one.
        /// </summary>
        public static string FormatZipPath(WelmeVio.Traverser.Path path)
        {
            return path.PathWithoutVolumeRoot.ToString().Replace("\\", DefaultConstants.ZipDirectorySeparator).TrimStart('/');
        }

        /// <summary>
        /// The name a file or directory takes in the archive, led by its volume's prefix and a
        /// separator when prefixVolumeRoot is set (the form ZipFile's test of a name expects).
        /// </summary>
        public static string GetPathInZip(WelmeVio.Traverser.Path path, bool prefixVolumeRoot)
        {
            string pathInZip = FormatZipPath(path);
            string prefix = GetZipPathPrefixFromPath(path);
            if (prefixVolumeRoot)
                pathInZip = prefix + DefaultConstants.ZipDirectorySeparator + pathInZip;
            return pathInZip;
        }

        /// <summary>
        /// Creates a directory and every missing parent of it.
        /// </summary>
        public static void CreateFullDirectory(WelmeVio.Traverser.Path path)
        {
            Directory.CreateDirectory(path.LogicalPath);
        }

        /// <summary>
        /// Creates a directory and writes back the streams saved with it (security, alternate
        /// data) from their backup-stream form.
        /// </summary>
        public static void AddNTFSStreamsToDirectory(byte[] ntfsNonData, string directoryPath)
        {
            Directory.CreateDirectory(directoryPath);
            if (ntfsNonData != null && ntfsNonData.Length > 0)
                using (var streams = new FileStreamBasedOnBackupStreams(directoryPath, ntfsNonData, 0))
                    streams.Close();
        }

        /// <summary>
        /// The two low bytes of an extra-field tag, little-endian.
        /// </summary>
        public static byte[] ConvertIntToByteArray(int value)
        {
            return BitConverter.GetBytes((ushort)value);
        }
    }
}
