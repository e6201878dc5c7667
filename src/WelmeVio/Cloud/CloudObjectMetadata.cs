using WelmeVio.Chunking;
using System;

namespace WelmeVio.Cloud
{
    /// <summary>
    /// Contains cloud object metadata.
    /// </summary>
    public class CloudObjectMetadata
    {
        /// <summary>
        /// Creates and initializes CloudObjectMetadata class instance.
        /// </summary>
        public CloudObjectMetadata(long size)
            : this(size, HashMD5.Default, null, new DateTime(), true)
        {
        }

        /// <summary>
        /// Creates and initializes CloudObjectMetadata class instance.
        /// </summary>
        public CloudObjectMetadata(long size, HashMD5 hashMD5, string versionId, DateTime retainUntilDate, bool? isNotOrphan)
        {
            Size = size;
            // An empty version id is stored as null, so later null checks also cover empty
            // strings.
            VersionId = null;
            if (!string.IsNullOrEmpty(versionId))
            {
                VersionId = versionId;
            }
            HashMD5 = hashMD5;
            // Objects without a version are always marked as not orphan, whatever value was passed
            // in.
            IsNotOrphan = VersionId == null ? true : isNotOrphan;
            RetainUntilDate = retainUntilDate;
        }

        /// <summary>
        /// Size in bytes.
        /// </summary>
        public long Size { get; }

        /// <summary>
        /// Hash MD5.
        /// </summary>
        public HashMD5 HashMD5 { get; }

        /// <summary>
        /// Gets unique object version.
        /// </summary>
        public string VersionId { get; }

        /// <summary>
        /// True indicates this object version is not an orphan.
        /// </summary>
        public bool? IsNotOrphan { get; }

        /// <summary>
        /// Gets retention until this time.
        /// </summary>
        public DateTime RetainUntilDate { get; }

        /// <summary>
        /// Creates a new instance of the class same values but with new size.
        /// </summary>
        public CloudObjectMetadata WithSize(long size)
        {
            return new CloudObjectMetadata(size, HashMD5, VersionId, RetainUntilDate, IsNotOrphan);
        }

        /// <summary>
        /// Converts instance to string.
        /// </summary>
        public override string ToString()
        {
            // Negative sizes, such as ObjectNotFound, print as "{D}" instead of the full field
            // list.
            if (Size < 0)
            {
                return "{D}";
            }
            return string.Format("{0}:{1}:{2}:{3}:{4}", Size, IsNotOrphan, HashMD5, CloudProperties.VersionIdToString(VersionId), CloudProperties.RetainUntilDateToString(RetainUntilDate));
        }
    }
}
