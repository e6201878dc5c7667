using System;
using System.IO;
using WelmeVio.Traverser;

namespace WelmeVio.Traverser.IO
{
    /// <summary>
    /// Provides path-related functionality for various Resources
    /// </summary>
    [Serializable()]
    [CoverageExclude]
    public class PathHandler
    {
        /// <summary>
        /// This method recursively goes to the parent of the parent's directory
        /// </summary>
        /// <param name="fullFilePath">Basically path of a file to cut till the parent of the specified directory</param>
        /// <returns>Path of the new cut directory</returns>
        public static string cutBackDirectoryPath(string fullFilePath)
        {
            // Trailing separators are removed first so a directory path steps to its parent, e.g.
            // C:\a\b\ gives C:\a\; the result keeps its trailing separator.
            fullFilePath = fullFilePath.TrimEnd(MAIN_DIRECTORY_SEPARATOR);
            // With no separator LastIndexOf is -1, giving an empty string.
            return fullFilePath.Substring(0, fullFilePath.LastIndexOf(MAIN_DIRECTORY_SEPARATOR) + 1);
        }

        /// <summary>
        /// This method returns the path of a file till the specified number of levels of directories
        /// </summary>
        /// <param name="fullFilePath">Basically path of a file/directory</param>
        /// <param name="requiredLevels">specifies the number of levels for which you require the path</param>
        /// <returns>Path of the file/directory till the specified number of levels</returns>
        /// <example>Let D:\backup\data be the full file path then if required depth is 2 then D:\backup will be the returned path</example>
        public static string GetDirectoryPathToNLevels(string fullFilePath, int requiredLevels)
        {
            string requiredFileDirPath = string.Empty;
            fullFilePath = fullFilePath.TrimEnd(MAIN_DIRECTORY_SEPARATOR);
            string[] directoryLevels = fullFilePath.Split(MAIN_DIRECTORY_SEPARATOR);
            // A single segment such as C: is returned with trailing separators removed.
            if (directoryLevels.GetUpperBound(0) < 1)//backslash only in case of local drive root
            {
                return fullFilePath;
            }
            if (directoryLevels.GetUpperBound(0) <= requiredLevels)
            {
                return fullFilePath;
            }
            // Segments 0 through requiredLevels are kept, so C:\a\b\c with 1 gives C:\a\ with a
            // trailing separator, while short paths come back without one.
            for (int i = directoryLevels.GetLowerBound(0); i <= requiredLevels; i++)
            {
                requiredFileDirPath += directoryLevels[i] + MAIN_DIRECTORY_SEPARATOR;
            }
            return requiredFileDirPath;
        }

        /// <summary>
        /// This method returns the depth level of the directory along the file path
        /// </summary>
        /// <param name="fullFilePath">Full path of the file/directory</param>
        /// <returns>Directory level as Integer</returns>
        public static int GetDirectoryPathLevel(string fullFilePath)
        {
            // Both separator characters count here, unlike the other helpers; C:\a\b gives level
            // 2.
            fullFilePath = fullFilePath.TrimEnd(DIRECTORY_SEPARATORS);
            return fullFilePath.Split(DIRECTORY_SEPARATORS).GetUpperBound(0);
        }

        /// <summary>
        /// Checks weather the specified subdirectory is subdirectory of the provided root directory or not
        /// </summary>
        /// <param name="subDirectory">Sub Direcotry as a string</param>
        /// <param name="rootDirectory">Root Directory as a string</param>
        /// <returns>Boolean , true if the specified subdirectory is subdirectory of the provided root directory</returns>
        public static bool IsSubdirectoryOf(string subDirectory, string rootDirectory)
        {
            subDirectory = subDirectory.TrimEnd(DIRECTORY_SEPARATORS);
            rootDirectory = rootDirectory.TrimEnd(DIRECTORY_SEPARATORS);
            // An empty root, including one made only of separators, contains every path.
            if (rootDirectory == string.Empty)
            {
                return true;
            }
            if (subDirectory != rootDirectory && subDirectory.IndexOf(rootDirectory) > -1)
            {
                // The separator check stops C:\ab counting as under C:\a; the comparison is
                // case-sensitive.
                if (subDirectory.Substring(rootDirectory.Length).StartsWith(MAIN_DIRECTORY_SEPARATOR.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks weather the specified subdirectory is immediate subdirectory of the provided root directory or not
        /// </summary>
        /// <param name="subDirectory">Sub Direcotry as a string</param>
        /// <param name="rootDirectory">Root Directory as a string</param>
        /// <returns>Boolean , true if the specified subdirectory is immediate subdirectory of the provided root directory</returns>
        public static bool IsImmediateSubdirectoryOf(string subDirectory, string rootDirectory)
        {
            // The parent keeps a trailing separator, so rootDirectory must be given with one to
            // match.
            string parent = cutBackDirectoryPath(subDirectory);
            if (parent == rootDirectory)
            {
                return true;
            }
            return false;
        }

        private static readonly char[] DIRECTORY_SEPARATORS = new char[] { System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar };
        private static readonly char MAIN_DIRECTORY_SEPARATOR = System.IO.Path.DirectorySeparatorChar;
    }
}
