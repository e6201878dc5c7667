/*
 * Wraps one BackupExecutionStatus in event arguments; the readonly Status field is fixed by the
 * constructor.
 */
#region Using Directives
using System;
#endregion // Using Directives

namespace WelmeVio.BA.BackupJobs
{    
    [Serializable]
    public class ExecutionCompleteEventArgs : EventArgs
    {
        public readonly BackupExecutionStatus Status;
        public ExecutionCompleteEventArgs(BackupExecutionStatus status)
        {
            this.Status = status;
        }
    }
}
