using System;
using System.Runtime.Serialization;

using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Zip
{
  /// <summary>
  /// The type of exception thrown when there is a problem while performing some IO operation to the disk.
  /// </summary>
  /// <remarks>
  /// <para>The Message property and the ToString method provide information about the IO operation that failed
  /// and more importantly, indicate which zip file the operation was being performed on.</para>
  /// </remarks>
  [System.Serializable]
  public class ZipIOException : ZipException
  {
    #region Constructors

    /// <summary>
    /// With no message, the default text below is used. AesEncryptionStream throws this type when
    /// the authentication code does not match.
    /// </summary>
    public ZipIOException()
      : base( m_defaultMessage )
    {
    }

    public ZipIOException( string message )
      : base( message )
    {
    }

    public ZipIOException( AbstractFile zipFile )
      : base( m_defaultMessage, zipFile )
    {
    }

    /// <summary>
    /// Passing the zip file makes Message append its full name, as the class remarks describe.
    /// </summary>
    public ZipIOException( string message, AbstractFile zipFile )
      : base( message, zipFile )
    {
    }

    public ZipIOException( AbstractFile zipFile, Exception inner )
      : base( m_defaultMessage, zipFile, inner )
    {
    }

    public ZipIOException( string message, AbstractFile zipFile, Exception inner )
      : base( message, zipFile, inner )
    {
    }

    /// <summary>
    /// Needed so this [Serializable] type can be deserialized.
    /// </summary>
    public ZipIOException( SerializationInfo info, StreamingContext context )
      : base( info, context )
    {
    }

    #endregion

    private const string m_defaultMessage = "An IO exception occurred while reading from or writing to the zip file.";
  } // end class ZipIOException 
} // end namespace WelmeVio.Data.Zip
