using System;
using System.IO;
using WelmeVio.Ransomware.Common.FileSystem;

namespace WelmeVio.Ransomware.Extensions
{
    public static class FileExtensions
    {
        /// <summary>
        /// Strips extensions repeatedly until none remain, so "a.tar.gz" becomes "a". The directory
        /// part is dropped once an extension has been removed.
        /// </summary>
        public static string GetBaseFileName(this string filePath)
        {
            if (string.IsNullOrEmpty(new FileInfoAdapter(filePath).Extension))
            {
                return filePath;
            }

            return Path.GetFileNameWithoutExtension(filePath).GetBaseFileName();
        }

        public static bool HasExtension(this string fileName, string extension)
        {
            // An empty extension means the name must contain no dot at all.
            if (extension == string.Empty)
            {
                return !fileName.Contains(".");
            }

            return fileName.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The Volume GUID prefix \\?\ is rewritten as \\.\ so Path and FileInfo accept the path.
        /// </summary>
        public static string ToEscapedGuidPath(this string filePath)
        {
            return filePath.Replace(@"\\?", @"\\.");
        }

        public static string ToWindowsGuidPath(this string filePath)
        {
            return filePath.Replace(@"\\.", @"\\?");
        }

        public static string AddTrailingBackslashIfRequired(this string filePath)
        {
            if (!filePath.EndsWith(@"\"))
            {
                filePath += @"\";
            }

            return filePath;
        }

        public static string StripVolumeFromPath(this string filePath)
        {
            try
            {
                // The root is taken from the escaped form but its length is cut from the original;
                // both prefixes are the same length.
                string volume = Path.GetPathRoot(filePath.ToEscapedGuidPath()).AddTrailingBackslashIfRequired();
                return filePath.Substring(volume.Length);
            }
            catch (Exception)
            {
                // Paths whose root cannot be parsed are returned unchanged rather than failing.
                return filePath;
            }
        }

        public static bool HasVolumeGuid(this string filePath)
        {
            return !string.IsNullOrEmpty(filePath) && filePath.StartsWith(@"\\.\Volume{");
        }

        public static void ValidateFilePath(this string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("File path is null or whitespace", nameof(filePath));
            }

            // Constructing a FileInfo throws if the path is malformed
            new FileInfo(filePath.ToEscapedGuidPath().AddTrailingBackslashIfRequired());
        }
    }
}
