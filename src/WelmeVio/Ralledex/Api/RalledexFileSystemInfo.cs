/*
 * Snapshot of one file system's settings, sizes, states, revisions and current operation progress.
 * Setters are internal, so code outside this assembly can only read it. A default instance has a
 * null FsId and zero values everywhere else.
 */
using System;

namespace WelmeVio.Ralledex.Api
{
    public struct RalledexFileSystemInfo
    {
        /// <summary>
        /// This is a reference inside a struct, so copying the struct shares the same IFsId object,
        /// and changing its Id shows in every copy.
        /// </summary>
        public IFsId FsId { get; internal set; }
        public FileSystemType Type { get; internal set; }
        public DeduplicationMode DeduplicationMode { get; internal set; }
        public uint StaticBlockSize { get; internal set; }
        public FingerprintingMode FingerpringMode { get; internal set; }
        public Compression Compression { get; internal set; }
        public Encryption Encryption { get; internal set; }
        public uint MinSegmentsPerClusterFile { get; internal set; }
        public uint MaxSegmentsPerClusterFile { get; internal set; }
        public uint SegmentsPerClusterThreshold { get; internal set; }
        public uint ChunksPerClusterThreshold { get; internal set; }
        public ulong LogicalQuota { get; internal set; }
        public ulong LogicalSize { get; internal set; }
        public ulong PhysicalSize { get; internal set; }
        public string Password { get; internal set; }
        public HealthState HealthState { get; internal set; }
        public MountState MountState { get; internal set; }
        public SyncState SyncState { get; internal set; }
        public int SynchronisationProgress { get; internal set; }
        public LowMemoryMode LowMemoryMode { get; internal set; }
        public uint MaxIndexSize { get; internal set; }
        /// <summary>
        /// Revision ids here are int, while IFsAttributes.RevisionId and Mount's mountRevision are
        /// uint, so passing one to Mount needs a conversion.
        /// </summary>
        public int LatestRevisionId { get; internal set; }
        public int OldestRevisionId { get; internal set; }
        public int ActiveRevisionId { get; internal set; }
        public AccessMode AcecssMode { get; internal set; }
	
        /// <summary>
        /// This is a nested struct, so reading the property returns a copy whose fields can only be
        /// set inside the assembly.
        /// </summary>
        public OperationProgressInfo OperationProgressInfo { get; internal set; }

	
    
         	
    }
}
