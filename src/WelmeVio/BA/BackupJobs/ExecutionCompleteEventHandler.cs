/*
 * Handler signature taking a sender and ExecutionCompleteEventArgs on completion.
 */
namespace WelmeVio.BA.BackupJobs
{
  public delegate void ExecutionCompleteEventHandler(object sender, ExecutionCompleteEventArgs args);
}
