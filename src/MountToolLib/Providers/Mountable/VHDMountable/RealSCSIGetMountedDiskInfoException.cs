namespace MountToolLib.Providers.Mountable.VHDMountable
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// 	<para> Represents the exception that is thrown when trying to get mounted disks with GetMountedDisks().</para>
    /// </summary>
    [Serializable]
    public class RealSCSIGetMountedDiskInfoException : Exception
    {
        #region Constructors

        /// <summary>
        /// 	<para> Initializes a new instance of the <see cref="RealSCSIGetMountedDiskInfoException"/> class, with all parameters unspecified.</para>
        /// </summary>
        public RealSCSIGetMountedDiskInfoException()
        {
        }

        /// <summary>
        /// 	<para> Initializes a new instance of the <see cref="RealSCSIGetMountedDiskInfoException"/> class, with the exception specified.</para>
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        public RealSCSIGetMountedDiskInfoException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
