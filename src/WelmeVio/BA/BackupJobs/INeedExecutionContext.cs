/*
 * Lets a caller set or read an execution context of reference type T.
 */
using WelmeVio.BA.BackupJobs;

namespace WelmeVio.BA.BackupJobs
{
  public interface INeedExecutionContext<T> where T : class
  {
    T ExecutionContext { get; set; }
  }
}
