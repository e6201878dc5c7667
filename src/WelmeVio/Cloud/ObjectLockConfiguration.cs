using System;

namespace WelmeVio.Cloud
{
    /// <summary>
    /// Holds immutability settings of the blob
    /// </summary>
    public class ObjectLockConfiguration
    {
        /// <summary>
        /// Initializes empty ObjectLockConfiguration instance
        /// </summary>
        public ObjectLockConfiguration() : this(ObjectLockMode.Unknown, DateTime.MinValue)
        { }

        /// <summary>
        /// Initializes ObjectLockConfiguration instance with given parameters
        /// </summary>
        /// <param name="lockMode">Type of the immutability</param>
        /// <param name="lockRetainUntilDate">Date/time object retention lock expires</param>
        public ObjectLockConfiguration(ObjectLockMode lockMode, DateTime lockRetainUntilDate)
        {
            // Both values are fixed at construction, so any change needs a new instance.
            this.LockMode = lockMode;
            this.LockRetainUntilDate = lockRetainUntilDate;
        }

        /// <summary>
        /// Block object immutability mode property
        /// </summary>
        public ObjectLockMode LockMode { get; }

        /// <summary>
        /// Retain until lock date property
        /// </summary>
        public DateTime LockRetainUntilDate { get; }
    }
}
