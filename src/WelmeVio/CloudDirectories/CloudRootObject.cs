using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.Chunking;
using WelmeVio.Cloud;
using WelmeVio.Functional;
using WelmeVio.Logging;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// A transport object for representing cloud root object parameters.
    /// </summary>
    public class CloudRootObjectArgs
    {
        /// <summary>The container.</summary>
        private readonly ICloudFileContainerAsync _container;
        /// <summary>The cancellation token.</summary>
        private readonly CancellationToken _cancellationToken;
        /// <summary>The cloud immutability settings.</summary>
        private readonly ICanGetCloudImmutabilitySettings _immutabilitySettings;

        /// <summary>Initializes a new instance of the <see cref="CloudRootObjectArgs"/> class.</summary>
        /// <param name="container">The container.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="immutabilitySettings">The immutability settings.</param>
        public CloudRootObjectArgs(ICloudFileContainerAsync container, CancellationToken cancellationToken, ICanGetCloudImmutabilitySettings immutabilitySettings)
        {
            _container = container;
            _cancellationToken = cancellationToken;
            _immutabilitySettings = immutabilitySettings;
        }

        /// <summary>Gets the container.</summary>
        /// <value>The container.</value>
        public ICloudFileContainerAsync Container { get { return _container; } }
        /// <summary>Gets the cancellation token.</summary>
        /// <value>The cancellation token.</value>
        public CancellationToken CancellationToken { get { return _cancellationToken; } }
        /// <summary>Gets a value indicating whether immutability is enabled.</summary>
        /// <value><c>true</c> if immutability is enabled; otherwise, <c>false</c>.</value>
        public bool ImmutabilityEnabled { get { return _immutabilitySettings.IsImmutabilityEnabled(); } }
        /// <summary>Gets the cloud immutability settings.</summary>
        /// <value>The cloud immutability settings.</value>
        public ICanGetCloudImmutabilitySettings ImmutabilitySettings { get { return _immutabilitySettings; } }
    }

    /// <summary>
    /// A set of methods helper for manipulating the cloud root object and crypt object.
    /// CRYPT : Contains the encryption information (serialized and encrypted by encryption key)
    /// ROOT  : Contains the folders information.
    /// </summary>
    public static class CloudRootObject
    {
        /// <summary>The crypt object name.</summary>
        private static readonly string CryptObjectName = "CRYPT";
        /// <summary>The root object name.</summary>
        public static readonly string RootObjectName = "ROOT";
        /// <summary>
        /// The crypt object name for logging purpose.
        /// Should just use CryptObjectName. For backward compatibility plz use this one.
        /// </summary>
        public static readonly string CryptObjectNameForLog = CryptObjectName;

        /// <summary>Check if the cloud storage is initialized.</summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The Task of bool for indicating if the cloud storage is initialized.</returns>
        public static async Task<bool> IsInitialized(
            CloudRootObjectArgs args)
        {
            // A store counts as initialized when a CRYPT object, or in immutable mode any object
            // listed under that name, exists.
            return await HasRootObjectName(args, CryptObjectName);
        }
        /// <summary>
        /// Check if the cloud contains the root object or has the old root directory chunk.
        /// In immutable mode, the root object could go to ROOT_VERNUM object.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The Task of bool for indicating if the root object or old root directory chunk exists.</returns>
        public static async Task<bool> HasRootObject(
            CloudRootObjectArgs args)
        {
            return await HasRootObjectName(args, RootObjectName);
        }
        /// <summary>
        /// Check if the cloud contains the root object in the new format.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The Task of bool for indicating if the root object exists in the new format.</returns>
        public static async Task<bool> IsRootNewFormat(
            CloudRootObjectArgs args)
        {
            var rootId = await GetCloudRootIdObject(args);
            // Null means no ROOT exists. Item2 tells whether it holds the full chunk id.
            return rootId != null && rootId.Item2;
        }
        /// <summary>
        /// Load the encryption information from the cloud.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The Task of an encryption information.</returns>
        /// <exception cref="CloudRootFileProtectionException">Thrown when failed to retrieve CRYPT.</exception>
        public static async Task<EncryptedKeyInfo> LoadCryptObject(
            CloudRootObjectArgs args)
        {
            if (await IsInitialized(args))
            {
                var cryptObject =
                    await GetCloudRootValidObject(
                        args,
                        CryptObjectName,
                        CloudRootObject.EncryptedKeyInfoFromStream);
                // CRYPT exists but no copy could be read and parsed. This throws, unlike the
                // uninitialized case, which returns null.
                if (cryptObject == null)
                    throw new CloudRootFileProtectionException(CryptObjectName);
                return cryptObject;
            }
            return null;
        }

        /// <summary>Load the crypt object from cloud to a memory stream.</summary>
        /// <param name="args">The arguments.</param>
        /// <param name="ms">The memory stream to store the loaded object.</param>
        /// <returns>The Task of loading.</returns>
        /// <exception cref="InvalidOperationException">Thrown for unexpected value.</exception>
        public static async Task LoadCryptStream(
            CloudRootObjectArgs args,
            MemoryStream ms)
        {
            var eki = await LoadCryptObject(args);
            // LoadCryptObject returns null only when the store is not initialized, which callers
            // of this method must not allow.
            if (eki == null)
                throw new InvalidOperationException("UNEXPECTED");
            ms.Position = 0;
            WriteEncryptedKeyToStream(eki, ms);
        }
        /// <summary>Save the encryption information to the cloud.</summary>
        /// <param name="args">The arguments.</param>
        /// <param name="eki">The encryption information.</param>
        /// <returns>The Task of saving the encryption information.</returns>
        public static async Task SyncCryptObject(
            CloudRootObjectArgs args,
            EncryptedKeyInfo eki)
        {
            var saveKey = true;
            if (await args.Container.ObjectExistsAsync(CryptObjectName, false, args.CancellationToken))
            {
                using (var ms = new MemoryStream())
                {
                    await args.Container.GetObjectAsync(CryptObjectName, ms, args.CancellationToken);
                    using (var msNewKey = new MemoryStream())
                    {
                        WriteEncryptedKeyToStream(eki, msNewKey);
                        // An identical CRYPT is not rewritten. Under object lock, each upload
                        // would leave another version and ID record.
                        if (ms.ToArray().SequenceEqual(msNewKey.ToArray()))
                            saveKey = false;
                    }
                }
            }
            if (saveKey)
                await SaveEncryptedKey(args, eki);
        }
        /// <summary>Saves the encrypted key to the cloud.</summary>
        /// <param name="args">The arguments.</param>
        /// <param name="eki">The encrypted key information.</param>
        /// <returns>The Task of saving encrypted key.</returns>
        public static async Task SaveEncryptedKey(
            CloudRootObjectArgs args,
            EncryptedKeyInfo eki)
        {
            await SaveEncryptedKey(args, CryptObjectName, eki);
        }
        /// <summary>Saves the encrypted key backup.</summary>
        /// <param name="args">The arguments.</param>
        /// <param name="eki">The encrypted key information.</param>
        /// <returns>The Task of saving encrypted key.</returns>
        public static async Task SaveEncryptedKeyBackup(
            CloudRootObjectArgs args,
            EncryptedKeyInfo eki)
        {
            // Colons from the date text are replaced with dots so the object name holds none. Each
            // backup gets its own timestamped name and never overwrites CRYPT.
            var newObjectName = string.Format("BACKUP-{0} @ {1}", CryptObjectName, DateTimeEx.UtcNow.ToString("F").Replace(":", "."));
            await SaveEncryptedKey(args, newObjectName, eki);
        }

        /// <summary>
        /// Sync the local root id with the one that is stored on the cloud (with the root object).
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="extendLock">
        /// if set to <c>true</c>, it tries to extend the locking duration instead of updating the root object.
        /// </param>
        /// <param name="_rootIdLocal">The local root id.</param>
        /// <returns>The Task of syncing the root id.</returns>
        internal static async Task SyncRootIdWithCloud(
            CloudRootObjectArgs args,
            bool extendLock,
            Tuple<ChunkIdentifier, bool> _rootIdLocal)
        {
            // A missing local id is stored as the default chunk id. With immutability on, the
            // format flag is forced to true, so immutable stores always hold the full chunk id.
            if (_rootIdLocal == null)
                _rootIdLocal = Tuple.Create(ChunkIdentifier.Default, args.ImmutabilityEnabled);
            else if (args.ImmutabilityEnabled && !_rootIdLocal.Item2)
                _rootIdLocal = Tuple.Create(_rootIdLocal.Item1, true);

            var rootIdOnCloud = await GetCloudRootIdObject(args);
            // The ROOT record is rewritten when the cloud has none, when its chunk id or format
            // flag differs from the local one, or when no object carries the plain ROOT name. The
            // last check is needed because in immutable mode the read can succeed from a suffixed
            // copy while the plain object is missing.
            if (rootIdOnCloud == null || rootIdOnCloud.Item1 != _rootIdLocal.Item1 || rootIdOnCloud.Item2 != _rootIdLocal.Item2 
                || !await args.Container.ObjectExistsAsync(RootObjectName, false, args.CancellationToken))
            {
                await SaveCloudRootIdObject(args, _rootIdLocal);
            }
            else if (extendLock && args.ImmutabilityEnabled)
            {
                await ExtendLockAsync(args, RootObjectName);
                // The ID companion is extended with the main object so both stay under lock for
                // the same period.
                await ExtendLockAsync(args, GetIdName(RootObjectName));
            }
        }

        /// <summary>
        /// Checks the retain until date of the lock configuration for the given top object
        /// by comparing it with the given lock release date.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="args">The arguments.</param>
        /// <param name="retainUntilDate">The retain until date.</param>
        /// <returns>The Task of checking the retain until date.</returns>
        private static async Task<string> CheckRetainUntilDateForTopObject(
            string objectName,
            CloudRootObjectArgs args,
            DateTime retainUntilDate)
        {
            var lockDateForObject =
                (await args.Container.GetLockConfigurationAsync(
                    objectName,
                    args.CancellationToken)).GetLockRetainUntilDate();//might throw
            // The first object locked for less time than required is returned by name. CRYPT is
            // checked before ROOT, and each object before its ID record.
            if (lockDateForObject < retainUntilDate)
                return objectName;

            objectName = GetIdName(objectName);
            if (await args.Container.ObjectExistsAsync(objectName,
                false,
                args.CancellationToken))
            {
                var lockDateForObjectTmp =
                    (await args.Container.GetLockConfigurationAsync(
                        objectName,
                        args.CancellationToken)).GetLockRetainUntilDate();//might throw

                if (lockDateForObjectTmp < retainUntilDate)
                    return objectName;
            }
            // A missing ID record is not a mismatch. Only existing objects are compared.
            return string.Empty;
        }
        /// <summary>
        /// Checks the retain until date of the lock configuration for the top objects
        /// by comparing it with the given lock release date.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="retainUntilDate">The retain until date.</param>
        /// <returns>The Task of checking the retain until date.</returns>
        internal static async Task<string> CheckRetainUntilDateForTopObjects(
            CloudRootObjectArgs args,
            DateTime retainUntilDate)
        {
            // A non-default retain date without immutability is an invalid request. An empty
            // return means every checked object is locked at least until the given date.
            if (retainUntilDate != default(DateTime) && !args.ImmutabilityEnabled)
                return "Invalid State";

            var notMatchedRootObjectName = await CheckRetainUntilDateForTopObject(CryptObjectName, args, retainUntilDate);
            if (!string.IsNullOrEmpty(notMatchedRootObjectName))
                return notMatchedRootObjectName;
            notMatchedRootObjectName = await CheckRetainUntilDateForTopObject(RootObjectName, args, retainUntilDate);
            if (!string.IsNullOrEmpty(notMatchedRootObjectName))
                return notMatchedRootObjectName;
            return string.Empty;
        }

        /// <summary>
        /// Extends the lock for crypt object.
        /// </summary>
        /// <param name="args">The arguments.</param>
        internal static async Task ExtendLockForCryptObject(CloudRootObjectArgs args)
        {
            if (args.ImmutabilityEnabled)
            {
                await ExtendLockAsync(args, CryptObjectName);
                // The CRYPT ID companion is extended alongside CRYPT for the same reason.
                await ExtendLockAsync(args, GetIdName(CryptObjectName));
            }
        }

        /// <summary>
        /// Extends the lock for the object.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="objectName">Name of the object.</param>
        /// <returns>The Task of extending the lock.</returns>
        private static async Task ExtendLockAsync(
            CloudRootObjectArgs args,
            CloudObjectName objectName)
        {
            if (args.Container.IsObjectLockEnabled)
            {
                // Only existing objects are extended, so a missing ID record is skipped rather
                // than failing.
                if (await args.Container.ObjectExistsAsync(objectName, false, args.CancellationToken))
                    await args.Container.ExtendLockAsync(objectName, default(DateTime), args.CancellationToken);
            }
        }
        /// <summary>
        /// Gets the id name for the object.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        /// <returns>The name of id for the object.</returns>
        private static string GetIdName(string objectName)
        {
            return string.Format("ID-{0}", objectName);
        }
        /// <summary>
        /// Determines whether the cloud storage has the root object with the given object name.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="objectName">Name of the root object.</param>
        /// <returns>The Task of bool for indicating if the root object exists.</returns>
        private static async Task<bool> HasRootObjectName(
            CloudRootObjectArgs args,
            string objectName)
        {
            if (await args.Container.ObjectExistsAsync(objectName, false, args.CancellationToken))
                return true;
            if (!args.ImmutabilityEnabled)
                return false;
            // In immutable mode, copies may be stored under names with a suffix, so a listing by
            // name prefix also counts.
            return (await CloudHelper.ListAllObjectsAsync(args.Container, objectName, args.CancellationToken, true)).Any();
        }
        /// <summary>Saves the encrypted key to the cloud.</summary>
        /// <param name="args">The arguments.</param>
        /// <param name="keyObjectName">Name of the key object.</param>
        /// <param name="eki">The encrypted key information.</param>
        /// <returns>The Task of saving encrypted key.</returns>
        private static async Task SaveEncryptedKey(
            CloudRootObjectArgs args,
            string keyObjectName,
            EncryptedKeyInfo eki)
        {
            using (var ms = new MemoryStream())
            {
                WriteEncryptedKeyToStream(eki, ms);
                var meta = await args.Container.CreateObjectAsync(
                    keyObjectName,
                    new CreateObjectAsyncArgs(ms, true),
                    args.CancellationToken);
                // The ID record is written after the main object because it needs the size, hash
                // and version id returned by that upload.
                await SaveIdObject(args, keyObjectName, meta, ms);
            }
        }
        /// <summary>
        /// Writes the encryption information to the given memory stream.
        /// </summary>
        /// <param name="eki">The encryption information.</param>
        /// <param name="ms">The memory streamt.</param>
        private static void WriteEncryptedKeyToStream(EncryptedKeyInfo eki, MemoryStream ms)
        {
            using (var bw = new BinaryWriter(ms, new UTF8Encoding(), true))
                eki.WriteToBinary(bw);
            // The position is reset so the caller uploads or compares from the first byte.
            ms.Flush();
            ms.Position = 0;
        }
        /// <summary>
        /// Gets the id object for the root object.
        /// The value is a tuple of (chunk id of the cloud root, whether it is stored in the new format).
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The Task of chunk id for the cloud root.</returns>
        internal static async Task<Tuple<ChunkIdentifier, bool>> GetCloudRootIdObject(
            CloudRootObjectArgs args)
        {
            if (await HasRootObject(args))
            {
                var rootDirectoryDesc = await GetCloudRootValidObject(args, RootObjectName, ChunkIdentifierFromStream);
                // ROOT exists but no copy passed parsing and verification, which is treated as
                // protected-file damage.
                if (rootDirectoryDesc == null)
                    throw new CloudRootFileProtectionException(RootObjectName);
                return rootDirectoryDesc;
            }
            return null;
        }
        /// <summary>
        /// Saves the root id to the cloud. The full chunk id is written in the new format,
        /// otherwise only the hash of the chunk id of the cloud root.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="rootId">The root id.</param>
        /// <returns>The Task of saving root id.</returns>
        private static async Task SaveCloudRootIdObject(
            CloudRootObjectArgs args,
            Tuple<ChunkIdentifier, bool> rootId)
        {
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms, new UTF8Encoding(), true))
                {
                    // The new format writes the whole chunk id. The old format writes only its
                    // hash, and readers tell the two apart by length.
                    if (rootId.Item2)
                        rootId.Item1.WriteToBinary(bw, true);
                    else
                        rootId.Item1.Hash.WriteToBinary(bw);
                }
                ms.Flush();
                ms.Position = 0;
                // ROOT is always written under its plain name. Suffixed copies are only found when
                // reading.
                var objectNameToSave = RootObjectName;
                var meta = await args.Container.CreateObjectAsync(objectNameToSave,
                    new CreateObjectAsyncArgs(ms, true),
                    args.CancellationToken);
                await SaveIdObject(args, RootObjectName, meta, ms);
            }
        }
        /// <summary>Saves the identifier object.</summary>
        /// <param name="args">The arguments.</param>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="meta">The meta.</param>
        /// <param name="objectStream">The object stream.</param>
        /// <returns>The Task of saving the identifier object.</returns>
        private static async Task SaveIdObject(
            CloudRootObjectArgs args,
            string objectName,
            CloudObjectMetadata meta,
            MemoryStream objectStream)
        {
            // Without immutability, any ID companion is deleted. This stops a stale size and hash
            // from being checked against a newer object if immutability is turned on later.
            if (!args.ImmutabilityEnabled)
            {
                await args.Container.DeleteObjectAsync(GetIdName(objectName), args.CancellationToken);
                return;
            }

            // If the container gives no MD5 in the metadata, it is computed from the uploaded
            // bytes so the ID record always holds a hash.
            var hashMD5 = meta.HashMD5;
            if (hashMD5.IsDefault())
                hashMD5 = HashMD5.Compute(objectStream);
            var idObject = new CloudIdObjectFields(meta.Size.Get(), hashMD5, meta.VersionId);

            using (var ms = new MemoryStream())
            {
                idObject.WriteToStream(ms);
                await args.Container.CreateObjectAsync(
                    GetIdName(objectName),
                    new CreateObjectAsyncArgs(ms, true),
                    args.CancellationToken);
            }
        }
        /// <summary>
        /// Gets the first valid object that could be parsed properly as a root object.
        /// </summary>
        /// <typeparam name="T">The type of the parsed object.</typeparam>
        /// <param name="args">The arguments.</param>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="funcParse">The func parse.</param>
        /// <returns>The Task of an valid object that could be parsed properly as a root object.</returns>
        private static async Task<T> GetCloudRootValidObject<T>(
            CloudRootObjectArgs args,
            string objectName,
            Func<MemoryStream, CloudObjectName, T> funcParse)
        {
            CloudIdObjectFields idObject = null;
            if (args.ImmutabilityEnabled)
                idObject = await GetFirstValidObjectOrNull(args, GetIdName(objectName), CloudIdObjectFields.FromStream);
            // No ID record, or immutability off, means the object is read unverified, as in stores
            // protected the older way.
            if (idObject == null)
            {
                //Tries without extended version, as ROOT could be protected with legacy way.
                return await GetFirstValidObjectOrNull(args, objectName, funcParse);
            }
            // When the ID record names a version, only that exact version is read. If it cannot be
            // read or parsed, the result is null, with no fallback to listing other copies.
            if (!string.IsNullOrEmpty(idObject.VersionId))
            {
                //Tries with a valid version id first. At this point, the root object is found on the cloud
                return await GetObjectOrDefault(args, new CloudObjectName(objectName, idObject.VersionId), funcParse);
            }

            //Tries to get the most recent version.
            return await GetFirstValidObjectOrNull(
                args,
                objectName,
                (ms, o) =>
                {
                    // The size and MD5 from the ID record must match the downloaded bytes. The
                    // exception is caught and logged by GetObjectOrDefault, which returns the
                    // default value, so the next listed candidate is tried.
                    var storageSize = idObject.StorageSize;
                    if (ms.Length != storageSize)
                        throw new InvalidOperationException(string.Format("The object({0}) has invalid size ({1} != {2})", o, ms.Length, storageSize));
                    var hashMD5 = idObject.HashMD5;
                    var hashMD5Cal = HashMD5.Compute(ms);
                    if (hashMD5Cal != hashMD5)
                        throw new InvalidOperationException(string.Format("The object({0}) has invalid hash ({1} != {2})", o, hashMD5Cal, hashMD5));
                    return funcParse(ms, o);
                });
        }
        /// <summary>
        /// Gets the first valid object from the list that could be parsed properly as a root object.
        /// </summary>
        /// <typeparam name="T">The type of the parsed object.</typeparam>
        /// <param name="args">The arguments.</param>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="funcParse">The func parse.</param>
        /// <returns>The Task of an valid object that could be parsed properly as a root object.</returns>
        private static async Task<T> GetFirstValidObjectOrNull<T>(
            CloudRootObjectArgs args,
            string objectName,
            Func<MemoryStream, CloudObjectName, T> funcParse)
        {
            var root = await GetObjectOrDefault(args, objectName, funcParse);
            if (root != null)
                return root;
            if (!args.ImmutabilityEnabled)
                return default(T);

            //We came here probably because object lock is enabled for the container.
            //Searching others with a random suffix.
            try
            {
                // Listing or reading failures here are logged and treated as not found, so the
                // caller sees null.
                var allFilesForRoot = await CloudHelper.ListAllObjectsAsync(args.Container, objectName, args.CancellationToken, true);
                foreach (var fileForRoot in allFilesForRoot)
                {
                    root = await GetObjectOrDefault(args, fileForRoot, funcParse);
                    if (root != null)
                        return root;
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogError(e);
            }

            return default(T);
        }
        /// <summary>
        /// Gets the cloud object or returns null value for the object that could not be parsed properly as a root object.
        /// </summary>
        /// <typeparam name="T">The type of the parsed object.</typeparam>
        /// <param name="args">The arguments.</param>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="funcParse">The func parse.</param>
        /// <returns>The Task of an valid object that could be parsed properly as a root object.</returns>
        private static async Task<T> GetObjectOrDefault<T>(
            CloudRootObjectArgs args,
            CloudObjectName objectName, 
            Func<MemoryStream, CloudObjectName, T> funcParse)
        {
            if (await args.Container.ObjectExistsAsync(objectName, false, args.CancellationToken))
            {
                using (var ms = new MemoryStream())
                {
                    await args.Container.GetObjectAsync(objectName, ms, args.CancellationToken);
                    // The stream is rewound after the download so the parser reads from the start.
                    ms.Flush();
                    ms.Position = 0;
                    try
                    {
                        return funcParse(ms, objectName);
                    }
                    catch (Exception e)
                    {
                        // Parse failures are logged and turned into the default value, so callers
                        // can try another copy.
                        LoggingHelper.LogError(e, string.Format("The object {0} is invalid.", objectName));
                    }
                }
            }
            return default(T);
        }

        private static EncryptedKeyInfo EncryptedKeyInfoFromStream(MemoryStream ms, CloudObjectName objectName)
        {
            return CloudRootObjectFromStream(ms, objectName, (br) => EncryptedKeyInfo.ReadFromBinary(br));
        }
        private static Tuple<ChunkIdentifier, bool> ChunkIdentifierFromStream(MemoryStream ms, CloudObjectName objectName)
        {
            return CloudRootObjectFromStream(ms, objectName, (br) =>
            {
                // The format is decided by the object length alone. A hash-only length gives a
                // chunk id built from the hash, with the new-format flag false.
                var isHashOnly = CloudHelper.IsHashOnly(ms.Length);
                return Tuple.Create(
                    isHashOnly ? new ChunkIdentifier(ChunkHash.ReadFromBinary(br)) : 
                        ChunkIdentifier.ReadFromBinary(br, true),
                    !isHashOnly);
            });
        }
        private static T CloudRootObjectFromStream<T>(
            MemoryStream ms,
            CloudObjectName objectName,
            Func<BinaryReader, T> funcParse)
        {
            // Parsing always starts at the first byte, whatever position the stream was left at.
            ms.Position = 0;
            T result;
            try
            {
                using (var br = new BinaryReader(ms, new UTF8Encoding(), true))
                    result = funcParse(br);
            }
            catch (Exception e)
            {
                // Any reader error is wrapped with the object name, length and position reached,
                // to make it easier to diagnose.
                throw new CloudRootObjectInvalidException(objectName, ms.Length, ms.Position, e);
            }
            // Unread trailing bytes count as corruption. A stream the parser did not fully consume
            // is rejected, not partly trusted.
            if (ms.Position != ms.Length)
                throw new CloudRootObjectInvalidException(objectName, ms.Length, ms.Position, null);
            return result;
        }
    }
}
