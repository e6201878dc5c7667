/*
 * Static helpers that sit between callers and cloud containers: they delete objects in batches or
 * one by one, list objects into plain collections, empty and delete containers, measure container
 * sizes, test for emptiness and read existence from metadata sizes. Listing is callback-driven:
 * each helper builds a list token whose handler collects, counts or deletes each reported object.
 * Deletion feeds progress into an IDeleteObjectsAsyncToken that keeps per-name counters and
 * running aggregates. DeleteAllObjectsAsync ties the two together by listing and deleting within
 * one pass, and DeleteContainerAsync uses it to empty a container first when the container cannot
 * be deleted while it still holds objects.
 */
using WelmeVio.Async;
using WelmeVio.Config;
using WelmeVio.Functional;
using WelmeVio.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelmeVio.Cloud
{
    /// <summary>
    /// Contains helpers for cloud objects.
    /// </summary>
    public static class CloudHelper
    {
        /// <summary>
        /// Evaluated once, on the first IsGCEnabled read, by the default thread-safe Lazy; later
        /// configuration changes are not picked up by this process.
        /// </summary>
        private static Lazy<bool> _gcEnabled = new Lazy<bool>(() => { return ProductConfig.IsCloudCityGarbageCollectionEnabled(CloudConfiguration.GetInstance().GarbageCollectionEnabled); });

        // IMPLEMENTATION

        private class DeleteObjectsAsyncTokenItem
        {
            /// <summary>
            /// Counters are read and written only through Interlocked, so concurrent delete
            /// handlers can update them without a lock.
            /// </summary>
            private int _total;
            private int _errors;
            private int _locked;

            public void AddTotal(int total) { Interlocked.Add(ref _total, total); }
            public void SetTotal(int total) { Interlocked.Exchange(ref _total, total); }
            /// <summary>
            /// CompareExchange with 0 and 0 serves as an atomic read: it writes only when the value
            /// is already 0, so the value never changes.
            /// </summary>
            public int GetTotal() { return Interlocked.CompareExchange(ref _total, 0, 0); }

            public void AddErrors(int errors) { Interlocked.Add(ref _errors, errors); }
            public int GetErrors() { return Interlocked.CompareExchange(ref _errors, 0, 0); }
            public void SetErrors(int errors) { Interlocked.Exchange(ref _errors, errors); }

            public void AddLocked(int locked) { Interlocked.Add(ref _locked, locked); }
            public int GetLocked() { return Interlocked.CompareExchange(ref _locked, 0, 0); }
            public void SetLocked(int locked) { Interlocked.Exchange(ref _locked, locked); }

            public void Clear()
            {
                SetTotal(0);
                SetErrors(0);
                SetLocked(0);
            }
        }

        /// <summary>
        /// Holds one counter set per first-object name plus an aggregate (_nullItem) that every Add
        /// call feeds, and forwards before/after hooks to the optional delegates given at creation.
        /// </summary>
        private class DeleteObjectsAsyncToken : IDeleteObjectsAsyncToken
        {
            private readonly Func<string, object> _beforeDelete;
            private readonly Action<object, int> _afterDelete;
            /// <summary>
            /// Created only when the first non-null name is recorded; until then GetTotal,
            /// GetErrors and GetLocked with all=false fall back to the aggregate.
            /// </summary>
            private readonly Lazy<ConcurrentDictionary<string, DeleteObjectsAsyncTokenItem>> _items =
                new Lazy<ConcurrentDictionary<string, DeleteObjectsAsyncTokenItem>>(() =>
                {
                    return new ConcurrentDictionary<string, DeleteObjectsAsyncTokenItem>();
                });
            private readonly DeleteObjectsAsyncTokenItem _nullItem = new DeleteObjectsAsyncTokenItem();

            public DeleteObjectsAsyncToken(Func<string, object> beforeDelete, Action<object, int> afterDelete)
            {
                _beforeDelete = beforeDelete;
                _afterDelete = afterDelete;
            }

            /// <summary>
            /// The named entry is overwritten with the latest value, while the aggregate
            /// accumulates every call; for example, AddTotal("a",3), AddTotal("a",5),
            /// AddTotal("b",2) gives GetTotal(true)=10 but GetTotal(false)=5+2=7.
            /// </summary>
            public void AddTotal(string objectNameFirst, int total)
            {
                if (objectNameFirst != null)
                {
                    _items.Value.GetOrAdd(objectNameFirst, new DeleteObjectsAsyncTokenItem()).SetTotal(total);
                }
                _nullItem.AddTotal(total);
            }

            /// <summary>
            /// all=true reads the running aggregate; all=false sums the latest value stored under
            /// each name.
            /// </summary>
            public int GetTotal(bool all)
            {
                if (all || !_items.IsValueCreated)
                {
                    return _nullItem.GetTotal();
                }
                int total = 0;
                foreach (DeleteObjectsAsyncTokenItem item in _items.Value.Values)
                {
                    total += item.GetTotal();
                }
                return total;
            }

            public void AddErrors(string objectNameFirst, int errors)
            {
                if (objectNameFirst != null)
                {
                    _items.Value.GetOrAdd(objectNameFirst, new DeleteObjectsAsyncTokenItem()).SetErrors(errors);
                }
                _nullItem.AddErrors(errors);
            }

            public int GetErrors(bool all)
            {
                if (all || !_items.IsValueCreated)
                {
                    return _nullItem.GetErrors();
                }
                int totalErrors = 0;
                foreach (DeleteObjectsAsyncTokenItem item in _items.Value.Values)
                {
                    totalErrors += item.GetErrors();
                }
                return totalErrors;
            }

            public void AddLocked(string objectNameFirst, int locked)
            {
                if (objectNameFirst != null)
                {
                    _items.Value.GetOrAdd(objectNameFirst, new DeleteObjectsAsyncTokenItem()).SetLocked(locked);
                }
                _nullItem.AddLocked(locked);
            }

            public int GetLocked(bool all)
            {
                if (all || !_items.IsValueCreated)
                {
                    return _nullItem.GetLocked();
                }
                int totalLocked = 0;
                foreach (DeleteObjectsAsyncTokenItem item in _items.Value.Values)
                {
                    totalLocked += item.GetLocked();
                }
                return totalLocked;
            }

            public void Clear()
            {
                _nullItem.Clear();
                // After a Clear the dictionary still counts as created but is empty, so the
                // all=false getters return 0 rather than the aggregate.
                if (_items.IsValueCreated)
                {
                    _items.Value.Clear();
                }
            }

            public object BeforeDelete(string contextName)
            {
                // With no handler the context is null, and AfterDelete then receives that null.
                return _beforeDelete?.Invoke(contextName);
            }

            public void AfterDelete(object context, int processed)
            {
                _afterDelete?.Invoke(context, processed);
            }
        }

        private abstract class ListObjectsAsyncTokenBase
        {
            public bool IsSingleBatch { get; set; }
            public object Marker { get; set; }
        }

        /// <summary>
        /// Adapts a plain delegate to the list-token interface; the two flags are fixed at
        /// construction and only reported to the container.
        /// </summary>
        private class ListObjectsAsyncToken : ListObjectsAsyncTokenBase, IListObjectsAsyncToken
        {
            private readonly Action<string, CloudObjectMetadata> _resultHandler;

            public bool IsAddThreadSafe { get; private set; }
            public bool IsAddLongRunning { get; private set; }

            public ListObjectsAsyncToken(Action<string, CloudObjectMetadata> resultHandler, bool threadSafe, bool longRunning)
            {
                if (resultHandler == null)
                {
                    throw new ArgumentNullException(nameof(resultHandler));
                }

                _resultHandler = resultHandler;
                IsAddThreadSafe = threadSafe;
                IsAddLongRunning = longRunning;
            }

            public void Add(string objectName, CloudObjectMetadata objectMetadata)
            {
                _resultHandler(objectName, objectMetadata);
            }
        }

        /// <summary>
        /// Sums sizes and counts for ListContainerPropertiesAsync; it uses plain fields, so it
        /// declares adds as not thread-safe.
        /// </summary>
        private class ListObjectsAsyncTokenSizes : ListObjectsAsyncTokenBase, IListObjectsAsyncTokenSizes
        {
            public long Total { get; set; }
            public int Count { get; set; }
            public bool IsAddThreadSafe { get { return false; } }
            public bool IsAddLongRunning { get { return true; } }

            public void Add(string objectName, CloudObjectMetadata objectMetadata)
            {
                // Size is added as reported, so a negative size also counts toward Total.
                Total += objectMetadata.Size;
                Count++;
            }
        }

        /// <summary>
        /// Internal interface.
        /// </summary>
        public interface IListObjectsAsyncTokenSizes : IListObjectsAsyncToken
        {
            /// <summary>
            /// Gets total size.
            /// </summary>
            long Total { get; }
            /// <summary>
            /// Gets total count.
            /// </summary>
            int Count { get; }
        }

        // METHODS

        /// <summary>
        /// A special meaning value of Size property of CloudObjectMetadata class to say object is found.
        /// </summary>
        public const long ObjectFound = 1;

        /// <summary>
        /// A special meaning value of Size property of CloudObjectMetadata class to say object is not found.
        /// </summary>
        public const long ObjectNotFound = -1;

        /// <summary>
        /// Creates object that implements IDeleteObjectsAsyncToken interface.
        /// Before and after delete handlers are optional.
        /// </summary>
        public static IDeleteObjectsAsyncToken CreateDeleteObjectsAsyncToken(Func<string, object> beforeDelete = null, Action<object, int> afterDelete = null)
        {
            // Both hooks may be null; the token then only counts.
            return new DeleteObjectsAsyncToken(beforeDelete, afterDelete);
        }

        /// <summary>
        /// Deletes objects in the container without removing metadata in chunks.
        /// </summary>
        public static async Task DeleteObjectsAsync(ICloudFileContainerAsync container, IEnumerable<CloudObjectName> objectNames, IDeleteObjectsAsyncToken token, CancellationToken cancellationToken)
        {
            // An empty name sequence returns before any container settings are read and before the
            // cancellation check.
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            if (objectNames.IsEmpty())
            {
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();
            ICloudSettings cloudSettings = container.ProviderSpecificSettings;
            // The batch path hands whole chunks and the caller's token to the container, so
            // counting is left to the container; here chunk failures are swallowed without being
            // counted.
            if (container.IsDeleteObjectsAsyncSupported)
            {
                AsyncParallelOptions<IEnumerable<CloudObjectName>, IDeleteObjectsAsyncToken> parallelOptions = new AsyncParallelOptions<IEnumerable<CloudObjectName>, IDeleteObjectsAsyncToken>
                {
                    CancellationToken = cancellationToken,
                    ExceptionHandler = (chunk, e) => { /* Do nothing */},
                    Token = token
                };
                // Chunks are DeleteObjectsBatchSize long; for example, 2500 names with a batch
                // size of 1000 give chunks of 1000, 1000 and 500.
                await new AsyncParallel().ForEach(objectNames.Chunk(cloudSettings.DeleteObjectsBatchSize), parallelOptions, container.DeleteObjectsAsync);
            }
            else
            {
                // The per-object path counts on the caller's behalf: each object adds 1 to the
                // total before deletion, each failure adds 1 to errors, and AfterDelete receives 1
                // for success or 0 for failure together with the context returned by BeforeDelete.
                AsyncParallelOptions<CloudObjectName, IDeleteObjectAsyncToken> parallelOptions = new AsyncParallelOptions<CloudObjectName, IDeleteObjectAsyncToken>
                {
                    CancellationToken = cancellationToken,
                    MaxDegreeOfParallelism = cloudSettings.MaxParallelChunkDeletions,
                    TasksQueueSize = cloudSettings.DeleteObjectsBatchSize,
                    ExceptionHandler = (chunk, e) => { if (token != null) token.AddErrors(null, 1); },
                    BeforeHandler = (chunk) => { if (token != null) token.AddTotal(null, 1); return token== null ? null :token.BeforeDelete(chunk.Name); },
                    AfterHandler = (context, e) => { if (token != null) token.AfterDelete(context, e == null ? 1 : 0); },
                    Token = (IDeleteObjectAsyncToken)token
                };
                await new AsyncParallel().ForEach(objectNames, parallelOptions, container.DeleteObjectAsync);
            }
            // Checked again after the parallel run, so a cancellation that arrives during deletion
            // is raised even though per-item exceptions are handled inside.
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Deletes specified object form the container with Object Locking if the object exists.
        /// This one calls DeleteObjectAsync(objectName) and doesn't remove metadata!
        /// </summary>
        public static async Task DeleteObjectAsync(this ICloudFileContainerAsync container, CloudObjectName objectName, CancellationToken cancellationToken)
        {
            // The existence check and the delete are two separate calls; the delete runs without a
            // token, so nothing is counted.
            bool exists = await container.ObjectExistsAsync(objectName, false, cancellationToken);
            if (exists)
            {
                await container.DeleteObjectAsync(objectName, null, cancellationToken);
            }
        }

        /// <summary>
        /// Creates object that implements ICloudObjectNamesResultHandler interface.
        /// The object will just return the object name just passes to constructor.
        /// </summary>
        public static IListObjectsAsyncToken CreateListObjectsAsyncToken(Action<CloudObjectName> resultHandler, bool threadSafe, bool longRunning)
        {
            if (resultHandler == null)
            {
                throw new ArgumentNullException(nameof(resultHandler));
            }
            // Builds the name from the listed key and the metadata's version; CloudObjectName
            // drops an empty version ID, so unversioned objects compare equal to plain names.
            return new ListObjectsAsyncToken((o, s) => { resultHandler(new CloudObjectName(o, s.VersionId)); }, threadSafe, longRunning);
        }

        /// <summary>
        /// Creates object that implements ICloudObjectNamesResultHandler interface.
        /// The object will just return the object name just passes to constructor.
        /// </summary>
        public static IListObjectsAsyncToken CreateListObjectsAsyncToken(Action<string, CloudObjectMetadata> resultHandler, bool threadSafe, bool longRunning)
        {
            return new ListObjectsAsyncToken(resultHandler, threadSafe, longRunning);
        }

        /// <summary>
        /// Lists names of objects in the container.
        /// </summary>
        public static async Task<IEnumerable<string>> ListObjectsAsync(ICloudFileContainerAsync container, string prefix, CancellationToken cancellationToken)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            List<string> objects = new List<string>();
            // Uses the default list kind and keeps only names, so version IDs are discarded; the
            // token is declared not thread-safe, matching the unsynchronized List.
            await container.ListObjectsAsync(prefix, cancellationToken, ListObjectsAsyncKind.Default, CreateListObjectsAsyncToken(o => objects.Add(o.Name), false, false));
            return objects;
        }

        /// <summary>
        /// Lists names of objects in the container.
        /// </summary>
        public static async Task<IEnumerable<CloudObjectName>> ListAllObjectsAsync(ICloudFileContainerAsync container, string prefix, CancellationToken cancellationToken, bool singleBatch)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            List<CloudObjectName> objects = new List<CloudObjectName>();
            IListObjectsAsyncToken token = CreateListObjectsAsyncToken(o => objects.Add(o), false, false);
            // Set before listing so the container can read it during the call.
            token.IsSingleBatch = singleBatch;

            // Unlike ListObjectsAsync, versions are requested when present, and each version is
            // returned as its own CloudObjectName.
            await container.ListObjectsAsync(prefix, cancellationToken, ListObjectsAsyncKind.ListVersionsIfPresent, token);
            return objects;
        }

        /// <summary>
        /// Deletes all objects in the folder unconditionally, stops if cancellationToken is canceled.
        /// </summary>
        public static async Task DeleteAllObjectsAsync(string prefix, ICloudFileContainerAsync container, CancellationToken cancellationToken, IDeleteObjectsAsyncToken token, ListObjectsAsyncKind listKind = ListObjectsAsyncKind.ListVersionsIfPresent, Func<CloudObjectName, bool> funcAllowToDelete = null)
        {
            // Counters are reset, so the token afterwards reflects only this run.
            token?.Clear();
            List<CloudObjectName> objects = new List<CloudObjectName>();
            // The handler is declared long-running because it may perform a whole batch deletion
            // before returning.
            await container.ListObjectsAsync(prefix, cancellationToken, listKind, CreateListObjectsAsyncToken(o =>
            {
                // With no filter every listed object is deleted.
                if (funcAllowToDelete?.Invoke(o) ?? true)
                {
                    objects.Add(o);
                }
                // Once the pending list reaches DeleteObjectsBatchSize it is deleted synchronously
                // inside the handler and then cleared, so at most one batch is held in memory; for
                // example, 2500 allowed objects with a batch size of 1000 give two deletions here
                // and one of 500 after listing.
                if (objects.Count >= container.ProviderSpecificSettings.DeleteObjectsBatchSize)
                {
                    if (EventLog.VerboseLoggingEnabled)
                    {
                        objects.ForAll((chunkName) => EventLog.LogDebugVerbose(string.Format("{0}", "DeleteAllObjectsAsync"), string.Format("Deleting chunk \"{0}\"", chunkName)));
                    }
                    // Blocks the listing callback until this batch finishes; the list must be
                    // cleared only after the deletion completes because the same List instance is
                    // passed in.
                    DeleteObjectsAsync(container, objects, token, cancellationToken).GetAwaiter().GetResult();
                    objects.Clear();
                }
            }, false, true));
            // Deletes the remainder that never filled a full batch.
            if (objects.Count > 0)
            {
                if (EventLog.VerboseLoggingEnabled)
                {
                    objects.ForAll((chunkName) => EventLog.LogDebugVerbose(string.Format("{0}", "DeleteAllObjectsAsync"), string.Format("Deleting chunk \"{0}\"", chunkName)));
                }
                await DeleteObjectsAsync(container, objects, token, cancellationToken);
            }
        }

        /// <summary>
        /// Deletes container.
        /// </summary>
        public static async Task DeleteContainerAsync(ICloudFileContainerAsync container, CancellationToken cancellationToken)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            // One token spans both the emptying step and the container deletion.
            IDeleteObjectsAsyncToken token = CreateDeleteObjectsAsyncToken(null, null);
            // Containers that can delete while non-empty skip the listing pass entirely.
            if (!(container.IsDeleteContainerAsyncSupportsNonEmptyContainer))
            {
                // Works well on non-empty folder
                await DeleteAllObjectsAsync(string.Empty, container, cancellationToken, token);
            }

            await container.DeleteContainerAsync(cancellationToken, token);
        }

        /// <summary>
        /// Lists all containers of cloud file provider and gets additional info about containers.
        /// </summary>
        public static async Task ListContainerPropertiesAsync(ICloudFileProviderAsync provider, CancellationToken cancellationToken, Action<CloudContainerProperties> resultHandler)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            // Exceptions from listing containers or opening one are not caught and end the whole
            // enumeration.
            foreach (string containerName in await provider.ListContainersAsync(cancellationToken))
            {
                ICloudFileContainerAsync container = await provider.GetContainerAsync(containerName, cancellationToken);
                // A container that cannot be opened is skipped without a call to the handler.
                if (container != null)
                {
                    try
                    {
                        ListObjectsAsyncTokenSizes token = new ListObjectsAsyncTokenSizes();
                        // Versions are included when present, so Total and Count cover every
                        // version, not just current objects.
                        await container.ListObjectsAsync(string.Empty, cancellationToken, ListObjectsAsyncKind.ListVersionsIfPresent, token);
                        if (resultHandler != null)
                        {
                            resultHandler(new CloudContainerProperties(containerName, token.Total, token.Count));
                        }

                    }
                    catch (Exception)
                    {
                        if (resultHandler != null)
                        {
                            resultHandler(new CloudContainerProperties(containerName, -1, -1));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if container does not include any objects.
        /// </summary>
        public static async Task<bool> IsContainerEmptyAsync(ICloudFileContainerAsync container, CancellationToken cancellationToken)
        {
            return await IsFolderEmptyAsync(string.Empty, container, cancellationToken, ListObjectsAsyncKind.ListVersionsIfPresent);
        }

        /// <summary>
        /// Returns true if folder does not include any objects.
        /// </summary>
        public static async Task<bool> IsFolderEmptyAsync(string prefix, ICloudFileContainerAsync container, CancellationToken cancellationToken, ListObjectsAsyncKind listKind = ListObjectsAsyncKind.ListVersionsIfPresent)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            bool found = false;
            // A private source lets the handler stop the listing at the first hit, while the
            // linked source still honours the caller's token.
            using (CancellationTokenSource ctsList = new CancellationTokenSource())
            using (CancellationTokenSource ctsLinked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, ctsList.Token))
            {
                try
                {
                    IListObjectsAsyncToken token = CreateListObjectsAsyncToken(
                        o => 
                        {
                            // An entry whose name equals the prefix itself is ignored, so a folder
                            // marker object alone leaves the folder empty; with an empty prefix
                            // every entry counts.
                            if (string.IsNullOrEmpty(prefix) || (prefix != o.Name))
                            {
                                found = true;
                                ctsList.Cancel();
                            }
                        }, false, false);
                    // One batch is enough, since only the first match matters.
                    token.IsSingleBatch = true;
                    await container.ListObjectsAsync(prefix, ctsLinked.Token, listKind, token);
                }
                catch (Exception)
                {
                    found = true;
                }
            }
            return !found;
        }

        /// <summary>
        /// Returns true if file exists.
        /// </summary>
        public static bool ObjectExists(long size)
        {
            // Zero-size objects count as existing; ObjectFound (1) exists and ObjectNotFound (-1)
            // does not.
            return size >= 0;
        }

        /// <summary>
        /// Returns true if file exists.
        /// </summary>
        public static bool ObjectExistsStrong(long size)
        {
            // Requires a positive size, so a zero-size object counts as absent here but present
            // for ObjectExists.
            return size > 0;
        }

        /// <summary>
        /// Returns true if file exists.
        /// </summary>
        public static bool ObjectExists(CloudObjectMetadata metadata)
        {
            // metadata must not be null; it is dereferenced directly.
            return ObjectExists(metadata.Size);
        }

        /// <summary>
        /// Returns true if file exists.
        /// </summary>
        public static bool ObjectExistsStrong(CloudObjectMetadata metadata)
        {
            return ObjectExistsStrong(metadata.Size);
        }

        /// <summary>
        /// Returns true if chunk is hash only.
        /// </summary>
        public static bool IsHashOnly(long length)
        {
            // Lengths of 32 or less, including 0 and negative values, return true.
            return length <= 32;
        }

        /// <summary>
        /// Returns true if garbage collect is enabled.
        /// </summary>
        public static bool IsGCEnabled
        {
            get { return _gcEnabled.Value; }
        }
    }
}
