using WelmeVio.Chunking;

namespace WelmeVio.Cloud
{
    /// <summary>
    /// Stores object name.
    /// </summary>
    public struct CloudObjectName : System.IEquatable<CloudObjectName>
    {
        /// <summary>
        /// Gets default value.
        /// </summary>
        public static CloudObjectName Default
        {
            get { return new CloudObjectName(name: null, versionId: null); }
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public CloudObjectName(CloudObjectHash objectHash)
            : this(objectHash.Hash, objectHash.VersionId)
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public CloudObjectName(ChunkHash chunkHash, string versionId = null)
            : this(CloudProperties.HashToObjectName(chunkHash.ToHashString()), versionId)
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public CloudObjectName(string name, string versionId = null)
        {
            // An empty name becomes null and also drops the version id, so any nameless value
            // equals Default.
            Name = null;
            VersionId = null;
            if (!string.IsNullOrEmpty(name))
            {
                Name = name;
                if (!string.IsNullOrEmpty(versionId))
                {
                    VersionId = versionId;
                }
            }
        }

        /// <summary>
        /// Gets object name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets object version.
        /// </summary>
        public string VersionId { get; }

        /// <summary>
        /// Gets true if the version is set.
        /// </summary>
        public bool IsVersionSet { get { return VersionId != null; } }

        /// <summary>
        /// Gets hash code.
        /// </summary>
        public override int GetHashCode()
        {
            // Default always hashes to 0, and the computed hash is moved off 0 so no named object
            // shares that value.
            if (this.IsDefault())
            {
                return 0;
            }
            unchecked
            {
                int hash = 17;
                // Equals compares names ignoring case, so the name is hashed ignoring case too.
                hash = hash * 23 + System.StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
                hash = hash * 23 + CloudProperties.GetVersionIdHashCode(VersionId);
                if (hash == 0)
                {
                    hash = -1;
                }
                return hash;
            }
        }

        /// <summary>
        /// Compares two instances.
        /// </summary>
        public bool Equals(CloudObjectName other)
        {
            if (!string.Equals(Name, other.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // Version ids are compared only when a name is set. Two Default values are always
            // equal.
            if ((Name != null) && !string.Equals(VersionId, other.VersionId, System.StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares two instances.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is CloudObjectName) && Equals((CloudObjectName)obj);
        }

        /// <summary>
        /// Compares two instances.
        /// </summary>
        public static bool operator ==(CloudObjectName a, CloudObjectName b)
        {
            return a.Equals(b);
        }

        /// <summary>
        /// Compares two instances.
        /// </summary>
        public static bool operator !=(CloudObjectName a, CloudObjectName b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Compares two instances.
        /// </summary>
        [System.ObsoleteAttribute("Review the code. Not supported.", true)]
        public static bool operator ==(CloudObjectName? l, CloudObjectName r)
        {
            throw new System.NotSupportedException("Review the code. Not supported.");
        }

        /// <summary>
        /// Compares two instances.
        /// </summary>
        [System.ObsoleteAttribute("Review the code. Not supported.", true)]
        public static bool operator ==(CloudObjectName l, CloudObjectName? r)
        {
            throw new System.NotSupportedException("Review the code. Not supported.");
        }

        /// <summary>
        /// Compares two instances.
        /// </summary>
        [System.ObsoleteAttribute("Review the code. Not supported.", true)]
        public static bool operator ==(CloudObjectName? l, CloudObjectName? r)
        {
            throw new System.NotSupportedException("Review the code. Not supported.");
        }

        /// <summary>
        /// Compares two instances.
        /// </summary>
        [System.ObsoleteAttribute("Review the code. Not supported.", true)]
        public static bool operator !=(CloudObjectName? l, CloudObjectName r)
        {
            throw new System.NotSupportedException("Review the code. Not supported.");
        }

        /// <summary>
        /// Compares two instances.
        /// </summary>
        [System.ObsoleteAttribute("Review the code. Not supported.", true)]
        public static bool operator !=(CloudObjectName l, CloudObjectName? r)
        {
            throw new System.NotSupportedException("Review the code. Not supported.");
        }

        /// <summary>
        /// Compares two instances.
        /// </summary>
        [System.ObsoleteAttribute("Review the code. Not supported.", true)]
        public static bool operator !=(CloudObjectName? l, CloudObjectName? r)
        {
            throw new System.NotSupportedException("Review the code. Not supported.");
        }

        /// <summary>
        /// Converts instance to string.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return "{D}";
            }
            string res = Name;
            if (IsVersionSet)
            {
                // A version, when set, is added after the name with a hyphen.
                res += "-" + CloudProperties.VersionIdToString(VersionId);
            }
            return res;
        }

        /// <summary>
        /// Converts name only to CloudObjectName.
        /// </summary>
        public static implicit operator CloudObjectName(string name)
        {
            // A plain string converts to a name with no version, and an empty string becomes
            // Default.
            return new CloudObjectName(name, versionId: null);
        }
    }
}
