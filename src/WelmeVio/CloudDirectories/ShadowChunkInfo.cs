using WelmeVio.Chunking;

namespace WelmeVio.CloudDirectories {
    /// <summary>
    /// Structure of the object associated with chunks that are in the backup shadow
    /// and part of the pending generation under construction/
    /// No individual operations require locking by itself, but some operations must be performed atomically together.
    /// </summary>
    internal class ShadowChunkInfo {
        /// <summary>
        /// Constructs new shadow chunk info object.
        /// </summary>
        public ShadowChunkInfo(ChunkHashAndInfo chunkHashAndInfo, long shadowOffset) {
            // Starts outside the shadow; both times stay MinValue until Shadowed is first set.
            ChunkHashAndInfo = chunkHashAndInfo;
            ShadowOffset = shadowOffset;
            _shadowed = false;
            ShadowEntryTime = System.DateTime.MinValue;
            ShadowLeaveTime = System.DateTime.MinValue;
        }

        public ChunkHashAndInfo ChunkHashAndInfo { get; set; }
        public long ShadowOffset { get; set; }

        /// <summary>
        /// Return true if the chunk is backup up.
        /// </summary>
        public bool Shadowed {
            get {
                lock (_shadowedLock) {
                    return _shadowed;
                }
            }
            // Only the flag is locked; the time stamps are written after the lock is released, so
            // a reader may see the new flag with the old time.
            set {
                lock (_shadowedLock) {
                    _shadowed = value;
                }
                // Entering sets only ShadowEntryTime and leaving only ShadowLeaveTime, so each
                // keeps the last time of its own kind.
                if (value) {
                    ShadowEntryTime = DateTimeEx.Now;
                }
                else {
                    ShadowLeaveTime = DateTimeEx.Now;
                }
            }
        }

        public System.DateTime ShadowEntryTime { get; set; }
        public System.DateTime ShadowLeaveTime { get; set; }
        /// <summary>
        /// Not maintained by this class; callers set these counts together with Shadowed when that
        /// must be atomic.
        /// </summary>
        public int NumberOfChunksInShadowOnEntry { get; set; }
        public int NumberOfChunksInShadowOnLeave { get; set; }

        private bool _shadowed;
        private readonly object _shadowedLock = new object();
    }
}
