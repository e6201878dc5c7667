/*
 * Defines the exception for a zip archive whose internal layout cannot be parsed. Every
 * constructor only forwards to ZipException and uses the default message when no text is supplied.
 * It can also record the zip file, so the inherited Message appends that file's full name.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Zip
{
  /// <summary>
  /// The exception that is thrown when the internal structure of a zip file is invalid.
  /// </summary>
  [System.Serializable]
  public class InvalidZipStructureException : ZipException
  {
    #region Constructors

    public InvalidZipStructureException()
      : base( m_defaultMessage )
    {
    }

    public InvalidZipStructureException( string message )
      : base( message )
    {
    }

    public InvalidZipStructureException( AbstractFile zipFile )
      : base( m_defaultMessage, zipFile )
    {
    }

    public InvalidZipStructureException( string message, AbstractFile zipFile )
      : base( message, zipFile )
    {
    }

    /// <summary>
    /// Keeps the default message but chains the underlying exception as the inner one.
    /// </summary>
    public InvalidZipStructureException( AbstractFile zipFile, Exception inner )
      : base( m_defaultMessage, zipFile, inner )
    {
    }

    public InvalidZipStructureException( string message, AbstractFile zipFile, Exception inner )
      : base( message, zipFile, inner )
    {
    }

    public InvalidZipStructureException( SerializationInfo info, StreamingContext context )
      : base( info, context )
    {
    }
    #endregion

    /// <summary>
    /// Shared by the three constructors that take no message text.
    /// </summary>
    private const string m_defaultMessage = "The internal structure of the zip file is invalid. The file may be corrupted, or it may not be a zip file.";
  } // end class InvalidZipStructureException 
} // end namespace WelmeVio.Data.Zip
