using System;
using System.Runtime.Serialization;

using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Environment;

namespace WelmeVio.Data.Zip
{
  /// <summary>
  /// The type of exception that occurs when a problem happens while performing a zip-related operation.
  /// </summary>
  [Serializable()]
  public class ZipException : FileSystemException
  {
    private AbstractFile m_zipFile;

    /// <summary>
    /// Gets a message that describes the current exception.
    /// </summary>
    /// <returns>A string that describes the current exception.</returns>
    public override string Message
    {
      // The archive name is added only when ZipFile is set. Any exception from FullName is
      // swallowed, so Message always returns at least the base text.
      get
      {
        string message = base.Message;

        if( this.ZipFile != null )
        {
          try
          {
            // The file name might throw an exception....
            return message + XceedEnvironment.NewLine + "Zip file: " + this.ZipFile.FullName;
          }
          catch( System.Exception )
          {
            // Ignore.
          }
        }
        return message;
      }
    }//end Message

    #region Constructors

    /// <summary>
    /// Constructs a ZipException.
    /// </summary>
    /// <param name="message">The message.</param>
    public ZipException( string message )
      : this( message, null, null, null )
    {
    }

    /// <summary>
    /// Constructs a ZipException.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="zipFile">The zip file object.</param>
    public ZipException( string message, AbstractFile zipFile )
      : this( message, zipFile, null, null )
    {
    }

    /// <summary>
    /// Constructs a ZipException.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="zipFile">The zip file object.</param>
    /// <param name="inner">The inner exception that provoked this exception.</param>
    public ZipException( string message, AbstractFile zipFile, Exception inner )
      : this( message, zipFile, null, inner )
    {
    }

    /// <summary>
    /// Constructs a ZipException.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="zipFile">The zip file object.</param>
    /// <param name="item">The file system item object.</param>
    public ZipException( string message, AbstractFile zipFile, FileSystemItem item )
      : this( message, zipFile, item, null )
    {
    }

    /// <summary>
    /// Constructs a ZipException.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="zipFile">The zip file object.</param>
    /// <param name="item">The file system item object.</param>
    /// <param name="inner">The inner exception that provoked this exception.</param>
    public ZipException( string message, AbstractFile zipFile, FileSystemItem item, Exception inner )
      : base( message, item, inner )
    {
      // The zip file is kept here, because the base constructor receives only the item.
      this.m_zipFile = zipFile;
    }

    /// <summary>
    /// ZipFile is not restored here, so it is null after deserialization and Message shows only the
    /// base text.
    /// </summary>
    public ZipException( SerializationInfo info, StreamingContext context )
      : base( info, context )
    {
    }

    #endregion

    /// <summary>
    /// Gets or sets the zip file the operation was performed on.
    /// </summary>
    public AbstractFile ZipFile
    {
      get { return m_zipFile; }
      set { m_zipFile = value; }
    }
  } // end class ZipException 
} // end namespace WelmeVio.Data.Zip
