/*
 * Defines the exception raised when a decryption password is rejected, as AesEncryptionStream does
 * when the two verifier bytes derived from the password differ from the two bytes read after the
 * salt. Each constructor only forwards its arguments to ZipException, using the default message
 * when none is given.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Zip
{
  /// <summary>
  /// The exception that occurs if a password does not match.
  /// </summary>
  [System.Serializable]
  public class InvalidDecryptionPasswordException : ZipException
  {
    #region Constructors

    public InvalidDecryptionPasswordException()
      : base( m_defaultMessage )
    {
    }

    public InvalidDecryptionPasswordException( string message )
      : base( message )
    {
    }

    /// <summary>
    /// The zip file passed here makes the inherited Message append that file's full name after a
    /// new line.
    /// </summary>
    public InvalidDecryptionPasswordException( AbstractFile zipFile )
      : base( m_defaultMessage, zipFile )
    {
    }

    public InvalidDecryptionPasswordException( string message, AbstractFile zipFile )
      : base( message, zipFile )
    {
    }

    public InvalidDecryptionPasswordException( AbstractFile zipFile, Exception inner )
      : base( m_defaultMessage, zipFile, inner )
    {
    }

    public InvalidDecryptionPasswordException( string message, AbstractFile zipFile, Exception inner )
      : base( message, zipFile, inner )
    {
    }

    /// <summary>
    /// Rebuilds the exception when it is deserialized.
    /// </summary>
    public InvalidDecryptionPasswordException( SerializationInfo info, StreamingContext context )
      : base( info, context )
    {
    }

    #endregion

    #region Constants
    /// <summary>
    /// Used by the three constructors that take no message.
    /// </summary>
    private const string m_defaultMessage = "The data could not be decrypted with the supplied decryption password.";
    #endregion
  } // end class InvalidDecryptionPasswordException
} // end namespace WelmeVio.Data.Zip
