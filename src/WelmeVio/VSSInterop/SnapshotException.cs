/*
 * Exception for snapshot failures that can carry a numeric error code.
 */
using System;
using System.Runtime.Serialization;

namespace WelmeVio.VSSInterop
{
    [Serializable]
    public class SnapshotException : Exception
    {
        /// <summary>
        /// Keeps the inner exception, and ErrorCode stays 0.
        /// </summary>
        public SnapshotException( string message, Exception ex ) : base( message, ex ) { }

        /// <summary>
        /// Message-only form sets ErrorCode to 0.
        /// </summary>
        public SnapshotException( string message ) :  this( 0, message ) { }

        public SnapshotException( int errorCode, string message )
            : base( message )
        { this.errorCode = errorCode; }

        /// <summary>
        /// Deserialization constructor; errorCode is not read from info, so it is 0 afterwards.
        /// </summary>
        public SnapshotException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }

        public int ErrorCode { get { return errorCode; } }

        private int errorCode;
    }
}
