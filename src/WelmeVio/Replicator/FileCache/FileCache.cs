/*
 * Keeps local copies of files in one flat cache folder so later reads can use the copy instead of
 * the source. The constructor settles the folder, either the given path or a random temp path,
 * empties or creates it, then sets up a LocalFileReplicator for content-only copies. AddFiles
 * copies each source under its bare file name and logs copy errors through replicator events.
 * GetFiles maps each source path to its cached copy when one exists and to itself otherwise, and
 * Dispose deletes the folder.
 */
using System;
using System.IO;
using System.Collections.Generic;

using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using FileInfo = WelmeVio.Traverser.FileInfo;

namespace WelmeVio.Replicator.FileCache
{
    public class FileCache : ICanGetFromFileCache, IDisposable
    {
        private bool disposed = false;
        /// <summary>
        /// An existing folder at cacheFolder is deleted and recreated, so any files already in it
        /// are lost.
        /// </summary>
        public FileCache(Path cacheFolder)
        {
            this.CacheFolder = cacheFolder;
            InitCacheFolder();
            InitReplicator();
        }
        /// <summary>
        /// CacheFolder is still null here, so InitCacheFolder picks a random temp path.
        /// </summary>
        public FileCache()
        {
            InitCacheFolder();
            InitReplicator();
        }
        private Path CacheFolder { get; set; }
        private LocalFileReplicator Replicator { get; set; }
        private void InitCacheFolder()
        {
            if (CacheFolder == null)
                CacheFolder = Path.GetRandomTempFilePath("FCh01");
            if (Directory.Exists(CacheFolder.LogicalPath))
                ClearCache();
            else
                Directory.CreateDirectory(CacheFolder.LogicalPath);
        }
        private void InitReplicator()
        {
            WelmeVio.Replicator.Options replicatorOptions = new WelmeVio.Replicator.Options();
            // Only file contents are copied: backup-stream reads and writes, attributes and
            // timestamps are all off, with reparse points set to Follow.
            replicatorOptions.UseBackupStreams = false;
            replicatorOptions.UseBackupWrite = false;
            replicatorOptions.CopyAttributes = false;
            replicatorOptions.CopyTimeStamps = false;
            replicatorOptions.ReparsePointAction = WelmeVio.Replicator.Options.ReparsePointActionEnum.Follow;
            Replicator = new LocalFileReplicator(replicatorOptions);
        }
        private void ClearCache()
        {
            if (!Directory.Exists(CacheFolder.LogicalPath)) return;
            Directory.Delete(CacheFolder.LogicalPath, true);
            Directory.CreateDirectory(CacheFolder.LogicalPath);
        }
        /// <summary>
        /// Only the last component is kept, so C:\a\x.txt and D:\b\x.txt both map to the same cache
        /// entry, x.txt inside the cache folder.
        /// </summary>
        private Path GetDestinationPath(Path sourceFullPath)
        {
            Path.Component fileName = sourceFullPath.FileName;
            return CacheFolder.Construct(fileName);
        }
        private void AddFile(Path sourcePath, Func<Path, Path> sourcePathTranslator)
        {
            // The translator decides where data is read from, but the cache name comes from the
            // untranslated path, so GetFiles finds the copy only when given those same
            // untranslated paths.
            Path translatedSourcePath = sourcePathTranslator(sourcePath);
            // If no FileInfo can be obtained for the translated path, FileInfo.Empty is passed to
            // the copy instead of failing here.
            FileInfo sourceFileInfo = FileInfo.MaybeFromPath(translatedSourcePath).FromMaybe(FileInfo.Empty);
            Replicator.CopyFile(translatedSourcePath, sourceFileInfo, GetDestinationPath(sourcePath));
        }
        private Path GetFile(Path sourcePath)
        {
            Path inCachePath = GetDestinationPath(sourcePath);
            // A missing cached copy is not an error; the caller simply gets the original source
            // path back.
            if (FilesystemTraverser.FileExists(inCachePath))
                return inCachePath;
            return sourcePath;
        }
        public void AddFiles(IEnumerable<Path> files, Func<Path, Path> sourcePathTranslator)
        {
            // Handlers are attached only around the loop, so copy errors are logged during
            // AddFiles and not during other uses of the replicator.
            Replicator.CopySourceError += Replicator_CopySourceError;
            Replicator.CopyDestinationError += Replicator_CopyDestinationError;
            foreach (Path path in files)
                AddFile(path, sourcePathTranslator);
            Replicator.CopySourceError -= Replicator_CopySourceError;
            Replicator.CopyDestinationError -= Replicator_CopyDestinationError;
        }
        public List<Path> GetFiles(IEnumerable<Path> sourcePaths)
        {
            List<Path> filesToReturn = new List<Path>();
            foreach (Path path in sourcePaths)
                filesToReturn.Add(GetFile(path));
            return filesToReturn;
        }
        void Replicator_CopySourceError(Path path, int errorCode)
        {
            WelmeVio.Logging.EventLog.LogError(WelmeVio.Logging.ErrorLevel.Error, "FileCache", "C1", string.Format("Error copying {0}, error code = {1}", path.LogicalPath, errorCode));
        }
        void Replicator_CopyDestinationError(Path source, Path destination, int errorCode)
        {
            WelmeVio.Logging.EventLog.LogError(WelmeVio.Logging.ErrorLevel.Error, "FileCache", "C2", string.Format("Error copying {0} to {1}, error code = {2}", source.LogicalPath, destination.LogicalPath, errorCode));
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (disposed) return;
            try
            {
                // Any failure to delete the folder is ignored, and the object is still marked
                // disposed.
                Directory.Delete(CacheFolder.LogicalPath, true);
            }
            catch { }
            disposed = true;
        }
    }
}
