using System;
using WelmeVio.Chunking;

namespace WelmeVio.Cloud
{
    static class CloudObjectHashExtensions
    {
        /// <summary>
        /// Determines if both hash is the default value.
        /// </summary>
        /// <param name="objectHash">Value to compare.</param>
        /// <returns>True if equals to the default value, False otherwise.</returns>
        public static bool IsDefault(this CloudObjectHash objectHash)
        {
            return objectHash == CloudObjectHash.Default;
        }
    }

    /// <summary>
    /// A chunk hash plus an optional object version. A null or empty version is stored as null, so
    /// both compare, hash and print alike.
    /// </summary>
    public struct CloudObjectHash : IEquatable<CloudObjectHash>
    {
        /// <summary>
        /// A new value is built on each read, with no version.
        /// </summary>
        public static CloudObjectHash Default { get { return new CloudObjectHash(ChunkHash.Default); } }

        public CloudObjectHash(ChunkHash hash, string? versionId = null)
        {
            Hash = hash;
            VersionId = null;
            if (!string.IsNullOrEmpty(versionId))
            {
                VersionId = versionId;
            }
        }

        public ChunkHash Hash { get; }
        public string? VersionId { get; }

        public bool IsVersionSet
        {
            get
            {
                return this.VersionId != null;
            }
        }

        public override int GetHashCode()
        {
            // Values equal to Default hash to 0 whatever their version, matching Equals. Any other
            // result of 0 is moved to -1 so that 0 stays reserved for them.
            if (this.IsDefault())
            {
                return 0;
            }
            int result = 17;
            result = result * 23 + Hash.GetHashCode();
            result = result * 23 + CloudProperties.GetVersionIdHashCode(this.VersionId);
            if (result == 0)
            {
                result = -1;
            }
            return result;
        }

        public bool Equals(CloudObjectHash other)
        {
            if (this.Hash != other.Hash)
            {
                return false;
            }

            // Versions are compared case-insensitively, and only when the hash has a value. Two
            // valueless hashes are equal whatever their versions.
            if (this.Hash.HasValue() && !string.Equals(this.VersionId, other.VersionId, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            
            return true;
        }

        public override bool Equals(Object? obj)
        {
            return obj is CloudObjectHash && Equals((CloudObjectHash)obj);
        }

        public static bool operator ==(CloudObjectHash a, CloudObjectHash b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(CloudObjectHash a, CloudObjectHash b)
        {
            return !(a == b);
        }

        /// <summary>
        /// As we don't support nullable of this struct don't allow to be used.
        /// </summary>
        /// <param name="l">Value to compare.</param>
        /// <param name="r">Value to compare.</param>
        /// <returns>True if both value.</returns>
        [Obsolete("Review the code. Not supported.", true)]
        public static bool operator ==(CloudObjectHash? l, CloudObjectHash r)
        {
            // This never runs. Obsolete with error set to true turns any ==/!= with a nullable
            // operand into a compile error, so these overloads exist only to block lifted
            // comparisons.
            throw new NotImplementedException();
        }

        /// <summary>
        /// As we don't support nullable of this struct don't allow to be used.
        /// </summary>
        /// <param name="l">Value to compare.</param>
        /// <param name="r">Value to compare.</param>
        /// <returns>True if both value.</returns>
        [Obsolete("Review the code. Not supported.", true)]
        public static bool operator ==(CloudObjectHash l, CloudObjectHash? r)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// As we don't support nullable of this struct don't allow to be used.
        /// </summary>
        /// <param name="l">Value to compare.</param>
        /// <param name="r">Value to compare.</param>
        /// <returns>True if both value.</returns>
        [Obsolete("Review the code. Not supported.", true)]
        public static bool operator ==(CloudObjectHash? l, CloudObjectHash? r)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// As we don't support nullable of this struct don't allow to be used.
        /// </summary>
        /// <param name="l">Value to compare.</param>
        /// <param name="r">Value to compare.</param>
        /// <returns>True if both value.</returns>
        [Obsolete("Review the code. Not supported.", true)]
        public static bool operator !=(CloudObjectHash? l, CloudObjectHash r)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// As we don't support nullable of this struct don't allow to be used.
        /// </summary>
        /// <param name="l">Value to compare.</param>
        /// <param name="r">Value to compare.</param>
        /// <returns>True if both value.</returns>
        [Obsolete("Review the code. Not supported.", true)]
        public static bool operator !=(CloudObjectHash l, CloudObjectHash? r)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// As we don't support nullable of this struct don't allow to be used.
        /// </summary>
        /// <param name="l">Value to compare.</param>
        /// <param name="r">Value to compare.</param>
        /// <returns>True if both value.</returns>
        [Obsolete("Review the code. Not supported.", true)]
        public static bool operator !=(CloudObjectHash? l, CloudObjectHash? r)
        {
            throw new NotImplementedException();
        }

        public override string ToString()
        {
            // The version is omitted for a default hash.
            if (this.Hash.IsDefault())
            {
                return "{D}";
            }

            string result = this.Hash.ToHashString();
            if (this.IsVersionSet)
            {
                result += "-" + CloudProperties.VersionIdToString(this.VersionId);
            }
            return result;
        }
    }
}
