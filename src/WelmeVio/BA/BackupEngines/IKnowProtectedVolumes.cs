/*
 * Exposes the volumes an engine protects, as volume name strings.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.BackupEngines
{
  public interface IKnowProtectedVolumes
  {
    IEnumerable<string> ProtectedVolumes { get; }
  }

}
