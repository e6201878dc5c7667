/*
 * A serializable exception with no message or data of its own.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;
using WelmeVio.Core;

#endregion

namespace WelmeVio.VHDContainer
{
    [Serializable]
    public class RealSCSINotInstalledException : Exception
    {
        #region Constructor

        public RealSCSINotInstalledException()
        {}

        /// <summary>
        /// Deserialization constructor; the base Exception restores all state from the serialized
        /// information.
        /// </summary>
        public RealSCSINotInstalledException(SerializationInfo information, StreamingContext context) : base(information, context)
        {}

        #endregion
    }
}
