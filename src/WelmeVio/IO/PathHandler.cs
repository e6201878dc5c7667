using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace WelmeVio.IO
{
    /// <summary>
    /// Rules for Windows paths: roots, UNC and volume GUID paths, separators, names. Paths use
    /// the backslash whatever system runs the code. The directory-level helpers are those of
    /// WelmeVio.Traverser.IO.PathHandler.
    /// </summary>
    public static class PathHandler
    {
        public const string Slash = "/";

        private const char Separator = '\\';
        private static readonly char[] Separators = new char[] { '\\', '/' };
        private const string UncPrefix = @"\\";
        private const string LongUncPrefix = @"\\?\UNC\";
        private const string VolumeGuidPrefix = @"\\?\Volume{";

        public enum VolumeSeparatorCharHandling
        {
            Keep,
            RemoveAll
        }

        public enum DirectorySeparatorCharHandling
        {
            Keep,
            RemoveAll
        }

        private static bool longPathsSupportEnabled;

        #region Directory levels
        public static string cutBackDirectoryPath(string fullFilePath)
        {
            return WelmeVio.Traverser.IO.PathHandler.cutBackDirectoryPath(fullFilePath);
        }

        public static string GetDirectoryPathToNLevels(string fullFilePath, int requiredLevels)
        {
            return WelmeVio.Traverser.IO.PathHandler.GetDirectoryPathToNLevels(fullFilePath, requiredLevels);
        }

        public static int GetDirectoryPathLevel(string fullFilePath)
        {
            return WelmeVio.Traverser.IO.PathHandler.GetDirectoryPathLevel(fullFilePath);
        }

        public static bool IsSubdirectoryOf(string subDirectory, string rootDirectory)
        {
            return WelmeVio.Traverser.IO.PathHandler.IsSubdirectoryOf(subDirectory, rootDirectory);
        }

        public static bool IsImmediateSubdirectoryOf(string subDirectory, string rootDirectory)
        {
            return WelmeVio.Traverser.IO.PathHandler.IsImmediateSubdirectoryOf(subDirectory, rootDirectory);
        }
        #endregion

        #region Kinds of path
        /// <summary>
        /// \\server\share\... or \\?\UNC\server\share\...; the device forms \\?\ and \\.\ are not
        /// UNC.
        /// </summary>
        public static bool IsUNCPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            if (path.StartsWith(LongUncPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return path.StartsWith(UncPrefix) && !path.StartsWith(@"\\?\") && !path.StartsWith(@"\\.\");
        }

        /// <summary>
        /// A UNC path, or a path on a drive letter mapped to a network share.
        /// </summary>
        public static bool IsNetworkPath(string path)
        {
            if (IsUNCPath(path))
            {
                return true;
            }
            if (!HasDriveLetter(path))
            {
                return false;
            }
            try
            {
                return new DriveInfo(path.Substring(0, 1)).DriveType == System.IO.DriveType.Network;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public static bool IsVolumeGuidPath(string path)
        {
            return !string.IsNullOrEmpty(path) && path.StartsWith(VolumeGuidPrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True for "C:", "C:\..." and for paths starting with a separator; false for relative
        /// paths such as "dir\file" or "C:dir".
        /// </summary>
        public static bool IsPathRooted(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            if (path[0] == '\\' || path[0] == '/')
            {
                return true;
            }
            return HasDriveLetter(path) && (path.Length == 2 || path[2] == '\\' || path[2] == '/');
        }

        /// <summary>
        /// True for a dotted IPv4 address of four parts or an IPv6 address.
        /// </summary>
        public static bool IsIPAddress(string text)
        {
            IPAddress address;
            if (string.IsNullOrEmpty(text) || !IPAddress.TryParse(text, out address))
            {
                return false;
            }
            return address.AddressFamily == AddressFamily.InterNetworkV6 || text.Split('.').Length == 4;
        }

        /// <summary>
        /// Not empty, no character that paths may not hold, and a ':' only after a drive letter.
        /// </summary>
        public static bool IsValidPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(InvalidPathChars) >= 0)
            {
                return false;
            }
            int colon = path.IndexOf(':');
            return colon < 0 || (colon == 1 && HasDriveLetter(path) && path.IndexOf(':', 2) < 0);
        }

        private static readonly char[] InvalidPathChars = new char[] { '<', '>', '"', '|', '?', '*', '\0' };

        private static bool HasDriveLetter(string path)
        {
            return path != null && path.Length >= 2 && path[1] == ':' && ((path[0] >= 'A' && path[0] <= 'Z') || (path[0] >= 'a' && path[0] <= 'z'));
        }
        #endregion

        #region Roots
        /// <summary>
        /// "C:\" for a drive path, "\\server" for a UNC path; empty where the path has no root.
        /// </summary>
        public static string GetRootPath(string path)
        {
            if (HasDriveLetter(path))
            {
                return path.Substring(0, 2) + Separator;
            }
            if (IsUNCPath(path))
            {
                string rest = path.Substring(UncPrefix.Length);
                int end = rest.IndexOfAny(Separators);
                return UncPrefix + (end < 0 ? rest : rest.Substring(0, end));
            }
            return string.Empty;
        }

        /// <summary>
        /// "\\server\share" of a UNC path; empty where the path is not UNC.
        /// </summary>
        public static string GetRootUNCShare(string path)
        {
            if (!IsUNCPath(path))
            {
                return string.Empty;
            }
            string[] parts = path.Substring(UncPrefix.Length).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                return UncPrefix + string.Join(Separator.ToString(), parts);
            }
            return UncPrefix + parts[0] + Separator + parts[1];
        }

        /// <summary>
        /// True when the path is its own root: "C:", "C:\" or "\\server".
        /// </summary>
        public static bool isRoot(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            string root = GetRootPath(path);
            return root.Length > 0 && string.Equals(RemoveTrailingDirectorySeparator(path), RemoveTrailingDirectorySeparator(root), StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region Separators and names
        public static string AddTrailingDirectorySeparator(string path)
        {
            return AddTrailingString(path, Separator.ToString());
        }

        public static string RemoveTrailingDirectorySeparator(string path)
        {
            return path.TrimEnd(Separators);
        }

        public static string RemoveLeadingDirectorySeparator(string path)
        {
            return path.TrimStart(Separators);
        }

        public static string AddTrailingString(string text, string trailing)
        {
            return text.EndsWith(trailing) ? text : text + trailing;
        }

        public static string RemoveLeadingString(string text, string leading)
        {
            return text.StartsWith(leading) ? text.Substring(leading.Length) : text;
        }

        /// <summary>
        /// Takes off surrounding separators, e.g. "\\server\" gives "server".
        /// </summary>
        public static string TrimPath(string path)
        {
            return path.Trim(Separators);
        }

        /// <summary>
        /// The last component: "share" of "\\server\share", "file.txt" of "C:\dir\file.txt".
        /// </summary>
        public static string GetFileNameFromFullPath(string path)
        {
            string trimmed = RemoveTrailingDirectorySeparator(path);
            return trimmed.Substring(trimmed.LastIndexOfAny(Separators) + 1);
        }

        /// <summary>
        /// Trims surrounding blanks, turns '/' into '\' and folds runs of separators into one,
        /// keeping the two that start a UNC or \\?\ path.
        /// </summary>
        public static string SanitizePath(string path)
        {
            if (path == null)
            {
                return null;
            }
            string trimmed = path.Trim().Replace('/', Separator);
            int start = trimmed.StartsWith(UncPrefix) ? UncPrefix.Length : 0;
            StringBuilder result = new StringBuilder(trimmed.Substring(0, start));
            for (int i = start; i < trimmed.Length; i++)
            {
                if (trimmed[i] == Separator && result.Length > start && result[result.Length - 1] == Separator)
                {
                    continue;
                }
                result.Append(trimmed[i]);
            }
            return result.ToString();
        }

        /// <summary>
        /// Replaces the characters a file name may not hold with the replacement; ':' and the
        /// separators are replaced only where the handling says RemoveAll.
        /// </summary>
        public static string RemoveInvalidChars(string name, VolumeSeparatorCharHandling volumeSeparatorHandling, DirectorySeparatorCharHandling directorySeparatorHandling, string replacement)
        {
            StringBuilder result = new StringBuilder();
            foreach (char c in name)
            {
                bool replace = Array.IndexOf(InvalidPathChars, c) >= 0 || c < 32
                    || (c == ':' && volumeSeparatorHandling == VolumeSeparatorCharHandling.RemoveAll)
                    || ((c == '\\' || c == '/') && directorySeparatorHandling == DirectorySeparatorCharHandling.RemoveAll);
                if (replace)
                {
                    result.Append(replacement);
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// A new unique name starting with the caller's prefix, e.g. "NP01" + 32 hex digits.
        /// </summary>
        public static string GetRandomFileName(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The path of a file of that name in the temp directory; a unique name where the name
        /// is empty.
        /// </summary>
        public static string GetTempFileName(string fileName)
        {
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.IsNullOrEmpty(fileName) ? GetRandomFileName("tmp") : fileName);
        }
        #endregion

        #region File system
        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>
        /// "Z:\dir" on a drive mapped to \\server\share gives "\\server\share\dir"; any other
        /// path comes back as it is.
        /// </summary>
        public static string GetUNCPathFromMappedDrive(string path)
        {
            if (!HasDriveLetter(path))
            {
                return path;
            }
            try
            {
                StringBuilder remote = new StringBuilder(1024);
                int length = remote.Capacity;
                if (WNetGetConnection(path.Substring(0, 2), remote, ref length) != 0)
                {
                    return path;
                }
                return RemoveTrailingDirectorySeparator(remote.ToString()) + path.Substring(2);
            }
            catch (DllNotFoundException)
            {
                return path;
            }
            catch (EntryPointNotFoundException)
            {
                return path;
            }
        }

        public static bool IsLongPathsSupportEnabled()
        {
            return longPathsSupportEnabled;
        }

        /// <summary>
        /// Switches the runtime's long path handling on or off and returns the earlier state.
        /// </summary>
        public static bool SetLongPathsSupportEnabled(bool enabled)
        {
            bool previous = longPathsSupportEnabled;
            AppContext.SetSwitch("Switch.System.IO.UseLegacyPathHandling", !enabled);
            AppContext.SetSwitch("Switch.System.IO.BlockLongPaths", !enabled);
            longPathsSupportEnabled = enabled;
            return previous;
        }
        #endregion
    }
}
