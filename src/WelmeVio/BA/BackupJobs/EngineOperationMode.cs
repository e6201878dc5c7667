/*
 * Whether an engine runs as the main engine or embedded.
 */
namespace WelmeVio.BA.BackupJobs
{
  public enum EngineOperationMode
  {
    Main,
    Embedded
  }
}
