/*
 * Records the kind of replication event and the numeric Win32 error code behind a failed file
 * restore, and reports that code's system text as the message.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using WelmeVio.Replicator;

namespace WelmeVio.Restore
{
    [Serializable]
    public class FileReplicationRestoreError : RestoreError {
        private TreeReplicator.ErrorEventType errorType;
        private int errorCode;
        /// <summary>
        /// Both values are set only here and no member changes them afterwards.
        /// </summary>
        public FileReplicationRestoreError(TreeReplicator.ErrorEventType errorType, int errorCode) {
            this.errorType = errorType;
            this.errorCode = errorCode;
        }
        protected FileReplicationRestoreError(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        public TreeReplicator.ErrorEventType ErrorType {
            get { return errorType; }
        }
        public int ErrorCode {
            get { return errorCode; }
        }
        /// <summary>
        /// Builds a Win32Exception from the stored code on each read, so the text comes from the
        /// operating system's message for that code.
        /// </summary>
        public override string Message {
            get { return new Win32Exception(ErrorCode).Message; }
        }

    }
}
