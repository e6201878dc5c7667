using System;
using System.Runtime.Serialization;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// Too many files were skipped during backup that exceeded the threshold.
    /// </summary>
    [Serializable]
    public class TooManySkippedFilesException : Exception
    {
        /// <summary>
        /// The message names the limit, not how many files were actually skipped.
        /// </summary>
        public TooManySkippedFilesException(int maxSkippedFiles)
            : base(string.Format("Too many files were skipped. A maximum of {0} skipped files are allowed for this backup", maxSkippedFiles))
        {
        }
        /// <summary>
        /// Needed for the exception to cross serialization boundaries, matching the Serializable
        /// attribute.
        /// </summary>
        public TooManySkippedFilesException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
