using System;
using System.Runtime.Serialization;

namespace WelmeVio.Data.Zip
{
  /// <summary>
  /// The exception that could be thrown when attempting to create an instance of <see cref="QuickZip"/>.
  /// </summary>
  [System.Serializable]
  public class QuickZipException : System.ApplicationException
  {
    #region Constructors

    /// <summary>
    /// This derives from ApplicationException, not ZipException, so handlers for ZipException do
    /// not catch it.
    /// </summary>
    public QuickZipException( string message )
      : base( message )
    {
    }

    public QuickZipException( string message, Exception inner )
      : base( message, inner )
    {
    }

    public QuickZipException( SerializationInfo info, StreamingContext context )
      : base( info, context )
    {
    }

    #endregion
  }// end class QuickZipException
} // end namespace WelmeVio.Data.Zip
