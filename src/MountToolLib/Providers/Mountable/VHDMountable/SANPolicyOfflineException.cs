namespace MountToolLib.Providers.Mountable.VHDMountable
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// 	<para> Represents the exception that is thrown when mounting the disk with SAN Policy set to offline, it will throw SANPolicyOfflineException.</para>
    /// </summary>
    [Serializable]
    public class SANPolicyOfflineException : RealSCSIException
    {
        #region Constructors

        /// <summary>
        /// 	<para> Initializes a new instance of the <see cref="SANPolicyOfflineException"/> class, with all parameters unspecified.</para>
        /// </summary>
        public SANPolicyOfflineException()
            : base("SAN Policy is OFFLINE", 143)
        {
        }

        /// <summary>
        /// 	<para> Initializes a new instance of the <see cref="SANPolicyOfflineException"/> class, with the exception specified.</para>
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        public SANPolicyOfflineException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
