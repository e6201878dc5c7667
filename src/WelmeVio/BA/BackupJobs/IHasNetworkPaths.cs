/*
 * Implemented by types that return their NetworkPath entries as an array.
 */
using WelmeVio.BA.GlobalSelections;

namespace WelmeVio.BA.BackupJobs
{
  public interface IHasNetworkPaths
  {
    NetworkPath[] GetNetworkPaths();
  }
}
