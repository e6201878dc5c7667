using System;

namespace WelmeVio.BA.WebAPI.Models
{
  /// <summary>
  /// Each level is a distinct power of two, so levels combine with bitwise OR; for example, Warning
  /// | Error is 24.
  /// </summary>
  [Flags]
  public enum LoggingLevel
  {
    Verbose = 1,
    Debug = 2,
    Info = 4,
    Warning = 8,
    Error = 16
  }
}
