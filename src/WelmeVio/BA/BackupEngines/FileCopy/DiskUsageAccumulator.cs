/*
 * Keeps running disk-usage totals for a backup destination, and optionally a link destination, as
 * the traversal reports each directory and file. It also answers usage lookups from those live
 * totals, and otherwise from a DirectoryMediaUsageCacheManager. The constructor decides whether
 * accumulation is on at all. The UpdateDirectory and UpdateFile calls add to the totals. Save
 * writes both totals to the cache once the pass ends. Lookup returns the in-progress figures for
 * the two tracked paths while accumulation is on.
 */
using WelmeVio.Functional;
using WelmeVio.Replicator;
using WelmeVio.Traverser;
using static WelmeVio.Traverser.DiskUsage;

namespace WelmeVio.BA.BackupEngines.FileCopy
{
    public class DiskUsageAccumulator : IUsageAccumulator, IDiskUsageCacheManager
    {
        public Result DestUsage
        {
            get { return this.destUsage; }
        }

        /// <summary>
        /// Controls UpdateDirectory, UpdateFile, Save and the tracked-path branch of Lookup; once
        /// the constructor clears it, all four fall back to doing nothing or to the cache.
        /// </summary>
        private bool accumulating = true;

        private bool saveResults;
        private Path destPath = Path.Empty;
        private Maybe<Path> mLinkDestPath = Maybe<Path>.Nothing;

        private Result destUsage = new Result();
        private Result linkDestUsage = new Result();

        private BackupDestinations.DirectoryMediaUsageCacheManager cacheManager = new BackupDestinations.DirectoryMediaUsageCacheManager();

        public DiskUsageAccumulator( Path destPath, Maybe<Path> mLinkDestPath, bool saveResults )
        {
            this.destPath = destPath;
            this.mLinkDestPath = mLinkDestPath;
            this.saveResults = saveResults;

            // With a link destination, accumulation is switched off. It is switched back on only
            // when the cache already holds a usage for that path, which then becomes the starting
            // link total.
            foreach ( Path linkDestPath in mLinkDestPath )
            {
                this.accumulating = false;
                Maybe<Result> mLinkDestUsage = this.cacheManager.Lookup( linkDestPath, false );
                foreach ( Result result in mLinkDestUsage )
                {
                    this.accumulating = true;
                    this.linkDestUsage = result;
                }
            }
        }

        #region IUsageAccumulator Members

        public void UpdateDirectory( Path path, FileInfo fileInfo )
        {
            if ( !this.accumulating )
            {
                return;
            }

            Update( DiskUsage.GetUsageForDirectory( path, fileInfo ), false );
        }

        public void UpdateFile( Path path, FileInfo fileInfo, bool isLink )
        {
            if ( !this.accumulating )
            {
                return;
            }

            Update( DiskUsage.GetUsageForFile( path, fileInfo ), isLink );
        }

        private void Update( Result usage, bool isLink )
        {
            // Every reported item adds to the destination total; an item flagged as a link is also
            // taken off the link-destination total through Result.SubtractLink, and only when a
            // link destination exists.
            this.destUsage += usage;

            if ( isLink && !this.mLinkDestPath.IsEmpty )
            {
                this.linkDestUsage = Result.SubtractLink( this.linkDestUsage, usage );
            }
        }

        public void Save()
        {
            // Nothing is written when accumulation was switched off in the constructor or when the
            // caller asked not to save results.
            if ( !this.accumulating )
            {
                return;
            }
            if ( !this.saveResults )
            {
                return;
            }

            this.cacheManager.Save( this.destPath, this.destUsage );
            foreach ( Path linkDestPath in this.mLinkDestPath )
            {
                this.cacheManager.Save( linkDestPath, this.linkDestUsage );
            }
        }

        #endregion

        #region IDiskUsageCacheManager Members

        Maybe<Result> IDiskUsageCacheManager.Lookup( Path path, bool isFirst )
        {
            // While accumulating, the live totals answer for the destination and link-destination
            // paths; any other path, and every path once accumulation is off, goes to the cache
            // manager with isFirst passed through.
            if ( this.accumulating )
            {
                if ( path == this.destPath )
                {
                    return this.destUsage;
                }

                foreach ( Path linkDestPath in this.mLinkDestPath )
                {
                    if ( path == linkDestPath )
                    {
                        return this.linkDestUsage;
                    }
                }
            }

            return this.cacheManager.Lookup( path, isFirst );
        }

        void IDiskUsageCacheManager.Update( Path path, Result result, bool isFirst )
        {
            // Cache updates from outside are dropped unless saveResults was set, matching Save.
            if ( !this.saveResults )
            {
                return;
            }

            this.cacheManager.Update( path, result, isFirst );
        }

        #endregion
    }
}
