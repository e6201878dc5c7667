using WelmeVio.Functional;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using Result = WelmeVio.Traverser.DiskUsage.Result;

namespace WelmeVio.BA.BackupDestinations
{
    /// <summary>
    /// Keeps the media usage of backup directories on the medium (the ".ba" file beside each
    /// directory), so a directory already measured is not walked again. The first directory asked
    /// for is the one still being written: it is always measured and never kept.
    /// </summary>
    public class DirectoryMediaUsageCacheManager : DiskUsage.IDiskUsageCacheManager
    {
        public Maybe<Result> Lookup(Path path, bool isFirst)
        {
            if (isFirst || !DirectoryMediaUsageInfo.Exists(path))
            {
                return Maybe<Result>.Nothing;
            }
            DirectoryMediaUsageInfo info = DirectoryMediaUsageInfo.Load(path);
            return info == null ? Maybe<Result>.Nothing : Maybe<Result>.Just(info.Result);
        }

        public void Update(Path path, Result result, bool isFirst)
        {
            if (!isFirst)
            {
                new DirectoryMediaUsageInfo(path, result).Save();
            }
        }

        /// <summary>
        /// Keeps the usage of a directory whose backup is complete, the one just written included.
        /// </summary>
        public void Save(Path path, Result result)
        {
            new DirectoryMediaUsageInfo(path, result).Save();
        }
    }
}
