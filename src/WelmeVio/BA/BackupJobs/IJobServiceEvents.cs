/*
 * Exposes two events: JobsChanged with a change type, and JobListChanged with typed list-change
 * arguments.
 */
using System;

namespace WelmeVio.BA.BackupJobs
{
  public interface IJobServiceEvents
  {
    event JobsChangedEventHandler JobsChanged;
    event EventHandler<ListChangedEventArgs<BackupJob>> JobListChanged;
  }
}
