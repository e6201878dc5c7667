/*
 * Holds three lists of job names: removed system-state jobs, system-state selections, and FTP
 * jobs.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.BackupJobs
{
  public interface IListObsoleteFeaturesRemoved
  {
    List<string> RemovedSystemStateJobNames { get; }
    List<string> RemovedSystemStateSelectionJobNames { get; }
    List<string> RemovedFtpJobNames { get; }
  }
}
