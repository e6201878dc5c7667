using System;

namespace WelmeVio.IO
{
    public class VolumeGuid
    {
        private const string prefix = @"\\?\Volume{";
        private const string postfix = "}\\";
        private Guid guid;

        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeGuid"/> class.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        public VolumeGuid(Guid guid)
        {
            this.guid = guid;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeGuid"/> class.
        /// </summary>
        /// <param name="guidString">The GUID string.</param>
        public VolumeGuid(string guidString)
        {
            string content = guidString;
            // Strips, in order, the volume path prefix, then the trailing "}\" or a lone "}", then
            // a leading "{". The result is the bare form the Guid constructor accepts. For
            // example, "\\?\Volume{X}\" becomes "X".
            if (guidString.StartsWith(prefix,StringComparison.InvariantCultureIgnoreCase))
            {
                content = content.Substring(prefix.Length);
            }
            // This suffix test is case-sensitive and the characters it checks have no case, so the
            // ordinal match is enough here.
            if (content.EndsWith(postfix))
            {
                content = content.Remove(content.Length - postfix.Length);
            }
            if (content.EndsWith(@"}"))
            {
                content = content.Remove(content.Length - "}".Length);
            }
            if (content.StartsWith("{"))
            {
                content = content.Substring("{".Length);
            }

            // Text that does not parse becomes Guid.Empty instead of an exception, so callers must
            // check IsEmpty.
            try
            {
                this.guid = new Guid(content);
            }
            catch
            {
                this.guid = Guid.Empty;
            }
        }

        /// <summary>
        /// Gets the GUID.
        /// </summary>
        /// <value>The GUID.</value>
        public Guid Guid
        {
            get { return guid; }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        public bool IsEmpty
        {
            get
            {
                return (guid.Equals(Guid.Empty));
            }
        }

        /// <summary>
        /// Returns the System.Guid as a string.
        /// </summary>
        public override string ToString()
        {
            // Gives the volume path form, "\\?\Volume{" plus the lowercase GUID plus "}\",
            // whatever form the input had.
            return String.Format("{0}{1}{2}", prefix, this.guid.ToString(), postfix);
        }
        public static bool operator ==(VolumeGuid x, VolumeGuid y)
        {
            // Two null references are equal, and null never equals an instance. This check also
            // keeps Equals from being called on a null receiver.
            if (ReferenceEquals(x, null))
            {
                return ReferenceEquals(y, null);
            }
            return (x.Equals(y) == true);
        }
        public static bool operator !=(VolumeGuid x, VolumeGuid y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Overloads Equals method to get VolumeGUID object.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Null and objects of other types compare unequal. Equality depends only on the GUID,
            // consistent with GetHashCode.
            if ((obj is VolumeGuid) == false)
            {
                return false;
            }
            VolumeGuid other = obj as VolumeGuid;
            return guid.Equals(other.Guid);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>The hash code of the GUID.</returns>
        public override int GetHashCode()
        {
            return guid.GetHashCode();
        }
    }
}
