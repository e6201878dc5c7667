/*
 * Models a directory tree held in cloud storage as nodes that are never changed once built. A node
 * is either chunk-backed, reading its directory record through a LazyTask from a chunk identifier,
 * or in-memory, built from tasks of child nodes and file records. Edits never alter a node: they
 * rebuild a copy of each node along the path from the root, with a fresh modification time and no
 * chunk identifier, and they share every untouched sibling. Synchronise then stores each node that
 * has no identifier, working through its children, and caches the result under a reader-writer
 * lock. Path lookups walk from the root one component at a time, and they log read failures and
 * can optionally swallow them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Async;
using WelmeVio.BA.Core;
using WelmeVio.Chunking;
using WelmeVio.Cloud;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
using FileInfo = WelmeVio.Traverser.FileInfo;


namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// A default _chunkId marks an in-memory node that Synchronise has not yet stored. A
    /// non-default value means the node's record is already available under that identifier.
    /// </summary>
    class CloudTraverser : Traverser.Traverser
    {
        private readonly Path _path;
        private readonly FileInfo _fileInfo;
        private readonly FileIdentifier _fileId;
        private readonly CloudCoordinator _coordinator;
        /// <summary>
        /// For chunk-backed nodes the hash comes straight from the identifier. For in-memory nodes
        /// it is projected from the record built out of the children.
        /// </summary>
        private readonly LazyTask<ChunkHash> _hash;
        /// <summary>
        /// In chunk-backed nodes the children and the files are projections of this record. In
        /// in-memory nodes it runs the other way: this record is assembled from the children and
        /// the files.
        /// </summary>
        private readonly LazyTask<CloudDirectoryRecord> _cloudDirectoryRecord;
        private readonly LazyTask<IEnumerable<CloudTraverser>> _subdirectoryTraversers;
        private readonly LazyTask<IEnumerable<CloudFileRecord>> _fileRecords;
        private readonly CancellationToken _cancellationToken;
        /// <summary>
        /// Synchronise writes _chunkId while other tasks may be reading it through GetChunkId or
        /// DirectoryChunkId, so both sides go through this lock.
        /// </summary>
        private readonly ReaderWriterLockSlim _chunkIdLock = new ReaderWriterLockSlim();
        
        public ChunkIdentifier GetChunkId()
        {
            _chunkIdLock.EnterReadLock();
            try
            {
                return _chunkId;
            }
            finally
            {
                _chunkIdLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Only Synchronise calls this, once this node and its children have been synchronised.
        /// </summary>
        private void SetChunkId(ChunkIdentifier chunkId)
        {
            _chunkIdLock.EnterWriteLock();
            try
            {
                _chunkId = chunkId;
            }
            finally
            {
                _chunkIdLock.ExitWriteLock();
            }

        }

        private ChunkIdentifier _chunkId;

        /// <summary>
        /// Returns a fresh chunk-backed node that keeps only the hash part of the current
        /// identifier. It has its own new lazy tasks, so its record is obtained again rather than
        /// shared. An unsynchronised node has no identifier to reduce, so it is returned as is.
        /// </summary>
        internal CloudTraverser WithHashOnly()
        {
            var chunkId = GetChunkId();
            if (chunkId.IsDefault())
            {
                return this;
            }
            return new CloudTraverser(_path, _fileInfo, _fileId, new ChunkIdentifier(chunkId.Hash), _coordinator, _cancellationToken);
        }

        /// <summary>
        /// Chunk-backed constructor. It rejects a default identifier, because a default one is how
        /// the in-memory constructor marks its nodes. The record read is handed to LazyTask as a
        /// lambda rather than performed here.
        /// </summary>
        private CloudTraverser(Path path, FileInfo fileInfo, FileIdentifier fileId, ChunkIdentifier chunkId, CloudCoordinator coordinator, CancellationToken cancellationToken)
        {
            if (chunkId.IsDefault())
            {
                throw new InvalidOperationException($"{nameof(chunkId)} must be provided");
            }
            _chunkId = chunkId;
            _path = path;
            _fileInfo = fileInfo;
            _fileId = fileId;
            _coordinator = coordinator;
            _cancellationToken = cancellationToken;
            
            _hash = LazyTask.Create(_chunkId.Hash);

            _cloudDirectoryRecord = LazyTask.Create(() => ReadDirectoryRecord(_chunkId));
            // Each directory entry in the record becomes a chunk-backed child through the
            // record-based constructor. The child's path is this path joined with the entry name.
            _subdirectoryTraversers = LazyTask.Select(_cloudDirectoryRecord, 
                (r) => r.Directories.Select(d => new CloudTraverser(d, _path, _coordinator, _cancellationToken)));
            _fileRecords = LazyTask.Select(_cloudDirectoryRecord, (r) => r.Files.AsEnumerable());
        }

        /// <summary>
        /// In-memory node with a default file identifier and no cancellation token.
        /// </summary>
        private CloudTraverser(Path path, FileInfo fileInfo, Task<IEnumerable<CloudTraverser>> subdirectories, Task<IEnumerable<CloudFileRecord>> fileRecords, CloudCoordinator coordinator)
            : this(path, fileInfo, FileIdentifier.Default, subdirectories, fileRecords, coordinator, CancellationToken.None)
        {
        }

        /// <summary>
        /// In-memory constructor. _chunkId is left default, so the first Synchronise has to store
        /// this node. The hash is not known until the record has been assembled.
        /// </summary>
        private CloudTraverser(Path path, FileInfo fileInfo, FileIdentifier fileId, Task<IEnumerable<CloudTraverser>> subdirectories, Task<IEnumerable<CloudFileRecord>> fileRecords, CloudCoordinator coordinator, CancellationToken cancellationToken)
        {
            _chunkId = ChunkIdentifier.Default;
            _path = path;
            _fileInfo = fileInfo;
            _fileId = fileId;
            _coordinator = coordinator;
            _cancellationToken = cancellationToken;
            _subdirectoryTraversers = LazyTask.Create(subdirectories);
            _fileRecords = LazyTask.Create(fileRecords);
            _cloudDirectoryRecord = LazyTask.Create(async () =>
            {
                var chunkId = ChunkIdentifier.Default;                
                var fs = await _fileRecords;                
                // Each child's CloudFileRecord awaits that child's DirectoryChunkId, which runs
                // its Synchronise. Building this record, and therefore reading DirectoryHash,
                // first synchronises every child that has no identifier yet.
                var dirFrs = (await _subdirectoryTraversers).Select(t => t.CloudFileRecord);
                var dirs = await Task.WhenAll(dirFrs);
                // The record is created with a default chunk identifier. The stored identifier
                // only appears once Synchronise has run on this node.
                return new CloudDirectoryRecord(false, chunkId, fs.ToArray(), dirs.ToArray(), _coordinator);
            });
            _hash = LazyTask.Select(_cloudDirectoryRecord, (r) => r.Hash);
        }

        /// <summary>
        /// Wraps one directory entry from a parent's record as a chunk-backed child node.
        /// </summary>
        private CloudTraverser(CloudFileRecord directoryRecord, Path parentPath, CloudCoordinator coordinator, CancellationToken cancellationToken) 
            : this(parentPath / directoryRecord.FileName, directoryRecord.FileInfo, directoryRecord.FileId, directoryRecord.ChunkId, coordinator, cancellationToken)
        {
        }

        /// <summary>
        /// Root node for an existing stored tree: empty path, an empty directory FileInfo and a
        /// default file identifier.
        /// </summary>
        public CloudTraverser(ChunkIdentifier chunkId, CloudCoordinator coordinator, CancellationToken cancellationToken)
            : this(Path.Empty, FileInfo.EmptyDirectory, FileIdentifier.Default, chunkId, coordinator, cancellationToken)
        {
        }

        /// <summary>
        /// Empty in-memory directory with no children and no files. CreateEmpty uses it for new
        /// roots, and AddSubdirectoryIfNotThere uses it for directories created on demand.
        /// </summary>
        private CloudTraverser(Path path, FileInfo fileInfo, CloudCoordinator coordinator)
            : this(path, fileInfo, 
                TaskEnumerable.FromEmpty<CloudTraverser>(), 
                TaskEnumerable.FromEmpty<CloudFileRecord>(), 
                coordinator)
        {
        }

        public static CloudTraverser CreateEmpty(DateTime mtime, CloudCoordinator coordinator)
        {
            return new CloudTraverser(Path.EmptyRelative, FileInfo.DirectoryAt(mtime), coordinator);
        }

        public override Path GetPath()
        {
            return _path;
        }
        public override Path.Component GetName()
        {
            return _path.FileName;
        }

        /// <summary>
        /// Blocking wrapper. Task.Run moves the async work onto the thread pool before waiting on
        /// Result, so its continuations do not need the caller's synchronisation context. Failures
        /// surface wrapped in an AggregateException.
        /// </summary>
        public override bool DirectoryExists()
        {
            return Task.Run(() => DirectoryExistsAsync(CancellationToken.None)).Result;
        }

        /// <summary>
        /// For an in-memory node the identifier is built from DirectoryHash. That builds the record
        /// and so synchronises its children before the container is asked whether the object
        /// exists.
        /// </summary>
        public async Task<bool> DirectoryExistsAsync(CancellationToken cancellationToken)
        {
            var chunkId = GetChunkId();
            if (chunkId.IsDefault())
            {
                chunkId = new ChunkIdentifier(await DirectoryHash);
            }
            return await _coordinator.Container.ObjectExistsAsync(chunkId, true, cancellationToken);
        }

        /// <summary>
        /// These nodes are always directories; file entries are CloudFileRecord values, not
        /// traversers.
        /// </summary>
        public override bool FileExists()
        {
            return false;
        }

        public override FileInfo GetFileInfo()
        {
            return _fileInfo;
        }

        /// <summary>
        /// Passes ignoreFailed as false, so a failure while obtaining the subdirectory task is
        /// thrown rather than producing an empty listing.
        /// </summary>
        public override IEnumerator<Traverser.Traverser> GetEnumerator()
        {
            return GetCloudDirectories(false).GetEnumerator();
        }

        /// <summary>
        /// Projects each file record to its name and FileInfo for the base Traverser's file
        /// dictionary.
        /// </summary>
        public override Traverser.Traverser.IFileDictionary GetFiles()
        {
            return new Traverser.Traverser.FileDictionary(
                GetCloudFiles().Select(f => KeyValuePair.Create(f.FileName, f.FileInfo)).ToEnumerable());
        }

        public override Traverser.Traverser BaseTraverser
        {
            get { return this; }
        }

        /// <summary>
        /// Total number of failed attempts to read directory records
        /// </summary>
        private static long _numberOfFailedReads = 0;
        /// <summary>
        /// Process-wide total that ReadDirectoryRecord increments with Interlocked, so it sums
        /// failures across all nodes and threads.
        /// </summary>
        public static long NumberOfFailedReads => _numberOfFailedReads;

        /// <summary>
        /// The catch only covers exceptions raised while obtaining the task from
        /// _subdirectoryTraversers. A failure carried inside the returned task reaches whoever
        /// awaits it. With ignoreFailed, such a synchronous failure is logged and turned into an
        /// empty listing.
        /// </summary>
        public Task<IEnumerable<CloudTraverser>> GetCloudDirectories(bool ignoreFailed = false)
        {
            try
            {
                return _subdirectoryTraversers.Value;
            }
            catch (Exception e)
            {
                if (!ignoreFailed)
                {
                    throw;
                }
                LoggingHelper.LogError(e, $"Failed to read cloud dirs for: {GetPath()}");
                return Task.FromResult(Enumerable.Empty<CloudTraverser>());
            }
        }

        public Task<IEnumerable<CloudFileRecord>> GetCloudFiles()
        {
            return _fileRecords.Value;
        }

        public Task<CloudDirectoryRecord> CloudDirectoryRecord
        {
            get { return _cloudDirectoryRecord.Value; }
        }

        /// <summary>
        /// Describes this directory as an entry in its parent's record. Awaiting DirectoryChunkId
        /// runs Synchronise, so this call can store this node and its whole unsynchronised subtree.
        /// </summary>
        private async Task<CloudFileRecord> GetCloudFileRecord()
        {
            var name = GetName();
            var chunkId = await DirectoryChunkId;
            return new CloudFileRecord(name, _fileInfo, true, _fileId, chunkId);
        }

        /// <summary>
        /// Expression-bodied, so each read calls GetCloudFileRecord again. Repeat reads are cheap
        /// only because Synchronise caches the identifier on its first completion.
        /// </summary>
        private Task<CloudFileRecord> CloudFileRecord => GetCloudFileRecord();

        public Task<ChunkHash> DirectoryHash
        {
            get { return _hash.Value; }
        }
        
        /// <summary>
        /// Gives the stored identifier when one is known. Otherwise it gives one built from the
        /// hash, which for an in-memory node means building its record.
        /// </summary>
        public Task<string> DirectoryChunkIdForLog => GetDirectoryChunkIdForLog();

        private async Task<string> GetDirectoryChunkIdForLog()
        {
            var chunkId = GetChunkId();
            if (chunkId.IsDefault())
            {
                chunkId = new ChunkIdentifier(await DirectoryHash);
            }
            return chunkId.ToString();
        }

        public FileIdentifier FileId => _fileId;

        /// <summary>
        /// Each read runs Synchronise with this node's own token and empty stats. Once an
        /// identifier is cached, it is returned without further work.
        /// </summary>
        public Task<ChunkIdentifier> DirectoryChunkId
        {
            get
            {
                // Usually this would be done in the constructor.
                // But that can't be done here.
                // The constructor for CloudTraverser doesn't dare touch the cloud.

                return Synchronise(_cancellationToken, TransferStats2.Empty);
            }
        }

        /// <summary>
        /// Yields nothing in three cases: the record could not be read and ignoreFailed is set, no
        /// child has that name, or the operation was cancelled. Cancellation is logged only when
        /// this node's token was not the cause. Other exceptions are rethrown; they are logged here
        /// unless they are CloudPathReadError, which wraps read failures that GetDirectoryRecord
        /// has already logged.
        /// </summary>
        public async Task<Maybe<CloudTraverser>> GetSubdirectory(Path.Component directoryName, bool ignoreFailed = false)
        {
            CloudTraverser result = null;
            Func<string> msgFunc = () => $"{nameof(CloudTraverser)}('{GetName()}').{nameof(GetSubdirectory)}('{directoryName.Name}')";            
            try
            {
                var record = await GetDirectoryRecordHelper(msgFunc, ignoreFailed);
                if (record != null)
                {
                    // Only the first child whose name equals directoryName is taken.
                    result = (await GetCloudDirectories()).Where(t => t.GetName() == directoryName).FirstOrDefault();
                    if (result == null)
                    {
                        LoggingHelper.LogVerbose(this, () => $"{msgFunc()} => null");
                    }
                }
            }
            catch (OperationCanceledException e)
            {
                result = null;
                if (!_cancellationToken.IsCancellationRequested)
                {
                    LoggingHelper.LogError(this, msgFunc(), e);
                }
            }
            catch (Exception e)
            {
                if (!(e is CloudPathReadError))
                {
                    LoggingHelper.LogError(this, msgFunc(), e);
                }
                throw;
            }
            return result;
        }

        /// <summary>
        /// Unlike GetSubdirectory, this single catch handles every exception type. When this node's
        /// token is cancelled and ignoreFailed is set, the result is nothing. Otherwise the
        /// exception is rethrown, and it is logged only if no cancellation was requested and it is
        /// not a CloudPathReadError.
        /// </summary>
        public async Task<Maybe<CloudFileRecord>> GetFile(Path.Component fileName, bool ignoreFailed = false)
        {
            CloudFileRecord result = null;
            Func<string> msgFunc = () => $"{nameof(CloudTraverser)}('{GetName()}').{nameof(GetFile)}('{fileName.Name}')";            
            try
            {
                var record = await GetDirectoryRecordHelper(msgFunc, ignoreFailed);
                if (record != null)
                {
                    result = (await GetCloudFiles()).Where(f => f.FileName == fileName).FirstOrDefault();
                    if (result == null)
                    {
                        LoggingHelper.LogVerbose(this, () => $"{msgFunc()} => null");
                    }
                }
            }
            catch (Exception e)
            {
                if (_cancellationToken.IsCancellationRequested && ignoreFailed)
                {
                    result = null;
                }
                else
                {
                    if (!_cancellationToken.IsCancellationRequested && !(e is CloudPathReadError))
                    {
                        LoggingHelper.LogError(this, msgFunc(), e);
                    }
                    throw;
                }
            }
            return result;
        }

        /// <summary>
        /// Resolves the parent path first, so components are visited from the root outward. For a/b
        /// the recursion finds a, then asks a for b; if a is missing, b is never looked up. When a
        /// list is given, each found node is appended in that order (a, then b). This node itself
        /// is never appended, and nothing is appended past the first missing component.
        /// </summary>
        public async Task<Maybe<CloudTraverser>> GetSubdirectoryAtPath(Path relPath, bool ignoreFailed, IList<CloudTraverser> traversers = null)
        {
            if (!relPath.IsRelativePath)
            {
                throw new ArgumentException("CloudTraverser.GetSubdirectoryAtPath: non-relative path");
            }
            if (relPath.IsEmpty)
            {
                // The empty relative path names this node, and the recursion stops here.
                return this;
            }
            Task<Maybe<CloudTraverser>> maybeResult = TaskMaybe.FromNothing<CloudTraverser>();
            var maybeParent = await GetSubdirectoryAtPath(relPath.Parent, ignoreFailed, traversers);
            var parent = maybeParent.FromMaybe(null);
            if (parent != null)
            {
                maybeResult = parent.GetSubdirectory(relPath.FileName, ignoreFailed);
            }
            var result = (await maybeResult).FromMaybe(null);
            if (traversers != null && result != null)
            {
                traversers.Add(result);
            }
            return result;
        }

        /// <summary>
        /// The path needs at least one component: the last one names the file, and the rest,
        /// possibly empty, names the directory that is searched.
        /// </summary>
        public Task<Maybe<CloudFileRecord>> GetFileAtPath(Path relPath, bool ignoreFailed)
        {
            if (!relPath.IsRelativePath)
            {
                throw new ArgumentException("CloudTraverser.GetFileAtPath: non-relative path");
            }
            if (relPath.IsEmpty)
            {
                throw new ArgumentException("CloudTraverser.GetFileAtPath: empty path");
            }
            return GetSubdirectoryAtPath(relPath.Parent, ignoreFailed)
                .SelectMany(p => p.GetFile(relPath.FileName, ignoreFailed), (p, f) => f);
        }

        /// <summary>
        /// _failed makes a failed read sticky for lenient callers. After a failure, calls with
        /// ignoreFailed return null at once without touching the record, until a strict call
        /// succeeds and clears the flag. Cancellation is rethrown unchanged. Otherwise a strict
        /// caller gets a CloudPathReadError carrying this path, which wraps the original error
        /// unless it already is one.
        /// </summary>
        private async Task<CloudDirectoryRecord> GetDirectoryRecordHelper(Func<string> msgErrorFunc, bool ignoreFailed)
        {
            // CompareExchange with equal values serves as an atomic read of the flag.
            if (ignoreFailed && Interlocked.CompareExchange(ref _failed, 0, 0) == 1)
            {
                return null;
            }

            CloudDirectoryRecord directoryRecord = null;
            try
            {
                directoryRecord = await GetDirectoryRecord();
                Interlocked.Exchange(ref _failed, 0);
            }
            catch (Exception e)
            {
                Interlocked.Exchange(ref _failed, 1);

                // we want to propagate a cancellation exception...
                if (_cancellationToken.IsCancellationRequested)
                {
                    throw;
                }
                else
                {
                    LoggingHelper.LogDebug(this, $"{msgErrorFunc()} => failed");
                    
                    if (!ignoreFailed)
                    {
                        if (e is CloudPathReadError)
                        {
                            throw;
                        }
                        else
                        {
                            throw new CloudPathReadError(_path, true, e);
                        }
                    }
                }
            }

            return directoryRecord;
        }

        /// <summary>
        /// Holds 0 or 1. GetDirectoryRecordHelper writes it with Interlocked.Exchange and reads it
        /// with Interlocked.CompareExchange.
        /// </summary>
        private int _failed;

        /// <summary>
        /// Awaits the record. On a failure not caused by cancellation, it logs the path together
        /// with the directory hash and then rethrows the original exception.
        /// </summary>
        public async Task<CloudDirectoryRecord> GetDirectoryRecord()
        {
            CloudDirectoryRecord directoryRecord;
            try
            {
                directoryRecord = await this.CloudDirectoryRecord;
            } 
            catch (Exception e)
            {
                if (!_cancellationToken.IsCancellationRequested)
                {
                    string msg;
                    // Fetching the hash can also fail, because for an in-memory node the hash is
                    // projected from the same record that just failed. That second error is folded
                    // into the message so the first error is still the one logged and thrown.
                    try
                    {
                        msg = (await this.DirectoryHash).ToString();
                    }
                    catch (Exception m)
                    {
                        msg = "\nError getting cloudTraverser.DirectoryHash:\n " + m.ToString();
                    }
                    LoggingHelper.LogError(this, $"Failed reading '{GetPath()}' ({msg})", e);
                }
                throw;
            }
            return directoryRecord;
        }

        /// <summary>
        /// Copies this node, but with subdirectory nodes modified by replacing them with the result of f on each node.
        /// </summary> 
        private CloudTraverser ModifySubdirectories(Func<IEnumerable<CloudTraverser>, IEnumerable<CloudTraverser>> f)
        {
            // f runs on the current children once their task completes. The result becomes the
            // child task of a new in-memory node with the modification time set to now. That node
            // has no chunk identifier, so the next Synchronise stores it again.
            var subdirs = (GetCloudDirectories(false).Select(f)).Memoise();
            // Children that f passes through unchanged are the same instances. They keep their
            // cached identifiers, and Synchronise returns those at once.
            return new CloudTraverser(_path, _fileInfo.WithModificationTime(DateTimeEx.UtcNow), _fileId, subdirs, _fileRecords.Value, _coordinator, _cancellationToken);
        }

        /// <summary>
        /// Copies this node, but with a subdirectory as specified by dirName replaced by the result of calling f on that subdirectory.
        /// </summary> 
        private CloudTraverser ModifySubdirectory(Path.Component dirName, Func<CloudTraverser, CloudTraverser> f)
        {
            // Children with other names pass through unchanged. If none matches, f is never
            // called, but this copy still gets a new modification time.
            return ModifySubdirectories(ts => ts.Select((t) => t.GetName() == dirName ? f(t) : t));
        }

        /// <summary>
        /// Copies this node, but with a subdirectory at the specified path replaced by the result of calling f on that subdirectory.
        /// </summary> 
        private CloudTraverser ModifyDirectoryAtPath(Path path, Func<CloudTraverser, CloudTraverser> f)
        {
            // Recurses on the parent path, wrapping f one level at a time so the change is applied
            // from the root down. For a/b, f(b) replaces b inside a rebuilt a, which in turn
            // replaces a inside a rebuilt root. Every other node is shared.
            return path.IsEmpty ? f(this) : ModifyDirectoryAtPath(path.Parent, t => t.ModifySubdirectory(path.FileName, f));
        }

        /// <summary>
        /// Copies this node, but with file records modified by replacing them with the result of f on them.
        /// </summary> 
        private CloudTraverser ModifyFiles(Func<IEnumerable<CloudFileRecord>, IEnumerable<CloudFileRecord>> f)
        {
            // Counterpart of ModifySubdirectories for the file list: the files are replaced by f's
            // result, the child task is shared, and the modification time is refreshed.
            var files = (GetCloudFiles().Select(f)).Memoise();
            return new CloudTraverser(_path, _fileInfo.WithModificationTime(DateTimeEx.UtcNow), _fileId, _subdirectoryTraversers.Value, files, _coordinator, _cancellationToken);
        }

        /// <summary>
        /// Copies this node, but with a subdirectory at dirName with fileId and chunkId added.
        /// </summary> 
        private CloudTraverser AddSubdirectory(Path.Component dirName, FileIdentifier fileId, ChunkIdentifier chunkId, CancellationToken cancellationToken)
        {
            // Deleting first keeps names unique, so adding an existing name replaces it. The new
            // child is chunk-backed and goes in front of the remaining children; its constructor
            // throws if chunkId is default.
            return DeleteSubdirectory(dirName).ModifySubdirectories(ts => ts.Prepend(new CloudTraverser(GetPath() / dirName, FileInfo.DirectoryAt(DateTimeEx.UtcNow), fileId, chunkId, _coordinator, cancellationToken)));
        }

        /// <summary>
        /// Copies this node, but with a subdirectory at path added.
        /// </summary> 
        public CloudTraverser AddDirectoryAtPath(Path path, FileIdentifier fileId, ChunkIdentifier chunkId, CancellationToken cancellationToken)
        {
            // Missing ancestors are created first. For a/b/c, a and a/b are ensured, then c is
            // added inside a/b with the given identifiers.
            if (path.IsEmpty)
            {
                throw new ArgumentException("CloudTraverser.AddDirectoryAtPath: path is empty");
            }
            return EnsureDirectoryExistsAtPath(path.Parent).ModifyDirectoryAtPath(path.Parent, t => t.AddSubdirectory(path.FileName, fileId, chunkId, cancellationToken));
        }

        /// <summary>
        /// Copies this node, but with a file at fileName added.
        /// </summary> 
        private CloudTraverser AddFile(Path.Component fileName, FileInfo fileInfo, bool isCompact, ChunkIdentifier chunkId)
        {
            // Uses the same replace-by-delete step as AddSubdirectory, and the new file record
            // gets a default FileIdentifier.
            return DeleteFile(fileName).ModifyFiles(fs => fs.Prepend(new CloudFileRecord(fileName, fileInfo, isCompact, FileIdentifier.Default, chunkId)));
        }

        /// <summary>
        /// Copies this node, but with a file at path added.
        /// </summary> 
        public CloudTraverser AddFileAtPath(Path path, FileInfo fileInfo, bool isCompact, ChunkIdentifier chunkId)
        {
            // Creates any missing parent directories before adding the file. An empty path has no
            // file name, so it is rejected.
            if (path.IsEmpty)
            {
                throw new ArgumentException("CloudTraverser.AddFileAtPath: path is empty");
            }
            return EnsureDirectoryExistsAtPath(path.Parent).ModifyDirectoryAtPath(path.Parent, t => t.AddFile(path.FileName, fileInfo, isCompact, chunkId));
        }

        /// <summary>
        /// Copies this node, but with a subdirectory at path deleted.
        /// If dirName is not there, the result is an identical copy.
        /// </summary> 
        private CloudTraverser DeleteSubdirectory(Path.Component dirName)
        {
            // Filters the named child out. This node still receives a new modification time even
            // when nothing was removed.
            return ModifySubdirectories(ts => ts.Where(t => t.GetName() != dirName));
        }

        /// <summary>
        /// Copies this node, but with a subdirectory at path deleted.
        /// If the subdirectory is not there the result is an identical copy.
        /// If any node along the path is not there, the last existing ancestor is copied unchanged.
        /// </summary>
        public CloudTraverser DeleteDirectoryAtPath(Path path)
        {
            if (path.IsEmpty)
            {
                throw new ArgumentException("CloudTraverser.DeleteDirectoryAtPath: path is empty");
            }
            // If an intermediate directory is missing, ModifySubdirectory finds no match at that
            // level and the delete is never reached, so only modification times change.
            return ModifyDirectoryAtPath(path.Parent, t => t.DeleteSubdirectory(path.FileName));
        }

        /// <summary>
        /// Copies this node, but with a file at fileName deleted.
        /// If no such file is there the result is identical except that it has a more recent mtime.
        /// </summary>
        private CloudTraverser DeleteFile(Path.Component fileName)
        {
            return ModifyFiles(fs => fs.Where(f => f.FileName != fileName));
        }

        /// <summary>
        /// Copies this node, but with a file at path deleted.
        /// If the file is not there the result is an identical copy.
        /// If any node along the path is not there, the last existing ancestor is copied unchanged.
        /// </summary>
        public CloudTraverser DeleteFileAtPath(Path path)
        {
            if (path.IsEmpty)
            {
                throw new ArgumentException("CloudTraverser.DeleteFileAtPath: path is empty");
            }
            // The directory holding the file is reached through ModifyDirectoryAtPath on the
            // parent path. A missing intermediate leaves the tree's content unchanged.
            return ModifyDirectoryAtPath(path.Parent, t => t.DeleteFile(path.FileName));
        }

        /// <summary>
        /// Copies this node, but with new modification and creation times.
        /// </summary> 
        private CloudTraverser WithTimes(DateTime mTime, DateTime cTime)
        {
            // Reuses the current child and file tasks, so only FileInfo differs. The copy is an
            // in-memory node without a chunk identifier.
            return new CloudTraverser(_path, _fileInfo.WithTimes(mTime, cTime), _fileId, _subdirectoryTraversers.Value, _fileRecords.Value, _coordinator, _cancellationToken);
        }

        /// <summary>
        /// Copies this node, but with a new modification time.
        /// </summary> 
        private CloudTraverser WithModificationTime(DateTime mTime)
        {
            return new CloudTraverser(_path, _fileInfo.WithModificationTime(mTime), _fileId, _subdirectoryTraversers.Value, _fileRecords.Value, _coordinator, _cancellationToken);
        }

        /// <summary>
        /// Copies this node, but with the modification time of the node at path changed.
        /// </summary> 
        public CloudTraverser WithModificationTimeAtPath(Path path, DateTime mTime)
        {
            // An empty path targets this node directly.
            if (path.IsEmpty)
            {
                return WithModificationTime(mTime);
            }
            return ModifyDirectoryAtPath(path, t => t.WithModificationTime(mTime));
        }

        /// <summary>
        /// Copies this node, but with a subdirectory as specified by dirName added, but only if it isn't already there.
        /// </summary> 
        private CloudTraverser AddSubdirectoryIfNotThere(Path.Component dirName, DateTime? cTime = default(DateTime?))
        {
            // If the name exists and cTime is given, that child is replaced by a copy with
            // modification time now and the given creation time. If the name exists and no cTime
            // is given, the children are left as they are. If the name is absent, an empty
            // in-memory directory is put first. This node is rebuilt with a new modification time
            // in every case.
            return ModifySubdirectories(ts => 
            {
                return ts.Any((t) => t.GetName() == dirName) ?
                    cTime.HasValue ? ts.Select((t) => t.GetName() == dirName ? t.WithTimes(DateTimeEx.UtcNow, cTime.Value) : t) : ts
                    : ts.Prepend(new CloudTraverser(GetPath() / dirName, cTime.HasValue ? FileInfo.DirectoryAt(DateTimeEx.UtcNow, cTime.Value) : FileInfo.DirectoryAt(DateTimeEx.UtcNow), _coordinator));
            });
        }

        /// <summary>
        /// Copies this node, but with a subdirectory at path added, but only if it isn't already there.
        /// </summary> 
        private CloudTraverser AddDirectoryAtPathIfNotThere(Path path, DateTime? cTime = default(DateTime?))
        {
            // Adds only the last component of path, and only inside a parent that already exists.
            // EnsureDirectoryExistsAtPath arranges that by working outward.
            return ModifyDirectoryAtPath(path.Parent, t => t.AddSubdirectoryIfNotThere(path.FileName, cTime));
        }

        /// <summary>
        /// Copies this node, but first ensures that all subdirectories of this directory, in path order, exist.
        /// Adds any that are not there.
        /// </summary>
        public CloudTraverser EnsureDirectoryExistsAtPath(Path path, DateTime? cTime = default(DateTime?))
        {
            // An empty path means this node, which is returned unchanged and without a new
            // modification time.
            if (path.IsEmpty)
            {
                return this;
            }
            var current = this;
            // Builds every proper prefix of path, shortest first. For a/b/c, Range(1, 2) gives a
            // and a/b; for a single component the range is empty. Only the final full path
            // receives cTime.
            foreach (var ancestorPath in Enumerable.Range(1, Math.Max(0, path.Components.Count - 1)).Select(n => Path.RelativeFromComponents(path.Components.Take(n))))
            {
                current = current.AddDirectoryAtPathIfNotThere(ancestorPath);
            }
            return current.AddDirectoryAtPathIfNotThere(path, cTime);
        }

        /// <summary>
        /// Applies a series of modifications.
        /// </summary> Aggregates using initial value of this.
        public CloudTraverser ModifyOver<T>(IEnumerable<T> xs, Func<CloudTraverser, T, CloudTraverser> f)
        {
            // Folds f over xs from left to right, starting from this node, with each step
            // receiving the previous result.
            return xs.Aggregate(this, f);
        }

        /// <summary>
        /// Returns the cached identifier when one is present. Otherwise it synchronises this node's
        /// record and every child, waits for all of them, and caches this node's identifier with
        /// SetChunkId so later calls return at once. Children that already hold identifiers return
        /// immediately, so after an edit only the rebuilt nodes do further work.
        /// </summary>
        public async Task<ChunkIdentifier> Synchronise(CancellationToken cancellationToken, TransferStats2 stats)
        {
            var chunkId = GetChunkId();
            bool synchronised = false;
            if (!chunkId.IsDefault())
            {
                synchronised = true;
            }
            if (EventLog.VerboseLoggingEnabled)
            {
                // Interpolating DirectoryHash awaits it. For an in-memory node that builds the
                // record, so verbose logging on its own already synchronises the children.
                EventLog.LogDebugVerbose("CT.Sync", $": {GetPath()}, {synchronised}, {await DirectoryHash}");
            }
            if (synchronised)
            {
            }
            else
            {                
                // Awaiting the in-memory record has already awaited each child's chunk identifier.
                // The child Synchronise calls below therefore find those identifiers cached.
                var dirTask = ((await CloudDirectoryRecord).Synchronise(_fileId, cancellationToken, stats));
                // The record's own task is placed first with Prepend, so r[0] (taken by
                // FirstOrDefault) is this directory's identifier. The remaining results only make
                // sure the subdirectories have been uploaded.
                var subTasks = (await GetCloudDirectories()).Select((t) => t.Synchronise(cancellationToken, stats)).Prepend(dirTask);
                var r = await Task.WhenAll(subTasks);
                chunkId = r.FirstOrDefault();
                
                SetChunkId(chunkId);
            }            
            return chunkId;
        }

        /// <summary>
        /// The only place where chunk-backed nodes fetch their record. Each failure increments the
        /// shared counter, is logged unless this node's token was cancelled, and is rethrown to
        /// whoever awaits the record.
        /// </summary>
        private async Task<CloudDirectoryRecord> ReadDirectoryRecord(ChunkIdentifier chunkId)
        {
            try
            {
                return await WelmeVio.CloudDirectories.CloudDirectoryRecord.FromChunkId(chunkId, _coordinator, _cancellationToken);
            }
            catch (Exception e)
            {
                Interlocked.Increment(ref _numberOfFailedReads);
                if (!_cancellationToken.IsCancellationRequested)
                {
                    LoggingHelper.LogError(this, $"Failed to download chunk ({chunkId}) for '{_path}'.", e);
                }
                throw;
            }
        }

        /// <summary>
        /// One instance is shared across the whole walk. Each map records, per hash, the last path
        /// seen for directory records, file chunk lists and individual chunks respectively.
        /// </summary>
        private class SanityTestState
        {
            public ConcurrentDictionary<ChunkHash, Path> DirectoryRecordHashes = new ConcurrentDictionary<ChunkHash, Path>();
            public ConcurrentDictionary<ChunkHash, Path> ChunkListHashes = new ConcurrentDictionary<ChunkHash, Path>();
            public ConcurrentDictionary<ChunkHash, Path> ChunkHashes = new ConcurrentDictionary<ChunkHash, Path>();
        }
        /// <summary>
        /// Starts a depth-first check from this node with fresh state. Collisions and missing
        /// chunks are reported only as log entries.
        /// </summary>
        public Task SanityTest()
        {
            return SanityTest(new SanityTestState());
        }

        private async Task SanityTest(SanityTestState state)
        {
            // Reading DirectoryHash on an in-memory node builds its record and so synchronises its
            // children.
            var drHash = await this.DirectoryHash;
            // A hash is reported when it already appears in another category earlier in the walk.
            // A repeat within the same category simply overwrites the stored path.
            if (state.ChunkListHashes.ContainsKey(drHash))
            {
                EventLog.LogDebug(nameof(CloudTraverser), $"DR/CL collision {drHash} {GetPath()} {state.ChunkListHashes[drHash]}");
            }
            if (state.ChunkHashes.ContainsKey(drHash))
            {
                EventLog.LogDebug(nameof(CloudTraverser), $"DR/CH collision {drHash} {GetPath()} {state.ChunkHashes[drHash]}");
            }
            state.DirectoryRecordHashes[drHash] = GetPath();
            var files = await GetCloudFiles();
            foreach (var cfr in files)
            {
                var filePath = GetPath() / cfr.FileName;
                if (state.DirectoryRecordHashes.ContainsKey(cfr.FileHash))
                {
                    EventLog.LogDebug(nameof(CloudTraverser), $"CL/DR collision {cfr.FileHash} {filePath} {state.DirectoryRecordHashes[cfr.FileHash]}");
                }
                if (state.ChunkHashes.ContainsKey(cfr.FileHash))
                {
                    EventLog.LogDebug(nameof(CloudTraverser), $"CL/CH collision {cfr.FileHash} {filePath} {state.ChunkHashes[cfr.FileHash]}");
                }
                state.ChunkListHashes[cfr.FileHash] = filePath;
                // Compact files are not expanded into chunks here.
                if (!cfr.IsCompact)
                {
                    try
                    {
                        // Each chunk named in the list is checked for existence in the container
                        // and for collisions. A failure reading the list is logged as a warning,
                        // and the walk continues with the next file.
                        var chunkList = await _coordinator.ReadChunkList(cfr.FileHash, CancellationToken.None, TransferStats2.Empty, null);
                        foreach (var ch in chunkList.ChunkHashes)
                        {
                            var exists = await _coordinator.Container.ObjectExistsAsync(CloudCoordinator.HashToObjectName(ch), true, CancellationToken.None);
                            if (!exists)
                            {
                                EventLog.LogDebug(nameof(CloudTraverser), $"Missing chunk {ch} {filePath}");
                            }
                            if (state.DirectoryRecordHashes.ContainsKey(ch))
                            {
                                EventLog.LogDebug(nameof(CloudTraverser), $"CH/DR collision {ch} {filePath} {state.DirectoryRecordHashes[ch]}");
                            }
                            if (state.ChunkListHashes.ContainsKey(ch))
                            {
                                EventLog.LogDebug(nameof(CloudTraverser), $"CH/CL collision {ch} {filePath} {state.ChunkListHashes[ch]}");
                            }
                            state.ChunkHashes[ch] = filePath;
                        }
                    }
                    catch (Exception e)
                    {
                        EventLog.LogError(ErrorLevel.Warning, nameof(CloudTraverser), "", $"Exception reading chunk list {cfr.FileHash} {GetPath() / cfr.FileName}", e);
                    }
                }
            }
            // Subdirectories are checked one after another rather than in parallel, so the shared
            // maps fill in depth-first order.
            var cts = await GetCloudDirectories();
            foreach (var bi in cts)
            {
                await bi.SanityTest(state); 
            }
        }
    }
}
