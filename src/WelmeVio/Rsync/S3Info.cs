/*
 * Holds an S3 bucket, id and key and renders them as a suffix of the form %%bucket%%id%%key.
 * Equality, hashing and ToString all go through that suffix, so two instances are equal exactly
 * when their suffixes match. Because the setters are public, changing a field changes both
 * equality and the hash code.
 */
namespace WelmeVio.Rsync {
    /// <summary>
    /// Represents the S3 info to append to the logical path.
    /// Note: This is a leaf node.
    /// </summary>
    [System.Serializable]
    public class S3Info : System.IEquatable<S3Info> {
        private string bucket;
        private string id;
        private string key;

        public string Bucket {
            get { return bucket; }
            set { bucket = value; }
        }

        public string Id {
            get { return id; }
            set { id = value; }
        }

        public string Key {
            get { return key; }
            set { key = value; }
        }
    
        public S3Info(string bucket, string id, string key)
        {
            this.bucket = bucket;
            this.id = id;
            this.key = key;
        }

        public string S3RsyncPathSuffix {
            // Null fields become empty text, so a null key and an empty key give the same suffix;
            // for example, bucket "b", id "i" and key null yield %%b%%i%%.
            get { return "%%" + bucket + "%%" + id + "%%" + key; }
        }

        
        public override string ToString() {
            return S3RsyncPathSuffix;
        }

        public override bool Equals(object other) {
            if (!(other is S3Info))
                return false;
            return Equals((S3Info)other);
        }

        public bool Equals(S3Info other) {
            if (ReferenceEquals(other, null))
                return false;
            return (ToString() == other.ToString());
        }

        public override int GetHashCode() {
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Two nulls compare equal, and a null compared with a non-null compares unequal.
        /// </summary>
        public static bool operator ==(S3Info c1, S3Info c2) {
            if (ReferenceEquals(c1, null))
                return ReferenceEquals(c2, null);
            return c1.Equals(c2);
        }

        public static bool operator !=(S3Info c1, S3Info c2) {
            return !(c1 == c2);
        }
    }
}
