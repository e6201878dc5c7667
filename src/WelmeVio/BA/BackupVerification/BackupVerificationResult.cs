using System.Collections.Generic;
using System.Linq;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.IntegrityData;
using WelmeVio.Encryption;

namespace WelmeVio.BA.BackupVerification
{
    /// <summary>
    /// What one verifier run found: the items tested, the bytes read and each failed item (by its
    /// full path) with its condition. Verifiers may report from several threads.
    /// </summary>
    public class BackupVerificationResult
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, VerificationFailureInfo> _failedItems = new Dictionary<string, VerificationFailureInfo>();
        private int _totalItemsCount;
        private int _uncountedFailedItemsCount;
        private long _bytesProcessed;

        public int TotalItemsCount { get { lock (_lock) { return _totalItemsCount; } } }

        public int FailedItemsCount { get { lock (_lock) { return _failedItems.Count; } } }

        /// <summary>
        /// Failed items that are not among the tested items (added with counted false), such as the
        /// missing parent directory of a missing file.
        /// </summary>
        public int UncountedFailedItemsCount { get { lock (_lock) { return _uncountedFailedItemsCount; } } }

        public long BytesProcessed { get { lock (_lock) { return _bytesProcessed; } } }

        /// <summary>
        /// Set when the backup could only be read, with no integrity data to compare against.
        /// </summary>
        public bool TestedByReadingOnly { get; set; }

        /// <summary>
        /// Set when the verification stopped because the storage failed.
        /// </summary>
        public bool StorageFailureAborted { get; set; }

        public IEnumerable<KeyValuePair<string, VerificationFailureInfo>> FailedItems
        {
            get { lock (_lock) { return _failedItems.ToList(); } }
        }

        public void IncrementTotalItemsCount()
        {
            AddTotalItemsCount(1);
        }

        public void AddTotalItemsCount(int count)
        {
            lock (_lock) { _totalItemsCount += count; }
        }

        public void AddBytesProcessed(long bytes)
        {
            lock (_lock) { _bytesProcessed += bytes; }
        }

        /// <summary>
        /// Records a failure of the item fileName in mainPath (fileName empty: mainPath itself). An
        /// item failing again only counts one more error.
        /// </summary>
        public void AddFailedItem(string mainPath, string fileName, BackupConditionEnum errorCode, bool counted = true)
        {
            AddFailure(GetItemPath(mainPath, fileName), errorCode, null, Hash.Empty, counted);
        }

        /// <summary>
        /// Records a file in mainPath whose backed-up data does not match its integrity data.
        /// </summary>
        public void AddFailedItem(string mainPath, FileIntegrityInfo fileIntegrityInfo, Hash actualHash, BackupConditionEnum errorCode)
        {
            AddFailure(GetItemPath(mainPath, fileIntegrityInfo.FileName), errorCode, fileIntegrityInfo, actualHash ?? Hash.Empty, true);
        }

        public int GetFailedItemsCountForErrorCode(BackupConditionEnum errorCode)
        {
            lock (_lock) { return _failedItems.Values.Count(info => info.ErrorCode == errorCode); }
        }

        private static string GetItemPath(string mainPath, string fileName)
        {
            return string.IsNullOrEmpty(fileName) ? mainPath : System.IO.Path.Combine(mainPath ?? string.Empty, fileName);
        }

        private void AddFailure(string path, BackupConditionEnum errorCode, FileIntegrityInfo fileIntegrityInfo, Hash actualHash, bool counted)
        {
            lock (_lock)
            {
                VerificationFailureInfo info;
                if (_failedItems.TryGetValue(path, out info))
                {
                    info.ErrorCount++;
                    return;
                }
                _failedItems.Add(path, new VerificationFailureInfo(errorCode, fileIntegrityInfo, actualHash));
                // A counted item is one of the items tested: the verifiers count only the items that pass.
                if (counted)
                {
                    _totalItemsCount++;
                }
                else
                {
                    _uncountedFailedItemsCount++;
                }
            }
        }
    }

    /// <summary>
    /// One failed item: its condition, how often it failed and, for a hash mismatch, the stored
    /// integrity data and the hash read from the backup.
    /// </summary>
    public class VerificationFailureInfo
    {
        public VerificationFailureInfo(BackupConditionEnum errorCode, FileIntegrityInfo fileIntegrityInfo, Hash actualHash)
        {
            ErrorCode = errorCode;
            ErrorCount = 1;
            FileIntegrityInfo = fileIntegrityInfo ?? new FileIntegrityInfo(string.Empty, Hash.Empty);
            ActualHash = actualHash;
        }

        public BackupConditionEnum ErrorCode { get; private set; }

        public int ErrorCount { get; internal set; }

        public FileIntegrityInfo FileIntegrityInfo { get; private set; }

        public Hash ActualHash { get; private set; }
    }
}
