#region Using Directives

using System;


#endregion

namespace WelmeVio.BA.BackupEngines.Zip
{
  /// <summary>
  /// Throw it when a problem occurs in the ZipEngine
  /// </summary>
  public class ZipEngineException : System.Exception
  {
    #region Constructors / Destructors

    /// <summary>
    /// Carries no message or inner exception.
    /// </summary>
    public ZipEngineException() { }

    #endregion

  }

  /// <summary>
  /// Passes the caught exception as the inner exception so the original cause travels with the
  /// fixed message.
  /// </summary>
  public class CannotWriteMTFToTapeException : System.Exception
  {
    #region Constructors / Destructors

    public CannotWriteMTFToTapeException(Exception innerException)
      : base("Cannot write MTF to tape", innerException)
    { }

    #endregion

  }

}
