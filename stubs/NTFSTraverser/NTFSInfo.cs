// Stand-in for the native NTFS master file table reader (the NTFSTraverser library, which no
// registry serves and which reads NTFS volumes through Windows): NTFSInfo opens a volume's MFT to
// look up a file's update sequence number. Here no volume can be opened that way, so every
// NTFSInfo is invalid (or, when asked to, throws NTFSException) and callers fall back to having
// no update id.
using System;

namespace NTFSTraverser
{
    public class NTFSException : Exception
    {
        public NTFSException(string message) : base(message)
        {
        }
    }

    public class NTFSInfo : IDisposable
    {
        private readonly string volume;
        private bool disposed;

        public NTFSInfo(string volume, bool throwOnError)
        {
            this.volume = volume;
            if (throwOnError)
                throw new NTFSException(string.Format("The master file table of {0} can't be read on this machine.", volume));
        }

        /// <summary>
        /// Whether the volume's MFT was opened; never here.
        /// </summary>
        public bool IsValid { get { return false; } }

        public ulong GetUpdateId(ulong fileId)
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(NTFSInfo));
            throw new NTFSException(string.Format("The master file table of {0} is not open.", volume));
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
