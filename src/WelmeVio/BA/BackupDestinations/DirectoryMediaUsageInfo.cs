using System;
using System.IO;
using System.Text;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using Result = WelmeVio.Traverser.DiskUsage.Result;
using FileInfo = System.IO.FileInfo;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// Class for stored media usage information
    /// </summary>
    [Serializable]
    public class DirectoryMediaUsageInfo
    {
        private Path   fullDirectoryPath;
        private Result result;

        private DirectoryMediaUsageInfo()
        {
            // only for internal use
        }

        /// <summary>
        /// Instanstiate new object
        /// </summary>
        /// <param name="fullDirectoryPath">Full path of directory</param>
        /// <param name="result">Result</param>
        public DirectoryMediaUsageInfo(Path fullDirectoryPath, Result result)
        {
            this.fullDirectoryPath = fullDirectoryPath;
            this.result            = result;
        }

        public Result Result { get { return result; } }

        /// <summary>
        /// Save media usage results to backup media in same directory as target
        /// </summary>
        public void Save()
        {
            try
            {
                // OpenOrCreate does not truncate, so a shorter write leaves old trailing bytes;
                // Load reads only the first five lines, which is why this still loads.
                FileStream   fs = new FileStream(GetInfoFilename(fullDirectoryPath), FileMode.OpenOrCreate, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
                sw.WriteLine(result.Actual);
                sw.WriteLine(result.Total);
                sw.WriteLine(result.Compressed);
                sw.WriteLine(result.NumDirectories);
                sw.WriteLine(result.NumFiles);
                sw.Close();
                fs.Close();
                FileInfo fileInfo = new FileInfo(GetInfoFilename(fullDirectoryPath));
                // Setting Attributes replaces every other attribute flag with Hidden.
                fileInfo.Attributes = FileAttributes.Hidden;
            }
            catch
            {
                // ignore all failures!
            }
        }

        private static string GetInfoFilename(Path fullDirectoryPath)
        {
            // The info file sits beside the directory, named after it with ".ba" added; for
            // example C:\B\X\ becomes C:\B\X.ba.
            return fullDirectoryPath.LogicalPath.TrimEnd('\\') + ".ba";
        }

        /// <summary>
        /// Check if media usage information exists
        /// </summary>
        /// <param name="fullDirectoryPath">Directory path</param>
        /// <returns>True if exists</returns>
        public static bool Exists(Path fullDirectoryPath)
        {
            return File.Exists(GetInfoFilename(fullDirectoryPath));
        }

        /// <summary>
        /// Delete media usage information
        /// </summary>
        /// <param name="fullDirectoryPath">Directory path</param>
        /// <returns>True if successful</returns>
        public static bool Delete(Path fullDirectoryPath)
        {
            try
            {
                File.Delete(GetInfoFilename(fullDirectoryPath));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Load stored media usage information
        /// </summary>
        /// <param name="fullDirectoryPath">Full directory path</param>
        /// <returns>Instance of DirectoryMediaUsageInfo on success, otherwise null if failed</returns>
        public static DirectoryMediaUsageInfo Load(Path fullDirectoryPath)
        {
            try
            {
                DirectoryMediaUsageInfo retVal = new DirectoryMediaUsageInfo();
                Result info = new Result();

                FileStream   fs = new FileStream(GetInfoFilename(fullDirectoryPath), FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(fs, Encoding.UTF8);
                // The five lines must be read in the same order Save writes them; a missing or
                // malformed line makes Load return null.
                info.Actual         = UInt64.Parse(sr.ReadLine());
                info.Total          = UInt64.Parse(sr.ReadLine());
                info.Compressed     = UInt64.Parse(sr.ReadLine());
                info.NumDirectories = UInt64.Parse(sr.ReadLine());
                info.NumFiles       = UInt64.Parse(sr.ReadLine());

                retVal.fullDirectoryPath = fullDirectoryPath;
                retVal.result            = info;

                sr.Close();
                fs.Close();
                return retVal;
            }
            catch
            {
                // Any failure, including a missing file, returns null, so callers must treat null
                // as meaning no stored usage.
                return null;
            }
        }
    }
}
