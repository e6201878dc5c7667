using System;
using WelmeVio.Traverser;

namespace MountToolLib
{
  /// <summary>
  /// Asks whether files already there may be overwritten: the files, and the answer (no unless
  /// set).
  /// </summary>
  public class FilesToBeWrittenWarningEventArgs : EventArgs
  {
    public FilesToBeWrittenWarningEventArgs(Path[] fileList)
    {
      FileList = fileList;
    }

    public Path[] FileList { get; private set; }

    public bool OverWrite { get; set; }
  }
}
