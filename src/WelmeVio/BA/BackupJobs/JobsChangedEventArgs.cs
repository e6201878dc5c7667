/*
 * Event data carrying one DataListChangeType, set once in the constructor and readable only
 * through ChangeType.
 */
using System;

namespace WelmeVio.BA.BackupJobs
{
  public class JobsChangedEventArgs : EventArgs
  {
    private readonly DataListChangeType changeType;

    public DataListChangeType ChangeType { get { return changeType; } }

    public JobsChangedEventArgs(DataListChangeType changeType)
    {
      this.changeType = changeType;
    }
  }
}
